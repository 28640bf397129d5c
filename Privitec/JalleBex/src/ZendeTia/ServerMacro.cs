/*
 * Runs server-side macros that stop to ask a browser client for input, files or output. Most
 * request methods write their request as JSON into a jsonFor* property and call
 * host.MakeClientRequest with a request type and timeout. They then return the rcFor* code that
 * the matching *Response method sets from the client's HTTP reply, and a false return from
 * MakeClientRequest becomes timedOut. start drives a run: it marks the macro running, calls the
 * overridable run, reports exceptions to the client and hands the result to host.EndMacro.
 * MapFilePath turns a path into a local file, fetching it from the client when needed and
 * remembering it in trackedFiles, whose MacroFileTracker entries tell whether the local copy has
 * been written since.
 */
using Privitec.JalleBex;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;


namespace ZendeTia
{
    /// <summary>
    /// Pairs a screen row and column with a text; runFromScreen returns a list of these, which is
    /// null in the base class.
    /// </summary>
    public struct Recog
    {
        public int row;
        public int column;
        public string text;
        public Recog(int row, int column, string text)
        {
            this.row = row;
            this.column = column;
            this.text = text;
        }
    }

    /// <summary>
    /// MapFilePath throws this when a required file cannot be obtained from the client; start
    /// catches it ahead of other exceptions and reports it as a status line rather than a message
    /// box.
    /// </summary>
    public class MacroCancelledException : Exception
    {
        public MacroCancelledException(string message) : base (message) 
        {
        }
    }

    #region ==================== MacroFileTracker class ====================

    /// <summary>
    /// Maps a path as the macro names it to the local file that actually holds it, and records that
    /// file's timestamp when tracking begins so that changed can compare against it.
    /// </summary>
    public class MacroFileTracker
    {
        public string fileRemotePath {get; set;} 
        public string fileLocalPath { get; set; }
        public bool writeOnly { get; set; }
        private string m_fileDescription = null;
        public string fileDescription 
        { 
            get
            {
                // With no description set, the remote path doubles as the description.
                if (m_fileDescription == null)
                    return fileRemotePath;
                else
                    return m_fileDescription;
            }
            set
            {
                m_fileDescription = value;
            }
        }
        private DateTime startingLastWriteTime { get; set; }
        public bool changed
        {
            get
            {
                // A writeOnly tracker always reports a change; any other reports one only when the
                // file's current last write time is later than the baseline. Example: with a
                // baseline of 10:00 and the file saved at 10:05, changed is true.
                return writeOnly || File.GetLastWriteTime(fileLocalPath) > startingLastWriteTime;
            }
        }

        public MacroFileTracker(string fileRemotePath, string fileLocalPath, bool writeOnly = false, string fileDescription = null)
        {
            this.fileRemotePath = fileRemotePath;
            this.fileLocalPath = fileLocalPath;
            this.fileDescription = fileDescription;
            this.writeOnly = writeOnly;
            startingLastWriteTime = File.GetLastWriteTime(fileLocalPath);
            // The baseline is the later of the last write time and the creation time. A copied
            // file can have a creation time newer than its preserved last write time, and taking
            // the later one keeps the copy itself from counting as a change.
            DateTime createDT = File.GetCreationTime(fileLocalPath);
            if (createDT > startingLastWriteTime)
                startingLastWriteTime = createDT;
        }
    }

    #endregion MacroFileTracker class

    #region ==================== MacroServer class ====================
    
    public class ServerMacro
    {
        // Constants...

        private const string httpDialogRCText = "MacroDialogRC";

        /// <summary>
        /// Static, so one map is shared by every ServerMacro instance in the process.
        /// </summary>
        public static Dictionary<string, string> PathToURL = new Dictionary<string, string>();

        // Inst Var...

        private ValvoRa.HostConnection m_oConn = null;
        public ValvoRa.HostConnection oConn
        {
            get
            {
                return m_oConn;
            }
        }

        private ValvoRa.HostScreen m_oScreen = null;
        public ValvoRa.HostScreen oScreen
        {
            get
            {
                return m_oScreen;
            }
        }

        /// <summary>
        /// host, oConn and oScreen are set only by the constructor that takes a MacroHost. With the
        /// parameterless constructor they stay null, and methods that call host then end in their
        /// catch blocks.
        /// </summary>
        private MacroHost m_host;
        public MacroHost host
        {
            get
            {
                return m_host;
            }
        }

