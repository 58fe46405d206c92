/*
 * Holds the byte values and settings of a TCP terminal access protocol, and converts an ErrorCode
 * to and from a one-byte payload. The two conversion methods round-trip any ErrorCode whose value
 * fits in a byte. The nested Consts class supplies the port, the one-byte values and the current
 * protocol version.
 */
using System.Net.Sockets;
using BraroLin.IxbeNia.GalroNix.OLE.TerminalAccess.AndroidMassStorage;
using log4net;

namespace BraroLin.IxbeNia.GalroNix.OLE.TerminalAccess
{
    class TcpTerminalAccessProtocol
    {
        public static byte[] ErrorCodeToBytes(ErrorCode code)
        {
            // The enum is cast straight to one byte, so the payload is always exactly one byte
            // long.
            return new byte[] {(byte) code};
        }

        public static ErrorCode GetErrorCodeFromBytes(byte[] data)
        {
            // Any other length, including an empty array, throws; a null array throws when Length
            // is read.
            if (data.Length != 1)
                throw new InvalidPacketDataException();

            // The byte maps directly to the enum value, and a byte not named in ErrorCode still
            // casts without error.
            return (ErrorCode) data[0];
        }

        internal class Consts
        {
            internal static readonly int Port = 17955;

            internal static readonly byte InitComm = 0x5;
            internal static readonly byte CloseComm = 0x6;
            internal static readonly byte LinkTest = 0x7;
            internal static readonly byte AvailableMemory = 0x8;
            internal static readonly byte SerialNumber = 0x9;
            internal static readonly byte GetDate = 0xA;
            internal static readonly byte SetDate = 0xC;

            internal static readonly byte WriteTask = 0x22;
            internal static readonly byte WriteText = 0x23;
            internal static readonly byte ReadText = 0x24;

            internal static readonly byte ReadDB = 0x30;
            internal static readonly byte WriteDB = 0x31;

            internal static readonly byte Ping = 0x32;
            internal static readonly byte BeforeReadDB = 0x33;
            internal static readonly byte BeforeWriteDB = 0x34;
            internal static readonly byte EventNotify = 0x35;

            internal static readonly byte WriteDBChunk = 0x36;
            internal static readonly byte FinishWriteDB = 0x37;
            internal static readonly byte ReadDBChunk = 0x38;

            internal static readonly byte Reply = 0x80;

            internal static readonly ProtocolVersion CurrentProtocol = ProtocolVersion.Version_3_1_9;
            internal static readonly byte DoNotChange = 0xff;
        }
    }
}
