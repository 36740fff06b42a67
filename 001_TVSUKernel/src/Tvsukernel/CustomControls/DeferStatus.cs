/*
 * Declares three defer states as an enum.
 */
using System.Windows;
using System.Windows.Controls;
using Tvsukernel.FlowScreens;
using Tvsukernel.Logic;

namespace Tvsukernel.CustomControls
{
    public enum DeferStatus
    {
        /// <summary>
        /// Being first gives it the value 0, so a default DeferStatus is CANNOTDEFFER.
        /// </summary>
        CANNOTDEFFER, //Must be first
        CHECKED,
        UNCHECKED
    }
}
