using System;

namespace Tvsu.GenericPackageInstaller
{
    /// <summary>
    /// Raised when an extract command fails. It derives from ApplicationException, so handlers
    /// catching ApplicationException or Exception also catch it.
    /// </summary>
    public class ExtractCommandExecutionException
        : ApplicationException
    {
        /// <summary> Default constructor </summary>
        public ExtractCommandExecutionException() : base()
        {
        }

        /// <summary> more descriptive constructor</summary>
        /// <param name="str">
        /// The string explaining the exception
        /// </param>
        public ExtractCommandExecutionException(System.String str)
            : base(str)
        {
        }

        /// <summary> more descriptive constructor</summary>
        /// <param name="str">
        /// The string explaining the exception
        /// </param>
        /// <param name="exc">
        /// The exception that originated this exception
        /// </param>
        public ExtractCommandExecutionException(System.String str, System.Exception exc)
            : base(str, exc)
        {
        }
    }
}
