/*
 * Starts the update program's window on one chosen screen and cleans up when startup fails. Every
 * Start method follows the same pattern. It applies the skin, language resources and content mode
 * through InitializeGUI, gets the SuSdk instance and does any screen-specific loading inside one
 * try block. If nothing throws, it builds a GUIModel for the target screen, fills in that screen's
 * data and hands the model and the sdk to a new GUIController. If anything throws, a catch shows
 * an error message and the method instead closes the log, ends a named process through tvsutil.dll
 * and calls Tools.SUExitEnvironment. The static noReboot field is the only state shared between
 * calls, and only StartResultsGUI reads it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using Tvsu;
using Tvsu.Environment;
using Tvsu.Sdk;
using Tvsu.Commonscheduler;
using Tvsu.Beans;
using Tvsu.Nls;
using Telrevex.Nls;

using Tvsukernel;
using Tvsukernel.Dialogs;
using Tvsu.Util.Log;
using Tvsu.Sdk.Exceptions;
using Tvsu.Util;

namespace Tvsukernel.Logic
{
    /// This class will be in charge of starting the GUI.
    /// It will handle the initialization and the exceptions
    /// when loading the GUIController and GUIModel.
    public class GUIManager
    {

        /// <summary>
        /// Native entry point in tvsutil.dll that takes a process image name as a Unicode string.
        /// Every caller in this class ignores the int it returns. Because SetLastError is true, the
        /// Win32 error code can be read through Marshal.GetLastWin32Error straight after a call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("tvsutil.dll", EntryPoint = "KillProcess", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern int KillProcess(string process);

        /// <summary>
        /// This method initializes the GUI based on the Profile
        /// chosen.
        /// </summary>
        public static void InitializeGUI()
        {
            // Setting the skin for the application
            ResourceManager.Skin = (ResourceManager.DualSkins)Enum.Parse(typeof(ResourceManager.DualSkins), EnvironmentManager.Instance.Skin, true);

            // Setting the NLS object
            ResourceManager.Nls = NlsResources.Instance;

            //Setting the content display mode
            Telrevex.Util.EnvironmentUtilities.ContentMode = EnvironmentManager.Instance.ContentMode;
        }

        /// <summary>
        /// This method start the GUI on the Welcome screen.
        /// </summary>
        public static void StartGUI()
        {
            // The logger is fetched before the try block, so the catch blocks and the failure
            // branch below can both use it.
            TvsuLogger logger = TvsuLogger.Instance;
            // The sdk stays null until the last statement of the try block succeeds. The success
            // branch reads it only when flag is still true, and flag stays true only if nothing
            // was thrown.
            SuSdk sdk = null;
            // Any catch below clears this flag. It stays true only when every statement in the try
            // block completed, so it alone decides between starting the screen and exiting.
            bool flag = true; // indicate if Welcome screen can start

            // Every exception type ends in one of the catches below, including the final catch of
            // Exception, so no startup failure leaves this method as an exception.
            try
            {
                // InitializeGUI must run first. Enum.Parse in it throws ArgumentException when the
                // configured skin name matches no DualSkins member (case is ignored), and that
                // exception reaches the generic catch. It also sets ResourceManager.Nls, which the
                // localized message in the AnotherInstanceRunningException handler reads.
                InitializeGUI();
                // Among the methods here, only StartGUI, StartInstallProgressGUI and
                // StartSearchProgressGUI call SaveFirst before getting the sdk.
                SchedulerManager.Instance.SaveFirst();
                // Getting the sdk last means sdk is non-null whenever the try block completes
                // without throwing.
                sdk = SuSdk.Instance;    
            }
            catch (LanguageNotFoundException e)
            {
                // The language-file failures show hardcoded English text and a hardcoded title
                // rather than strings looked up through ResourceManager, unlike the
                // instance-running case below.
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                // Logged at Severe, with the exception passed as a separate argument.
                logger.Severe("Critical Nls problem detected.", e);
                flag = false;
            }
            catch (ResourceNotLoadedException e)
            {
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", e);
                flag = false;
            }
            catch (AnotherInstanceRunningException)
            {
                // A second running instance is logged only at Info, and the exception object is
                // not kept.
                logger.Info("Instance Already Running Exception");
                // Both the message and the title come from ResourceManager here, which depends on
                // InitializeGUI having set the Nls object before the exception was thrown.
                Messages.ShowStaticMessage(ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING"), ResourceManager.ProductName, Messages.MessageType.ERROR, false);
                flag = false;
            }
            catch (EnvManRebootException)
            {
                // A reboot request from the environment manager clears the flag and then asks
                // SuSdk to restart the application.
                logger.Info("Environment Manager will restart the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please wait while System Update restarts.", "Evritra System Update", Messages.MessageType.ERROR, false);
                flag = false;
                // The restart is requested after the message is shown. Because flag is false, the
                // failure branch below still runs and this process closes the log and exits.
                SuSdk.RestartApplication();
            }
            catch (EnvManShutDownException)
            {
                // A shutdown request from the environment manager shows a message and clears the
                // flag, with no restart call.
                logger.Info("Environment Manager will shutdown the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please contact the Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                flag = false;
            }
            catch (Exception e)
            {
                // This catches anything not matched above. The exception is concatenated into the
                // log text through its ToString, not passed as a separate argument as in the Nls
                // handlers.
                logger.Severe("Exception not expected was received." + e);
                Messages.ShowStaticMessage("System Update could not start properly.", "Evritra System Update", Messages.MessageType.ERROR, false);
                flag = false;
            }

            // Only reached when the try block finished with no exception, so the sdk here is the
            // assigned instance.
            if (flag)
            {
                // The screen name given to the constructor is the screen the controller opens on.
                GUIModel model = new GUIModel(ScreenNames.WELCOME);
                // The controller receives both the sdk from the try block and the model built just
                // above.
                GUIController tempController = new GUIController(sdk, model);
                
                //Start with DoEvents.
                tempController.StartGUI(true);
            }
            else
            {
                // The log is closed before the process is ended and the environment exits, so no
                // logging is possible after this point.
                logger.Close();
                // The same process name is ended on every startup failure path in this class, and
                // the result is not checked.
                GUIManager.KillProcess("UNCServer.exe");
                // This is the last step of every failure path here. The method returns after it,
                // with no GUI started.
                Tools.SUExitEnvironment();
            }
        }

        /// <summary>
        /// This method start the GUI on the Pick List screen.
        /// </summary>
        public static void StartPickListGUI(Update[] updates)
        {
            // Same startup pattern as StartGUI, but the pick list screen is shown with the array
            // the caller passes in.
            TvsuLogger logger = TvsuLogger.Instance;
            SuSdk sdk = null;
            // Here the flag gates the pick list screen.
            bool flag = true; // indicate if Welcome screen can start
            
            try
            {
                // Unlike StartGUI, this method makes no SaveFirst call before getting the sdk.
                InitializeGUI();
                sdk = SuSdk.Instance;
                // The caller's array is handed to the sdk as is, and any exception from the reload
                // falls into the handlers below and aborts startup.
                sdk.ReloadUpdates(updates);

            }
            catch (LanguageNotFoundException e)
            {
                // Same hardcoded language-failure message as in the other Start methods.
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", e);
                flag = false;
            }
            catch (ResourceNotLoadedException e)
            {
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", e);
                flag = false;
            }
            catch (AnotherInstanceRunningException)
            {
                // Same Info-level handling of a second instance as in StartGUI.
                logger.Info("Instance Already Running Exception");
                Messages.ShowStaticMessage(ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING"), ResourceManager.ProductName, Messages.MessageType.ERROR, false);
                flag = false;
            }
            catch (EnvManRebootException)
            {
                // A restart is requested after the message, and the failure branch then still
                // closes the log and exits this process.
                logger.Info("Environment Manager will restart the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please wait while System Update restarts.", "Evritra System Update", Messages.MessageType.ERROR, false);
                flag = false;
                SuSdk.RestartApplication();
            }
            catch (EnvManShutDownException)
            {
                logger.Info("Environment Manager will shutdown the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please contact the Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                flag = false;
            }
            catch (Exception e)
            {
                // Any other failure, including an exception from ReloadUpdates, ends up here.
                logger.Severe("Exception not expected was received." + e);
                Messages.ShowStaticMessage("System Update could not start properly.", "Evritra System Update", Messages.MessageType.ERROR, false);
                flag = false;
            }

            // Reached only if ReloadUpdates completed without throwing.
            if (flag)
            {
                //Set the CurrentScreen to PickList.
                GUIModel model = new GUIModel(ScreenNames.PICK_LIST);
                // The same array instance given to ReloadUpdates is also stored on the model, so
                // both hold the same Update objects.
                model.PickListUpdates = updates;
                
                // The controller opens on PICK_LIST with the model's PickListUpdates already set.
                GUIController tempController = new GUIController(sdk, model);

                //Loads the PickList.
                tempController.StartGUI(false);
            }
            else
            {
                // Failure cleanup, identical to StartGUI.
                logger.Close();
                GUIManager.KillProcess("UNCServer.exe");
                Tools.SUExitEnvironment();
            }

        }

        /// <summary>
        /// This method start the GUI on the Deferred List screen.
        /// </summary>
        public static void StartDeferredGUI()
        {
            // Opens the deferred screen. It performs no screen-specific loading inside the try
            // block.
            TvsuLogger logger = TvsuLogger.Instance;
            SuSdk sdk = null;
            // Here the flag gates the deferred screen.
            bool flag = true; // indicate if Welcome screen can start

            try
            {
                // The skin, language and content mode are applied before the sdk is fetched, as in
                // every Start method.
                InitializeGUI();
                // Only the sdk is fetched here; the deferred list is read later, in the success
                // branch.
                sdk = SuSdk.Instance;
            }
            catch (LanguageNotFoundException e)
            {
                // Same language-failure handling as the other Start methods.
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", e);
                flag = false;
            }
            catch (ResourceNotLoadedException e)
            {
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", e);
                flag = false;
            }
            catch (AnotherInstanceRunningException)
            {
                // Same handling of a second instance as the other Start methods.
                logger.Info("Instance Already Running Exception");
                Messages.ShowStaticMessage(ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING"), ResourceManager.ProductName, Messages.MessageType.ERROR, false);
                flag = false;
            }
            catch (EnvManRebootException)
            {
                // Same restart-then-exit handling as in StartGUI.
                logger.Info("Environment Manager will restart the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please wait while System Update restarts.", "Evritra System Update", Messages.MessageType.ERROR, false);
                flag = false;
                SuSdk.RestartApplication();
            }
            catch (EnvManShutDownException)
            {
                // Same shutdown handling as in StartGUI.
                logger.Info("Environment Manager will shutdown the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please contact the Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                flag = false;
            }
            catch (Exception e)
            {
                // Same generic handler as in StartGUI.
                logger.Severe("Exception not expected was received." + e);
                Messages.ShowStaticMessage("System Update could not start properly.", "Evritra System Update", Messages.MessageType.ERROR, false);
                flag = false;
            }

            // Only entered when startup succeeded, so sdk is non-null for the query below.
            if (flag)
            {
                
                //Set the CurrentScreen to Deferred.
                GUIModel model = new GUIModel(ScreenNames.DEFERRED);
                // This query runs outside the try block, so an exception from GetUpdatesByStatus
                // is not handled here and propagates to the caller without the exit cleanup.
                model.DeferredUpdates = sdk.GetUpdatesByStatus(UpdateStatus.DEFERRED);
                // The model already carries the deferred updates when the controller is created.
                GUIController tempController = new GUIController(sdk, model);

                //Loads the Deferred screen.
                tempController.StartGUI(false);
            }
            else
            {
                // Failure cleanup, identical to StartGUI.
                logger.Close();
                GUIManager.KillProcess("UNCServer.exe");
                Tools.SUExitEnvironment();
            }

        }

        /// <summary>
        /// A one-shot override read by StartResultsGUI. When it is true, the next results screen
        /// reports that no reboot is needed and the field is reset to false. If startup fails
        /// first, the field is not read and stays true for the next call.
        /// </summary>
        public static bool noReboot = false;

        /// <summary>
        /// This method start the GUI on the Results screen.
        /// </summary>
        public static void StartResultsGUI(Update[] updates)
        {
            // Opens the results screen and refreshes each update's Package from its file before
            // the summary is built.
            TvsuLogger logger = TvsuLogger.Instance;
            SuSdk sdk = null;
            bool flag = true; // indicate if Welcome screen can start

            // Exceptions from the per-update reload below are caught inside the loop, so only
            // failures from InitializeGUI or the sdk reach the outer handlers.
            try
            {
                // The sdk is fetched here but is not used while the updates are reloaded below.
                InitializeGUI();
                sdk = SuSdk.Instance;
                // A null or empty array skips the reload entirely, and the same array is still
                // passed to Tools.ParseResults below.
                if (updates != null && updates.Length > 0)
                {
                    // Each update is reloaded in place, in array order.
                    for (int index = 0; (index < updates.Length); index++)
                    {
                        // A separate try per update means one unreadable package is logged and
                        // skipped without clearing the flag or stopping the others.
                        try
                        {
                            // The path is a plain concatenation, so LocalPath must already end
                            // with a separator. For example, "dir\" + "file" gives "dir\file",
                            // while "dir" + "file" would give "dirfile".
                            Update tmpUpdate = new Update(updates[index].LocalPath + updates[index].FileName);
                            // Only the Package is copied back, into the caller's own array
                            // element. The other fields of that update keep their values.
                            updates[index].Package = tmpUpdate.Package;
                        }
                        catch (Exception e)
                        {
                            // A failed reload is logged at Info with its exception, and the update
                            // keeps the Package it had before.
                            logger.Info("Errorloading update: " + updates[index].LocalPath + updates[index].FileName, e);
                        }
                    }
                }

            }
            catch (LanguageNotFoundException e)
            {
                // Same language-failure handling as the other Start methods.
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", e);
                flag = false;
            }
            catch (ResourceNotLoadedException e)
            {
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", e);
                flag = false;
            }
            catch (AnotherInstanceRunningException)
            {
                // Same handling of a second instance as the other Start methods.
                logger.Info("Instance Already Running Exception");
                Messages.ShowStaticMessage(ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING"), ResourceManager.ProductName, Messages.MessageType.ERROR, false);
                flag = false;
            }
            catch (EnvManRebootException)
            {
                // Same restart-then-exit handling as in StartGUI.
                logger.Info("Environment Manager will restart the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please wait while System Update restarts.", "Evritra System Update", Messages.MessageType.ERROR, false);
                flag = false;
                SuSdk.RestartApplication();
            }
            catch (EnvManShutDownException)
            {
                // Same shutdown handling as in StartGUI.
                logger.Info("Environment Manager will shutdown the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please contact the Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                flag = false;
            }
            catch (Exception e)
            {
                // Same generic handler as in StartGUI; a failed per-update reload never reaches
                // it.
                logger.Severe("Exception not expected was received." + e);
                Messages.ShowStaticMessage("System Update could not start properly.", "Evritra System Update", Messages.MessageType.ERROR, false);
                flag = false;
            }

            // Runs even when some packages failed to reload, since those failures never clear the
            // flag.
            if (flag)
            {
                // The screen is RESULTS, and its summary is built from the updates reloaded above.
                GUIModel model = new GUIModel(ScreenNames.RESULTS);
                // The summary is built from the same, possibly partly reloaded, array the caller
                // passed in.
                model.InstallationSummary = Tools.ParseResults(updates, 0);
                // The noReboot override is applied after ParseResults, so it replaces whatever
                // RebootNeeded value the summary computed.
                if (noReboot)
                {
                    model.InstallationSummary.RebootNeeded = false;
                    // Resetting the field here means the override applies to one results screen
                    // only.
                    noReboot = false;
                }

                // The controller receives the summary with the reboot override already applied.
                GUIController tempController = new GUIController(sdk, model);

                //Loads the Results screen.
                tempController.StartGUI(false);
            }
            else
            {
                // Failure cleanup, identical to StartGUI. Note that noReboot is not reset on this
                // path.
                logger.Close();
                GUIManager.KillProcess("UNCServer.exe");
                Tools.SUExitEnvironment();
            }

        }

        /// <summary>
        /// This method start the GUI on the Install Progress screen.
        /// </summary>
        public static void StartInstallProgressGUI()
        {
            // Opens the install progress screen. Its startup steps are the same as StartGUI's,
            // including SaveFirst.
            TvsuLogger logger = TvsuLogger.Instance;
            SuSdk sdk = null;
            // Here the flag gates the install progress screen.
            bool flag = true; // indicate if Welcome screen can start

            try
            {
                // The skin, language and content mode are applied before the scheduler save, as in
                // StartGUI.
                InitializeGUI();
                // SaveFirst runs before the sdk is fetched, so an exception from it prevents the
                // sdk lookup and leads to the exit cleanup.
                SchedulerManager.Instance.SaveFirst();
                sdk = SuSdk.Instance;
            }
            catch (LanguageNotFoundException e)
            {
                // Same language-failure handling as the other Start methods.
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", e);
                flag = false;
            }
            catch (ResourceNotLoadedException e)
            {
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", e);
                flag = false;
            }
            catch (AnotherInstanceRunningException)
            {
                // Same handling of a second instance as the other Start methods.
                logger.Info("Instance Already Running Exception");
                Messages.ShowStaticMessage(ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING"), ResourceManager.ProductName, Messages.MessageType.ERROR, false);
                flag = false;
            }
            catch (EnvManRebootException)
            {
                // Same restart-then-exit handling as in StartGUI.
                logger.Info("Environment Manager will restart the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please wait while System Update restarts.", "Evritra System Update", Messages.MessageType.ERROR, false);
                flag = false;
                SuSdk.RestartApplication();
            }
            catch (EnvManShutDownException)
            {
                // Same shutdown handling as in StartGUI.
                logger.Info("Environment Manager will shutdown the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please contact the Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                flag = false;
            }
            catch (Exception e)
            {
                // Same generic handler as in StartGUI.
                logger.Severe("Exception not expected was received." + e);
                Messages.ShowStaticMessage("System Update could not start properly.", "Evritra System Update", Messages.MessageType.ERROR, false);
                flag = false;
            }

            // No data is placed on the model before the controller starts, unlike the pick list,
            // deferred and results screens.
            if (flag)
            {
                
                // Only the screen name is set on the model.
                GUIModel model = new GUIModel(ScreenNames.INSTALL_PROGRESS);
               
                // The controller receives the sdk and a model that holds only the screen name.
                GUIController tempController = new GUIController(sdk, model);

                //Start the Install progress screen.
                tempController.StartGUI(false);
            }
            else
            {
                // Failure cleanup, identical to StartGUI.
                logger.Close();
                GUIManager.KillProcess("UNCServer.exe");
                Tools.SUExitEnvironment();
            }


        }

        /// <summary>
        /// This method start the GUI on the Search Progress screen.
        /// </summary>
        public static void StartSearchProgressGUI()
        {
            // Opens the search progress screen. Its startup steps match StartInstallProgressGUI,
            // differing only in the screen name.
            TvsuLogger logger = TvsuLogger.Instance;
            SuSdk sdk = null;
            // Here the flag gates the search progress screen.
            bool flag = true; // indicate if Welcome screen can start

            try
            {
                // The skin, language and content mode are applied first.
                InitializeGUI();
                // As in StartGUI, SaveFirst runs before the sdk is fetched.
                SchedulerManager.Instance.SaveFirst();
                sdk = SuSdk.Instance;
            }
            catch (LanguageNotFoundException e)
            {
                // Same language-failure handling as the other Start methods.
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", e);
                flag = false;
            }
            catch (ResourceNotLoadedException e)
            {
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", e);
                flag = false;
            }
            catch (AnotherInstanceRunningException)
            {
                // Same handling of a second instance as the other Start methods.
                logger.Info("Instance Already Running Exception");
                Messages.ShowStaticMessage(ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING"), ResourceManager.ProductName, Messages.MessageType.ERROR, false);
                flag = false;
            }
            catch (EnvManRebootException)
            {
                // Same restart-then-exit handling as in StartGUI.
                logger.Info("Environment Manager will restart the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please wait while System Update restarts.", "Evritra System Update", Messages.MessageType.ERROR, false);
                flag = false;
                SuSdk.RestartApplication();
            }
            catch (EnvManShutDownException)
            {
                // Same shutdown handling as in StartGUI.
                logger.Info("Environment Manager will shutdown the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please contact the Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                flag = false;
            }
            catch (Exception e)
            {
                // Same generic handler as in StartGUI.
                logger.Severe("Exception not expected was received." + e);
                Messages.ShowStaticMessage("System Update could not start properly.", "Evritra System Update", Messages.MessageType.ERROR, false);
                flag = false;
            }

            if (flag)
            {

                // Only the screen name is set on the model; no update data is attached.
                GUIModel model = new GUIModel(ScreenNames.SEARCH_PROGRESS);

                // The controller receives the sdk and the bare model.
                GUIController tempController = new GUIController(sdk, model);

                //Start the Search progress screen.
                tempController.StartGUI(false);
            }
            else
            {
                // Failure cleanup, identical to StartGUI.
                logger.Close();
                GUIManager.KillProcess("UNCServer.exe");
                Tools.SUExitEnvironment();
            }


        }

        /// <summary>
        /// This method start the GUI on the History screen.
        /// </summary>
        public static void StartHistoryGUI()
        {
            // Opens the history screen. Its startup is the same as StartDeferredGUI, with no
            // scheduler save.
            TvsuLogger logger = TvsuLogger.Instance;
            SuSdk sdk = null;
            // Here the flag gates the history screen.
            bool flag = true; // indicate if Welcome screen can start

            try
            {
                // Like the pick list, deferred and results screens, history startup does not call
                // SaveFirst.
                InitializeGUI();
                
                // The sdk is the last step in the try block, so it is non-null whenever the flag
                // stays true.
                sdk = SuSdk.Instance;
            }
            catch (LanguageNotFoundException e)
            {
                // Same language-failure handling as the other Start methods.
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", e);
                flag = false;
            }
            catch (ResourceNotLoadedException e)
            {
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", e);
                flag = false;
            }
            catch (AnotherInstanceRunningException)
            {
                // Same handling of a second instance as the other Start methods.
                logger.Info("Instance Already Running Exception");
                Messages.ShowStaticMessage(ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING"), ResourceManager.ProductName, Messages.MessageType.ERROR, false);
                flag = false;
            }
            catch (EnvManRebootException)
            {
                // Same restart-then-exit handling as in StartGUI.
                logger.Info("Environment Manager will restart the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please wait while System Update restarts.", "Evritra System Update", Messages.MessageType.ERROR, false);
                flag = false;
                SuSdk.RestartApplication();
            }
            catch (EnvManShutDownException)
            {
                // Same shutdown handling as in StartGUI.
                logger.Info("Environment Manager will shutdown the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please contact the Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                flag = false;
            }
            catch (Exception e)
            {
                // Same generic handler as in StartGUI.
                logger.Severe("Exception not expected was received." + e);
                Messages.ShowStaticMessage("System Update could not start properly.", "Evritra System Update", Messages.MessageType.ERROR, false);
                flag = false;
            }

            if (flag)
            {
                // HISTORY is given to the constructor here and is assigned again through the
                // controller's Model property below.
                GUIModel model = new GUIModel(ScreenNames.HISTORY);
                // The controller exposes the model it was given through its Model property, which
                // the next step uses.
                GUIController tempController = new GUIController(sdk, model);

                //Set the CurrentScreen to History.
                tempController.Model.CurrentScreen = ScreenNames.HISTORY;

                //Loads the History screen.
                tempController.StartGUI(false);
            }
            else
            {
                // Failure cleanup, identical to the other Start methods.
                logger.Close();
                GUIManager.KillProcess("UNCServer.exe");
                Tools.SUExitEnvironment();
            }

        }


    }
}
