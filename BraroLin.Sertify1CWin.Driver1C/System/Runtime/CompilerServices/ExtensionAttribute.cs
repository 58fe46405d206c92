/*
 * Declares the attribute type that C# uses to mark extension methods.
 */
namespace System.Runtime.CompilerServices
{
  public class ExtensionAttribute : Attribute
  {
  }
}
