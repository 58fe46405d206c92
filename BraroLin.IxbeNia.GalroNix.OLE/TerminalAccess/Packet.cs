using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;

namespace BraroLin.IxbeNia.GalroNix.OLE.TerminalAccess
{
    /// <summary>
    /// Описывает пакет, которым обмениваются ПК и терминал.<br/>
    /// Представляет объект, который может быть однозначно сериализован в массив байт для передачи через сокет, а также входящий пакет, может быть полностью из массива байт, полученного из сокета.
    /// </summary>
    class Packet
    {
        /// <summary>
        /// A frame is SOB, code, then fields as a 4-byte length plus data separated by DLM, then
        /// the checksum and EOB.
        /// </summary>
        internal class Consts
        {
            internal static readonly byte SOB = 0x01;
            internal static readonly byte EOB = 0x02;
            internal static readonly byte ACKh = 0x03;
            internal static readonly byte NAKh = 0x04;
            internal static readonly byte DLM = 0x0B;
        }

        /// <summary>
        /// Код пакета обмена.
        /// </summary>
        public byte Code { get; set; }
        /// <summary>
        /// Коллекция полей пакета.
        /// </summary>
        public List<byte[]> Fields { get; private set; }
        private static readonly System.Text.Encoding _encoding = System.Text.Encoding.UTF8;
        private ManualResetEvent _eventACK = new ManualResetEvent(false);

        /// <summary>
        /// Возникает, когда получен ACK для отправленного пакета
        /// </summary>
        public event EventHandler ACK;

        /// <summary>
        /// Создает пакет указанного типа с полями указанных типов данных.<br/>
        /// Допустимые типы данных для создания полей: <see cref="System.Byte[]">byte[]</see>, 
        /// <see cref="System.Boolean">boolean</see>, 
        /// <see cref="System.Int32">int</see>, 
        /// <see cref="System.Int64">long</see>, 
        /// <see cref="System.Int16">short</see>, 
        /// <see cref="System.UInt32">unsigned int</see>, 
        /// <see cref="System.UInt16">unsigned short</see>, 
        /// <see cref="System.UInt64">unsigned long</see>, 
        /// <see cref="System.String">string</see> 
        /// и Double, Byte, DateTime.
        /// Если переданный параметр равен <code>null</code>, создается пустое поле.
        /// </summary>
        public Packet(byte code, params object[] fields)
        {
            this.Code = code;
            this.Fields = new List<byte[]>();
            // Multi-byte values use BitConverter in machine byte order. DateTime is stored as
            // Ticks only. A byte[] is kept by reference. Types such as float, char or decimal
            // throw ArgumentException.
            foreach (object o in fields)
            {
                // null becomes an empty field, which GetString returns as null, just as it does
                // for an empty string.
                if (o == null)
                    this.Fields.Add(new byte[0]);
                else if (o is byte[])
                    this.Fields.Add((byte[])o);
                else if (o is double)
                    this.Fields.Add(BitConverter.GetBytes((double)o));
                else if (o is bool)
                    this.Fields.Add(BitConverter.GetBytes((bool)o));
                else if (o is int)
                    this.Fields.Add(BitConverter.GetBytes((int)o));
                else if (o is byte)
                    this.Fields.Add(new byte[] { (byte)o });
                else if (o is long)
                    this.Fields.Add(BitConverter.GetBytes((long)o));
                else if (o is short)
                    this.Fields.Add(BitConverter.GetBytes((short)o));
                else if (o is string)
                    this.Fields.Add(_encoding.GetBytes((string)o));
                else if (o is uint)
                    this.Fields.Add(BitConverter.GetBytes((uint)o));
                else if (o is ulong)
                    this.Fields.Add(BitConverter.GetBytes((ulong)o));
                else if (o is ushort)
                    this.Fields.Add(BitConverter.GetBytes((ushort)o));
                else if (o is DateTime)
                    this.Fields.Add(BitConverter.GetBytes(((DateTime)o).Ticks));
                else
                    throw new ArgumentException("Тип "+o.GetType().ToString() + " не поддерживается.");
            }
        }


        /// <summary>
        /// Сериализует пакет в массив байт.
        /// </summary>
        public byte[] ToByteArray()
        {
            // Example: code 0x10 with the field "A" gives 01 10 01 00 00 00 41 50 02, with
            // checksum 0x10 ^ 0x01 ^ 0x41 = 0x50.
            MemoryStream ms = new MemoryStream();
            using (BinaryWriter bw = new BinaryWriter(ms))
            {
                bw.Write(Consts.SOB);
                bw.Write(this.Code);
                // With no fields a zero length is still written, so such a packet parses back with
                // one empty field.
                if (this.Fields.Count == 0)
                    bw.Write(0);
                else
                {
                    for (int i = 0; i < this.Fields.Count; i++)
                    {
                        if (i > 0)
                            bw.Write(Consts.DLM);
                        byte[] data = this.Fields[i];
                        // BinaryWriter writes the int length as 4 little-endian bytes.
                        bw.Write(data != null ? data.Length : 0);
                        if (data != null && data.Length != 0)
                            bw.Write(data, 0, data.Length);
                    }
                }
                // This is a placeholder for the checksum and is overwritten below.
                bw.Write((byte)0);
                bw.Write(Consts.EOB);
            }
            byte[] res = ms.ToArray();
            // The checksum covers the code through the last field byte, skipping SOB, its own slot
            // and EOB, hence length minus 3.
            byte crc = CalcCRC(res, 1, res.Length - 3);
            res[res.Length - 2] = crc;
            return res;
        }

