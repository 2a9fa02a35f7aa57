/*
 * Helpers that run jQuery scripts in the browser's main frame to add or remove a style element
 * named injectedCSS in the page head. ApplyCSS picks one of two style sets from Configuration
 * flags, or none. It skips when the element already exists, so ClearCSS must run first for new
 * settings to take effect. Both methods are async void, so callers cannot await them or catch
 * their errors.
 */
using CefSharp;
using System;
using System.Windows.Forms;

namespace TwitterInAnApp
{
	public static class TwitterCSSHacks
	{
		public static async void ClearCSS(IWebBrowser twitterBrowser)
		{
			// Removes every element with that name and returns true whether or not one was found.
			string js = @"
					(function() 
					{
						if($('head').find('[name=""injectedCSS""]').length > 0)
						{
							$('head').find('[name=""injectedCSS""]').empty().remove();
						}
						return true;
					})
						
					();
			";

			await twitterBrowser.GetMainFrame().EvaluateScriptAsync(js);
		}

		public static async void ApplyCSS(IWebBrowser twitterBrowser)
		{
			string js = string.Empty;
			// Hiding needs the fix flag too; with HideConversationButtons alone, js stays empty
			// and nothing runs.
			if (Configuration.EnableConversationButtonFix && Configuration.HideConversationButtons)
			{
				js = @"
					(function() 
					{
						if($('head').find('[name=""injectedCSS""]').length == 0)
						{
							$('head').append('<style name = ""injectedCSS"" type=""text/css""> .tweet-actions { visibility: hidden; float: right !important; width: inherit !important; } .tweet-body:hover .tweet-actions { visibility: visible; } .tweet-action { color: #8899a6 !important;} .tweet-action:hover { color: #2b7bb9 !important; } </style>');
						}
						return true;
					})
						
					();
			";
			}
			else if (Configuration.EnableConversationButtonFix)
			{
				js = @"
					(function() 
					{
						if($('head').find('[name=""injectedCSS""]').length == 0)
						{
							$('head').append('<style name = ""injectedCSS"" type=""text/css""> .tweet-actions { float: right !important; width: inherit !important; } .tweet-action { color: #8899a6 !important;} .tweet-action:hover { color: #2b7bb9 !important; }</style>');
						}
						return true;
					})
						
					();
			";
			}

			// An empty script means neither style applies, so no call is made.
			if (!string.IsNullOrEmpty(js))
			{
				await twitterBrowser.GetMainFrame().EvaluateScriptAsync(js);
			}
		}
	}
}
