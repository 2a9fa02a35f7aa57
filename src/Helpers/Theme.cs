using System.Drawing;
using System.Windows.Forms;

namespace TwitterInAnApp
{
	public static class Theme
	{
		public static readonly Color DarkBackColor = Color.FromArgb(21, 32, 43);
		public static readonly Color DarkForeColor = Color.FromArgb(225, 232, 237);
		public static readonly Color DarkLinkColor = Color.FromArgb(29, 161, 242);
		private static readonly Color DefaultLinkColor = new ToolStripLabel().LinkColor;

		/// <summary>
		/// Gives the control and its children the dark colours when the dark theme is enabled, else the default ones
		/// </summary>
		public static void ApplyTheme(Control control)
		{
			if (Configuration.EnableDarkTheme)
			{
				control.BackColor = DarkBackColor;
				control.ForeColor = DarkForeColor;
			}
			else
			{
				control.ResetBackColor();
				control.ResetForeColor();
			}
			foreach (Control child in control.Controls)
			{
				ApplyTheme(child);
			}
		}

		/// <summary>
		/// Gives the toolbar item the dark colours when the dark theme is enabled, else the default ones
		/// </summary>
		public static void ApplyTheme(ToolStripItem item)
		{
			ToolStripLabel label = item as ToolStripLabel;
			if (Configuration.EnableDarkTheme)
			{
				item.ForeColor = DarkForeColor;
			}
			else
			{
				item.ResetForeColor();
			}
			if (label != null)
			{
				label.LinkColor = Configuration.EnableDarkTheme ? DarkLinkColor : DefaultLinkColor;
			}
		}
	}
}
