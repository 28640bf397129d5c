/*
 * Managed wrappers around a native screen-integration library reached through Module1.
 * HostConnection holds the session settings and a native context, and HostScreen reads and drives
 * the host screen. ScreenDef, ScreenMap and MapField wrap native definition records by pointer.
 * Each wrapper starts with null native pointers and gets them through a SetContext call from the
 * object that creates it: HostScreen creates a ScreenDef, ScreenDef creates a ScreenMap, and
 * ScreenMap creates a MapField. Native return codes become SCException messages through per-class
 * HLLError helpers. The short public overloads forward to a fuller overload, filling omitted
 * arguments with -1, 0, null or false.
 */
using System;
using System.Runtime;
using System.Threading;
using Microsoft.VisualC;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ValvoRa
{
	/// <summary>
	/// Plain holder for four attribute bytes; the constructor copies each argument into the public
	/// field of the same name, with no checks.
	/// </summary>
	public class ScreenAttr
	{
		public byte originalAttr;
		public byte attrFlags;
		public byte entryFlags;
		public byte extColors;

	  public ScreenAttr(byte originalAttr, byte attrFlags, byte entryFlags, byte extColors)
		{
			this.originalAttr = originalAttr;
			this.attrFlags = attrFlags;
			this.entryFlags = entryFlags;
			this.extColors = extColors;
		}
	}

	public partial class HostScreenField
	{
		private unsafe _SCNCHAR* pScreen;
		private int screenSize;
		private int pos;
		private int fieldLength;
		private int fWraps;
		private int rAdjust;
		
		private unsafe _WHCONTEXT* pWHContext;

		public string contents
		{
			get
			{
				return value;
			}
			set
			{
				this.value = value;
			}
		}

		public int offset
		{
			// pos is kept one higher than the offset reported here, so pos 1 gives offset 0.
			get	{return (pos-1);}
		}

		public int length
		{
			get	{return fieldLength;}
			set	{fieldLength = value;}
		}

		/// <summary>
		/// Internal, so only code in this assembly creates fields; the native context starts null.
		/// </summary>
		internal unsafe HostScreenField()
		{
			this.pWHContext = null;
		}

		/// <summary>
		/// Looks up the text for native return code rc, reads it as an ANSI string and wraps it
		/// with the class and operation name. For example, when "X" gives "Screen Integration Error
		/// during HostScreenField.X (" then that text and ")". It returns the message and does not
		/// throw.
		/// </summary>
		private unsafe string HLLError(string when, ushort rc)
		{
			IntPtr errPtr = new IntPtr(Module1.GetHLRCText(rc));
			return "Screen Integration Error during HostScreenField."+when+" ("+Marshal.PtrToStringAnsi(errPtr)+")";
		}
		/// <summary>
		/// Always throws; the message names the class and the operation passed in as when.
		/// </summary>
		private void NotConnected(string when)
		{
			throw new SCException("HostScreenField."+when+": NOT connected (connection required)");
		}
	}


	public partial class HostAttribute
	{
		private unsafe _SCNCHAR* pScreen;
		private int pos;
		private int attrPos;

		private unsafe _WHCONTEXT* pWHContext;

		// Callable only from our companion dlls.
		internal unsafe HostAttribute()
		{
			this.pWHContext = null;
		}

		internal void NotConnected(string when)
		{
			throw new SCException("HostAttribute."+when+": NOT connected (connection required)");
		}
		/// <summary>
		/// Same message format as the HostScreenField version but prefixed HostAttribute; it is
		/// internal, so other classes in the assembly can build it.
		/// </summary>
		internal unsafe string HLLError(string when, ushort rc)
		{
			IntPtr errPtr = new IntPtr(Module1.GetHLRCText(rc));
			return "Screen Integration Error during HostAttribute."+ when +" ("+Marshal.PtrToStringAnsi(errPtr)+")";
		}
	}


	public partial class MapField
	{
		/// <summary>
		/// Both pointers stay null until ScreenMap.ReturnMapField passes them in through
		/// SetContext.
		/// </summary>
		private unsafe _SMFIELD* psmField;
		private unsafe _TOPDEF* topDef;

		internal unsafe MapField()
		{
			this.psmField = null;
			this.topDef = null;
		}
		/// <summary>
		/// Suppresses finalization first and then runs the finalizer directly, so the cleanup
		/// happens now and the garbage collector does not run it a second time later.
		/// </summary>
		public void ReleaseResources() {
			GC.SuppressFinalize(this);
			Finalize();
		}
	}

	public partial class ScreenMap
	{
		private unsafe _SMAP* psMap;
		private unsafe _TOPDEF* topDef;

		internal unsafe ScreenMap()
		{
			this.psMap = null;
			this.topDef = null;
		}

		/// <summary>
		/// Wraps a native field record in a new MapField and hands it both pointers through
		/// SetContext before returning it.
		/// </summary>
		internal unsafe MapField ReturnMapField(_SMFIELD* psmField, _TOPDEF* topDef)
		{
			MapField mf = new MapField();
      mf.SetContext(psmField, topDef);
			return mf;
		}
		/// <summary>
		/// Same release order as MapField.ReleaseResources: suppress, then finalize.
		/// </summary>
		public void ReleaseResources() {
			GC.SuppressFinalize(this);
			Finalize();
		}
	}
	
	public partial class ScreenDef
	{
		private unsafe _SCN* pScn;


		internal unsafe ScreenDef()
		{
			this.pScn = null;
		}

		/// <summary>
		/// Builds a ScreenMap for a native map record the same way ScreenMap.ReturnMapField builds
		/// a MapField.
		/// </summary>
		private unsafe ScreenMap ReturnScnMap(_SMAP* pMap, _TOPDEF* topDef)
		{
			ScreenMap sm = new ScreenMap();
      sm.SetContext(pMap, topDef);
			return sm;
		}
		/// <summary>
		/// Same release order as MapField.ReleaseResources.
		/// </summary>
		public void ReleaseResources() {
			GC.SuppressFinalize(this);
			Finalize();
		}
	}

	/// <summary>
	/// Wait handle whose WaitOne can skip the framework wait and call Win32 WaitForSingleObject
	/// directly on the raw handle.
	/// </summary>
	public class RawEvent : WaitHandle
	{
		/// <summary>
		/// Chooses the path in WaitOne; false, as set here, keeps the framework WaitHandle.WaitOne.
		/// </summary>
		private static bool nativeWait = false;

		public RawEvent() { }

		/// <summary>
		/// Marks the handle invalid instead of closing it, so the SafeWaitHandle will not release
		/// the underlying OS handle.
		/// </summary>
		public override void Close()
		{
			SafeWaitHandle.SetHandleAsInvalid();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override unsafe bool WaitOne(int waitMilli, [MarshalAs(UnmanagedType.U1)]bool same)
		{
			// On the native path, true means WaitForSingleObject returned 0, meaning the object
			// was signalled; a timeout or a failure gives false, and the same argument is not
			// used.
			if (nativeWait)
				return (Module1.WaitForSingleObject(SafeWaitHandle.DangerousGetHandle().ToPointer(), (uint)waitMilli) == 0);
			else
				return base.WaitOne(waitMilli, same);
		}

		/// <summary>
		/// Exposes the protected WaitHandle.InvalidHandle value so callers can compare handles
		/// against it.
		/// </summary>
		public IntPtr InvHandleValue
		{
			get { return InvalidHandle; }
		}
	}

	public partial class HostScreen
	{
		private RawEvent semScreenReady;
		private RawEvent semHostEvent;
		private Mutex semDeltaMutex;
		private Mutex semSyncMutex;
		private string recogExceptMsg;
		private bool fSessionMonitor;
		private bool fmapToXMLAsRowSet;
		private bool fMonitorIncludesRecording;
		private int [] errorOffsets;
		private int errorOffsetsCount;
		private unsafe _SCN* pStartingScn;
		private int winCodePage;
		private int PwaitErrorRow;
		private int PwaitErrorColumn;
		private int PwaitErrorOffset;
		private bool PxmlFieldCompression;
		private bool PxmlFieldRowBreak;
		private bool PxmlVerboseSchema;
		private int lastUpdate;
		private int navID;

		private int enumState;

		private unsafe _SCNCHAR* nextField;
		private unsafe _SCNCHAR* screenTop;
		private unsafe _SCNCHAR* pScreen;
		private unsafe _WHCONTEXT* pWHContext;

		/// <summary>
		/// The owning connection; getScreenDef(string) reads its appID, so it must be set before
		/// that call.
		/// </summary>
		private HostConnection pOwner;

		public List<string> getScrolledLines(int flush)
    {
      List<string> strList = new List<string>();
			strList.Add("First");
			strList.Add("Second");

      // A nonzero flush clears the scrolled lines after the list has been built.
      if (flush != 0) {
        ClearScrolledLines();
      }
      return strList;
    }


		/// <summary>
		/// Asks the native layer for the current screen of this context and wraps the result in a
		/// new ScreenDef.
		/// </summary>
		public unsafe ScreenDef getScreenDef()
		{
			return returnScreenDef(Module1.getCurrentScn(pWHContext));
		}

		public unsafe ScreenDef getScreenDef(string name)
		{
			// Don't allow customer changes to 'name', hence - marshal.
			_SCN* pScn;
			sbyte *pname;
			IntPtr nameHndl = Marshal.StringToHGlobalAnsi(name);
			pname = (sbyte*)nameHndl.ToPointer();
			pScn = Module1.FindScreen(null, pname, pOwner.appID);
			// The unmanaged copy is freed right after FindScreen returns and before the result is
			// tested, so it is released on both the found and the not-found paths.
			Marshal.FreeHGlobal(nameHndl);
			if (pScn == null)
				throw new SCException("HostScreen.getScreenDef: the screen named "+name+" NOT found in active Screen Definitions");
			else
				return returnScreenDef(pScn);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool putCommand(string command, int maxTime)
		{
			// maxTime and a third argument of 0 are handed on to the full overload.
			return putCommand(command, maxTime, 0);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool putCommand(string command)
		{
			// -1 fills the omitted maxTime, as in the other waiting overloads.
			return putCommand(command, -1, 0);
		}

		public void setText(int offset, string value) {
			// Writes the whole string: its own length is passed as the count, with false for the
			// last flag.
			setText(offset, value, value.Length, false);
		}
		public void setTimeout(int milliseconds) {
			setTimeout(milliseconds, false);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool waitForUpdate(int maxTime) {
			// -1 fills each omitted argument.
			return waitForUpdate(maxTime, -1);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool waitForUpdate() {
			return waitForUpdate(-1, -1);
		}

		public int waitForScreen(int[] screenIDs) {
			// null fills the third argument; screenIDs is passed on unchanged.
			return waitForScreen(screenIDs, -1, null); // pass array
		}

		public int waitForScreen(int[] screenIDs, int timeOut) {
			return waitForScreen(screenIDs, timeOut, null); // pass array
		}

		public int waitForScreen(int screenID) {
			return waitForScreen(screenID, -1);
		}

		public int waitForScreen(int screenID, int timeOut) {
			// A single ID is wrapped in a one-element array, so every int overload ends in the
			// same array-based waitForScreen.
			int[] IDsArray = new int[1];
			IDsArray[0] = screenID;

			return waitForScreen(IDsArray, timeOut, null); // pass array
		}

		/// <summary>
		/// The string form takes the names in one string and returns a string; -1 fills the omitted
		/// timeout.
		/// </summary>
		public string waitForScreen(string screenNames) {
			return waitForScreen(screenNames, -1);
		}


		public void mappedSet(int fieldIndex, string value) {
			// The set and get overloads without a row number all use row 0.
			mappedRowSet(fieldIndex, 0, value);
		}

		public void mappedSet(string fieldName, string value) {
			mappedRowSet(fieldName, 0, value);
		}

		public string mappedGet(int fieldIndex) {
			return mappedRowGet(fieldIndex, 0);
		}

		public string mappedGet(string fieldName) {
			return mappedRowGet(fieldName, 0);
		}

		/// <summary>
		/// 0 fills the second argument here and in the other map export overloads.
		/// </summary>
		public string mapToXML(int mapIndex) {
			return mapToXML(mapIndex, 0);
		}

		public string mapToXML(string mapName) {
			return mapToXML(mapName, 0);
		}

    public string mapToJSON(int mapIndex)
    {
      return mapToJSON(mapIndex, 0);
    }

    public string mapToJSON(string mapName)
    {
      return mapToJSON(mapName, 0);
    }

    [return: MarshalAs(UnmanagedType.U1)]
		public bool waitForCursor(int row, int column) {
			// -1 fills the omitted time limit, here and in putWithWait.
			return waitForCursor(row, column, -1);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool putWithWait(string keys, int targetRow, int targetColumn) {
			return putWithWait(keys, targetRow, targetColumn, -1);
		}

		public HostConnection hostConnection
		{
			get{return pOwner;}
		}

		public string name
		{
			// Worked out by getScreenName on every read, not cached.
			get {return getScreenName();}
		}

		public bool mapToXMLAsRowSet
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return fmapToXMLAsRowSet; }
			[param: MarshalAs(UnmanagedType.U1)]
			set { fmapToXMLAsRowSet = value; }
		}

		public string waitForUpdateFlag
		{
			get
			{
				int updated = lastUpdate;
				// Values 0 to 4 map to fixed words; any other value, for example 5 or -1, falls
				// through to "unknown!".
				switch (updated) {
				case 0: // WFU_NONE:
					return "none";
				case 1: // WFU_TIMEOUT:
					return "timeout";
				case 2: // WFU_CHANGED:
					return "changed";
				case 3: // WFU_ECHO:
					return "echo";
				case 4: // WFU_CANCELLED:
					return "cancelled";
				}
				return "unknown!";
			}
		}
		
		public bool xmlFieldCompression
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return PxmlFieldCompression; }
			[param: MarshalAs(UnmanagedType.U1)]
			set { PxmlFieldCompression = value; }
		}

		public bool xmlFieldRowBreak
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return PxmlFieldRowBreak; }
			[param: MarshalAs(UnmanagedType.U1)]
			set { PxmlFieldRowBreak = value; }
		}

		public int waitErrorRow
		{
			get	{return PwaitErrorRow;}
		}

		public int waitErrorColumn
		{
			get { return PwaitErrorColumn; }
		}




		/// <summary>
		/// Every ScreenDef that HostScreen hands out passes through here, so its native screen
		/// pointer is set through SetContext before the caller sees it.
		/// </summary>
		private unsafe ScreenDef returnScreenDef(_SCN* pScn)
		{
			ScreenDef sd = new ScreenDef();
      sd.SetContext(pScn);
			return sd;
		}

    /// <summary>
    /// Pause with both flags false.
    /// </summary>
    private int ScreenPause(int milliSeconds) { return ScreenPause(milliSeconds, false, false); }

		private unsafe string HLLError(string when, ushort rc)
		{
			IntPtr errPtr = new IntPtr(Module1.GetHLRCText(rc));
			return "Screen Integration Error during HostScreen."+ when +" ("+Marshal.PtrToStringAnsi(errPtr)+")";
		}
		/// <summary>
		/// Always throws with the text that HLLError builds.
		/// </summary>
		private void HLLExcept(string when, ushort rc)
		{
			throw new SCException(HLLError(when, rc));
		}
		private void NotConnected(string when)
		{
			throw new SCException("HostScreen."+when+": NOT connected (connection required)");
		}

	}

  public partial class XferInfo
  {
    // Xfer status management
    private unsafe _WHCONTEXT* pWHContext;
    private HostConnection pOwner;

    /// <summary>
    /// Maps a native status code to XferStatus. When xferType is none (0), the status is ignored
    /// and none is returned. Otherwise codes 0 to 8 map in order onto the enum, and any other code
    /// also gives none. For example, status 7 with xferType 1 gives receiveFinishedOK.
    /// </summary>
    public static XferStatus GetXferStatus(int status, int xferType)
    {
      if (xferType == (int)XferType.none)
        return XferStatus.none;
      switch (status)
      {
        case 0: return XferStatus.none;
        case 1: return XferStatus.sendStarted;
        case 2: return XferStatus.sendActive;
        case 3: return XferStatus.sendFinishedOK;
        case 4: return XferStatus.sendFinishedError;
        case 5: return XferStatus.receiveStarted;
        case 6: return XferStatus.receiveActive;
        case 7: return XferStatus.receiveFinishedOK;
        case 8: return XferStatus.receiveFinishedError;
        default: return XferStatus.none;
      }
    }

    // Internal constructor only - prevents abuse.
    internal unsafe XferInfo()
    {
      this.pWHContext = null;
    }

    /// <summary>
    /// Stores the native context and the owning connection; the internal constructor leaves the
    /// context null until this is called.
    /// </summary>
    internal unsafe void SetContext(_WHCONTEXT* pWHContextIn, HostConnection pOwnerIn)
    {
      pWHContext = pWHContextIn;
      pOwner = pOwnerIn;
    }
  }

  public partial class HostConnection
  {
    /// <summary>
    /// Shared with ScreenDefControl. Each static constructor, and CheckSIA, reads it to pick the
    /// second InitDLL argument and then overwrites it with the outcome.
    /// </summary>
    public static bool versionOK;
    /// <summary>
    /// Read by HostScreen.getScreenDef(string) when it looks up a screen by name.
    /// </summary>
    public int appID;

    private bool staticOK;

    private bool originalTraceSetting;
    private bool recordingSet;

    private RawEvent semScreenReady;
    private RawEvent semHostEvent;
    private Mutex semDeltaMutex;
    private Mutex semSyncMutex;

    private unsafe _CALLER * pCaller;
    private bool fSessionMonitor;
    private bool fPrintMonitor;
    private bool fSessionSendOnly;
    private bool fSessionEntry;

    private unsafe _WHCONTEXT* pWHContext;

    private int MyConnectRetries;
    private string MySessionKey;
    private int MySessionPort;
    private string MySessionHost;
    private string MyLicensedUser;
    private string MySessionOptions;
    private string MySessionSSHUser;
    private string MySessionSSHPW;
    private string MySessionSSHKey;
    private string MySessionPassPhrase;
    private string MyHostName;
    private string MySessionType;
    private string MySessionUserLocation;
    private string MyPool;
    private int MyConnectRetryDelay;


    private bool fBlockConnect;
    private bool fHLTracing;
    private bool EABActive;

    private int navID;
    private sbyte _unknownChar;

    /// <summary>
    /// Runs once, before the class is first used. If versionOK is already true, for instance
    /// because ScreenDefControl's static constructor ran first and succeeded, InitDLL is called
    /// with 2 and 1; otherwise with 2 and 0. versionOK ends true only when InitDLL returns 1.
    /// </summary>
    static HostConnection()
    {
      if (versionOK)
        if (Module1.InitDLL(2,1) == 1)
          versionOK = true;
        else
          versionOK = false;
      else
        if (Module1.InitDLL(2,0) == 1)
          versionOK = true;
        else
          versionOK = false;
      
    }

		[return: MarshalAs(UnmanagedType.U1)]
		public bool setSSHUser(string UserID)
		{
			// null fills the second argument, as in setSSHKey.
			return setSSHUser(UserID, null);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool setSSHKey(string key)
		{
			return setSSHKey(key, null);
		}

		public int poolGetActiveCount()
		{
			// The pool calls without a name act on the pool held in sessionPool, which is null if
			// it was never set.
			return poolGetActiveCount(MyPool);
		}

		public int poolGetAllocCount()
		{
			return poolGetAllocCount(MyPool);
		}

		public int poolGetMaxCount()
		{
			return poolGetMaxCount(MyPool);
		}

		public void poolSetMaxCount(int newVal)
		{
			poolSetMaxCount(MyPool, newVal);
		}

		public int connectRetryDelay
		{
			get {return MyConnectRetryDelay;}
			set	{MyConnectRetryDelay = value;}
		}

		public string sessionPool
		{
			get	{return MyPool;}
			set	{MyPool = value;}
		}

		public string sessionKey
		{
			get	{return MySessionKey;}
			set	{MySessionKey = value;}
		}

		/// <summary>
		/// The public name fieldAttributes reads and writes the EABActive flag.
		/// </summary>
		public bool fieldAttributes
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get	{return EABActive;}
			[param: MarshalAs(UnmanagedType.U1)]
			set	{EABActive = value; 	}
		}

		public int navid
		{
			get {return navID;}
		}

		public string sessionHost
		{
			get	{return MySessionHost;}
			set	{MySessionHost = value;}
		}

		public string sessionLicensedUser
		{
			get	{return MyLicensedUser;}
			set	{MyLicensedUser = value;}
		}

		public int sessionPort
		{
			get	{return MySessionPort;}
			set	{MySessionPort = value;}
		}

		public string sessionType
		{
			get	{return MySessionType;}
			set	{MySessionType = value;}
		}

		/// <summary>
		/// Write-only: the string is converted to ANSI and only its first byte is kept, so "?x"
		/// stores the byte for '?'. The temporary unmanaged copy is freed before the setter
		/// returns.
		/// </summary>
		public unsafe string unknownChar
		{
			set
			{
				sbyte * junk;
				IntPtr junkHndl = Marshal.StringToHGlobalAnsi(value);
				junk = (sbyte*)junkHndl.ToPointer();
				this._unknownChar = *junk;
				Marshal.FreeHGlobal(junkHndl);
			}
		}

		public bool traceActive
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get {return fHLTracing;}
		}

		public string hostName
		{
			get	{return MyHostName;}
			set	{MyHostName = value;}
		}

		public string sessionOptions
		{
			get	{return MySessionOptions;}
			set	{MySessionOptions = value;}
		}

		public bool sessionMonitor
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get	{return fSessionMonitor;}
			[param: MarshalAs(UnmanagedType.U1)]
			set	{fSessionMonitor = value;}
		}

		public int connectRetries
		{
			get	{return MyConnectRetries;}
			set	{MyConnectRetries = value;}
		}

		/// <summary>
		/// Re-initialises the native library only while Module1.pSIA is null, using the same
		/// versionOK rule as the static constructor; otherwise it does nothing.
		/// </summary>
		private static unsafe void CheckSIA()
		{
			if (Module1.pSIA == null)
			{
				if (versionOK)
					if (Module1.InitDLL(2,1) == 1)
						versionOK = true;
					else
						versionOK = false;
				else
					if (Module1.InitDLL(2,0) == 1)
						versionOK = true;
					else
						versionOK = false;
			}
		}
		private void NotConnected(string when)
		{
			throw new SCException("HostConnection."+when+": NOT connected (connection required)");
		}
		private unsafe string HLLError(string when, ushort rc)
		{
			IntPtr errPtr = new IntPtr(Module1.GetHLRCText(rc));
			return "Screen Integration Error during HostConnection."+when+" ("+Marshal.PtrToStringAnsi(errPtr)+")";
		}
		/// <summary>
		/// Always throws an SCException that carries the HLLError text.
		/// </summary>
		private void HLLExcept(string when, ushort rc) {
			throw new SCException(HLLError(when, rc));
		}

		/// <summary>
		/// Same suppress-then-finalize order as the other ReleaseResources methods.
		/// </summary>
		public void ReleaseResources() {
			GC.SuppressFinalize(this);
			Finalize();
		}
	}

	public partial class ScreenDefControl {
		// to enforce application startup call per static configure api...
		public static bool sdefInitialized = false;
		/// <summary>
		/// Copied from sdefInitialized in the instance constructor. The static constructor sets
		/// sdefInitialized to true before any instance exists, whatever InitDLL returned, so this
		/// is true unless other code has cleared that public field.
		/// </summary>
		public bool staticCheck;

    private string lastParseError;

    /// <summary>
    /// Same versionOK rule as HostConnection's static constructor, but with 1 as the first InitDLL
    /// argument. Whichever of the two static constructors runs second sees the first one's outcome
    /// in versionOK.
    /// </summary>
    static ScreenDefControl()
    {
      if (HostConnection.versionOK)
        if (Module1.InitDLL(1,1) == 1)
          HostConnection.versionOK = true;
        else
          HostConnection.versionOK = false;
      else
        if (Module1.InitDLL(1,0) == 1)
          HostConnection.versionOK = true;
        else
          HostConnection.versionOK = false;

      sdefInitialized = true;
    }

    public ScreenDefControl()
    {
      staticCheck = sdefInitialized;
      lastParseError = null;
    }

		/// <summary>
		/// false fills the third load argument.
		/// </summary>
		public void load(string fileName, [MarshalAs(UnmanagedType.U1)]bool monitorChanges) {
			load(fileName, monitorChanges, false);
		}

		public void load(string fileName) {
			load(fileName, true); // default to monitoring on
		}
  }

  /// <summary>
  /// Exception type thrown by the NotConnected and HLLExcept helpers in this file.
  /// </summary>
  [Serializable]
  public class SCException : ApplicationException
  {
    public SCException(): base() {}
    public SCException(string message): base(message){}
    public SCException(string message, Exception innerException):base(message, innerException){}
  }

  /// <summary>
  /// Recognition failure that can carry a screen list and the active screen; both fields stay null
  /// unless the three-string constructor is used.
  /// </summary>
  [Serializable]
  public  class SCRecogException : SCException
  {
    public string screenList;
    public string activeScreen;

    public SCRecogException():base()
    {
			screenList = null;
			activeScreen = null;
    }

    public SCRecogException(string message):base(message)
    {
			screenList = null;
			activeScreen = null;
    }

		public SCRecogException(string message, SCException innerException) : base(message, innerException)
		{
			screenList = null;
			activeScreen = null;
		}

		public SCRecogException(string message, string screenList, string activeScreen) : base(message)
		{
			this.screenList = screenList;
			this.activeScreen = activeScreen;
		}
  }

	/// <summary>
	/// Bit flags: each named member from MACROS (1) up to fvstUNIVSCREEN (128) is its own bit, so
	/// they combine with |; for example, PRINTING | MACROS is 17. ServerExtensions is another name
	/// for SERVEXT (32), not a new bit.
	/// </summary>
	[Flags]
	public enum FVTermFeatures
	{
		MULTIPROT = 64,
		SERVEXT = 32,
		PRINTING = 16,
		JSAPI = 8,
		FILEXFER = 4,
		MSOFFICE = 2,
		MACROS = 1,
		ServerExtensions = SERVEXT,
		fvstUNIVSCREEN = 128
	}

  /// <summary>
  /// Values 0, 1 and 2 in order; GetXferStatus tests only for none.
  /// </summary>
  public enum XferType {none=0, ind3270, wintegrate}

  /// <summary>
  /// The main states run from 0 to 8 in the order GetXferStatus maps them. The extra names reuse
  /// those values, for example Sent equals sendFinishedOK (3), so comparisons treat them as the
  /// same state and ToString may print either name.
  /// </summary>
  public enum XferStatus {none=0, sendStarted, sendActive, sendFinishedOK, sendFinishedError,
                          receiveStarted, receiveActive, receiveFinishedOK, receiveFinishedError,
                          // the names other parts use for the same states
                          fvxferNone = none, xferInactive = none, fvxferBusy = sendStarted, fvxferSending = sendActive,
                          Sent = sendFinishedOK, fvxferConfirm = receiveStarted, fvxferReceiving = receiveActive}
}

namespace b
{
	using Microsoft.VisualC;
	using System;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Opaque 8-byte value held in a single long; it has no members for managed code to read.
	/// </summary>
	[MiscellaneousBits(64), DebugInfoInPDB, NativeCppClass, StructLayout(LayoutKind.Sequential, Size=8)]
	internal struct LanguageSupport
	{
		private long storage;
	}
}
