using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using ICSharpCode.SharpZipLib.Zip;
using Transitions;
using VorTechS.PhatHack_Media_Player;

namespace TwitterInAnApp
{
	public class TwitterInAnApp : Form
	{
		/// <summary>
		/// Win32 message and system-command values compared in WndProc against the raw message and
		/// its masked WParam.
		/// </summary>
		private const int WM_SYSCOMMAND = 274;
		private const int WM_KEYDOWN = 256;
		private const int SC_MINIMIZE = 61472;
		private const int SC_CLOSE = 61536;

		private NotifyIcon notifyIcon1;
		private ContextMenuStrip mnuAppMenu;
		private ToolStripMenuItem mnuShow;
		private ToolStripSeparator mnuSeparator0;
		private ToolStripMenuItem mnuExit;
		private ToolStripSeparator mnuSeparator1;
		private ToolStripMenuItem mnuSettings;
		private Panel panBrowser;
		private ToolStripSeparator toolStripSeparator5;
		private ToolStripMenuItem mnuResetWindow;
		private ToolStripButton btnClose;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripButton btnOptions;
		private ToolStripButton btnAbout;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripButton btnDevTools;
		private ToolStripSeparator separatorDevTools;
		private ToolStripButton btnRefresh;
		private ToolStripSeparator toolStripSeparator4;
		private ToolStripButton btnAutoPurge;
		private ToolStrip toolStrip1;
		private ToolStripLabel labelSplitter;
		private ToolStripLabel lblNewVersion;
		private ToolStripButton btnTestNotification;
		private SplitContainer splitterMain;
		private ToolStripButton btnFacebookDevTools;
		private ToolStripButton btnPlugins;

		private Options _optionsWindows = null;
		private MediaPlayer _player = null;
		private VideoHandler _videoHandler = null;
		private ChromiumWebBrowser _twitterBrowser = null;
		private ChromiumWebBrowser _facebookBrowser = null;
		private ChromiumWebBrowser _videoBrowser = null;
		private System.Windows.Forms.Timer _UIHandlingTimer = null;
		/// <summary>
		/// Drives toolbar auto-hide: it restarts on mouse leave or hover and hides the toolbar when
		/// it fires, 5000 ms after it was started.
		/// </summary>
		private System.Windows.Forms.Timer _animationTimer = new System.Windows.Forms.Timer();
		/// <summary>
		/// Checked by FormClosing: while false, a user-initiated close is cancelled. CloseApp sets
		/// it, and SetupAppBehaviour sets it to match whether close-to-tray is off.
		/// </summary>
		private bool _allowClose = false;
		/// <summary>
		/// Set from FlashOnMention when notifications arrive and cleared by BrowserActivated;
		/// UpdateUI flashes the window on every pass while it stays true.
		/// </summary>
		private bool _doFlash = false;
		/// <summary>
		/// Set by Load when starting minimized with close-to-tray on; the first Activated event
		/// clears it and hides the form, so the window never stays on screen.
		/// </summary>
		private bool _startupHide = false;
		/// <summary>
		/// Passed by ref to NotificationParser on each poll, so the parser can change it; UpdateUI
		/// also uses it to notify even while the app is focused.
		/// </summary>
		private bool _isStartupCheck = true;
		/// <summary>
		/// Counts one-second ticks; UpdateUI runs when it reaches 5, after which it is reset to 0.
		/// </summary>
		private int _notificationElapsedTimer = 0;
		/// <summary>
		/// The src of the page's mp3 source element, read after each Twitter load; PlayNotification
		/// stays silent while it is empty.
		/// </summary>
		private string _defaultNotificationSound = string.Empty;
		private BasicAlert _alertWindow = null;
		private ExtendedAlert _extendedAlertWindow = null;
		private VideoPlayer _videoPlayer = null;
		private About _aboutForm = null;
		/// <summary>
		/// Window state captured just before a minimize or close system command, so ShowApp can
		/// restore the window as it was rather than always as Normal.
		/// </summary>
		private FormWindowState _previousState = FormWindowState.Normal;
		private string _lastAnalyzedUrl = string.Empty;
		/// <summary>
		/// True from the start of ShowToolbar until a transition completes; Navigation_MouseEnter
		/// skips starting another show while it is set.
		/// </summary>
		private bool _isAnimating = false;
		private IContainer components = null;

		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		protected override void WndProc(ref Message m)
		{
			// Masking WParam with 65520 (0xFFF0) drops the low four bits before comparing, so
			// 0xF062 becomes 0xF060 and matches SC_CLOSE. The state is recorded before
			// base.WndProc runs, because by then a minimize has already changed WindowState.
			if (m.Msg == WM_SYSCOMMAND)
			{
				int command = m.WParam.ToInt32() & 65520;
				if (command == SC_MINIMIZE || command == SC_CLOSE)
				{
					this._previousState = base.WindowState;
				}
			}
			base.WndProc(ref m);
		}

		/// <summary>
		/// Sends a short link to the hidden video browser; VideoBrowserOnLoadingStateChanged picks
		/// up the result once that page has loaded.
		/// </summary>
		private void LoadVideo(string videoUrl)
		{
			this._videoBrowser.Load(videoUrl);
		}

		/// <summary>
		/// Runs on every loading-state change of the video browser. Any analysis still running is
		/// cancelled first, and a video URL is only looked for once the browser is initialized and
		/// idle.
		/// </summary>
		private async void VideoBrowserOnLoadingStateChanged(object sender, LoadingStateChangedEventArgs loadingStateChangedEventArgs)
		{
			if (Configuration.IsMediaPlayerInstalled())
			{
				VideoAnalyzer.CancelAnalysis();
				if (this._videoBrowser.IsBrowserInitialized && !this._videoBrowser.IsLoading)
				{
					// Skips addresses containing "html", which includes the placeholder page the
					// video browser is created with, so the first load never opens the player.
					if (!this._videoBrowser.Address.Contains("html"))
					{
						string videoUrl = await VideoAnalyzer.GetTwitterVideoUrl(this._videoBrowser);
						if (!string.IsNullOrEmpty(videoUrl))
						{
							// Invoke runs the Show call on the UI thread that owns the player
							// window.
							base.Invoke(new MethodInvoker(delegate()
							{
								this._videoPlayer.Show(this, videoUrl);
							}));
						}
					}
				}
			}
		}

		/// <summary>
		/// Re-parents the browsers for the current EnableFacebook setting and can run again after
		/// settings change. Each browser is first detached from its current parent (a splitter
		/// panel, or the form itself for Twitter) before it is added to its new one.
		/// </summary>
		private void SetupUI()
		{
			Control facebookParent = this._facebookBrowser.Parent;
			Control twitterParent = this._twitterBrowser.Parent;
			this.panBrowser.Controls.Add(this._videoBrowser);
			if (facebookParent is SplitterPanel)
			{
				this.splitterMain.Panel2.Controls.Remove(this._facebookBrowser);
			}
			if (twitterParent is SplitterPanel)
			{
				this.splitterMain.Panel1.Controls.Remove(this._twitterBrowser);
			}
			else
			{
				base.Controls.Remove(this._twitterBrowser);
			}
			this.splitterMain.SplitterWidth = 5;
			this.splitterMain.Panel2.Controls.Add(this._facebookBrowser);
			if (Configuration.EnableFacebook)
			{
				// Twitter gets 70 percent of the form width when both panes are shown; for a
				// 1000-pixel-wide form the splitter sits at 700.
				this.splitterMain.SplitterDistance = Convert.ToInt32(0.7 * base.Width);
				this.splitterMain.Panel1.Controls.Add(this._twitterBrowser);
				this._facebookBrowser.Visible = true;
				this.splitterMain.Visible = true;
			}
			else
			{
				this._facebookBrowser.Visible = false;
				// Without Facebook, Twitter fills panBrowser directly and the splitter is hidden,
				// though the Facebook browser stays in Panel2.
				this.panBrowser.Controls.Add(this._twitterBrowser);
				this.splitterMain.Visible = false;
			}
			this._twitterBrowser.Dock = DockStyle.Fill;
			this._facebookBrowser.Dock = DockStyle.Fill;
		}

