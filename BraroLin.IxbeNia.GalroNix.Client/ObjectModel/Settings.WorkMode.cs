namespace BraroLin.IxbeNia.GalroNix.Client.ObjectModel
{
    internal partial class Settings
    {
        /// <summary>
        /// Pseudo modes outside Modes. Debug is never stored, so GS1 parsing always runs.
        /// </summary>
        internal static class WorkMode
        {
            internal const Modes Debug = (Modes)(-1);
        }
    }
}
