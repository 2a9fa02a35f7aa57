// Stand-in for CefSharp (the embedded Chromium browser), which cannot be had here: the types and handler
// interfaces that the app calls or implements, with only the members that it or the stand-in calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace CefSharp
{
	public interface IWebBrowser
	{
		string Address { get; }
		IFrame GetMainFrame();
		IBrowser GetBrowser();
	}

	public interface IBrowser
	{
		IFrame MainFrame { get; }
		List<long> GetFrameIdentifiers();
		IFrame GetFrame(long identifier);
	}

	public interface IFrame
	{
		Task<string> GetSourceAsync();
		Task<JavascriptResponse> EvaluateScriptAsync(string script, TimeSpan? timeout = null);
	}

	public class JavascriptResponse
	{
		public bool Success { get; set; }
		public object Result { get; set; }
		public string Message { get; set; }
	}

	public class LoadingStateChangedEventArgs : EventArgs
	{
		/// <summary>
		/// The constructor here takes only the loading flag, unlike CefSharp's, which also takes
		/// the browser and whether it can go back and forward.
		/// </summary>
		public LoadingStateChangedEventArgs(bool isLoading)
		{
			this.IsLoading = isLoading;
		}

		public bool IsLoading { get; private set; }
	}

	public interface IRequest
	{
		string Url { get; }
	}

	public interface IResponse
	{
	}

	public interface ICallback
	{
	}

	public interface IResourceHandler
	{
		Stream GetResponse(IResponse response, out long responseLength, out string redirectUrl);
		bool ProcessRequestAsync(IRequest request, ICallback callback);
	}

	public interface ISchemeHandlerFactory
	{
		IResourceHandler Create(IBrowser browser, IFrame frame, string schemeName, IRequest request);
	}

	public class DownloadItem
	{
		public string Url { get; set; }
		public string SuggestedFileName { get; set; }
	}

	public interface IBeforeDownloadCallback
	{
		void Continue(string downloadPath, bool showDialog);
	}

	public interface IDownloadHandler
	{
		void OnBeforeDownload(IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback);
	}

	public interface IRequestHandler
	{
		bool OnBeforeBrowse(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect);
	}

	public enum CefMenuCommand
	{
		UserFirst = 26500
	}

	public interface IContextMenuParams
	{
		string LinkUrl { get; }
	}

	public interface IMenuModel
	{
		bool Clear();
		bool AddItem(CefMenuCommand commandId, string label);
	}

	public interface IContextMenuHandler
	{
		void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);
		bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId);
	}
}
