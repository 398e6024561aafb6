namespace Mellero.Engine.Properties {
    /// <summary>
    ///   The engine's strings and images, read from Resources.resx.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = global::ObvoNix.Util.ControlUtils.ResManFactory("Mellero.Engine.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
            set {
                resourceMan = value;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static System.Drawing.Bitmap _24_check_both {
            get {
                object obj = ResourceManager.GetObject("_24_check_both", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _24_check_off {
            get {
                object obj = ResourceManager.GetObject("_24_check_off", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _24_check_on {
            get {
                object obj = ResourceManager.GetObject("_24_check_on", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string str_Error {
            get {
                return ResourceManager.GetString("str_Error", resourceCulture);
            }
        }
        
        internal static string str_ProjectTemplate {
            get {
                return ResourceManager.GetString("str_ProjectTemplate", resourceCulture);
            }
        }
        
        internal static string str_SgbMapTransparencyGuardEventName {
            get {
                return ResourceManager.GetString("str_SgbMapTransparencyGuardEventName", resourceCulture);
            }
        }
        
        internal static string str_statusDown {
            get {
                return ResourceManager.GetString("str_statusDown", resourceCulture);
            }
        }
        
        internal static string str_statusNoChange {
            get {
                return ResourceManager.GetString("str_statusNoChange", resourceCulture);
            }
        }
        
        internal static string str_statusUp {
            get {
                return ResourceManager.GetString("str_statusUp", resourceCulture);
            }
        }
        
        internal static string str_WarnimgCantFindFile2 {
            get {
                return ResourceManager.GetString("str_WarnimgCantFindFile2", resourceCulture);
            }
        }
        
        internal static string str_WarnimgConfigFileLine {
            get {
                return ResourceManager.GetString("str_WarnimgConfigFileLine", resourceCulture);
            }
        }
        
        internal static string str_Warning {
            get {
                return ResourceManager.GetString("str_Warning", resourceCulture);
            }
        }
        
        internal static string str_WarningMainMenu {
            get {
                return ResourceManager.GetString("str_WarningMainMenu", resourceCulture);
            }
        }
    }
}
