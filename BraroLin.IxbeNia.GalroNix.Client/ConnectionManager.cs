/*
 * ConnectionManager is the terminal's side of a request/reply link to the PC. Connect opens the
 * socket and subscribes to the link's packets. Each incoming request goes through Answer, and the
 * reply goes back on the same link with an error code appended. A database transfer spans several
 * requests that share the _database buffer and the _state value, so they must arrive in order:
 * BeforeReadDB then ReadDBChunk until an empty chunk, or BeforeWriteDB, the WriteDBChunk requests,
 * then FinishWriteDB. SendEventNotify is the only message the terminal starts itself.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using Microsoft.Win32;
using log4net;
using BraroLin.Barcode;
using BraroLin.IxbeNia.GalroNix.Client.ObjectModel;
using BraroLin.IxbeNia.GalroNix.Client.TcpAccess;
using BraroLin.IxbeNia.GalroNix.OLE;
using BraroLin.IxbeNia.GalroNix.OLE.TerminalAccess;

namespace BraroLin.IxbeNia.GalroNix.Client
{
    /// <summary>
    /// Связь с ПК по Wi-Fi: the terminal side of the TCP protocol of the PC component. The terminal
    /// connects to Settings.WiFiConnectionHost, answers each request of the PC and reports new
    /// events. Events may be raised off the UI thread.
    /// </summary>
    internal static class ConnectionManager
    {
        /// <summary>
        /// Constants of the terminal side of the protocol.
        /// </summary>
        private class Consts
        {
            /// <summary>
            /// Size of a database chunk sent to the PC (the PC writes SQL CE files in chunks of this size).
            /// </summary>
            internal static readonly int ChunkSize = 62000;
            /// <summary>
            /// Registry value name under the settings key that holds the text read and written by
            /// ReadText and WriteText.
            /// </summary>
            internal static readonly string TerminalTagTextValue = "TerminalTagText";
        }

        private static readonly ILog _log = LogManager.GetLogger("ConnectionManager");
        /// <summary>
        /// Null when not connected. Connection_ConnectionClosed compares the closing link against
        /// this field.
        /// </summary>
        private static ConnectionContext _connection;
        /// <summary>
        /// Transfer state reported through StateChanged; it starts at StandBy and returns there at
        /// the end of each transfer and on Disconnect.
        /// </summary>
        private static TcpAccessState _state = TcpAccessState.StandBy;
        /// <summary>
        /// The whole database file held in memory during a transfer: filled by BeforeReadDB and
        /// sliced by ReadDBChunk, or allocated by BeforeWriteDB, filled by WriteDBChunk and written
        /// out by FinishWriteDB.
        /// </summary>
        private static byte[] _database;

        public static Settings Settings { get; set; }

        public static event EventHandler ConnectionEstablished;
        public static event EventHandler<ConnectionClosedEventArgs> ConnectionClosed;
        public static event EventHandler<StateChangedEventArgs> StateChanged;

        public static bool IsConnected
        {
            get { return _connection != null; }
        }

        /// <summary>
        /// False once the PC closed the link or it broke; the connection stays until Disconnect.
        /// </summary>
        public static bool IsConnectionAlive { get; private set; }

        /// <summary>
        /// Throws when the PC cannot be reached. The host may name a port ("host:port") for a PC
        /// whose component listens on another port than the default (its registry value Port).
        /// </summary>
        public static void Connect()
        {
            // "pc01:5000" gives host "pc01" and port 5000, while "pc01" uses the protocol's
            // default port. A port that is not a number makes int.Parse throw.
            string[] hostPort = Settings.WiFiConnectionHost.Split(':');
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(hostPort[0], hostPort.Length > 1 ? int.Parse(hostPort[1]) : TcpTerminalAccessProtocol.Consts.Port);
            ConnectionContext connection = new ConnectionContext(socket);
            // Handlers are attached before the link is published, so no packet arriving right
            // after the connect goes unanswered.
            connection.PacketReceived += Connection_PacketReceived;
            connection.ConnectionClosed += Connection_ConnectionClosed;
            _connection = connection;
            IsConnectionAlive = true;
            _log.Info("Соединение с " + Settings.WiFiConnectionHost + " установлено.");
            // The handler is copied to a local so that a concurrent unsubscribe between the null
            // test and the call cannot leave it null.
            EventHandler established = ConnectionEstablished;
            if (established != null)
                established(null, EventArgs.Empty);
        }

        public static void Disconnect()
        {
            // The field is cleared before Close, so the close handler sees no current link and
            // still reports this close.
            ConnectionContext connection = _connection;
            _connection = null;
            IsConnectionAlive = false;
            if (connection != null)
                connection.Close();
            // Resetting the state here means a transfer cut off midway is not left showing
            // ReadingDB or WritingDB.
            SetState(TcpAccessState.StandBy);
        }

        public static void SendEventNotify(Event evt)
        {
            try
            {
                // Fields sent: document number, barcode, nomenclature code, cell name, quantity as
                // a double, and serial number. Any missing part is sent as null.
                Nomenclature nomenclature = evt.Nomenclature;
                _connection.SendPacket(new Packet(TcpTerminalAccessProtocol.Consts.EventNotify,
                    evt.DocumentRow != null && evt.DocumentRow.Document != null ? evt.DocumentRow.Document.DocNum : null,
                    nomenclature != null ? nomenclature.Barcode : null,
                    nomenclature != null ? nomenclature.NomenclatureCode : null,
                    evt.Cell != null ? evt.Cell.Name : null,
                    (double)evt.Quantity,
                    evt.SerialNumber), false);
            }
            catch (Exception ex)
            {
                // Failures are only logged. This includes the case with no connection, where
                // _connection is null and the call throws.
                _log.Error("Ошибка отправки события на ПК.", ex);
            }
        }

        private static void Connection_ConnectionClosed(object sender, ConnectionClosedEventArgs e)
        {
            // A link closed by Disconnect is reported too; one replaced by a new link is not.
            if (sender != _connection && _connection != null)
                return;
            IsConnectionAlive = false;
            _log.Info("Соединение закрыто.", e.Error);
            EventHandler<ConnectionClosedEventArgs> closed = ConnectionClosed;
            if (closed != null)
                closed(null, e);
        }

        /// <summary>
        /// Every request gets a reply, even a failed one. The reply code is the request code with
        /// the Reply bit set, and the error code is always the last field. A request that throws
        /// gets an empty reply followed by InternalError.
        /// </summary>
        private static void Connection_PacketReceived(object sender, PacketReceivedEventArgs e)
        {
            Packet request = e.Packet;
            object[] reply;
            ErrorCode error = ErrorCode.SUCCESS;
            try
            {
                reply = Answer(request);
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка обработки запроса 0x" + request.Code.ToString("X2"), ex);
                reply = new object[0];
                error = ErrorCode.InternalError;
            }
            object[] fields = new object[reply.Length + 1];
            reply.CopyTo(fields, 0);
            fields[reply.Length] = TcpTerminalAccessProtocol.ErrorCodeToBytes(error);
            ((ConnectionContext)sender).SendPacket(new Packet((byte)(request.Code | TcpTerminalAccessProtocol.Consts.Reply), fields), false);
        }

        /// <summary>
        /// The reply fields of a request (the error code is added by the caller).
        /// </summary>
        private static object[] Answer(Packet request)
        {
            // Requests are matched code by code. An unknown code throws NotSupportedException,
            // which the caller turns into an InternalError reply.
            byte code = request.Code;
            if (code == TcpTerminalAccessProtocol.Consts.InitComm || code == TcpTerminalAccessProtocol.Consts.CloseComm)
                return new object[0];
            if (code == TcpTerminalAccessProtocol.Consts.SerialNumber)
                return new object[] { BarcodeReader.SerialNumber, (int)ProtocolVersion.Version_3_1_9, (int)DatabaseDriverType.SqlCe,
                    AppModel.IsDemo, AppModel.DemoLimitNomenclature };
            if (code == TcpTerminalAccessProtocol.Consts.LinkTest)
                return new object[] { BarcodeReader.CurrentReader.Model.ToString() };
            if (code == TcpTerminalAccessProtocol.Consts.AvailableMemory)
            {
                MEMORYSTATUS status = new MEMORYSTATUS();
                NativeMethods.GlobalMemoryStatus(ref status);
                // dwAvailPhys is in bytes and the reply is in kilobytes: 52428800 bytes gives
                // 51200.
                return new object[] { (int)(status.dwAvailPhys / 1024) };
            }
            if (code == TcpTerminalAccessProtocol.Consts.GetDate)
                return new object[] { DateTime.Now.ToString(DataWriter.Consts.DateTimeFormat, CultureInfo.InvariantCulture) };
            if (code == TcpTerminalAccessProtocol.Consts.SetDate)
            {
                // Expects the same format that GetDate sends. Milliseconds stay zero, and a text
                // in another format throws, which becomes an InternalError reply.
                DateTime date = DateTime.ParseExact(request.GetString(0), DataWriter.Consts.DateTimeFormat, CultureInfo.InvariantCulture);
                SYSTEMTIME time = new SYSTEMTIME { wYear = (ushort)date.Year, wMonth = (ushort)date.Month, wDayOfWeek = (ushort)date.DayOfWeek,
                    wDay = (ushort)date.Day, wHour = (ushort)date.Hour, wMinute = (ushort)date.Minute, wSecond = (ushort)date.Second };
                if (!NativeMethods.SetLocalTime(ref time))
                    throw new InvalidOperationException("Не удалось установить время терминала.");
                return new object[0];
            }
            // A missing value, or one that is not a string, is answered with null.
            if (code == TcpTerminalAccessProtocol.Consts.ReadText)
                return new object[] { Registry.GetValue(Settings.Consts.RegKeyFull, Consts.TerminalTagTextValue, null) as string };
            if (code == TcpTerminalAccessProtocol.Consts.WriteText)
            {
                // A null text is stored as an empty string.
                Registry.SetValue(Settings.Consts.RegKeyFull, Consts.TerminalTagTextValue, request.GetString(0) ?? string.Empty);
                return new object[0];
            }
            if (code == TcpTerminalAccessProtocol.Consts.WriteTask)
            {
                WriteTask(request);
                return new object[0];
            }
            if (code == TcpTerminalAccessProtocol.Consts.BeforeReadDB)
            {
                SetState(TcpAccessState.ReadingDB);
                _database = File.ReadAllBytes(Settings.DatabaseFile);
                return new object[0];
            }
            if (code == TcpTerminalAccessProtocol.Consts.ReadDBChunk)
            {
                // An empty chunk ends the transfer.
                int offset = request.GetInt32(0);
                // Example: for a 150000-byte file, offset 124000 gives a 26000-byte chunk and
                // offset 150000 gives an empty one. The Max keeps the length from going negative.
                byte[] chunk = new byte[Math.Max(0, Math.Min(Consts.ChunkSize, _database.Length - offset))];
                Array.Copy(_database, offset, chunk, 0, chunk.Length);
                if (chunk.Length == 0)
                    SetState(TcpAccessState.StandBy);
                return new object[] { chunk };
            }
            if (code == TcpTerminalAccessProtocol.Consts.BeforeWriteDB)
            {
                SetState(TcpAccessState.WritingDB);
                // The size of the incoming file is taken from field 1.
                _database = new byte[request.GetInt32(1)];
                return new object[0];
            }
            if (code == TcpTerminalAccessProtocol.Consts.WriteDBChunk)
            {
                // Field 0 holds the bytes and field 1 their offset, so each chunk lands where its
                // offset says. A chunk running past the size announced by BeforeWriteDB throws.
                Array.Copy(request.Fields[0], 0, _database, request.GetInt32(1), request.Fields[0].Length);
                return new object[0];
            }
            if (code == TcpTerminalAccessProtocol.Consts.FinishWriteDB)
            {
                // The new file replaces the old one, which a connection of the model may still hold.
                string temp = Settings.DatabaseFile + ".tmp";
                // Writing the temporary file first means a failure while writing leaves the old
                // database file untouched.
                File.WriteAllBytes(temp, _database);
                File.Delete(Settings.DatabaseFile);
                File.Move(temp, Settings.DatabaseFile);
                SetState(TcpAccessState.StandBy);
                return new object[0];
            }
            throw new NotSupportedException("Запрос не поддерживается.");
        }

        /// <summary>
        /// Task "&lt;translate units 0/1&gt;&lt;mode&gt;", then the flags; DoNotChange keeps a flag.
        /// </summary>
        private static void WriteTask(Packet request)
        {
            string task = request.GetString(0);
            // Example: task "13" sets TranslateUnits to true and Mode to the Modes value 3,
            // provided 3 is defined in Modes. Any other shape throws before any setting changes.
            if (task == null || task.Length != 2 || (task[0] != '0' && task[0] != '1') || !Enum.IsDefined(typeof(Modes), task[1] - '0'))
                throw new ArgumentException("Неверное задание: " + task);
            Settings.TranslateUnits = task[0] == '1';
            Settings.Mode = (Modes)(task[1] - '0');
            // Fields 1, 3, 4, 5 and 6 are one-byte flags: DoNotChange keeps the setting, 1 sets it
            // true, and any other byte sets it false. Field 2 is a BarcodeNotFoundBehaviorTypes
            // name, matched without case, and an empty one keeps the setting.
            if (request.Fields[1][0] != TcpTerminalAccessProtocol.Consts.DoNotChange)
                Settings.AllowSurplus = request.Fields[1][0] == 1;
            if (!string.IsNullOrEmpty(request.GetString(2)))
                Settings.BarcodeNotFoundBehavior = (BarcodeNotFoundBehaviorTypes)Enum.Parse(typeof(BarcodeNotFoundBehaviorTypes), request.GetString(2), true);
            if (request.Fields[3][0] != TcpTerminalAccessProtocol.Consts.DoNotChange)
                Settings.AllowPriceEdit = request.Fields[3][0] == 1;
            if (request.Fields[4][0] != TcpTerminalAccessProtocol.Consts.DoNotChange)
                Settings.AutoSelectDocument = request.Fields[4][0] == 1;
            if (request.Fields[5][0] != TcpTerminalAccessProtocol.Consts.DoNotChange)
                Settings.AutoCommitRecord = request.Fields[5][0] == 1;
            if (request.Fields[6][0] != TcpTerminalAccessProtocol.Consts.DoNotChange)
                Settings.ActivatePriceFieldAfterScanning = request.Fields[6][0] == 1;
            Settings.Save();
        }

        /// <summary>
        /// StateChanged fires only when the state actually changes, carrying the old and new
        /// values, so repeated StandBy calls stay silent.
        /// </summary>
        private static void SetState(TcpAccessState state)
        {
            TcpAccessState oldState = _state;
            _state = state;
            EventHandler<StateChangedEventArgs> stateChanged = StateChanged;
            if (oldState != state && stateChanged != null)
                stateChanged(null, new StateChangedEventArgs(oldState, state));
        }
    }
}
