using System;
using System.Windows;
using System.Windows.Controls;

namespace Tvsukernel.CustomControls
{
    /// <summary>
    /// A check box that knows the panel it belongs to
    /// </summary>
    public partial class SUCheckbox : CheckBox
    {
        private Object myParent;

        /// <summary>
        /// Set by the owning panel so handlers can reach the panel from the sender.
        /// </summary>
        public Object MyParent { set { myParent = value; } get { return myParent; } }

        /// <summary>
        /// Text shown beside the box
        /// </summary>
        public string TextContent
        {
            // Write-only: it sets Content.
            set { Content = value; }
        }

        public SUCheckbox()
        {
            InitializeComponent();
        }
    }
}
