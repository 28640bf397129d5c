/*
 * Serves per-user folders over HTTP. It lists directories as JSON, downloads files, takes uploads
 * and folder creation by POST, and deletes files and empty folders. Each request finds the URL
 * segment ending in ".fvsf/", turns the next segment into a session key and resolves it to a user.
 * It then maps that user to one or more base folders through an optional compiled mapping class,
 * whose parsed result is cached per host and user in a static dictionary. Access letters, keyed by
 * the last folder name, gate each action through CheckAccess. A second "transfer" path uses fixed
 * xfersTo/xfersFrom folders and hands uploaded files to a host connection that the finally block
 * closes.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Diagnostics;
using System.IO;
using System.Text;
using Privitec.JalleBex;
using System.Text.RegularExpressions;
using System.Reflection;
using Microsoft.Win32;
using System.IdentityModel.Services;
using SytaLin;
using MimeTypeMap = MimeTypes;

namespace FVExtensions
{
    // This HTTP Handler will provide list and file content supporting basic 
    // access for sharing files between users via Windows style Session Folders.

    internal class ParsedFolderMaps
    {
        /// <summary>
        /// Access strings keyed by folder name. Keys that began with a backslash are stored under
        /// their last path component only, so GetLastFolder lookups match them; "\a\shared" and a
        /// plain "shared" would collide and Add would throw.
        /// </summary>
        public Dictionary<string,string> reservedFolders;
        /// <summary>
        /// Base folders indexed by the folderID in the URL: index 0 is the mapping's own folder,
        /// then each backslash-prefixed reserved key in dictionary enumeration order.
        /// </summary>
        public List<String> additionalFolders;
        /// <summary>
        /// Kept so MapUserToFolder can return folderTitle from the cached entry.
        /// </summary>
        public FVFolderMapping userMap;

        /// <summary>
        /// Splits the mapping's reserved keys into extra base folders (keys starting with a
        /// backslash) and plain access entries; both kinds still get an access entry.
        /// </summary>
        public ParsedFolderMaps( FVFolderMapping userMap)
        {
            this.userMap = userMap;
            reservedFolders = new Dictionary<string, string>();
            additionalFolders = new List<string>();
            additionalFolders.Add(userMap.folder);
            foreach (var keyPair in userMap.reservedFolders)
            {
                if (keyPair.Key.StartsWith(@"\"))
                {
                    additionalFolders.Add(keyPair.Key);
                    reservedFolders.Add(FVSessionFolder.GetLastFolder(keyPair.Key), keyPair.Value);
                }
                else
                {
                    reservedFolders.Add(keyPair.Key, keyPair.Value);
                }
            }
        }


    }


    /// <summary>
    /// IsReusable is false, so an instance serves one request; everything shared between requests
    /// (mapper, sessions folder, map cache) is static.
    /// </summary>
    public class FVSessionFolder : IHttpHandler
    {
        // Try to size it so the desired buffer + Framework overheads stays  < 85,000 bytes to avoid LOH use.
        const Int32 bufSize = 10240;

        /// <summary>
        /// Default rights for folders with no reserved entry; it includes R, so such folders are
        /// always listed by GetFolderListRecurse.
        /// </summary>
        public const string ALLACCESS = "RUCD";
        /// <summary>
        /// Single-letter rights tested with Contains, so the order of letters in an access string
        /// does not matter.
        /// </summary>
        const string VIEW_ACCESS = "V";
        const string READ_ACCESS = "R";
        const string WRITE_ACCESS = "W";
        const string UPDATE_ACCESS = "U";
        const string DELETE_ACCESS = "D";
        const string CREATE_ACCESS = "C";

        /// <summary>
        /// Set by CheckMapper; the fallback mapping combines it with the user ID, so it stays null
        /// until CheckMapper has run once.
        /// </summary>
        static string SessionsFolder = null;

        /// <summary>
        /// Static method found by reflection in the mapping assembly; it stays null if loading
        /// fails, and then every user gets the fallback folder.
        /// </summary>
        static MethodInfo mapMethod = null;
        /// <summary>
        /// Set at the start of CheckMapper, so a failed load is not retried for the life of the
        /// process.
        /// </summary>
        static bool mapperLoaded = false;
        /// <summary>
        /// Cache of parsed maps per host/user key, and also the lock object guarding first-time
        /// mapper loading.
        /// </summary>
        static Dictionary<string, ParsedFolderMaps> userFolderMaps = new Dictionary<string, ParsedFolderMaps>();

        /// <summary>
        /// File.Exists returns false for directories, so the order of the two checks does not
        /// change the result; a missing or inaccessible path gives NotFound.
        /// </summary>
        public static PathTypeEnum FileOrDirectory(string path)
        {
            // get the file attributes for file or directory
            if (File.Exists(path))
                return PathTypeEnum.File;

            if (Directory.Exists(path))
                return PathTypeEnum.Directory;

            return PathTypeEnum.NotFound;
        }


        /// <summary>
        /// Returns the user's base folders (index 0 first), their access map and a display title,
        /// using the cached map when present.
        /// </summary>
        private static List<String> MapUserToFolder(string hostName, string userID, out Dictionary<string, string> reservedFolders, out string folderTitle)
        {
            // Prefixes the host length so pairs with dashes stay distinct: host "a-b" and user "c"
            // give "3:a-b-c", while host "a" and user "b-c" give "1:a-b-c". A null host gives
            // "0:-" plus the user.
            string mapKey = (hostName ?? "").Length + ":" + hostName + '-' + userID;
            ParsedFolderMaps maps = null;

            // See if we've already computed this user maps
            lock (userFolderMaps)
            if ( !userFolderMaps.TryGetValue( mapKey, out maps))
            {
                // Not Already there--see if we have a FVFolderMapping class
                if (!mapperLoaded)
                    CheckMapper();

                // Nothing is cached when the mapper is absent, returns null or throws, so those
                // users take the fallback path on every request.
                if (mapMethod != null)
                {
                    try
                    {
                        // We got a map class, so load up its data  
                        FVFolderMapping map = (FVFolderMapping)mapMethod.Invoke(null, new object[] { hostName, userID });

                        if (map != null)
                        {
                            userFolderMaps[mapKey] = maps = new ParsedFolderMaps(map);
                        }
                    }
                    catch (Exception ex)
                    {
                        SCWebSvc.WriteToLog("SessionFolders", "MapUserToFolder: FVFolderMapping Exception calling with " + userID + ":" + ex.ToString());
                        maps = null;
                    }
                    
                }
            }

            // Hands back the cached objects themselves, so every request for this user shares the
            // same list and dictionary.
            if (maps != null)
            {
                reservedFolders = maps.reservedFolders;
                folderTitle = maps.userMap.folderTitle;
                return maps.additionalFolders;
            }

            reservedFolders = new Dictionary<string, string>();
            folderTitle = "Web Folders for " + userID;
            List<string> retList = new List<string>();
            retList.Add(Path.Combine(SessionsFolder, userID));
            return retList;
        }
        /// <summary>
        /// Returns the framework directory under %windir%\Microsoft.net\Framework whose name
        /// matches the version pattern and sorts highest, or null when none qualifies.
        /// </summary>
        public static string FindFrameworkBinFolder(FrameworkVersionEnum fwVersion)
        {
            string frammeworkFolder = Environment.GetEnvironmentVariable("windir") + @"\Microsoft.net\Framework";
            var fwFolder = new DirectoryInfo(frammeworkFolder);
            string foundFolder = null;

            string searchArg;

            switch (fwVersion)
            {
                case FrameworkVersionEnum.Version_2__0:
                    searchArg = "V2.0.*";
                    break;
                case FrameworkVersionEnum.Version_3__0:
                    // No wildcard here, so only a folder with exactly this name matches.
                    searchArg = "v3.0";
                    break;
                case FrameworkVersionEnum.Version_3__5:
                    searchArg = "v3.5";
                    break;
                case FrameworkVersionEnum.Version_4__0:
                case FrameworkVersionEnum.Version_4__5:
                    searchArg = @"v4.0.*";
                    break;
                default:
                    searchArg = @"v4.0.*";
                    break;
            }

            var dirs = fwFolder.GetDirectories(searchArg);
            for (int i = 0; i < dirs.Length; i++)
            {
                // CompareTo(null) is positive for any string, so the first directory always beats
                // the initial null. Later ones replace it only if they sort higher, e.g.
                // "v4.0.30319" wins over "v4.0.20506".
                if (dirs[i].Name.CompareTo(foundFolder) > 0)
                {
                    // Only names containing a dot are accepted.
                    if (dirs[i].Name.IndexOf('.') != -1)
                        foundFolder = dirs[i].Name;
                }
            }

            if (foundFolder != null)
            {
                // Versions 4.0 and 4.5 share the v4.0.* folder, so 4.5 is confirmed through the
                // registry's Version value instead of the folder name.
                if (fwVersion == FrameworkVersionEnum.Version_4__5)
                {
                    // Check the registry that v4.5 is installed
                    string runTimePath = null;
                    RegistryKey DotNetKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full");
                    if (DotNetKey != null)
                    {
                        runTimePath = DotNetKey.GetValue("Version", null) as string;
                        Version parsedRunTimeVersion;
                        // For example "4.5.51209" passes, while "4.0.30319", a missing value or an
                        // unparsable one clears the result.
                        if (!Version.TryParse(runTimePath, out parsedRunTimeVersion) || parsedRunTimeVersion < new Version(4, 5))
                        {
                            runTimePath = null;
                        }
                    }

                    if (runTimePath == null)
                    {
                        // If we couldn't find v4.5 assume we can't load using this branch of the tree
                        foundFolder = null;
                    }
                }

                if (foundFolder != null)
                    return Path.Combine(frammeworkFolder, foundFolder);
            }
            else
            {
                SCWebSvc.WriteToLog("SessionFolders",
                    String.Format("Unable to find CSC.EXE using SearchArg {0}", searchArg));

            }
            return null;
        }

        /// <summary>
        /// Appends csc.exe to the framework folder without checking that the file exists;
        /// Process.Start fails later if it does not.
        /// </summary>
        private static string FindCSCExe( FrameworkVersionEnum fwVersion)
        {
            string frameworkFolder = FindFrameworkBinFolder(fwVersion);
            if (frameworkFolder == null)
                return null;

            return frameworkFolder + @"\csc.exe";
        }


        /// <summary>
        /// Compiles sourceFolder\modName.cs into binFolder\modName.dll as a library, with warning
        /// 1591 suppressed, and reports whether the compiler output looks like a clean run.
        /// </summary>
        static bool CompileCS(string sourceFolder, string modName, string binFolder)
        {

            string csc = FindCSCExe(FrameworkVersionEnum.Version_4__0);
            if (csc == null)
                return false;

            string FVFileName = Path.Combine(sourceFolder, modName + ".cs");
            string outFile = Path.Combine(binFolder, modName + ".dll");

            // Start the C# compiler to compile user defined code on the fly
            Process Proc = Process.Start(new ProcessStartInfo(csc, "\"/out:" + outFile + "\" /nowarn:1591 /t:library \"" + FVFileName + "\"")
            {
                CreateNoWindow = true,
                WorkingDirectory = sourceFolder,
                RedirectStandardOutput = true,
                UseShellExecute = false
            });
            // ReadToEnd returns only once the compiler closes its output, so the method waits for
            // the compile to finish.
            var result = Proc.StandardOutput.ReadToEnd();

            // Success means the output contains "C#" and ends with the fixed text shown plus a
            // blank line; any warning or error printed after that text makes the result false.
            if ( result.IndexOf("C#") == -1 || !result.EndsWith("erved.\r\n\r\n"))
                return false;

            return true;

        }

        /// <summary>
        /// Loads the optional mapping class once. It recompiles bin\DynSource\FVFolderMapping.cs
        /// when the DLL is missing or older than the source, then binds the static
        /// MapUserToFolder(string, string).
        /// </summary>
        static void CheckMapper()
        {
            // Set before any work, so even a failure below counts as loaded and is not retried.
            mapperLoaded = true;
            // Records how far loading got, so the catch block can log which stage failed.
            int logErrorLevel = 0;
            SessionsFolder = Environment.ExpandEnvironmentVariables(@"%ALLUSERSPROFILE%\Privitec\SessionFolders");
            if (!Directory.Exists(SessionsFolder))
                Directory.CreateDirectory(SessionsFolder);

            try
            {
                // Needs HttpContext.Current, so this must run on a request thread, as it does
                // through MapUserToFolder.
                HttpRequest request = HttpContext.Current.Request;
                string binname = Path.Combine(request.PhysicalApplicationPath, "bin");
                string dynname = Path.Combine(binname, "DynSource");
                string modName = "FVFolderMapping";
                string fileName = Path.Combine(dynname, modName + ".cs");
                string assemblyName = null;

                if (Directory.Exists(dynname) && File.Exists(fileName))
                {
                    logErrorLevel = 1;

                    // Do our best to compile it if it was updated
                    assemblyName = Path.Combine(binname, modName + ".dll");
                    // Recompiles only when the DLL is absent or its write time is older than the
                    // source's.
                    if (!File.Exists(assemblyName) || File.GetLastWriteTime(assemblyName) < File.GetLastWriteTime(fileName))
                    {
                        CompileCS(dynname, modName, binname);
                    }
                }
                Assembly assembly = null;

                // Loaded by simple name, so resolution follows the application's normal assembly
                // probing; if no such assembly is found, the exception leads to the fallback
                // mapping.
                assembly = Assembly.Load("FVFolderMapping");

                if (assembly != null)
                {
                    logErrorLevel = 2;
                    Type myType1 = assembly.GetType("FVExtensions.FVFolderMapping");
                    if (myType1 != null)
                    {
                        logErrorLevel = 3;
                        // GetMethod returns null when no matching public method exists, which
                        // leaves mapMethod null and selects the fallback mapping.
                        mapMethod = myType1.GetMethod("MapUserToFolder",
                            new Type[] { typeof(string), typeof(string) });
                    }
                }


            }
            catch (Exception ex)
            {
                // Level 0 means no dynamic source was found (or the directory checks failed) and
                // Assembly.Load threw; that case is logged as the mapper not being used.
                switch ( logErrorLevel)
                {
                    case 0:
                        SCWebSvc.WriteToLog("SessionFolders", "STARTUP: FVFolderMapping not being used--assuming UserID in " + SessionsFolder + "(" + ex.ToString() + ")");
                        break;
                    case 1:
                        SCWebSvc.WriteToLog("SessionFolders", "STARTUP: FVFolderMapping Exception compiling FVFolderMapping: " + ex.ToString());
                        break;
                    case 2:
                        SCWebSvc.WriteToLog("SessionFolders", "STARTUP: FVFolderMapping Exception loading type FVExtensions.FVFolderMapping: " + ex.ToString());
                        break;
                    case 3:
                        SCWebSvc.WriteToLog("SessionFolders", "STARTUP: FVFolderMapping Exception linking FVExtensions.FVFolderMapping.MapUserToFolder(string hostName, string userid): " + ex.ToString());
                        break;
                }
            }
        }

        /// <summary>
        /// False makes ASP.NET create a fresh handler for each request.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }

        /// <summary>
        /// Uri.Segments keeps each segment's trailing '/', which is removed here before
        /// URL-decoding; an encoded "%2E%2E/" therefore becomes "..", which the later containment
        /// checks must handle.
        /// </summary>
        private static string FixPathPart(HttpContext context, string path)
        {
            return context.Server.UrlDecode(path.Replace("/", ""));
        }

        private static bool IsInsideFolder(string baseFolder, string path)
        {
            string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder).TrimEnd('\\', '/');
            string fullPath = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path).TrimEnd('\\', '/');
            return fullPath.Equals(fullBase, StringComparison.OrdinalIgnoreCase)
                || fullPath.StartsWith(fullBase + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }


        // Uses same rules from http://stackoverflow.com/questions/62771/how-check-if-given-string-is-legal-allowed-file-name-under-windows
        public static bool IsValidFileName(string expression, bool platformIndependent)
        {
            // Single-name rule: rejects reserved device names with or without an extension, names
            // starting with a dot, control characters and \ ? * : " ; | /.
            string sPattern = @"^(?!^(PRN|AUX|CLOCK\$|NUL|CON|COM\d|LPT\d|\..*)(\..+)?$)[^\x00-\x1f\\?*:\"";|/]+$";

            if (platformIndependent)
            {
                // Path rule: an optional drive or leading backslash, then backslash-separated
                // segments where no final segment starts or ends with a dot or space. "..\x"
                // passes this rule but fails the other, so requiring both limits a name to one
                // segment.
                sPattern = @"^(([a-zA-Z]:|\\)\\)?(((\.)|(\.\.)|([^\\/:\*\?""\|<>\. ](([^\\/:\*\?""\|<>\. ])|([^\\/:\*\?""\|<>]*[^\\/:\*\?""\|<>\. ]))?))\\)*[^\\/:\*\?""\|<>\. ](([^\\/:\*\?""\|<>\. ])|([^\\/:\*\?""\|<>]*[^\\/:\*\?""\|<>\. ]))?$";
            }

            // Regex.IsMatch throws ArgumentNullException for a null expression, so a missing form
            // field ends in the outer 500 handler.
            return System.Text.RegularExpressions.Regex.IsMatch(expression, sPattern, RegexOptions.CultureInvariant);

        }
        /// <summary>
        /// Lowercases the folder name before lookup, so entries match only when stored in
        /// lowercase. With {"reports":"R"}, a write to "Reports" is refused, while any action on an
        /// unlisted folder is allowed.
        /// </summary>
        public static bool CheckAccess(string accessFolder, Dictionary<string, string> reservedFolders, string actionChar)
        {
            string access;
            return (!reservedFolders.TryGetValue(accessFolder.ToLower(), out access) || access.Contains(actionChar));
        }

        /// <summary>
        /// Drops one trailing backslash first, since Path.GetFileName("C:\a\b\") returns an empty
        /// string; with it removed, the result is "b".
        /// </summary>
        public static string GetLastFolder(string path)
        {
            return Path.GetFileName(path.EndsWith(@"\") ? path.Substring(0, path.Length - 1 ): path);
        }


       
        /// <summary>
        /// Resolves the session and target path from the URL, then runs the POST, GET or DELETE
        /// action and writes either HTML for an upload iframe, JSON or plain text.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            HttpRequest request = context.Request;
            HttpResponse response = context.Response;
            ValvoRa.HostConnection fscPro = null;
            string sUserID = null;
            string accessFolder;

            PathTypeEnum folderAttributes = PathTypeEnum.NotFound;
            bool isXFerPath = false;

            // Resets output and disables caching, so listings and downloads always reflect current
            // disk contents.
            response.ClearContent();
            response.ClearHeaders();
            response.Cache.SetCacheability(HttpCacheability.NoCache);

            
            try
            {
                // .fvsf  holds sessionKey and/or folder (indicating a folder to return/access)
                string[] urlSegs = request.Url.Segments;
                // For "/app/root.fvsf/KEY/1/sub/a.txt" the segments are "/", "app/", "root.fvsf/",
                // "KEY/", "1/", "sub/", "a.txt"; the loop stops with i just past "root.fvsf/".
                // Without a ".fvsf/" segment, i ends at Length and the next index throws, giving a
                // 500.
                string urlEndPart = null;
                int i = 0;
                while ( i < urlSegs.Length)
                {
                    urlEndPart =  urlSegs[i++];
                    if ( urlEndPart.EndsWith(".fvsf/"))
                        break;
                }

                // Case-sensitive: any .fvsf segment not starting with "root" selects transfer
                // mode.
                isXFerPath = !urlEndPart.StartsWith("root");
                string sParam = urlSegs[i++];
                // Only root mode has a folder ID segment; in transfer mode the path starts right
                // after the key.
                string folderIDNumStr = !isXFerPath && i < urlSegs.Length ? FixPathPart(context, urlSegs[i++]) : null;
                string file = i < urlSegs.Length ? FixPathPart(context, urlSegs[i++]) : "";
                string requestType = request.RequestType.ToLower();
                string uploadHostName = null;
                string xferType = "?";
                // The remaining segments are joined with backslashes, so the example above yields
                // "sub\a.txt" with folder ID "1".
                while (i < urlSegs.Length)
                    file += @"\" + FixPathPart(context, urlSegs[i++]);


                // WL requires a '/', so kill it off
                if (sParam.EndsWith("/"))
                    sParam = sParam.Substring(0, sParam.Length - 1);

                // Get the /folderID and /path components (if any)
                int folderIDNum = 0;

                // TryParse sets 0 on failure, so a non-numeric ID selects the first base folder.
                if (folderIDNumStr != null)
                    Int32.TryParse(folderIDNumStr, out folderIDNum);

                sParam = SCWebSvc.GetSessionKey(request, sParam);   // Map Request Sessionkey key into one SCWebSvc can deal withs
                // Fills uploadHostName by ref; a null user sends the request to the 400 branch.
                sUserID = ValvoRa.HostConnection.GetSessionUser(sParam, ref uploadHostName);

                if (sUserID != null)
                {
                    List<string> folders = null;
                    string folderTitle = null;
                    Dictionary<string, string> reservedFolders = null; ;
                    string alert = null;
                    if (isXFerPath)
                    {
                        // POST writes into xfersTo and every other method reads from xfersFrom,
                        // both under the transfer root.
                        string xferFolder = System.IO.Path.Combine(ValvoRa.HostConnection.GetXferRootFolder(), requestType == "post" ? "xfersTo" : "xfersFrom");
                        file = System.IO.Path.Combine(xferFolder, file);
                        if (!IsInsideFolder(xferFolder, file))
                            throw new UnauthorizedAccessException("The requested path is outside of the transfer folder.");
                        // Treated as a file without checking the disk, so a GET for a missing
                        // transfer file reaches WriteFile and the 500 handler instead of 404.
                        folderAttributes = PathTypeEnum.File;
                    }
                    else
                    {
                        // See if user has a xfer Folder already
                        string cachedXferFolder = ValvoRa.HostConnection.GetSessionFolder(sParam);
                        // The first base folder is cached per session, but MapUserToFolder runs
                        // either way because the folder list and access map are needed below.
                        if ( string.IsNullOrEmpty(cachedXferFolder))
                        {
                            // If not, fetch it and cache
                            folders = MapUserToFolder(uploadHostName, sUserID, out reservedFolders, out folderTitle);
                            cachedXferFolder = folders[0];
                            ValvoRa.HostConnection.SetSessionFolder(sParam, cachedXferFolder);
                            SCWebSvc.WriteToLog("SessionFolders", String.Format("UserID '{0}' Mapped to Folder '{1}'", sUserID, cachedXferFolder));
                        }
                        else
                        {
                            // Otherwise get the standard mapping info
                            folders = MapUserToFolder(uploadHostName, sUserID, out reservedFolders, out folderTitle);
                        }

                        // Only the cached first folder is created on demand; other base folders
                        // must already exist.
                        if (!Directory.Exists(cachedXferFolder))
                        {
                            Directory.CreateDirectory(cachedXferFolder);
                            SCWebSvc.WriteToLog("SessionFolders", String.Format("UserID '{0}'-- Folder {1} did not exist and was created...", sUserID, cachedXferFolder));
                        }

                        // A folder ID beyond the list or negative throws and gives a 500. If the
                        // decoded path is rooted, Path.Combine returns it unchanged, and the check
                        // below rejects it unless it lies within the base.
                        file = Path.Combine(folders[folderIDNum], file);
                        if (!IsInsideFolder(folders[folderIDNum], file))
                            throw new UnauthorizedAccessException("The requested path is outside of the session folder.");
                        // In root mode the target may be a file, a directory or missing, and each
                        // request type branches on this.
                        folderAttributes = FileOrDirectory(file);
                    }


                    switch (requestType)
                    {
                        case "post":
                            // The POST action comes from the "sf_action" form field.
                            string action = request.Form["sf_action"];

                            switch (action)
                            {
                                case "upload":
                                    HttpPostedFile uploadedfile = null;
                                    try
                                    {
                                        //write the file to the folder
                                        uploadedfile = request.Files["uplFile"];
                                        // A missing or zero-length upload goes to the "no file"
                                        // reply instead of being saved.
                                        if (uploadedfile != null && uploadedfile.ContentLength > 0)
                                        {

                                            // Keeps only the file name, so a client that sends a
                                            // full local path has it stripped.
                                            var fileName = Path.GetFileName(uploadedfile.FileName);
                                            // For uploads, the path itself is the target
                                            // directory, so its own name is checked.
                                            accessFolder = GetLastFolder(file);

                                            // Transfer mode, or U on the folder, allows
                                            // overwriting; with only W, just new names are saved.
                                            bool alwaysAccess = isXFerPath || CheckAccess(accessFolder, reservedFolders, UPDATE_ACCESS);

                                            if (isXFerPath)
                                            {
                                                // Prefixes the first underscore-delimited part of
                                                // the key: key "42_abc" and "data.txt" give
                                                // "Sess42_data.txt", which GET later strips back to
                                                // "data.txt".
                                                string[] keys = sParam.Split('_');
                                                fileName = String.Format("Sess{0}_{1}", keys[0], fileName);
                                                // Created only for transfer uploads; the finally
                                                // block ends and disconnects it.
                                                fscPro = new ValvoRa.HostConnection();
                                                fscPro.sessionKey = sParam;
                                                xferType = request.Form["sf_type"];
                                            }

                                            response.StatusCode = 200;
                                            response.ContentType = "text/html";
                                            if (alwaysAccess || CheckAccess(accessFolder, reservedFolders, WRITE_ACCESS))
                                            {
                                                string saveName = Path.Combine(file, fileName);
                                                // SaveAs overwrites an existing file, which is
                                                // allowed only when alwaysAccess holds.
                                                if ( alwaysAccess || !File.Exists(saveName))
                                                {
                                                    uploadedfile.SaveAs(saveName);
                                                    response.Write(UploaderResponse(true, xferType, "", "File " + uploadedfile.FileName + " Uploaded successfully..."));
                                                    if (isXFerPath)
                                                    {
                                                        xferType = request.Form["sf_type"];
                                                        // 3270 sends the saved file to the host with the
                                                        // form's remote name and options, SMAC passes the
                                                        // saved path to the macro host, and any other type
                                                        // only signals that the file is ready.
                                                        if (xferType == "3270")
                                                        {
                                                            string remoteFile = request.Form["sf_hostFName"];
                                                            // Uri.UnescapeDataString throws on a null value, so
                                                            // a missing sf_options ends in the upload catch
                                                            // block.
                                                            string options = Uri.UnescapeDataString(request.Form["sf_options"]);
                                                            fscPro.logText("File3270Xfer", "File '" + fileName + "' is ready to SEND...");
                                                            // Appended after the HTML reply already written, so
                                                            // the body carries both.
                                                            response.Write(fscPro.send3270File(Path.GetFileName(fileName), remoteFile, options));
                                                        }
                                                        else if (xferType == "SMAC")  
                                                        {
                                                            fscPro.logText("FileSMACXfer", "File '" + fileName + "' is ready to process...");
                                                            ZendeTia.MacroHost.ClientMacroResponse(sParam, context, new object[] { saveName });
                                                        }

                                                        else
                                                        {
                                                            fscPro.logText("FileXfer", "File '" + fileName + "' is ready...");
                                                            fscPro.xferSendFileReady(fileName);
                                                        }
                             
                                                    }
                                                    
                                                }
                                                else 
                                                {
                                                    response.Write(UploaderResponse(true, xferType, "", string.Format("File {0}-- Sorry this file already exists and you do not have update/replace rights to the folder {1}...", uploadedfile.FileName, accessFolder)));
                                                }
                                            }
                                            else
                                            {
                                                response.Write(UploaderResponse(true, xferType, "", string.Format("File {0}-- Sorry you do not have upload rights to the folder {1}...",uploadedfile.FileName, accessFolder) ));
                                            }
                                        }
                                        else
                                        {
                                            response.StatusCode = 200;
                                            alert = "\"" + "POST:" + action + "\"";
                                            alert +=", no file was selected or uploaded...";
                                            response.ContentType = "text/html";
                                            response.Write(UploaderResponse(false, xferType, alert, alert));
                                        }
                                    }
                                    catch (Exception ex2)
                                    {
                                        // Drops any partial output; the status stays 200 and the
                                        // HTML passes the failure to the parent page's callback.
                                        response.ClearContent();
                                        response.ClearHeaders();
                                        response.StatusCode = 200;
                                        response.ContentType = "text/html";
                                        alert = String.Format("UserID '{0}' Exception handling Session Folder File Upload Request for File \"{1}\"-- {2}", sUserID,
                                                                   uploadedfile == null ? "Invalid Name" : uploadedfile.FileName, ex2.Message);
                                        response.Write(UploaderResponse(false, xferType, alert, "File Upload Failed"));
                                        SCWebSvc.WriteToLog("SessionFolders", alert + "--" + ex2.ToString());
                                    }
                                    break;
                                case "createFolder":
                                    response.StatusCode = 200;
                                    response.ContentType = "application/json";
                                    // Checked against both name rules below before any disk
                                    // access.
                                    string newFolderName = request.Form["newFolderName"];

                                    // Must have valid path and file names on client and server side as data
                                    // can be manipulated on the client side.
                                    if (IsValidFileName(newFolderName, true) && IsValidFileName(newFolderName, false))
                                    {
                                        bool failed = false;
                                        string failMessage = null;
                                        // Here the path is the parent in which the new folder
                                        // goes, and C on that parent is required.
                                        accessFolder = GetLastFolder(file);
                                        if (CheckAccess(accessFolder, reservedFolders, CREATE_ACCESS))
                                        {
                                            var newFolder = Path.Combine(file, newFolderName);
                                            if (Directory.Exists(newFolder))
                                            {
                                                failed = true;
                                                failMessage = "A directory with the same name already exists.";
                                            }

                                            try
                                            {
                                                // Directory.CreateDirectory will succeed if directory already exists
                                                Directory.CreateDirectory(Path.Combine(file, newFolderName));
                                            }
                                            catch (Exception ex)
                                            {
                                                failed = true;
                                                failMessage = "Exception \"" + ex.Message + "\" occured creating the new directory.";
                                            }
                                        }
                                        else
                                        {
                                            failed = true;
                                            failMessage = String.Format("You are not allowed to create folders in the folder {0}", accessFolder);
                                        }
                                        if (!failed)
                                        {
                                            response.Write("{\"status\":\"ok\"}");
                                        }
                                        else
                                        {
                                            response.Write("{\"status\":\"invalid\",\"message\":\"" + failMessage.Replace("\"", "\\\"") + "\"}");
                                        }
                                    }
                                    else
                                    {
                                        response.Write("{\"status\":\"invalid\",\"message\":\"Invalid Folder Name\"}");
                                    }
                                    break;
                                // Unsupported POST actions get a 500 with the message in both the
                                // status description and the body.
                                default:
                                    response.ClearContent();
                                    response.ClearHeaders();
                                    response.StatusCode = 500;
                                    response.ContentType = "text/plain";
                                    alert = "Request was for HTTP request \"POST:" + action + "\", which is not supported.  Supported requests include POST:upload and POST:createFolder";
                                    response.StatusDescription = alert;
                                    response.Write(alert);
                                    break;
                            }
                            break;

                        case "get":

                            switch (folderAttributes)
                            {
                                // A missing path gets a bare 404 with no body.
                                case PathTypeEnum.NotFound:
                                    response.StatusCode = 404;
                                    break;
                                case PathTypeEnum.File:

                                    // Check the rights from the parent folder
                                    var hasRights = isXFerPath;
                                    // Read rights come from the containing folder, so
                                    // "...\reports\a.txt" needs R on "reports".
                                    if (!hasRights)
                                    {
                                        accessFolder = GetLastFolder(Path.GetDirectoryName(file));
                                        hasRights = CheckAccess(accessFolder, reservedFolders, READ_ACCESS);
                                    }

                                    if (hasRights)
                                    {
                                        var outFileName = Path.GetFileName(file);
                                        // Strips up to the first underscore for any name starting
                                        // "Sess", undoing the transfer prefix for the download
                                        // name.
                                        if (outFileName.StartsWith("Sess"))
                                        {
                                            int underscorePos = outFileName.IndexOf('_');
                                            if (underscorePos != -1)
                                                outFileName = outFileName.Substring(underscorePos + 1);
                                        }

                                        // The extension comes from the last dot anywhere in the
                                        // raw URL, query included; a URL with no dot yields
                                        // ".txt".
                                        response.ContentType = MimeTypeMap.MimeTypeMap.GetMimeType(GettingExtension(context.Request.RawUrl));
                                        response.AddHeader("Content-Disposition", "attachment; filename=\"" + outFileName + "\"");

                                        response.StatusCode = 200;
                                        // With readIntoMemory true the content is buffered first,
                                        // which lets a transfer file be deleted right afterwards.
                                        response.WriteFile(file, true);
                                        try
                                        {
                                            // Transfer downloads are one-shot: the file is removed
                                            // after sending, and any delete failure is ignored.
                                            if (isXFerPath)
                                                File.Delete(file);
                                        }
                                        catch (Exception) { }
                                    }
                                    else
                                    {
                                        // A non-standard 550 status signals denied read rights.
                                        response.StatusCode = 550;
                                    }
                                    break;
                                case PathTypeEnum.Directory:

                                    // With no folder ID segment the reply is an array with one
                                    // entry per base folder; with one it is a single object
                                    // holding only "children".
                                    bool isRoot = folderIDNumStr == null;
                                    
                                    response.ContentType = "application/json";
                                    response.StatusCode = 200;
                                    if (isRoot)
                                    {
                                        accessFolder = GetLastFolder(file);
                                        string rootAccess;
                                        if (!reservedFolders.TryGetValue(accessFolder, out rootAccess))
                                        {
                                            rootAccess = ALLACCESS;
                                        }
                                        response.Write("[{\"folderID\":0, \"folderTitle\":\"" + context.Server.HtmlEncode(folderTitle) + "\",\"access\":\"" + rootAccess + "\",");
                                    } else
                                        response.Write("{");

                                    response.Write("\"children\":[");
                                    // Depth 1 lists immediate files and subfolders without
                                    // nesting.
                                    response.Write(GetFolderList(file, 1, reservedFolders));
                                    response.Write("]}");

                                    // Further base folders follow folder 0, using their list index
                                    // as folderID and their path, backslashes doubled, as the
                                    // title; this loop reuses the file variable.
                                    if (isRoot && folders.Count > 1)
                                    {
                                        for (int j = 1; j < folders.Count; ++j)
                                        {
                                            string access;
                                            file = folders[j];
                                            accessFolder = GetLastFolder(file);
                                            if ( accessFolder == null || !reservedFolders.TryGetValue(accessFolder, out access))
                                            {
                                                access = ALLACCESS;
                                            }

                                            response.Write(",{\"folderID\":" + j +",\"folderTitle\":\"" + context.Server.HtmlEncode(file.Replace(@"\", @"\\")) + "\",\"access\":\"" + access + "\",");
                                            response.Write("\"children\":[");
                                            response.Write(GetFolderList(file, 1, reservedFolders));
                                            response.Write("]}");
                                        }
                                    }

                                    if (isRoot)
                                        response.Write("]");
                                    break;
                            }
                            break;

                        case "delete":
                            response.ContentType = "text/plain";
                            response.StatusCode = 200;
                            // Delete rights come from the containing folder's D letter, for files
                            // and folders alike.
                            accessFolder = GetLastFolder(Path.GetDirectoryName(file));
                            if (!CheckAccess(accessFolder, reservedFolders, DELETE_ACCESS))
                            {
                                response.Write(file + " cannot be deleted as it you are not authorized to delete from " + accessFolder + ".");
                            }
                            else
                            {
                                switch (folderAttributes)
                                {
                                    case PathTypeEnum.NotFound:
                                        response.StatusCode = 404;
                                        break;
                                    case PathTypeEnum.File:
                                        File.Delete(file);
                                        response.Write("DELETED: " + file);
                                        break;
                                    case PathTypeEnum.Directory:
                                        //Determine if Directory is not empty
                                        var fileCount = Directory.GetFiles(file, "*.*", SearchOption.AllDirectories).Length;
                                        if (fileCount == 0)
                                        {
                                            Directory.Delete(file);
                                            response.Write("DELETED: " + file);
                                        }
                                        else
                                        {
                                            response.Write("Folder " + file + " cannot be deleted as it is not empty--only empty folders can be deleted.");
                                        }
                                        break;
                                }
                            }
                            break;
                        // Methods other than GET, POST and DELETE get a 500 naming the supported
                        // set.
                        default:
                            response.ClearContent();
                            response.ClearHeaders();
                            response.StatusCode = 500;
                            response.ContentType = "text/plain";
                            alert = "Request was for HTTP request \"" + request.RequestType + "\", which is not supported.  Supported requests include GET, DELETE and POST";
                            response.StatusDescription = alert;
                            response.Write(alert);
                            break;
                    }
                }
                else
                {
                    // No user for the session key: a 400 with an explanatory text body.
                    response.ClearContent();
                    response.ClearHeaders();
                    response.StatusCode = 400;
                    response.ContentType = "text/plain";
                    response.StatusDescription = "Invalid Request -- Session expired or not available at this time to provide Session Folder Operations";
                    response.Write("The Request contained an invalid or expired Session request and no Session Folder Operations are currently available...");
                }
            }
            catch (Exception ex)
            {
                // Any unhandled failure yields a 500 whose body holds the full exception text, and
                // the same text is logged with the user ID.
                response.ClearContent();
                response.ClearHeaders();
                response.StatusCode = 500;
                response.ContentType = "text/plain";
                response.StatusDescription = "Exception handling Session Folder request: " + ex.Message;
                response.Write(ex.ToString());
                SCWebSvc.WriteToLog("SessionFolders", String.Format("UserID '{0}' Exception handling Session Folder request: {1}", sUserID, ex.ToString()));
            }
            finally
            {
                try
                {
                    // A connection exists only after a transfer upload; the transfer is ended only
                    // when its status is Sent.
                    if (fscPro != null && fscPro.connected)
                    {
                        if (isXFerPath)
                        {
                            if (fscPro.XferStatus == ValvoRa.XferStatus.Sent)
                            {
                                // Tell the sender the xfer is complete provided the client properly 
                                // cancelled the transfer.
                                fscPro.endFileXfer();
                            }
                        }

                        // Disconnect errors are swallowed so they cannot replace the response
                        // already written.
                        fscPro.disconnect("reserve");
                    }
                }
                catch (Exception ex) 
                {
                }
            }
        }

        /// <summary>
        /// Builds the HTML page loaded into the upload iframe; its script calls a parent function,
        /// chosen by transfer type, with the success flag and alert.
        /// </summary>
        private string UploaderResponse(bool success, string xferType, string alert, string message)
        {
            string showStatus;
            switch ( xferType)
            {
                case "3270":
                    showStatus = "flow.macs.XFWin.SendStatus";
                    break;
                case "SMAC":
                    showStatus = "flow.macs.SMWin.SendStatus";
                    break;
                default:
                    showStatus = "UploadResponse";
                    break;
            }
            // Write response TO IFrame
            var builder = new StringBuilder();
            builder.Append("<!DOCTYPE html>\r\n");
            builder.Append("<html xmlns=\"http://www.w3.org/1999/xhtml\">\r\n");
            builder.Append("<head>");
            builder.Append("<title>Privitec Session Folders Uploader Results</title>");
            builder.Append("<script type=\"text/javascript\">");
            // Backslashes and single quotes are escaped so the alert fits a single-quoted script
            // string, and try/catch ignores a missing parent function.
            builder.Append("try{parent." + showStatus + "(" + (success ? "true" : "false") + ",'" + alert.Replace(@"\", @"\\").Replace("'", @"\'") + "');" + "}catch(e){}");
            builder.Append("</script></head>");
            builder.Append("<body>");
            // CRLF pairs become line breaks in the visible message.
            builder.Append("<div>" + message.Replace("\r\n", "<br/>") + "</div>");
            builder.Append("</body>");
            builder.Append("</html>");
            return builder.ToString();
        }
        //
        // Helper - Convert the path to a folder structure with recursion 
        //
        public string GetFolderList(string path, int depth, Dictionary<string, string> reservedFolders)
        {
            // Collects the recursive listing into one string of comma-separated JSON objects,
            // without enclosing brackets, which the caller adds.
            StringBuilder builder = new StringBuilder();
            GetFolderListRecurse(path, depth, builder, reservedFolders);
            return builder.ToString();
        }

        /// <summary>
        /// Emits files first, then folders visible to the user; one "first" flag spans both loops
        /// so commas fall only between entries.
        /// </summary>
        public void GetFolderListRecurse(string path, int depth, StringBuilder sb, Dictionary<string, string> reservedFolders)
        {
           string thisAccess;

            bool first = false;
            DirectoryInfo di = new DirectoryInfo(path);
            // GetFiles and GetDirectories throw for a missing or unreadable folder, which ends in
            // the request's 500 handler.
            FileInfo[] fi = di.GetFiles();
            // Decrement the depth to recurse folders and break when it hits 0

            depth -= 1;
            // Add all the files from this dir
            foreach (FileInfo f in fi)
            {
                if (first)
                {
                    sb.Append(",");
                }
                else
                {
                    first = true;
                }
                sb.Append("{\"name\":\"" + f.Name + "\",");
                sb.Append("\"type\":\"file\",");
                sb.Append("\"size\":" + f.Length + ",");
                // Dates use ToString() with the server's current culture, so their format depends
                // on server settings.
                sb.Append("\"date\":\"" + f.LastWriteTime.ToString() + "\"}");
            }

            // Get all the folders from this dir (and recurse...)
            var dirs = di.GetDirectories();
            foreach (DirectoryInfo dir in dirs)
            {
                // Folder names are lowercased for lookup; unlisted folders get ALLACCESS.
                if (!reservedFolders.TryGetValue(dir.Name.ToLower(), out thisAccess))
                {
                    thisAccess = ALLACCESS;
                }

                // A folder without R or V is left out along with everything under it; for example,
                // "W" alone hides it.
                if (thisAccess.Contains(READ_ACCESS) || thisAccess.Contains(VIEW_ACCESS))
                {
                    if (first)
                    {
                        sb.Append(",");
                    }
                    else
                    {
                        first = true;
                    }
                    //Write the top level directory out
                    sb.Append("{\"name\":\"" + dir.Name + "\",");
                    sb.Append("\"type\":\"folder\",");
                    sb.Append("\"date\":\"" + dir.LastWriteTime.ToString() + "\",");
                    sb.Append("\"access\":\"" + thisAccess + "\"");

                    // If we haven't hit the max level, recurse into the children folders
                    if (depth > 0)
                    {
                        sb.Append(",\"children\":[");
                        GetFolderListRecurse(dir.FullName, depth, sb, reservedFolders);
                        sb.Append("]");
                    }
                    // End directory
                    sb.Append("}");
                }
            }
        }

        /// <summary>
        /// Returns the text from the last dot to the end, e.g. ".pdf" for "/x/a.pdf". For
        /// "/x/root.fvsf/K/0/readme" it returns ".fvsf/K/0/readme".
        /// </summary>
        public string GettingExtension(string rawUrl)
        {
            int i = rawUrl.LastIndexOf('.');
            if (i == -1)
                return ".txt";
            else
                return rawUrl.Substring(i);
            
        }

    }
}
