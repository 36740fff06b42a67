using Tvsu.Environment;
using Telrevex.GenericPackageInstaller;


 
namespace Tvsu.GenericPackageInstaller
{   
    public interface IUpdateInstaller
    {
        bool InstallUpdate();
    }
}
