/*
 * Tests the About box, the version check with its update download, and the dark theme. The update
 * tests serve version.txt from a local HttpListener, with a version on the first line and a zip
 * address on the second, then check what the app offers and unpacks.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Xunit;
using static TwitterInAnApp.Tests.AppHarness;

namespace TwitterInAnApp.Tests
{
	public class UpdateAndThemeTests
	{
		[Fact]
		public void About_ShowsTheBuildVersion()
		{
			Run(() =>
			{
				TwitterInAnApp app = Start();

				Field<ToolStripButton>(app, "btnAbout").PerformClick();

				About about = Field<About>(app, "_aboutForm");
				Assert.True(about.Visible);
				Assert.Contains("Version " + typeof(TwitterInAnApp).Assembly.GetName().Version, about.Controls.OfType<Label>().Single().Text);
			});
		}

		[Fact]
		public void NewerVersionOnTheServer_IsOffered_ThenDownloadedAndUnpackedInsideItsFolder()
		{
			MemoryStream zip = new MemoryStream();
			// leaveOpen is true so zip.ToArray still works after the archive is disposed, and
			// disposing it writes the zip's directory.
			using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
			{
				// One entry name climbs out of the folder with "../", and the test expects no file
				// from it in Downloads.
				foreach (string name in new[] { "../outside.txt", "docs/notes.txt", "readme.txt" })
				{
					using (StreamWriter entry = new StreamWriter(archive.CreateEntry(name).Open()))
					{
						entry.Write("release notes");
					}
				}
			}
			using (HttpListener server = Serve(new Dictionary<string, byte[]>
			{
				{ "/version.txt", Encoding.UTF8.GetBytes("99.0.0.0\nhttp://localhost:8766/twitterinanapp_99_0_0_0.zip\n") },
				{ "/twitterinanapp_99_0_0_0.zip", zip.ToArray() }
			}))
			{
				Run(() =>
				{
					Directory.CreateDirectory(Downloads);
					ToolStripLabel lblNewVersion = Field<ToolStripLabel>(Start(), "lblNewVersion");
					Pump(() => lblNewVersion.Available);
					Assert.Equal("New version available: v99.0.0.0", lblNewVersion.Text);

					lblNewVersion.PerformClick();

					// The zip is expected to unpack into a folder named after the zip file, nested
					// paths included.
					string unpacked = Path.Combine(Downloads, "twitterinanapp_99_0_0_0", "readme.txt");
					Pump(() => File.Exists(unpacked) && File.ReadAllText(unpacked) == "release notes");
					Assert.True(File.Exists(Path.Combine(Downloads, "twitterinanapp_99_0_0_0", "docs", "notes.txt")));
					Assert.False(File.Exists(Path.Combine(Downloads, "outside.txt")));
				});
			}
		}

		[Fact]
		public void VersionCheck_IsNotNew_ForAnOlderVersionOrWhenTheServerIsDown()
		{
			// Before Serve is called nothing answers, and the check reports no new version.
			Assert.False(VersionChecker.CheckVersion().IsNewVersion);
			using (Serve(new Dictionary<string, byte[]> { { "/version.txt", Encoding.UTF8.GetBytes("0.9.0.0\nhttp://localhost:8766/old.zip") } }))
			{
				VersionChecker.VersionState state = VersionChecker.CheckVersion();
				Assert.Equal("0.9.0.0", state.Version);
				// The served version is read back, but it does not count as newer.
				Assert.False(state.IsNewVersion);
			}
		}

		[Fact]
		public void DarkTheme_DarkensTheWindowAndToolbar_AndTheDefaultsComeBackWithoutIt()
		{
			Run(() =>
			{
				Configuration.EnableDarkTheme = true;
				TwitterInAnApp app = Start();
				Assert.Equal(Theme.DarkBackColor, app.BackColor);
				Assert.IsType<ToolstripRenderer>(Field<ToolStrip>(app, "toolStrip1").Renderer);

				Configuration.EnableDarkTheme = false;
				// Applying the theme again with the option off should restore the look of a
				// freshly made Form.
				Theme.ApplyTheme(app);
				Assert.Equal(new Form().BackColor, app.BackColor);
			});
		}
	}
}
