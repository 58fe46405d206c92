/*
 * Declares an empty attribute type in the namespace that C# extension methods rely on.
 */
namespace System.Runtime.CompilerServices
{
	public class ExtensionAttribute : Attribute
	{
	}
}
