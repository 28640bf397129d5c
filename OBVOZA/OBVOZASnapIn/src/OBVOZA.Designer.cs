namespace OBVOZA {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up the snap-in's images (OBVOZA.resx).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class OBVOZA {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal OBVOZA() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("OBVOZA.OBVOZA", typeof(OBVOZA).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static System.Drawing.Bitmap folder {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("folder"))); }
        }
        
        internal static System.Drawing.Bitmap folder_closed {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("folder_closed"))); }
        }
        
        internal static System.Drawing.Bitmap bullet_ball_grey {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("bullet_ball_grey"))); }
        }
        
        internal static System.Drawing.Bitmap bullet_ball_green {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("bullet_ball_green"))); }
        }
        
        internal static System.Drawing.Bitmap bullet_ball_red {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("bullet_ball_red"))); }
        }
        
        internal static System.Drawing.Bitmap bullet_square_blue {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("bullet_square_blue"))); }
        }
        
        internal static System.Drawing.Bitmap bullet_ball_yellow {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("bullet_ball_yellow"))); }
        }
    }
}
