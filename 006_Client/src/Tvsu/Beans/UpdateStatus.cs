using System.Collections.Generic;

namespace Tvsu.Beans
{
    public enum UpdateStatus  
    {
      CANDIDATE = 0,                            // To be Determined
      PICK_LIST = 1,                            // Available in Pick List
      /// <summary>
      /// Values from here count up implicitly from PICK_LIST = 1, so TO_INSTALL is 2 and
      /// DOWNLOAD_FAILED is 14. Inserting or reordering members shifts every later value, so add
      /// new ones only at the end.
      /// </summary>
      TO_INSTALL,                               // Check it is Required or Recommended
      INSTALL_SUCCESSFUL,                       // Already installed successfully
      INSTALL_FAILED,                           // The installation process failed
      EXPIRED,                                  // The update went out of date
      DEFERRED,                                 // User asked for Defer
      NOT_SUPPORTED,                            // This computer does not support the update
      DECLINED,                                 // User Declined the offered update
      INSTALL_PENDING,                          // Pending prior update needing a reboot or setting installed
      INSTALL_UNDEFINED,                        // In conflict with setting or already installed
      INSTALL_AFTER_REBOOT,                     // Exec file completed just reboot is missing
      INSTALL_PAUSE_CANCEL,                     // Installed file cancelled while installation process
      INSTALL_PAUSE_CANCEL_DEFERRED,            // Installed file cancelled while installation process and will be deferred
      DOWNLOAD_FAILED                           // Download failed
  }
}
