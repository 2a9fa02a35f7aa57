/*
 * Tests how new Twitter mentions and Facebook counts are found and announced. Page HTML built with
 * TweetDeck and Column is either registered as a page or parsed directly; UpdateUI(app) runs a
 * check, and the tests inspect the alert windows, the tray icon and
 * NotificationParser.Notifications. The parser keeps state between calls, namely the Notifications
 * list and the last seen keys in the TimeStamps settings. Call order therefore matters within a
 * test: a key recorded by one check decides what the next check counts as new.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static TwitterInAnApp.Tests.AppHarness;

namespace TwitterInAnApp.Tests
{
	public class NotificationTests
	{
		/// <summary>
		/// Tray icon text expected once new activity has been found.
		/// </summary>
		private const string NewActivityText = "Twitter In An App - new activity";

		[Fact]
		public void NewMention_ShowsTheAlertAndTrayText_AndClickingTheAlertShowsTheApp()
		{
			Run(() =>
			{
				Page("tweetdeck.twitter.com/index.html", TweetDeck(Column("c1", "icon-mention", 2, 1)));
				TwitterInAnApp app = Start();
				// Hidden first so the test can see that clicking the alert brings the window back.
				app.Hide();

				UpdateUI(app);

				BasicAlert alert = Field<BasicAlert>(app, "_alertWindow");
				Assert.True(alert.Visible);
				Assert.Equal(NewActivityText, Field<NotifyIcon>(app, "notifyIcon1").Text);
				// Clicks the alert by calling its protected OnClick, which should show the app and
				// hide the alert.
				Call(alert, "OnClick", EventArgs.Empty);
				Assert.True(app.Visible);
				Assert.False(alert.Visible);
			});
		}

		[Fact]
		public void ExtendedAlert_ListsAuthorAndTextOfEachNewMention_AndSlidesOutWhenSeen()
		{
			Run(() =>
			{
				Configuration.ExtendedNotifications = true;
				Page("tweetdeck.twitter.com/index.html", TweetDeck(Column("c1", "icon-notifications", 2, 1)));
				TwitterInAnApp app = Start();

				UpdateUI(app);

				ExtendedAlert alert = Field<ExtendedAlert>(app, "_extendedAlertWindow");
				Assert.True(alert.Visible);
				// Newest first: keys 2 then 1 give Author2 before Author1, each row shown as
				// author and text.
				Assert.Equal(new[] { "Author2 Text2", "Author1 Text1" }, Items(alert));
				// Resetting the notification state should send the extended alert out of view.
				app.ResetNotificationState();
				Pump(() => !alert.Visible);
			});
		}

		[Fact]
		public void TestNotificationButton_ListsAllMentions_AndRemembersNone()
		{
			Run(() =>
			{
				Page("tweetdeck.twitter.com/index.html", TweetDeck(Column("c1", "icon-mention", 2, 1)));
				TwitterInAnApp app = Start();
				UpdateUI(app);
				// Empties the list and sets the key back to "0", so every mention in c1 counts
				// again for the test button.
				NotificationParser.Notifications.Clear();
				Configuration.NotificationsTracker.SetLastDataKey("c1", "0");

				Field<ToolStripButton>(app, "btnTestNotification").PerformClick();

				ExtendedAlert alert = Field<ExtendedAlert>(app, "_extendedAlertWindow");
				Pump(() => alert.Visible);
				Assert.Equal(new[] { "Author2 Text2", "Author1 Text1" }, Items(alert));
				// The key is still "0", so the test notification leaves the remembered position
				// unchanged.
				Assert.Equal("0", Configuration.NotificationsTracker.GetLastDataKey("c1"));
			});
		}

		[Fact]
		public void FacebookCount_IsAnnouncedWhenFacebookIsOn()
		{
			Run(() =>
			{
				Configuration.EnableFacebook = true;
				Page("tweetdeck.twitter.com/index.html", TweetDeck(Column("c1", "icon-home", 1)));
				Page("m.facebook.com/index.html", "<div id=\"notifications_jewel\"><span data-sigil=\"count\">2</span></div>");
				TwitterInAnApp app = Start();
				// Waits for the Facebook browser to have some source before checking, otherwise
				// the count could not be read yet.
				Pump(() => Field<CefSharp.WinForms.ChromiumWebBrowser>(app, "_facebookBrowser").GetSourceAsync().Result.Length > 0);

				UpdateUI(app);

				Assert.True(Field<BasicAlert>(app, "_alertWindow").Visible);
				// A count of 2 becomes a single notification that carries the number in its text.
				Assert.Equal("2 new notifications", NotificationParser.Notifications.Single().Text);
			});
		}

		[Fact]
		public void TwitterMentions_AreNewAboveTheKeySeenLast_InNotificationColumnsOnly()
		{
			Run(() =>
			{
				bool isStartupCheck = true;
				// A home column is not a notification column, so nothing is new and the startup
				// flag stays true.
				Assert.False(NotificationParser.HasNewTwitterNotifications(TweetDeck(Column("home", "icon-home", 5)), ref isStartupCheck, false));
				Assert.True(isStartupCheck);

				string page = TweetDeck(Column("c1", "icon-mention", 2, 1), Column("home", "icon-home", 5));
				// Keys 2 and 1 in the mention column are new; the home column with key 5 is
				// ignored.
				Assert.True(NotificationParser.HasNewTwitterNotifications(page, ref isStartupCheck, false));
				Assert.Equal(new[] { "Author2", "Author1" }, NotificationParser.Notifications.Select(n => n.Author));
				Assert.True(isStartupCheck);
				// The highest key, 2, is stored per column under TimeStamps.
				Assert.Equal("2", ConfigurationReader.ConfigurationReader.GetSetting("TimeStamps", "c1"));

				// The same page again has nothing above key 2, and this call clears the startup
				// flag.
				Assert.False(NotificationParser.HasNewTwitterNotifications(page, ref isStartupCheck, false));
				Assert.False(isStartupCheck);

				// Only key 3 lies above 2, so one item is appended and the earlier two are kept,
				// three in all.
				Assert.True(NotificationParser.HasNewTwitterNotifications(TweetDeck(Column("c1", "icon-mention", 3, 2, 1)), ref isStartupCheck, false));
				Assert.Equal("Author3", NotificationParser.Notifications.Last().Author);
				Assert.Equal(3, NotificationParser.Notifications.Count);
			});
		}

		[Fact]
		public void FacebookCount_IsNewWhenAboveZeroAndChanged()
		{
			Run(() =>
			{
				bool isStartupCheck = true;
				Func<int, bool> check = count => NotificationParser.HasNewFacebookNotifications(string.Format("<div id=\"notifications_jewel\"><span data-sigil=\"count\">{0}</span></div>", count), ref isStartupCheck, false);

				// 2 is new the first time, unchanged 2 is not, 0 is never new, and a change to 3
				// is new and stored.
				Assert.True(check(2));
				Assert.False(check(2));
				Assert.False(check(0));
				Assert.True(check(3));
				Assert.Equal("3", ConfigurationReader.ConfigurationReader.GetSetting("TimeStamps", "notifications_jewel"));
			});
		}

		/// <summary>
		/// Reads the alert's single ListView and joins the first two subitems with a space, for
		/// example "Author2 Text2".
		/// </summary>
		private static string[] Items(ExtendedAlert alert)
		{
			ListView list = alert.Controls.OfType<ListView>().Single();
			return list.Items.Cast<ListViewItem>().Select(item => item.SubItems[0].Text + " " + item.SubItems[1].Text).ToArray();
		}
	}
}
