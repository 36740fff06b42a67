using System;

using Tvsu.Commonscheduler;
using Tvsu.Environment;
using Tvsu.Beans;
using Tvsu.Util;
using Tvsu.Util.Log;
using Telrevex.Commonscheduler;
using Tvsukernel.Dialogs;

namespace Tvsukernel.Logic
{
 /// <summary>
 /// Store all GUI information retrieved to call the UtilityFunctions
 /// </summary>
 public class GUIModel
 {
    #region Attributes
    private TvsuLogger logger = TvsuLogger.Instance;

    private SystemProperties sysproperties;

    /// <summary>
    /// Scheduler lock option read when the model was created
    /// </summary>
    private Tools.SchedulerLockOption schedulerlock;

    /// <summary>
    /// Scheduler settings
    /// </summary>
    private SchedulerInfo schedulerinfo;

    /// <summary>
    /// Logical disk where the installation took place
    /// </summary>
    private string logicaldisk = String.Empty;

    /// <summary>
    /// Messages from the Dialog Manager
    /// </summary>
    private Messages messages;

    /// <summary>
    /// Updates picked by the user.
    /// </summary>
    private Update[] picklistupdates;

    /// <summary>
    /// Updates obtained from the Update Engine. Ready to install
    /// </summary>
    private Update[] deferredupdates;

    /// <summary>
    /// Updates that are going to be installed.
    /// </summary>
    private Update[] updatestoinstall;

    /// <summary>
    /// Updates that are going to be deferred
    /// </summary>
    private Update[] updatestodefer;

    /// <summary>
    /// History updates
    /// </summary>
    private Update[] historyupdates;

    /// <summary>
    /// Hidden updates
    /// </summary>
    private Update[] hiddenupdates;

    /// <summary>
    /// Information about the installation
    /// </summary>
    private ResultsInfo results;

    /// <summary>
    /// Display the license notice on settings, until 
    /// the application is restarted.
    /// </summary>
    private bool sessiondisplaylicenseonsettings;

    /// <summary>
    /// Display the license notice on settings, until
    /// the checking option is clicked again.
    /// </summary>
    private bool displaylicenseonsettings;

    /// <summary>
    /// Display the license notice on picklist, until 
    /// the application is restarted
    /// </summary>
    private bool sessiondisplaylicenseonpicklist;

    /// <summary>
    /// Display the license notice on picklist, until
    /// the checking option is clicked again.
    /// </summary>
    private bool displaylicenseonpicklist;

    /// <summary>
    /// Is the information of the user present in the system?
    /// </summary>
    private bool promptMTM;

    /// <summary>
    /// How many updates are hidden in the system
    /// </summary>
    private int hiddencount;

    /// <summary>
    /// What's the current screen for navigation (search or settings)?
    /// </summary>
    private string currentscreen;

    /// <summary>
    /// Should I prompt for user information until the application is restarted?
    /// </summary>
    private bool sessiondisplayuserinformation;

    /// <summary>
    /// Should I display the prompt for user info?
    /// </summary>
    private bool displayuserinformation;

    #endregion Attributes

    #region Properties

    /// <summary>
    /// Property for the Current GUI Mode
    /// </summary>
    public string CurrentScreen
    {
       get
       {
         return this.currentscreen;
       }
       set
       {
         this.currentscreen = value;
       }
    }

    /// <summary>
    /// Returns the messages received from the dialogManager
    /// </summary>
    public Messages Messages
    {
      get
      {
        return this.messages;
      }
    }

    /// <summary>
    /// Allows session variables to be changed.
    /// Specific function that allows to disable the prompt
    /// </summary>
    public bool DisplayUserInformation
    {
      set
      {
         // The assigned value is ignored. Any assignment persists "NO" and clears only the session
         // flag; displayuserinformation keeps its constructor value.
         EnvironmentManager.Instance.DisplayInformationScreen = "NO";
         this.sessiondisplayuserinformation = false;
      }
    }

