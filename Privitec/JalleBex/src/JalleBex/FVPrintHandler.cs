/*
 * Serves a session's print files over HTTP. The last URL segment names the file and the one before
 * it the session key, which is resolved to that session's print folder through the host
 * connection. A GET first renames the file with an "S" prefix to mark it served, then streams it
 * in 10240-byte chunks; a later request for the unprefixed name falls back to the renamed file. A
 * HEAD returns only the type and length. Responses are 401 when no folder is found, 404 for a bad
 * or missing file, and 500 with a log entry on any exception.
 */
using System;
using System.Web;
using ValvoRa;
using System.IO;
using MimeTypes;

namespace JalleBex
{
    /// <summary>
    /// Implement a simple HttpHandler to serve print file requests from a client session.
    /// Need to locate the URL keys and get their session print folder from the HostConnection.
    /// 
    /// On first HTTP GET for a file, it is renamed with a prefix of "S" to mark it as served, in case
    /// LPA does a Rename Printfile request.
    /// </summary>
    public class FVPrintHandler : IHttpHandler
    {
        /// <summary>
        /// False tells ASP.NET not to reuse one handler instance across requests.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }

        void LogIt(string text)
        {
            try
            {
                Privitec.JalleBex.SCWebSvc.WriteToLog("FVPrint", text);
            }
            catch (Exception) { }
        }

        const int bufSize = 10240;
        public void ProcessRequest(HttpContext context)
        {
            HttpRequest request = context.Request;
            HttpResponse response = context.Response;

            response.ClearContent();
            response.ClearHeaders();
            try
            {
                string[] segments = request.Url.Segments;

                // Uri.Segments keep their trailing slash, so for /x/ABC/out.pdf this is "ABC/" and
                // the file is "out.pdf". The slash is cut off before the key lookup.
                string slug = segments[segments.Length - 2];                            // Session Key.
                string printFolder = null;
                string file = segments[segments.Length - 1];                            // File requested.
                bool headOnly  = request.RequestType.ToLower() == "head";
                bool diagnostics = slug == "FVC33838/";                                 // Diagnostic mode...
                if (diagnostics)
                {
                    file = "FVPB201.pdf";
                    printFolder = @"C:\ProgramData\Privitec\DataXFer\TestFiles\FVPB201.pdf";
                }
                else
                {
                    slug = Privitec.JalleBex.SCWebSvc.GetSessionKey(request, slug.Substring(0, slug.Length - 1));    // Get Valid Session
                    printFolder = HostConnection.GetSessionPrintFolder(slug);
                    if (printFolder != null)
                    {
                        // Rejects empty names, "." and "..", and any name with characters that are
                        // invalid in a file name, path separators included, so the name cannot add
                        // directory parts to the joined path.
                        if (!IsPlainFileName(file))
                        {
                            response.StatusCode = 404;
                            return;
                        }
                        // From here on printFolder holds the full file path, not the folder.
                        printFolder = printFolder + "\\" + file;
                    }
                }

                if (printFolder != null)
                {
                    // Names that already start with S are never renamed.
                    bool shouldMove = !file.StartsWith("S");         // Needs Served prefix applied
                    FileInfo requestedFile = new FileInfo(printFolder);
                    bool requestedFileExists = requestedFile != null && requestedFile.Exists;

                    // Example: the first GET for out.pdf renames it to Sout.pdf. A later request
                    // for out.pdf finds it missing, serves Sout.pdf and leaves it in place.
                    if (!requestedFileExists)
                    {
                        string altFileName = Path.Combine(Path.GetDirectoryName(printFolder), "S" + file);
                        if (File.Exists(altFileName))
                        {
                            shouldMove = false;
                            printFolder = altFileName;
                            requestedFile = new FileInfo(altFileName);
                            requestedFileExists = true;
                        }
                    }
                    if (requestedFileExists)
                    {
                        // From system's magic list...
                        response.ContentType = MimeTypeMap.GetMimeType(GettingExtension(context.Request.RawUrl));
                        response.StatusCode = 200;
                        // HEAD sends only the length and neither renames nor reads the file.
                        if (headOnly)
                        {
                            response.BufferOutput = false;
                            response.AddHeader("Content-Length", requestedFile.Length.ToString());
                        }
                        else
                        {
                            if (shouldMove)
                            {
                                // Rename with the "S" prefix so the Session Folder monitor
                                // can erase Served files on the next DataXFer session...
                                string servedFileName = Path.Combine(Path.GetDirectoryName(printFolder), "S" + file);
                                File.Move(printFolder, servedFileName);
                                printFolder = servedFileName;
                            }

                            // Opens the path after any rename, so the bytes come from the served
                            // name.
                            using (FileStream inputStream = new FileStream(printFolder, FileMode.Open, FileAccess.Read))
                            {
                                byte[] outBuffer = new byte[bufSize];
                                while (true)
                                {
                                    int readByteCount = inputStream.Read(outBuffer, 0, bufSize);
                                    if (readByteCount == 0)
                                    {
                                        break;
                                    }
                                    response.OutputStream.Write(outBuffer, 0, readByteCount);
                                    if (readByteCount < bufSize)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        response.StatusCode = 404;
                    }
                }
                else
                {
                    // Reached when the session key gives no print folder.
                    response.StatusCode = 401;
                    response.ContentType = "text/plain";
                    response.StatusDescription = "Invalid Request -- Session expired or not available at this time to provide Print files";
                    response.Write("The Request contained an invalid or expired Session request and no print files are currently available...");
                }
            }
            catch (Exception ex)
            {
                LogIt(string.Format("Exception-{0}", ex.ToString()));
                // The response is cleared again so no partial file data or headers come before the
                // 500 text.
                response.ClearContent();
                response.ClearHeaders();
                response.StatusCode = 500;
                response.ContentType = "text/plain";
                response.StatusDescription = "Exception handling print request";
                response.Write("An error occurred while handling the print request.");
            }

        }

        private static bool IsPlainFileName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && name != "." && name != ".."
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        public String GettingExtension(String rawUrl)
        {
            // Takes everything from the last dot of the raw URL, giving ".pdf" for /x/ABC/out.pdf.
            // A URL with no dot maps to ".txt".
            int index = rawUrl.LastIndexOf('.');
            if (index == -1) return ".txt";
            else return rawUrl.Substring(index);
        }
    }
}
