// Stand-in for MMC 3.0's snap-in base types (Microsoft.ManagementConsole): the snap-in, its settings
// attribute, image list and installer base. Only the members the OBVOZA snap-in (005) uses; the console
// that runs them is ConsoleHost/ConsoleWindow in this folder.
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

[assembly: InternalsVisibleTo("OBVOZA.SnapIn.Tests")]
// The console start (Host\Program.cs, built as MMCSnapIn\OBVOZA.exe).
[assembly: InternalsVisibleTo("OBVOZAConsole")]

namespace Microsoft.ManagementConsole
{
    /// <summary>Marks a snap-in class; MMC shows DisplayName as the console's title.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class SnapInSettingsAttribute : Attribute
    {
        public SnapInSettingsAttribute(string guid)
        {
            Guid = guid;
        }

        public string Guid { get; private set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
    }

    /// <summary>Images of the scope tree and result list, by index.</summary>
    public sealed class SnapInImageList
    {
        internal readonly ImageList ImageList = new ImageList();

        internal SnapInImageList()
        {
            ImageList.ColorDepth = ColorDepth.Depth32Bit;
            ImageList.ImageSize = new Size(16, 16);
        }

        public void Add(Image image)
        {
            ImageList.Images.Add(image);
        }
    }

    /// <summary>Base of every snap-in: the console creates one and shows its RootNode.</summary>
    public abstract class SnapIn
    {
        private readonly SnapInImageList smallImages = new SnapInImageList();
        private ScopeNode rootNode;

        protected SnapIn()
        {
            Console = new Advanced.Console();
        }

        public SnapInImageList SmallImages
        {
            get { return smallImages; }
        }

        public ScopeNode RootNode
        {
            get { return rootNode; }
            set { rootNode = value; ConsoleModel.Changed(); }
        }

        public Advanced.Console Console { get; private set; }
    }

    /// <summary>installutil's way to register a snap-in with MMC; this console needs no registration.</summary>
    public class SnapInInstaller : System.Configuration.Install.Installer
    {
    }
}

namespace Microsoft.ManagementConsole.Advanced
{
    /// <summary>The console's window, as far as snap-ins may use it: showing their own forms.</summary>
    public class Console
    {
        internal IWin32Window Owner;

        internal Console()
        {
        }

        /// <summary>Shows a snap-in form beside the console window (modeless, owned by it).</summary>
        public void Show(Form form)
        {
            Form owner = Owner as Form;
            if (owner != null && !owner.IsDisposed)
                form.Show(owner);
            else
                form.Show();
        }
    }
}