        /// <summary>
        /// Keyed by the exact rawPath string given to MapFilePath, so a second call with the same
        /// string reuses the entry without asking the client again.
        /// </summary>
        public Dictionary<string, MacroFileTracker> trackedFiles;

        /// <summary>
        /// These descriptive members are meant to be overridden by a concrete macro; the base
        /// returns null lists and ids, placeholder name and description text, and version 1.0.
        /// </summary>
        public virtual List<string> hostNames { get { return null; } }

        public virtual List<string> groupNames { get { return null; } }

        public virtual double version { get { return 1.0; } }
        
        public virtual string name { get { return "test"; } }

        public virtual string description { get { return "test description"; } }

        public virtual List<Recog> runFromScreen { get { return null; } }

        public virtual string runFromScreenID { get { return null; } }

        private MacroRunningStatus m_runningStatus = MacroRunningStatus.notStarted;

        /// <summary>
        /// start sets this to running before run and to finished afterwards, whether run returned
        /// or threw.
        /// </summary>
        internal virtual MacroRunningStatus runningStatus 
        { 
            get
            {
                return m_runningStatus;
            }
            set
            {
                m_runningStatus = value;
            }
        }

        /// <summary>
        /// Holds text describing an outcome; the default run and the failure paths of
        /// GetFileResponse and ClientParms write it.
        /// </summary>
        public string message = null;

        #region ---- Client File Get-Send vars ----

        private string m_jsonForGetFile = null;
        internal string jsonForGetFile
        {
            get
            {
                return m_jsonForGetFile;
            }
            set
            {
                m_jsonForGetFile = value;
            }
        }

        /// <summary>
        /// Like every rcFor* field here, it is never initialised, so it starts as MacroDialogRC.ok,
        /// the enum's zero value. Afterwards it keeps the last result until a new response or
        /// failure overwrites it.
        /// </summary>
        private MacroDialogRC m_rcForGetFile;
        internal MacroDialogRC rcForGetFile
        {
            get
            {
                return m_rcForGetFile;
            }
            set
            {
                m_rcForGetFile = value;
            }
        }

        /// <summary>
        /// GetFileResponse fills both from the client's upload: the name comes from the
        /// sf_hostFName form field and the file from args[0]. MapFilePath then uses xferReceiveFile
        /// as the local path.
        /// </summary>
        protected string xferReceiveName { get; set; }
        protected string xferReceiveFile { get; set; }
            
        private string m_jsonForPutFile = null;
        internal string jsonForPutFile
        {
            get
            {
                return m_jsonForPutFile;
            }
            set
            {
                m_jsonForPutFile = value;
            }
        }

        private MacroDialogRC m_rcForPutFile;
        internal MacroDialogRC rcForPutFile
        {
            get
            {
                return m_rcForPutFile;
            }
            set
            {
                m_rcForPutFile = value;
            }
        }
        #endregion Client File vars

        #region ---- Client Parms vars ----

        /// <summary>
        /// Shared by ClientParms and Dialog; ParmsResponse hands the client's reply to whichever
        /// object was stored here last.
        /// </summary>
        private MacroParms m_macroParms = null;

        /// <summary>
        /// Carries both userParms and userDialog requests, since Dialog writes here too.
        /// </summary>
        private string m_jsonForParms = null;
        internal string jsonForParms
        {
            get
            {
                return m_jsonForParms;
            }
            set
            {
                m_jsonForParms = value;
            }
        }

        private MacroDialogRC m_rcForParms;
        internal MacroDialogRC rcForParms
        {
            get
            {
                return m_rcForParms;
            }
            set
            {
                m_rcForParms = value;
            }
        }
        protected MacroParms parms
        {
            get
            {
                return m_macroParms;
            }
            set
            {
                m_macroParms = value;
            }
        }
        #endregion Client Parms vars

        #region ---- Client Prompt vars  ----
        private string m_jsonForPrompt = null;
        internal string jsonForPrompt
        {
            get
            {
                return m_jsonForPrompt;
            }
            set
            {
                m_jsonForPrompt = value;
            }
        }

        private MacroDialogRC m_rcForPrompt;
        internal MacroDialogRC rcForPrompt
        {
            get
            {
                return m_rcForPrompt;
            }
            set
            {
                m_rcForPrompt = value;
            }
        }

