using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using System.Threading;
using Microsoft.Win32;
using System.Configuration;
using System.Collections.Specialized;
using System.Runtime.Serialization.Json;

using ValvoRa;

namespace Privitec.JalleBex
{
	/// <summary>
	/// Loads the screen definition files named in the web configuration
	/// and resolves screen field names and values from them
	/// </summary>	
	public class SCDispatcher
	{
		const int timeout = 10000;

		public static bool loaded = false;
		public static int loadedCount = 0;
		public static bool webSocketsAvailable = false;

		public static string appName, startApp, logFolder;

		private static Dictionary<string, Dictionary<int, string>> FieldMaster;
		private static ReaderWriterLock rwlField = null;
		private static Dictionary<string, Dictionary<string, MapField>> FieldMapMaster;
		private static ReaderWriterLock rwlMap = null;

		public static double GetIISVersion(HttpRequest request)
		{
			string svrSftw = request.ServerVariables["SERVER_SOFTWARE"];
			string[] elements = svrSftw.Split('/'); 
			double IISVersion = 6.0;
			double.TryParse(elements[1],out IISVersion);
			return (IISVersion);
		}
			
		static SCDispatcher()
		{
			// force instantiation of connection and getting definition files 
			rwlField = new ReaderWriterLock();
			try {
				rwlField.AcquireWriterLock(timeout);
				rwlMap = new ReaderWriterLock();
				LoadDefinitionFiles();
				FieldMaster = new Dictionary<string, Dictionary<int, string>>();
				FieldMapMaster = new Dictionary<string, Dictionary<string, MapField>>();
			}
			finally {
				if (rwlField.IsWriterLockHeld) rwlField.ReleaseReaderLock();
			}
		}
		
		/// <summary>
		/// Extended Data API - retrieves value for a given field, initializing structures as required
		/// Exceptions are thrown as needed
		/// </summary>
		public static string GetFieldValue(HostScreen oScreen, string fieldName)
		{
			return (GetFieldValue(oScreen, null, fieldName, 0));
		}

		/// <summary>
		/// Extended Data API - retrieves value for a given field, initializing structures as required
		/// Exceptions are thrown as needed
		/// </summary>
		public static string GetFieldValue(HostScreen oScreen, string mapName, string fieldName, int rowIndex)
		{
			bool subMap = false;
			string scrnName = oScreen.getScreenName();

			if (scrnName == "default")
				return (null);

			if (mapName != null && mapName != "default") {
				scrnName += "." + mapName;
				subMap = true;
			}
			MapField fieldMap = null;
			try {
				rwlMap.AcquireReaderLock(timeout);
				// make sure a dictionary exists for the specified screen
				Dictionary<string, MapField> scrnMap = null;
				if (!FieldMapMaster.TryGetValue(scrnName, out scrnMap)) {
					LockCookie lc = rwlMap.UpgradeToWriterLock(timeout);
					try {
						scrnMap = new Dictionary<string, MapField>();
						FieldMapMaster.Add(scrnName, scrnMap);
					}
					finally {
						rwlMap.DowngradeFromWriterLock(ref lc);
					}
				}
				// see if the field is known
				if (!scrnMap.TryGetValue(fieldName, out fieldMap)) {
					LockCookie lc = rwlMap.UpgradeToWriterLock(timeout);
					try {
						try {
							ScreenDef scrnDfn = oScreen.getScreenDef();
							ScreenMap fieldScrnMap = scrnDfn.getScreenMap(subMap ? mapName : "default");
							fieldMap = fieldScrnMap.getMapField(fieldName);
							scrnMap.Add(fieldName, fieldMap);
						}
						catch (Exception) {
							return (null);	// bad screen map or unknown field
						}
					}
					finally {
						rwlMap.DowngradeFromWriterLock(ref lc);
					}
				}
				return oScreen.getText(fieldMap.row, fieldMap.column, fieldMap.length);
			}
			catch (SystemException) {
				return null;
			}
			finally {
				rwlMap.ReleaseReaderLock();
			}
		}

		public static string GetFieldName(HostScreen oScreen, int offset, out int multiRowIndex)
		{
			return GetFieldName(oScreen, offset / oScreen.screenColSize + 1, offset % oScreen.screenColSize + 1, out multiRowIndex);
		}

