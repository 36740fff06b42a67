/*
 * Declares a three-state check enum and a progress-update delegate that takes one int.
 */
using System.Windows.Controls;
using System.Windows;

namespace Tvsukernel.FlowScreens
{
    public enum CheckState
    {
        Unchecked,
        Checked,
        Indeterminate
    }

    public delegate void delegate_updateProgress(int i);
}
