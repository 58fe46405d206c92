/*
 * Holds a photo's bytes, comment text and linked Nomenclature item.
 */
namespace BraroLin.IxbeNia.GalroNix.Client.ObjectModel
{
  class Photo
  {
    public string Comments { get; set; }

    public byte[] Data { get; set; }

    public Nomenclature Item { get; set; }
  }
}
