/*
 * Contract for installers: InstallUpdate performs installation, returning a bool.
 */
using Tvsu.Environment;


 
namespace Tvsu.GenericPackageInstaller
{   
    public interface IUpdateInstaller
    {
        bool InstallUpdate();
    }
}