    /// <summary>
    /// Boolean for display user information session. 
    /// This sets if we have to display the prompt for the user
    /// </summary>
    public bool SessionDisplayUserInformation
    {
      get
      {
        // An empty or whitespace-only MTM always forces the prompt and overrides the session flag.
        // This getter is the only place promptMTM is set, so PromptMTM reflects the last time it
        // was read.
        if (EnvironmentManager.Instance.MTM.Trim() == "")
        { this.promptMTM = true;
          return true;
        }
        this.promptMTM = false;
        return this.sessiondisplayuserinformation;
      }
      set
      {
         this.sessiondisplayuserinformation = value;
      }
    }

    /// <summary>
    /// Get the SystemProperties from the UpdateCollection
    /// </summary>
    public SystemProperties SystemProperties
    {
      get
      {
        return this.sysproperties;
      }
      set
      {
        this.sysproperties = value;
      }
    }


    /// <summary>
    /// Property to know if the Scheduler is Enable or Disable.
    /// </summary>
    public Tools.SchedulerLockOption SchedulerLock
    { get
      { return this.schedulerlock;
      }
    }

    /// <summary>
    /// Session variable for the License notice. Allows settings it back to YES on the screen (settings or picklist)
    /// </summary>
    public bool SessionDisplayLicenseOnSettings
    {
       get
       {
         return this.sessiondisplaylicenseonsettings;
       }
       set
       {
         // The assigned value is ignored; any assignment turns the session notice off.
         this.sessiondisplaylicenseonsettings = false;
       }
    }


    /// <summary>
    /// Set the License notice on settings so it doesn't display anymore.
    /// </summary>
    public bool DisplayLicenseOnSettings
    {
       get
       {
         return this.displaylicenseonsettings;
       }
       set
       {
         // The assigned value is ignored. Any assignment clears both flags and persists "NO", so
         // the notice stays off after a restart.
         this.displaylicenseonsettings = false;
         this.sessiondisplaylicenseonsettings = false;
         Tvsu.Environment.EnvironmentManager.Instance.DisplayLicenseNoticeSU = "NO";
       }
    }


    /// <summary>
    /// SchedulerInfo with the SchedulerInfo.SetBasicValues applied.
    /// </summary>
    public SchedulerInfo SchedulerInfo
    {
      get
      {
        // Built only on the first read and cached afterwards. Later changes to the environment
        // keys are not seen until the setter replaces the instance.
        if (this.schedulerinfo == null)
        { EnvironmentManager env = EnvironmentManager.Instance;

          this.schedulerinfo = new SchedulerInfo();
          this.schedulerinfo.EnabledKey = env.SchedulerAbility;

          // Normalizes the stored scheduler settings before they are copied. If either the search
          // mode or the notify option is unrecognized, both reset to RECOMMENDED and NOTIFY. A
          // RECOMMENDED search is always paired with NOTIFY, so only CRITICAL keeps a
          // download-and-install option. The corrected values are written back to the environment.
          if (!(env.SchedulerSearchMode == "RECOMMENDED" || env.SchedulerSearchMode == "CRITICAL") ||
              !(env.SchedulerNotifyOptions == "DOWNLOADANDINSTALL -INCLUDEREBOOT" || env.SchedulerNotifyOptions == "DOWNLOADANDINSTALL" || env.SchedulerNotifyOptions == "NOTIFY"))
          { env.SchedulerSearchMode = "RECOMMENDED";
            env.SchedulerNotifyOptions = "NOTIFY";
          }
          else if (env.SchedulerSearchMode == "RECOMMENDED" && env.SchedulerNotifyOptions != "NOTIFY")
          { env.SchedulerNotifyOptions = "NOTIFY";
          }


          this.schedulerinfo.TypeOfUpdatesKey = env.SchedulerSearchMode;
          this.schedulerinfo.FrequencyKey = env.SchedulerFrecuency;

          this.schedulerinfo.RunOnKey = env.SchedulerRunOn;
          this.schedulerinfo.RunAtKey = env.SchedulerRunAt;

          this.schedulerinfo.NotifyOptionsKey = env.SchedulerNotifyOptions;

          this.schedulerinfo.Validate();

        }

        return this.schedulerinfo;
      }

      set
      {
        // The field is assigned before the value is dereferenced, so a null value leaves the field
        // null and then throws on the first environment write.
        this.schedulerinfo = value;
        EnvironmentManager env = EnvironmentManager.Instance;

        env.SchedulerAbility = value.EnabledKey;
        env.SchedulerSearchMode = value.TypeOfUpdatesKey;
        env.SchedulerFrecuency = value.FrequencyKey;
        env.SchedulerRunOn = value.RunOnKey;
        env.SchedulerRunAt = value.RunAtKey;
        env.SchedulerNotifyOptions = value.NotifyOptionsKey;

        // Runs only after every environment key has been written. If saving fails, the error is
        // logged and not rethrown, and the environment keeps the new values.
        try
        { SchedulerManager.Instance.Save();
        }
        catch (SchedulerException e)
        { this.logger.Severe("Scheduler was unable to save the schedule settings properly.", e);
        }

      }
    }

