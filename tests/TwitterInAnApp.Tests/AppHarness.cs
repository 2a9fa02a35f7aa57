using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CefSharp.WinForms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TwitterInAnApp.Tests
{
	/// <summary>
	/// Runs the app as a new user would, in the tests' own home (test.runsettings), on a UI thread of its own,
	/// with pages of the tests' own for the browser stand-in.
	/// </summary>
	internal static class AppHarness
	{
		/// <summary>
		/// Reset deletes the settings folder, Downloads and sites under this home before every run,
		/// so the test run must point the home somewhere of its own.
		/// </summary>
		public static readonly string Home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
		public static readonly string Downloads = Path.Combine(Home, "Downloads");
		public static readonly string SettingsFile = Path.Combine(Home, "TwitterInAnApp", "settings.ini");
		private static readonly string Sites = Path.Combine(Home, "sites");
		/// <summary>
		/// Snapshot of every public static setting, taken when the harness is first used; Reset
		/// writes these back so a setting changed by one test never reaches the next.
		/// </summary>
		private static readonly Dictionary<PropertyInfo, object> Defaults = typeof(Configuration).GetProperties(BindingFlags.Public | BindingFlags.Static).ToDictionary(p => p, p => p.GetValue(null));

		/// <summary>
		/// Only the harness UI thread takes from this queue, and OnUiThread waits for each item, so
		/// UI work runs one item at a time, in order.
		/// </summary>
		private static readonly System.Collections.Concurrent.BlockingCollection<Action> UiWork = new System.Collections.Concurrent.BlockingCollection<Action>();
		private static Thread _uiThread = null;
		private static bool _hasRun = false;

		public static void Run(Action test)
		{
			Reset();
			// Main runs once, before the first test only, and its leftovers are cleared by the
			// second Reset.
			if (!_hasRun)
			{
				// The program's first run also makes it the entry assembly, whose folder holds the tray icons
				RunMain(app => Field<ToolStripMenuItem>(app, "mnuExit").PerformClick());
				Reset();
			}
			OnUiThread(() =>
			{
				try
				{
					test();
				}
				finally
				{
					// ToList copies first, because disposing a form removes it from OpenForms
					// during the loop; this runs even when the test fails.
					foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
					{
						form.Dispose();
					}
				}
			});
		}

		private static void Reset()
		{
			// Directory.Delete throws on a folder that does not exist, hence the filter.
			foreach (string folder in new[] { Path.GetDirectoryName(SettingsFile), Downloads, Sites }.Where(Directory.Exists))
			{
				Directory.Delete(folder, true);
			}
			Environment.SetEnvironmentVariable("CEF_STANDIN_SITES", Sites);
			foreach (KeyValuePair<PropertyInfo, object> setting in Defaults)
			{
				setting.Key.SetValue(null, setting.Value);
			}
			((Dictionary<string, string>)typeof(Configuration.NotificationsTracker).GetField("_trackedNotificationContainers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
			NotificationParser.Notifications = new List<NotificationParser.Notification>();
			ConfigurationReader.ConfigurationReader.Initialize("TwitterInAnApp");
		}

		/// <summary>
		/// Runs the program through its Main; once its page is loaded, the action gets its window, on its thread, and ends the program.
		/// </summary>
		public static void RunMain(Action<TwitterInAnApp> whileRunning)
		{
			_hasRun = true;
			Exception failure = null;
			Task driver = Task.Run(() =>
			{
				TwitterInAnApp app = null;
				// Invoke needs a window handle, so this waits for both the form and its handle.
				SpinWait.SpinUntil(() => (app = Application.OpenForms.OfType<TwitterInAnApp>().FirstOrDefault()) != null && app.IsHandleCreated);
				app.Invoke(new MethodInvoker(delegate()
				{
					try
					{
						ChromiumWebBrowser browser = Field<ChromiumWebBrowser>(app, "_twitterBrowser");
						// This runs on the UI thread, where Pump's DoEvents lets the browser
						// finish loading.
						Pump(() => browser.IsBrowserInitialized && !browser.IsLoading);
						whileRunning(app);
					}
					catch (Exception ex)
					{
						// Ending through the Exit item lets Main return, so the ExecuteAssembly
						// call below unblocks; the failure is rethrown afterwards with its
						// original stack.
						failure = ex;
						Field<ToolStripMenuItem>(app, "mnuExit").PerformClick();
					}
				}));
			});
			// This blocks the UI thread until Main returns, while the driver task works from the
			// pool.
			OnUiThread(() => AppDomain.CurrentDomain.ExecuteAssembly(typeof(TwitterInAnApp).Assembly.Location));
			driver.Wait();
			if (failure != null)
			{
				ExceptionDispatchInfo.Capture(failure).Throw();
			}
		}

		/// <summary>
		/// Runs the action on the one UI thread of the tests: Mono's WinForms hands all awaited work to the thread that first asked for it
		/// </summary>
		private static void OnUiThread(Action action)
		{
			if (_uiThread == null)
			{
				_uiThread = new Thread(() =>
				{
					foreach (Action work in UiWork.GetConsumingEnumerable())
					{
						work();
					}
				});
				// WinForms and the clipboard need a single-threaded apartment.
				_uiThread.SetApartmentState(ApartmentState.STA);
				// A background thread lets the test process exit while it still waits for work.
				_uiThread.IsBackground = true;
				_uiThread.Start();
			}
			Exception failure = null;
			ManualResetEventSlim done = new ManualResetEventSlim();
			UiWork.Add(() =>
			{
				try
				{
					// So awaited work in the app resumes on this thread.
					SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
					action();
				}
				catch (Exception ex)
				{
					failure = ex;
				}
				// Set after the catch, so the caller is released even when the action throws.
				done.Set();
			});
			done.Wait();
			if (failure != null)
			{
				ExceptionDispatchInfo.Capture(failure).Throw();
			}
		}

		/// <summary>
		/// Starts the main window as Program.Main does and waits for its page
		/// </summary>
		public static TwitterInAnApp Start()
		{
			TwitterInAnApp app = new TwitterInAnApp();
			app.Show();
			ChromiumWebBrowser browser = Field<ChromiumWebBrowser>(app, "_twitterBrowser");
			Pump(() => browser.IsBrowserInitialized && !browser.IsLoading);
			return app;
		}

		/// <summary>
		/// Polls every 10 ms, pumping messages, for up to timeout ms (10000 = 10 s); the final
		/// check still passes a condition met at the last moment.
		/// </summary>
		public static void Pump(Func<bool> done, int timeout = 10000)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!done() && watch.ElapsedMilliseconds < timeout)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
			Assert.True(done(), "timed out");
		}

		/// <summary>
		/// Only finds private instance fields declared on the target's own type; a wrong name
		/// throws.
		/// </summary>
		public static T Field<T>(object target, string name)
		{
			return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
		}

		public static object Call(object target, string name, params object[] args)
		{
			return target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
		}

		/// <summary>
		/// Runs the app's five-second check of the pages now
		/// </summary>
		public static void UpdateUI(TwitterInAnApp app)
		{
			// The private UpdateUI must return a Task, or this cast throws.
			Task update = (Task)Call(app, "UpdateUI");
			Pump(() => update.IsCompleted);
		}

		/// <summary>
		/// Keeps a page for the browser stand-in at https://host/path
		/// </summary>
		public static void Page(string hostAndPath, string content)
		{
			// "tweetdeck.twitter.com/files/report.pdf" becomes
			// sites/tweetdeck.twitter.com/files/report.pdf.
			string path = Path.Combine(Sites, hostAndPath);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, content);
		}

		/// <summary>
		/// TweetDeck markup: a column whose header has the icon given, with an item for each key
		/// </summary>
		public static string Column(string id, string icon, params int[] keys)
		{
			// Column("c1", "icon-home", 1, 2) gives two articles, data-key 1 and 2, by Author1 and
			// Author2.
			string items = string.Concat(keys.Select(key => string.Format("<article class=\"js-stream-item stream-item\" data-key=\"{0}\"><b class=\"fullname\">Author{0}</b><p class=\"js-tweet-text\">Text{0}</p></article>", key)));
			return string.Format("<section class=\"js-column column\" data-column=\"{0}\"><header class=\"column-header\"><i class=\"icon {1}\"></i></header>{2}</section>", id, icon, items);
		}

		public static string TweetDeck(params string[] columns)
		{
			return string.Format("<html><head><title>TweetDeck</title></head><body>{0}</body></html>", string.Concat(columns));
		}

		/// <summary>
		/// Collects what the app and its stand-ins print
		/// </summary>
		public static StringWriter CaptureOutput()
		{
			StringWriter output = new StringWriter();
			Console.SetOut(TextWriter.Synchronized(output));
			return output;
		}

		/// <summary>
		/// Serves files on loopback at the port of the tests' VersionCheckUrl (App.config)
		/// </summary>
		public static HttpListener Serve(Dictionary<string, byte[]> files)
		{
			HttpListener listener = new HttpListener();
			// This port must match VersionCheckUrl in App.config.
			listener.Prefixes.Add("http://localhost:8766/");
			listener.Start();
			Task.Run(() =>
			{
				while (listener.IsListening)
				{
					HttpListenerContext context = listener.GetContext();
					byte[] body;
					bool found = files.TryGetValue(context.Request.Url.AbsolutePath, out body);
					context.Response.StatusCode = found ? 200 : 404;
					// An unknown path gets 404 with an empty body, since body is null then.
					context.Response.OutputStream.Write(body ?? new byte[0], 0, found ? body.Length : 0);
					context.Response.Close();
				}
			});
			return listener;
		}
	}
}
