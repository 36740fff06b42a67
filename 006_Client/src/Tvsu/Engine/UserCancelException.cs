using System;
using System.Windows.Forms;

namespace Tvsu.Engine
{
    /// <summary>
    /// A sepcial exception for popping when user cancle the operation
    /// </summary>
    public class UserCancelException : Exception
    {
        public UserCancelException()
            : base()
        {}

        public UserCancelException(String msg)
            : base(msg)
        {
        }

        /// <summary>
        /// Use this overload to keep the exception that was active when the user cancelled.
        /// </summary>
        public UserCancelException(String msg, Exception inner)
            : base(msg, inner)
        {
        }
    }
}
