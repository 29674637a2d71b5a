namespace FentaNor.Properties {
    using System;
    
    
    /// <summary>
    /// The project's resources (Resources.resx): the images of the forms' buttons.
    /// </summary>
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("FentaNor.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static System.Drawing.Bitmap Aceptar641 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Aceptar641")));
            }
        }
        
        internal static System.Drawing.Bitmap Cancelar641 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Cancelar641")));
            }
        }
    }
}
