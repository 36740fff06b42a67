/*
 * Declares the native ETW event descriptor layout and the advapi32 functions that register an
 * event provider, write events through it and unregister it. EventRegister returns the handle that
 * EventWrite and EventUnregister take. The enable callback passed to EventRegister must stay
 * referenced while the provider is registered, because native code calls it.
 */
namespace Tvsu.ETW
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The explicit offsets give the native 16-byte layout: Id at 0, four single bytes at 2 to 5,
    /// Task at 6, Keywords at 8.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct EventDescriptor
    {
        [FieldOffset(0)]
        internal ushort Id;
        [FieldOffset(2)]
        internal byte Version;
        [FieldOffset(3)]
        internal byte Channel;
        [FieldOffset(4)]
        internal byte Level;
        [FieldOffset(5)]
        internal byte Opcode;
        [FieldOffset(6)]
        internal ushort Task;
        [FieldOffset(8)]
        internal ulong Keywords;

        /// <summary>
        /// id and task are cast to ushort, so values above 65535 wrap around; for example, 65536
        /// becomes 0.
        /// </summary>
        internal EventDescriptor(int id, byte version, byte channel, byte level, byte opcode, int task, ulong keywords)
        {
            this.Id = (ushort)id;
            this.Version = version;
            this.Channel = channel;
            this.Level = level;
            this.Opcode = opcode;
            this.Task = (ushort)task;
            this.Keywords = keywords;
        }
    }

    internal static class EtwNativeMethods
    {
        internal delegate void EventEnableCallback(ref Guid sourceId, uint isEnabled, byte level, ulong matchAnyKeyword, ulong matchAllKeyword, ref EventFilterDescriptor filterData, IntPtr callbackContext);

        [DllImport("advapi32.dll", ExactSpelling = true)]
        internal static extern int EventRegister(ref Guid providerId, EventEnableCallback enableCallback, IntPtr callbackContext, out ulong regHandle);

        [DllImport("advapi32.dll", ExactSpelling = true)]
        internal static extern int EventUnregister(ulong regHandle);

        /// <summary>
        /// userData points to userDataCount descriptors, which the caller must keep fixed in memory
        /// during the call.
        /// </summary>
        [DllImport("advapi32.dll", ExactSpelling = true)]
        internal static extern unsafe int EventWrite(ulong regHandle, ref EventDescriptor eventDescriptor, uint userDataCount, EventDataDescriptor* userData);
    }
}