		/// <summary>
		/// Posted with BeginInvoke so the post-load work and the notification check run on the UI
		/// thread without blocking the browser's event.
		/// </summary>
		private void _facebookBrowser_LoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
		{
			base.BeginInvoke(new MethodInvoker(delegate()
			{
				this.AfterFacebookDocumentLoaded();
				this.UpdateUI();
			}));
		}

		/// <summary>
		/// The order matters: configuration must be loaded before any setting is read, and CEF
		/// settings must be applied before the first ChromiumWebBrowser is created.
		/// </summary>
		public TwitterInAnApp()
		{
			this.InitializeComponent();
			try
			{
				// A failed configuration read is swallowed, so the app goes on with whatever
				// defaults Configuration already holds.
				Configuration.GetConfiguration();
			}
			catch (Exception)
			{
			}
			try
			{
				if (File.Exists("debug.log"))
				{
					File.Delete("debug.log");
				}
			}
			catch (Exception)
			{
			}
			base.Load += this.TwitterInAnApp_Load;
			Theme.ApplyTheme(this);
			Theme.ApplyTheme(this.lblNewVersion);
			// Cef.Initialize, with the cache path, the custom scheme, the debugging port and the
			// command-line switches, is only called here when browser caching is enabled.
			if (Configuration.EnableBrowserCache)
			{
				string userBrowserCachePath = Configuration.GetUserBrowserCachePath();
				if (!Directory.Exists(userBrowserCachePath))
				{
					try
					{
						Directory.CreateDirectory(userBrowserCachePath);
					}
					catch (Exception ex)
					{
						throw ex;
					}
				}
				CefSharp.CefSettings cefSettings = new CefSharp.CefSettings();
				cefSettings.CachePath = userBrowserCachePath;
				cefSettings.RegisterScheme(new CefCustomScheme
				{
					SchemeName = CustomSchemeHandlerFactory.SchemeName,
					SchemeHandlerFactory = new CustomSchemeHandlerFactory()
				});
				if (Configuration.EnableDevTools)
				{
					cefSettings.RemoteDebuggingPort = 8088;
				}
				cefSettings.CefCommandLineArgs.Add("disable-gpu", "1");
				cefSettings.CefCommandLineArgs.Add("allow-running-insecure-content", "1");
				cefSettings.CefCommandLineArgs.Add("enable-media-stream", "1");
				cefSettings.CefCommandLineArgs.Add("debug-plugin-loading", "debug-plugin-loading");
				Cef.Initialize(cefSettings, true, false);
			}
			// The Twitter browser gets a context-menu handler owned by this form and has plugins
			// enabled; file URLs may access other file and universal origins.
			this._twitterBrowser = new ChromiumWebBrowser(this.GetTwitterTargetURL())
			{
				DownloadHandler = new DownloadHandler(),
				RequestHandler = new RequestHandler(),
				MenuHandler = new MenuHandler
				{
					OwnerForm = this
				},
				BrowserSettings = new BrowserSettings
				{
					FileAccessFromFileUrls = CefState.Enabled,
					UniversalAccessFromFileUrls = CefState.Enabled,
					Plugins = CefState.Enabled
				}
			};
			this._facebookBrowser = new ChromiumWebBrowser(this.GetFacebookTargetURL())
			{
				DownloadHandler = new DownloadHandler(),
				RequestHandler = new RequestHandler(),
				BrowserSettings = new BrowserSettings
				{
					FileAccessFromFileUrls = CefState.Enabled,
					UniversalAccessFromFileUrls = CefState.Enabled
				}
			};
			// The video browser starts on a placeholder page and is only used for loading short
			// links through LoadVideo.
			this._videoBrowser = new ChromiumWebBrowser("http://html5test.com/");
			this.SetupUI();
			this._twitterBrowser.LoadingStateChanged += this._twitterBrowser_LoadingStateChanged;
			this._facebookBrowser.LoadingStateChanged += this._facebookBrowser_LoadingStateChanged;
			this._videoBrowser.LoadingStateChanged += this.VideoBrowserOnLoadingStateChanged;
			this.BindAnimationFunctions();
			this._videoHandler = new VideoHandler
			{
				Owner = this
			};
			// Exposes _videoHandler to page script under the name "videohandler"; its Owner points
			// back to this form.
			this._twitterBrowser.RegisterAsyncJsObject("videohandler", this._videoHandler, true);
			this._twitterBrowser.BringToFront();
			this.SetupMentionTimer();
			// Passing false for both arguments applies only the tray and theme behaviour, without
			// reloading or re-measuring any page.
			this.SetupAppBehaviour(false, false);
			this.notifyIcon1.MouseDown += this.NotifyIcon1OnMouseDown;
			this.notifyIcon1.MouseMove += this.notifyIcon1_MouseMove;
			this.notifyIcon1.BalloonTipClicked += delegate(object sender, EventArgs e)
			{
				this.ShowApp();
			};
			this.mnuShow.Click += delegate(object sender, EventArgs e)
			{
				this.ShowApp();
			};
			this.mnuExit.Click += delegate(object sender, EventArgs e)
			{
				this.CloseApp();
			};
			this.mnuSettings.Click += delegate(object sender, EventArgs e)
			{
				this.ShowSettings();
			};
			this.toolStrip1.Cursor = Cursors.Hand;
			this._alertWindow = new BasicAlert();
			this._alertWindow.OnNotificationClicked += this.OnNotificationClicked;
			// Each pop-up window is positioned relative to this form through MoveWindow.
			this._alertWindow.MoveWindow(this);
			if (Configuration.IsMediaPlayerInstalled())
			{
				// The video player exists only when a media player is installed; ShowVideoPlayer
				// and the video browser handler check the same condition before using it.
				this._videoPlayer = new VideoPlayer();
				this._videoPlayer.MoveWindow(this);
			}
			this._aboutForm = new About();
			this._aboutForm.MoveWindow(this);
			this._extendedAlertWindow = new ExtendedAlert();
			this._extendedAlertWindow.MoveWindow(this);
			if (Configuration.EnableDarkTheme)
			{
				this.toolStrip1.Renderer = new ToolstripRenderer();
			}
			if (Configuration.AutoPurgeOnStartup)
			{
				// Toggling from the designer's unchecked state turns auto-purge on and triggers an
				// immediate UpdateUI.
				this.ToggleAutoPurge();
			}
			this.CheckForNewVersion();
			this.EnableDevTools();
		}

		/// <summary>
		/// Saved coordinates of -1 mean "not stored" and leave the designer size and position in
		/// place. The remaining window events are hooked only here, after geometry is restored, so
		/// restoring it does not trigger a save.
		/// </summary>
		private void TwitterInAnApp_Load(object sender, EventArgs e)
		{
			if (Configuration.LastLeft != -1 && Configuration.LastTop != -1)
			{
				base.Location = new System.Drawing.Point(Configuration.LastLeft, Configuration.LastTop);
			}
			if (Configuration.LastHeight != -1)
			{
				base.Height = Configuration.LastHeight;
			}
			if (Configuration.LastWidth != -1)
			{
				base.Width = Configuration.LastWidth;
			}
			// Start-minimized with close-to-tray is deferred to the first Activated event through
			// _startupHide; without close-to-tray the window simply starts minimized.
			if (Configuration.StartMinimized)
			{
				if (Configuration.EnableCloseToTray)
				{
					this._startupHide = true;
				}
				else
				{
					base.WindowState = FormWindowState.Minimized;
				}
			}
			else if (Configuration.StartMaximized)
			{
				base.WindowState = FormWindowState.Maximized;
			}
			base.Resize += this.TwitterInAnApp_Resize;
			base.FormClosing += this.TwitterInAnApp_FormClosing;
			base.Activated += this.TwitterInAnApp_Activated;
			base.LocationChanged += this.OnLocationChanged;
		}

		private void OnLocationChanged(object sender, EventArgs eventArgs)
		{
			// Only normal-state positions are persisted; the configuration is saved on every move.
			if (base.WindowState != FormWindowState.Maximized && base.WindowState != FormWindowState.Minimized)
			{
				Configuration.LastTop = base.Top;
				Configuration.LastLeft = base.Left;
				Configuration.SaveConfiguration();
			}
		}