        /// <summary>
        /// Возвращает строковое значение заданного поля.
        /// <param name="fieldNum">Номер поля.</param>
        /// </summary>
        public string GetString(int fieldNum)
        {
            if (this.Fields[fieldNum].Length == 0)
                return null;
            else
                return _encoding.GetString(this.Fields[fieldNum], 0, this.Fields[fieldNum].Length);
        }

        /// <summary>
        /// Возвращает целочисленное значение заданного поля.
        /// <param name="fieldNum">Номер поля.</param>
        /// </summary>
        public int GetInt32(int fieldNum)
        {
            // These getters throw if the field is shorter than the type's size.
            return BitConverter.ToInt32(this.Fields[fieldNum], 0);
        }

        /// <summary>
        /// Возвращает логическое значение заданного поля.
        /// <param name="fieldNum">Номер поля.</param>
        /// </summary>
        public bool GetBool(int fieldNum)
        {
            return BitConverter.ToBoolean(this.Fields[fieldNum], 0);
        }

        /// <summary>
        /// Возвращает вещественное значение заданного поля.
        /// <param name="fieldNum">Номер поля.</param>
        /// </summary>
        public double GetDouble(int fieldNum)
        {
            return BitConverter.ToDouble(this.Fields[fieldNum], 0);
        }

        /// <summary>
        /// Возвращает значение даты заданного поля.
        /// <param name="fieldNum">Номер поля.</param>
        /// </summary>
        public DateTime GetDateTime(int fieldNum)
        {
            // Kind is not stored, so the value comes back as Unspecified.
            return new DateTime(BitConverter.ToInt64(this.Fields[fieldNum], 0));
        }


        /// <summary>
        /// Пытается построить пакет из массива байт.<br/>
        /// Если удалось выполнить парсинг пакета, возвращает значение true, соответствующий пакет помещается в переменную result,
        /// а переменная offset устанавливается в значение длины полностью обработанного пакета.<br/>
        /// Если недостаточно данных для построения пакета, возвращает false.<br/>
        /// В случае успеха также проверяется ЦРС; в случае несовпадения ЦРС генерируется исключение.
        /// </summary>
        public static bool TryParse(byte[] buffer, ref int offset, int bufferLen, out Packet result)
        {
            result = null;
            // At least SOB, the code and part of a length are needed. On false, offset is
            // unchanged so the caller can retry with more data.
            if (bufferLen < offset + 4)
                return false;
            int i = offset;
            if (buffer[i] != Consts.SOB)
                throw new InvalidPacketDataException();
            i++;
            Packet packet = new Packet(buffer[i]);
            i++;
            while (true)
            {
                if (bufferLen < i + 4)
                    return false;
                int fieldLength = BitConverter.ToInt32(buffer, i);
                if (fieldLength < 0)
                    throw new InvalidPacketDataException();
                i += 4;
                // The 2 reserves room for the byte after the data (DLM or checksum) and for EOB,
                // so the indexing below stays within bufferLen.
                if (bufferLen - i - 2 < fieldLength)
                    return false;
                byte[] data = new byte[fieldLength];
                if (fieldLength > 0)
                    Array.Copy(buffer, i, data, 0, fieldLength);
                packet.Fields.Add(data);
                i += fieldLength;
                // After a field, DLM means another field follows; any other byte is the checksum.
                if (buffer[i] == Consts.DLM)
                {
                    i++;
                    continue;
                }
                break;
            }
            if (buffer[i + 1] != Consts.EOB)
                throw new InvalidPacketDataException();
            // This is the same span as in ToByteArray: from the code up to the byte before the
            // checksum.
            byte crc = CalcCRC(buffer, offset + 1, i - offset - 1);
            if (buffer[i] != crc)
                throw new InvalidPacketDataException("Сбой передачи: ошибка CRC.");
            i += 2;
            offset = i;
            result = packet;
            return true;
        }

        /// <summary>
        /// Вычисляет циклическую контрольную сумму для сообщения.
        /// </summary>
        private static byte CalcCRC(byte[] packet, int start, int length)
        {
            int curr = 0x00;
            for (int i = 0; i < length; i++)
                curr ^= packet[start + i];
            // The checksum byte is never 0, EOB or DLM. Avoiding DLM matters because the parser
            // would read a DLM checksum as a field separator. Example: 0x05 ^ 0x0E = 0x0B, which
            // becomes 0xFD.
            if (curr == 0)
                curr = 0xFF; //255
            if (curr == Consts.EOB) 
                curr = 0xFE;
            if (curr == Consts.DLM)
                curr = 0xFD;
            return (byte)curr;
        }

        /// <summary>
        /// This is called on the receive thread. The wait handle stays set, so any later WaitForACK
        /// on this packet returns true immediately.
        /// </summary>
        internal void OnACK()
        {
            if (this.ACK != null)
                this.ACK(this, EventArgs.Empty);
            _eventACK.Set();
        }

        public bool WaitForACK(int timeout)
        {
            return _eventACK.WaitOne(timeout, false);
        }
    }
}
