using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ConfigurationReader
{
	/// <summary>
	/// The application's settings store: an INI file, settings.ini, in the user's application folder.
	/// </summary>
	public static class ConfigurationReader
	{
		private static string _settingsFile = null;
		private static Dictionary<string, Dictionary<string, string>> _sections = new Dictionary<string, Dictionary<string, string>>();

		#region Store methods

		/// <summary>
		/// Reads the settings of the named application from its settings file
		/// </summary>
		public static void Initialize(string appName)
		{
			_settingsFile = string.Format("{0}\\{1}\\settings.ini", Environment.GetFolderPath(Environment.SpecialFolder.Personal), appName);
			_sections = new Dictionary<string, Dictionary<string, string>>();
			if (File.Exists(_settingsFile))
			{
				Dictionary<string, string> section = null;
				foreach (string line in File.ReadAllLines(_settingsFile).Select(l => l.Trim()))
				{
					bool isSection = line.StartsWith("[") && line.EndsWith("]");
					int separator = line.IndexOf('=');
					if (isSection)
					{
						section = GetSection(line.Substring(1, line.Length - 2));
					}
					else if (section != null && separator > 0)
					{
						section[line.Substring(0, separator)] = line.Substring(separator + 1);
					}
				}
			}
		}

		/// <summary>
		/// Gets a setting, or an empty string when it is not stored
		/// </summary>
		public static string GetSetting(string section, string key)
		{
			return GetSetting(section, key, string.Empty);
		}

		/// <summary>
		/// Gets a setting, or the default value when it is not stored
		/// </summary>
		public static string GetSetting(string section, string key, string defaultValue)
		{
			string value;
			bool isStored = GetSection(section).TryGetValue(key, out value);
			return isStored ? value : defaultValue;
		}

		/// <summary>
		/// Stores a setting and writes the settings file
		/// </summary>
		public static void SaveSetting(string section, string key, string value)
		{
			GetSection(section)[key] = value;
			StringBuilder content = new StringBuilder();
			foreach (KeyValuePair<string, Dictionary<string, string>> pair in _sections)
			{
				content.AppendFormat("[{0}]", pair.Key).AppendLine();
				foreach (KeyValuePair<string, string> setting in pair.Value)
				{
					content.AppendFormat("{0}={1}", setting.Key, setting.Value).AppendLine();
				}
			}
			Directory.CreateDirectory(Path.GetDirectoryName(_settingsFile));
			File.WriteAllText(_settingsFile, content.ToString());
		}
		#endregion

		private static Dictionary<string, string> GetSection(string section)
		{
			Dictionary<string, string> values;
			if (!_sections.TryGetValue(section, out values))
			{
				values = new Dictionary<string, string>();
				_sections.Add(section, values);
			}
			return values;
		}
	}
}
