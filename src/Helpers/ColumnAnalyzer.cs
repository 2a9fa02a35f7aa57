using System.Linq;
using CefSharp;
using HtmlAgilityPack;

namespace TwitterInAnApp
{
	public static class ColumnAnalyzer
	{
		/// <summary>
		/// Removes the tweets past the auto-purge count from each TweetDeck column
		/// </summary>
		public static void PurgeTwitterContent(IWebBrowser twitterBrowser, string source)
		{
			PurgeContent(twitterBrowser, source, "//section[contains(@class,'js-column')]", "data-column", ".//article[contains(@class,'js-stream-item')]", "data-key");
		}

		/// <summary>
		/// Removes the stories past the auto-purge count from each Facebook feed section
		/// </summary>
		public static void PurgeFacebookContent(IWebBrowser facebookBrowser, string source)
		{
			PurgeContent(facebookBrowser, source, "//section[@id]", "id", ".//article[@id]", "id");
		}

		/// <summary>
		/// For each column of the page source holding more items than the auto-purge count, runs a script removing the items past that count
		/// </summary>
		private static async void PurgeContent(IWebBrowser browser, string source, string columnPath, string columnAttribute, string itemPath, string itemAttribute)
		{
			HtmlDocument doc = new HtmlDocument { OptionEmptyCollection = true };
			doc.LoadHtml(source);
			foreach (HtmlNode column in doc.DocumentNode.SelectNodes(columnPath))
			{
				HtmlNodeCollection items = column.SelectNodes(itemPath);
				bool isTooLong = items.Count > Configuration.AutoPurgeTweets;
				if (isTooLong)
				{
					string keys = string.Join(", ", items.Skip(Configuration.AutoPurgeTweets).Select(item => string.Format("'{0}'", item.GetAttributeValue(itemAttribute, string.Empty))));
					string js = string.Format(@"
					(function() 
					{{
						var column = $('[{0}=""{1}""]');
						$.each([{2}], function(index, key) 
						{{
							column.find('[{3}=""' + key + '""]').remove();
						}});
						return true;
					}})

					();", columnAttribute, column.GetAttributeValue(columnAttribute, string.Empty), keys, itemAttribute);

					await browser.GetMainFrame().EvaluateScriptAsync(js);
				}
			}
		}
	}
}
