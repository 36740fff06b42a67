using System;
using System.IO;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Text;





namespace Telrevex.Util
{
    /// <summary>
    /// Resolves mapped drive letters to their UNC names through mpr.dll.
    /// </summary>
    public class UNCUtilities
    {
        private const int UNIVERSAL_NAME_INFO_LEVEL = 0x00000001;
        private const int REMOTE_NAME_INFO_LEVEL    = 0x00000002;
        /// <summary>
        /// Win32 error returned when the buffer is too small. The required length is written back
        /// through the size argument.
        /// </summary>
        private const int ERROR_MORE_DATA = 234;
		private const int NOERROR = 0;

        /// <summary>
        /// <para>The WNetGetUniversalName function takes a drive-based path for a network resource and returns an information structure that contains a more universal form of the name.</para></summary>
        /// <param name='lpLocalPath'>Pointer to a constant null-terminated string that is a drive-based path for a network resource </param>
        /// <param name='dwInfoLevel'>Information level of the requested information </param>
        /// <param name='lpBuffer'>Pointer to a structure that receives the universal resource information.</param>
        /// <param name='lpBufferSize'>Pointer to an INT value that, on input, specifies the size, in bytes, of the buffer pointed to by lpBuffer </param>
        /// <returns>
        /// <para>If the call succeeds, WNetGetUniversalName returns NO_ERROR.</para>
        /// <para>If the call fails, it returns one of the following error codes.</para>
        /// <list Type='Bullet'>
        /// <item><description>ERROR_BAD_DEVICE</description></item>
        /// <item><description>ERROR_CANNOT_OPEN_PROFILE</description></item>
        /// <item><description>ERROR_BAD_PROFILE</description></item>
        /// <item><description>ERROR_NOT_CONNECTED</description></item>
        /// <item><description>ERROR_EXTENDED_ERROR</description></item>
        /// <item><description>ERROR_NO_NETWORK</description></item>
        /// <item><description>ERROR_NOT_SUPPORTED</description></item>
        /// <item><description>ERROR_MORE_DATA</description></item>
        /// <item><description>ERROR_NOT_CONTAINER</description></item>
        /// <item><description>ERROR_INVALID_PASSWORD</description></item>
        /// <item><description>ERROR_ACCESS_DENIED</description></item>
        /// <item><description>ERROR_INVALID_HANDLE</description></item>
        /// <item><description>ERROR_INVALID_PARAMETER</description></item>
        /// <item><description>ERROR_INVALID_ADDRESS</description></item>
        /// </list>
        /// <para>Not all drive-based paths are remote. In such situations, this function returns ERROR_NOT_CONNECTED.</para>
        /// <para>Applications that get ERROR_NOT_CONNECTED can still call the WNetGetUniversalName function to get universal names, even though the network resource is local.</para>
        /// </returns>
        /// <remarks>
        /// <para>Minimum DLL Version: mpr.dll</para>
        /// <para>Minimum supported client: Windows Vista</para>
        /// </remarks>
        /// <msdn>WNetGetUniversalName function</msdn>
        [DllImport("mpr.dll") ]
        [return: MarshalAs(UnmanagedType.U4) ]
        private static extern int WNetGetUniversalName(string lpLocalPath,[ MarshalAs(UnmanagedType.U4) ] int dwInfoLevel, IntPtr lpBuffer,[ MarshalAs(UnmanagedType.U4) ] ref int lpBufferSize);

        /// <summary>
        /// <para>The WNetGetConnection function retrieves the name of the network resource associated with a local device.</para></summary>
        /// <param name='localName'>Pointer to a constant null-terminated string that specifies the name of a local device</param>
        /// <param name='remoteName'>Pointer to the buffer that receives a null-terminated string containing the network name of the device specified by lpLocalName</param>
        /// <param name='dwInfoLevel'>Information level of the requested information</param>
        /// <returns>
        /// <para>If the call succeeds, it returns NO_ERROR.</para>
        /// <para>If the call fails, it returns one of the following error codes.</para>
        /// <list Type='Bullet'>
        /// <item><description>ERROR_BAD_DEVICE</description></item>
        /// <item><description>ERROR_MORE_DATA</description></item>
        /// <item><description>ERROR_NOT_CONNECTED</description></item>
        /// <item><description>ERROR_NO_NETWORK</description></item>
        /// <item><description>ERROR_EXTENDED_ERROR</description></item>
        /// </list>
        /// <para>Not all drive-based paths are remote. In such situations, this function returns ERROR_NOT_CONNECTED.</para>
        /// <para>Applications can still call the WNetGetConnection function to get the UNC name, even though the network resource is local.</para>
        /// </returns>
        /// <remarks>
        /// <para> Read operations performed at the server may return data cached at the server, making the data appear
        /// valid even if the file is no longer available to the user.</para>
        /// <para>Minimum DLL Version: mpr.dll</para>
        /// <para>Minimum supported client: Windows Vista</para>
        /// </remarks>
        /// <msdn>WNetGetConnection function</msdn>
        [DllImport("mpr.dll", CharSet=CharSet.Auto) ]
        [return: MarshalAs(UnmanagedType.U4) ]
        private static extern int WNetGetConnection([MarshalAs(UnmanagedType.LPTStr) ] string localName,[MarshalAs(UnmanagedType.LPTStr) ] System.Text.StringBuilder remoteName, ref int dwInfoLevel);


        /// <summary>
        /// Returns the UNC of a mapped network drive
        /// </summary>
        /// <param name="volumeLetter">The drive letter to query UNC name about</param>
        /// <returns>
        /// The UNC name of the letter
        /// Or an empty string if the letter is not mapped
        /// </returns>
        public static string GetVolumeUNC(String volumeLetter)
        {
            // 260 matches MAX_PATH. The StringBuilder capacity must be at least bufLen, because
            // the native side may write up to bufLen characters.
            int bufLen = 260;
            StringBuilder sBuf = new StringBuilder(bufLen);
            int response;

            // volumeLetter is passed as a device name with its colon, such as "z:".
            response = WNetGetConnection(volumeLetter,
                sBuf, ref bufLen);

            if (response == NOERROR) // NO_ERROR
            {
                return sBuf.ToString();
            }
            else if (response == ERROR_MORE_DATA)
            {
                // The buffer is grown to the required length before the single retry. If the retry
                // fails as well, the method returns an empty string.
                sBuf.Capacity = bufLen;
                response = WNetGetConnection(volumeLetter,
                        sBuf, ref bufLen);
                return response == NOERROR ? sBuf.ToString() : "";
            }
            else if (response != NOERROR) // other error
            {
                return "";
            }
            return "";
        }
         
        /// <summary>
        /// an example code used to test the methods defined in this class accordingly
        /// </summary>
        public static void Main()
        {

            // local drive name.
            int bufLen = 260;
            StringBuilder sBuf = new StringBuilder(bufLen);
            int response;

            // Get the local drive UNC path.
            response = WNetGetConnection("z:",
                sBuf, ref bufLen);

            // Verify the call was a success.
            if (response == ERROR_MORE_DATA)
            {
                // Same grow-and-retry step as in GetVolumeUNC.
                sBuf.Capacity = bufLen;
                response = WNetGetConnection("z:",
                        sBuf, ref bufLen);
            }

            if (response != NOERROR) // other error
            {
                Console.WriteLine("Some error happened!!");
            }

            if (System.IO.Directory.Exists("z:\\asmith"))
            { 
                Console.WriteLine("Exists!!");
            }

        }

    }
}
