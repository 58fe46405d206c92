extern alias ole;
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Threading;
// 005 links these files too: the tests name 001's own through its alias.
using ConnectionContext = ole::BraroLin.IxbeNia.GalroNix.OLE.TerminalAccess.ConnectionContext;
using ErrorCode = ole::BraroLin.IxbeNia.GalroNix.OLE.ErrorCode;
using Packet = ole::BraroLin.IxbeNia.GalroNix.OLE.TerminalAccess.Packet;
using PacketReceivedEventArgs = ole::BraroLin.IxbeNia.GalroNix.OLE.TerminalAccess.PacketReceivedEventArgs;
using TcpTerminalAccessProtocol = ole::BraroLin.IxbeNia.GalroNix.OLE.TerminalAccess.TcpTerminalAccessProtocol;

namespace BraroLin.Tests.P001
{
    /// <summary>
    /// The terminal side of 001's TCP link, built from 001's own Packet and ConnectionContext: connects to
    /// the listening TSD on 127.0.0.1, answers each request with code|0x80 and the error code last, and
    /// serves one database file (the SQL CE stand-in's) in chunks.
    /// </summary>
    class TerminalPeer : IDisposable
    {
        public string Serial, Model = "Peer CE", Date = "14.12.2026 01:02:03", TagText = "Терминал 1", Task;
        public bool IsDemo, Partial;
        public int DemoLimit = int.MaxValue, Memory = 2048, Version = 30109;
        public readonly string DbFile;
        readonly Socket _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        readonly ConnectionContext _connection;
        readonly ManualResetEventSlim _closed = new ManualResetEventSlim();
        public readonly ManualResetEventSlim SerialQueried = new ManualResetEventSlim();
        byte[] _read;
        MemoryStream _written;

        public TerminalPeer(int port, string serial, string dbFile)
        {
            Serial = serial;
            DbFile = dbFile;
            _socket.Connect(new IPEndPoint(IPAddress.Loopback, port));
            // The handlers go on before the constructor starts receiving: the PC asks at once, and a
            // packet that came before them would be lost.
            _connection = (ConnectionContext)FormatterServices.GetUninitializedObject(typeof(ConnectionContext));
            _connection.PacketReceived += OnPacket;
            _connection.ConnectionClosed += (sender, e) => _closed.Set();
            typeof(ConnectionContext).GetConstructor(new[] { typeof(Socket) }).Invoke(_connection, new object[] { _socket });
        }

        void OnPacket(object sender, PacketReceivedEventArgs e)
        {
            Packet p = e.Packet;
            var reply = new List<object>();
            switch (p.Code)
            {
                case 0x09: reply.AddRange(new object[] { Serial, Version, 1, IsDemo, DemoLimit }); break;
                case 0x07: reply.Add(Model); break;
                case 0x08: reply.Add(Memory); break;
                case 0x0A: reply.Add(Date); break;
                case 0x0C: Date = p.GetString(0); break;
                case 0x24: reply.Add(TagText); break;
                case 0x23: TagText = p.GetString(0); break;
                case 0x22: Task = p.GetString(0) + ":" + p.Fields[1][0]; break;
                case 0x33: Partial = p.GetBool(0); _read = File.ReadAllBytes(DbFile); break;
                case 0x38:
                    int offset = p.GetInt32(0), length = Math.Min(16384, _read.Length - offset);
                    var chunk = new byte[length];
                    Array.Copy(_read, offset, chunk, 0, length);
                    reply.Add(chunk);
                    break;
                case 0x34: Partial = p.GetBool(0); _written = new MemoryStream(); break;
                case 0x36: _written.Position = p.GetInt32(1); _written.Write(p.Fields[0], 0, p.Fields[0].Length); break;
                case 0x37: File.WriteAllBytes(DbFile, _written.ToArray()); break;
                // A client before chunked transfer (3.1.9) sends and takes the whole file in one packet.
                case 0x30: reply.Add(File.ReadAllBytes(DbFile)); break;
                case 0x31: File.WriteAllBytes(DbFile, p.Fields[0]); break;
            }
            reply.Add((byte)ErrorCode.SUCCESS);
            _connection.SendPacket(new Packet((byte)(p.Code | TcpTerminalAccessProtocol.Consts.Reply), reply.ToArray()));
            if (p.Code == 0x09)
                SerialQueried.Set();
        }

        /// <summary>A record scanned on the terminal, pushed to the PC at once.</summary>
        public void Notify(string document, string barcode, string code, string cell, double quantity, string serial)
        {
            _connection.SendPacket(new Packet(TcpTerminalAccessProtocol.Consts.EventNotify, document, barcode, code, cell, quantity, serial));
        }

