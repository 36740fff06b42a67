using System;

namespace Telrevex.LocalRepositoryDatabase
{
    /// <summary>
    /// The descriptors of a local repository could not be read.
    /// </summary>
    public class LocalRepositoryDatabaseException : Exception
    {
        public LocalRepositoryDatabaseException(string message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the underlying read or parse failure as InnerException.
        /// </summary>
        public LocalRepositoryDatabaseException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
