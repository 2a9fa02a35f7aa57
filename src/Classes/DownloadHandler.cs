using System;
using System.IO;
using CefSharp;

namespace TwitterInAnApp
{
	/// <summary>
	/// Saves the browser's downloads into the user's Downloads folder
	/// </summary>
	public class DownloadHandler : IDownloadHandler
	{
		public void OnBeforeDownload(IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback)
		{
			string downloadFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
			Directory.CreateDirectory(downloadFolder);
			callback.Continue(Path.Combine(downloadFolder, downloadItem.SuggestedFileName), false);
		}
	}
}
