/*
 * Empties Chromium's context menu each time it opens and adds one command when the click is on a
 * link; choosing that command copies the link's URL to the clipboard.
 */
using System.Windows.Forms;
using CefSharp;

namespace TwitterInAnApp
{
	/// <summary>
	/// Replaces Chromium's context menu: on a link, it offers to copy the link's address
	/// </summary>
	public class MenuHandler : IContextMenuHandler
	{
		private const CefMenuCommand CopyLinkAddress = CefMenuCommand.UserFirst;

		public Form OwnerForm { get; set; }

		public void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
		{
			model.Clear();
			if (!string.IsNullOrEmpty(parameters.LinkUrl))
			{
				model.AddItem(CopyLinkAddress, "Copy link address");
			}
		}

		public bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId)
		{
			bool isCopyLink = commandId == CopyLinkAddress;
			if (isCopyLink)
			{
				// Clipboard calls need the form's STA thread, so the copy runs through Invoke,
				// which waits until the text is set before returning.
				this.OwnerForm.Invoke(new MethodInvoker(delegate()
				{
					Clipboard.SetText(parameters.LinkUrl);
				}));
			}
			return isCopyLink;
		}
	}
}
