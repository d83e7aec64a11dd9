/*
 * Declares the managed entry points into two native libraries, libxmsl and libLiberatus, along
 * with a few limits and constants; every import uses the Cdecl calling convention and holds no
 * logic of its own. On the libxmsl side, Xmsl_CreateSession or Xmsl_CreateSessionEx returns an
 * IntPtr session handle that the session-level calls take. The Xmsl_CreateModule overloads combine
 * that session with a parameter struct and return a ulong module handle, which the module-level
 * calls use until Xmsl_DestroyModule releases it. Modules are linked with Xmsl_ConnectModule and
 * started and stopped through Xmsl_StartSource and Xmsl_StopSource. On the libLiberatus side,
 * Liberatus_GetDevice returns an IntPtr device handle that the LBoard_* calls take. Many functions
 * come as several overloads of one native export, differing only in the struct type passed or in
 * whether an optional pointer is a ref struct or an IntPtr.
 */
using System;
using System.Runtime.InteropServices;

using SV2.Types;

namespace SV2.Device.Interface
{
    public partial class NativeMethods
    {
        /// <summary>
        /// Because these are const, the compiler copies their values into every assembly that
        /// references them, so changing one means rebuilding those assemblies. The native
        /// signatures in this class take no such limits, so the imports themselves check no range.
        /// </summary>
        public const int MinFrameSize = 64;
        public const int MaxFrameSize = 4096;
        /// <summary>
        /// A separate upper bound for the compositor, twice MaxFrameSize (8192 against 4096).
        /// </summary>
        public const int CompositorMaxFrameSize = 8192;
        /// <summary>
        /// The major and minor parts of a version number, held as uint constants; no call in this
        /// class reads them.
        /// </summary>
        public const uint sg_uiMajorVersion = 1;
        public const uint sg_uiMinorVersion = 75;
        /// <summary>
        /// Zero marks an invalid handle. It is a ulong, the same type as the module handles the
        /// Xmsl calls take and return, so it can be compared with them directly.
        /// </summary>
        public const ulong Xmsl_InvalidChannelHandle = 0;

        /// <summary>
        /// Returns the version struct by value rather than a status code, so this call reports no
        /// LowLevelReturnCode.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern Xmsl_Version Xmsl_GetVersion();

        /// <summary>
        /// Takes no session or handle and returns the count directly, so it needs no prior create
        /// call.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint Xmsl_GetDeviceCount();

        /// <summary>
        /// Devices are picked by a uint index rather than a handle, the same kind of uiDeviceIndex
        /// the session create calls take. The ref struct gives native code a pointer to the
        /// caller's Xmsl_DeviceInfo, and the caller reads the filled struct after return.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetDeviceInfo(uint uiDeviceIndex, ref Xmsl_DeviceInfo poDevInfo);

        /// <summary>
        /// The reading comes back through an out uint, so the marshaler does not pass the caller's
        /// prior value in. uiThermometerId and uiDeviceIndex together choose what is read.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetDeviceTemperature(uint uiDeviceIndex, 
            uint uiThermometerId, out uint puiTempCelsius10x);

