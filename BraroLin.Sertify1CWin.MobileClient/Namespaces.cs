// These namespaces are named by using directives (frmCollectedData.cs) and hold no types.
namespace BraroLin.Sertify1CWin.MobileClient.Automation { }
namespace BraroLin.Sertify1CWin.MobileClient.Devices { }
