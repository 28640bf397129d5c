using Microsoft.VisualC;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

/// <summary>
/// One character cell of the native screen buffer; opaque like the types in utils.cs.
/// </summary>
[MiscellaneousBits(65), DebugInfoInPDB, NativeCppClass, StructLayout(LayoutKind.Sequential, Size=4)]
internal struct _SCNCHAR
{
	private int storage;
}

/// <summary>
/// The native globals and helpers the managed half reaches; they come from the native stand-in
/// (stubs/ValvoRaNative, libvalvoranative.so beside ValvoRa.dll).
/// </summary>
internal partial class Module1
{
	// Engine start-up state kept by InitDLL.
	internal static int initLevel;
	internal static int fExtendedStart;
	internal static int fExtendedKeying;
	internal static int fThreadSafe;

	/// <summary>
	/// The shared information area; null until ConnectTermService has set it up.
	/// </summary>
	internal unsafe static _SIA* pSIA
	{
		get { return (_SIA*)GetSIA(); }
	}

	[DllImport("valvoranative", CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* GetSIA();

	[DllImport("valvoranative", CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern sbyte* StripPCH(sbyte* p0);

	[DllImport("valvoranative", CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern _SCN* AddScreenDef(sbyte* app, sbyte* name, int appID);

	[DllImport("valvoranative", CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern sbyte* ScnFullName(_SCN* p0);

	[DllImport("valvoranative", CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int ScnTreatAsDefault(_SCN* p0);

	[DllImport("valvoranative", CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void SetCurrentScn(_WHCONTEXT* p0, _SCN* p1);

	[DllImport("valvoranative", CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void FreeHLContext(_WHCONTEXT* p0);
}
