/*
 * Calls the NVTX native profiling library through P/Invoke, so that ranges, marks and category
 * names are annotated for profiling tools. NSight.NativeMethods binds the library functions, and
 * the enums and structs mirror the native event attribute types. NSightProfiler implements
 * IProfiler by forwarding each call to the wide-character native functions. If the library cannot
 * be loaded, the first native call throws DllNotFoundException.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Profiling
{
    public static class NSight
    {
        public const int NVTX_VERSION = 1;

        public static class NativeMethods
        {
            /// <summary>
            /// Every import below resolves against this library name.
            /// </summary>
            const string NsightDll = "nvToolsExt64_1.dll";

            public const int NVTX_NO_PUSH_POP_TRACKING = -2;

            /// <summary>
            /// A variants marshal the string as an ANSI char pointer and W variants as a UTF-16
            /// wchar_t pointer; the marshaller converts it only for the duration of the call.
            /// </summary>
            [DllImport(NsightDll)]
            //NVTX_DECLSPEC void NVTX_API nvtxMarkA(const char* message);
            public static extern void nvtxMarkA([MarshalAs(UnmanagedType.LPStr)] string message);

            [DllImport(NsightDll)]
            //NVTX_DECLSPEC void NVTX_API nvtxMarkW(const wchar_t* message);
            public static extern void nvtxMarkW([MarshalAs(UnmanagedType.LPWStr)] string message);

            /// <summary>
            /// Ex variants take a pointer to a filled nvtxEventAttributes, so callers need unsafe
            /// code and a value on the stack or a pinned one.
            /// </summary>
            [DllImport(NsightDll)]
            //NVTX_DECLSPEC void NVTX_API nvtxMarkEx(const nvtxEventAttributes_t* eventAttrib);
            public static unsafe extern void nvtxMarkEx(nvtxEventAttributes* eventAttrib);

            /// <summary>
            /// The returned id is what nvtxRangeEnd takes to close this same range.
            /// </summary>
            [DllImport(NsightDll)]
            //NVTX_DECLSPEC nvtxRangeId_t NVTX_API nvtxRangeStartEx(const nvtxEventAttributes_t* eventAttrib);
            public static unsafe extern nvtxRangeId nvtxRangeStartEx(nvtxEventAttributes* eventAttrib);

            [DllImport(NsightDll)]
            //NVTX_DECLSPEC nvtxRangeId_t NVTX_API nvtxRangeStartA(const char* message);
            public static extern nvtxRangeId nvtxRangeStartA([MarshalAs(UnmanagedType.LPStr)] string message);

            [DllImport(NsightDll)]
            //NVTX_DECLSPEC nvtxRangeId_t NVTX_API nvtxRangeStartW(const wchar_t* message);
            public static extern nvtxRangeId nvtxRangeStartW([MarshalAs(UnmanagedType.LPWStr)] string message);

            [DllImport(NsightDll)]
            //NVTX_DECLSPEC void NVTX_API nvtxRangeEnd(nvtxRangeId_t id);
            public static extern void nvtxRangeEnd(nvtxRangeId range);

            /// <summary>
            /// Push and Pop ranges nest; the returned int is the native result, which
            /// NSightProfiler passes back unchanged.
            /// </summary>
            [DllImport(NsightDll)]
            //NVTX_DECLSPEC int NVTX_API nvtxRangePushEx(const nvtxEventAttributes_t* eventAttrib);
            public static unsafe extern int nvtxRangePushEx(nvtxEventAttributes* eventAttrib);

            [DllImport(NsightDll)]
            //NVTX_DECLSPEC int NVTX_API nvtxRangePushA(const char* message);
            public static extern int nvtxRangePushA([MarshalAs(UnmanagedType.LPStr)] string message);

            [DllImport(NsightDll)]
            //NVTX_DECLSPEC int NVTX_API nvtxRangePushW(const wchar_t* message);
            public static extern int nvtxRangePushW([MarshalAs(UnmanagedType.LPWStr)] string message);

            [DllImport(NsightDll)]
            //NVTX_DECLSPEC int NVTX_API nvtxRangePop(void);
            public static extern int nvtxRangePop();

            [DllImport(NsightDll)]
            // NVTX_DECLSPEC void NVTX_API nvtxNameCategoryA(uint32_t category, const char* name);
            public static extern void nvtxNameCategoryA(uint category, [MarshalAs(UnmanagedType.LPStr)] string message);
            [DllImport(NsightDll)]
            public static extern void nvtxNameCategoryW(uint category, [MarshalAs(UnmanagedType.LPWStr)] string message);

            [DllImport(NsightDll)]
            //NVTX_DECLSPEC void NVTX_API nvtxNameOsThreadA(uint32_t threadId, const char* name);
            public static extern void nvtxNameOsThreadA(uint threadId, [MarshalAs(UnmanagedType.LPStr)] string message);
            [DllImport(NsightDll)]
            //NVTX_DECLSPEC void NVTX_API nvtxNameOsThreadW(uint32_t threadId, const wchar_t* name);
            public static extern void nvtxNameOsThreadW(uint threadId, [MarshalAs(UnmanagedType.LPWStr)] string message);
        }
    }

    public enum nvtxColorType
    {
        Unknown = 0,
        Argb = 1
    }

    public enum nvtxMessageType
    {
        Unknown = 0,

        Ascii = 1,

        Unicode = 2,
    }

    public enum nvtxPayloadType
    {
        Unknown = 0,
        Uint64 = 1,
        Int64 = 2,
        Double = 3
    }

    public struct nvtxRangeId
    {
        public ulong Id;
    }

    /// <summary>
    /// Fields are declared in native order and laid out sequentially, which is the C# default for
    /// structs, so the struct can be passed to native code by pointer. reserved0 is private but
    /// still takes its slot in the layout.
    /// </summary>
    public struct nvtxEventAttributes
    {
        public ushort version;
        public ushort size;
        public uint category;
        public nvtxColorType colorType;
        public uint color;
        public nvtxPayloadType payloadType;
        int reserved0;
        public ulong payload;
        public nvtxMessageType messageType;
        /// <summary>
        /// Native-sized pointer to the message text, read according to messageType.
        /// </summary>
        public nint message;

        public static ushort Size
        {
            // Marshal.SizeOf gives the struct's unmanaged size, which Create stores in the size
            // field so each value carries its own byte size.
            get => (ushort)Marshal.SizeOf<nvtxEventAttributes>();
        }

        /// <summary>
        /// Marshal.StringToHGlobalUni copies the message into unmanaged UTF-16 memory. The caller
        /// owns that memory, and only Marshal.FreeHGlobal releases it.
        /// </summary>
        public static nvtxEventAttributes Create(string message)
        {
            var nvtxEvent = new nvtxEventAttributes()
            {
                version = NSight.NVTX_VERSION,
                size = Size,
                messageType = nvtxMessageType.Unicode,
                message = Marshal.StringToHGlobalUni(message),
            };
            return nvtxEvent;
        }

        /// <summary>
        /// Leaves message at zero and category, colour and payload unset, for the caller to fill in
        /// before use.
        /// </summary>
        public static nvtxEventAttributes Create()
        {
            var nvtxEvent = new nvtxEventAttributes()
            {
                version = NSight.NVTX_VERSION,
                size = Size,
                messageType = nvtxMessageType.Unicode,
            };
            return nvtxEvent;
        }
    }

    public sealed class NSightProfiler : IProfiler
    {
        public void MarkEvent(ref ProfilerEventData e)
        {
            // Only the message is forwarded; the native mark records a single instant.
            NSight.NativeMethods.nvtxMarkW(e.Message);
        }

        public int PopEvent()
        {
            return NSight.NativeMethods.nvtxRangePop();
        }

        public int PushEvent(ref ProfilerEventData e)
        {
            return NSight.NativeMethods.nvtxRangePushW(e.Message);
        }

        public void SetCategoryName(int id, string name)
        {
            // The int id is reinterpreted as uint, so a negative id such as -1 becomes 4294967295.
            NSight.NativeMethods.nvtxNameCategoryW((uint)id, name);
        }
    }
}
