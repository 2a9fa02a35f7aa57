using System.IO;
using System.Reflection;
using System.Windows.Forms;
using CefSharp.WinForms;
using Xunit;
using static TwitterInAnApp.Tests.AppHarness;

namespace TwitterInAnApp.Tests
{
	public class PageFeatureTests
	{
		[Fact]
		public void AfterLoad_VideoLinksAreHooked_AndConversationLinksRemovedOnlyWhenAsked()
		{
			Run(() =>
			{
				StringWriter output = CaptureOutput();
				Configuration.RemoveConversationLink = true;
				TwitterInAnApp app = Start();
				Assert.Contains("videohandler.playVideo", output.ToString());
				Assert.Contains("$('.js-show-detail').remove();", output.ToString());

				output = CaptureOutput();
				Configuration.RemoveConversationLink = false;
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
				Configuration.AutoPurgeTweets = 2;
				Page("tweetdeck.twitter.com/index.html", TweetDeck(Column("long", "icon-home", 9, 8, 7, 6), Column("short", "icon-home", 5, 4)));
				TwitterInAnApp app = Start();
				StringWriter output = CaptureOutput();

				Field<ToolStripButton>(app, "btnAutoPurge").PerformClick();

				Pump(() => output.ToString().Contains("data-column=\"long\""));
				Assert.Contains("$.each(['7', '6']", output.ToString());
				Assert.DoesNotContain("data-column=\"short\"", output.ToString());

				output = CaptureOutput();
				ColumnAnalyzer.PurgeFacebookContent(Field<ChromiumWebBrowser>(app, "_facebookBrowser"), "<section id=\"feed\"><article id=\"s1\"></article><article id=\"s2\"></article><article id=\"s3\"></article></section>");
				Assert.Contains("$.each(['s3']", output.ToString());
			});
		}

		[Fact]
		public void VideoLinkFromThePage_PlaysTheVideoFoundBehindIt()
		{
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
		}
	}
}
