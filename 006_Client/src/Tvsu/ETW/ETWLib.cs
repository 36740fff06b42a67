/*
 * Registers an ETW event provider under a fixed GUID and writes string messages as a single-field
 * event through native calls. Init must run before LogMessage, because LogMessage reads the
 * registration handle that Init creates. The handle is wrapped in a SafeHandle subclass that
 * unregisters the provider when it is released.
 */
namespace Tvsu.ETW
{
    using System;
    using System.Runtime.InteropServices;

    public sealed class ETWLib
    {
        internal Guid ProviderGuid = new Guid("B7775B99-C98C-4E9F-B2BA-AD07DE2B8EB0");
        private EventDescriptor TransferEvent = new EventDescriptor(1, 0, 0, 4, 0, 0, 5UL);
        private EventRegSafeHandle evtRegHandle;
        /// <summary>
        /// Static, so the delegate handed to native code stays reachable for as long as any
        /// registration may call it; it is created once and shared by all instances.
        /// </summary>
        private static EtwNativeMethods.EventEnableCallback enableCallback;

        public int Init()
        {
            ulong regHandle = 0L;
            int errorCode = 0;
            if (enableCallback == null)
            {
                enableCallback = new EtwNativeMethods.EventEnableCallback(ETWLib.OnEnableCallback);
            }
            // The native error code is returned unchanged, and the handle is wrapped whatever that
            // code is; a zero handle reports as invalid.
            errorCode = EtwNativeMethods.EventRegister(ref this.ProviderGuid, enableCallback, IntPtr.Zero, out regHandle);
            this.evtRegHandle = new EventRegSafeHandle(regHandle);
            return errorCode;
        }

        /// <summary>
        /// Writes a message as the data of the transfer event
        /// </summary>
        public unsafe int LogMessage(string message)
        {
            fixed (char* text = message)
            {
                EventDataDescriptor data = new EventDataDescriptor();
                data.DataPointer = (ulong)text;
                // Byte count of the UTF-16 text plus the terminating null that fixed supplies for
                // a string: "abc" gives (3 + 1) * 2 = 8.
                data.Size = (uint)((message.Length + 1) * 2);
                return EtwNativeMethods.EventWrite(this.evtRegHandle.UnsafeValue, ref this.TransferEvent, 1, &data);
            }
        }

        private static void OnEnableCallback(ref Guid sourceId, uint isEnabled, byte level, ulong matchAnyKeyword, ulong matchAllKeyword, ref EventFilterDescriptor filterData, IntPtr callbackContext)
        {
        }

        private sealed class EventRegSafeHandle : SafeHandle
        {
            private readonly ulong evtRegHandle;

            public EventRegSafeHandle(ulong handle)
                : base(IntPtr.Zero, true)
            {
                this.evtRegHandle = handle;
            }

            public override bool IsInvalid
            {
                get
                {
                    return (this.evtRegHandle == 0L);
                }
            }

            internal ulong UnsafeValue
            {
                get
                {
                    return this.evtRegHandle;
                }
            }

            /// <summary>
            /// Succeeds without a native call when the handle is zero; otherwise success means
            /// EventUnregister returned 0.
            /// </summary>
            protected override bool ReleaseHandle()
            {
                return (this.IsInvalid || (EtwNativeMethods.EventUnregister(this.evtRegHandle) == 0));
            }
        }
    }
}