        /// <summary>
        /// PromptResponse fills this from the reply's entry field, and ClientPrompt copies it back
        /// to the caller.
        /// </summary>
        private string m_promptValue = null;
        internal string promptValue
        {
            get
            {
                return m_promptValue;
            }
            set
            {
                m_promptValue = value;
            }
        }
        #endregion Client Prompt vars

        #region ---- Client Status vars ----

        /// <summary>
        /// There is no matching return code, since ClientStatus does not read a reply.
        /// </summary>
        private string m_jsonForStatus = null;
        internal string jsonForStatus
        {
            get
            {
                return m_jsonForStatus;
            }
            set
            {
                m_jsonForStatus = value;
            }
        }
        #endregion Client Status vars

        #region ---- Client MessageBox vars ----

        private string m_jsonForMessageBox = null;
        internal string jsonForMessageBox
        {
            get
            {
                return m_jsonForMessageBox;
            }
            set
            {
                m_jsonForMessageBox = value;
            }
        }

        private MacroDialogRC m_rcForMessageBox;
        internal MacroDialogRC rcForMessageBox
        {
            get
            {
                return m_rcForMessageBox;
            }
            set
            {
                m_rcForMessageBox = value;
            }
        }
        #endregion Client MessageBox vars

        #region ---- HtmlPrint vars ----

        private string m_jsonForHtmlPrint = null;
        internal string jsonForHtmlPrint
        {
            get
            {
                return m_jsonForHtmlPrint;
            }
            set
            {
                m_jsonForHtmlPrint = value;
            }
        }

        private MacroDialogRC m_rcForHtmlPrint;
        internal MacroDialogRC rcForHtmlPrint
        {
            get
            {
                return m_rcForHtmlPrint;
            }
            set
            {
                m_rcForHtmlPrint = value;
            }
        }
        #endregion HtmlPrint vars

        // Code...

        public ServerMacro() 
        {
            trackedFiles = new Dictionary<string, MacroFileTracker>();
        }

        public ServerMacro(MacroHost host) : this()
        {
            m_host = host;
            // oConn and oScreen are read from the host once, here; later changes to the host's
            // properties are not seen by this macro.
            m_oConn = host.oConn;
            m_oScreen = host.oScreen;
        }

        internal virtual void start()
        {
            runningStatus = MacroRunningStatus.running;
            // Starts as error so that a run that throws still ends with EndMacro(error).
            MacroRunResult runResult = MacroRunResult.error;
            try
            {
                // The MacroCancelledException catch must stay before the general Exception catch,
                // or cancellations would be shown as exception message boxes.
                runResult = run();
            }
            catch (MacroCancelledException mcEx)
            {
                ClientStatus("Message was cancelled (" + mcEx.Message + ")", MacroMessageType.error);
                System.Threading.Thread.Sleep(2000);
            }
            catch (Exception ex)
            {
                // The full exception text, stack trace included, goes to the client in a message
                // box whose timeout is -1.
                ClientMessageBox("Exception: " + ex.ToString(), "Exception Occurred at Server", MacroMessageType.error, MacroButtons.ok, -1);
            }
            runningStatus = MacroRunningStatus.finished;
            // A result of none skips EndMacro entirely, so no completion is recorded for that run.
            if (runResult != MacroRunResult.none)
                host.EndMacro(runResult);
        }

        /// <summary>
        /// Returns the path unchanged; overrides can map it to something else.
        /// </summary>
        public virtual string MapWebResource(string rawPath)
        {
            return rawPath;
        }

