/*
 * Tests startup and the toolbar. One test starts the app through RunMain, checks the site, toolbar
 * and tray menu, then closes it with the tray menu's Exit item; the other shortens the private
 * _animationTimer interval and follows the toolbar's Top as it slides between 0 and -23.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CefSharp.WinForms;
using Xunit;
using static TwitterInAnApp.Tests.AppHarness;

namespace TwitterInAnApp.Tests
{
	public class StartTests
	{
		[Fact]
		public void Start_OpensTheTargetSiteWithToolbarAndTrayMenu_AndExitClosesIt()
		{
			// Registers the page before RunMain, so the first load finds the column HTML.
			Run(() => Page("tweetdeck.twitter.com/index.html", TweetDeck(Column("c1", "icon-home", 1))));
			RunMain(app =>
			{
				ChromiumWebBrowser browser = Field<ChromiumWebBrowser>(app, "_twitterBrowser");
				Assert.Equal("https://tweetdeck.twitter.com", browser.Address);
				Assert.Contains("Author1", browser.GetSourceAsync().Result);
				Assert.Contains("Options", Field<ToolStrip>(app, "toolStrip1").Items.Cast<ToolStripItem>().Select(item => item.Text));
				ContextMenuStrip trayMenu = Field<NotifyIcon>(app, "notifyIcon1").ContextMenuStrip;
				Assert.Equal(new[] { "Show", "Settings", "Reset window", "Exit" }, trayMenu.Items.OfType<ToolStripMenuItem>().Select(item => item.Text));

				// Exit is the last tray item; clicking it should end RunMain.
				trayMenu.Items.OfType<ToolStripMenuItem>().Last().PerformClick();
			});
		}

		[Fact]
		public void AutoHiddenToolbar_SlidesAwayAfterTheMouseLeaves_AndBackWhenItEnters()
		{
			Run(() =>
			{
				TwitterInAnApp app = Start();
				ToolStrip toolbar = Field<ToolStrip>(app, "toolStrip1");
				Field<Timer>(app, "_animationTimer").Interval = 100;

				Call(toolbar, "OnMouseLeave", EventArgs.Empty);
				// Waits first for a position part of the way out, showing that the toolbar slides
				// rather than jumps.
				Pump(() => toolbar.Top < 0 && toolbar.Top > -23);
				Pump(() => toolbar.Top == -23);

				Call(toolbar, "OnMouseEnter", EventArgs.Empty);
				Pump(() => toolbar.Top == 0);
			});
		}
	}
}
