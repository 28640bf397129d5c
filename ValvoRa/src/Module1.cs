/*
 * Declares the unmanaged entry points this class calls and two managed helpers that use them. The
 * declared functions come from kernel32, the C runtime, shlwapi, ole32 and valvoranative, plus
 * further externs that carry no library attribute. All of them are static and take raw pointers,
 * so callers need unsafe code and must keep strings null-terminated and buffers alive for each
 * call. InitDLL compares the requested level with the shared initLevel field and runs the
 * valvoranative setup routines in a fixed order while initLevel is below 1. It also sets three
 * shared flags and calls ConnectTermService only for level 2. GetTokenInt turns a token into an
 * integer through StripPCH and atoi.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal partial class Module1
{
	/// <summary>
	/// Like most declarations here, this one carries SuppressUnmanagedCodeSecurity, which under
	/// .NET Framework skips the per-call stack walk for unmanaged-code permission. It also carries
	/// PreserveSig, so the native return value reaches the caller as it is rather than being turned
	/// into an exception.
	/// </summary>
	[DllImport("valvoranative", CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern sbyte* GetHLRCText(ushort p0);

	/// <summary>
	/// p0 is a handle, such as one from OpenEventA or OpenMutexA, and p1 a timeout in milliseconds,
	/// with 0xFFFFFFFF waiting indefinitely. The result is 0 when the object is signalled, 0x102 on
	/// timeout, 0x80 when a mutex's owner thread ended without releasing it, and 0xFFFFFFFF on
	/// failure.
	/// </summary>
	[DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern uint WaitForSingleObject(void* p0, uint p1);

	/// <summary>
	/// Fills the structure p0 points to and returns nonzero on success; the structure's size member
	/// must hold its byte size before the call, or the call fails.
	/// </summary>
	[DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int GetVersionExA(_OSVERSIONINFOA* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern sbyte* strchr(sbyte* p0, int p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern sbyte* printWorker(_WHCONTEXT* p0, int p1, int p2);

	/// <summary>
	/// Signals the event and returns nonzero on success; a manual-reset event stays signalled until
	/// ResetEvent, while an auto-reset event releases one waiter and clears itself.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	public unsafe static extern int SetEvent(void* p0);

	/// <summary>
	/// Returns the event to non-signalled, so later waits on it block until the next SetEvent or
	/// PulseEvent; nonzero means success.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	public unsafe static extern int ResetEvent(void* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void GetNewID(sbyte* p0);

	/// <summary>
	/// Takes blocks from the malloc declared below, which comes from the same msvcrt.dll; a null
	/// pointer does nothing, and freeing one block twice is undefined.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	public unsafe static extern void free(void* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern void FreeSharedMem(void* p0, void* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* GetScrollBuffer(int p0, void** p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* GetPrintBuffer(int p0, void** p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int LinkCaller(_CALLCTL* p0, _CALLER* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern int UnlinkCaller(_CALLER* p0);

	[DllImport("valvoranative", CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern _WHCONTEXT* InitThreadHLContext(int p0);

	/// <summary>
	/// Returns the operating-system thread id, which is not the managed thread id; the id is unique
	/// only while that thread runs.
	/// </summary>
	[DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern uint GetCurrentThreadId();

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern void SetCounter(_SESSION* p0, int p1, int* p2, int p3);

	/// <summary>
	/// p0 is the requested access mask, p1 is nonzero to let child processes inherit the handle,
	/// and p2 is the null-terminated ANSI name. A null result means the object could not be opened,
	/// and because SetLastError is true the runtime saves the error code right after the call.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	public unsafe static extern void* OpenMutexA(uint p0, int p1, sbyte* p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void ErrorLogSysError2(_SESSION* p0, sbyte* p1, sbyte* p2, int p3);

	/// <summary>
	/// Same parameter order as OpenMutexA but for a named event; the handle it returns fits
	/// SetEvent, ResetEvent, PulseEvent and WaitForSingleObject.
	/// </summary>
	[DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void* OpenEventA(uint p0, int p1, sbyte* p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern void ErrorLogI(sbyte* p0, sbyte* p1, int p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern void* GetCmdParm(_CMDPARMS* p0, _CMD* p1, _CALLER* p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern int HostISession(sbyte* p0);

	/// <summary>
	/// Copies at most p2 bytes and pads a shorter source with zero bytes up to p2. When the source
	/// has p2 or more characters, no terminator is written: copying ABCDEF with p2 = 4 leaves ABCD
	/// with no terminating zero, so the caller must end the buffer.
	/// </summary>
	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern sbyte* strncpy(sbyte* p0, sbyte* p1, ulong p2);

	/// <summary>
	/// InitDLL calls this as its second setup step, right after GetRegistrySettings.
	/// </summary>
	[DllImport("valvoranative", CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern void InitTrace();

	[DllImport("valvoranative", CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int GetAppID(sbyte* p0);

	/// <summary>
	/// HLSendKey, THLSendKey, HLStartHostNotification, HLCopyStringToField, HLCopyPSToStr and
	/// HLCopyFieldToString share one shape: a pointer to a context pointer, a byte string, a ushort
	/// pointer and a ushort, with a ushort result. The double pointer lets the callee read the
	/// caller's context pointer or write a new one into it.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern ushort HLSendKey(_WHCONTEXT** p0, sbyte* p1, ushort* p2, ushort p3);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern ushort THLSendKey(_WHCONTEXT** p0, sbyte* p1, ushort* p2, ushort p3);

	/// <summary>
	/// Returns a pointer into p0 itself, just past the last path separator, so it stays valid only
	/// as long as that buffer does. For C:\dir\app.exe it points at app.exe, and for a string
	/// without a separator it returns p0.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("shlwapi.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	public unsafe static extern sbyte* PathFindFileNameA(sbyte* p0);

	/// <summary>
	/// Skips leading whitespace, reads an optional sign and decimal digits, and stops at the first
	/// other character. For example, 42abc yields 42, while a string without leading digits yields
	/// 0, so a result of 0 cannot tell a real zero from text with no number.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	public unsafe static extern int atoi(sbyte* p0);

	/// <summary>
	/// Counts milliseconds since system start and wraps to 0 after about 49.7 days. An elapsed time
	/// taken as an unsigned subtraction stays right across one wrap: 5 - 0xFFFFFFF6 gives 15.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	public unsafe static extern uint GetTickCount();

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern void ErrorLogI2(_SESSION* p0, sbyte* p1, sbyte* p2, int p3);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int ErrorLog2(_SESSION* p0, sbyte* p1, sbyte* p2);

	/// <summary>
	/// Suspends the calling thread for at least p0 milliseconds; a value of 0 gives up the rest of
	/// the current time slice.
	/// </summary>
	[DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public static extern void Sleep(uint p0);

	/// <summary>
	/// Its last four parameter types are the same as the HL call shape above once the context
	/// pointer is dereferenced.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern void TraceHLCall(int p0, sbyte* p1, ushort p2, _WHCONTEXT* p3, sbyte* p4, ushort* p5, ushort p6);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void ErrorLogT2(_SESSION* p0, sbyte* p1, sbyte* p2, sbyte* p3);

	/// <summary>
	/// Reads the thread's current Win32 error code. For declarations here marked SetLastError =
	/// true, the runtime also saves the code right after the call, where Marshal.GetLastWin32Error
	/// reads it.
	/// </summary>
	[DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public static extern uint GetLastError();

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern sbyte* GetErrorText(uint p0, sbyte* p1, uint p2);

	/// <summary>
	/// Sets the event and resets it at once. For a manual-reset event this releases every thread
	/// waiting at that moment, and for an auto-reset event at most one; a thread that starts
	/// waiting afterwards misses the pulse.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int PulseEvent(void* p0);

	/// <summary>
	/// Compares exactly p2 bytes, ignoring ASCII letter case, and returns a negative, zero or
	/// positive value. It does not stop at a zero byte, so both buffers must hold at least p2
	/// bytes.
	/// </summary>
	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int _memicmp(void* p0, void* p1, ulong p2);

	/// <summary>
	/// Lowercases the null-terminated string in place and returns the same pointer, so the buffer
	/// must be writable.
	/// </summary>
	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern sbyte* _strlwr(sbyte* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int ErrorLog(sbyte* p0, sbyte* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int GetSessionFromKey(sbyte* p0, int p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern sbyte* strstr(sbyte* p0, sbyte* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern int SetFieldMDT(_SESSION* p0, int p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern int get_fieldsWrk(_SESSION* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void AddToMessageLog(uint p0, uint p1, sbyte* p2, sbyte* p3);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern _SMAP* GetPSMapFromName(sbyte* p0, _SDEF* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern ushort HLStartHostNotification(_WHCONTEXT** p0, sbyte* p1, ushort* p2, ushort p3);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern int SquirtArea(_SESSION* p0, _SCRBUFFER* p1, byte** p2, int p3, int p4, int p5, int p6);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int ScreenToXMLText(_SESSION* p0, byte** p1, int p2, int p3);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int GenMapToJSON(_WHCONTEXT* p0, _SMAP* p1, int p2, byte* p3, sbyte* p4, int p5);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int GenMapToXML(_WHCONTEXT* p0, _SMAP* p1, int p2, byte* p3, sbyte* p4, int p5);

	/// <summary>
	/// FormatFindMapError, findScreenMap, MapFindError and FindField each have two overloads that
	/// differ only in one argument, an int or a byte string. C# picks the overload from that
	/// argument's static type, so an int expression selects the int form.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern void FormatFindMapError(sbyte* p0, _SCN* p1, int p2, sbyte* p3);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern _SMAP* findScreenMap(_SDEF* p0, int p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern _SCN* getCurrentMapScn(_WHCONTEXT* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void FormatFindMapError(sbyte* p0, _SCN* p1, sbyte* p2, sbyte* p3);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern _SMAP* findScreenMap(_SDEF* p0, sbyte* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern sbyte* ResolveMapName(_WHCONTEXT* p0, sbyte* p1, _SCN** p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern int GetFieldMapped(_WHCONTEXT* p0, _SMFIELD* p1, byte* p2, int p3, int p4);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern int SetFieldMapped(_WHCONTEXT* p0, _SMFIELD* p1, sbyte* p2, int p3);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern void MapFindError(_WHCONTEXT* p0, sbyte* p1, int p2, sbyte* p3);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern _SMFIELD* FindField(_SMAP* p0, int p1);

	/// <summary>
	/// MarshalAs U1 reads the result as a single byte, with any nonzero value becoming true,
	/// instead of the four-byte Win32 BOOL that default bool marshalling expects.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static extern bool CursorLocatedInScreen(_SCN* p0, _WHCONTEXT* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern _SCNSTATE* GetScreenState(_WHCONTEXT* p0, int p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void SetScreenState(_WHCONTEXT* p0, int p1, int p2, ushort p3);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern int FindCursorOffsets(_SCN* p0, _WHCONTEXT* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern int SetTextPadded(_SESSION* p0, sbyte* p1, sbyte p2, int p3, int p4, int p5);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern ushort HLCopyStringToField(_WHCONTEXT** p0, sbyte* p1, ushort* p2, ushort p3);

	/// <summary>
	/// Takes and returns an int: a lowercase letter in the current C locale comes back in upper
	/// case, and any other value, such as a digit, comes back unchanged.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	public unsafe static extern int toupper(int p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern ushort StripPad(sbyte** p0, int p1, sbyte p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern ushort HLCopyPSToStr(_WHCONTEXT** p0, sbyte* p1, ushort* p2, ushort p3);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern ushort HLCopyFieldToString(_WHCONTEXT** p0, sbyte* p1, ushort* p2, ushort p3);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern int PullMacro(_SESSION* p0, sbyte* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern void MapFindError(_WHCONTEXT* p0, sbyte* p1, sbyte* p2, sbyte* p3);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern _SMFIELD* FindField(_SMAP* p0, sbyte* p1);

	[DllImport("valvoranative", CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern _SCN* FindScreen(_LINKCTL* p0, sbyte* p1, int p2);

	[DllImport("valvoranative", CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern _SCN* getCurrentScn(_WHCONTEXT* p0);

	/// <summary>
	/// p0 is the code page, p1 the flags, p2 and p3 the source bytes and their count, and p4 and p5
	/// the output buffer and its size in characters. A p3 of -1 treats the source as
	/// null-terminated and counts the terminator, so abc gives 4; a p5 of 0 returns the needed size
	/// without writing.
	/// </summary>
	[DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int MultiByteToWideChar(uint p0, uint p1, sbyte* p2, int p3, char* p4, int p5);

	/// <summary>
	/// Mirrors the call above, with -1 and 0 in p3 and p5 behaving the same way. p6 names a default
	/// byte for characters that cannot be mapped and p7 receives nonzero when that byte was used;
	/// both must be null for code page 65001.
	/// </summary>
	[DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int WideCharToMultiByte(uint p0, uint p1, char* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);

	/// <summary>
	/// Returns an uninitialized block of p0 bytes, or null when the allocation fails; the free
	/// declared above releases it.
	/// </summary>
	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void* malloc(ulong p0);

	[DllImport("ole32.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void CoUninitialize();

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern int LoadGroup(sbyte* p0, _TOPDEF* p1, int p2, sbyte* p3, int p4);

	/// <summary>
	/// p0 must be null. The call returns 0 when it initialized COM on this thread, 1 when COM was
	/// already initialized there in the same apartment type, and a negative code when the thread
	/// uses a different apartment type.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[DllImport("ole32.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	public unsafe static extern int CoInitialize(void* p0);

	/// <summary>
	/// InitDLL returns this int result whenever it is called with level 2.
	/// </summary>
	[DllImport("valvoranative", CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern int ConnectTermService();

	[DllImport("valvoranative", CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void SeedSessionKey();

	[DllImport("valvoranative", CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void InitTermInfo();

	[DllImport("valvoranative", CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void InitCleanTableA();

	[DllImport("valvoranative", CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern void InitCustVTKeys();

	[DllImport("valvoranative", CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern void InitScreenDefs();

	/// <summary>
	/// First of InitDLL's setup calls, followed by InitTrace, InitScreenDefs, InitCustVTKeys,
	/// InitCleanTableA, InitTermInfo and, after the flags are set, SeedSessionKey.
	/// </summary>
	[DllImport("valvoranative", CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void GetRegistrySettings();

	/// <summary>
	/// Parses the pointer that StripPCH returns, not the original token, and the number follows
	/// atoi's rules, so text that does not start with digits gives 0.
	/// </summary>
	internal unsafe static int GetTokenInt(sbyte* token)
	{
		token = StripPCH(token);
		return atoi(token);
	}

	/// <summary>
	/// The return value is the ok variable as it stands at the end, so it can be the caller's own
	/// ok, 1 from setup, or ConnectTermService's result. Example: from initLevel 0, InitDLL(2, 0)
	/// runs all setup, sets ok to 1, replaces it with ConnectTermService's result and leaves
	/// initLevel at 2. A later InitDLL(1, 1) then returns 1 at once, without touching COM.
	/// </summary>
	internal unsafe static int InitDLL(int level, int ok)
	{
		// An ok of 0 always falls through. With initLevel already 1, InitDLL(1, 0) skips setup,
		// leaves ok at 0 and returns 0.
		if (ok != 0 && initLevel >= level)
		{
			return ok;
		}
		// COM is initialized here and released again at the end of this same call, so the native
		// setup steps run inside one balanced CoInitialize/CoUninitialize pair on the calling
		// thread, released only when CoInitialize succeeded. A change that adds an early return
		// below this line must still reach CoUninitialize.
		int coResult = CoInitialize(null);
		// Setup runs only while initLevel is below 1. Because initLevel is set to level at the
		// end, a call with level 0 leaves it at 0, and the next call runs setup again.
		if (initLevel < 1)
		{
			GetRegistrySettings();
			InitTrace();
			InitScreenDefs();
			InitCustVTKeys();
			InitCleanTableA();
			InitTermInfo();
			// These three shared flags are set only in the setup branch, to fixed values that do
			// not depend on the arguments, and before SeedSessionKey runs.
			fExtendedStart = 1;
			fExtendedKeying = 1;
			fThreadSafe = 0;
			SeedSessionKey();
			// A level-1 call that ran setup therefore returns 1, whatever ok was passed in.
			ok = 1;
		}
		// ConnectTermService runs for level 2 on every call that gets past the early return, even
		// when setup was skipped, and its result replaces the 1 set above.
		if (level == 2)
		{
			ok = ConnectTermService();
		}
		// initLevel records level whatever ok now holds, so it can move down: after InitDLL(2, 0),
		// a call to InitDLL(1, 0) sets it back to 1.
		initLevel = level;
		// The >= 0 test also counts a return of 1, meaning COM was already initialized on the
		// thread, as success, since that return also needs its own CoUninitialize.
		if (coResult >= 0) CoUninitialize();
		return ok;
	}
}
