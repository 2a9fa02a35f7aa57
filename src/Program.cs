using System;
using System.Windows.Forms;

namespace TwitterInAnApp
{
	public static class Program
	{
		/// <summary>
		/// The application's start: runs the main window
		/// </summary>
		[STAThread]
		public static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new TwitterInAnApp());
		}
	}
}
