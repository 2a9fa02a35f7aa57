using System;
using System.Drawing;
using System.Windows.Forms;

namespace TwitterInAnApp
{
	/// <summary>
	/// The alert shown in the corner of the screen on new activity; clicking it raises OnNotificationClicked
	/// </summary>
	public class BasicAlert : Form
	{
		protected readonly Label _message = new Label { Dock = DockStyle.Top, Height = 60, TextAlign = ContentAlignment.MiddleCenter, Cursor = Cursors.Hand };

		public event EventHandler OnNotificationClicked;

		public BasicAlert()
		{
			this._message.Text = Properties.Resources.NewActivityText;
			this._message.Click += this.Alert_Click;
			this.Click += this.Alert_Click;
			this.Controls.Add(this._message);
			this.ClientSize = new Size(300, 60);
			this.FormBorderStyle = FormBorderStyle.None;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.Manual;
			this.TopMost = true;
		}

		/// <summary>
		/// Places the alert in the bottom right corner of the owner's screen
		/// </summary>
		public void MoveWindow(Form owner)
		{
			Rectangle area = Screen.FromControl(owner).WorkingArea;
			this.Location = new Point(area.Right - this.Width - 10, area.Bottom - this.Height - 10);
		}

		public void Show(Form owner)
		{
			this.MoveWindow(owner);
			Theme.ApplyTheme(this);
			base.Show();
		}

		private void Alert_Click(object sender, EventArgs e)
		{
			this.OnNotificationClicked?.Invoke(this, e);
		}
	}
}
