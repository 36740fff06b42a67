/*
 * Declares two interop structs whose field positions are pinned with FieldOffset, so their byte
 * layout is fixed for passing to native code. It also declares the Commands codes. Nothing here
 * calls native code; the types only fix layouts and numbers for code that does.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System.Security.Principal;
using System.Security.AccessControl;
using System.ServiceProcess;
using logger = Tvsu.Util.Log.TvsuLogger;
using Level = Telrevex.Util.Log.Level;

namespace Tvsu.ETW
{
    /// <summary>
    /// Sixteen bytes: the data address is held as a UInt64 at offset 0 so the layout is the same in
    /// 32- and 64-bit processes, followed by a 4-byte size and 4 reserved bytes.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct EventDataDescriptor
    {
        [FieldOffset(0)]
        internal UInt64 DataPointer;
        [FieldOffset(8)]
        internal UInt32 Size;
        [FieldOffset(12)]
        internal Int32 Reserved;
    }

    /// <summary>
    /// Unsafe because of the byte pointer. Size sits at offset 8 whatever the pointer width, so in
    /// a 32-bit process bytes 4 to 7 are padding.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal unsafe struct EventFilterDescriptor
    {
        [FieldOffset(0)]
        public byte* Ptr;

        [FieldOffset(8)]
        public Int32 Size;

        [FieldOffset(12)]
        public Int32 Type;
    }

    /// <summary>
    /// Members take consecutive values from 0, so inserting one shifts every later code.
    /// </summary>
    public enum Commands
    {
        CMD_DEFAULT_VALUE = 0X00,
        CMD_ENABLE_SOFTAP,
        CMD_DISABLE_SOFTAP,
        CMD_CONNECT_SOFTAP,
        CMD_DISCONNECT_SOFTAP,
        CMD_LAUNCH_RECEIVER,
        CMD_RECEIVER_READY,  //0x06
        CMD_ENABLE_SOFTAP_OK,
        CMD_SOFTAP_IN_USED,
        CMD_GET_NETWORK_LIST,
        CMD_ACCEPT_CONNECTION,
        CMD_TARGET_ACCEPT_CONNECTION, // 0X0B
        CMD_WLAN_CONNECTED,
        CMD_WLAN_DISCONNECTED,
        CMD_SOFTAP_CONNECTED,
        CMD_SOFTAP_DISCONNECTED,
        CMD_SERVICE_EXIT, // 0X10
    }
}
