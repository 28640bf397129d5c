/*
 * Declares native entry points from KERNEL32, the C runtime, SHLWAPI and ole32, plus functions
 * implemented natively inside this same module, and builds the managed side of module startup,
 * shutdown and locking on top of them. InitDLL runs a one-time library setup and an optional
 * connect step, and records its progress in initLevel. InitializeModule, CleanupAfterFailure and
 * UninitializeOnUnload keep ua balanced: a load increments it through Interlocked, and a failed
 * load or the first unload event decrements it and runs the app exit callbacks. A load-failure
 * message lives in a GCHandle whose value sits in the first eight bytes of the LanguageSupport
 * buffer, so ConstructLanguageSupport must run before SetMessage or GetMessage, and
 * DestructLanguageSupport releases it. The lock helpers keep a reference count in lockRefCount,
 * and both _initatexit methods take a lock reference through InitLock before allocating an encoded
 * callback table.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Runtime;
using System.Runtime.ConstrainedExecution;
using System.Diagnostics;
using System.Threading;

unsafe internal partial class Module1 {
	/// <summary>
	/// FixedAddressValueType keeps a static value-type field at one address for its lifetime, and
	/// each field declared here carries it. ResetVtableInitState puts this one back to
	/// Uninitialized.
	/// </summary>
	[FixedAddressValueType]
	internal static global::b.Progress.State vtableInitState;
	/// <summary>
	/// Cleared to false by ResetDefaultDomain.
	/// </summary>
	[FixedAddressValueType]
	internal static global::System.Boolean isDefaultDomain;
	/// <summary>
	/// Returned to Uninitialized by ResetNativeInitState.
	/// </summary>
	[FixedAddressValueType]
	internal static global::b.Progress.State nativeInitState;
	/// <summary>
	/// Returned to Uninitialized by ResetPerProcessInitState.
	/// </summary>
	[FixedAddressValueType]
	internal static global::b.Progress.State perProcessInitState;
	/// <summary>
	/// Acts as a once-only latch for UninitializeOnUnload: the first Interlocked.Exchange from 0 to
	/// 1 wins, and later unload events see 1 and skip the teardown until ResetUninitializing writes
	/// 0 again.
	/// </summary>
	[FixedAddressValueType]
	internal static global::System.Int32 isUninitializing;
	/// <summary>
	/// UninitializeOnUnload does nothing while this is zero, so the unload teardown runs only after
	/// it has been set non-zero; ResetInitialized writes zero.
	/// </summary>
	[FixedAddressValueType]
	internal static global::System.Int32 isInitialized;
	/// <summary>
	/// Returned to Uninitialized by ResetPerAppDomainInitState.
	/// </summary>
	[FixedAddressValueType]
	internal static global::b.Progress.State perAppDomainInitState;
	/// <summary>
	/// Set to 32 by _initatexit_app_domain, which matches the 256-byte block it allocates at 8
	/// bytes per function-pointer slot in a 64-bit process.
	/// </summary>
	[FixedAddressValueType]
	internal static global::System.UInt64 __exit_list_size_app_domain;
	/// <summary>
	/// Holds an EncodePointer result, not a raw address, so it must pass through DecodePointer
	/// before it is dereferenced.
	/// </summary>
	[FixedAddressValueType]
	internal static delegate*<void>* __onexitbegin_app_domain;
	/// <summary>
	/// Starts equal to the begin pointer, which is how the table looks right after
	/// _initatexit_app_domain fills these fields.
	/// </summary>
	[FixedAddressValueType]
	internal static delegate*<void>* __onexitend_app_domain;
	/// <summary>
	/// Counts AddLockRef calls not yet matched by ReleaseLockRef. It changes through plain
	/// arithmetic, not Interlocked, and reaching exactly zero triggers zg.
	/// </summary>
	[FixedAddressValueType]
	internal static global::System.Int32 lockRefCount;
	/// <summary>
	/// Raw GCHandle value. Zero means no handle, which makes GetLockHandleValue return null;
	/// SetLockObject clears it before calling ze.
	/// </summary>
	[FixedAddressValueType]
	internal static void* lockHandle;

	/// <summary>
	/// Inverse of EncodePointer: the table pointers stored by the _initatexit methods become usable
	/// addresses only after passing through this.
	/// </summary>
	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "DecodePointer"), SuppressUnmanagedCodeSecurity, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), SecurityCritical]
	public static extern void* DecodePointer(void* Ptr);

	/// <summary>
	/// Returns the C runtime's encoded form of a null pointer, which is produced by the same
	/// encoding as EncodePointer rather than being a plain zero.
	/// </summary>
	[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_encoded_null", SetLastError = false), SuppressUnmanagedCodeSecurity, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), SecurityCritical]
	public static extern void* _encoded_null();

	/// <summary>
	/// Both _initatexit methods store its result in their table pointers, so those fields hold
	/// transformed values and not directly usable addresses.
	/// </summary>
	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "EncodePointer"), SuppressUnmanagedCodeSecurity, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), SecurityCritical]
	public static extern void* EncodePointer(void* Ptr);

	/// <summary>
	/// Extern methods marked MethodImplOptions.Unmanaged without a DllImport bind to native
	/// functions in this same module, and their pointer arguments pass through as raw addresses.
	/// </summary>
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern sbyte* GetHLRCText(global::System.UInt16 p0);

	/// <summary>
	/// Waits on the handle for up to p1 milliseconds. The returned code separates signaled,
	/// timed-out and failed waits.
	/// </summary>
	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "WaitForSingleObject", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.UInt32 WaitForSingleObject(void* p0, global::System.UInt32 p1);

	/// <summary>
	/// The caller must set the structure's size member before the call, or the function fails and
	/// returns zero.
	/// </summary>
	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetVersionExA", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.Int32 GetVersionExA(global::_OSVERSIONINFOA* p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern sbyte* strchr(sbyte* p0, global::System.Int32 p1);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.Int64 GetTime64(global::System.Int64* p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern sbyte* printWorker(global::_WHCONTEXT* p0, global::System.Int32 p1, global::System.Int32 p2);

	/// <summary>
	/// SetEvent leaves a manual-reset event signaled until ResetEvent clears it. PulseEvent below
	/// signals and resets in one call.
	/// </summary>
	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetEvent", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.Int32 SetEvent(void* p0);

	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "ResetEvent", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.Int32 ResetEvent(void* p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern void GetNewID(sbyte* p0);

	/// <summary>
	/// Releases blocks from the malloc declared here. Both come from MSVCR100, and memory from one
	/// C runtime has to go back to that same runtime.
	/// </summary>
	[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "free", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern void free(void* p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern void FreeSharedMem(void* p0, void* p1);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern void* GetScrollBuffer(global::System.Int32 p0, void** p1);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern void* GetPrintBuffer(global::System.Int32 p0, void** p1);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.Int32 LinkCaller(global::_CALLCTL* p0, global::_CALLER* p1);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.Int32 UnlinkCaller(global::_CALLER* p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::_WHCONTEXT* InitThreadHLContext(global::System.Int32 p0);

	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetCurrentThreadId", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.UInt32 GetCurrentThreadId();

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern void SetCounter(global::_SESSION* p0, global::System.Int32 p1, global::System.Int32* p2, global::System.Int32 p3);

	/// <summary>
	/// Returns a null handle when the named mutex does not exist or cannot be opened with the
	/// access in p0. OpenEventA below behaves the same way for events.
	/// </summary>
	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "OpenMutexA", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern void* OpenMutexA(global::System.UInt32 p0, global::System.Int32 p1, sbyte* p2);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern void ErrorLogSysError2(global::_SESSION* p0, sbyte* p1, sbyte* p2, global::System.Int32 p3);

	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "OpenEventA", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern void* OpenEventA(global::System.UInt32 p0, global::System.Int32 p1, sbyte* p2);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern void ErrorLogI(sbyte* p0, sbyte* p1, global::System.Int32 p2);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern void* GetCmdParm(global::_CMDPARMS* p0, global::_CMD* p1, global::_CALLER* p2);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.Int32 HostISession(sbyte* p0);

	/// <summary>
	/// Copies at most p2 bytes and adds no terminator when the source is that long or longer, so
	/// callers must terminate the destination themselves.
	/// </summary>
	[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "strncpy", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern sbyte* strncpy(sbyte* p0, sbyte* p1, global::System.UInt64 p2);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern void InitTrace();

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.Int32 GetAppID(sbyte* p0);

	/// <summary>
	/// HLSendKey, THLSendKey, HLStartHostNotification, HLCopyStringToField, HLCopyPSToStr and
	/// HLCopyFieldToString share one shape: a pointer to a context pointer, a byte string, a
	/// pointer to a ushort and a ushort, returning a ushort.
	/// </summary>
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.UInt16 HLSendKey(global::_WHCONTEXT** p0, sbyte* p1, global::System.UInt16* p2, global::System.UInt16 p3);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.UInt16 THLSendKey(global::_WHCONTEXT** p0, sbyte* p1, global::System.UInt16* p2, global::System.UInt16 p3);

	/// <summary>
	/// Returns a pointer into p0 itself, at the start of the file-name part, so the result is valid
	/// only while that buffer lives.
	/// </summary>
	[DllImport("SHLWAPI.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PathFindFileNameA", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern sbyte* PathFindFileNameA(sbyte* p0);

	/// <summary>
	/// Parsing stops at the first non-digit, and text with no leading digits gives 0. GetTokenInt
	/// returns this result directly.
	/// </summary>
	[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "atoi", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.Int32 atoi(sbyte* p0);

	/// <summary>
	/// Milliseconds since system start as a 32-bit value that wraps to zero after about 49.7 days.
	/// Differences taken with unsigned subtraction stay correct across one wrap.
	/// </summary>
	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetTickCount", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.UInt32 GetTickCount();

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern void ErrorLogI2(global::_SESSION* p0, sbyte* p1, sbyte* p2, global::System.Int32 p3);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.Int32 ErrorLog2(global::_SESSION* p0, sbyte* p1, sbyte* p2);

	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "Sleep", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern void Sleep(global::System.UInt32 p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern void TraceHLCall(global::System.Int32 p0, sbyte* p1, global::System.UInt16 p2, global::_WHCONTEXT* p3, sbyte* p4, global::System.UInt16* p5, global::System.UInt16 p6);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern void ErrorLogT2(global::_SESSION* p0, sbyte* p1, sbyte* p2, sbyte* p3);

	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetLastError", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.UInt32 GetLastError();

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern sbyte* GetErrorText(global::System.UInt32 p0, sbyte* p1, global::System.UInt32 p2);

	/// <summary>
	/// Releases the threads waiting at that moment and then resets the event, so a thread that
	/// starts waiting later does not see the signal.
	/// </summary>
	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PulseEvent", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.Int32 PulseEvent(void* p0);

	/// <summary>
	/// Compares p2 bytes ignoring letter case and returns zero on a match. Unlike string compares,
	/// it does not stop at a terminator.
	/// </summary>
	[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_memicmp", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.Int32 _memicmp(void* p0, void* p1, global::System.UInt64 p2);

	/// <summary>
	/// Lowercases the string in place and returns the same pointer, so the argument must be
	/// writable.
	/// </summary>
	[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_strlwr", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern sbyte* _strlwr(sbyte* p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.Int32 ErrorLog(sbyte* p0, sbyte* p1);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.Int32 GetSessionFromKey(sbyte* p0, global::System.Int32 p1);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern sbyte* strstr(sbyte* p0, sbyte* p1);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.Int32 SetFieldMDT(global::_SESSION* p0, global::System.Int32 p1);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.Int32 get_fieldsWrk(global::_SESSION* p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern void AddToMessageLog(global::System.UInt32 p0, global::System.UInt32 p1, sbyte* p2, sbyte* p3);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::_SMAP* GetPSMapFromName(sbyte* p0, global::_SDEF* p1);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.UInt16 HLStartHostNotification(global::_WHCONTEXT** p0, sbyte* p1, global::System.UInt16* p2, global::System.UInt16 p3);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.Int32 SquirtArea(global::_SESSION* p0, global::_SCRBUFFER* p1, global::System.Byte** p2, global::System.Int32 p3, global::System.Int32 p4, global::System.Int32 p5, global::System.Int32 p6);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.Int32 ScreenToXMLText(global::_SESSION* p0, global::System.Byte** p1, global::System.Int32 p2, global::System.Int32 p3);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.Int32 GenMapToJSON(global::_WHCONTEXT* p0, global::_SMAP* p1, global::System.Int32 p2, global::System.Byte* p3, sbyte* p4, global::System.Int32 p5);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.Int32 GenMapToXML(global::_WHCONTEXT* p0, global::_SMAP* p1, global::System.Int32 p2, global::System.Byte* p3, sbyte* p4, global::System.Int32 p5);

	/// <summary>
	/// Overloaded with the version that takes sbyte* as the third parameter. C# picks between the
	/// two native functions by the static type of that argument, and findScreenMap, MapFindError
	/// and FindField follow the same pattern.
	/// </summary>
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern void FormatFindMapError(sbyte* p0, global::_SCN* p1, global::System.Int32 p2, sbyte* p3);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::_SMAP* findScreenMap(global::_SDEF* p0, global::System.Int32 p1);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::_SCN* getCurrentMapScn(global::_WHCONTEXT* p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern void FormatFindMapError(sbyte* p0, global::_SCN* p1, sbyte* p2, sbyte* p3);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::_SMAP* findScreenMap(global::_SDEF* p0, sbyte* p1);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern sbyte* ResolveMapName(global::_WHCONTEXT* p0, sbyte* p1, global::_SCN** p2);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.Int32 GetFieldMapped(global::_WHCONTEXT* p0, global::_SMFIELD* p1, global::System.Byte* p2, global::System.Int32 p3, global::System.Int32 p4);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.Int32 SetFieldMapped(global::_WHCONTEXT* p0, global::_SMFIELD* p1, sbyte* p2, global::System.Int32 p3);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern void MapFindError(global::_WHCONTEXT* p0, sbyte* p1, global::System.Int32 p2, sbyte* p3);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::_SMFIELD* FindField(global::_SMAP* p0, global::System.Int32 p1);

	/// <summary>
	/// MarshalAs U1 marks the bool return as one byte wide.
	/// </summary>
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern System.Boolean CursorLocatedInScreen(global::_SCN* p0, global::_WHCONTEXT* p1);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::_SCNSTATE* GetScreenState(global::_WHCONTEXT* p0, global::System.Int32 p1);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern void SetScreenState(global::_WHCONTEXT* p0, global::System.Int32 p1, global::System.Int32 p2, global::System.UInt16 p3);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.Int32 FindCursorOffsets(global::_SCN* p0, global::_WHCONTEXT* p1);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.Int32 SetTextPadded(global::_SESSION* p0, sbyte* p1, global::System.SByte p2, global::System.Int32 p3, global::System.Int32 p4, global::System.Int32 p5);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.UInt16 HLCopyStringToField(global::_WHCONTEXT** p0, sbyte* p1, global::System.UInt16* p2, global::System.UInt16 p3);

	[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "toupper", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.Int32 toupper(global::System.Int32 p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.UInt16 StripPad(sbyte** p0, global::System.Int32 p1, global::System.SByte p2);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.UInt16 HLCopyPSToStr(global::_WHCONTEXT** p0, sbyte* p1, global::System.UInt16* p2, global::System.UInt16 p3);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.UInt16 HLCopyFieldToString(global::_WHCONTEXT** p0, sbyte* p1, global::System.UInt16* p2, global::System.UInt16 p3);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.Int32 PullMacro(global::_SESSION* p0, sbyte* p1);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern void MapFindError(global::_WHCONTEXT* p0, sbyte* p1, sbyte* p2, sbyte* p3);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::_SMFIELD* FindField(global::_SMAP* p0, sbyte* p1);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::_SCN* FindScreen(global::_LINKCTL* p0, sbyte* p1, global::System.Int32 p2);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::_SCN* getCurrentScn(global::_WHCONTEXT* p0);

	/// <summary>
	/// Passing zero as the output size p5 makes it return the number of wide characters needed,
	/// which sizes the buffer before the real call. WideCharToMultiByte below works the same way
	/// with its own p5.
	/// </summary>
	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "MultiByteToWideChar", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.Int32 MultiByteToWideChar(global::System.UInt32 p0, global::System.UInt32 p1, sbyte* p2, global::System.Int32 p3, char* p4, global::System.Int32 p5);

	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "WideCharToMultiByte", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.Int32 WideCharToMultiByte(global::System.UInt32 p0, global::System.UInt32 p1, char* p2, global::System.Int32 p3, sbyte* p4, global::System.Int32 p5, sbyte* p6, global::System.Int32* p7);

	/// <summary>
	/// Returns null when the allocation fails instead of throwing. The memory must go back through
	/// the free import above, not through Marshal.FreeHGlobal.
	/// </summary>
	[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "malloc", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern void* malloc(global::System.UInt64 p0);

	/// <summary>
	/// Each successful CoInitialize on a thread, including one that reports S_FALSE, needs one
	/// matching call here on that same thread.
	/// </summary>
	[DllImport("ole32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CoUninitialize", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern void CoUninitialize();

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.Int32 LoadGroup(sbyte* p0, global::_TOPDEF* p1, global::System.Int32 p2, sbyte* p3, global::System.Int32 p4);

	[DllImport("ole32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CoInitialize", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.Int32 CoInitialize(void* p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.Int32 ConnectTermService();

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern void SeedSessionKey();

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern void InitTermInfo();

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern void InitCleanTableA();

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern void InitCustVTKeys();

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern void InitScreenDefs();

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern void GetRegistrySettings();

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern void* _getFiberPtrId();

	/// <summary>
	/// Ends the process through the C runtime with the given runtime error number and does not
	/// return to the caller.
	/// </summary>
	[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_amsg_exit", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern void _amsg_exit(global::System.Int32 p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern void __security_init_cookie();

	/// <summary>
	/// Runs the C runtime's termination work, such as atexit handlers and stream flushing, but
	/// leaves the process running. ProcessExitCallback guards it with ui.
	/// </summary>
	[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_cexit", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern void _cexit();

	[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "__FrameUnwindFilter", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, SecurityCritical]
	internal static extern global::System.Int32 __FrameUnwindFilter(global::_EXCEPTION_POINTERS* p0);

	/// <summary>
	/// Runs the token through StripPCH before parsing and returns atoi's result, so text with no
	/// leading digits yields 0, the same as a literal zero.
	/// </summary>
	internal static System.Int32 GetTokenInt(sbyte* token) {
		token = Module1.StripPCH(token);
		return Module1.atoi(token);
	}
	/// <summary>
	/// Brings the library up to a requested level and returns a status. Example from initLevel 0:
	/// InitDLL(1, 0) runs the setup and returns 1. InitDLL(2, 1) then skips the setup and returns
	/// ConnectTermService's result. A later InitDLL(1, 1) returns 1 at once.
	/// </summary>
	internal static System.Int32 InitDLL(System.Int32 level, System.Int32 ok) {
		// The shortcut needs both a non-zero ok and an initLevel at least as high as level. With
		// ok zero the body runs even when that level was reached before, which is how a failed
		// connect is retried.
		if (((System.Int32)ok != (System.Int32)(0)) && ((System.Int32)initLevel >= (System.Int32)level)) {
			return (System.Int32)ok;
		}
		// COM is initialized on the calling thread only for the span of this call. S_FALSE,
		// returned when the thread already had COM, is non-negative too, so it also gets the
		// matching CoUninitialize below, while a negative failure code skips it.
		global::System.Int32 coResult = Module1.CoInitialize(null);
		// One-time setup, gated on initLevel being below 1. Because initLevel becomes whatever
		// level is passed, InitDLL(0, 0) leaves it at 0 and the next call runs all of this again.
		if (((System.Int32)initLevel < (System.Int32)1)) {
			Module1.GetRegistrySettings();
			Module1.InitTrace();
			Module1.InitScreenDefs();
			Module1.InitCustVTKeys();
			Module1.InitCleanTableA();
			Module1.InitTermInfo();
			fExtendedStart = 1;
			fExtendedKeying = 1;
			fThreadSafe = 0;
			Module1.SeedSessionKey();
			// The setup calls return nothing, so reaching this line is treated as success.
			ok = 1;
		}
		// Level 2 replaces ok with the connect result. A first-time level-2 call therefore returns
		// ConnectTermService's value, not the 1 set by the setup above.
		if (((System.Int32)level == (System.Int32)2)) {
			ok = Module1.ConnectTermService();
		}
		// Recorded whatever ok holds. A failed level-2 connect still leaves initLevel at 2, so a
		// later call passing a non-zero ok returns early without connecting, while one passing 0
		// retries.
		initLevel = (System.Int32)level;
		// This balances the CoInitialize above. It runs only when that CoInitialize succeeded.
		if (((System.Int32)coResult >= (System.Int32)0)) {
			Module1.CoUninitialize();
		}
		return (System.Int32)ok;
	}
	[return: MarshalAs(UnmanagedType.U1)]
	internal static System.Boolean IsDllMainReasonSet() {
		// Any value other than uint.MaxValue counts as set.
		return Module1.__native_dllmain_reason != 4294967295u;
	}
	[return: MarshalAs(UnmanagedType.U1)]
	internal static System.Boolean IsDllMainAttach() {
		// 1 is the Win32 DLL_PROCESS_ATTACH reason code.
		return Module1.__native_dllmain_reason == 1u;
	}
	[return: MarshalAs(UnmanagedType.U1)]
	internal static System.Boolean IsDllMainDetach() {
		// 0 is the Win32 DLL_PROCESS_DETACH reason code.
		return Module1.__native_dllmain_reason == 0u;
	}
	[return: MarshalAs(UnmanagedType.U1)]
	internal static System.Boolean IsVcclritReasonSet() {
		return Module1.__native_vcclrit_reason != 4294967295u;
	}
	[return: MarshalAs(UnmanagedType.U1)]
	internal static System.Boolean IsManagedInitAllowed() {
		// False only when the DllMain reason is attach (1) or detach (0) and the vcclrit reason
		// still equals uint.MaxValue. Example: reason 2, DLL_THREAD_ATTACH, makes the third clause
		// true, so the result is true whatever the vcclrit reason holds.
		return Module1.__native_dllmain_reason == 4294967295u || Module1.__native_vcclrit_reason != 4294967295u || (Module1.__native_dllmain_reason != 1u && Module1.__native_dllmain_reason != 0u);
	}
	/// <summary>
	/// Carries both the exception that failed the load and the one raised while cleaning up after
	/// it. This helper and the two ThrowModuleLoadException overloads each end in a throw, so code
	/// after a call to them does not run.
	/// </summary>
	internal static void ThrowNestedModuleLoadException(System.Exception innerException, System.Exception nestedException) {
		throw new global::b.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}
	internal static void ThrowModuleLoadException(System.String errorMessage) {
		throw new global::b.ModuleLoadException(errorMessage);
	}
	internal static void ThrowModuleLoadException(System.String errorMessage, System.Exception innerException) {
		throw new global::b.ModuleLoadException(errorMessage, innerException);
	}
	/// <summary>
	/// InitializeUninitializer uses this to register UninitializeOnUnload.
	/// </summary>
	internal static void RegisterModuleUninitializer(global::System.EventHandler handler) {
		global::b.ModuleUninitializer._ModuleUninitializer.AddHandler((global::System.EventHandler)(handler));
	}
	[SecuritySafeCriticalAttribute]
	internal static System.Int32 DoNothingCallback(void* cookie) {
		GC.KeepAlive(((System.Object)2147483647));
		return (System.Int32)0;
	}
	[SecuritySafeCriticalAttribute]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static System.Boolean NeedsNativeInitialization() {
		// True in two cases: xx() holds while tw is false, or xy() holds while tz is false and
		// __native_startup_state is zero. ProcessExitCallback sets tw and tz to false, so after it
		// runs the result depends only on xx(), xy() and the startup state.
		return (Module1.xx() && !tw) || (Module1.xy() && !tz && (System.Int32)__native_startup_state == 0);
	}
	[return: MarshalAs(UnmanagedType.U1)]
	internal static System.Boolean ReadInitFlag() {
		return ty;
	}
	internal static void ResetInitialized() {
		isInitialized = (System.Int32)0;
	}
	/// <summary>
	/// Clearing this reopens the latch in UninitializeOnUnload, so a later unload event would
	/// decrement ua and run the app exit callbacks again.
	/// </summary>
	internal static void ResetUninitializing() {
		isUninitializing = (System.Int32)0;
	}
	internal static void ResetDefaultDomain() {
		isDefaultDomain = (System.Boolean)(System.Boolean)false;
	}
	internal static void ResetVtableInitState() {
		vtableInitState = global::b.Progress.State.Uninitialized;
	}
	internal static void ResetPerProcessInitState() {
		perProcessInitState = global::b.Progress.State.Uninitialized;
	}
	internal static void ResetPerAppDomainInitState() {
		perAppDomainInitState = global::b.Progress.State.Uninitialized;
	}
	internal static void ResetNativeInitState() {
		nativeInitState = global::b.Progress.State.Uninitialized;
	}
	[SecurityCritical]
	internal static void InitializeDefaultAppDomain(global::b.LanguageSupport* s) {
		// The message is set before yb runs, so a failure inside yb is reported with this stage's
		// text when GetMessage is read afterwards. Each SetMessage overwrites the previous one.
		Module1.SetMessage(((global::er*)(s)), ("The C++ module failed to load while attempting to initialize the default appdomain.\n"));
		Module1.yb();
	}
	[SecurityCritical, DebuggerStepThrough]
	internal static void InitializeUninitializer(global::b.LanguageSupport* s) {
		// Same pattern: the stage message is set first, then UninitializeOnUnload is registered as
		// the handler.
		Module1.SetMessage(((global::er*)(s)), ("The C++ module failed to load during registration for the unload events.\n"));
		Module1.RegisterModuleUninitializer(new System.EventHandler(Module1.UninitializeOnUnload));
	}
	[SecurityCritical]
	internal static void RunAppExitCallbacks() {
		// Called from both UninitializeOnUnload and CleanupAfterFailure, in each case after ua has
		// been decremented and before ys may run.
		_app_exit_callback();
	}
	[SecurityCritical]
	internal static System.Int32 ProcessExitCallback(void* cookie) {
		Module1._exit_callback();
		tw = false;
		if (ui) {
			Module1._cexit();
			__native_startup_state = global::__enative_startup_state.__uninitialized;
			ui = false;
		}
		tz = false;
		return (System.Int32)0;
	}
	[SecurityCritical, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), PrePrepareMethod]
	internal static void UninitializeOnUnload(System.Object source, System.EventArgs arguments) {
		// Nothing happens unless isInitialized is non-zero. Interlocked.Exchange returns the old
		// value, so only the caller that changes isUninitializing from 0 to 1 runs the body, even
		// when several unload events arrive at once.
		if (((System.Int32)isInitialized != (System.Int32)0)) {
			if ((System.Int32)Interlocked.Exchange(ref isUninitializing, (System.Int32)1) == (System.Int32)0) {
				// The decrement result is captured before the callbacks run, so the count at that
				// moment decides whether ys runs. Example: ua at 1 goes to 0, the callbacks run,
				// then ys runs; ua at 2 goes to 1 and ys is skipped.
				global::System.Boolean test1 = Interlocked.Decrement(ref ua) == 0;
				Module1.RunAppExitCallbacks();
				if (test1) {
					Module1.ys();
				}
			}
		}
	}
	[SecurityCritical, DebuggerStepThrough, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static void CleanupAfterFailure(global::b.LanguageSupport* s, System.Exception innerException) {
		try {
			global::System.Boolean test1 = Interlocked.Decrement(ref ua) == 0;
			Module1.RunAppExitCallbacks();
			if (test1) {
				Module1.ys();
			}
		} catch (global::System.Exception nestedException) {
			// A cleanup failure is rethrown as a nested load exception holding both exceptions.
			// Because it propagates, InitializeModule's own ThrowModuleLoadException after the
			// cleanup call is not reached in that case.
			Module1.ThrowNestedModuleLoadException(((System.Exception)innerException), ((System.Exception)nestedException));
		} catch {
			// The untyped catch handles throws that are not System.Exception. No exception object
			// is available there, so null is passed as the nested exception.
			Module1.ThrowNestedModuleLoadException(((System.Exception)innerException), ((System.Exception)null));
		}
	}
	[SecurityCritical]
	internal static global::b.LanguageSupport* ConstructLanguageSupport(global::b.LanguageSupport* s) {
		// Allocates the GCHandle slot at the start of s. This must happen before SetMessage or
		// GetMessage, which read that slot as a handle.
		Module1.AllocMessageHandle(((global::er*)(s)));
		return s;
	}
	[SecurityCritical]
	internal static void DestructLanguageSupport(global::b.LanguageSupport* s) {
		// Frees the handle and zeroes the slot. Each ConstructLanguageSupport needs one call here,
		// or the handle stays allocated.
		Module1.FreeMessageHandle(((global::er*)(s)));
	}
	[SecurityCritical, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), DebuggerStepThrough]
	internal static void InitializeModule(global::b.LanguageSupport* s) {
		global::System.Boolean __finally0 = (System.Boolean)(System.Boolean)false;
		// PrepareConstrainedRegions marks the try that follows as a constrained execution region,
		// so its handlers are prepared before the try body runs.
		RuntimeHelpers.PrepareConstrainedRegions();
		try {
			Module1.SetMessage(((global::er*)(s)), ("The C++ module failed to load.\n"));
			RuntimeHelpers.PrepareConstrainedRegions();
			// The empty try with the increment in its finally keeps the increment and the flag
			// assignment together. Finally blocks are not interrupted by a thread abort, so
			// __finally0 is true exactly when ua was incremented.
			try {
			} finally {
				Interlocked.Increment(ref ua);
				__finally0 = true;
			}
			Module1.yp(s);
		} catch (global::System.Exception loadException) {
			// Cleanup runs only when the increment happened. Example: if SetMessage throws,
			// __finally0 is still false, ua was never touched, and only the load exception is
			// thrown.
			if (__finally0) {
				Module1.CleanupAfterFailure(s, ((System.Exception)loadException));
			}
			// The message passed is whatever the last SetMessage stored on s before the throw.
			Module1.ThrowModuleLoadException(((System.String)Module1.GetMessage(((global::er*)(s)))), ((System.Exception)loadException));
		} catch {
			if (__finally0) {
				Module1.CleanupAfterFailure(s, ((System.Exception)null));
			}
			Module1.ThrowModuleLoadException(((System.String)Module1.GetMessage(((global::er*)(s)))), ((System.Exception)null));
		}
	}
	[SecuritySafeCritical, DebuggerStepThrough]
	internal static global::er* AllocMessageHandle(global::er* s) {
		// Allocates a normal, unpinned handle with a null target and writes it as a 64-bit value
		// into the first 8 bytes of s, so s must point to at least 8 writable bytes.
		IntPtr value = ((IntPtr)GCHandle.Alloc(((System.Object)null)));
		*((System.Int64*)s) = ((System.Int64)value.ToPointer());
		return s;
	}
	[SecurityCritical, DebuggerStepThrough]
	internal static void FreeMessageHandle(global::er* s) {
		// Reads the stored value back as a handle, frees it and writes 0 to the slot. After that,
		// SetMessage or GetMessage on s would convert a zero value into a GCHandle, which GCHandle
		// rejects with InvalidOperationException.
		IntPtr value = ((IntPtr)(*((System.Int64*)s)));
		((GCHandle)value).Free();
		*((System.Int64*)s) = ((System.Int64)0);
	}
	[SecurityCritical, DebuggerStepThrough]
	internal static global::er* SetMessage(global::er* s, System.String t) {
		IntPtr value = ((IntPtr)(*((System.Int64*)s)));
		GCHandle handle = (GCHandle)value;
		// Replaces the handle's target, so only the most recent message is kept. s itself is
		// returned unchanged.
		handle.Target = ((System.Object)t);
		return s;
	}
	[SecuritySafeCritical]
	internal static System.String GetMessage(global::er* s) {
		IntPtr value = ((IntPtr)(*((System.Int64*)s)));
		// Returns null if SetMessage was never called, because the handle starts with a null
		// target.
		return ((System.String)((System.Object)((GCHandle)value).Target));
	}
	[SecurityCritical, DebuggerStepThrough]
	internal static System.ValueType GetLockHandleValue() {
		// Builds and boxes a GCHandle from lockHandle when it is non-zero; otherwise the caller
		// gets null.
		if (((void*)lockHandle != (void*)0)) {
			IntPtr value = ((IntPtr)lockHandle);
			return ((System.ValueType)((System.Object)GCHandle.FromIntPtr(value)));
		}
		return null;
	}
	[SecurityCritical, DebuggerStepThrough]
	internal static void SetLockObject(System.Object value) {
		// lockHandle is zeroed before ze receives the new object, so GetLockHandleValue returns
		// null until lockHandle is written again.
		lockHandle = null;
		Module1.ze(value);
	}
	[DebuggerStepThrough, SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static System.Boolean IsLockCreated() {
		// A non-null zf() result counts as a created lock. EnterLock and ExitLock use that same
		// result as the Monitor object.
		return Module1.zf() != null;
	}
	[SecurityCritical, DebuggerStepThrough]
	internal static void AddLockRef() {
		// Creates the lock object on first use and restarts the count at 0, so the first call
		// leaves lockRefCount at 1. The increment is a plain read and write, not Interlocked.
		if (!Module1.IsLockCreated()) {
			Module1.SetLockObject(new System.Object());
			lockRefCount = 0;
		}
		lockRefCount = lockRefCount + 1;
	}
	[SecurityCritical, DebuggerStepThrough]
	internal static void ReleaseLockRef() {
		lockRefCount = lockRefCount + (-1);
		// Only an exact hit on zero calls zg. Example: two InitLock calls followed by two TermLock
		// calls go 2, 1, 0, and zg runs once, on the second release.
		if (((System.Int32)lockRefCount == (System.Int32)0)) {
			Module1.zg();
		}
	}
	[SecurityCritical, DebuggerStepThrough]
	internal static void EnterLock() {
		// Monitor.Enter throws ArgumentNullException when zf() returns null, so this needs a
		// created lock; TryEnterLock checks that first.
		Monitor.Enter((System.Object)Module1.zf());
	}
	[SecurityCritical, DebuggerStepThrough]
	internal static void ExitLock() {
		// Monitor.Exit throws SynchronizationLockException when the calling thread does not hold
		// the monitor, so each ExitLock must follow an EnterLock on the same thread.
		Monitor.Exit((System.Object)Module1.zf());
	}
	[SecurityCritical, DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static System.Boolean TryEnterLock() {
		System.Boolean result = (System.Boolean)false;
		// Returns true only after entering, and a caller should exit only on true. When no lock
		// exists it returns false without waiting.
		if (((System.Boolean)Module1.IsLockCreated() != (System.Boolean)false)) {
			Module1.EnterLock();
			result = (System.Boolean)true;
		}
		return result;
	}
	[SecurityCritical, DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static System.Boolean TryExitLock() {
		System.Boolean result = (System.Boolean)false;
		// Checks only that the lock exists, not that this thread holds it. Calling it without a
		// matching successful TryEnterLock reaches Monitor.Exit and its exception.
		if (((System.Boolean)Module1.IsLockCreated() != (System.Boolean)false)) {
			Module1.ExitLock();
			result = (System.Boolean)true;
		}
		return result;
	}
	[SecurityCritical, DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static System.Boolean InitLock() {
		// Each call adds one reference and should be balanced by one TermLock. The return tells
		// whether a lock object is available afterwards.
		Module1.AddLockRef();
		return (System.Boolean)Module1.IsLockCreated();
	}
	[SecurityCritical, DebuggerStepThrough]
	internal static void TermLock() {
		Module1.ReleaseLockRef();
	}
	[SecurityCritical, DebuggerStepThrough]
	internal static System.Int32 _initatexit_m() {
		System.Boolean success = (System.Boolean)true;
		System.Int32 initatexit_success = (System.Int32)0;
		// The table is set up only when InitLock reports a lock; otherwise nothing is allocated
		// and 0 is returned.
		if ((System.Boolean)Module1.InitLock() == (System.Boolean)success) {
			// AllocHGlobal throws OutOfMemoryException rather than returning zero. Its 256 bytes
			// give 32 slots of 8 bytes each, the value written to wb.
			IntPtr funcPtrPtr = Marshal.AllocHGlobal(((System.Int32)256));
			// wc receives the encoded pointer and wd starts equal to it, the same arrangement
			// _initatexit_app_domain gives its begin and end fields.
			wc = (delegate*<void>*)Module1.EncodePointer(funcPtrPtr.ToPointer());
			wd = wc;
			wb = ((global::System.UInt64)32);
			initatexit_success = (System.Int32)1;
		}
		return initatexit_success;
	}
	[SecurityCritical, DebuggerStepThrough]
	internal static System.Int32 _initatexit_app_domain() {
		System.Boolean success = (System.Boolean)(System.Boolean)true;
		// Unlike _initatexit_m, this returns 1 even when InitLock reports no lock and nothing is
		// allocated.
		if ((System.Boolean)Module1.InitLock() == (System.Boolean)success) {
			IntPtr funcPtrPtr = Marshal.AllocHGlobal(((System.Int32)256));
			// Encoded with EncodePointer like the fields in _initatexit_m; begin equal to end
			// marks the table as empty.
			__onexitbegin_app_domain = (delegate*<void>*)Module1.EncodePointer(funcPtrPtr.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = ((global::System.UInt64)32);
		}
		return 1;
	}
	[DebuggerStepThrough]
	internal static global::System.ModuleHandle GetThisModuleHandle() {
		// Returns the handle of the module that defines b.ThisModule. ResolveMethodPointer
		// resolves its tokens against this module.
		return ((global::System.ModuleHandle)(typeof(global::b.ThisModule).Module.ModuleHandle));
	}
	[DebuggerStepThrough, SecurityCritical]
	internal static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken) {
		global::System.ModuleHandle moduleHandle = global::Module1.GetThisModuleHandle();
		// The pointer goes through Int64 to Int32, which keeps only the low 32 bits where the
		// token sits.
		global::System.RuntimeMethodHandle methodHandle = moduleHandle.ResolveMethodHandle(((global::System.Int32)(global::System.Int64)(void*)(methodToken)));
		IntPtr functionPointer = methodHandle.GetFunctionPointer();
		return ((delegate*<void*>)functionPointer.ToPointer());
	}
}
