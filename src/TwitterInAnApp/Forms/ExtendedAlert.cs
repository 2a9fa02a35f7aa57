using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using HtmlAgilityPack;
using Transitions;

namespace TwitterInAnApp
{
	/// <summary>
	/// The alert that lists the author and text of each new notification
	/// </summary>
	public class ExtendedAlert : BasicAlert
	{
		private readonly ListView _notifications = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HeaderStyle = ColumnHeaderStyle.None };

		public bool IsInitialized { get; private set; }

		public ExtendedAlert()
		{
			this._notifications.Columns.Add("Author", 110);
			this._notifications.Columns.Add("Text", 260);
			this.Controls.Add(this._notifications);
			this._notifications.BringToFront();
			this.ClientSize = new Size(400, 260);
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
		}

		/// <summary>
		/// Takes the alert's caption from the title of the page that the notifications come from
		/// </summary>
		public void SetupWindow(string pageSource)
		{
			HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
			doc.LoadHtml(pageSource);
			HtmlNode title = doc.DocumentNode.SelectSingleNode("//title");
			this.Text = title == null ? Properties.Resources.NewActivityText : HtmlEntity.DeEntitize(title.InnerText).Trim();
			this.IsInitialized = true;
		}

		public void Show(Form owner, List<NotificationParser.Notification> notifications)
		{
			this._notifications.Items.Clear();
			foreach (NotificationParser.Notification notification in notifications)
			{
				this._notifications.Items.Add(new ListViewItem(new[] { notification.Author, notification.Text }));
			}
			this._message.Text = string.Format("{0}: {1}", Properties.Resources.NewActivityText, notifications.Count);
			this.Show(owner);
		}

		/// <summary>
		/// Slides the alert out of the screen, then hides it
		/// </summary>
		public void AnimateOut()
		{
			Transition transition = new Transition(new TransitionType_Acceleration(500));
			transition.TransitionCompletedEvent += (sender, e) => this.Hide();
			transition.add(this, "Left", Screen.FromControl(this).Bounds.Right);
			transition.run();
		}
	}
}
