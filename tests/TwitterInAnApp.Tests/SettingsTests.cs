/*
 * Tests that settings survive a save and reload through the settings file, and that the Options
 * dialog changes them only when OK is pressed. The button that opens the dialog is clicked from
 * test code, so AnswerOptions sets a WinForms timer first. The timer looks for the visible dialog,
 * applies the changes and presses the named button, which is why each AnswerOptions call must come
 * before its PerformClick.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CefSharp.WinForms;
using Xunit;
using static TwitterInAnApp.Tests.AppHarness;

namespace TwitterInAnApp.Tests
{
	public class SettingsTests
	{
		[Fact]
		public void Settings_AreSavedInSettingsIni_AndReadBackAtTheNextStart()
		{
			Run(() =>
			{
				Configuration.GetConfiguration();
				Configuration.TargetSite = Configuration.DestinationSite.Twitter;
				Configuration.EnableFacebook = true;
				Configuration.AutoPurgeTweets = 7;
				Configuration.SaveConfiguration();
				// These in-memory values differ from the saved ones, so the reload that follows
				// must replace them with Twitter, true and 7.
				Configuration.TargetSite = Configuration.DestinationSite.TweetDeck;
				Configuration.EnableFacebook = false;
				Configuration.AutoPurgeTweets = 50;

				Configuration.GetConfiguration();

				Assert.Contains("TargetSite=Twitter", File.ReadAllText(SettingsFile));
				Assert.Equal(Configuration.DestinationSite.Twitter, Configuration.TargetSite);
				Assert.True(Configuration.EnableFacebook);
				Assert.Equal(7, Configuration.AutoPurgeTweets);
			});
		}

		[Fact]
		public void Options_CancelChangesNothing_OkAppliesAndSavesTheSettings()
		{
			Run(() =>
			{
				TwitterInAnApp app = Start();
				ToolStripButton btnOptions = Field<ToolStripButton>(app, "btnOptions");
				// Snapshot of the file bytes, used to prove that Cancel writes nothing.
				byte[] settings = File.ReadAllBytes(SettingsFile);

				AnswerOptions(dialog => Check(dialog, "Show Facebook"), "Cancel");
				btnOptions.PerformClick();
				Assert.Equal(settings, File.ReadAllBytes(SettingsFile));
				Assert.False(Configuration.EnableFacebook);

				AnswerOptions(dialog =>
				{
					Check(dialog, "Show Facebook");
					Check(dialog, "Show the DevTools buttons");
					Controls<ComboBox>(dialog).Single().SelectedItem = "Twitter";
				}, "OK");
				btnOptions.PerformClick();

				ChromiumWebBrowser browser = Field<ChromiumWebBrowser>(app, "_twitterBrowser");
				Pump(() => browser.Address == "https://twitter.com" && !browser.IsLoading);
				Assert.True(Field<ChromiumWebBrowser>(app, "_facebookBrowser").Visible);
				Assert.True(Field<ToolStripButton>(app, "btnDevTools").Available);
				Assert.Contains("EnableFacebook=True", File.ReadAllText(SettingsFile));
				Assert.Contains("TargetSite=Twitter", File.ReadAllText(SettingsFile));
			});
		}

		/// <summary>
		/// Once the Options dialog is open, changes it as the user does and presses the button named
		/// </summary>
		private static void AnswerOptions(System.Action<Options> change, string button)
		{
			// Ticks every 50 ms until a visible Options form exists.
			Timer timer = new Timer { Interval = 50 };
			timer.Tick += (sender, e) =>
			{
				Options dialog = Application.OpenForms.OfType<Options>().FirstOrDefault(form => form.Visible);
				if (dialog != null)
				{
					// Disposed before acting so the timer cannot fire again while the button click
					// is being handled.
					timer.Dispose();
					change(dialog);
					Controls<Button>(dialog).Single(b => b.Text == button).PerformClick();
				}
			};
			timer.Start();
		}

		private static void Check(Control dialog, string text)
		{
			// Toggles rather than sets, so calling it twice on one box restores the old state.
			Controls<CheckBox>(dialog).Single(box => box.Text == text).Checked ^= true;
		}

		private static System.Collections.Generic.IEnumerable<T> Controls<T>(Control parent)
		{
			// Walks every descendant recursively, listing a child's descendants before the child;
			// the (T)(object) cast is needed because T has no constraint.
			return parent.Controls.Cast<Control>().SelectMany(child => Controls<T>(child).Concat(child is T ? new[] { (T)(object)child } : new T[0]));
		}
	}
}
