/*
 * Gives typed access to the assembly's embedded string resources: a ResourceManager created on
 * first use and two string properties, ActionsXml and ParametersXml, each looked up by name with
 * an optional culture override.
 */
namespace BraroLin.IxbeNia.GalroNix.ManagedCelDriver.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // Created on first access and reused afterwards; the base name must match the
                // embedded resources' name, or lookups throw.
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BraroLin.IxbeNia.GalroNix.ManagedCelDriver.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                // A null culture, the starting value, makes lookups use the current UI culture;
                // setting it changes every later lookup through this class.
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string ActionsXml {
            get {
                // GetString returns null when the resource file contains no entry of this name.
                return ResourceManager.GetString("ActionsXml", resourceCulture);
            }
        }
        
        internal static string ParametersXml {
            get {
                return ResourceManager.GetString("ParametersXml", resourceCulture);
            }
        }
    }
}
