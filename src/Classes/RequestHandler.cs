using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using CefSharp;

namespace TwitterInAnApp
{
	/// <summary>
	/// Opens the web links that the user clicks to another site in the system's browser, keeping the app on its page
	/// </summary>
	public class RequestHandler : IRequestHandler
	{
		public bool OnBeforeBrowse(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect)
		{
			// Only a click by the user that is not a redirect and leads to another site counts, so
			// script navigation and redirects stay in the app.
			bool toOtherSite = userGesture && !isRedirect && GetSite(request.Url) != GetSite(browserControl.Address);
			bool isWebLink = Regex.IsMatch(request.Url, "^https?://", RegexOptions.IgnoreCase);
			if (toOtherSite && isWebLink)
			{
				try
				{
					Process.Start(request.Url);
				}
				catch (Win32Exception)
				{
					// No program here opens links (Mono without a URL handler): the link still stays out of the app
				}
			}
			// Returning true cancels the navigation, so an off-site click never loads in the app,
			// even when it is not an http or https link.
			return toOtherSite;
		}

		/// <summary>
		/// The site of a URL: the last two labels of its host, so that tweetdeck.twitter.com and twitter.com are one site
		/// </summary>
		private static string GetSite(string url)
		{
			Uri uri;
			bool isUrl = Uri.TryCreate(url, UriKind.Absolute, out uri);
			string[] labels = isUrl ? uri.Host.Split('.') : new string[0];
			// For "a.b.example.com" this skips 2 labels and keeps "example.com"; an unparsable URL
			// gives "".
			return string.Join(".", labels.Skip(labels.Length - 2));
		}
	}
}
