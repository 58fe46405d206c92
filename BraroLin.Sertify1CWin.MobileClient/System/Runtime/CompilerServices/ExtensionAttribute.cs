namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Enables extension methods on platforms that do not provide this attribute.
    /// </summary>
    public class ExtensionAttribute : Attribute
    {
    }
}
