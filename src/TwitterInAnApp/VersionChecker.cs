using System;
using System.Configuration;
using System.Net;

namespace TwitterInAnApp
{
	public static class VersionChecker
	{
		public class VersionState
		{
			public bool IsNewVersion { get; set; }
			public string Version { get; set; }
			public string Url { get; set; }
		}

		/// <summary>
		/// Reads the latest version (first line) and its download URL (second line) from the version check URL
		/// </summary>
		/// <returns>The latest version; not new when it is not above the build's or the server cannot be reached.</returns>
		public static VersionState CheckVersion()
		{
			VersionState state = new VersionState();
			try
			{
				using (WebClient client = new WebClient())
				{
					string[] lines = client.DownloadString(ConfigurationManager.AppSettings["VersionCheckUrl"]).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
					state.Version = lines[0].Trim();
					state.Url = lines[1].Trim();
					state.IsNewVersion = new Version(state.Version) > new Version(Utilities.BuildVersion());
				}
			}
			catch (Exception)
			{
				state.IsNewVersion = false;
			}
			return state;
		}
	}
}
