using System.Windows.Forms;

namespace TwitterInAnApp
{
	public static class ApplicationUtility
	{
		/// <summary>
		/// Whether a window of this application is the active one
		/// </summary>
		public static bool ApplicationIsActivated()
		{
			return Form.ActiveForm != null;
		}
	}
}
