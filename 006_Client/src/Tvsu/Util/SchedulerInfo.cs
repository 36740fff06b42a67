/*
 * Holds schedule settings in two forms: raw text in the *key fields and typed values (bool and
 * enum ordinals) that the program uses. Setting a *Key property stores raw text only. Validate
 * must then run to parse every text into its typed field, logging and substituting defaults on bad
 * input. Each *Key getter goes the other way: it rebuilds the text from the typed field and
 * overwrites the stored string, so reading a Key after setting it returns the typed form, not the
 * assigned text.
 */
using System;
using Tvsu.Util.Log;


namespace Tvsu.Util
{
  public class SchedulerInfo
  {
    /// <summary>
    /// Declaration order sets the integers kept in the typed fields: for example WEEKLY is 0 and
    /// MONTHLY is 1, and SUNDAY is 0 through SATURDAY at 6.
    /// </summary>
    public enum UpdateTypeEnum { CRITICAL, RECOMMENDED, ALL } ;
    private enum EnabledEnum { YES, NO } ;
    private enum FrequencyEnum { WEEKLY, MONTHLY };
    private enum DaysOfWeek { SUNDAY, MONDAY, TUESDAY, WEDNESDAY, THURSDAY, FRIDAY, SATURDAY };
    private enum NotifyOptionsEnum { DOWNLOADANDINSTALL, NOTIFY, DOWNLOAD };

    private TvsuLogger logger = TvsuLogger.Instance;
    private string enabledkey = null;
    private string typeofupdateskey = null;
    private string frequencykey = null;
    private string runonkey = null;
    private string runatkey = null;
    private string notificationkey = null;
    private bool enabled;
    private int typeofupdates;
    private int frequency;
    private int runon;
    private string runat;
    private int notification;
	private bool includeRebootPack = false;
    public SchedulerInfo()
    {
    }

    public string EnabledKey
    {
      get
      {
        enabledkey = enabled? "YES":"NO";
        return enabledkey;
       }
      set
      {
        enabledkey = value;
      }
    }

    public string TypeOfUpdatesKey
    {
      get
      {
        // Enum.Parse receives the decimal text of the int, so an out-of-range number comes back as
        // its own digits (5 gives "5").
        typeofupdateskey = Enum.Parse(typeof(UpdateTypeEnum), typeofupdates + "", true).ToString();
        return typeofupdateskey;
      }
      set
      {
        typeofupdateskey = value;
      }
    }

    public string FrequencyKey
    {
      get
      {
        frequencykey = Enum.Parse(typeof(FrequencyEnum), frequency + "", true).ToString();
        return frequencykey;
      }
      set
      {
        frequencykey = value;
      }
    }

    public string RunOnKey
    {
      get
      {
        if(frequency == (int)FrequencyEnum.WEEKLY) // weekly
        {
          runonkey = Enum.Parse(typeof(DaysOfWeek), runon + "", true).ToString();
        }
        else
        {
          // Monthly days are stored zero-based and shown one-based: runon 0 gives "1" and 27 gives
          // "28".
          runonkey = (runon +1 ) + "";
        }
        return runonkey;
      }
      set
      {
        runonkey = value;
      }
    }

    public string RunAtKey
    {
      get
      {
        runatkey = runat != null? runat : "";
        return runatkey;
      }
      set
      {
        runatkey = value;
      }
    }

    public string NotifyOptionsKey
    {
      get
      {
        // Example: notification 1 with IncludeReboot set gives "NOTIFY -INCLUDEREBOOT"; Validate
        // reverses this by splitting at the first space.
        notificationkey = Enum.Parse(typeof(NotifyOptionsEnum), notification + "", true).ToString();
		if(IncludeReboot == true)
		{
		  notificationkey = notificationkey + " -INCLUDEREBOOT";
		} 
        return notificationkey;
      }
      set
      {
        notificationkey = value;
      }
    }
	
	public bool IncludeReboot
	{
	  get { return includeRebootPack; }
	  set { includeRebootPack = value; }
	}

    public bool Enabled
    {
      get { return enabled; }
      set { enabled = value; }
    }

    public int TypeOfUpdates
    {
      get { return typeofupdates; }
      set { typeofupdates = value; }
    }

    public int Frequency
    {
      get { return frequency; }
      set { frequency = value; }
    }

    public int RunOn
    {
      get { return runon; }
      set { runon = value; }
    }
    
    public string RunAt
    {
      get { return runat; }
      set { runat = value; }
    }

    public int NotifyOptions
    {
      get { return notification; }
      set { notification = value; }
    }

