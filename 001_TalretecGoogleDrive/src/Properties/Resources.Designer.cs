namespace Talretec.GoogleDrive.Properties {
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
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
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Talretec.GoogleDrive.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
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
        
        internal static string IDS_Cancel {
            get {
                return ResourceManager.GetString("IDS_Cancel", resourceCulture);
            }
        }
        
        internal static string IDS_ConnectionStatus {
            get {
                return ResourceManager.GetString("IDS_ConnectionStatus", resourceCulture);
            }
        }
        
        internal static string IDS_Download {
            get {
                return ResourceManager.GetString("IDS_Download", resourceCulture);
            }
        }
        
        internal static string IDS_Error_InternetConnection {
            get {
                return ResourceManager.GetString("IDS_Error_InternetConnection", resourceCulture);
            }
        }
        
        internal static string IDS_Upload {
            get {
                return ResourceManager.GetString("IDS_Upload", resourceCulture);
            }
        }
        
        internal static string IDS_WaitResponse {
            get {
                return ResourceManager.GetString("IDS_WaitResponse", resourceCulture);
            }
        }

        internal static string IDS_Warning_DownloadRisk {
            get {
                return ResourceManager.GetString("IDS_Warning_DownloadRisk", resourceCulture);
            }
        }
    }
}
