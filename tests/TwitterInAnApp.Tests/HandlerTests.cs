/*
 * Tests the handlers attached to the app's Twitter browser: saving a non-HTML resource, the
 * navigation filter and the link context menu. The browser is read from the app's private
 * _twitterBrowser field. The last two tests call the browser's RequestHandler and MenuHandler
 * directly with small fake objects, so no real click or menu is needed.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using Xunit;
using static TwitterInAnApp.Tests.AppHarness;

namespace TwitterInAnApp.Tests
{
	public class HandlerTests
	{
		/// <summary>
		/// Fake request whose only state is Url, so each OnBeforeBrowse call can be handed an
		/// address directly.
		/// </summary>
		private class Request : IRequest
		{
			public string Url { get; set; }
		}

		/// <summary>
		/// Serves as both the context-menu parameters and the menu model, so one object receives
		/// the link and records what the handler puts in the menu.
		/// </summary>
		private class LinkMenu : IContextMenuParams, IMenuModel
		{
			public string LinkUrl { get; set; }
			/// <summary>
			/// Starts non-empty so a test can tell whether the handler cleared the default entries.
			/// </summary>
			public List<string> Items = new List<string> { "Back", "Reload" };

			public bool Clear()
			{
				this.Items.Clear();
				return true;
			}

			/// <summary>
			/// Keeps only the label and drops the command id, so assertions compare menu text
			/// alone.
			/// </summary>
			public bool AddItem(CefMenuCommand commandId, string label)
			{
				this.Items.Add(label);
				return true;
			}
		}

		[Fact]
		public void ResourceThatIsNotHtml_IsSavedIntoTheDownloadsFolder()
		{
			Run(() =>
			{
				Page("tweetdeck.twitter.com/files/report.pdf", "%PDF-1.4 report");
				TwitterInAnApp app = Start();
				ChromiumWebBrowser browser = Field<ChromiumWebBrowser>(app, "_twitterBrowser");

				browser.Load("https://tweetdeck.twitter.com/files/report.pdf");

				string download = Path.Combine(Downloads, "report.pdf");
				Pump(() => File.Exists(download));
				Assert.Equal("%PDF-1.4 report", File.ReadAllText(download));
				// The address is expected to stay at the site root, so the PDF is saved to disk
				// and never shown in the browser.
				Assert.Equal("https://tweetdeck.twitter.com", browser.Address);
			});
		}

		[Fact]
		public void ClickedLinkToAnotherSite_StaysOutOfTheApp_WhileTheAppsOwnLoadsAndSameSiteLinksPass()
		{
			Run(() =>
			{
				ChromiumWebBrowser browser = Field<ChromiumWebBrowser>(Start(), "_twitterBrowser");
				IRequestHandler handler = browser.RequestHandler;

				// In CefSharp, true from OnBeforeBrowse cancels the navigation; here a
				// user-gesture link to another site is cancelled.
				Assert.True(handler.OnBeforeBrowse(browser, browser, browser, new Request { Url = "https://example.com/page" }, true, false));
				// A user-gesture link within twitter.com is let through.
				Assert.False(handler.OnBeforeBrowse(browser, browser, browser, new Request { Url = "https://twitter.com/someone" }, true, false));
				// A load without a user gesture, as the app makes itself, is let through.
				Assert.False(handler.OnBeforeBrowse(browser, browser, browser, new Request { Url = "https://twitter.com" }, false, false));
			});
		}

		[Fact]
		public void LinkMenu_OffersOnlyCopyLinkAddress_AndCopiesItOnTheOwnersThread()
		{
			Run(() =>
			{
				ChromiumWebBrowser browser = Field<ChromiumWebBrowser>(Start(), "_twitterBrowser");
				IContextMenuHandler handler = browser.MenuHandler;
				LinkMenu noLink = new LinkMenu();
				LinkMenu link = new LinkMenu { LinkUrl = "https://t.co/abc" };

				handler.OnBeforeContextMenu(browser, browser, browser, noLink, noLink);
				handler.OnBeforeContextMenu(browser, browser, browser, link, link);
				// With no LinkUrl, the handler clears the menu and adds nothing.
				Assert.Empty(noLink.Items);
				Assert.Equal(new[] { "Copy link address" }, link.Items);

				// The command runs on a pool thread while the UI thread is pumped; WinForms
				// clipboard access needs an STA thread, so the text still reaching the clipboard
				// means the copy was carried out on the owning thread.
				Task<bool> copied = Task.Run(() => handler.OnContextMenuCommand(browser, browser, browser, link, CefMenuCommand.UserFirst));
				Pump(() => copied.IsCompleted);
				Assert.True(copied.Result);
				Assert.Equal("https://t.co/abc", Clipboard.GetText());
			});
		}
	}
}
