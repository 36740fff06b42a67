using Tvsu.Engine.Process;
using Tvsu.Sdk.Event;
using Tvsu.Environment;
using Telrevex.Helpcenter.LocalRepository;
namespace Tvsu.Engine
{
    /// <summary>
    /// Builds the help-center process for one repository, handing index, total and the
    /// folder-search delegate to whichever process it creates. The EnvironmentManager instance is
    /// captured at construction but not used by the method shown.
    /// </summary>
    public class FactoryHelpCenter
    {
        // Const Section
        private const string STR_SUPPORTCENTER = "SUPPORTCENTER";
        private const string LOCAL = "LOCAL";
        private const string SUPPORTCENTER  = "SUPPORTCENTER";
        // Local Instance environment
        EnvironmentManager env = EnvironmentManager.Instance;

        public FactoryHelpCenter()
        {
            
        }

        public IProcess GetHelpCenter(int index, int total, string strLocalRepository, searchingFolderDelegate sfDelegate)
        {
            IProcess proc = null;

            // The match is exact and case-sensitive. Only "SUPPORTCENTER" selects the quest
            // process. "LOCAL", any path, other casing or null falls to default and is passed on
            // unchanged as the repository string.
            switch (strLocalRepository)
            {
                case SUPPORTCENTER:
                    proc = new HelpCenterQuestProcess(index, total, sfDelegate);
                    break;
                default:
                    proc = new HelpCenterIndexRepositoryProcess(index, total, strLocalRepository, sfDelegate);
                    break;
            }
            return proc;
        }
    }
}
