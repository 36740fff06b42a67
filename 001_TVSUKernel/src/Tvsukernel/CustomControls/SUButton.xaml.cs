/*
 * Button whose code-behind adds only MyParent, an untyped reference that owners set so that event
 * handlers can reach them through the sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Tvsukernel.CustomControls
{
    /// <summary>
    /// Interaction logic for SUButton.xaml
    /// </summary>
    public partial class SUButton : Button
    {
        private Object myParent;

        public Object MyParent { set { myParent = value; } get { return myParent; } }
       
        public SUButton()
        {
            InitializeComponent();
        }
    }
}