    /// <summary>
    /// Parsing order matters: frequency must be parsed before runonkey, because it decides whether
    /// runonkey is read as a weekday name or as a day number.
    /// </summary>
    public void Validate()
    {
      try
      {
        EnabledEnum e
          = (EnabledEnum)Enum.Parse(typeof(EnabledEnum), enabledkey, true);

        switch (e)
        {
          case EnabledEnum.YES:
            enabled = true;
            break;
          case EnabledEnum.NO:
            enabled = false;
            break;
        }

      }
      catch (Exception)
      {
        // Also covers a null enabledkey, since Enum.Parse throws on null.
        logger.Fine("Error parsing " + enabledkey + " as <EnabledEnum>, will use default (false).");
        enabled = false;
      }

      try
      {
        typeofupdates
          = (int)(UpdateTypeEnum)Enum.Parse(typeof(UpdateTypeEnum), typeofupdateskey, true);
      }
      catch (Exception)
      {
        // On failure, typeofupdates keeps its previous value, which is 0 (CRITICAL) for a new
        // object; frequency below behaves the same way, with 0 meaning WEEKLY.
        logger.Fine("Error parsing " + typeofupdateskey + " as <UpdateTypeEnum>, will use default (Critical).");
      }

      try
      {
        frequency
          = (int)(FrequencyEnum)Enum.Parse(typeof(FrequencyEnum), frequencykey, true);
      }
      catch (Exception)
      {
        logger.Fine("Error parsing " + frequencykey + " as <FrequencyEnum>, will use default (Weekly).");
      }

      if(frequency == (int)FrequencyEnum.WEEKLY) // weekly
      {
        try
        {
          // Unlike the other parses, this one is case-sensitive, so "monday" fails and falls back
          // to MONDAY.
          runon = (int)(DaysOfWeek)Enum.Parse(typeof(DaysOfWeek), runonkey, false);
        }
        catch (Exception)
        {
          logger.Fine("Error parsing " + runonkey + " as <DaysOfWeek>, will use default (Monday).");
          runon = (int)DaysOfWeek.MONDAY;
        }
      }
      else // monthly.
      {
        try
        {
          // Example: "15" becomes 14; "0" or "29" lands outside 0 to 27 and is reset to 0.
          runon = Int32.Parse(runonkey) - 1; // 1,2,3,28
          if(runon < 0 || runon > 27)
          {
            logger.Fine("Error in range of <RunOn>, will use default (1).");
            runon = 0;
          }
        }
        catch (Exception)
        {
          logger.Fine("Error parsing " + runonkey + " as <int>, will use default (1).");
          runon = 0;
        }

      }

      try
      {
        int hour = 0;
        int minute = 0;

        // Example: "7:30" gives hour 7 and minute 30 and is kept as "7:30"; "7" becomes "7:00";
        // "25" or "7:75" becomes "0:00".
        if (runatkey.IndexOf(":") != -1)//input "7:00"
        {
            hour = Int32.Parse(runatkey.Substring(0, runatkey.IndexOf(":")));
            minute = Int32.Parse(runatkey.Substring(runatkey.IndexOf(":") + 1));
        }
        else//input "7",just for the conpatible
        {
            hour = Int32.Parse(runatkey);
        }

        if (hour < 0 || hour > 23 || minute < 0 || minute > 59)
        {
          logger.Fine("Error in range of <RunAt>, will use default (12:00 PM).");
          runat = "0:00";
        }
        else
        {
            if (runatkey.IndexOf(":") == -1)//input "7",just for the conpatible
                runat = runatkey + ":00";
            else
                runat = runatkey;
        }
      }
      catch (Exception)
      {
        logger.Fine("Error parsing " + runatkey + " as <int>, will use default (12:00 PM).");
        runat = "0:00";
      }

      try
      {
		string notifyOption = null;
		// Example: "DOWNLOAD -INCLUDEREBOOT" sets IncludeReboot and parses "DOWNLOAD". Without the
		// suffix, IncludeReboot keeps whatever value it already had.
		if(notificationkey.EndsWith("-INCLUDEREBOOT"))
		{
		  IncludeReboot = true;
          notifyOption = notificationkey.Substring(0, notificationkey.IndexOf(" "));
		}
		else
		{
		  notifyOption = notificationkey;
		}

		notification
          = (int)(NotifyOptionsEnum)Enum.Parse(typeof(NotifyOptionsEnum), notifyOption, true);
      }
      catch (Exception)
      {
        logger.Fine("Error parsing " + notificationkey + " as <int>, will use default (Notify).");
        notification = (int)NotifyOptionsEnum.NOTIFY;
      }
    }

    /// <summary>
    /// Reads the fields directly rather than through the Key getters, so the stored text is shown
    /// unchanged next to each typed value.
    /// </summary>
    public override string ToString()
    {
      return "SchedulerInfo contents: \n"
        + enabled + " = " + enabledkey + "\n"
        + typeofupdates + " = " + typeofupdateskey + "\n"
        + frequency + " = " + frequencykey + "\n"
        + runon + " = " + runonkey + "\n"
        + runat + " = " + runatkey + "\n"
        + notification + " = " + notificationkey ;
    }
  }
}
