#if COMPACT_FRAMEWORK && WindowsCE
using System.Windows.Forms;
#else
using System.Windows.Forms;
#endif
using BraroLin.Common.Translation;
using log4net;

namespace BraroLin.IxbeNia.GalroNix.Client.ObjectModel
{
	public class NomenclatureView
	{
		Nomenclature _nomenclature;
		string _docNum;
		decimal? _docGivenQty;

		internal Nomenclature Nomenclature
		{
			get
			{
				return _nomenclature;
			}
			set
			{
				_nomenclature = value;
			}
		}

		public string DocNum
		{
			get
			{
				return _docNum;
			}
			set
			{
				_docNum = value;
			}
		}

		public decimal? DocGivenQty
		{
			get
			{
				return _docGivenQty;
			}
			set
			{
				_docGivenQty = value;
			}
		}

		public string Name
		{
			get
			{
				return Nomenclature.Name;
			}
		}

		public decimal Price
		{
			get
			{
				return Nomenclature.Price;
			}
		}

		public string Barcode
		{
			get
			{
				return Nomenclature.Barcode;
			}
		}

		public string NomenclatureCode
		{
			get
			{
				return Nomenclature.NomenclatureCode;
			}
		}
	}
}
