// Stand-in for CefSharp.WinForms' ChromiumWebBrowser (the embedded Chromium browser), which cannot be had here.
// No renderer and no script engine: it loads a page's source (a registered scheme through its factory, file://,
// http(s)://host/path from $CEF_STANDIN_SITES/host/path where that file exists, else the network), paints its
// address and text, hands a resource that is not HTML to the DownloadHandler, prints each script it is asked to
// run and answers it unsuccessfully.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
	public class ChromiumWebBrowser : Control, IWebBrowser, IBrowser, IFrame
	{
		private readonly Dictionary<string, object> _javascriptObjects = new Dictionary<string, object>();
		private string _source = string.Empty;

		public ChromiumWebBrowser(string address)
		{
			this.Address = address;
		}

		public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;

		public string Address { get; private set; }
		public bool IsLoading { get; private set; }
		public bool IsBrowserInitialized { get; private set; }
		public IDownloadHandler DownloadHandler { get; set; }
		public IRequestHandler RequestHandler { get; set; }
		public IContextMenuHandler MenuHandler { get; set; }
		public BrowserSettings BrowserSettings { get; set; }
		public IFrame MainFrame { get { return this; } }

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			if (!this.IsBrowserInitialized)
			{
				this.IsBrowserInitialized = true;
				this.Load(this.Address);
			}
		}

		public void Load(string url)
		{
			bool cancelled = this.RequestHandler != null && this.RequestHandler.OnBeforeBrowse(this, this, this, new Request(url), false, false);
			if (cancelled)
			{
				return;
			}
			if (!this.IsBrowserInitialized)
			{
				this.Address = url;
				return;
			}
			this.SetLoading(true);
			Task.Run(() => this.Fetch(url)).ContinueWith(fetched => this.BeginInvoke(new MethodInvoker(delegate()
			{
				this.Loaded(url, fetched.Result);
			})));
		}

		public void Reload()
		{
			this.Load(this.Address);
		}

		public void RegisterAsyncJsObject(string name, object objectToBind, bool camelCaseJavascriptNames = true)
		{
			// This stub only stores the object, so no page can reach it. CefSharp instead exposes
			// the object to the page's JavaScript, where script can call its methods.
			this._javascriptObjects[name] = objectToBind;
		}

		public void ShowDevTools()
		{
			// This stub only prints the address. CefSharp opens the DevTools window for this
			// browser.
			Console.WriteLine("[CefSharp stand-in] DevTools asked for: {0}", this.Address);
		}

		public IFrame GetMainFrame()
		{
			return this;
		}

		public IBrowser GetBrowser()
		{
			return this;
		}

		public List<long> GetFrameIdentifiers()
		{
			// This stub always gives one fixed identifier, and GetFrame ignores its argument and
			// returns this control. CefSharp lists the identifiers of the browser's actual frames.
			return new List<long> { 0 };
		}

		public IFrame GetFrame(long identifier)
		{
			return this;
		}

		public Task<string> GetSourceAsync()
		{
			return Task.FromResult(this._source);
		}

		public Task<JavascriptResponse> EvaluateScriptAsync(string script, TimeSpan? timeout = null)
		{
			Console.WriteLine("[CefSharp stand-in] script for {0}:{1}{2}", this.Address, Environment.NewLine, script);
			// CefSharp runs the script in the page and returns the script's result.
			return Task.FromResult(new JavascriptResponse { Success = false, Message = "The CefSharp stand-in runs no JavaScript." });
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			string text = Regex.Replace(this._source, "<(script|style)[^>]*>.*?</\\1>|<[^>]*>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			text = Regex.Replace(WebUtility.HtmlDecode(text), "\\s+", " ").Trim();
			TextRenderer.DrawText(e.Graphics, this.Address + Environment.NewLine + text, this.Font, this.ClientRectangle, this.ForeColor, TextFormatFlags.WordBreak);
		}

		private void SetLoading(bool isLoading)
		{
			this.IsLoading = isLoading;
			this.LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(isLoading));
		}

		private void Loaded(string url, Page page)
		{
			if (page.IsHtml)
			{
				this.Address = url;
				this._source = page.Source;
				this.Invalidate();
			}
			else if (this.DownloadHandler != null)
			{
				DownloadItem item = new DownloadItem { Url = url, SuggestedFileName = Path.GetFileName(new Uri(url).LocalPath) };
				this.DownloadHandler.OnBeforeDownload(this, item, page);
			}
			this.SetLoading(false);
		}

		private Page Fetch(string url)
		{
			Page page = new Page();
			try
			{
				Uri uri = new Uri(url);
				CefCustomScheme scheme = Cef.Schemes.FirstOrDefault(s => string.Equals(s.SchemeName, uri.Scheme, StringComparison.OrdinalIgnoreCase));
				string sites = Environment.GetEnvironmentVariable("CEF_STANDIN_SITES");
				string sitePath = string.IsNullOrEmpty(sites) ? string.Empty : Path.Combine(sites, uri.Host, uri.AbsolutePath.Trim('/'));
				if (Directory.Exists(sitePath))
				{
					sitePath = Path.Combine(sitePath, "index.html");
				}
				if (scheme != null)
				{
					Request request = new Request(url);
					IResourceHandler handler = scheme.SchemeHandlerFactory.Create(this, this, uri.Scheme, request);
					long length;
					string redirectUrl;
					bool handled = handler != null && handler.ProcessRequestAsync(request, page);
					Stream stream = handled ? handler.GetResponse(page, out length, out redirectUrl) : null;
					page.Data = stream == null ? new byte[0] : new BinaryReader(stream).ReadBytes((int)stream.Length);
				}
				else if (uri.IsFile || File.Exists(sitePath))
				{
					string path = uri.IsFile ? uri.LocalPath : sitePath;
					string extension = Path.GetExtension(path).ToLowerInvariant();
					page.Data = File.ReadAllBytes(path);
					page.IsHtml = extension == string.Empty || extension.StartsWith(".htm");
				}
				else if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
				{
					using (WebClient client = new WebClient())
					{
						page.Data = client.DownloadData(uri);
						page.IsHtml = (client.ResponseHeaders[HttpResponseHeader.ContentType] ?? "text/html").Contains("html");
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("[CefSharp stand-in] could not load {0}: {1}", url, ex.Message);
			}
			return page;
		}

		private class Request : IRequest
		{
			public Request(string url)
			{
				this.Url = url;
			}

			public string Url { get; private set; }
		}

		private class Page : IResponse, ICallback, IBeforeDownloadCallback
		{
			public bool IsHtml = true;
			public byte[] Data = new byte[0];

			public string Source { get { return Encoding.UTF8.GetString(this.Data); } }

			public void Continue(string downloadPath, bool showDialog)
			{
				File.WriteAllBytes(downloadPath, this.Data);
			}
		}
	}
}
