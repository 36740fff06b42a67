/*
 * Resumes an update install after a reboot, started from a value under the Windows Run registry
 * key. StartAfterReboot first deletes that value. It then either opens the install-progress GUI or
 * installs updates held with INSTALL_AFTER_REBOOT status and decides whether to ask for a restart,
 * show results or shut down. If anything throws, the value is written back so the next start tries
 * again.
 */
using System;

using Tvsu.Environment;
using Tvsu.Util;
using Tvsu.Util.Log;
using Tvsu.Beans;
using Tvsu.Sdk;
using Tvsu.Nls;

using Tvsukernel.Dialogs;
using Tvsukernel.Logic;

using Telrevex.XmlPackageProcessor;

using DialogResult = System.Windows.Forms.DialogResult;

namespace Tvsukernel
{
    public class ContinueAfterReboot
    {
        /// <summary>
        /// Windows launches the command lines stored under this key at logon, which is how the
        /// program runs again after the reboot.
        /// </summary>
        private static readonly string RUN_KEY = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run\\";
        private static readonly string CONTINUE_AFTER_REBOOT = "ContinueAfterReboot";
        /// <summary>
        /// The install directory is joined directly in front of this text with no separator added,
        /// giving for example installDir + "Tvsu.exe CONTINUEINSTALL SHOWGUI" when SHOWGUI is
        /// appended.
        /// </summary>
        private static readonly string TVSU = "Tvsu.exe CONTINUEINSTALL";
        private static readonly string SHOWGUI = " SHOWGUI";

        /// <summary>
        /// Filled only in the non-GUI branch of StartAfterReboot and passed on to the results GUI.
        /// </summary>
        private Update[] updatesList;
        private TvsuLogger tvsuLogger;

        public ContinueAfterReboot() {
            tvsuLogger = TvsuLogger.Instance;
        }

        private void WriteInRegistry(bool showGUI) {
            System.Environment.CurrentDirectory = EnvironmentManager.InstallDirectory;
            tvsuLogger.Info("Writing in the registry the key necessary for start ConinueAfterReboot module");
            if(showGUI)
                RegistryUtil.ExecuteRegistryOperation("/add /path " + RUN_KEY + " /key " + CONTINUE_AFTER_REBOOT + " /value " + EnvironmentManager.InstallDirectory + TVSU + SHOWGUI + " /type sz");
            else
                RegistryUtil.ExecuteRegistryOperation("/add /path " + RUN_KEY + " /key " + CONTINUE_AFTER_REBOOT + " /value " + EnvironmentManager.InstallDirectory + TVSU + " /type sz");
        }

        private void CleanRegistry() {
            System.Environment.CurrentDirectory = EnvironmentManager.InstallDirectory;
            tvsuLogger.Info("Cleaning the registry");
            RegistryUtil.ExecuteRegistryOperation("/delete /path " + RUN_KEY + " /key " + CONTINUE_AFTER_REBOOT + " /value " + EnvironmentManager.InstallDirectory + TVSU + " /type sz");
        }

        public void StartAfterReboot(String[] arguments)
        {
            tvsuLogger.Info("Starting StartAfterReboot");
            bool showGUI = false;
            // Only an exact, case-sensitive "SHOWGUI" argument matches, and the first match also
            // sets PackageFromUser; an empty array leaves showGUI false.
            for (int i = 0; i < arguments.Length; i++){
                if(arguments[i].Equals("SHOWGUI")){
                    showGUI = true;
                    EnvironmentManager.PackageFromUser = true;
                    break;
                }
            }
            try{
                // The Run value is removed before any work, so a successful pass does not run
                // again at the next logon; the catch block restores it on failure.
                CleanRegistry();
                if(showGUI){
                    GUIManager.StartInstallProgressGUI();
                } else {
                    SuSdk suSdk = SuSdk.Instance;
                    updatesList = suSdk.GetUpdatesByStatus(UpdateStatus.INSTALL_AFTER_REBOOT);
                    suSdk.InstallDeferredUpdates(updatesList);

                    // The flag turns true on the first update and is cleared by any forced or
                    // required-reboot update not INSTALL_SUCCESSFUL, which also ends the loop and
                    // skips PROMPT checks on later updates. An empty list leaves it false.
                    bool existRebootableUpdate = false;
                    bool existPromptUpdate = false;
                    bool userAcceptPrompt = false;
                    foreach(Update update in updatesList) {
                        existRebootableUpdate = true;
                        if(update.Package.Reboot != null) {
                            if(update.Package.Reboot.Type == RebootType.RebootForced || update.Package.Reboot.Type == RebootType.RebootRequired) {
                                if(update.Status != UpdateStatus.INSTALL_SUCCESSFUL){
                                    existRebootableUpdate = false;
                                    break;
                                }
                            }
                            if(update.Package.Reboot.Type == RebootType.PROMPT){
                                if(update.Status != UpdateStatus.INSTALL_SUCCESSFUL){
                                    existPromptUpdate = true;
                                }
                            }
                        }
                    }
                    if(existRebootableUpdate){
                        if(existPromptUpdate){
                            GUIManager.InitializeGUI();
                            string message = NlsResources.Instance.TranslatedStrings["REBOOT_AFTER_INSTALL_MESSAGE"];
                            string caption = ResourceManager.ProductName;
                            string okText = NlsResources.Instance.TranslatedStrings["RESULTS_TEXT"];
                            // The system restarts only when the dialog returns DialogResult.None;
                            // any other result falls through to the results GUI.
                            if(Messages.ShowStaticMessage(message, caption, Messages.MessageType.QUESTION, false) == DialogResult.None){
                                userAcceptPrompt = true;
                                ExitWindows.RestartSystem();
                            }
                        }
                        if(!userAcceptPrompt){
                            GUIManager.StartResultsGUI(updatesList);
                        }
                    } else {
                        // Reached for an empty list or when a forced or required-reboot update did
                        // not install successfully.
                        suSdk.ShutDownApplication();
                    }
                }
            } catch(Exception e){
                // Restores the Run value in the same mode so the next logon retries; the exception
                // is logged, not rethrown, and the finish message still follows.
                WriteInRegistry(showGUI);
                tvsuLogger.Severe("An error ocurred while ContinueInstallingAfterReboot was executed" + e.Message);
            }
            tvsuLogger.Info("StartAfterReboot is finished");
        }

        static void Main()
        {
            // Main only builds the object; StartAfterReboot is not called here.
            new ContinueAfterReboot();
        }
    }
}
