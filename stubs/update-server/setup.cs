// Stand-in for the installer (setup.exe) of a new release, served in the zip by the update server stand-in.
// It installs nothing: it says that it was started.
public static class Setup
{
	public static void Main()
	{
		System.Console.WriteLine("[Installer stand-in] setup.exe started: the new version would be installed now.");
	}
}
