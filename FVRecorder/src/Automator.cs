/*
 * Drives a live session viewer to a configured starting screen by replaying a stored recording's
 * text lines as user input. The constructor reads the auto-start settings and fetches the
 * recording's text form from the server. DoAutoStart hooks the viewer's change event and runs
 * RunStart on a new thread. RunStart waits for the screen to settle, then feeds each recorded
 * change set to the viewer until a screen-input line matches the configured screen stamp. The
 * event handler and the worker thread communicate through screenChanged and waitPhase.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using OBVOZA;
using System.Web;
using System.Xml;

namespace FVRecorder
{
    public class AutoStarter : IAutoStarter
    {
        private FVTermServer server;
        private Main parent;
        public string autoStartName;
        public string hostName;
        public string hostConnectionOptions;
        public string autoRecordingName;
        public string screenTS;
        /// <summary>
        /// Set by viewer_changeEvent on each change that has no AID pending, and reset by RunStart
        /// before each wait; as a ManualResetEvent it stays signalled until reset.
        /// </summary>
        private ManualResetEvent screenChanged;
        private XmlDocument doc;
        /// <summary>
        /// 0 while an AID is pending, 1 after a screen change, and 2 once RunStart sees updateCount
        /// hold still.
        /// </summary>
        private int waitPhase;
        private SessionViewer viewer;
        /// <summary>
        /// Counts consecutive quiet intervals during the initial settle wait; any update sets it
        /// back to zero.
        /// </summary>
        private int changeCounter;

        public AutoStarter(FVTermServer server, Main main, string autoStartName)
        {
            this.server = server;
            this.parent = main;
            this.autoStartName = autoStartName;
            screenChanged = new ManualResetEvent(false);
            main.settings.GetAutoStart(autoStartName, out this.autoRecordingName, out this.hostName, out this.hostConnectionOptions, out this.screenTS);
            // Fetched once at construction; RunStart reads its Lines/Line elements from this
            // document.
            doc = server.SessionCommand("viewrec", autoRecordingName + ".rec/text", Program.recFolderGetArg);
        }

        public bool DoAutoStart(SessionViewer viewer, XmlElement sessionElem)
        {
            this.viewer = viewer;
            // Subscribed before the thread starts, so changes during the initial settle wait are
            // seen.
            viewer.changeEvent += new OBVOZA.ScreenChangeEvent(viewer_changeEvent);
            ThreadStart start = RunStart;
            Thread thread = new Thread(start);
            thread.Start();
            // Returns at once; the replay runs on the worker thread, and its outcome is not
            // reported here.
            return true;
        }

        private void RunStart()
        {
            // get the lines of the recording in text form
            XmlElement bodyElem = (XmlElement)doc.DocumentElement.SelectSingleNode("Lines");
            XmlNodeList nodes = bodyElem.SelectNodes("Line");
            // wait until the screen stabilizes in its initial state
            changeCounter = 0;
            screenChanged.Reset();
            int count;
            // The screen counts as stable after three consecutive waits of up to 2 seconds with no
            // change in updateCount; for example, quiet, changed, quiet, quiet, quiet exits only
            // after the last three.
            while (changeCounter < 3)
            {
                count = viewer.updateCount;
                screenChanged.WaitOne(2000, true);
                screenChanged.Reset();
                if (viewer.updateCount == count)
                    changeCounter++;
                else
                    changeCounter = 0;
                count = viewer.updateCount;
            }
            // process all the entries in the recording
            foreach (XmlElement lineElem in nodes)
            {
                string type = lineElem.Attributes["Type"].Value;
                switch (type)
                {
                    // Recording metadata and AID output lines need no replay.
                    case "RecInfo":
                    case "AID:OUT":
                        break;
                    case "SCN:IN":
                        // We have come to a (required) screenTS line. End of this custom starter.
                        string ts = lineElem.Attributes["TS"].Value;
                        // Only a matching screen stamp ends the replay; other SCN:IN lines are
                        // passed over.
                        if (ts == screenTS)
                            return;     // we found our initial screen
                        break;
                    case "RecChanges":
                        // this is the meat of the recording--get the changes
                        string newScreenTS;
                        List<FieldChange> fieldChanges = FieldChange.FromXmlLine(lineElem, out newScreenTS);
                        // apply the recorded changes as user input
                        waitPhase = 0;
                        changeCounter = 0;
                        count = viewer.updateCount;
                        screenChanged.Reset();
                        viewer.EnterScreen(newScreenTS, fieldChanges);
                        int iterationCount = 0;
                        // wait until we enter the next stable screen
                        screenChanged.WaitOne(10000, true);
                        count = viewer.updateCount;
                        //waitPhase is 0 if an AID is pending; 1 if the screen may have changed
                        while (waitPhase != 2)
                        {
                            Thread.Sleep(400);
                            if (count == viewer.updateCount)
                                waitPhase = 2;
                            else
                                count = viewer.updateCount;
                            iterationCount++;
                            if (iterationCount > 300)
                                return;
                        }
                        break;
                }

            }
        }


        private void viewer_changeEvent(OBVOZA.SessionViewer sender, ChangeEventArgs e)
        {
            // An AID pending resets waitPhase without signalling, so RunStart is not woken by it.
            if (e.aidPending)
            {
                waitPhase = 0;
                return;
            }
            waitPhase = 1;
            screenChanged.Set();
        }

    }


    /// <summary>
    /// Event data pairing a viewer with a type string; the type is stored privately and has no
    /// accessor here.
    /// </summary>
    public class RecInfoArgs : EventArgs
    {
        public SessionViewer viewer;
        private string type;

        public RecInfoArgs(SessionViewer viewer, string type)
        {
            this.viewer = viewer;
            this.type = type;
        }

    }

}
