using System.Collections.Generic;
using HtmlAgilityPack;

namespace TwitterInAnApp
{
	public static class NotificationParser
	{
		private const string FacebookContainerId = "notifications_jewel";

		public class Notification
		{
			public string Author { get; set; }
			public string Text { get; set; }
		}

		private static List<Notification> _notifications = new List<Notification>();

		/// <summary>
		/// The notifications found since the user last saw the application
		/// </summary>
		public static List<Notification> Notifications { get { return _notifications; } set { _notifications = value; } }

		/// <summary>
		/// Reads TweetDeck's notification and mention columns from the page source and adds the items newer than the last ones seen.
		/// </summary>
		/// <returns>True if new items were found (with showAll, if the columns hold any item).</returns>
		/// <param name="isStartupCheck">Set to false once the columns have been read and nothing new was found.</param>
		/// <param name="showAll">Adds every item of the columns, and remembers none.</param>
		public static bool HasNewTwitterNotifications(string source, ref bool isStartupCheck, bool showAll)
		{
			bool hasNew = false;
			HtmlDocument doc = new HtmlDocument { OptionEmptyCollection = true };
			doc.LoadHtml(source);
			HtmlNodeCollection columns = doc.DocumentNode.SelectNodes("//section[contains(@class,'js-column')][.//header//*[contains(@class,'icon-notifications') or contains(@class,'icon-mention')]]");
			foreach (HtmlNode column in columns)
			{
				string containerId = column.GetAttributeValue("data-column", string.Empty);
				long lastKey = GetLastKey(containerId);
				long highestKey = lastKey;
				foreach (HtmlNode item in column.SelectNodes(".//article[contains(@class,'js-stream-item')]"))
				{
					long key;
					bool isNew = long.TryParse(item.GetAttributeValue("data-key", string.Empty), out key) && (key > lastKey || showAll);
					if (isNew)
					{
						hasNew = true;
						highestKey = key > highestKey ? key : highestKey;
						Notifications.Add(new Notification
						{
							Author = GetText(item, ".//*[contains(@class,'fullname')]"),
							Text = GetText(item, ".//*[contains(@class,'js-tweet-text')]")
						});
					}
				}
				if (highestKey > lastKey && !showAll)
				{
					Configuration.NotificationsTracker.SetLastDataKey(containerId, highestKey.ToString());
				}
			}
			if (columns.Count > 0 && !hasNew)
			{
				isStartupCheck = false;
			}
			return hasNew;
		}

		/// <summary>
		/// Reads the notification count of Facebook's mobile site from the page source and adds a notification when it is above 0 and has changed.
		/// </summary>
		/// <returns>True if the count is new (with showAll, if it is above 0).</returns>
		/// <param name="isStartupCheck">Left as it is: the TweetDeck columns end the start-up check.</param>
		/// <param name="showAll">Adds the count whenever it is above 0, and remembers nothing.</param>
		public static bool HasNewFacebookNotifications(string source, ref bool isStartupCheck, bool showAll)
		{
			HtmlDocument doc = new HtmlDocument();
			doc.LoadHtml(source);
			HtmlNode counter = doc.DocumentNode.SelectSingleNode("//*[@id='notifications_jewel']//*[@data-sigil='count']");
			long count = 0;
			bool hasCount = counter != null && long.TryParse(counter.InnerText.Trim(), out count);
			long lastCount = GetLastKey(FacebookContainerId);
			bool hasNew = hasCount && count > 0 && (count != lastCount || showAll);
			if (hasNew)
			{
				Notifications.Add(new Notification { Author = "Facebook", Text = string.Format("{0} new notifications", count) });
			}
			if (hasCount && count != lastCount && !showAll)
			{
				Configuration.NotificationsTracker.SetLastDataKey(FacebookContainerId, count.ToString());
			}
			return hasNew;
		}

		private static long GetLastKey(string containerId)
		{
			long lastKey;
			long.TryParse(Configuration.NotificationsTracker.GetLastDataKey(containerId), out lastKey);
			return lastKey;
		}

		private static string GetText(HtmlNode item, string path)
		{
			HtmlNode node = item.SelectSingleNode(path);
			return node == null ? string.Empty : HtmlEntity.DeEntitize(node.InnerText).Trim();
		}
	}
}
