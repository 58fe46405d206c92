// Namespaces the files import and that hold nothing they use.
namespace BraroLin.IxbeNia.GalroNix.Client.Query { }
namespace BraroLin.IxbeNia.GalroNix.Client.DataSets { }
namespace BraroLin.IxbeNia.GalroNix.Client.BL.Commands { }
namespace BraroLin.IxbeNia.GalroNix.Common.BusinessLogic { }
namespace BraroLin.IxbeNia.GalroNix.OLE.TerminalAccess.AndroidMassStorage { }
namespace BraroLin.IxbeNia.GalroNix.Client.ObjectModel.Schema { }
namespace BraroLin.Drawing { }