        /// <summary>
        /// Example: for C:\data\in.txt with C:\data present, the path comes back unchanged and is
        /// not tracked. If the folder is missing, or assumeFromClient is true, and writeOnly is
        /// false, the client is asked for in.txt with an exact name match and a default timeout of
        /// 120000 ms, and the uploaded copy is tracked. With writeOnly true, an empty temporary
        /// file is tracked instead. Any later call with the same rawPath returns the tracked local
        /// path.
        /// </summary>
        public virtual string MapFilePath(string rawPath, bool writeOnly = false, bool assumeFromClient = false, string messageForClient = null, string titleForClient = null, int timeOut = -1)
        {
            MacroFileTracker macFileInfo = null;
            if (trackedFiles.TryGetValue(rawPath, out macFileInfo))
            {
                return macFileInfo.fileLocalPath;
            }
            else
            {
                bool exists = false;
                if (!assumeFromClient)
                {
                    try
                    {
                        // Only the directory is checked, not the file. An empty or invalid
                        // directory part makes this throw, and the catch then leaves exists false.
                        DirectoryInfo dInfo = new DirectoryInfo(Path.GetDirectoryName(rawPath));
                        if (dInfo.Exists)
                            exists = true;
                    }
                    catch (Exception) 
                    {
                    }
                }
                if (exists)
                    return rawPath;
                else
                {
                    if (!writeOnly)
                    {
                        if (!GetClientFile(Path.GetFileName(rawPath), messageForClient != null ? messageForClient : "Please Select the file at " + rawPath,
                            titleForClient != null ? titleForClient : "Select File Needed by Macro", true, timeOut != -1 ? timeOut : 120000))
                        {
                            // Unless run catches it, this reaches start, which reports it as a
                            // cancellation status.
                            throw new MacroCancelledException("Request for Required File " + rawPath + " Failed or was cancelled by client");
                        }
                        macFileInfo = new MacroFileTracker(rawPath, xferReceiveFile, false, "Required Macro File");
                    }
                    else
                    {
                        macFileInfo = new MacroFileTracker(rawPath, Path.GetTempFileName(), true);
                    }
                    // On the writeOnly branch nothing is uploaded; a local temporary file stands in for rawPath.
                    trackedFiles.Add(rawPath, macFileInfo);
                    return macFileInfo.fileLocalPath;
                }
            }
        }

        /// <summary>
        /// Concrete macros override this; the base only sets message and returns warning, so start
        /// passes warning to EndMacro.
        /// </summary>
        public virtual MacroRunResult run()
        {
            message = "No run for this macro was implemented!!!";
            return MacroRunResult.warning;
        }

        public virtual void Log(string logText)
        {
            // Prefixes each entry with the macro's name so that lines from different macros can be
            // told apart.
            SCWebSvc.WriteToLog("ServerMacro", name + " macro: " + logText, '\t', ".log");
        }

        private MacroDialogRC GetHttpDialogRC(HttpRequest request)
        {
            // Falls back to cancel when the reply has no MacroDialogRC value; otherwise the
            // case-sensitive parse maps, for example, "yes" to MacroDialogRC.yes.
            MacroDialogRC rc = MacroDialogRC.cancel;
            string rcStr = GetHttpValue(request, httpDialogRCText);
            if (!string.IsNullOrEmpty(rcStr))
                Enum.TryParse<MacroDialogRC>(rcStr, out rc);
            return rc;
        }

        private string GetHttpValue(HttpRequest request, string name)
        {
            // The HttpRequest indexer searches the query string, form, cookies and server
            // variables. Form is read again only when that gave nothing, and the result is null
            // when neither has the name.
            string value = request[name];
            if (string.IsNullOrEmpty(value))
                value = request.Form[name];
            return value;
        }

        internal string GetJSIconName(MacroMessageType icon)
        {
            // question maps to help_48; other types use their enum name, such as warning.
            return icon == MacroMessageType.question ? "help_48" : icon.ToString();
        }
        #region ==================== File stuff ====================

        internal MacroDialogRC GetFileResponse(HttpContext context, object[] args)
        {
            // Read before anything else, so the name is stored even when the reply turns out to be
            // a cancel or an error.
            xferReceiveName = context.Request.Form["sf_hostFName"];
            // A null args means no uploaded file arrived: an exact "cancel" value gives cancel,
            // and anything else gives exception along with an explanatory message.
            if (args == null)
            {
                if (context.Request[httpDialogRCText] == "cancel")
                    rcForGetFile = MacroDialogRC.cancel;
                else
                {
                    message = "Problem with GetClientFile--FVSessionFolder did not pass server file name correctly...";
                    rcForGetFile = MacroDialogRC.exception;
                }
            }
            else
            {
                // args[0] is taken as the local path of the received file; if it is not a string,
                // xferReceiveFile becomes null while the result is still ok.
                xferReceiveFile = args[0] as string;
                rcForGetFile = MacroDialogRC.ok;
            }
            return rcForGetFile;
        }

