// Stand-in for the installer (setup.exe) of a new release, served in the zip by the update server stand-in.
// It installs nothing: it says where it was started from.
public static class Setup
{
	public static void Main()
	{
		System.Console.WriteLine("[Installer stand-in] setup.exe started from {0}", System.AppDomain.CurrentDomain.BaseDirectory);
	}
}
