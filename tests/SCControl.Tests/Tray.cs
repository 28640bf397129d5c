using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace FVTaskBar.Tests
{
    // Drives the tray forms as a user does: clicks their menu items, answers their message boxes (a timer on the
    // test thread answers every box, so none blocks) and collects the balloon texts their services send.
    public class Tray : IDisposable
    {
        public static readonly string Out = Environment.GetEnvironmentVariable("OUT");
        public readonly FVControl Control;
        public readonly SimControl Sim;
        public readonly List<string> Balloons = new List<string>();
        public readonly List<string> Boxes = new List<string>();
        public DialogResult Answer = DialogResult.Yes;
        public Func<Form, bool> OnModal = f => false;   // handles a modal form itself (true) or leaves it to Answer
        readonly System.Windows.Forms.Timer boxCloser = new System.Windows.Forms.Timer();

        public Tray()
        {
            Registry.autoStartFlags = 3;
            boxCloser.Interval = 200;
            HashSet<Form> seen = new HashSet<Form>();
            boxCloser.Tick += delegate
            {
                // The balloons the forms show themselves (not through their service's StatusNewInfo).
                foreach (Form balloon in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "BalloonWindow" && seen.Add(f)).ToArray())
                    lock (Balloons) Balloons.Add(Property(balloon, "Title") + ": " + balloon.Text);
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal && seen.Add(f)).ToArray())
                {
                    if (OnModal(box))
                        continue;
                    Boxes.Add(box.Text + ": " + string.Join(" ", box.Controls.Cast<Control>().Select(c => c.Text)) + Field(box, "msgbox_text"));
                    box.DialogResult = Answer;
                }
            };
            boxCloser.Start();
            Control = new FVControl();
            IntPtr handle = Control.Handle;
            Sim = Application.OpenForms.OfType<SimControl>().Last();
            handle = Sim.Handle;
            Control.service.StatusNewInfo += info => { lock (Balloons) Balloons.Add(info.title + ": " + info.text); };
            Sim.service.StatusNewInfo += info => { lock (Balloons) Balloons.Add(info.title + ": " + info.text); };
        }

        static object Property(object o, string name)
        {
            return o.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
        }

        static string Field(object o, string name)
        {
            FieldInfo f = o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
            return f == null ? "" : " " + f.GetValue(o);
        }

        public static void Click(Form form, string item)
        {
            ((ToolStripMenuItem)form.GetType().GetField(item, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).PerformClick();
        }

        // Pumps the forms' messages until the condition holds; fails after the timeout.
        public static void WaitFor(Func<bool> condition, string what, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out waiting for " + what);
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        public bool Balloon(string text)
        {
            lock (Balloons) return Balloons.Any(b => b.Contains(text));
        }

        public static bool PortOpen(int port)
        {
            try
            {
                using (TcpClient c = new TcpClient())
                {
                    c.Connect("127.0.0.1", port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            boxCloser.Stop();
            // Mono's NotifyIcon(IContainer) does not join the container, so the forms' Dispose leaves the icons to
            // the finalizer, which fails once the display connection is gone: dispose them here.
            foreach (Form form in new Form[] { Sim, Control })
            {
                ((NotifyIcon)form.GetType().GetField("notifyIcon1", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).Dispose();
                form.Dispose();
            }
            Application.DoEvents();
        }
    }
}