    /// <summary>
    /// Session variable for the License notice. Allows settings it back to YES on the screen (settings or picklist)
    /// </summary>
    public bool SessionDisplayLicenseOnPickList
    {
       get
       {
         return this.sessiondisplaylicenseonpicklist;
       }
       set
       {
         // The assigned value is ignored; any assignment turns the session notice off.
         this.sessiondisplaylicenseonpicklist = false;
       }
    }


    /// <summary>
    /// Set the License notice on picklist so it doesn't display anymore.
    /// </summary>
    public bool DisplayLicenseOnPickList
    {
       get
       {
         return this.displaylicenseonpicklist;
       }
       set
       {
         // The assigned value is ignored. Any assignment persists "NO" and clears the session
         // flag, while displaylicenseonpicklist keeps the value read at construction.
         Tvsu.Environment.EnvironmentManager.Instance.DisplayLicenseNotice = "NO";
         this.sessiondisplaylicenseonpicklist = false;
       }
    }

    /// <summary>
    /// Property for Updates Picked by the user. -- Set
    /// </summary>
    public Tvsu.Beans.Update[] PickListUpdates
    {
       get
       {
         return this.picklistupdates;
       }
       set
       {
         this.picklistupdates = value;
       }
    }

    /// <summary>
    /// Returns the logical disk where the installation took place
    /// </summary>
    public String LogicalDisk
    {
      get
      {
        // Computed once from the first two characters of the install directory, e.g. "C:\Program
        // Files\App" gives "C:". An install path shorter than two characters makes Substring throw
        // ArgumentOutOfRangeException.
        if( this.logicaldisk.Equals(String.Empty) )
        { this.logicaldisk = EnvironmentManager.InstallDirectory.Substring(0,2);
        }
        return this.logicaldisk;
      }
    }

    /// <summary>
    /// Property for Updates to be installed. -- Get
    /// </summary>
    public Tvsu.Beans.Update[] DeferredUpdates
    {
      get
      {
        // Every read mutates the updates. It attaches a detector to any update lacking one and
        // reloads its severity override. If the array was never set, the foreach throws.
        foreach(Update update in this.deferredupdates)
        { if(update.Detector == null)
          { update.Detector = new UpdateDetector(update);
          }
          update.Detector.LoadSeverityOverride(false);
        }
        return this.deferredupdates;
      }
      set
      {
        this.deferredupdates = value;
      }
    }


    /// <summary>
    /// Property for HistoryUpdates. -- Get
    /// </summary>
    public Tvsu.Beans.Update[] HistoryUpdates
    {
      get
      {
        return this.historyupdates;
      }
      set
      {
        this.historyupdates = value;
      }
    }

