/*
 * A WPF hyperlink that holds an arbitrary owner object, which handlers can read back from the
 * sender, and whose displayed text callers can replace.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using Tvsu.Util.Log;
using Tvsukernel.Logic;

namespace Tvsukernel.CustomControls
{
	public partial class SUHyperLink : Hyperlink
	{
		// holds my parent
		private object myParent;

		// set member holder
		public object MyParent
		{
			get
			{
				return this.myParent;
			}

			// settor
			set
			{
				this.myParent = value;
			}
		}

		// set member holder
		public string TextContent
		{
			set
			{
				// Clearing first makes each assignment replace the link text instead of appending
				// to it.
				Inlines.Clear();
				Inlines.Add(value);
			}
		}
		// constructor
		public SUHyperLink()
		{
			InitializeComponent();
		}
	}
}
