/*
 * Shows one step row as text plus a status icon. Every setter passes its work to the control's
 * dispatcher with Invoke, so worker threads can update the row, and each call blocks until the UI
 * thread has applied the change. The Bold and Image setters rebuild the text's inlines or swap the
 * icon taken from ResourceManager.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;

using Tvsu.Util.Log;
using Tvsukernel.Logic;

namespace Tvsukernel.CustomControls
{
    /// <summary>
    /// Interaction logic for Step.xaml
    /// </summary>
    public partial class Step : UserControl
    {
        private TvsuLogger logger = TvsuLogger.Instance;
        private bool bold;

        public Step()
        {
            InitializeComponent();
        }

        public bool Bold
        {
            get { return bold; }
            set
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // The current text is read before Inlines is cleared, because tb_step.Text is
                    // built from the inlines. It is then re-added as a single run, wrapped in Bold
                    // when value is true, so any earlier formatting is replaced.
                    string text = tb_step.Text;
                    tb_step.Inlines.Clear();
                    bold = value;
                    if (bold)
                    {
                        tb_step.Inlines.Add(new Bold(new Run(text)));
                    }
                    else
                    {
                        tb_step.Inlines.Add(new Run(text));
                    }
                }));
            }
        }

        public string Text
        {
            // Unlike the setter, the getter reads tb_step directly and so must be called on the UI
            // thread.
            get { return tb_step.Text; }
            set {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    tb_step.Text = value;
                }));
            }
        }

        public StepImage Image
        {
            set
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // Clearing Source first means EMPTY, which has no case below, leaves the step
                    // with no icon.
                    img_step.Source = null;
                    logger.Info("Setting " + value.ToString() + " status.");
                    switch (value)
                    {
                        case StepImage.PROCESSING:
                            img_step.Source = ResourceManager.ProcessingStatus;
                            break;
                        case StepImage.DONE:
                            img_step.Source = ResourceManager.DoneStatus;
                            break;
                        case StepImage.FAILED:
                            img_step.Source = ResourceManager.FailedStatus;
                            break;
                        case StepImage.CANCELING:
                            img_step.Source = ResourceManager.CancelingStatus;
                            break;
                        case StepImage.CLOSING:
                            img_step.Source = ResourceManager.ClosingStatus;
                            break;
                    }
                }));
            }
        }

        public enum StepImage { EMPTY, PROCESSING, DONE, FAILED, CANCELING, CLOSING }
    }
}
