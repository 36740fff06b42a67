using System;
using System.Threading;

namespace Telrevex
{

	/// <summary>
	/// This class implements the Singleton pattern
	/// </summary>
    public class Singleton
    {
        /// <summary>
        /// Inner mutex. Counter.
        /// </summary>
        static private Mutex mutex;

        /// <summary>
        /// Check whether this instance is the first one in the system environment.
        /// </summary>
        /// <param name="processName"></param>
        /// <returns>true if this instance is the first instance in the whole system environment.</returns>
        static public bool AmIFirst(string processName)
        {
            // Created without initial ownership, so only whether the name already existed decides
            // the result. The static field keeps the handle open, and the name stays taken until
            // ReleaseMutex. A second call in the same process therefore returns false. An
            // unprefixed name lives in the current session's namespace.
            bool isCreatedNew;
            // Create a mutex object with the specific name
            mutex = new Mutex(false, processName, out isCreatedNew);

            // The mutex already exists and some body get it, return false
            if (!isCreatedNew)
            {
                // Check whether this instance is the first one in the system environment.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Dispose this instance. If we needn't it any more.
        /// </summary>
        public static void Dispose()
        {
            try
            {
                GC.KeepAlive(mutex);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Release the mutex resources
        /// </summary>
        public static void ReleaseMutex()
        {
            if (mutex != null)
            {
                // ReleaseMutex throws unless the calling thread owns the mutex, so ownership is
                // taken first. Closing the mutex and clearing the field makes repeated calls do
                // nothing.
                mutex.WaitOne();
                mutex.ReleaseMutex();
                mutex.Close();
                mutex = null;
            }
        }

		/// <summary>
		/// For testing ONLY
		/// </summary>
        public static void Main()
        {
            AmIFirst("Tvsu");
        }
    }
}
