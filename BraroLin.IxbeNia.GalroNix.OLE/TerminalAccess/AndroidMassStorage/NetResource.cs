/*
 * Managed mirror of the Win32 NETRESOURCE structure. Struct layout defaults to sequential, so the
 * field order must match the native order.
 */
using System.Runtime.InteropServices;

namespace BraroLin.IxbeNia.GalroNix.OLE.TerminalAccess.AndroidMassStorage
{
    internal struct NetResource
    {
        public RESOURCE_SCOPE dwScope;
        public RESOURCE_TYPE dwType;
        public RESOURCE_DISPLAYTYPE dwDisplayType;
        public RESOURCE_USAGE dwUsage;
        /// <summary>
        /// LPTStr marshals each string as a platform-dependent native character pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.LPTStr)]
        public string lpLocalName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string lpRemoteName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string lpComment;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string lpProvider;
    }
}
