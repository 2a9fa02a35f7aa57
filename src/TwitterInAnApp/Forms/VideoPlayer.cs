/*
 * Plays one video at a time: each Show stops any current playback, shows the URL as a caption,
 * centres over the owner and starts a new media player for the URL. A user close stops playback
 * and hides the window for reuse.
 */
using System.Drawing;
using System.Windows.Forms;
using VorTechS.PhatHack_Media_Player;

namespace TwitterInAnApp
{
	/// <summary>
	/// Plays a video through the media player; closing the window stops it
	/// </summary>
	public class VideoPlayer : Form
	{
		private readonly Label _videoUrl = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
		private MediaPlayer _player = null;

		public VideoPlayer()
		{
			this.Controls.Add(this._videoUrl);
			this.Text = "Video";
			this.ClientSize = new Size(480, 270);
			this.StartPosition = FormStartPosition.Manual;
		}

		/// <summary>
		/// Centres the window on its owner
		/// </summary>
		public void MoveWindow(Form owner)
		{
			this.Location = new Point(owner.Left + (owner.Width - this.Width) / 2, owner.Top + (owner.Height - this.Height) / 2);
		}

		public void Show(Form owner, string videoUrl)
		{
			this.StopPlaying();
			this._videoUrl.Text = videoUrl;
			this.MoveWindow(owner);
			this.Show();
			// A new player is made on each call, after the StopPlaying above has released the
			// previous one.
			this._player = new MediaPlayer("registered.user@mail.example", "YOUR_REGISTRATION_KEY", new string[] { videoUrl }, 0);
			this._player.Initialise();
			this._player.StartPlaying(0f);
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			this.StopPlaying();
			e.Cancel = e.CloseReason == CloseReason.UserClosing;
			this.Hide();
		}

		private void StopPlaying()
		{
			if (this._player != null)
			{
				this._player.StopPlaying(true);
				// Clearing the field makes a repeat stop, such as a second close, do nothing.
				this._player = null;
			}
		}
	}
}
