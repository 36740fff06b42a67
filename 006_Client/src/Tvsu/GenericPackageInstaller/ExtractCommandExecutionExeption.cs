using System;

namespace Tvsu.GenericPackageInstaller
{
    public class ExtractCommandExecutionExeption
        : ApplicationException
    {
        /// <summary> Default constructor </summary>
        public ExtractCommandExecutionExeption() : base()
        {
        }

        /// <summary> more descriptive constructor</summary>
        /// <param name="str">
        /// The string explaining the exception
        /// </param>
        public ExtractCommandExecutionExeption(System.String str)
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
        public ExtractCommandExecutionExeption(System.String str, System.Exception exc)
            : base(str, exc)
        {
        }
    }
}
