/*
 * DoNotChange is declared first, so it has value zero and is what an unset Mode holds.
 */
namespace BraroLin.IxbeNia.GalroNix.ManagedCelDriver.Objects
{
    enum Mode
    {
        DoNotChange,
        Barcode,
        BarcodeQuantity,
        BarcodeNameTotal,
        BarcodeNameQuantity,
        BarcodeNameQuantityPrice,
        CellBarcodeNameQuantity,
        PartNumbers,
        Revaluation
    }
}
