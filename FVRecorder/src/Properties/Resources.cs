/*
 * Exposes the rplay bitmap through a ResourceManager bound to this assembly's
 * FVRecorder.Properties.Resources, calling GetObject on every read.
 */
namespace FVRecorder.Properties
{
    /// <summary>
    /// The recorder's images (Resources.resx).
    /// </summary>
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan =
            new System.Resources.ResourceManager("FVRecorder.Properties.Resources", typeof(Resources).Assembly);

        internal static System.Drawing.Bitmap rplay
        {
            get { return (System.Drawing.Bitmap)resourceMan.GetObject("rplay"); }
        }
    }
}
