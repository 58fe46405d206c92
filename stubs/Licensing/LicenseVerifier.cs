// Stand-in for the product's licence component, which can't be had here. It refuses every licence:
// no key, file, switch, setting or variable makes it pass. 005 then runs in demo mode, 001 treats
// Android terminals as demo, and 007 shows its "no licence" message and closes.
namespace BraroLin.Licensing
{
  public static class LicenseVerifier
  {
    /// <summary>Licence of this terminal: always refused.</summary>
    public static bool IsValidLicense()
    {
      return false;
    }

    /// <summary>Licence file body for a device serial number: always refused.</summary>
    public static bool CheckLicence(byte[] licFile, string serial)
    {
      return false;
    }
  }
}
