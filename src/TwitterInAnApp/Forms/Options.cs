/*
 * Builds the options dialog from a table of Configuration property names, giving each a checkbox
 * tied to it by reflection, plus a site list and a purge count. Each time the dialog becomes
 * visible, the controls are loaded from Configuration. OK writes every control back and saves, and
 * Cancel only closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace TwitterInAnApp
{
	/// <summary>
	/// The options dialog: OK stores and saves the settings, Cancel changes nothing
	/// </summary>
	public class Options : Form
	{
		#region Option definitions

		/// <summary>
		/// Rows hold the group heading, the Configuration property name and the checkbox text. Rows
		/// of one group must stay together, because a heading is added whenever a row's group
		/// differs from the row before.
		/// </summary>
		private static readonly string[,] _options =
		{
			{ "Options", "FlashOnMention", "Flash the taskbar button on new activity" },
			{ "Options", "NotifyOnMention", "Show an alert on new activity" },
			{ "Options", "NotifyWhenFocussed", "Alert even when the window is active" },
			{ "Options", "ExtendedNotifications", "Extended notifications" },
			{ "Options", "EnableSounds", "Play the notification sound" },
			{ "Options", "EnableDarkTheme", "Dark theme" },
			{ "Options", "StartMinimized", "Start minimized" },
			{ "Options", "StartMaximized", "Start maximized" },
			{ "Options", "EnableBrowserCache", "Enable the browser cache" },
			{ "Options", "EnableCloseToTray", "Close to the tray" },
			{ "Options", "AutoSizeToContent", "Size the window to its columns" },
			{ "Options", "AutoHideToolbar", "Auto-hide the toolbar" },
			{ "Options", "EnableObserverMode", "Observer mode" },
			{ "Options", "AutoPurgeOnStartup", "Auto-purge on start-up" },
			{ "Options", "EnableFacebook", "Show Facebook" },
			{ "Options", "EnableDevTools", "Show the DevTools buttons" },
			{ "TweetDeck options", "EnableConversationButtonFix", "Fix the conversation buttons" },
			{ "TweetDeck options", "RemoveConversationLink", "Remove the conversation links" },
			{ "TweetDeck options", "HideConversationButtons", "Show the conversation buttons on hover only" }
		};

		#endregion

		/// <summary>
		/// Keyed by the reflected property, so loading and saving need no names; a property listed
		/// twice makes Add throw.
		/// </summary>
		private readonly Dictionary<PropertyInfo, CheckBox> _checkBoxes = new Dictionary<PropertyInfo, CheckBox>();
		private readonly ComboBox _targetSite = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
		/// <summary>
		/// The range 1 to 10000 also bounds what OK can store.
		/// </summary>
		private readonly NumericUpDown _autoPurgeTweets = new NumericUpDown { Minimum = 1, Maximum = 10000, Width = 80 };

		public Options()
		{
			FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, AutoScroll = true, WrapContents = false, Padding = new Padding(10) };
			string group = null;
			for (int i = 0; i < _options.GetLength(0); i++)
			{
				// Only the previous row is compared, so this table adds the Options heading before
				// the first row and the TweetDeck options heading before
				// EnableConversationButtonFix.
				if (_options[i, 0] != group)
				{
					group = _options[i, 0];
					panel.Controls.Add(new Label { Text = group, AutoSize = true, Font = new Font(this.Font, FontStyle.Bold), Margin = new Padding(0, 8, 0, 4) });
				}
				CheckBox checkBox = new CheckBox { Text = _options[i, 2], AutoSize = true };
				// Every listed property is later read as a bool and written with a null target, so
				// it must be a static bool with a getter and a setter.
				this._checkBoxes.Add(typeof(Configuration).GetProperty(_options[i, 1]), checkBox);
				panel.Controls.Add(checkBox);
			}
			// The enum's names become the items, so showing and saving the choice both go by name.
			this._targetSite.Items.AddRange(Array.ConvertAll(Enum.GetNames(typeof(Configuration.DestinationSite)), name => (object)name));
			panel.Controls.Add(new Label { Text = "Target site", AutoSize = true, Margin = new Padding(0, 8, 0, 0) });
			panel.Controls.Add(this._targetSite);
			panel.Controls.Add(new Label { Text = "Auto-purge: tweets kept per column", AutoSize = true, Margin = new Padding(0, 8, 0, 0) });
			panel.Controls.Add(this._autoPurgeTweets);

			// With DialogResult set, a click closes a dialog shown by ShowDialog. OK's Click
			// handler still runs first, so the settings are saved before the caller sees OK.
			Button btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK };
			Button btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
			buttons.Controls.Add(btnCancel);
			buttons.Controls.Add(btnOK);
			btnOK.Click += this.btnOK_Click;

			this.Controls.Add(panel);
			this.Controls.Add(buttons);
			this.AcceptButton = btnOK;
			this.CancelButton = btnCancel;
			this.Text = "Options";
			this.ClientSize = new Size(380, 700);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
		}

		/// <summary>
		/// Shows the stored settings each time the dialog opens
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			if (this.Visible)
			{
				foreach (KeyValuePair<PropertyInfo, CheckBox> option in this._checkBoxes)
				{
					option.Value.Checked = (bool)option.Key.GetValue(null, null);
				}
				this._targetSite.SelectedItem = Configuration.TargetSite.ToString();
				// Clamped because a Value outside Minimum to Maximum throws, so a stored 0 shows
				// as 1 and 20000 shows as 10000.
				this._autoPurgeTweets.Value = Math.Max(this._autoPurgeTweets.Minimum, Math.Min(this._autoPurgeTweets.Maximum, Configuration.AutoPurgeTweets));
			}
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			foreach (KeyValuePair<PropertyInfo, CheckBox> option in this._checkBoxes)
			{
				option.Key.SetValue(null, option.Value.Checked, null);
			}
			Configuration.TargetSite = (Configuration.DestinationSite)Enum.Parse(typeof(Configuration.DestinationSite), (string)this._targetSite.SelectedItem);
			Configuration.AutoPurgeTweets = (int)this._autoPurgeTweets.Value;
			// The properties are set first, so the save writes the new values.
			Configuration.SaveConfiguration();
		}
	}
}
