using System.Drawing;

namespace TwitterInAnApp
{
	public static class Images
	{
		/// <summary>
		/// Loads the icon at the given path
		/// </summary>
		public static Icon LoadIcon(string path)
		{
			return new Icon(path);
		}
	}
}
