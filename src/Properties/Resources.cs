/*
 * Fetches the notification and button texts by name from the assembly's embedded resource table,
 * which is loaded once and shared.
 */
using System.Resources;

namespace TwitterInAnApp.Properties
{
	/// <summary>
	/// The application's texts, kept in Resources.resx
	/// </summary>
	internal static class Resources
	{
		/// <summary>
		/// The base name must match the embedded resource's name, and GetString returns null for a
		/// key it cannot find.
		/// </summary>
		private static readonly ResourceManager _resourceManager = new ResourceManager("TwitterInAnApp.Properties.Resources", typeof(Resources).Assembly);

		internal static string NoNewActivityText { get { return _resourceManager.GetString("NoNewActivityText"); } }
		internal static string NewActivityText { get { return _resourceManager.GetString("NewActivityText"); } }
		internal static string CloseButtonText { get { return _resourceManager.GetString("CloseButtonText"); } }
		internal static string ExitButtonText { get { return _resourceManager.GetString("ExitButtonText"); } }
	}
}
