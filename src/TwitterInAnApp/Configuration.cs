/*
 * Keeps the application's settings in static fields with built-in defaults, exposes them through
 * plain get/set properties, and copies them to and from a store reached through
 * ConfigurationReader, under the Options, TweetDeck, Window and Mentions sections.
 * GetConfiguration initializes that reader. It loads every field if settings.ini exists in the
 * application folder under the user's Documents folder; otherwise it writes the defaults out.
 * Property setters only change memory, so nothing reaches the store until SaveConfiguration runs.
 * NotificationsTracker caches one string per container id, loads it on first use and writes each
 * change straight through. IsMediaPlayerInstalled caches a single registry lookup.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Win32;

using ConfigurationReader;

namespace TwitterInAnApp
{
	/// <summary>
	/// Every member is static, so one set of values is shared by the whole process.
	/// </summary>
	public static class Configuration
	{
		#region Configuration Item definitions
		
		/// <summary>
		/// These initializers are the values used when no settings file exists; when it does,
		/// GetConfiguration assigns each of these flags.
		/// </summary>
		private static bool _enableDarkTheme = false,
							_enableBrowserCache = true,
							_enableCloseToTray = false,
							_notifyOnMention = true,
							_notifyWhenFocussed = false,
							_flashOnMention = true,
							_startMinimized = false,
							_startMaximized = false,
							_autosizeOnStartup = false,
							_autoPurgeOnStartup = false,
							_enableSounds = true,
							_autohideToolbar = true,
							_enableObserverMode = false,
							_extendedNotifications = false,
							_enableFacebook = false,
							_enableDevTools = false,
							_enableConversationButtonFix = false,
							_removeConversationLink = false,
							_hideConversationButtons = false;

		/// <summary>
		/// _settingsVersion stays -1 when the store has no SettingsVersion entry, and
		/// GetConfiguration turns that into 1. The window values stay -1 until they are read from
		/// the store or set through the properties.
		/// </summary>
		private static int _settingsVersion = -1,
							_autoPurgeTweets = 50,
							_lastWidth = -1,
							_lastHeight = -1,
							_lastTop = -1,
							_lastLeft = -1;

		private static DestinationSite _destinationSite = DestinationSite.TweetDeck;
		/// <summary>
		/// Cache for IsMediaPlayerInstalled: null means the registry has not been read yet, an
		/// empty string means nothing was found or the read failed, and any other value is the
		/// reported player version.
		/// </summary>
		private static string _installedMPVersion = null;

		#endregion
		
		#region Configuration Item methods/datatables
		
		/// <summary>
		/// Members are stored by name with ToString and read back with Enum.TryParse. Renaming a
		/// member makes stored copies of the old name fail to parse, and a failed parse yields the
		/// member declared first.
		/// </summary>
		public enum DestinationSite
		{
			TweetDeck, Twitter, Mobile, BrowserSupportTestSite
		}

		public static DestinationSite TargetSite { get { return _destinationSite;} set { _destinationSite = value;}}

		//Options
		public static bool FlashOnMention 	{ get { return _flashOnMention; } 	set { _flashOnMention = value; 	}}
		public static bool NotifyOnMention 	{ get { return _notifyOnMention; } 	set { _notifyOnMention = value; 	}}
		public static bool NotifyWhenFocussed 	{ get { return _notifyWhenFocussed; } 	set { _notifyWhenFocussed = value; 	}}
		public static bool EnableDarkTheme 	{ get { return _enableDarkTheme; } 	set { _enableDarkTheme = value; 	}}
		public static bool StartMinimized 		{ get { return _startMinimized; } 	set { _startMinimized = value; 	}}
		public static bool StartMaximized 	{ get { return _startMaximized; } 	set { _startMaximized = value; 	}}
		public static bool EnableBrowserCache 	{ get { return _enableBrowserCache; } 	set { _enableBrowserCache = value; 	}}
		public static bool EnableCloseToTray 	{ get { return _enableCloseToTray; } 	set { _enableCloseToTray = value; 	}}
		public static bool AutoSizeToContent 	{ get { return _autosizeOnStartup; } 	set { _autosizeOnStartup = value; 	}}
		public static bool AutoHideToolbar 		{ get { return _autohideToolbar; } 		set { _autohideToolbar = value; 	}}
		public static bool EnableSounds 	{ get { return _enableSounds; } 	set { _enableSounds = value; 	}}
		public static bool EnableObserverMode 	{ get { return _enableObserverMode; } 	set { _enableObserverMode = value; 	}}
		public static int AutoPurgeTweets 	{ get { return _autoPurgeTweets; } 	set { _autoPurgeTweets = value; 	}}
		public static bool AutoPurgeOnStartup 	{ get { return _autoPurgeOnStartup; } 	set { _autoPurgeOnStartup = value; 	}}
		public static bool ExtendedNotifications{ get { return _extendedNotifications; } 	set { _extendedNotifications = value; 	}}
		public static bool EnableFacebook 		{ get { return _enableFacebook; } 		set { _enableFacebook = value; 		}}
		public static bool EnableDevTools 	{ get { return _enableDevTools;	} 	set { _enableDevTools = value;		}}
		
		//TweetDeck options
		public static bool EnableConversationButtonFix { get { return _enableConversationButtonFix; } 	set { _enableConversationButtonFix = value; 	}}
		public static bool RemoveConversationLink 	{ get{ return _removeConversationLink; } set { _removeConversationLink = value; } }
		public static bool HideConversationButtons 	{ get{ return _hideConversationButtons; } set { _hideConversationButtons = value; } }
		
		//Persistable window state
		public static int LastWidth { get { return _lastWidth; } 	set { _lastWidth = value; 	}}
		/// <summary>
		/// Like every property here, these setters change only memory; the value is persisted by a
		/// later SaveConfiguration call.
		/// </summary>
		public static int LastHeight { get { return _lastHeight; } 	set { _lastHeight = value; 	}}
		public static int LastTop { get { return _lastTop; } 	set { _lastTop = value; 	}}
		public static int LastLeft { get { return _lastLeft; } 	set { _lastLeft = value; 	}}
		#endregion
		
		#region Path methods

		/// <summary>
		/// Gets the application data path
		/// </summary>
		public static string GetApplicationUserPath()
		{
			// SpecialFolder.Personal is the user's Documents folder, so a Documents folder of
			// D:\Docs gives D:\Docs\TwitterInAnApp\, with a trailing separator.
			return string.Format("{0}\\TwitterInAnApp\\", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
		}

		/// <summary>
		/// Gets the application browser cache path
		/// </summary>
		public static string GetUserBrowserCachePath()
		{
			// Same base as GetApplicationUserPath plus a Cache subfolder; neither method creates
			// the folder.
			return string.Format("{0}\\TwitterInAnApp\\Cache\\", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
		}
		#endregion

		/// <summary>
		/// Determine, if possible, whether Windows Media Player (or compatible) is installed
		/// </summary>
		/// <returns>True if Windows Media Player is installed, false if it is not, or the check failed.</returns>
		public static bool IsMediaPlayerInstalled()
		{
			// The registry is read only while the cache is null; once the cache holds a string,
			// later calls answer from it.
			if(_installedMPVersion == null)
			{
				try
				{
					// The second argument, false, opens the HKEY_LOCAL_MACHINE key read-only.
					var wmpInstall = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\MediaPlayer\PlayerUpgrade", false);
					if(wmpInstall != null)
					{
						// GetValue returns null when PlayerVersion is absent, which leaves the
						// cache null, so the next call reads the registry again. A non-string
						// value makes the cast throw and ends in the catch below.
						_installedMPVersion = (string) wmpInstall.GetValue("PlayerVersion");
					}
					else
					{
						_installedMPVersion = string.Empty;
					}
				}
				catch(Exception)
				{
					// Any failure, such as denied registry access, is cached as not installed and
					// not retried.
					_installedMPVersion = string.Empty;
				}
			}

			return !string.IsNullOrEmpty(_installedMPVersion);
		}

		#region Configuration sync methods
		
		/// <summary>
		/// Sets up secondary configuration reader and retrieves settings from configuration store
		/// </summary>
		public static void GetConfiguration()
		{
			// Initialize is called only here, not in SaveConfiguration or NotificationsTracker.
			ConfigurationReader.ConfigurationReader.Initialize("TwitterInAnApp");

			// Because GetApplicationUserPath already ends in a separator, the checked path is, for
			// example, D:\Docs\TwitterInAnApp\\settings.ini.
			if (File.Exists(string.Format("{0}\\settings.ini", string.Format(GetApplicationUserPath()))))
			{
				// int.TryParse writes 0, not the given default, into its out field when the text
				// is not a number. A SettingsVersion of "abc" therefore becomes 0, which neither
				// loads observer mode below nor triggers the resave.
				int.TryParse(ConfigurationReader.ConfigurationReader.GetSetting("Mentions", "SettingsVersion", "-1"),out _settingsVersion);
				int.TryParse(ConfigurationReader.ConfigurationReader.GetSetting("Options", "AutoPurgeTweets", "50"), out _autoPurgeTweets);
				int.TryParse(ConfigurationReader.ConfigurationReader.GetSetting("Window", "LastWidth", "-1"), out _lastWidth);
				int.TryParse(ConfigurationReader.ConfigurationReader.GetSetting("Window", "LastHeight", "-1"), out _lastHeight);
				int.TryParse(ConfigurationReader.ConfigurationReader.GetSetting("Window", "LastLeft", "-1"), out _lastLeft);
				int.TryParse(ConfigurationReader.ConfigurationReader.GetSetting("Window", "LastTop", "-1"), out _lastTop);
				// Each flag is true only when the stored text equals "true" ignoring case. The
				// "True" or "False" that bool.ToString writes in SaveConfiguration round-trips,
				// and any other text reads as false.
				_enableDarkTheme = ConfigurationReader.ConfigurationReader.GetSetting("Options", "EnableDarkTheme", "false").ToLower() == "true";
				_enableBrowserCache = ConfigurationReader.ConfigurationReader.GetSetting("Options", "EnableBrowserCache", "true").ToLower() == "true";
				_enableCloseToTray = ConfigurationReader.ConfigurationReader.GetSetting("Options", "EnableCloseToTray", "true").ToLower() == "true";
				_flashOnMention = ConfigurationReader.ConfigurationReader.GetSetting("Options", "FlashOnMention", "true").ToLower() == "true";
				_notifyOnMention = ConfigurationReader.ConfigurationReader.GetSetting("Options", "NotifyOnMention", "true").ToLower() == "true";
				_notifyWhenFocussed = ConfigurationReader.ConfigurationReader.GetSetting("Options", "NotifyWhenFocussed", "false").ToLower() == "true";
				_startMinimized = ConfigurationReader.ConfigurationReader.GetSetting("Options", "StartMinimized", "false").ToLower() == "true";
				_startMaximized = ConfigurationReader.ConfigurationReader.GetSetting("Options", "StartMaximized", "false").ToLower() == "true";
				_autosizeOnStartup = ConfigurationReader.ConfigurationReader.GetSetting("Options", "AutoSizeOnStartup", "false").ToLower() == "true";
				_enableSounds = ConfigurationReader.ConfigurationReader.GetSetting("Options", "EnableSounds", "true").ToLower() == "true";
				_autohideToolbar = ConfigurationReader.ConfigurationReader.GetSetting("Options", "AutohideToolbar", "true").ToLower() == "true";
				_autoPurgeOnStartup = ConfigurationReader.ConfigurationReader.GetSetting("Options", "AutoPurgeOnStartup", "false").ToLower() == "true";
				_extendedNotifications = ConfigurationReader.ConfigurationReader.GetSetting("Options", "ExtendedNotifications", "false").ToLower() == "true";
				_enableFacebook = ConfigurationReader.ConfigurationReader.GetSetting("Options", "EnableFacebook", "false").ToLower() == "true";
				_enableDevTools = ConfigurationReader.ConfigurationReader.GetSetting("Options", "EnableDevTools", "false").ToLower() == "true";

				//Tweetdeck options
				_enableConversationButtonFix = ConfigurationReader.ConfigurationReader.GetSetting("TweetDeck", "EnableConversationButtonFix", "false").ToLower() == "true";
				_removeConversationLink = ConfigurationReader.ConfigurationReader.GetSetting("TweetDeck", "RemoveConversationLink", "false").ToLower() == "true";
				_hideConversationButtons = ConfigurationReader.ConfigurationReader.GetSetting("TweetDeck", "HideConversationButtons", "false").ToLower() == "true";

				// Observer mode is loaded only from stores at version 1 or later; a version of -1
				// or 0 forces it off.
				if (_settingsVersion > 0)
				{
					_enableObserverMode = ConfigurationReader.ConfigurationReader.GetSetting("Options", "EnableObserverMode", "false").ToLower() == "true";
				}
				else
				{
					_enableObserverMode = false;
				}

				// Enum.TryParse matches names case-sensitively. On an unknown name it sets the
				// field to the enum's default, TweetDeck.
				Enum.TryParse(ConfigurationReader.ConfigurationReader.GetSetting("Options", "TargetSite", "TweetDeck"), out _destinationSite);

				// This upgrades a store that has no SettingsVersion. For example, version -1
				// leaves observer mode false, the version becomes 1, and every field is written
				// back with those values.
				if(_settingsVersion == -1)
				{
					_settingsVersion = 1;
					SaveConfiguration();
				}
			}
			else
			{
				// With no file, the defaults are saved with SettingsVersion still -1. If that save
				// creates settings.ini, the next GetConfiguration takes the upgrade branch above.
				SaveConfiguration();
			}
		}

		/// <summary>
		/// Saves configuration to configuration store
		/// </summary>
		public static void SaveConfiguration()
		{
			// Every field is written on each call, whether or not it changed.
			ConfigurationReader.ConfigurationReader.SaveSetting("Options", "EnableDarkTheme", _enableDarkTheme.ToString());
			ConfigurationReader.ConfigurationReader.SaveSetting("Options", "EnableBrowserCache", _enableBrowserCache.ToString());
			ConfigurationReader.ConfigurationReader.SaveSetting("Options", "EnableCloseToTray", _enableCloseToTray.ToString());
			ConfigurationReader.ConfigurationReader.SaveSetting("Options", "FlashOnMention", _flashOnMention.ToString());
			ConfigurationReader.ConfigurationReader.SaveSetting("Options", "NotifyOnMention", _notifyOnMention.ToString());
			ConfigurationReader.ConfigurationReader.SaveSetting("Options", "NotifyWhenFocussed", _notifyWhenFocussed.ToString());
			ConfigurationReader.ConfigurationReader.SaveSetting("Options", "StartMinimized", _startMinimized.ToString());
			ConfigurationReader.ConfigurationReader.SaveSetting("Options", "StartMaximized", _startMaximized.ToString());
			ConfigurationReader.ConfigurationReader.SaveSetting("Options", "TargetSite", _destinationSite.ToString());
			ConfigurationReader.ConfigurationReader.SaveSetting("Options", "AutoSizeOnStartup", _autosizeOnStartup.ToString());
			ConfigurationReader.ConfigurationReader.SaveSetting("Options", "EnableSounds", _enableSounds.ToString());
			ConfigurationReader.ConfigurationReader.SaveSetting("Options", "AutohideToolbar", _autohideToolbar.ToString());
			ConfigurationReader.ConfigurationReader.SaveSetting("Options", "EnableObserverMode", _enableObserverMode.ToString());
			// The version lives in the Mentions section, apart from the Options it governs, and
			// GetConfiguration reads it from the same place.
			ConfigurationReader.ConfigurationReader.SaveSetting("Mentions", "SettingsVersion", _settingsVersion.ToString());
			ConfigurationReader.ConfigurationReader.SaveSetting("Options", "AutoPurgeTweets", _autoPurgeTweets.ToString());
			ConfigurationReader.ConfigurationReader.SaveSetting("Options", "AutoPurgeOnStartup", _autoPurgeOnStartup.ToString());
			ConfigurationReader.ConfigurationReader.SaveSetting("Options", "ExtendedNotifications", _extendedNotifications.ToString());
			ConfigurationReader.ConfigurationReader.SaveSetting("Options", "EnableFacebook", _enableFacebook.ToString());
			ConfigurationReader.ConfigurationReader.SaveSetting("Options", "EnableDevTools", _enableDevTools.ToString());

			//Tweetdeck options
			ConfigurationReader.ConfigurationReader.SaveSetting("TweetDeck", "EnableConversationButtonFix", _enableConversationButtonFix.ToString());
			ConfigurationReader.ConfigurationReader.SaveSetting("TweetDeck", "RemoveConversationLink", _removeConversationLink.ToString());
			ConfigurationReader.ConfigurationReader.SaveSetting("TweetDeck", "HideConversationButtons", _hideConversationButtons.ToString());

			// Window values are written as plain integers, so -1 is stored as is when no geometry
			// has been set.
			ConfigurationReader.ConfigurationReader.SaveSetting("Window", "LastWidth", _lastWidth.ToString());
			ConfigurationReader.ConfigurationReader.SaveSetting("Window", "LastHeight", _lastHeight.ToString());
			ConfigurationReader.ConfigurationReader.SaveSetting("Window", "LastLeft", _lastLeft.ToString());
			ConfigurationReader.ConfigurationReader.SaveSetting("Window", "LastTop", _lastTop.ToString());
		}
		#endregion	
		
		/// <summary>
		/// Remembers, per container id, the last data key kept in the TimeStamps section. The
		/// dictionary in front of the store means each id is read from the store at most once per
		/// process.
		/// </summary>
		public static class  NotificationsTracker
		{
			private static Dictionary<string, string> _trackedNotificationContainers = new Dictionary<string, string>();
			private static void CheckKey(string containerId)
			{
				// Dictionary.ContainsKey throws ArgumentNullException for a null id, so both
				// public methods need a non-null container id.
				if (!_trackedNotificationContainers.ContainsKey(containerId))
				{
					// The two-argument GetSetting supplies no default, and whatever it returns for
					// a missing entry is cached unchanged.
					var value = ConfigurationReader.ConfigurationReader.GetSetting("TimeStamps", string.Format(containerId));
					_trackedNotificationContainers.Add(containerId, value);
				}
			}

			public static string GetLastDataKey(string containerId)
			{
				var timestamp = string.Empty;
				CheckKey(containerId);
				// After CheckKey the id is always present, so TryGetValue returns the cached value
				// and replaces the empty string assigned above.
				_trackedNotificationContainers.TryGetValue(containerId, out timestamp);
				return timestamp;
			}

			public static void SetLastDataKey(string containerId, string timestamp)
			{
				// The stored value is loaded into the cache once even here, just before the next
				// line overwrites it.
				CheckKey(containerId);
				_trackedNotificationContainers[containerId] = timestamp;
				// Written through at once, so unlike the Configuration properties this value needs
				// no SaveConfiguration call.
				ConfigurationReader.ConfigurationReader.SaveSetting("TimeStamps", containerId, timestamp);
			}
		}
	}
}