		/// <summary>
		/// returns field/value name at specified location
		/// if name isn't known, returns name like "screen.unmapped[row,column]"
		/// if exception occurs returns "unknown(Excpt)" regardless of location
		/// does not throw an exception
		/// </summary>		
		public static string GetFieldName(HostScreen oScreen, int row, int column, out int multiRowIndex)
		{
			string fieldName = "unmapped";
			multiRowIndex = 0;

			// locate screen/row element in dictionary
			try {
				ScreenDef scrnDfn = oScreen.getScreenDef();
				if (scrnDfn == null)
					return ("unknown(nodef)");
				rwlField.AcquireReaderLock(timeout);
				int offset = row * 132 + column;
				Dictionary<int, string> lu = null;
				while (true) {
					if (FieldMaster.TryGetValue(scrnDfn.fullName, out lu)) {
						if (lu.TryGetValue(offset, out fieldName)) {
							if (fieldName[0] == '_') {	// must be multirow
								string[] parts = fieldName.Split('_');
								int origRow = int.Parse(parts[1]);
								multiRowIndex = row - origRow;
								return (parts[2]);
							}
							else
								return (fieldName);
						}
						else {
							LockCookie lc = rwlField.UpgradeToWriterLock(timeout);
							try {
								// unknown, look for screen map and associated field
								for (int mapIndx = 0; mapIndx < scrnDfn.mapCount; mapIndx++) {
									ScreenMap subMap = scrnDfn.getScreenMap(mapIndx);
									MapField mapField = null;
									for (int fldIndx = 0; fldIndx < subMap.fieldCount; fldIndx++) {
										MapField pMapField = subMap.getMapField(fldIndx);
										if (pMapField.column == column) {
											// simple check first
											if (pMapField.row == row) {
												mapField = pMapField;
												break;
											}
											// if multirow screen map, check match
											if (subMap.multiRow) {
												if (pMapField.row < row && pMapField.row + subMap.numRows > row) {
													mapField = pMapField;
													break;
												}
											}
										}
									}
									// found a match
									if (mapField != null) {
										fieldName = subMap.name == "default"
											  ? scrnDfn.fullName
											  : scrnDfn.fullName + "." + subMap.name;
										fieldName += "." + mapField.name;
										if (!oScreen.getAttribute(row, column).visible)
											fieldName = "!" + fieldName;	// indicate this is a secure field
										// for mutlirow, store row index and original row in table
										if (subMap.multiRow) {
											multiRowIndex = row - mapField.row;
											lu[offset] = "_" + mapField.row.ToString() + "_" + fieldName;
										}
										else
											lu[offset] = fieldName;
										return (fieldName);
									}
								}
								fieldName = scrnDfn.fullName + ".unmapped[" + row.ToString() + "," + column.ToString() + "]";
								lu[offset] = fieldName;
								return (fieldName);
							}
							finally {
								rwlField.DowngradeFromWriterLock(ref lc);
							}
						}
					}
					LockCookie lc1 = rwlField.UpgradeToWriterLock(timeout);
					try {
						FieldMaster[scrnDfn.fullName] = new Dictionary<int, string>();
					}
					finally {
						rwlField.DowngradeFromWriterLock(ref lc1);
					}
				}
			}
			catch (SystemException) {	// catches exceptions from Find and getScreenDef
				fieldName = "unknown(Excpt)";
			}
			finally {
				if (rwlField.IsReaderLockHeld)
					rwlField.ReleaseReaderLock();
			}
			return (fieldName);
		}


		/// <summary>
		/// Load definition files specified in the web configuration
		/// </summary>
		public static void LoadDefinitionFiles()
		{
			string applName = "nothing";
			string applKey = "nokey";
			HostConnection oConn = null;
			ScreenDefControl DefCtl = null;
			try {
				oConn = new HostConnection();
				if (loaded)
					return;
				startApp = null;
				DefCtl = new ScreenDefControl();
				loaded = true;
				loadedCount = 0;
				NameValueCollection applSettings = ConfigurationManager.AppSettings;
				for (int ix = 0; ix < applSettings.Count; ix++) {
					applKey = applSettings.GetKey(ix);
					if (applKey.StartsWith("Application")) {
						applName = applSettings.Get(ix);
						string[] defs = applName.Split(new char[] { ';' });
						// application .config entries are of form <interpreter-appl>;<definition-file>
						appName = defs[0];
						DefCtl.load(defs[1]);
						oConn.logText("Dispatcher", "For FVTerm application '" + defs[0] + "' loaded definition file '" + defs[1] + "'");
						loadedCount++;
					}
					else if (applKey.ToLower().Equals("startapp") == true) {
						startApp = applSettings.Get(ix);
						oConn.logText("Dispatcher", "For FVTerm, StartApp='" + startApp + "'");
					}
					else if (applKey.ToLower().Equals("loggingfolder") == true) {
						logFolder = applSettings.Get(ix);
						oConn.logText("LogFolder", "For FVTerm, logging Folder='" + logFolder + "'");
					}
					else if (applKey.ToLower().Equals("loggingdefinition") == true) {
						string logDef = applSettings.Get(ix);
						oConn.logText("LogDefinition", "For FVTerm, logging definition='" + logDef + "'");
						if (DefCtl.getScreenDef(logDef) == null)
							DefCtl.load(logDef);
					}
				}
			}
			catch (Exception ex) {
				oConn = new HostConnection();
				oConn.logText("Dispatcher", "Exception working on key:\"" + applKey + "\", value:\"" + applName + "\": " + ex.ToString());
			}

		}

		public static string GetActiveScreenName(HostConnection oConn, HostScreen oScreen,out string screenName) {
			if (loadedCount != 0 && oConn.appID != 0) {
				ScreenDef scrnDef = oScreen.getScreenDef();
				// wait for application to establish screen
				if (!scrnDef.treatAsDefault) {
					string curScrnName = oScreen.waitForScreen("*", -1);
					if (curScrnName != scrnDef.fullName)
						scrnDef = oScreen.getScreenDef();
				}
				// underscore names for JS
				screenName = scrnDef.fullName.Replace('.', '_');
				oConn.logText("SCDispatcher", "AppID=" + oConn.appID.ToString() + "; GetActiveScreenName=" + screenName + " treatAsDefault=" + scrnDef.treatAsDefault);
				return (scrnDef.treatAsDefault ? "default" : screenName);
			}
			else {	// default application/screen
				oConn.logText("GetActiveScreen", "Application " + oConn.application + ", not loaded, screen=default");
				screenName = "default";
				return ("default");
			}
		}
	}
}
