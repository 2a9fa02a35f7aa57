using System.Windows.Forms;

namespace TwitterInAnApp
{
	/// <summary>
	/// Bound to the page as 'videohandler': the page hands it the video links that the user clicks
	/// </summary>
	public class VideoHandler
	{
		public TwitterInAnApp Owner { get; set; }

		public void PlayVideo(string videoLink)
		{
			this.Owner.BeginInvoke(new MethodInvoker(delegate()
			{
				this.Owner.ShowVideoPlayer(videoLink);
			}));
		}
	}
}
