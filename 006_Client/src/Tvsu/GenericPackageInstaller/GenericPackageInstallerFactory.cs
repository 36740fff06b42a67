using Tvsu.Beans;
using Telrevex.XmlPackageProcessor;

namespace Tvsu.GenericPackageInstaller
{
	/// <summary>
	/// Chooses the installer of an update from its descriptor: the INF installer for INF installations,
	/// the command installer for the other ones, and the manual installer when there is only a manual
	/// installation
	/// </summary>
	public class GenericPackageInstallerFactory
	{
		private GenericPackageInstallerFactory()
		{
		}

		public static GenericPackageInstaller GetInstaller(Update update)
		{
			InstallElement install = update.Package.Install;
			if (install == null)
			{
				return new ManualInstaller(update);
			}
			if (install.Type == InstallType.INF)
			{
				return new InfInstaller(update);
			}
			return new CmdInstaller(update);
		}
	}
}
