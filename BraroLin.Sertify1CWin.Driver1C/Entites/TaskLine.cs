/*
 * Copies one XmlRecord into the Tasks-table field names: Article becomes ItemId, UnitOfMeasurement
 * becomes Unit, and the two nomenclature fields become GoodsDescription and GoodsSeries. Price and
 * Quantity are converted to double.
 */
using BraroLin.IxbeNia.GalroNix.ManagedCelDriver.XmlEntites;

namespace BraroLin.Sertify1CWin.Driver1C.Entites
{
  /// <summary>
  /// Строка задания, как её записывает DataLayer в таблицу Tasks.
  /// </summary>
  internal class TaskLine
  {
    public string ItemId, Barcode, Name, Unit, GoodsDescription, GoodsSeries, Quality;
    public double Price, Quantity;

    public TaskLine(XmlRecord record)
    {
      ItemId = record.Article;
      Barcode = record.Barcode;
      Name = record.Name;
      Unit = record.UnitOfMeasurement;
      GoodsDescription = record.CharacteristicOfNomenclature;
      GoodsSeries = record.SeriesOfNomenclature;
      Quality = record.Quality;
      Price = (double)record.Price;
      Quantity = (double)record.Quantity;
    }
  }
}
