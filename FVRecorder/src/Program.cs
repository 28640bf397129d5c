/*
 * Starts the application, parsing the command line to open either the recording manager or a
 * viewer for a single recording. It also holds the optional recordings-folder override, which
 * recFolderGetArg turns into a request argument for server commands such as the one in
 * AutoStarter. Any exception during startup is shown in a message box instead of ending the
 * process silently.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Web;

namespace FVRecorder
{
    static class Program
    {
        /// <summary>
        /// Null unless /recfolder named an existing folder; when it is set, Main makes sure it ends
        /// with a backslash.
        /// </summary>
        public static string activeRecFolder;

        public static string recFolderGetArg
        {
            get
            {
                // Null means no folder argument, so callers such as AutoStarter pass null to
                // SessionCommand.
                if (activeRecFolder == null) return null;
                return "recfolder=" + HttpUtility.UrlEncode(activeRecFolder);
            }
        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // Index 0 holds the program path, so user arguments start at index 1.
                string[] strings = Environment.GetCommandLineArgs();
                string recName = null;
                if (strings.Length > 1)
                {
                    // After the help box recName is still null, so the main window opens anyway.
                    if (strings[1] == "/?" || strings[1] == "-?")
                        System.Windows.Forms.MessageBox.Show("FVRecorder Command Line Options:\r\n\t[/recfolder folderOverride] Will specify recording folder to use\r\n\t/? Will display this help\r\n\tRecordingFileName Will open just the viewer, for a specific recording file name.\r\nExamples:\r\n\r\n\tFVRecorder Insure.rec\r\n\t\t(Displays the Insure.rec recording directly)\r\n\r\n\tFVRecorder /recfolder \"c:\\FVProjects\\MyProject\\recordings\"\r\n\t\t(Opens manager with the specified folder as the recordings folder)\r\n\r\n\tFVRecorder /recfolder \"c:\\FVProjects\\MyProject\\recordings\" MyRecording.rec\r\n\t\t(Opens MyRecordings.rec in the specified recordings folder)", "FVRecorder Command Line Help");
                    else if (strings.Length > 2)
                    {
                        // The switch is matched case-insensitively; with three or more arguments
                        // and no switch, none are used, so "FVRecorder a.rec b" opens the main
                        // window.
                        if (strings[1].ToLower() == "/recfolder" || strings[1].ToLower() == "-recfolder")
                        {
                            if (Directory.Exists(strings[2]))
                            {
                                activeRecFolder = strings[2];
                                if (!activeRecFolder.EndsWith(@"\")) activeRecFolder += @"\";
                            }
                            else
                                System.Windows.Forms.MessageBox.Show("The folder name following the /recfolder switch, \"" + strings[2] + "\" is not found--please specify an existing folder name when using this switch", "Recording Folder Not Found");

                            // A recording name after the folder is used even if the folder was not
                            // found.
                            if (strings.Length > 3) recName = strings[3];
                        }
                    }
                    else
                        recName = strings[1];
                }
                if (recName == null)
                    Application.Run(new FVRecorder.Main());
                else
                {
                    // The Main form is created only to supply its server to the viewer; the viewer
                    // is the form that runs.
                    Main form = new Main();
                    Application.Run(new ViewRecording(form, form.server, recName, false));
                }
            }
            catch (System.Exception besh)
            {
                // This also catches exceptions thrown while either form is running, not only
                // during setup.
                MessageBox.Show("Exception during initialization: " + besh.ToString(), "Environment Failure");
            }
        }
    }
}