        /// <summary>
        /// Takes a ulong module handle, not a session handle, and fills the caller's
        /// Xmsl_VideoParameters through a ref pointer.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetDisplayVideoParameters(ulong hModule,
            ref Xmsl_VideoParameters poVideoParameters);

        // Session.
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_CreateSession(out IntPtr phSession, 
            uint uiDeviceIndex, Xmsl_EventNotifyCb pfnEventNotifyCallback, IntPtr pvUserData);

        /// <summary>
        /// Receives its settings in one Xmsl_SessionParam passed by reference, where
        /// Xmsl_CreateSession takes a delegate and a user-data pointer; both write the new handle
        /// to an out IntPtr. With the delegate form, the managed delegate must stay referenced for
        /// as long as native code may call it, because the marshaler does not keep it alive.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_CreateSessionEx(out IntPtr phSession, 
            uint uiDeviceIndex, ref Xmsl_SessionParam poSessionParam);

        /// <summary>
        /// Takes only the IntPtr session handle from either create call. Module handles are
        /// released by their own call, Xmsl_DestroyModule.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_DestroySession(IntPtr hSession);

        /// <summary>
        /// Fills an Xmsl_EngineLoad for the session through a ref pointer; the caller reads the
        /// result from its own struct after the call.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetExpectedEngineLoad(IntPtr hSession, 
            ref Xmsl_EngineLoad poEngineLoad);

        /// <summary>
        /// Takes only the session handle and returns only a status code, so whatever it prints
        /// never reaches managed code.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_PrintConnectionTree(IntPtr hSession);

        /// <summary>
        /// The spelling of uiVinPasstroughIndex has no effect on the call, because P/Invoke matches
        /// parameters by position and type, not by name.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetVinPassthroughInfo(IntPtr hSession, 
            uint uiVinPasstroughIndex, ref Xmsl_VinPassthroughInfo poVinPassthroughInfo);

        /// <summary>
        /// Outputs are named by an Xmsl_VoutId struct passed by reference rather than a plain
        /// index. The EDID, nearest-video-parameter and output connector-index calls use the same
        /// form.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetMonitorInfo(IntPtr hSession, ref Xmsl_VoutId poVoutId, 
            ref Xmsl_MonitorInfo poMonitorInfo);

        /// <summary>
        /// A byte[] is passed as a pointer to its first element, so uiSizeBytes is the only length
        /// the native side receives. bGetOverride is a plain bool, which P/Invoke marshals by
        /// default as a 4-byte BOOL.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetMonitorEdid(IntPtr hSession, 
            ref Xmsl_VoutId poVoutId, bool bGetOverride, uint uiSizeBytes, byte[] puiEdid);

        /// <summary>
        /// Same shape as the EDID read but without the override flag: the bytes travel as a pointer
        /// to the array's first element, and uiSizeBytes carries their count.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_OverrideMonitorEdid(IntPtr hSession, 
            ref Xmsl_VoutId poVoutId, uint uiSizeBytes, byte[] puiEdid);

        /// <summary>
        /// Overload of the same export that takes the EDID buffer as an IntPtr, so a caller can
        /// pass memory it already holds outside the managed heap, or IntPtr.Zero.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_OverrideMonitorEdid(IntPtr hSession, 
            ref Xmsl_VoutId poVoutId, uint uiSizeBytes, IntPtr puiEdid);

        /// <summary>
        /// The requested Xmsl_VideoMode goes in by reference, and the nearest parameters come back
        /// in the caller's Xmsl_VideoParameters for the output named by poVoutId.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetNearestVideoParam(IntPtr hSession, 
            ref Xmsl_VoutId poVoutId, ref Xmsl_VideoMode poVideoMode, ref Xmsl_VideoParameters poVideoParam);

        // Module Creation.
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_CreateModule(IntPtr hSession,
            ref Xmsl_CaptureParam poParam, out ulong phModule);

        /// <summary>
        /// One of several overloads bound to the single export Xmsl_CreateModule. The C# compiler
        /// picks the overload from the parameter struct type, and the native side receives only a
        /// pointer to that struct. The new module's ulong handle is written to phModule.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_CreateModule(IntPtr hSession,
            ref Xmsl_AudioCaptureParam poParam, out ulong phModule);

        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_CreateModule(IntPtr hSession,
            ref Xmsl_NetClientParam poParam, out ulong phModule);

        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_CreateModule(IntPtr hSession,
            ref Xmsl_ReadFileParam poParam, out ulong phModule);

        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_CreateModule(IntPtr hSession, 
            ref Xmsl_DrawingParam poParam, out ulong phModule);

        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_CreateModule(IntPtr hSession, 
            ref Xmsl_DisplayParam poParam, out ulong phModule);

        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_CreateModule(IntPtr hSession, 
            ref Xmsl_NetServerParam poParam, out ulong phModule);

        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_CreateModule(IntPtr hSession,
            ref Xmsl_WriteFileParam poParam, out ulong phModule);

        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_CreateModule(IntPtr hSession, 
            ref Xmsl_ExternalParam poParam, out ulong phModule);

        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_CreateModule(IntPtr hSession, 
            ref Xmsl_CompositorParam poParam, out ulong phModule);

        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_CreateModule(IntPtr hSession, 
            ref Xmsl_AudioPlaybackParam poParam, out ulong phModule);

        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_CreateModule(IntPtr hSession, 
            ref Xmsl_XWindowParam poParam, out ulong phModule);

        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_CreateModule(IntPtr hSession, 
            ref Xmsl_XDisplayParam poParam, out ulong phModule);

        /// <summary>
        /// Takes only the module handle, so it does not need the session that created the module.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_DestroyModule(ulong hModule);

        /// <summary>
        /// Reports through a ref Xmsl_ModuleType which kind of module a handle refers to. The
        /// handle itself is an untyped ulong, so this is how a caller can choose the matching
        /// Xmsl_GetModuleParams overload.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetModuleType(ulong hModule, 
            ref Xmsl_ModuleType peModuleType);

        // Get Module Parameters.
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetModuleParams(ulong hModule, 
            ref Xmsl_NetClientParam poParam);

        /// <summary>
        /// Each Xmsl_GetModuleParams overload binds to the same export and differs only in the
        /// struct being filled. The overload used must match the module's actual type, because
        /// native code receives a bare pointer and cannot tell which managed struct it points to.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetModuleParams(ulong hModule, 
            ref Xmsl_ReadFileParam poParam);

        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetModuleParams(ulong hModule, 
            ref Xmsl_DrawingParam poParam);

        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetModuleParams(ulong hModule, 
            ref Xmsl_DisplayParam poParam);

        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetModuleParams(ulong hModule, 
            ref Xmsl_NetServerParam poParam);

        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetModuleParams(ulong hModule, 
            ref Xmsl_WriteFileParam poParam);

        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetModuleParams(ulong hModule, 
            ref Xmsl_ExternalParam poParam);

        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetModuleParams(ulong hModule, 
            ref Xmsl_CompositorParam poParam);

        /// <summary>
        /// Frame size, rate and pixel format are each written to a separate caller variable by
        /// reference. These are the same three values that Xmsl_GetEncodingLevel takes as input.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetVideoFrameInfo(ulong hModule,
            ref Xmsl_Size poFrameSize, ref Xmsl_FrameRate poFrameRate, ref Xmsl_PixelFormat pePixelFormat);

        /// <summary>
        /// Takes the session and an I/O index rather than a module handle, and fills one
        /// Xmsl_IoInfo per call.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetIoInfo(IntPtr hSession,
            uint uiIoIndex, ref Xmsl_IoInfo poIoInfo);

        // Module Control.
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_SetModuleParamEx(ulong hModule,
            ref Xmsl_DisplayParamExTyped poDisplayParamExTyped);

        /// <summary>
        /// The Xmsl_SetModuleParamEx overloads share one export and differ only in the typed
        /// struct, which the native side reads through a pointer. As with the getters, the struct
        /// has to match the module's type.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_SetModuleParamEx(ulong hModule,
            ref Xmsl_CompositorParamExTyped poCompositorParamExTyped);

        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_SetModuleParamEx(ulong hModule,
            ref Xmsl_NetServerParamExTyped poNetServerParamExTyped);

        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_SetModuleParamEx(ulong hModule,
            ref Xmsl_AudioCaptureParamExTyped poAudioCaptureParamExTyped);

        /// <summary>
        /// Links the source module's output to input uiInputIndex of the destination module. The
        /// video and audio overloads differ in their link struct, and this one passes the
        /// transition struct by reference.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_ConnectModule(ulong hSrcModule, ulong hDstModule,
            uint uiInputIndex, ref Xmsl_ModLinkVideoParam poLinkParam, ref Xmsl_TransitionParam poTransitParam);

        /// <summary>
        /// Same call with the transition parameter typed as IntPtr, so IntPtr.Zero can be passed as
        /// a null pointer. A ref parameter always produces a non-null pointer.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_ConnectModule(ulong hSrcModule, ulong hDstModule,
            uint uiInputIndex, ref Xmsl_ModLinkVideoParam poLinkParam, IntPtr poTransitParam);

        /// <summary>
        /// Audio counterpart of the video overloads above; the compiler selects it from the
        /// Xmsl_ModLinkAudioParam type.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_ConnectModule(ulong hSrcModule, ulong hDstModule,
            uint uiInputIndex, ref Xmsl_ModLinkAudioParam poLinkParam, ref Xmsl_TransitionParam poTransitParam);

        /// <summary>
        /// Audio link with the transition parameter as an IntPtr, which allows IntPtr.Zero.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_ConnectModule(ulong hSrcModule, ulong hDstModule,
            uint uiInputIndex, ref Xmsl_ModLinkAudioParam poLinkParam, IntPtr poTransitParam);

        /// <summary>
        /// Names the link by the same source, destination and input index triple used to connect
        /// it; no link struct is needed to undo it.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_DisconnectModule(ulong hSrcModule, ulong hDstModule,
            uint uiInputIndex);

        /// <summary>
        /// Start and stop both take the source-side handle, the same ulong passed as hSrcModule
        /// when connecting.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_StartSource(ulong hSrcModule);

        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_StopSource(ulong hSrcModule);

        /// <summary>
        /// MarshalAs(UnmanagedType.Bool) makes bEnable a 4-byte BOOL, which is also the default
        /// P/Invoke marshaling for bool parameters; the attribute only makes the width explicit.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_PauseModule(ulong hModule, 
            [MarshalAs(UnmanagedType.Bool)] Boolean bEnable);

        /// <summary>
        /// Passes an Xmsl_DynEncodingParam by reference to a module that already exists, through
        /// its handle rather than at creation.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_SetDynEncodingParam(ulong hModule,
            ref Xmsl_DynEncodingParam poDynEncParam);

        // Encoding Levels.
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern Xmsl_EncodeLevel Xmsl_GetEncodingLevel(ref Xmsl_Size poFrameSize,
            ref Xmsl_FrameRate poFrameRate, Xmsl_PixelFormat ePixelFormat, 
            ref Xmsl_EncodingParam poEncodingParam);

        // Module status.
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetModuleStats(ulong hModule,
            ref Xmsl_ModuleStats poModuleStats);

        /// <summary>
        /// Video and audio statistics share the Xmsl_ModuleStatsEx type, so the two ref arguments
        /// must be different variables, or both pointers would address the same struct.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetModuleStatsEx(ulong hModule,
            ref Xmsl_ModuleStatsEx poModuleVideoStats, ref Xmsl_ModuleStatsEx poModuleAudioStats);

        /// <summary>
        /// Returns void, so these logging options report no status. bLogToFile is a plain Boolean,
        /// marshaled by default as a 4-byte BOOL.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Xmsl_SetMsgLogOptions(uint uiLevel,
            Boolean bLogToFile);

        // Drawing Functions.
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_EnumerateFontFaces(ulong hModule,
            uint uiIndex, ref Xmsl_FontFace poFontFace);

        /// <summary>
        /// Takes the same Xmsl_FontFace struct that Xmsl_EnumerateFontFaces fills for each uiIndex,
        /// so a value from the enumeration can be passed back unchanged.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_SelectFontFace(ulong hModule, 
            ref Xmsl_FontFace poFontFace);

        /// <summary>
        /// BestFitMapping = false stops the marshaler from substituting look-alike characters when
        /// it converts the string to the narrow LPStr form. Size, origin and advance for the text
        /// at uiFontHeightPixels come back in three caller structs.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
        public static extern LowLevelReturnCode Xmsl_GetTextSize(ulong hModule, 
            [MarshalAs(UnmanagedType.LPStr)] string szString, uint uiFontHeightPixels,
            ref Xmsl_Size poSize, ref Xmsl_Pos poOrigin, ref Xmsl_Pos poAdvance);

        /// <summary>
        /// Draws text with an explicit clip rectangle passed by reference; bDoTransparency is an
        /// explicit 4-byte BOOL.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
        public static extern LowLevelReturnCode Xmsl_DrawText(ulong hModule, 
            [MarshalAs(UnmanagedType.LPStr)] string szString, uint uiFontHeightPixels,
            ref Xmsl_Pos poPosition, ref Xmsl_ArgbPixel poColor, 
            ref Xmsl_Rect poClipRect, [MarshalAs(UnmanagedType.Bool)] Boolean bDoTransparency);

        /// <summary>
        /// Same export with the clip rectangle typed as IntPtr, so IntPtr.Zero can be passed as a
        /// null pointer in its place.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
        public static extern LowLevelReturnCode Xmsl_DrawText(ulong hModule, 
            [MarshalAs(UnmanagedType.LPStr)] string szString, uint uiFontHeightPixels,
            ref Xmsl_Pos poPosition, ref Xmsl_ArgbPixel poColor, 
            IntPtr poClipRectNull, [MarshalAs(UnmanagedType.Bool)] Boolean bDoTransparency);

        /// <summary>
        /// Takes a single module handle, so the source rectangle and the destination position refer
        /// to the same module.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_DrawRegionCopy(ulong hModule, 
            ref Xmsl_Rect poSrcRect, ref Xmsl_Pos poDstPos);

        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_DrawSolidRectangle(ulong hModule, 
            ref Xmsl_Rect poRect, ref Xmsl_ArgbPixel poColor);

        /// <summary>
        /// Adds a third Xmsl_ArgbPixel, poPlnWrMsk, passed by reference after the color; otherwise
        /// it has the same shape as the plain solid fill.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_DrawSolidRectangleEx(ulong hModule, 
            ref Xmsl_Rect poRect, ref Xmsl_ArgbPixel poColor, ref Xmsl_ArgbPixel poPlnWrMsk);

        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_DrawTransparentRectangle(ulong hModule, 
            ref Xmsl_Rect poRect, ref Xmsl_ArgbPixel poColor);

        /// <summary>
        /// Needs no module handle, only a narrow-string file path, and writes the picture's size to
        /// a caller Xmsl_Size.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
        public static extern LowLevelReturnCode Xmsl_GetPictureFileSize(
            [MarshalAs(UnmanagedType.LPStr)] string szFilePath, ref Xmsl_Size poSize);

        /// <summary>
        /// Eight overloads of Xmsl_DrawPictureFile cover every combination of source, destination
        /// and clip rectangle being a ref Xmsl_Rect or an IntPtr for a null pointer. This one
        /// passes all three by reference.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl,  BestFitMapping = false)]
        public static extern LowLevelReturnCode Xmsl_DrawPictureFile(ulong hModule,
            [MarshalAs(UnmanagedType.LPStr)] string szFilePath, ref Xmsl_Rect poSrcRect, ref Xmsl_Rect poDstRect,
            ref Xmsl_Rect poClipRect, Xmsl_ScaleType eScaleType,  [MarshalAs(UnmanagedType.Bool)] Boolean bDoTransparency);

        /// <summary>
        /// Clip rectangle as IntPtr, so IntPtr.Zero can be passed; source and destination go by
        /// reference.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl,  BestFitMapping = false)]
        public static extern LowLevelReturnCode Xmsl_DrawPictureFile(ulong hModule,
            [MarshalAs(UnmanagedType.LPStr)] string szFilePath, ref Xmsl_Rect poSrcRect, 
            ref Xmsl_Rect poDstRect, IntPtr poClipRectNull,
            Xmsl_ScaleType eScaleType, [MarshalAs(UnmanagedType.Bool)] Boolean bDoTransparency);

        /// <summary>
        /// Destination as IntPtr; source and clip go by reference.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
        public static extern  LowLevelReturnCode Xmsl_DrawPictureFile(ulong hModule,
            [MarshalAs(UnmanagedType.LPStr)] string szFilePath, ref Xmsl_Rect poSrcRect, 
            IntPtr poDstRectNull, ref Xmsl_Rect poClipRect,
            Xmsl_ScaleType eScaleType, [MarshalAs(UnmanagedType.Bool)] Boolean bDoTransparency);

        /// <summary>
        /// Destination and clip as IntPtr; only the source goes by reference.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
        public static extern LowLevelReturnCode Xmsl_DrawPictureFile(ulong hModule,
            [MarshalAs(UnmanagedType.LPStr)] string szFilePath, ref Xmsl_Rect poSrcRect, 
            IntPtr poDstRectNull, IntPtr poClipRectNull,
            Xmsl_ScaleType eScaleType, [MarshalAs(UnmanagedType.Bool)] Boolean bDoTransparency);

        /// <summary>
        /// Source as IntPtr; destination and clip go by reference.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
        public static extern LowLevelReturnCode Xmsl_DrawPictureFile(ulong hModule,
            [MarshalAs(UnmanagedType.LPStr)] string szFilePath, IntPtr poSrcRectNull, 
            ref Xmsl_Rect poDstRect, ref Xmsl_Rect poClipRect,
            Xmsl_ScaleType eScaleType, [MarshalAs(UnmanagedType.Bool)] Boolean bDoTransparency);

        /// <summary>
        /// Source and clip as IntPtr; only the destination goes by reference.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
        public static extern LowLevelReturnCode Xmsl_DrawPictureFile(ulong hModule,
            [MarshalAs(UnmanagedType.LPStr)] string szFilePath, IntPtr poSrcRectNull,
            ref Xmsl_Rect poDstRect, IntPtr poClipRectNull,
            Xmsl_ScaleType eScaleType, [MarshalAs(UnmanagedType.Bool)] Boolean bDoTransparency);

        /// <summary>
        /// Source and destination as IntPtr; only the clip goes by reference.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
        public static extern LowLevelReturnCode Xmsl_DrawPictureFile(ulong hModule,
            [MarshalAs(UnmanagedType.LPStr)] string szFilePath, IntPtr poSrcRectNull, 
            IntPtr poDstRectNull, ref Xmsl_Rect poClipRect,
            Xmsl_ScaleType eScaleType, [MarshalAs(UnmanagedType.Bool)] Boolean bDoTransparency);

        /// <summary>
        /// All three rectangles as IntPtr, so each can be IntPtr.Zero; the scale type and
        /// transparency flag are still passed.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
        public static extern LowLevelReturnCode Xmsl_DrawPictureFile(ulong hModule,
            [MarshalAs(UnmanagedType.LPStr)] string szFilePath, IntPtr poSrcRectNull, 
            IntPtr poDstRectNull, IntPtr poClipRectNull,
            Xmsl_ScaleType eScaleType, [MarshalAs(UnmanagedType.Bool)] Boolean bDoTransparency);

        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_FlushDrawing(ulong hModule);

        /// <summary>
        /// Trigger and cancel take a module handle and an input index, the same kind of pair that
        /// identifies a destination input in Xmsl_ConnectModule.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_TriggerTransitionOut(ulong hModule,
            uint uiInputIndex);

        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_CancelTransitionOut(ulong hModule,
            uint uiInputIndex);

        /// <summary>
        /// The power state goes in by value as an Xmsl_PowerState enum.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_SetDisplayPowerState(ulong hModule, 
            Xmsl_PowerState ePowerState);

        // Playback Functions.
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_WriteNextFrameToPngFile(ulong hModule,
            [MarshalAs(UnmanagedType.LPStr)] String szPngFilePath);

        /// <summary>
        /// The path is marshaled as a null-terminated narrow string, and bUseJpg is a plain bool,
        /// marshaled by default as a 4-byte BOOL.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_WriteNextFrameToFile(ulong hModule,
            [MarshalAs(UnmanagedType.LPStr)] String szFilePath, bool bUseJpg);

        /// <summary>
        /// The image format comes from the Xmsl_ImageFileFormat enum instead of a bool, and
        /// bWaitCompletion is marshaled by default as a 4-byte BOOL. Xmsl_GetWriteFrameWaitingCount
        /// takes the same module handle and returns a uint count.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_WriteNextFrameToImageFile(ulong hModule,
            [MarshalAs(UnmanagedType.LPStr)] String szFilePath, Xmsl_ImageFileFormat eImageFileformat, 
            bool bWaitCompletion);

        // Controls.
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint Xmsl_GetWriteFrameWaitingCount(ulong hModule);

        /// <summary>
        /// The uint array is passed as a pointer to its first element, so uiVinCount is the only
        /// length native code receives; it has to match the number of entries supplied.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_DivFpsAndSyncCaptures(IntPtr hSession,
            uint uiVinCount, uint[] auiVinPortIndex, uint uiFpsDiv);

        // User IO:
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_IsUserIoAvailable(IntPtr hSession, Xmsl_UserIoId eUserIoId);

        /// <summary>
        /// uiPeriodMsec and uiOnTimeMsec pass through unchecked as uints; bOnFirst is an explicit
        /// 4-byte BOOL.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_SetUserLedState(IntPtr hSession, Xmsl_UserIoId eUserIoId,
            uint uiPeriodMsec, uint uiOnTimeMsec, 
            [MarshalAs(UnmanagedType.Bool)] Boolean bOnFirst);

        /// <summary>
        /// pbState is a ref Boolean, marshaled by default as a 4-byte BOOL, and puiStateTimeMsec is
        /// a ref ulong; the call writes both.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetUserButtonState(IntPtr hSession, Xmsl_UserIoId eUserIoId,
            ref Boolean pbState, ref ulong puiStateTimeMsec);

        /// <summary>
        /// bEnable has no MarshalAs attribute, but it marshals as the same 4-byte BOOL as the
        /// attributed flags, because that is the default for bool parameters.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_EnableUserLcd(IntPtr hSession, Xmsl_UserIoId eUserIoId, 
            Boolean bEnable);

        /// <summary>
        /// acString is marshaled as a null-terminated narrow string, and uiStrLen travels alongside
        /// it as a separate count.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_SetUserLcdText(IntPtr hSession, Xmsl_UserIoId eUserIoId, 
            uint uiLinePos, [MarshalAs(UnmanagedType.LPStr)] String acString, uint uiStrLen);

        /// <summary>
        /// iScrollStep is a signed int, unlike the uint arguments around it, so negative values
        /// pass through unchanged.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_ScrollUserLcdText(IntPtr hSession, Xmsl_UserIoId eUserIoId, 
            uint uiLinePos, int iScrollStep, uint uiScrollPeriodMsec);

        /// <summary>
        /// The server side takes only the session and a port number.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_SyncDeviceClockServer(IntPtr hSession, uint uiPort);

        /// <summary>
        /// szServerIpAddr is a narrow string. uiVoutPortIndex picks an output by plain index rather
        /// than by Xmsl_VoutId.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_SyncDeviceClockClient(IntPtr hSession, uint uiVoutPortIndex,
            uint uiServerPort, [MarshalAs(UnmanagedType.LPStr)] String szServerIpAddr,
            uint uiResyncPeriodSec);

        /// <summary>
        /// Takes a display index instead of a session and returns the count directly, with no
        /// status code.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint Xmsl_GetXWindowScreenCount(uint uiDisplayIndex);

        /// <summary>
        /// Writes the size through an out parameter, so the caller's prior Xmsl_Size is not passed
        /// in. The setter below takes it by ref instead.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetXWindowScreenSize(uint uiDisplayIndex, uint uiScreenIndex,
            out Xmsl_Size poScreenSize);

        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_SetXWindowScreenSize(uint uiDisplayIndex, uint uiScreenIndex,
            ref Xmsl_Size poScreenSize);

        /// <summary>
        /// Returns a 64-bit value directly; it takes no handle and returns no status.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern ulong Xmsl_GetMonotonicTimeUsec();

        /// <summary>
        /// bInput and uiDeviceIndex together select the device. The same leading arguments recur in
        /// the set and mute calls.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetAudioVolume(IntPtr hSession,
            [MarshalAs(UnmanagedType.Bool)] Boolean bInput, uint uiDeviceIndex,
            ref Xmsl_AudioVolumeInfo poInfo);

        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_SetAudioVolume(IntPtr hSession,
            [MarshalAs(UnmanagedType.Bool)] Boolean bInput, uint uiDeviceIndex, uint uiVolume);

        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_MuteAudio(IntPtr hSession,
            [MarshalAs(UnmanagedType.Bool)] Boolean bInput, uint uiDeviceIndex,
            [MarshalAs(UnmanagedType.Bool)] Boolean bMute);

        /// <summary>
        /// SizeConst = 100 declares a fixed length of 100 bytes. Because Byte[] is blittable, the
        /// marshaler passes the caller's array by its address, and values written by native code
        /// land in that array.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetAudioInputHistogram(IntPtr hSession,
            uint uiAinIndex, [MarshalAs(UnmanagedType.LPArray, SizeConst = 100)] Byte[] auiData);

        /// <summary>
        /// Input connectors are keyed by a uint index, while the output variant below uses
        /// Xmsl_VoutId; both write the connector index to a ref uint.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetVinConnectorIndex(IntPtr hSession,
            uint uiVinIndex, ref uint puiConnectorIndex);

        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetVoutConnectorIndex(IntPtr hSession,
            ref Xmsl_VoutId poVoutId, ref uint puiConnectorIndex);

        /// <summary>
        /// Fills the video and audio content descriptions for a module into two separate caller
        /// structs.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetNetClientContentInfo(ulong hModule, 
            ref Xmsl_VideoContentInfo poVideoInformation, ref Xmsl_AudioContentInfo poAudioInformation);

        /// <summary>
        /// Takes no arguments and returns a uint directly.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint Xmsl_GetResyncDisplayMaxFpsDiffPpm();

        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_ForceSecureEngineError(IntPtr hSession, uint uiType);

        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetAudioParameters(ulong hModule, 
            ref Xmsl_AudioParameters poAudioParams);

        /// <summary>
        /// File length and current position both come back through ref ulongs. The setter below
        /// takes a position of the same ulong type by value.
        /// </summary>
        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_GetReadFilePosition(ulong hReadFileModule,
            ref ulong puiFileLengthMsec, ref ulong puiPositionMsec);

        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl)]
        public static extern LowLevelReturnCode Xmsl_SetReadFilePosition(ulong hReadFileModule,
            ulong uiPositionMsec);

        // Liberatus:
        [DllImport("libLiberatus", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Liberatus_Load();

        /// <summary>
        /// Counterpart of Liberatus_Load; both return void, so neither reports failure.
        /// </summary>
        [DllImport("libLiberatus", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Liberatus_UnLoad();

        /// <summary>
        /// Counts devices through libLiberatus, independently of Xmsl_GetDeviceCount.
        /// </summary>
        [DllImport("libLiberatus", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint Liberatus_GetDeviceCount();

        /// <summary>
        /// Returns the device handle as an IntPtr, which every LBoard_* import takes as hDevice.
        /// </summary>
        [DllImport("libLiberatus", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Liberatus_GetDevice(uint uiDeviceIndex);

        /// <summary>
        /// Returns LStatus rather than LowLevelReturnCode, the status type all LBoard_* imports
        /// share.
        /// </summary>
        [DllImport("libLiberatus", CallingConvention = CallingConvention.Cdecl)]
        public static extern LStatus LBoard_GetBoardInformation(
            IntPtr hDevice, ref LBoard_Info poBoardInfo);

        /// <summary>
        /// Six managed names bind to the single native export LBoard_CustomCall through EntryPoint,
        /// each pairing one direction with one struct type, and eCustomCallId selects the
        /// operation. In this Get form the input is an IntPtr, so it can be IntPtr.Zero, and the
        /// result struct comes back by reference with its size in uiOutDataSize.
        /// </summary>
        [DllImport("libLiberatus", EntryPoint = "LBoard_CustomCall", CallingConvention = CallingConvention.Cdecl)]
        public static extern LStatus LBoard_CustomCall_GetWakeOnLanEnableState(
            IntPtr hDevice, LBoardCustomCallID eCustomCallId,
            IntPtr hInData, uint uiInDataSize,
            ref LBoard_CustomCall_WakeOnLanEnableState hOutData, uint uiOutDataSize);

        /// <summary>
        /// Set form: the state struct goes in by reference with its size in uiInDataSize, and the
        /// output is an IntPtr. The export receives bare pointers, so the size arguments are the
        /// only length information it has.
        /// </summary>
        [DllImport("libLiberatus", EntryPoint = "LBoard_CustomCall", CallingConvention = CallingConvention.Cdecl)]
        public static extern LStatus LBoard_CustomCall_SetWakeOnLanEnableState(
            IntPtr hDevice, LBoardCustomCallID eCustomCallId,
            ref LBoard_CustomCall_WakeOnLanEnableState hInData, uint uiInDataSize,
            IntPtr hOutData, uint uiOutDataSize);

        /// <summary>
        /// Get form for the power-down button struct; the output size must describe this struct,
        /// not the wake-on-LAN one.
        /// </summary>
        [DllImport("libLiberatus", EntryPoint = "LBoard_CustomCall", CallingConvention = CallingConvention.Cdecl)]
        public static extern LStatus LBoard_CustomCall_GetPowerDownButtonEnableState(
            IntPtr hDevice, LBoardCustomCallID eCustomCallId,
            IntPtr hInData, uint uiInDataSize,
            ref LBoard_CustomCall_PowerDownButtonEnableState hOutData, uint uiOutDataSize);

        /// <summary>
        /// Set form for the power-down button struct, with the same in-by-reference, out-as-IntPtr
        /// layout.
        /// </summary>
        [DllImport("libLiberatus", EntryPoint = "LBoard_CustomCall", CallingConvention = CallingConvention.Cdecl)]
        public static extern LStatus LBoard_CustomCall_SetPowerDownButtonEnableState(
            IntPtr hDevice, LBoardCustomCallID eCustomCallId,
            ref LBoard_CustomCall_PowerDownButtonEnableState hInData, uint uiInDataSize,
            IntPtr hOutData, uint uiOutDataSize);

        /// <summary>
        /// Get form for the auto-restart behavior struct, again with an IntPtr input.
        /// </summary>
        [DllImport("libLiberatus", EntryPoint = "LBoard_CustomCall", CallingConvention = CallingConvention.Cdecl)]
        public static extern LStatus LBoard_CustomCall_GetAutoRestartBehaviorState(
            IntPtr hDevice, LBoardCustomCallID eCustomCallId,
            IntPtr hInData, uint uiInDataSize,
            ref LBoard_CustomCall_AutoRestartBehaviorState hOutData, uint uiOutDataSize);

        /// <summary>
        /// Set form for the auto-restart behavior struct. eCustomCallId still has to name the
        /// matching operation, because the shared entry point cannot see which managed overload was
        /// called.
        /// </summary>
        [DllImport("libLiberatus", EntryPoint = "LBoard_CustomCall", CallingConvention = CallingConvention.Cdecl)]
        public static extern LStatus LBoard_CustomCall_SetAutoRestartBehaviorState(
            IntPtr hDevice, LBoardCustomCallID eCustomCallId,
            ref LBoard_CustomCall_AutoRestartBehaviorState hInData, uint uiInDataSize,
            IntPtr hOutData, uint uiOutDataSize);
    }
}
