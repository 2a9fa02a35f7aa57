/*
 * Paints a ToolStrip in the dark theme's colours: a flat dark fill, no border, text coloured by
 * item state and thin vertical separators.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TwitterInAnApp
{
	/// <summary>
	/// Draws the toolbar in the dark theme's colours
	/// </summary>
	public class ToolstripRenderer : ToolStripProfessionalRenderer
	{
		protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
		{
			using (SolidBrush brush = new SolidBrush(Theme.DarkBackColor))
			{
				e.Graphics.FillRectangle(brush, e.AffectedBounds);
			}
		}

		protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
		{
		}

		protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
		{
			// Disabled text is gray, a selected or hovered item is blue, and all other text is
			// light.
			e.TextColor = !e.Item.Enabled ? SystemColors.GrayText : e.Item.Selected ? Theme.DarkLinkColor : Theme.DarkForeColor;
			base.OnRenderItemText(e);
		}

		protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
		{
			using (Pen pen = new Pen(Theme.DarkForeColor))
			{
				int middle = e.Item.Width / 2;
				// The line is centred and inset 4 pixels at each end, so a 6 by 25 item gets a
				// line at x 3 from y 4 to 21.
				e.Graphics.DrawLine(pen, middle, 4, middle, e.Item.Height - 4);
			}
		}
	}
}
