using System;
using System.Collections.Generic;
using System.Threading;
using System.Web;
using System.Xml;
using OBVOZA;

namespace OBVOZA.Tests
{
    /// <summary>
    /// A session's user at the simulated host, driven through the service's admin port: connect,
    /// type into the screen's input fields with an AID key, stop.
    /// </summary>
    public class SimSession
    {
        public readonly FVTermServer server;
        public readonly string id;

        public SimSession(FVTermServer server, bool record)
        {
            this.server = server;
            XmlDocument doc = server.SessionCommand("connect", "default", record ? "options=record%3Ayes" : null);
            if (doc == null)
                throw new InvalidOperationException(server.ExceptionInfo);
            id = doc.DocumentElement.GetAttribute("Identifier");
        }

        public XmlElement Screen
        {
            get { return (XmlElement)server.SessionCommand("monitor", id).DocumentElement.SelectSingleNode("Screen"); }
        }

        /// <summary>Types the values into the input fields in screen order, then sends the key.</summary>
        public void Type(string aid, params string[] values)
        {
            XmlElement scn = Screen;
            string nv = "";
            int i = 0;
            foreach (ScreenAttr a in ScreenAttr.Decode(scn.SelectSingleNode("Fields").InnerText))
                if (a.IsInput && i < values.Length)
                {
                    int start = a.offset + 1;
                    nv += "f=" + HttpUtility.UrlEncode((start / 80) + "," + (start % 80) + "," + (a.fieldLength - 1) + "=" + values[i++]) + "&";
                }
            server.SessionCommand("sendkeys", id, nv + "keys=" + HttpUtility.UrlEncode(aid));
        }

        public void Stop()
        {
            server.SessionCommand("stop", id);
        }

        public static void WaitFor(Func<bool> done, int ms = 20000)
        {
            for (int t = 0; t < ms && !done(); t += 100)
                Thread.Sleep(100);
            if (!done())
                throw new TimeoutException();
        }
    }
}
