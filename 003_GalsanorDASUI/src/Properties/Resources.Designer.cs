// The images of Properties/Resources.resx (blank placeholders), read through a ResourceManager.
namespace Galsanor.DAS.Properties {
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    internal class Resources {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager {
            get {
                if (resourceMan == null) {
                    resourceMan = new ResourceManager("Galsanor.DAS.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static Bitmap collapse { get { return (Bitmap)ResourceManager.GetObject("collapse", Culture); } }
        internal static Bitmap comPort { get { return (Bitmap)ResourceManager.GetObject("comPort", Culture); } }
        internal static Bitmap expand { get { return (Bitmap)ResourceManager.GetObject("expand", Culture); } }
        internal static Bitmap shutdown { get { return (Bitmap)ResourceManager.GetObject("shutdown", Culture); } }
    }
}
