using System.Reflection;

namespace TwitterInAnApp
{
	public static class Utilities
	{
		/// <summary>
		/// The application's build version, as "1.2.3.4"
		/// </summary>
		public static string BuildVersion()
		{
			return Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}
	}
}
