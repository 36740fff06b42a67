using System;
using System.Windows.Controls;
using System.Windows.Threading;
using StepImage = Tvsukernel.CustomControls.Step.StepImage;

namespace Tvsukernel.Logic
{
    /// <summary>
    /// Describes the interface for the update progress screen, common for any visual representation of that screen
    /// </summary>
    public interface ProgressScreen
    {
        /// <summary>
        /// Assigns a value to the thread that the UI will later be able to manipulate for the start/stop stop
        /// </summary>
        ProgressThread ProgressThread { set; }

        /// <summary>
        /// Text displaying what is being installed
        /// </summary>
        String InstallingUpdate { set; }

        /// <summary>
        /// Value of the progress bar showing the count of installations: only applicable in Step UI
        /// </summary>
        int OverallProgress { set; }

        /// <summary>
        /// An image representing what is being installed
        /// </summary>
        Image ProgressImage { set; }

        /// <summary>
        /// Value of current update progress bar
        /// </summary>
        int Percentage { set; }

        /// <summary>
        /// Marks wether the the specified update in the list is being installed or not
        /// </summary>
        /// <param name="which">Which of the updates to affect</param>
        /// <param name="bold">Value to set</param>
        void SetBoldStep(int which, bool bold);


        /// <summary>
        /// Sets the state of the specified update
        /// </summary>
        /// <param name="which">The update</param>
        /// <param name="image">The state the update will be in</param>
        void SetStepImage(int which, StepImage image);

        /// <summary>
        /// Sets what update number is being installed and the total amount of updates
        /// </summary>
        /// <param name="current">Current update being installed</param>
        /// <param name="total">Total updates</param>
        void SetInstallNumber(int current, int total, int progress);

        /// <summary>
        /// Sets the number of the current percentage and a message that shows how much is remaining for completion. This 
        /// might be a time value in 1 UI and a MB value in another
        /// </summary>
        /// <param name="val">Current percentage</param>
        /// <param name="downloaded">How much has been downloaded</param>
        /// <param name="total">Total amount to download</param>
        /// <param name="remaining">Remaining amount to download</param>
        void SetPercentage(int val, String downloaded, String total, String remaining);

        /// <summary>
        /// Some part of the progress code is ran in its own thread, but most of the other code needs to be ran in the 
        /// UI thread. This method should do the translation
        /// </summary>
        /// <param name="invoker">The method to run in the UI thread</param>
        void InvokeMethod(Action invoker);

        /// <summary>
        /// The method called when the test has finished. Returns the user to the previous UI element
        /// </summary>
        void Start();

        /// <summary>
        /// Callad when the user has clicked the Cancel button
        /// </summary>
        void Cancel();
    }
}