        /// <summary>Sends a packet without waiting for the PC's ACK, as the client sends its answers.</summary>
        public void Send(Packet packet)
        {
            _connection.SendPacket(packet, false);
        }

        /// <summary>Closes the link and waits until the PC has closed its end too.</summary>
        public void Dispose()
        {
            _connection.Close();
            _closed.Wait(10000);
        }

        /// <summary>
        /// A terminal database (schema as 001 reads it), in the SQL CE dialect through the stand-in: the file
        /// is SQLite, so the Android client's Data.db is made the same way.
        /// </summary>
        public static string CreateDatabase(string path, int nomenclatureCount)
        {
            new SqlCeEngine("Data Source='" + path + "'").CreateDatabase();
            using (var connection = new SqlCeConnection("Data Source='" + path + "'"))
            {
                connection.Open();
                foreach (string sql in new[]
                {
                    "create table Units(IDNOM bigint, UnitBarcode nvarchar(256), Coef int)",
                    "create table Nomenclature(ID bigint identity primary key, Barcode nvarchar(256), Name nvarchar(200), Price numeric(18,2), NomenclatureCode nvarchar(20), IsMarked bit null, NameUpper nvarchar(200), NomenclatureCodeUpper nvarchar(20))",
                    "create table Documents(ID bigint identity primary key, IDNOM bigint, Total numeric(18,3), DocNum nvarchar(200), CreatedOnTSD bit, AllowSurplus bit null, RowNumber nvarchar(200) null, Price numeric(18,2) null)",
                    "create table Events(ID bigint identity primary key, IDDOC bigint, IDNOM bigint, IdDocSerial bigint null, TimeStamp datetime, IDCELL bigint null, Quantity float, Serial nvarchar(256) null, Price numeric(18,2) null)",
                    "create table WeightcodeMasks(Mask nvarchar(256))",
                    "create table Cells(ID bigint identity primary key, Name nvarchar(20), CellBarcode nvarchar(200))",
                    "create table DocumentHeads(DocNum nvarchar(200) primary key, AllowNewRows bit not null, AllowSurplus bit null)",
                    "create table Photos(ID bigint identity primary key, Comments nvarchar(200), ItemBarcode nvarchar(256), ItemCode nvarchar(20))",
                    "create table PhotoChunks(PhotoID bigint, Number int, Data image)",
                    "create table DocumentSerials(Id int identity primary key, IdDoc int, Serial nvarchar(256))",
                    "insert into Cells(Name, CellBarcode) values('A1', '2000000000015')",
                })
                    Execute(connection, sql);
                for (int i = 1; i <= nomenclatureCount; i++)
                {
                    Execute(connection, "insert into Nomenclature(Barcode, Name, Price, NomenclatureCode) values(@Barcode, @Name, 10, @Code)",
                        "@Barcode", "46000000000" + i, "@Name", "товар " + i, "@Code", "0000" + i);
                    Execute(connection, "insert into Units(IDNOM, UnitBarcode, Coef) values(@ID, @Barcode, 6)", "@ID", (long)i, "@Barcode", "47000000000" + i);
                    Execute(connection, "insert into Documents(IDNOM, Total, DocNum, CreatedOnTSD) values(@ID, 5, 'Д-1', 0)", "@ID", (long)i);
                }
                if (nomenclatureCount == 0)
                    return path;
                Execute(connection, "insert into Events(IDDOC, IDNOM, TimeStamp, IDCELL, Quantity) values(1, 1, @Time, 1, 2.5)", "@Time", new DateTime(2026, 12, 14, 1, 0, 0));
                // A photo taken on the terminal, stored in two chunks.
                Execute(connection, "insert into Photos(Comments, ItemBarcode) values('фото', '460000000001')");
                Execute(connection, "insert into PhotoChunks(PhotoID, Number, Data) values(1, 2, @Data)", "@Data", new byte[] { 3, 4 });
                Execute(connection, "insert into PhotoChunks(PhotoID, Number, Data) values(1, 1, @Data)", "@Data", new byte[] { 1, 2 });
            }
            return path;
        }

        static void Execute(SqlCeConnection connection, string sql, params object[] parameters)
        {
            using (var command = new SqlCeCommand(sql, connection))
            {
                for (int i = 0; i < parameters.Length; i += 2)
                    command.Parameters.Add((string)parameters[i], parameters[i + 1]);
                command.ExecuteNonQuery();
            }
        }

        public static object Query(string path, string sql)
        {
            using (var connection = new SqlCeConnection("Data Source='" + path + "'"))
            {
                connection.Open();
                using (var command = new SqlCeCommand(sql, connection))
                    return command.ExecuteScalar();
            }
        }
    }
}
