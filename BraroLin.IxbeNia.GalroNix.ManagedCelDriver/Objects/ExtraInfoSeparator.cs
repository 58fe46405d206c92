/*
 * None is declared first, so it is the zero and default value.
 */
namespace BraroLin.IxbeNia.GalroNix.ManagedCelDriver.Objects
{
    enum ExtraInfoSeparator
    {
        None,
        Dot,
        Comma,
        Semicolon
    }
}
