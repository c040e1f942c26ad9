#pragma warning disable 1591

namespace LanroLin.Droid {
    
    
    /// <summary>
    ///  Compiler generated class to transform the XML configurations into C# classes.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.0.0.73")]
    public partial class Resource {
        static Resource() {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }
    }
}
