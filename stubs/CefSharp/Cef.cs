// Stand-in for CefSharp (the embedded Chromium browser), which cannot be had here: settings and start-up.
// It keeps the schemes registered through Cef.Initialize so that ChromiumWebBrowser can hand them to their factory.
using System.Collections.Generic;

namespace CefSharp
{
	public enum CefState
	{
		Default, Enabled, Disabled
	}

	public class CefCustomScheme
	{
		public string SchemeName { get; set; }
		public ISchemeHandlerFactory SchemeHandlerFactory { get; set; }
	}

	public class CefSettings
	{
		internal readonly List<CefCustomScheme> CustomSchemes = new List<CefCustomScheme>();

		public string CachePath { get; set; }
		public int RemoteDebuggingPort { get; set; }
		public Dictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();

		public void RegisterScheme(CefCustomScheme scheme)
		{
			this.CustomSchemes.Add(scheme);
		}
	}

	public class BrowserSettings
	{
		public CefState FileAccessFromFileUrls { get; set; }
		public CefState UniversalAccessFromFileUrls { get; set; }
		public CefState Plugins { get; set; }
	}

	public static class Cef
	{
		internal static readonly List<CefCustomScheme> Schemes = new List<CefCustomScheme>();

		public static bool Initialize(CefSettings settings, bool shutdownOnProcessExit, bool performDependencyCheck)
		{
			Schemes.AddRange(settings.CustomSchemes);
			return true;
		}

		public static void Shutdown()
		{
			Schemes.Clear();
		}
	}
}
