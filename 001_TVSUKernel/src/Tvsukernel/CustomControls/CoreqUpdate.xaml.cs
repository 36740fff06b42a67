#region Using Directives

using System;
using System.Text;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using System.ComponentModel;//CancelEventArgs class

using Tvsu.Util;
using Tvsu.Util.Log;
using Tvsukernel.Logic;
using Tvsu.Beans;

#endregion Using Directives

namespace Tvsukernel.CustomControls
{
  /// <summary>
  /// Interaction logic for CoreqUpdate.xaml
  /// </summary>
  public partial class CoreqUpdate : UserControl
  {
    #region Attributes
    /// <summary>
    /// Shows one update's title, version, sizes and status.
    /// </summary>
    private TvsuLogger logger = TvsuLogger.Instance;
    /// <summary>
    /// Set only by the Update constructor. With the parameterless constructor it stays null, so
    /// DiskSize and UseDetails need the other constructor.
    /// </summary>
    private Update update;
    #endregion Attributes

    #region Properties
    /// <summary>
    /// Disk space needed by the update package
    /// </summary>
    public long DiskSize
    { get
      { return this.update.Package.DiskSpaceNeeded.Space;
      }
    }
    #endregion Properties

    #region Constructors
    /// <summary>
    /// Counstructor withouth parameters
    /// </summary>
    public CoreqUpdate()
    {
      this.logger.Fine("Creating CoreqUpdate");
      InitializeComponent();
      this.AdjustComponent();
    }

    /// <summary>
    /// Constructor with parameters
    /// </summary>
    /// <param name="up">Received Update</param>
    public CoreqUpdate(Update up)
    { this.logger.Fine("Creating CoreqUpdate, Update received");
      // InitializeComponent creates the text blocks, so it has to run before UseDetails fills
      // them.
      InitializeComponent();
      this.update = up;
      this.UseDetails();
      this.AdjustComponent();
    }
    #endregion Constructors

    #region Functions
    /// <summary>
    /// Adjust the look and feel of the component (NLS, etc)
    /// </summary>
    private void AdjustComponent()
    { this.logger.Finer("Adjusting UpdatePanel");
      this.SetNLSTexts();
    }

    /// <summary>
    /// Set the NLS into the texts of the panel
    /// </summary>
    private void SetNLSTexts()
    { this.logger.Finer("Loading CoreqUpdate NLS Strings");
    }

    /// <summary>
    /// Use the Update information to populate the textboxes
    /// </summary>
    private void UseDetails()
    { this.logger.Finer("Populating CoreqUpdate with Update details.");
      this.tb_title.Text = this.update.Title;
      this.tb_title.ToolTip = this.update.Title;
      this.tb_version.Text = ResourceManager.GetString("VERSION_TEXT", this.update.Package.Version);
      this.tb_downloadSize.Text = ResourceManager.GetString("DOWNLOAD_SIZE_TEXT", ResourceManager.GetByteSize(this.update.DownloadSize) );
      this.tb_diskspace.Text = ResourceManager.GetString("SIZE_TEXT", ResourceManager.GetByteSize(this.update.DiskSpaceNeeded) );
      this.tb_status.Text = ResourceManager.GetString("STATUS_TEXT", this.GetStatus(this.update.Status) );
    }

    /// <summary>
    /// Get the text of the status
    /// </summary>
    /// <param name="status">UpdateStatus code</param>
    /// <returns>Text</returns>
    private String GetStatus(UpdateStatus status)
    { String text = status.ToString();
      // Only DEFERRED and DECLINED get localized text, and DECLINED is shown as hidden. Every
      // other status shows its enum name.
      switch(status)
      { case UpdateStatus.DEFERRED:
          text = ResourceManager.GetString("DEFERRED_TEXT");
          break;
        case UpdateStatus.DECLINED:
          text = ResourceManager.GetString("HIDDEN_TEXT");
          break;
        default:
          break;
      }// END switch

      return text;
    }
    #endregion
  } // END Class
} // END namespace
