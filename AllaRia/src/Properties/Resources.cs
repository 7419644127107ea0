namespace AllaRia.Properties {
    /// <summary>
    ///   The splash image, kept with the other images in Resource1.resx.
    /// </summary>
    internal class Resources {
        
        internal static System.Drawing.Bitmap splash {
            get { return (System.Drawing.Bitmap)Resource1.ResourceManager.GetObject("splash"); }
        }
    }
}