    /// <summary>
    /// Property for Hidden Updates. -- Get
    /// </summary>
    public Tvsu.Beans.Update[] HiddenUpdates
    {
      get
      {
        // Same per-read detector setup as DeferredUpdates; a null array throws here too.
        foreach(Update update in this.hiddenupdates)
        { if(update.Detector == null)
          { update.Detector = new UpdateDetector(update);
          }
          update.Detector.LoadSeverityOverride(false);
        }
        return this.hiddenupdates;
      }
      set
      {
        this.hiddenupdates = value;
      }
    }


    /// <summary>
    /// Property for Updates to be installed. -- Set
    /// </summary>
    public Tvsu.Beans.Update[] UpdatesToInstall
    {
      get
      { return this.updatestoinstall;
      }
      set
      { this.updatestoinstall = value;
      }
    }


    /// <summary>
    /// Property for Updates to be deferred. -- Set
    /// </summary>
    public Tvsu.Beans.Update[] UpdatesToDefer
    {
      get
      { return this.updatestodefer;
      }
      set
      { this.updatestodefer = value;
      }
    }

    /// <summary>
    /// Property for Updates to ResultsInfo (Installation Summary). -- Set
    /// </summary>
    public ResultsInfo InstallationSummary
    {
      get
      { return this.results;
      }
      set
      { this.results = value;
      }
    }

    /// <summary>
    /// Property for Updates to save the counter of hidden updates -- Get/Set
    /// </summary>
    public int HiddenUpdatesCount
    {
      get
      { return this.hiddencount;
      }
      set
      { this.hiddencount = value;
      }
    }

    /// <summary>
    /// Stays false until SessionDisplayUserInformation has been read at least once.
    /// </summary>
    public bool PromptMTM
    {
      get
      {
        return this.promptMTM;
      }
    }

    /// <summary>
    /// Get the SchedulerLock from the registry
    /// </summary>
    private Tools.SchedulerLockOption RegistrySchedulerLock
    { get
      { string valuetoparse = Tvsu.Environment.EnvironmentManager.Instance.SchedulerLock;
        Tools.SchedulerLockOption opt;

        // The parse is case-sensitive. Any unrecognized, differently cased, empty or null value is
        // caught and falls back to SHOW.
        try
        { opt = (Tools.SchedulerLockOption) Enum.Parse(typeof(Tools.SchedulerLockOption), valuetoparse, false);
        }
        catch (Exception e)
        { this.logger.Fine("Error parsing SchedulerLock, will use default (SHOW)", e);
          opt = Tools.SchedulerLockOption.SHOW;
        }

        return opt;
      }
    }
    #endregion Properties

    #region constructors

    /// <summary>
    /// Constructor with parameters
    /// </summary>
    /// <param name="screen">Current screen for navigation</param>
    public GUIModel(String screen)
    {
      this.logger.Fine("Creating GUI Model");
      this.currentscreen = screen;

      // Each session flag starts as a copy of its persisted setting, so the session copy can be
      // switched off without touching the stored value.
      this.displayuserinformation = Tvsu.Util.Tools.ParseTrueFalse(Tvsu.Environment.EnvironmentManager.Instance.DisplayInformationScreen);
      this.sessiondisplayuserinformation = this.displayuserinformation;

      this.displaylicenseonsettings = Tvsu.Util.Tools.ParseTrueFalse(Tvsu.Environment.EnvironmentManager.Instance.DisplayLicenseNoticeSU);
      this.sessiondisplaylicenseonsettings = this.displaylicenseonsettings;

      this.displaylicenseonpicklist = Tvsu.Util.Tools.ParseTrueFalse(Tvsu.Environment.EnvironmentManager.Instance.DisplayLicenseNotice);
      this.sessiondisplaylicenseonpicklist = this.displaylicenseonpicklist;

      // The lock option is read once here; later changes in the registry are not reflected in
      // SchedulerLock.
      this.schedulerlock = this.RegistrySchedulerLock;
      this.messages = new Messages();
    }


    #endregion constructors

  } // END Class GUIModel
} // END namespace Tvsukernel.Logic