        public bool GetClientFile(string fileName, string message, string title, bool exactMatch = false, int timeOut = -1)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                bool success = false;
                // Each text value passes through JavaScriptStringEncode, so quotes and backslashes
                // in it come out escaped inside the JSON string.
                sb.Append("{\"fileName\":\"" + HttpUtility.JavaScriptStringEncode(fileName) + "\",");
                sb.Append("\"exactMatch\":" + (exactMatch ? "true" : "false") + ",");
                sb.Append("\"message\":\"" + HttpUtility.JavaScriptStringEncode(message) + "\",");
                sb.Append("\"title\":\"" + HttpUtility.JavaScriptStringEncode(title) + "\",");
                sb.Append("}");
                jsonForGetFile = sb.ToString();
                // A false result is recorded as timedOut; a true one leaves whatever rcForGetFile
                // the response handler set.
                success = host.MakeClientRequest(MacroRequestType.getFile, false, timeOut);
                if (!success)
                    rcForGetFile = MacroDialogRC.timedOut;
            }
            catch (Exception ex)
            {
                Log("GetClientFile Exception: " + ex.ToString());
                rcForGetFile = MacroDialogRC.exception;
            }
            // True only when the stored code is ok after the request, so timeouts, exceptions,
            // cancel and any other button all give false.
            return rcForGetFile == MacroDialogRC.ok;
        }

        internal MacroDialogRC PutFileResponse(HttpContext context)
        {
            rcForPutFile = GetHttpDialogRC(context.Request);
            return rcForPutFile;
        }

        public MacroDialogRC PutClientFile(string filePath, string message, string title, MacroMessageType icon = MacroMessageType.info, MacroButtons buttons = MacroButtons.ok, int timeOut = -1)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                string xFileName = Path.GetFileName(filePath);
                // Example: with sessionID 12, C:\out\report.txt becomes Sess12_report.txt, and a
                // name already starting with Sess12_ is left alone.
                string xPrefix = string.Format("Sess{0}_", host.sessionID);
                if (!xFileName.StartsWith(xPrefix))
                    xFileName = xPrefix + xFileName;
                string xfersFromPath = Path.Combine(ValvoRa.HostConnection.GetXferRootFolder(), "xfersFrom", xFileName); 
                string iconName = GetJSIconName(icon);
                bool success = false;
                // File.Copy without the overwrite flag fails on an existing target, so any earlier
                // copy with the same name is deleted first.
                if (File.Exists(xfersFromPath))
                    File.Delete(xfersFromPath);
                File.Copy(filePath, xfersFromPath);
                sb.Append("{\"icon\":\"" + iconName + "\",");
                sb.Append("\"message\":\"" + HttpUtility.JavaScriptStringEncode(message) + "\",");
                sb.Append("\"fileName\":\"" + HttpUtility.JavaScriptStringEncode(xFileName) + "\",");
                sb.Append("\"title\":\"" + HttpUtility.JavaScriptStringEncode(title) + "\",");
                // A Flags value formats as its member names joined by a comma and a space, so ok |
                // cancel is sent as "ok, cancel".
                sb.Append("\"buttons\":\"" + buttons.ToString() + "\"");
                sb.Append("}");
                jsonForPutFile = sb.ToString();
                success = host.MakeClientRequest(MacroRequestType.putFile, false, timeOut);
                if (!success)
                    rcForPutFile = MacroDialogRC.timedOut;
            }
            catch (Exception ex)
            {
                Log("PutClientFile Exception: " + ex.ToString());
                rcForPutFile = MacroDialogRC.exception;
            }
            return rcForPutFile;
        }
        #endregion File stuff

        #region ==================== Parms ====================

        /// <summary>
        /// parms must have been set by ClientParms or Dialog before the reply arrives; it reads its
        /// own fields from the same request after the return code is taken.
        /// </summary>
        internal MacroDialogRC ParmsResponse(HttpContext context)
        {
            rcForParms = GetHttpDialogRC(context.Request);
            parms.ProcessResponse(context.Request);
            return rcForParms;
        }

        public MacroDialogRC ClientParms(MacroParms parmsObj, MacroButtons buttons, MacroMessageType icon = MacroMessageType.question, int timeOut = -1)
        {
            parms = parmsObj;
            return ClientParms(buttons, icon, timeOut);
        }

        public MacroDialogRC ClientParms(MacroButtons buttons, MacroMessageType icon = MacroMessageType.question, int timeOut = -1)
        {
            try
            {
                // Returns without contacting the client and leaves rcForParms unchanged.
                if (parms == null)
                {
                    message = "ClientParms called but no MacroParms object is available to provide the parameter definitions.";
                    return MacroDialogRC.exception;
                }
                string iconName = GetJSIconName(icon);
                StringBuilder sb = new StringBuilder();
                bool success = false;
                sb.Append("{\"icon\":\"" + iconName + "\",");
                // The text from getJson sits between the icon member and the buttons member, so it
                // has to be object members without surrounding braces.
                sb.Append(parms.getJson());
                sb.Append(",\"buttons\":\"" + buttons.ToString() + "\"");
                sb.Append("}");
                jsonForParms = sb.ToString();
                success = host.MakeClientRequest(MacroRequestType.userParms, false, timeOut);
                if (!success)
                    rcForParms = MacroDialogRC.timedOut;
            }
            catch (Exception ex)
            {
                Log("ClientParms Exception: " + ex.ToString());
                rcForParms = MacroDialogRC.exception;
            }
            return rcForParms;
        }
        #endregion Parms

        #region ==================== Dialog ====================
        protected virtual bool Dialog(MacroForm form, MacroMessageType icon = MacroMessageType.question, int timeOut = -1)
        {
            MacroButtons buttons = MacroButtons.ok;
            MacroFormControl mfc;
            // Entries are read as DictionaryEntry, and those that aren't MacroFormControl are
            // skipped; a single cancelButton control anywhere adds cancel to the ok button that is
            // always present.
            foreach (DictionaryEntry de in form.parameters)
            {
                mfc = de.Value as MacroFormControl;
                if (mfc != null && mfc.inputType == FVInpEnum.cancelButton)
                {
                    buttons = buttons | MacroButtons.cancel;
                }
            }
            // Stores the form as parms so that ParmsResponse processes the reply, and uses the
            // same JSON and return-code fields as ClientParms.
            parms = (MacroParms) form;
            try
            {
                string iconName = GetJSIconName(icon);
                StringBuilder sb = new StringBuilder();
                bool success = false;
                sb.Append("{\"icon\":\"" + iconName + "\",");
                sb.Append(form.getJson());
                sb.Append(",\"buttons\":\"" + buttons.ToString() + "\"");
                sb.Append("}");
                jsonForParms = sb.ToString();
                success = host.MakeClientRequest(MacroRequestType.userDialog, false, timeOut);
                if (!success)
                    rcForParms = MacroDialogRC.timedOut;
            }
            catch (Exception ex)
            {
                Log("ClientParms Exception: " + ex.ToString());
                rcForParms = MacroDialogRC.exception;
            }
            // Returns true only for ok; timeout, exception and cancel all give false.
            return (rcForParms == MacroDialogRC.ok);
        }
        #endregion Dialog
        #region ==================== Prompt ====================

        /// <summary>
        /// Takes the button code and the entered text; ClientPrompt reads both after
        /// MakeClientRequest returns.
        /// </summary>
        internal MacroDialogRC PromptResponse(HttpContext context)
        {
            rcForPrompt = GetHttpDialogRC(context.Request);
            promptValue = GetHttpValue(context.Request, "entry");
            return rcForPrompt;
        }

        public MacroDialogRC ClientPrompt(string label, ref string text, string description, string title,
            FVInpEnum inputType = FVInpEnum.text, MacroMessageType icon = MacroMessageType.question, 
            MacroButtons buttons = MacroButtons.ok | MacroButtons.cancel, int timeOut = -1)
        {
            try
            {
                string iconName = GetJSIconName(icon);
                StringBuilder sb = new StringBuilder();
                bool success = false;
                sb.Append("{\"icon\":\"" + iconName + "\",");
                sb.Append("\"label\":\"" + HttpUtility.JavaScriptStringEncode(label) + "\",");
                // A null or empty text sends no val member, so the client starts with no preset
                // value.
                if (!string.IsNullOrEmpty(text))
                    sb.Append("\"val\":\"" + HttpUtility.JavaScriptStringEncode(text) + "\",");
                sb.Append("\"desc\":\"" + HttpUtility.JavaScriptStringEncode(description) + "\",");
                sb.Append("\"type\":\"" + inputType.ToString() + "\",");
                sb.Append("\"title\":\"" + HttpUtility.JavaScriptStringEncode(title) + "\",");
                sb.Append("\"buttons\":\"" + buttons.ToString() + "\"");
                sb.Append("}");
                jsonForPrompt = sb.ToString();
                success = host.MakeClientRequest(MacroRequestType.userPrompt, false, timeOut);
                // Once the request succeeds, text is replaced by promptValue whichever button was
                // pressed; the returned code tells which button that was.
                if (!success)
                    rcForPrompt = MacroDialogRC.timedOut;
                else
                    text = promptValue;
            }
            catch (Exception ex)
            {
                Log("ClientPrompt Exception: " + ex.ToString());
                rcForPrompt = MacroDialogRC.exception;
            }
            return rcForPrompt;
        }
        #endregion Prompt

        #region ==================== Status ====================

        /// <summary>
        /// Sends the message without producing a return code, and a failure is logged rather than
        /// passed to the caller.
        /// </summary>
        public void ClientStatus(string message, MacroMessageType icon = MacroMessageType.info)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                string iconName = GetJSIconName(icon);
                sb.Append("{\"icon\":\"" + iconName + "\",");
                sb.Append("\"message\":\"" + HttpUtility.JavaScriptStringEncode(message) + "\",");
                sb.Append("}");
                jsonForStatus = sb.ToString();
                // Passes true and a zero timeout, unlike the dialog requests, which pass false and
                // the caller's timeout.
                host.MakeClientRequest(MacroRequestType.statusMessage, true, 0);
            }
            catch (Exception ex)
            {
                Log("ClientStatus Exception: " + ex.ToString());
            }
        }
        #endregion Status

        #region ==================== MessageBox ====================

        internal MacroDialogRC MessageBoxResponse(HttpContext context)
        {
            rcForMessageBox = GetHttpDialogRC(context.Request);
            return rcForMessageBox;
        }

        /// <summary>
        /// Follows the same pattern as the other dialogs: the returned code is the button the
        /// client pressed, timedOut when MakeClientRequest fails, or exception.
        /// </summary>
        public MacroDialogRC ClientMessageBox(string message, string title, MacroMessageType icon = MacroMessageType.info,
            MacroButtons buttons = MacroButtons.ok, int timeOut = -1)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                string iconName = GetJSIconName(icon);
                bool success = false;
                sb.Append("{\"icon\":\"" + iconName + "\",");
                sb.Append("\"message\":\"" + HttpUtility.JavaScriptStringEncode(message) + "\",");
                sb.Append("\"title\":\"" + HttpUtility.JavaScriptStringEncode(title) + "\",");
                sb.Append("\"buttons\":\"" + buttons.ToString() + "\"");
                sb.Append("}");
                jsonForMessageBox = sb.ToString();
                success = host.MakeClientRequest(MacroRequestType.userMessageBox, false, timeOut);
                if (!success)
                    rcForMessageBox = MacroDialogRC.timedOut;
            }
            catch (Exception ex)
            {
                Log("ClientMessageBox Exception: " + ex.ToString());
                rcForMessageBox = MacroDialogRC.exception;
            }
            return rcForMessageBox;
        }
        #endregion MessageBox
        #region ==================== HtmlPrint ====================

        public void ClientHtmlPrint(bool landScape, string fontSize, List<string> printLines)
        {
            try
            {
                // Without a live connection nothing is sent, and the method just returns.
                if (oConn == null || !oConn.connected)
                    return;
                // The flag starts false and turns true after the first line, so a comma goes
                // before every later line: lines a and b give ["a","b"], and an empty list gives
                // [].
                bool isFirst = false;
                StringBuilder sb = new StringBuilder();
                sb.Append("{\"landScape\":" + (landScape ? "true" : "false") + ",");
                sb.Append("\"fontSize\":\"" + fontSize + "\",");
                sb.Append("\"printLines\":[");
                foreach (string printLine in printLines)
                {
                    if (isFirst)
                        sb.Append(",");
                    else
                        isFirst = true;
                    sb.Append("\"" + HttpUtility.JavaScriptStringEncode(printLine) + "\"");
                }
                sb.Append("]}");
                jsonForHtmlPrint = sb.ToString();
                // Uses a fixed 5000 ms timeout and ignores the result; the client's answer lands
                // in rcForHtmlPrint through PrintOutputResponse.
                host.MakeClientRequest(MacroRequestType.printOutput, false, 5000);
            }
            catch (Exception ex)
            {
                Log("ClientHtmlPrint Exception: " + ex.ToString());
            }
        }

        internal MacroDialogRC PrintOutputResponse(HttpContext context)
        {
            rcForHtmlPrint = GetHttpDialogRC(context.Request);
            return rcForHtmlPrint;
        }
        #endregion HtmlPrint
    }

    #endregion ServerMacro class
}
