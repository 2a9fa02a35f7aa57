/*
 * Tests the scripts the app injects into pages and the lookup of a video behind a link. Injected
 * JavaScript is checked by searching the text gathered by CaptureOutput for script fragments. For
 * the video lookup, FramedPage acts as a browser whose frames return fixed HTML, so
 * VideoAnalyzer.GetTwitterVideoUrl runs without Chromium.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using Xunit;
using static TwitterInAnApp.Tests.AppHarness;

namespace TwitterInAnApp.Tests
{
	public class PageFeatureTests
	{
		/// <summary>
		/// Each entry of Sources becomes a frame whose identifier is its index, and index 0 is the
		/// main frame.
		/// </summary>
		private class FramedPage : IWebBrowser, IBrowser
		{
			public List<string> Sources = new List<string>();

			public string Address { get { return "https://t.co/clip"; } }
			public IFrame MainFrame { get { return this.GetFrame(0); } }

			public IFrame GetMainFrame()
			{
				return this.MainFrame;
			}

			public IBrowser GetBrowser()
			{
				return this;
			}

			public List<long> GetFrameIdentifiers()
			{
				return Enumerable.Range(0, this.Sources.Count).Select(i => (long)i).ToList();
			}

			public IFrame GetFrame(long identifier)
			{
				// Builds a fresh Frame on each call, so frames keep no state between lookups.
				return new Frame { Source = this.Sources[(int)identifier] };
			}
		}

		private class Frame : IFrame
		{
			public string Source;

			public Task<string> GetSourceAsync()
			{
				return Task.FromResult(this.Source);
			}

			/// <summary>
			/// Throws, so the lookup can pass only by reading page sources, never by evaluating
			/// script.
			/// </summary>
			public Task<JavascriptResponse> EvaluateScriptAsync(string script, TimeSpan? timeout = null)
			{
				throw new NotSupportedException();
			}
		}

		[Fact]
		public void AfterLoad_VideoLinksAreHooked_AndConversationLinksRemovedOnlyWhenAsked()
		{
			Run(() =>
			{
				StringWriter output = CaptureOutput();
				Configuration.RemoveConversationLink = true;
				TwitterInAnApp app = Start();
				Assert.Contains("videohandler.playVideo", output.ToString());
				// With RemoveConversationLink on, the startup injection also removes conversation
				// links.
				Assert.Contains("$('.js-show-detail').remove();", output.ToString());

				output = CaptureOutput();
				Configuration.RemoveConversationLink = false;
				// Injecting again after turning the option off shows that the setting is read at
				// injection time.
				TwitterInjection.PerformInjections(Field<ChromiumWebBrowser>(app, "_twitterBrowser"));
				Assert.Contains("videohandler.playVideo", output.ToString());
				Assert.DoesNotContain("js-show-detail", output.ToString());
			});
		}

		[Fact]
		public void AutoPurge_RemovesTheItemsPastTheCount_OfLongColumnsOnly()
		{
			Run(() =>
			{
				// Columns longer than 2 items keep their first two and lose the rest.
				Configuration.AutoPurgeTweets = 2;
				Page("tweetdeck.twitter.com/index.html", TweetDeck(Column("long", "icon-home", 9, 8, 7, 6), Column("short", "icon-home", 5, 4)));
				TwitterInAnApp app = Start();
				StringWriter output = CaptureOutput();

				Field<ToolStripButton>(app, "btnAutoPurge").PerformClick();

				Pump(() => output.ToString().Contains("data-column=\"long\""));
				// The column "long" holds 9, 8, 7, 6; keeping two leaves 7 and 6 to remove. The
				// column "short", with 5 and 4, is never named.
				Assert.Contains("$.each(['7', '6']", output.ToString());
				Assert.DoesNotContain("data-column=\"short\"", output.ToString());

				output = CaptureOutput();
				ColumnAnalyzer.PurgeFacebookContent(Field<ChromiumWebBrowser>(app, "_facebookBrowser"), "<section id=\"feed\"><article id=\"s1\"></article><article id=\"s2\"></article><article id=\"s3\"></article></section>");
				// Of the three articles s1, s2 and s3, only s3 appears in the Facebook purge
				// script.
				Assert.Contains("$.each(['s3']", output.ToString());
			});
		}

		[Fact]
		public async Task VideoLinkFromThePage_PlaysTheVideoFoundBehindIt()
		{
			// Sets the private static field through reflection so the app sees a media player
			// version; the finally block clears it again so later tests do not inherit it.
			FieldInfo mediaPlayerVersion = typeof(Configuration).GetField("_installedMPVersion", BindingFlags.NonPublic | BindingFlags.Static);
			mediaPlayerVersion.SetValue(null, "12.0.7601");
			try
			{
				Run(() =>
				{
					Page("t.co/clip", "<div class=\"video-display\"><video src=\"https://video.example/clip.mp4\"></video></div>");
					TwitterInAnApp app = Start();
					StringWriter output = CaptureOutput();
					ChromiumWebBrowser browser = Field<ChromiumWebBrowser>(app, "_twitterBrowser");
					// Takes the object registered in the browser under "videohandler", the name
					// the injected script calls playVideo on.
					VideoHandler videoHandler = (VideoHandler)Field<System.Collections.Generic.Dictionary<string, object>>(browser, "_javascriptObjects")["videohandler"];

					videoHandler.PlayVideo("https://t.co/clip");

					Pump(() => output.ToString().Contains("playing https://video.example/clip.mp4"));
					Assert.True(Field<VideoPlayer>(app, "_videoPlayer").Visible);
				});
			}
			finally
			{
				mediaPlayerVersion.SetValue(null, null);
			}

			// The video sits in frame 0 and frame 1 holds unrelated HTML; the expected address
			// comes from frame 0.
			FramedPage framedPage = new FramedPage { Sources = { "<div class=\"video-display\"><video src=\"https://video.example/framed.mp4\"></video></div>", "<p>Related</p>" } };
			Assert.Equal("https://video.example/framed.mp4", await VideoAnalyzer.GetTwitterVideoUrl(framedPage));
		}
	}
}