		/// <summary>
		/// Hovering the tray icon shows the basic alert only when neither alert window is already
		/// visible and there are pending notifications.
		/// </summary>
		private void notifyIcon1_MouseMove(object sender, MouseEventArgs e)
		{
			bool noAlertVisible = (this._alertWindow == null || !this._alertWindow.Visible) && (this._extendedAlertWindow == null || !this._extendedAlertWindow.Visible);
			if (noAlertVisible)
			{
				bool hasNotifications = NotificationParser.Notifications.Count > 0;
				if (hasNotifications)
				{
					this._alertWindow.Show(this);
				}
			}
		}

		private void OnNotificationClicked(object sender, EventArgs eventArgs)
		{
			this._alertWindow.Hide();
			this.ShowApp();
		}

		/// <summary>
		/// Creates the player with the discovered sound as its only playlist entry and no repeat.
		/// Any failure is swallowed, which leaves _player null so PlayNotification does nothing.
		/// </summary>
		private void InitializePlayer()
		{
			try
			{
				this._player = new MediaPlayer("registered.user@mail.example", "YOUR_REGISTRATION_KEY", new string[]
				{
					this._defaultNotificationSound
				}, 0);
				this._player.Initialise();
				this._player.RepeatMode(MediaPlayer.Repeat_Mode.Mode_None, false);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Refresh is disabled at every state change and re-enabled by AfterDocumentLoaded once a
		/// positive content width is measured.
		/// </summary>
		private async void _twitterBrowser_LoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
		{
			this.EnableRefresh(false);
			if (!e.IsLoading)
			{
				this.AfterDocumentLoaded();
				this.GetBrowserNotificationSound();
				if (Configuration.EnableObserverMode)
				{
					this.EnableObserverMode();
				}
			}
		}

		private async void InjectLocalCSSFile()
		{
			string linkElement = "<link rel=\"stylesheet\" type=\"text/css\" href=\"file://twitterinanappcustom.css\">";
			// The doubled braces are string.Format escapes; the script appends the link element to
			// the head with jQuery.
			string jsDec = string.Format("(function() {{ $('head').append('{0}'); return true;}}) ();", linkElement);
			await this._twitterBrowser.GetMainFrame().EvaluateScriptAsync(jsDec, null);
		}

		/// <summary>
		/// Typed as object so it matches ParameterizedThreadStart and can re-invoke itself on the
		/// UI thread.
		/// </summary>
		private async void SetWindowWidth(object intWidth)
		{
			if (base.InvokeRequired)
			{
				base.Invoke(new ParameterizedThreadStart(this.SetWindowWidth), new object[]
				{
					intWidth
				});
			}
			else
			{
				bool hasWidth = intWidth != null;
				if (hasWidth)
				{
					int width = 0;
					// A value that does not parse leaves width at 0 and is ignored. For example
					// 1230 sets the form width to 1230, while "abc" changes nothing.
					int.TryParse(intWidth.ToString(), out width);
					bool isPositive = width > 0;
					if (isPositive)
					{
						this.Width = width;
					}
				}
			}
		}

		private async void EnableRefresh(object isEnabled)
		{
			if (base.InvokeRequired)
			{
				base.Invoke(new ParameterizedThreadStart(this.EnableRefresh), new object[]
				{
					isEnabled
				});
			}
			else
			{
				// Values that are not bool are ignored, so the button keeps its current state.
				bool isBool = isEnabled is bool;
				if (isBool)
				{
					this.btnRefresh.Enabled = (bool)isEnabled;
				}
			}
		}

		/// <summary>
		/// Marks notifications as seen: it stops flashing, restores the normal tray icon loaded
		/// from the Images folder beside the executable, and replaces the notification list with an
		/// empty one.
		/// </summary>
		private void BrowserActivated()
		{
			this._doFlash = false;
			FileInfo fileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
			this.notifyIcon1.Icon = Images.LoadIcon(string.Format("{0}\\{1}", fileInfo.Directory, "Images\\TwitterLogoTransparent.ico"));
			NotificationParser.Notifications = new List<NotificationParser.Notification>();
		}

		/// <summary>
		/// Runs on every activation of the form, and can also be called by other classes, because
		/// it is public.
		/// </summary>
		public void ResetNotificationState()
		{
			this.BrowserActivated();
			this.notifyIcon1.Text = Properties.Resources.NoNewActivityText;
			bool extendedAlertVisible = this._extendedAlertWindow != null && this._extendedAlertWindow.Visible;
			if (extendedAlertVisible)
			{
				this._extendedAlertWindow.AnimateOut();
			}
		}

		private void TwitterInAnApp_Activated(object sender, EventArgs e)
		{
			if (this._startupHide)
			{
				this._startupHide = false;
				base.Hide();
			}
			this.ResetNotificationState();
		}

		/// <summary>
		/// A user close while _allowClose is false is cancelled, and with close-to-tray on the
		/// window is hidden instead. Other close reasons are never cancelled here.
		/// </summary>
		private void TwitterInAnApp_FormClosing(object sender, FormClosingEventArgs e)
		{
			bool userClosing = e.CloseReason == CloseReason.UserClosing;
			if (userClosing)
			{
				e.Cancel = !this._allowClose;
				if (Configuration.EnableCloseToTray)
				{
					base.Hide();
				}
			}
            if (!e.Cancel)
			{
				// Cleanup runs only when the close really proceeds: CEF is shut down, the alert
				// windows are closed and nulled, the tray icon is removed and the player is
				// stopped.
				Cef.Shutdown();
				bool hasExtendedAlert = this._extendedAlertWindow != null;
				if (hasExtendedAlert)
				{
					this._extendedAlertWindow.Close();
					this._extendedAlertWindow = null;
				}
				bool hasAlert = this._alertWindow != null;
				if (hasAlert)
				{
					this._alertWindow.Close();
					this._alertWindow = null;
				}
				this.notifyIcon1.Icon = null;
				this.notifyIcon1.Dispose();
				bool hasPlayer = this._player != null;
				if (hasPlayer)
				{
					this._player.StopPlaying(true);
					this._player = null;
				}
				GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
				GC.WaitForPendingFinalizers();
			}
		}

		/// <summary>
		/// Sets _allowClose before Close so that FormClosing lets the close through even with
		/// close-to-tray on.
		/// </summary>
		private void CloseApp()
		{
			this._allowClose = true;
			base.Close();
		}

		private void NotifyIcon1OnMouseDown(object sender, MouseEventArgs mouseEventArgs)
		{
			bool isLeftButton = mouseEventArgs.Button == MouseButtons.Left;
			if (isLeftButton)
			{
				this.ShowApp();
			}
		}

		/// <summary>
		/// In observer mode the window is always maximized; otherwise it returns to the state
		/// recorded by WndProc before the last minimize or close.
		/// </summary>
		private void ShowApp()
		{
			bool isHidden = !base.Visible;
			if (isHidden)
			{
				base.Show();
			}
			if (Configuration.EnableObserverMode)
			{
				base.WindowState = FormWindowState.Maximized;
			}
			else
			{
				base.WindowState = this._previousState;
			}
			this.BringToFront();
			base.Activate();
			this.notifyIcon1.Text = Properties.Resources.NoNewActivityText;
		}

		/// <summary>
		/// Takes a snapshot of the settings before the modal dialog and, on OK, compares them with
		/// the new values so that only the behaviour that changed is reapplied.
		/// </summary>
		private void ShowSettings()
		{
			bool noOptionsWindow = this._optionsWindows == null;
			if (noOptionsWindow)
			{
				this._optionsWindows = new Options();
			}
			Theme.ApplyTheme(this._optionsWindows);
			Configuration.DestinationSite targetSite = Configuration.TargetSite;
			bool autoSizeToContent = Configuration.AutoSizeToContent;
			bool autoHideToolbar = Configuration.AutoHideToolbar;
			bool enableDarkTheme = Configuration.EnableDarkTheme;
			bool enableObserverMode = Configuration.EnableObserverMode;
			bool enableFacebook = Configuration.EnableFacebook;
			bool removeConversationLink = Configuration.RemoveConversationLink;
			bool optionsHidden = !this._optionsWindows.Visible;
			if (optionsHidden)
			{
				bool accepted = this._optionsWindows.ShowDialog() == DialogResult.OK;
				if (accepted)
				{
					// Reloads the Twitter page when the target site changed, and re-measures the
					// content when only AutoSizeToContent changed.
					this.SetupAppBehaviour(Configuration.TargetSite != targetSite, Configuration.AutoSizeToContent != autoSizeToContent);
					bool toolbarPinned = autoHideToolbar && !Configuration.AutoHideToolbar;
					if (toolbarPinned)
					{
						this.ShowToolbar();
					}
					else
					{
						bool toolbarAutoHidden = !autoHideToolbar && Configuration.AutoHideToolbar;
						if (toolbarAutoHidden)
						{
							this.HideToolbar();
						}
					}
					bool darkThemeDisabled = enableDarkTheme && !Configuration.EnableDarkTheme;
					if (darkThemeDisabled)
					{
						this.toolStrip1.Renderer = null;
					}
					else
					{
						if (Configuration.EnableDarkTheme)
						{
							this.toolStrip1.Renderer = new ToolstripRenderer();
						}
					}
					bool themeChanged = enableDarkTheme != Configuration.EnableDarkTheme;
					if (themeChanged)
					{
						// The page theme is only switched when the dark-theme flag actually
						// flipped.
						TwitterInjection.SwitchTheme(this._twitterBrowser, Configuration.EnableDarkTheme ? "dark" : "light");
					}
					bool observerModeEnabled = !enableObserverMode && Configuration.EnableObserverMode;
					if (observerModeEnabled)
					{
						this.EnableObserverMode();
						this.ShowToolbar();
						this._animationTimer.Start();
					}
					else
					{
						bool observerModeDisabled = enableObserverMode && !Configuration.EnableObserverMode;
						if (observerModeDisabled)
						{
							// Shows and then hides the toolbar so it settles back into the
							// auto-hide layout after the border is restored.
							this.DisableObserverMode();
							this.ShowToolbar();
							this.HideToolbar();
						}
					}
					// A changed conversation-link setting reloads the page; otherwise the CSS
					// tweaks are cleared and applied again in place.
					bool conversationLinkChanged = removeConversationLink != Configuration.RemoveConversationLink;
					if (conversationLinkChanged)
					{
						this.btnRefresh_Click(null, null);
					}
					else
					{
						TwitterCSSHacks.ClearCSS(this._twitterBrowser);
						TwitterCSSHacks.ApplyCSS(this._twitterBrowser);
					}
					bool facebookChanged = Configuration.EnableFacebook != enableFacebook;
					if (facebookChanged)
					{
						this.SetupUI();
					}
				}
				this.EnableDevTools();
			}
		}

		public void ShowVideoPlayer(object videoLink)
		{
			if (Configuration.IsMediaPlayerInstalled())
			{
				// Links containing "t.co" are loaded in the hidden video browser so the final
				// video URL can be resolved; any other link goes straight to the player.
				bool isShortLink = videoLink.ToString().Contains("t.co");
				if (isShortLink)
				{
					this.LoadVideo(videoLink.ToString());
				}
				else
				{
					this._videoPlayer.Show(this, videoLink.ToString());
				}
			}
			else
			{
				MessageBox.Show("Unable to play video, as Windows Media Player is not installed.", "Video Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		private void EnableDevTools()
		{
			bool showFacebookDevTools = Configuration.EnableDevTools && Configuration.EnableFacebook;
			if (showFacebookDevTools)
			{
				this.btnFacebookDevTools.Visible = true;
			}
			else
			{
                this.btnFacebookDevTools.Visible = false;
			}
			this.btnDevTools.Visible = Configuration.EnableDevTools;
			this.separatorDevTools.Visible = Configuration.EnableDevTools;
		}

		/// <summary>
		/// Minimizing with close-to-tray on hides the form. In normal state, AutoSizeToContent
		/// stores -1 so that the next start keeps the default size and the measured content width
		/// applies instead.
		/// </summary>
		private void TwitterInAnApp_Resize(object sender, EventArgs e)
		{
			bool minimizedToTray = base.WindowState == FormWindowState.Minimized && Configuration.EnableCloseToTray;
			if (minimizedToTray)
			{
				base.Hide();
			}
			bool isNormalState = base.WindowState != FormWindowState.Maximized && base.WindowState != FormWindowState.Minimized;
			if (isNormalState)
			{
				if (Configuration.AutoSizeToContent)
				{
					Configuration.LastWidth = -1;
					Configuration.LastHeight = -1;
				}
				else
				{
					Configuration.LastWidth = base.Width;
					Configuration.LastHeight = base.Height;
				}
				Configuration.SaveConfiguration();
			}
		}

		/// <summary>
		/// One-second UI timer; _mentionTimer_Tick turns it into a five-second notification poll.
		/// </summary>
		private void SetupMentionTimer()
		{
			this._UIHandlingTimer = new System.Windows.Forms.Timer();
			this._UIHandlingTimer.Interval = 1000;
			this._UIHandlingTimer.Tick += this._mentionTimer_Tick;
			this._UIHandlingTimer.Start();
		}

		/// <summary>
		/// The timer is stopped while the tick runs and restarted at the end, so an UpdateUI still
		/// awaiting page source never overlaps the next one. The Facebook page is reloaded before
		/// each poll so its source is current.
		/// </summary>
		private async void _mentionTimer_Tick(object sender, EventArgs e)
		{
			this._UIHandlingTimer.Stop();
			this._notificationElapsedTimer++;
			bool intervalElapsed = this._notificationElapsedTimer == 5;
			if (intervalElapsed)
			{
				this._notificationElapsedTimer = 0;
				if (Configuration.EnableFacebook)
				{
					if (this._facebookBrowser.IsBrowserInitialized)
					{
						this._facebookBrowser.Reload();
					}
				}
				await this.UpdateUI();
			}
			this._UIHandlingTimer.Start();
		}

		private async void GetBrowserNotificationSound()
		{
            // Returns the src of the last source element whose type is audio/mp3.
            const string script = @"
			
			(function() { 
			
			var contentWidth = 0; 
			var soundTypes = $('source'); 
			var soundType = '';

			$.each(soundTypes, function () {
				soundType = $(this).attr('type');

				if (soundType == 'audio/mp3') {
					sourceSound = $(this).attr('src');
				}
			});
			
			return sourceSound; 
				
			}) 
			
			();";
            JavascriptResponse response = await this._twitterBrowser.GetMainFrame().EvaluateScriptAsync(script, null);
			// The player is created only once, from the first sound found; later loads update the
			// stored URL but do not rebuild the player.
			if (response.Success)
			{
				this._defaultNotificationSound = response.Result.ToString();
				bool noPlayer = this._player == null;
				if (noPlayer)
				{
					this.InitializePlayer();
				}
			}
		}

		private async void AfterFacebookDocumentLoaded()
		{
	    }

		private async void AfterDocumentLoaded()
		{
            // Sums the outer widths, margins included, of the header and of every column, plus 24.
            // For example a 60-pixel header and two 310-pixel columns give 704.
            const string script = 
			@"
			(function() 
			{
				var contentWidth = 0;

				var composeColumn = $('.js-app-header');
				var contentColumns = $('.js-column');

				if (composeColumn.length > 0)
				{
					contentWidth += $(composeColumn).outerWidth(true);
				}

				if (contentColumns.length > 0)
				{

					$.each(contentColumns, function(){
						contentWidth += $(this).outerWidth(true);
					});
				}
				
				return contentWidth + 24; 
			})
			
			();

			";
            JavascriptResponse javascriptResponse = await this._twitterBrowser.GetMainFrame().EvaluateScriptAsync(script, null);
			bool hasResponse = javascriptResponse != null;
			if (hasResponse)
			{
				bool hasResult = javascriptResponse.Result != null;
				if (hasResult)
				{
					int contentWidth = 0;
					int.TryParse(javascriptResponse.Result.ToString(), out contentWidth);
					bool isPositive = contentWidth > 0;
					if (isPositive)
					{
						this.EnableRefresh(true);
						// The window is only resized to the content when auto-size is on and
						// observer mode is off, because observer mode keeps the window maximized.
						bool resizeWindow = Configuration.AutoSizeToContent && !Configuration.EnableObserverMode;
						if (resizeWindow)
						{
							this.SetWindowWidth(contentWidth);
						}
					}
				}
			}
			// CSS tweaks and injections are applied after every load, whether or not the width
			// could be measured.
			TwitterCSSHacks.ApplyCSS(this._twitterBrowser);
			TwitterInjection.PerformInjections(this._twitterBrowser);
		}

		/// <summary>
		/// Hides the header and drawer columns, moves the content to the left edge, and makes the
		/// window borderless and maximized.
		/// </summary>
		private async void EnableObserverMode()
		{
            string script =
			@"

			(function() 
			{
				var composeColumn = $('.js-app-header');
				var accountManagerColumn = $('.js-drawer');
				var jsContent = $('.js-app-content');

				if (composeColumn.length > 0)
				{
					$(composeColumn).css('visibility', 'hidden');
				}

				if (accountManagerColumn.length > 0)
				{
					$(accountManagerColumn).css('visibility', 'hidden');
				}

				if (jsContent.length > 0)
				{
					$(jsContent).css('left', '0px');
				}
						
				return composeColumn != null;
			})
						
			();

			";
            this.EnableObserverModeBorder();
            await this._twitterBrowser.GetMainFrame().EvaluateScriptAsync(script, null);
		}

		/// <summary>
		/// Invoke re-runs the method on the UI thread when called from elsewhere, because it
		/// changes form properties.
		/// </summary>
		private void EnableObserverModeBorder()
		{
			if (base.InvokeRequired)
			{
				base.Invoke(new ThreadStart(this.EnableObserverModeBorder));
			}
			else
			{
				base.FormBorderStyle = FormBorderStyle.None;
				base.WindowState = FormWindowState.Maximized;
			}
		}

		private void DisableObserverModeBorder()
		{
			if (base.InvokeRequired)
			{
				base.Invoke(new ThreadStart(this.DisableObserverModeBorder));
			}
			else
			{
				base.FormBorderStyle = FormBorderStyle.Sizable;
				base.WindowState = FormWindowState.Normal;
			}
		}

		/// <summary>
		/// Reverses observer mode: it clears the hidden visibility, moves the content back to 50px
		/// and returns to a sizable border in normal state.
		/// </summary>
		private async void DisableObserverMode()
		{
            string script =
			@"

			(function() 
			{
				var composeColumn = $('.js-app-header');
				var accountManagerColumn = $('.js-drawer');
				var jsContent = $('.js-app-content');

				if (composeColumn.length > 0)
				{
					$(composeColumn).css('visibility', '');
				}

				if (accountManagerColumn.length > 0)
				{
					$(accountManagerColumn).css('visibility', '');
				}

				if (jsContent.length > 0)
				{
					$(jsContent).css('left', '50px');
				}
						
				return composeColumn != null;
			})

			();

			";
            this.DisableObserverModeBorder();
            await this._twitterBrowser.GetMainFrame().EvaluateScriptAsync(script, null);
		}

		private async void CheckCSSInjection()
		{
            // Finds the href of the last link element whose href contains "custom.css".
            string script =@"

			(function() 
			{
				var activeLinks = $('link');
				var cssLocation = '';

				$.each(activeLinks, function() {

					var linkRef = $(this).attr('href');

					if (linkRef.indexOf('custom.css') > -1) {
						cssLocation = linkRef;
					}
				});

				return cssLocation; 
			})
						
			();

			";
            await this._twitterBrowser.GetMainFrame().EvaluateScriptAsync(script, null);
		}

		/// <summary>
		/// The main notification poll. It reads the source of each browser that is initialized and
		/// not loading, checks it for new Twitter and Facebook items, alerts the user, and
		/// optionally purges content. Any exception ends the pass silently.
		/// </summary>
		private async Task UpdateUI()
		{
			try
			{
				string twitterSource = string.Empty;
				string facebookSource = string.Empty;
				bool hasTwitterNotifications = false;
				bool hasFacebookNotifications = false;
				if (this._twitterBrowser.IsBrowserInitialized)
				{
					if (!this._twitterBrowser.IsLoading)
					{
						twitterSource = await this._twitterBrowser.GetBrowser().MainFrame.GetSourceAsync();
					}
				}
				if (this._facebookBrowser.IsBrowserInitialized)
				{
					if (!this._facebookBrowser.IsLoading)
					{
						facebookSource = await this._facebookBrowser.GetBrowser().MainFrame.GetSourceAsync();
					}
				}
				bool hasTwitterSource = !string.IsNullOrEmpty(twitterSource);
				if (hasTwitterSource)
				{
					hasTwitterNotifications = NotificationParser.HasNewTwitterNotifications(twitterSource, ref this._isStartupCheck, false);
				}
				bool hasFacebookSource = !string.IsNullOrEmpty(facebookSource);
				if (hasFacebookSource)
				{
					hasFacebookNotifications = NotificationParser.HasNewFacebookNotifications(facebookSource, ref this._isStartupCheck, false);
				}
				bool hasNewNotifications = hasTwitterNotifications || hasFacebookNotifications;
				if (hasNewNotifications)
				{
					// The user is alerted when the app is not focused, during the startup check,
					// or when NotifyWhenFocussed is set.
					bool shouldNotify = !ApplicationUtility.ApplicationIsActivated() || this._isStartupCheck || Configuration.NotifyWhenFocussed;
					if (shouldNotify)
					{
						bool hasNotifications = NotificationParser.Notifications.Count > 0;
						if (hasNotifications)
						{
							FileInfo fileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
							this.notifyIcon1.Icon = Images.LoadIcon(string.Format("{0}\\{1}", fileInfo.Directory, "Images\\TwitterLogoNewActivity.ico"));
							this.notifyIcon1.Text = Properties.Resources.NewActivityText;
						}
						this._doFlash = Configuration.FlashOnMention;
						if (Configuration.NotifyOnMention)
						{
							this.PlayNotification();
							if (Configuration.ExtendedNotifications)
							{
								// The extended alert window is set up once, from the first Twitter
								// source, before it is shown with the current notification list.
								bool notInitialized = !this._extendedAlertWindow.IsInitialized;
								if (notInitialized)
								{
									this._extendedAlertWindow.SetupWindow(twitterSource);
								}
								this._extendedAlertWindow.Show(this, NotificationParser.Notifications);
							}
							else
							{
								this._alertWindow.Show(this);
							}
						}
					}
					Configuration.SaveConfiguration();
				}
				// Pending notifications while the app is focused count as seen, which resets the
				// tray icon and clears the list.
				bool seenByUser = NotificationParser.Notifications.Count > 0 && ApplicationUtility.ApplicationIsActivated();
				if (seenByUser)
				{
					this.BrowserActivated();
				}
				if (this._doFlash)
				{
					FlashWindow.Flash(this);
				}
				if (this.btnAutoPurge.Checked)
				{
					// Purging uses the source read on this pass; Facebook content is only purged
					// when the Facebook pane is enabled.
					ColumnAnalyzer.PurgeTwitterContent(this._twitterBrowser, twitterSource);
					if (Configuration.EnableFacebook)
					{
						ColumnAnalyzer.PurgeFacebookContent(this._facebookBrowser, facebookSource);
					}
				}
			}
			catch (Exception)
			{
			}
		}

		private void PlayNotification()
		{
			try
			{
				// Sound plays only when the player exists, a sound URL was found and sounds are
				// enabled; any playback error is swallowed.
				bool canPlay = this._player != null && !string.IsNullOrEmpty(this._defaultNotificationSound) && Configuration.EnableSounds;
				if (canPlay)
				{
					this._player.StartPlaying(0f);
				}
			}
			catch (Exception)
			{
			}
		}

		private void btnOptions_Click(object sender, EventArgs e)
		{
			this.ShowSettings();
		}

		/// <summary>
		/// The Facebook pane only gets an address when the target site is TweetDeck; every other
		/// site leaves it empty.
		/// </summary>
		private string GetFacebookTargetURL()
		{
			string result = string.Empty;
			if (Configuration.TargetSite == Configuration.DestinationSite.TweetDeck)
			{
				result = "https://m.facebook.com";
			}
			return result;
		}

		private string GetTwitterTargetURL()
		{
			string result = string.Empty;
			switch (Configuration.TargetSite)
			{
			case Configuration.DestinationSite.TweetDeck:
				result = "https://tweetdeck.twitter.com";
				break;
			case Configuration.DestinationSite.Mobile:
				result = "https://mobile.twitter.com";
				break;
			case Configuration.DestinationSite.Twitter:
				result = "https://twitter.com";
				break;
			case Configuration.DestinationSite.BrowserSupportTestSite:
				result = "http://html5test.com/";
				break;
			}
			return result;
		}

		/// <summary>
		/// Applies the tray, close-button and theme settings. The first flag reloads the Twitter
		/// page at the address for the current target site, and the second re-measures the content.
		/// </summary>
		private void SetupAppBehaviour(bool refreshTargetUrl, bool refreshContentSize)
		{
			this.notifyIcon1.ContextMenuStrip = this.mnuAppMenu;
			if (Configuration.EnableCloseToTray)
			{
				this.btnClose.Text = Properties.Resources.CloseButtonText;
				this._allowClose = false;
				bool visibleAndMinimized = base.Visible && base.WindowState == FormWindowState.Minimized;
				if (visibleAndMinimized)
				{
					base.Hide();
				}
			}
			else
			{
				this.btnClose.Text = Properties.Resources.ExitButtonText;
				this._allowClose = true;
				bool isHidden = !base.Visible;
				if (isHidden)
				{
					base.Show();
				}
			}
			Theme.ApplyTheme(this);
			Theme.ApplyTheme(this.lblNewVersion);
			if (refreshTargetUrl)
			{
				string targetUrl = string.Empty;
				switch (Configuration.TargetSite)
				{
				case Configuration.DestinationSite.TweetDeck:
					targetUrl = "https://tweetdeck.twitter.com";
					break;
				case Configuration.DestinationSite.Mobile:
					targetUrl = "https://mobile.twitter.com";
					break;
				case Configuration.DestinationSite.Twitter:
					targetUrl = "https://twitter.com";
					break;
				case Configuration.DestinationSite.BrowserSupportTestSite:
					targetUrl = "http://html5test.com/";
					break;
				}
				bool hasTargetUrl = !string.IsNullOrEmpty(targetUrl);
				if (hasTargetUrl)
				{
					this._twitterBrowser.Load(targetUrl);
				}
			}
			// Equivalent to !refreshTargetUrl && refreshContentSize: re-measuring is skipped when
			// the page is reloading anyway, since the load handler measures it again. For example
			// (false, true) re-measures, while (true, true) does not.
			bool refreshContent = !(refreshTargetUrl || !refreshContentSize);
			if (refreshContent)
			{
				this.AfterDocumentLoaded();
				this.AfterFacebookDocumentLoaded();
			}
		}

		/// <summary>
		/// Any open options window is closed first; the form close then goes through FormClosing,
		/// which may only hide the form when close-to-tray is on.
		/// </summary>
		private void btnClose_Click(object sender, EventArgs e)
		{
			bool hasOptionsWindow = this._optionsWindows != null;
			if (hasOptionsWindow)
			{
				this._optionsWindows.Close();
				this._optionsWindows = null;
			}
			base.Close();
		}

		private void btnAbout_Click(object sender, EventArgs e)
		{
			this._aboutForm.Show(this, Utilities.BuildVersion());
		}

		private void btnDevTools_Click(object sender, EventArgs e)
		{
            this._twitterBrowser.ShowDevTools();
        }

		/// <summary>
		/// Mouse enter shows the toolbar and stops the timer, while leave and hover restart the
		/// 5000 ms timer that hides it. The final call starts the timer once, if auto-hide is on.
		/// </summary>
		private void BindAnimationFunctions()
		{
			this.toolStrip1.MouseEnter += this.Navigation_MouseEnter;
			this.toolStrip1.MouseLeave += this.ResetAnimationTimer;
			this.toolStrip1.MouseHover += this.OnMouseHover;
			this._animationTimer.Interval = 5000;
			this._animationTimer.Tick += this._accordionAnimation_Tick;
			this.ResetAnimationTimer(this, null);
		}

		private void _accordionAnimation_Tick(object sender, EventArgs e)
		{
			this._animationTimer.Stop();
			if (Configuration.AutoHideToolbar)
			{
				this.HideToolbar();
			}
		}

		private void Navigation_MouseEnter(object sender, EventArgs e)
		{
			bool showToolbar = !this._isAnimating && Configuration.AutoHideToolbar;
			if (showToolbar)
			{
				this.ShowToolbar();
			}
			this.CancelAnimationTimer(null, null);
		}

		private void OnMouseHover(object sender, EventArgs eventArgs)
		{
			this.ResetAnimationTimer(sender, eventArgs);
		}

		/// <summary>
		/// Slides the toolbar to Top 0 over 500 ms and sets _isAnimating until the transition
		/// completes.
		/// </summary>
		private void ShowToolbar()
		{
			Theme.ApplyTheme(this);
			Theme.ApplyTheme(this.lblNewVersion);
			Transition transition = new Transition(new TransitionType_Acceleration(500));
			transition.TransitionCompletedEvent += this.transition_completed;
			transition.add(this.toolStrip1, "Top", 0);
			this.toolStrip1.BringToFront();
			transition.run();
			this._isAnimating = true;
		}

		/// <summary>
		/// Slides the toolbar to Top -23 over 500 ms, moving it above the visible area.
		/// </summary>
		private void HideToolbar()
		{
			Transition transition = new Transition(new TransitionType_Acceleration(500));
			transition.TransitionCompletedEvent += this.transition_completed;
			transition.add(this.toolStrip1, "Top", -23);
			this.toolStrip1.BringToFront();
			transition.run();
		}

		/// <summary>
		/// Once a slide finishes, the browser panel is laid out for the toolbar mode. With
		/// auto-hide it starts at Top 1 under the overlaying toolbar; otherwise it starts just
		/// under the toolbar, overlapping it by one pixel.
		/// </summary>
		private void transition_completed(object sender, Transition.Args e)
		{
			if (Configuration.AutoHideToolbar)
			{
				this.panBrowser.Top = 1;
			}
			else
			{
				this.panBrowser.Top = this.toolStrip1.Top + this.toolStrip1.Height - 1;
				this.panBrowser.BringToFront();
			}
			// The panel fills the form height less its top and 40 pixels; a 700-pixel form with
			// the panel at Top 1 gives 659.
			this.panBrowser.Height = base.Height - this.panBrowser.Top - 40;
			this._twitterBrowser.Height = this.panBrowser.Height;
			this._isAnimating = false;
		}

		private void CancelAnimationTimer(object sender, EventArgs eventArgs)
		{
			this._animationTimer.Stop();
		}

		/// <summary>
		/// Always stops the timer first, so starting it again restarts the full interval rather
		/// than adding a second one.
		/// </summary>
		private void ResetAnimationTimer(object sender, EventArgs eventArgs)
		{
			if (Configuration.AutoHideToolbar)
			{
				this.CancelAnimationTimer(null, null);
				this._animationTimer.Start();
			}
			else
			{
				this.CancelAnimationTimer(null, null);
			}
		}

		private void btnRefresh_Click(object sender, EventArgs e)
		{
            this._twitterBrowser.Reload();
		}

		/// <summary>
		/// Turning auto-purge on starts an UpdateUI pass right away without awaiting it, so a purge
		/// happens before the next poll.
		/// </summary>
		private void ToggleAutoPurge()
		{
			this.btnAutoPurge.Checked = !this.btnAutoPurge.Checked;
			this.btnAutoPurge.Text = (this.btnAutoPurge.Checked ? "Auto-purge is: ON" : "Auto-purge is: OFF");
			if (this.btnAutoPurge.Checked)
			{
				this.UpdateUI();
			}
		}

		private void btnAutoPurge_Click(object sender, EventArgs e)
		{
			this.ToggleAutoPurge();
		}

		private void mnuResetWindow_Click(object sender, EventArgs e)
		{
			this.ShowApp();
			base.CenterToScreen();
		}

		/// <summary>
		/// Uses a local startup flag so this test does not change the shared _isStartupCheck, then
		/// shows the extended alert with whatever the parser collected.
		/// </summary>
		private async void btnTestNotification_Click(object sender, EventArgs e)
		{
            string source = await this._twitterBrowser.GetBrowser().MainFrame.GetSourceAsync();
			bool notInitialized = !this._extendedAlertWindow.IsInitialized;
			if (notInitialized)
			{
				this._extendedAlertWindow.SetupWindow(source);
			}
			bool isStartupCheck = false;
			NotificationParser.HasNewTwitterNotifications(source, ref isStartupCheck, true);
			this._extendedAlertWindow.Show(this, NotificationParser.Notifications);
		}

		/// <summary>
		/// First removes, on a background thread, any extracted folder left from the current
		/// version: "1.2.3" maps to the folder twitterinanapp_1_2_3 under Downloads. Delete errors
		/// are ignored. It then checks for a newer version and, if there is one, shows a link label
		/// that carries the version state in its Tag.
		/// </summary>
		private async void CheckForNewVersion()
		{
            await Task.Run(delegate()
			{
				string appVersion = Utilities.BuildVersion();
				string fileName = string.Format("twitterinanapp_{0}", appVersion.Replace(".", "_"));
				string userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
				string downloadLocation = Path.Combine(userProfile, string.Format("Downloads\\{0}", fileName));
				bool downloadExists = Directory.Exists(downloadLocation);
				if (downloadExists)
				{
					try
					{
						Directory.Delete(downloadLocation, true);
					}
					catch (Exception)
					{
					}
				}
			});
			VersionChecker.VersionState latestVersion = await Task.Run<VersionChecker.VersionState>(() => VersionChecker.CheckVersion());
			if (latestVersion.IsNewVersion)
			{
                this.lblNewVersion.Text = string.Format("New version available: v{0}", latestVersion.Version);
                this.lblNewVersion.Visible = true;
				this.lblNewVersion.Tag = latestVersion;
			}
		}

		/// <summary>
		/// Disables the label so the download cannot be started twice, then downloads the version
		/// stored in its Tag.
		/// </summary>
		private void btnVersionCheck_Click(object sender, EventArgs e)
		{
			this.lblNewVersion.Enabled = false;
			VersionChecker.VersionState versionState = this.lblNewVersion.Tag as VersionChecker.VersionState;
			bool hasVersionState = versionState != null;
			if (hasVersionState)
			{
				this.DownloadNewVersion(versionState);
			}
		}

		private async void DownloadNewVersion(VersionChecker.VersionState downloadInfo)
		{
            await Task.Run(delegate()
			{
				this.BeginDownload(downloadInfo);
			});
		}

		/// <summary>
		/// The local file name is the last segment of the URL path, saved under the user's
		/// Downloads folder; for example a path ending in /files/app.zip saves as
		/// Downloads\app.zip. The version state is passed as UserState for the completion handler.
		/// </summary>
		private void BeginDownload(VersionChecker.VersionState downloadInfo)
		{
			Thread thread = new Thread(delegate()
			{
				string userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
				string downloadPattern = Path.Combine(userProfile, "Downloads/{0}");
				Uri uri = new Uri(downloadInfo.Url);
				string remotePath = uri.PathAndQuery.Replace('/', Path.DirectorySeparatorChar);
				FileInfo fileInfo = new FileInfo(remotePath);
				WebClient webClient = new WebClient();
				webClient.DownloadProgressChanged += this.client_DownloadProgressChanged;
				webClient.DownloadFileCompleted += this.client_DownloadFileCompleted;
				webClient.DownloadFileAsync(new Uri(downloadInfo.Url), string.Format(downloadPattern, fileInfo.Name), downloadInfo);
			});
			thread.Start();
		}

		/// <summary>
		/// WebClient raises this event off the UI thread, so the label is updated through
		/// BeginInvoke.
		/// </summary>
		private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			this.BeginInvoke(new MethodInvoker(delegate()
			{
				this.lblNewVersion.Text = string.Format("Downloading: {0} %", e.ProgressPercentage);
			}));
		}

		/// <summary>
		/// Rebuilds the same download path as BeginDownload, extracts the zip into a folder named
		/// after the file without its extension, and runs setup.exe from that folder, closing the
		/// app once setup has started.
		/// </summary>
		private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			this.BeginInvoke(new MethodInvoker(delegate()
			{
				VersionChecker.VersionState versionState = e.UserState as VersionChecker.VersionState;
				bool failed = e.Error != null;
				if (failed)
				{
					MessageBox.Show(string.Format("Failed to download file: {0}", versionState.Url), "Download Failed", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				else
				{
					try
					{
						string userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
						string downloadPattern = Path.Combine(userProfile, "Downloads/{0}");
						Uri uri = new Uri(versionState.Url);
						string remotePath = uri.PathAndQuery.Replace('/', Path.DirectorySeparatorChar);
						FileInfo remoteFile = new FileInfo(remotePath);
						FileInfo downloadedFile = new FileInfo(string.Format(downloadPattern, remoteFile.Name));
						// Cuts the full name at its extension, so Downloads\app.zip extracts into
						// Downloads\app.
						string extractFolder = downloadedFile.FullName.Substring(0, downloadedFile.FullName.IndexOf(downloadedFile.Extension));
						if (downloadedFile.Exists)
						{
							using (ZipInputStream zipInputStream = new ZipInputStream(File.OpenRead(downloadedFile.FullName)))
							{
								ZipEntry zipEntry;
								while ((zipEntry = zipInputStream.GetNextEntry()) != null)
								{
									string entryPath = Path.GetFullPath(Path.Combine(extractFolder, zipEntry.Name));
									// Entries whose resolved path falls outside the extraction
									// folder, such as one named ..\x.txt, are skipped and never
									// written.
									bool outsideFolder = !entryPath.StartsWith(extractFolder + Path.DirectorySeparatorChar);
									if (outsideFolder)
									{
										continue;
									}
									string targetFolder = Path.GetDirectoryName(entryPath);
									string entryFileName = Path.GetFileName(zipEntry.Name);
									bool hasTargetFolder = targetFolder.Length > 0;
									if (hasTargetFolder)
									{
										bool folderMissing = !Directory.Exists(targetFolder);
										if (folderMissing)
										{
											Directory.CreateDirectory(targetFolder);
										}
									}
									// A directory entry, whose name ends in a slash, has an empty
									// file name, so only its folder is created.
									bool isFile = entryFileName != string.Empty;
									if (isFile)
									{
										using (FileStream fileStream = File.Create(entryPath))
										{
											int bytesRead = 2048;
											byte[] buffer = new byte[2048];
											while (true)
											{
												// Copies the current entry in 2048-byte chunks until
												// Read returns 0 at the end of that entry.
												bytesRead = zipInputStream.Read(buffer, 0, buffer.Length);
												bool hasData = bytesRead > 0;
												if (!hasData)
												{
													break;
												}
												fileStream.Write(buffer, 0, bytesRead);
											}
										}
									}
								}
							}
							bool setupExists = File.Exists(extractFolder + "\\setup.exe");
							if (setupExists)
							{
								MessageBox.Show(string.Format("Twitter In An App version {0} has been downloaded and will now be installed.", versionState.Version), "Ready to install new version", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
								Process.Start(extractFolder + "\\setup.exe");
								this.CloseApp();
							}
						}
					}
					catch (Exception)
					{
						throw;
					}
				}
			}));
		}

		/// <summary>
		/// Builds a file name from the full URI text by replacing each character that is invalid in
		/// a file name with '_'; for example "a/b?c" becomes "a_b_c".
		/// </summary>
		private static string CreateFilenameFromUri(Uri uri)
		{
			char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
			StringBuilder stringBuilder = new StringBuilder(uri.OriginalString.Length);
			string originalString = uri.OriginalString;
			for (int i = 0; i < originalString.Length; i++)
			{
				char c = originalString[i];
				stringBuilder.Append((Array.IndexOf<char>(invalidFileNameChars, c) < 0) ? c : '_');
			}
			return stringBuilder.ToString();
		}

		private void btnFacebookDevTools_Click(object sender, EventArgs e)
		{
            this._facebookBrowser.ShowDevTools();
        }

		private void btnPlugins_Click(object sender, EventArgs e)
		{
			this._twitterBrowser.Load("about:plugins");
		}

		/// <summary>
		/// Disposes the designer components container, which owns the tray icon and its context
		/// menu.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the designer controls: the tray menu, the browser panel holding the splitter, and
		/// the toolbar with its buttons and version link. Click handlers are wired here, while the
		/// tray and menu events are hooked in the constructor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(TwitterInAnApp));
			this.notifyIcon1 = new NotifyIcon(this.components);
			this.mnuAppMenu = new ContextMenuStrip(this.components);
			this.mnuShow = new ToolStripMenuItem();
			this.mnuSeparator0 = new ToolStripSeparator();
			this.mnuSettings = new ToolStripMenuItem();
			this.toolStripSeparator5 = new ToolStripSeparator();
			this.mnuResetWindow = new ToolStripMenuItem();
			this.mnuSeparator1 = new ToolStripSeparator();
			this.mnuExit = new ToolStripMenuItem();
			this.panBrowser = new Panel();
			this.splitterMain = new SplitContainer();
			this.btnClose = new ToolStripButton();
			this.toolStripSeparator1 = new ToolStripSeparator();
			this.btnOptions = new ToolStripButton();
			this.btnAbout = new ToolStripButton();
			this.toolStripSeparator2 = new ToolStripSeparator();
			this.btnDevTools = new ToolStripButton();
			this.separatorDevTools = new ToolStripSeparator();
			this.btnRefresh = new ToolStripButton();
			this.toolStripSeparator4 = new ToolStripSeparator();
			this.btnAutoPurge = new ToolStripButton();
			this.toolStrip1 = new ToolStrip();
			this.btnFacebookDevTools = new ToolStripButton();
			this.labelSplitter = new ToolStripLabel();
			this.lblNewVersion = new ToolStripLabel();
			this.btnTestNotification = new ToolStripButton();
			this.btnPlugins = new ToolStripButton();
			this.mnuAppMenu.SuspendLayout();
			this.panBrowser.SuspendLayout();
			((ISupportInitialize)this.splitterMain).BeginInit();
			this.splitterMain.SuspendLayout();
			this.toolStrip1.SuspendLayout();
			base.SuspendLayout();
			resources.ApplyResources(this.notifyIcon1, "notifyIcon1");
			this.mnuAppMenu.Items.AddRange(new ToolStripItem[]
			{
				this.mnuShow,
				this.mnuSeparator0,
				this.mnuSettings,
				this.toolStripSeparator5,
				this.mnuResetWindow,
				this.mnuSeparator1,
				this.mnuExit
			});
			this.mnuAppMenu.Name = "mnuAppMenu";
			resources.ApplyResources(this.mnuAppMenu, "mnuAppMenu");
			this.mnuShow.Name = "mnuShow";
			resources.ApplyResources(this.mnuShow, "mnuShow");
			this.mnuSeparator0.Name = "mnuSeparator0";
			resources.ApplyResources(this.mnuSeparator0, "mnuSeparator0");
			this.mnuSettings.Name = "mnuSettings";
			resources.ApplyResources(this.mnuSettings, "mnuSettings");
			this.toolStripSeparator5.Name = "toolStripSeparator5";
			resources.ApplyResources(this.toolStripSeparator5, "toolStripSeparator5");
			this.mnuResetWindow.Name = "mnuResetWindow";
			resources.ApplyResources(this.mnuResetWindow, "mnuResetWindow");
			this.mnuResetWindow.Click += this.mnuResetWindow_Click;
			this.mnuSeparator1.Name = "mnuSeparator1";
			resources.ApplyResources(this.mnuSeparator1, "mnuSeparator1");
			this.mnuExit.Name = "mnuExit";
			resources.ApplyResources(this.mnuExit, "mnuExit");
			resources.ApplyResources(this.panBrowser, "panBrowser");
			this.panBrowser.Controls.Add(this.splitterMain);
			this.panBrowser.Name = "panBrowser";
			resources.ApplyResources(this.splitterMain, "splitterMain");
			this.splitterMain.Name = "splitterMain";
			resources.ApplyResources(this.btnClose, "btnClose");
			this.btnClose.Name = "btnClose";
			this.btnClose.Padding = new Padding(10, 0, 0, 0);
			this.btnClose.Click += this.btnClose_Click;
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
			resources.ApplyResources(this.btnOptions, "btnOptions");
			this.btnOptions.Name = "btnOptions";
			this.btnOptions.Padding = new Padding(10, 0, 0, 0);
			this.btnOptions.Click += this.btnOptions_Click;
			this.btnAbout.Alignment = ToolStripItemAlignment.Right;
			resources.ApplyResources(this.btnAbout, "btnAbout");
			this.btnAbout.Margin = new Padding(0, 1, 10, 2);
			this.btnAbout.Name = "btnAbout";
			this.btnAbout.Padding = new Padding(10, 0, 0, 0);
			this.btnAbout.Click += this.btnAbout_Click;
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
			resources.ApplyResources(this.btnDevTools, "btnDevTools");
			this.btnDevTools.Name = "btnDevTools";
			this.btnDevTools.Padding = new Padding(10, 0, 0, 0);
			this.btnDevTools.Click += this.btnDevTools_Click;
			this.separatorDevTools.Name = "separatorDevTools";
			resources.ApplyResources(this.separatorDevTools, "separatorDevTools");
			resources.ApplyResources(this.btnRefresh, "btnRefresh");
			this.btnRefresh.Name = "btnRefresh";
			this.btnRefresh.Padding = new Padding(10, 0, 0, 0);
			this.btnRefresh.Click += this.btnRefresh_Click;
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			resources.ApplyResources(this.toolStripSeparator4, "toolStripSeparator4");
			resources.ApplyResources(this.btnAutoPurge, "btnAutoPurge");
			this.btnAutoPurge.Name = "btnAutoPurge";
			this.btnAutoPurge.Padding = new Padding(10, 0, 0, 0);
			this.btnAutoPurge.Click += this.btnAutoPurge_Click;
			resources.ApplyResources(this.toolStrip1, "toolStrip1");
			this.toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
			this.toolStrip1.Items.AddRange(new ToolStripItem[]
			{
				this.btnClose,
				this.toolStripSeparator1,
				this.btnOptions,
				this.btnAbout,
				this.toolStripSeparator2,
				this.btnDevTools,
				this.btnFacebookDevTools,
				this.separatorDevTools,
				this.btnRefresh,
				this.toolStripSeparator4,
				this.btnAutoPurge,
				this.btnPlugins,
				this.labelSplitter,
				this.lblNewVersion,
				this.btnTestNotification
			});
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.RenderMode = ToolStripRenderMode.Professional;
			resources.ApplyResources(this.btnFacebookDevTools, "btnFacebookDevTools");
			this.btnFacebookDevTools.Name = "btnFacebookDevTools";
			this.btnFacebookDevTools.Padding = new Padding(10, 0, 0, 0);
			this.btnFacebookDevTools.Click += this.btnFacebookDevTools_Click;
			this.labelSplitter.Alignment = ToolStripItemAlignment.Right;
			this.labelSplitter.Name = "labelSplitter";
			this.labelSplitter.Padding = new Padding(10, 0, 10, 0);
			resources.ApplyResources(this.labelSplitter, "labelSplitter");
			this.lblNewVersion.Alignment = ToolStripItemAlignment.Right;
			resources.ApplyResources(this.lblNewVersion, "lblNewVersion");
			this.lblNewVersion.IsLink = true;
			this.lblNewVersion.Name = "lblNewVersion";
			this.lblNewVersion.Click += this.btnVersionCheck_Click;
			resources.ApplyResources(this.btnTestNotification, "btnTestNotification");
			this.btnTestNotification.Name = "btnTestNotification";
			this.btnTestNotification.Padding = new Padding(10, 0, 0, 0);
			this.btnTestNotification.Click += this.btnTestNotification_Click;
			this.btnPlugins.Alignment = ToolStripItemAlignment.Right;
			resources.ApplyResources(this.btnPlugins, "btnPlugins");
			this.btnPlugins.Margin = new Padding(0, 1, 10, 2);
			this.btnPlugins.Name = "btnPlugins";
			this.btnPlugins.Padding = new Padding(10, 0, 0, 0);
			this.btnPlugins.Click += this.btnPlugins_Click;
			resources.ApplyResources(this, "$this");
			base.AutoScaleMode = AutoScaleMode.Font;
			base.Controls.Add(this.panBrowser);
			base.Controls.Add(this.toolStrip1);
			base.Name = "TwitterInAnApp";
			this.mnuAppMenu.ResumeLayout(false);
			this.panBrowser.ResumeLayout(false);
			((ISupportInitialize)this.splitterMain).EndInit();
			this.splitterMain.ResumeLayout(false);
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			base.ResumeLayout(false);
		}
	}
}
