using CefSharp;

namespace TwitterInAnApp
{
	public static class TwitterInjection
	{
		/// <summary>
		/// Hooks the page's video links to the video handler and, when asked, removes the conversation links
		/// </summary>
		public static async void PerformInjections(IWebBrowser twitterBrowser)
		{
			string js = @"
					(function() 
					{
						if (!window.videoLinksHooked)
						{
							window.videoLinksHooked = true;
							$(document).on('click', '.is-video a', function(e)
							{
								e.preventDefault();
								e.stopPropagation();
								videohandler.playVideo($(this).attr('href'));
							});
						}
						return true;
					})
						
					();
			";

			await twitterBrowser.GetMainFrame().EvaluateScriptAsync(js);

			if (Configuration.RemoveConversationLink)
			{
				js = @"
					(function() 
					{
						if($('head').find('[name=""removedConversationLinks""]').length == 0)
						{
							$('head').append('<style name = ""removedConversationLinks"" type=""text/css""> .js-show-detail { display: none !important; } </style>');
						}
						$('.js-show-detail').remove();
						return true;
					})
						
					();
			";

				await twitterBrowser.GetMainFrame().EvaluateScriptAsync(js);
			}
		}

		/// <summary>
		/// Switches TweetDeck to the given theme, "dark" or "light"
		/// </summary>
		public static async void SwitchTheme(IWebBrowser twitterBrowser, string theme)
		{
			string js = string.Format("(function() {{ $('html').removeClass('dark light').addClass('{0}'); return true; }}) ();", theme);
			await twitterBrowser.GetMainFrame().EvaluateScriptAsync(js);
		}
	}
}
