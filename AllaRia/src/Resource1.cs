/*
 * Loads images and an icon by name from the embedded resource set "AllaRia.Resource1". The
 * ResourceManager is created on first access and then reused. Each property casts the looked-up
 * object, which is null when the name is absent.
 */
namespace AllaRia {
    /// <summary>
    ///   A strongly-typed resource class over Resource1.resx (images are blank placeholders).
    /// </summary>
    internal class Resource1 {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal Resource1() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("AllaRia.Resource1", typeof(Resource1).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static System.Drawing.Bitmap Natural_Flow {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Natural_Flow"); }
        }
        
        internal static System.Drawing.Bitmap Torlavan_asm {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Torlavan_asm"); }
        }
        
        internal static System.Drawing.Bitmap insSel_Image {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("insSel_Image"); }
        }
        
        internal static System.Drawing.Bitmap propTitle_Image {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("propTitle_Image"); }
        }
        
        /// <summary>
        /// This is the one member cast to Icon; the others are cast to Bitmap.
        /// </summary>
        internal static System.Drawing.Icon big {
            get { return (System.Drawing.Icon)ResourceManager.GetObject("big"); }
        }
    }
}
