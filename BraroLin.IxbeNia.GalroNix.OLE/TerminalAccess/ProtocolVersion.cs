namespace BraroLin.IxbeNia.GalroNix.OLE.TerminalAccess
{
    internal enum ProtocolVersion
    {        
        Unknown = 0,
        Version_3_1_5 = 0,
        /// <summary>
        /// The value reads as 3*10000 + 1*100 + 9 = 30109.
        /// </summary>
        Version_3_1_9 = 30109,
        /// <summary>
        /// Chunked database transfer (ReadDBChunk/WriteDBChunk), from 3.1.9 on.
        /// </summary>
        NewChunkedTransfer = Version_3_1_9
    }
}
