/*
 * Shows the application name and a given version in a fixed tool window, placed over the centre of
 * its owner on each Show. A user close only hides the window, so the same instance can be shown
 * again.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TwitterInAnApp
{
	/// <summary>
	/// Shows the application's name and version
	/// </summary>
	public class About : Form
	{
		private readonly Label _about = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };

		public About()
		{
			this.Controls.Add(this._about);
			this.Text = "About";
			this.ClientSize = new Size(300, 120);
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.StartPosition = FormStartPosition.Manual;
		}

		/// <summary>
		/// Centres the window on its owner
		/// </summary>
		public void MoveWindow(Form owner)
		{
			// Offsets by half of each size difference, so an owner 900 by 600 at 100,50 with a 300
			// by 160 window gives 400,270.
			this.Location = new Point(owner.Left + (owner.Width - this.Width) / 2, owner.Top + (owner.Height - this.Height) / 2);
		}

		public void Show(Form owner, string version)
		{
			this._about.Text = string.Format("Twitter In An App{0}Version {1}", System.Environment.NewLine, version);
			Theme.ApplyTheme(this);
			this.MoveWindow(owner);
			this.Show();
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			e.Cancel = e.CloseReason == CloseReason.UserClosing;
			this.Hide();
		}
	}
}
