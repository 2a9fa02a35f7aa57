using System;
using System.Linq;
using System.Threading.Tasks;
using CefSharp;
using HtmlAgilityPack;

namespace TwitterInAnApp{
	/// <summary>
	/// The two flags are shared by all callers. A cancel requested for one analysis affects
	/// whichever analysis is running.
	/// </summary>
	public static class VideoAnalyzer
	{
		private static bool _cancelCurrentAnalysis = false;
		private static bool _canAnalyze = true;

		/// <summary>
		/// Cancels the analysis.
		/// </summary>
		public static void CancelAnalysis()
		{
			_cancelCurrentAnalysis = true;
		}

		/// <summary>
		/// Gets a twitter video location from the specified browser
		/// </summary>
		/// <returns>The twitter video URL.</returns>
		/// <param name="browser">Browser.</param>
		public async static Task<string> GetTwitterVideoUrl(IWebBrowser browser)
		{
			// The flag is cleared before the wait, so a CancelAnalysis issued during the wait
			// still stops this run.
			_cancelCurrentAnalysis = false;
			await Task.Delay(50);
			while(!_canAnalyze)
			{
				await Task.Delay(50);
			}
			// Task.Run unwraps the async delegate, so the caller gets the URL string and not a
			// nested task.
			return await Task.Run<string>(()=> GetVideoURL(browser));
		}

		
		/// <summary>
		/// Gets twitter video URL from the provided browser
		/// Returns an empty string if no videos have been found.
		/// </summary>
		/// <returns>The twitter video URL.</returns>
		private async static Task<string> GetVideoURL(IWebBrowser browser)
		{
			var outURL = string.Empty;
			try
			{
				var frameIds = browser.GetBrowser().GetFrameIdentifiers();
				
				string source = string.Empty;
				var hasDisplay = false;
				foreach(var frameId in frameIds)
				{
					try
					{
						// A frame whose source cannot be read counts as empty and is skipped.
						source = await browser.GetBrowser().GetFrame(frameId).GetSourceAsync();
					}
					catch(Exception)
					{
						source = string.Empty;
					}
					
					// The loop stops at the first frame containing "video-display". "source" keeps
					// that frame's HTML for the parsing step.
					hasDisplay = source.IndexOf("video-display") > -1;
					if (hasDisplay || _cancelCurrentAnalysis)
					{
						break;
					}
				}

				// No frames, no match, or a cancel before a match all give an empty string.
				if (!hasDisplay)
				{
					return outURL;
				}

				if (!string.IsNullOrEmpty(source) && !_cancelCurrentAnalysis)
				{
					HtmlDocument doc = new HtmlDocument();
					doc.LoadHtml(source);

					// analyzing Urls 
					var divs = doc.DocumentNode.Descendants("div").Where(div => div.Attributes["class"] != null && div.Attributes["class"].Value.Contains("video-display"));
					if (divs.Any())
					{
						var firstDiv = divs.FirstOrDefault();
						var firstVideo = firstDiv.Descendants("video").FirstOrDefault();
						if(firstVideo != null)
						{
							// Only the first video inside the first matching div is used. A video
							// without a src attribute throws here, and the outer catch turns that
							// into an empty string.
							outURL = firstVideo.Attributes["src"].Value; 
						}
					}

					doc = null;
				}
				
				_canAnalyze = true;
				return outURL;
			}
			catch(Exception)
			{
				
			}
			
			return outURL;
		}
	}
}
