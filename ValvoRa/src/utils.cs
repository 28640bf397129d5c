/*
 * Declares opaque value types that represent native structures. Each has an exact byte size set
 * through StructLayout and a single private int, long or short field, so managed code can hold
 * pointers to these types or reserve their space but cannot read their members. HostConnection,
 * HostScreen and the other wrappers keep pointers such as _WHCONTEXT*, _SCN*, _SMAP*, _SMFIELD*,
 * _TOPDEF* and _CALLER*, and pass them to Module1 calls.
 */
using Microsoft.VisualC;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// The Size value fixes the full byte length; the storage field only gives the type a member, and
/// the rest of the space has no managed name.
/// </summary>
[MiscellaneousBits(65), DebugInfoInPDB, NativeCppClass, StructLayout(LayoutKind.Sequential, Size=56)]
internal struct _CALLCTL
{
	private long storage;
}

[MiscellaneousBits(65), DebugInfoInPDB, NativeCppClass, StructLayout(LayoutKind.Sequential, Size=56)]
internal struct _CALLER
{
	private long storage;
}


[MiscellaneousBits(65), NativeCppClass, DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size=308), UnsafeValueType]
internal struct _CMD
{
	private int storage;
}

/// <summary>
/// UnsafeValueType marks a type that holds a fixed unmanaged buffer that could be overrun, so the
/// runtime adds stack checks around locals of this 50040-byte type.
/// </summary>
[MiscellaneousBits(65), NativeCppClass, DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size=50040), UnsafeValueType]
internal struct _CMDPARMS
{
	private long storage;
}


[MiscellaneousBits(65), NativeCppClass, DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size=16)]
internal struct _EXCEPTION_POINTERS
{
	private long storage;
}

[MiscellaneousBits(65), NativeCppClass, DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size=24)]
internal struct _LINKCTL
{
	private long storage;
}



[MiscellaneousBits(65), NativeCppClass, DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size=148), UnsafeValueType]
internal struct _OSVERSIONINFOA
{
	private int storage;
}

[MiscellaneousBits(65), NativeCppClass, DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size=48), UnsafeValueType]
internal struct _POOL
{
	private int storage;
}


[MiscellaneousBits(65), NativeCppClass, DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size=264), UnsafeValueType]
internal struct _RESP
{
	private int storage;
}

[MiscellaneousBits(65), NativeCppClass, DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size=192), UnsafeValueType]
internal struct _SCN
{
	private long storage;
}

/// <summary>
/// Declared as 4 bytes while its only field is a 2-byte short; the layout Size, not the field, sets
/// its size.
/// </summary>
[MiscellaneousBits(65), NativeCppClass, DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size=4)]
internal struct _SCNSTATE
{
	private short storage;
}

[MiscellaneousBits(65), NativeCppClass, DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size=16)]
internal struct _SCRBUFFER
{
	private int storage;
}

[MiscellaneousBits(65), NativeCppClass, DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size=112)]
internal struct _SDEF
{
	private long storage;
}

[MiscellaneousBits(65), NativeCppClass, DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size=101928), UnsafeValueType]
internal struct _SESSION
{
	private long storage;
}

/// <summary>
/// The largest of these types, at 154168 bytes.
/// </summary>
[MiscellaneousBits(65), NativeCppClass, DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size=154168), UnsafeValueType]
internal struct _SIA
{
	private long storage;
}

[MiscellaneousBits(65), NativeCppClass, DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size=64), UnsafeValueType]
internal struct _SMAP
{
	private long storage;
}

[MiscellaneousBits(65), NativeCppClass, DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size=40), UnsafeValueType]
internal struct _SMFIELD
{
	private long storage;
}

[MiscellaneousBits(65), NativeCppClass, DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size=4244), UnsafeValueType]
internal struct _SSHPARMS
{
	private int storage;
}

[MiscellaneousBits(65), UnsafeValueType, NativeCppClass, StructLayout(LayoutKind.Sequential, Size=168), DebugInfoInPDB]
internal struct _TOPDEF
{
	private long storage;
}

/// <summary>
/// Context type that HostScreenField, HostAttribute, HostScreen, XferInfo and HostConnection each
/// keep a pointer to.
/// </summary>
[MiscellaneousBits(65), NativeCppClass, DebugInfoInPDB, UnsafeValueType, StructLayout(LayoutKind.Sequential, Size=448)]
internal struct _WHCONTEXT
{
	private long storage;
}

[MiscellaneousBits(65), NativeCppClass, DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size=312), UnsafeValueType]
internal struct _XF3270_CONTROL
{
	private long storage;
}

/// <summary>
/// Another 8-byte opaque value, the same size as LanguageSupport.
/// </summary>
[MiscellaneousBits(65), NativeCppClass, DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size=8)]
internal struct NativeValueBlock
{
	private long storage;
}
