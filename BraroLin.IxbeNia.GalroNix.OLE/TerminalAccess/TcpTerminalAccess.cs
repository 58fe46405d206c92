/*
 * Serves terminals that connect over the network. A UDP socket answers XML discovery requests with
 * this host's name and port, and a TCP listener on the same port collects accepted connections.
 * InitComm picks the first connection that answers the init and serial-number queries and drops
 * those that fail. Later ITerminalAccess calls go through Query, which sends a packet, waits for
 * the matching reply code and turns a non-success error code into a TSDException. A reconnect from
 * the terminal with the same serial number replaces the active connection, and unsolicited event
 * packets are raised as EventNotify.
 */
#region
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Xml;
using log4net;
using Microsoft.Win32;
using BraroLin.Common.Translation;
#endregion

namespace BraroLin.IxbeNia.GalroNix.OLE.TerminalAccess
{
	internal class TcpTerminalAccess: ITerminalAccess, IOnlineNotify, ITerminalConnectionNotify, ISocketProtocol {
		#region
		private class Consts
		{
			/// <summary>
			/// Every Query waits this long for its reply; a null reply becomes a connection-lost
			/// exception.
			/// </summary>
			internal static readonly TimeSpan PacketReplyTimeout = TimeSpan.FromSeconds(60);

			/// <summary>
			/// WriteDB uses 62000-byte chunks, or 1 MiB chunks when the terminal reports the Sqlite
			/// driver.
			/// </summary>
			internal static readonly int ChunkSize = 62000;
			internal static readonly int LargeChunkSize = 1024 * 1024;

			/// <summary>
			/// The constructor reads these keys newest first and takes the first one that has a
			/// Port value.
			/// </summary>
			internal static readonly string RegKeyUserOld  = @"HKEY_CURRENT_USER\Software\BraroLin\IxbeNiaWin";
			internal static readonly string RegKeyUserNew =  @"HKEY_CURRENT_USER\Software\BraroLin\IxbeNiaBusiness";
			internal static readonly string RegKeyUserNew2 = @"HKEY_CURRENT_USER\Software\BraroLin\GalroNix";
		}
		#endregion

		private static TcpTerminalAccess _instance;
		private readonly ILog _log = LogManager.GetLogger("TcpTerminalAccess");

		private int _port;
		private string _hostname;
		private Socket _listenSocket;
		private Socket _pingSocket;
		private EndPoint _pingRemoteEndPoint;
		private readonly byte[] _pingBuffer = new byte[4096];
		/// <summary>
		/// Holds the connections that are still open; the active connection must be in this list
		/// for Connected to be true.
		/// </summary>
		private readonly List<ConnectionContext> _acceptedConnections = new List<ConnectionContext>();
		private ConnectionContext _activeConnection;
		private string _activeConnectionSerialNumber;
		private ProtocolVersion _activeConnectionVersion;
		private string _model;
		private bool _isDemo;

		/// <summary>
		/// Stays at int.MaxValue until a terminal reports a limit in its serial-number reply.
		/// </summary>
		private int _demoLimitNomenclature = int.MaxValue;

		#region
		public event EventNotifyDelegate EventNotify;
		public event EventHandler TerminalConnected;
		public event EventHandler TerminalDisconnected;
		#endregion

		public DatabaseDriverType DatabaseDriver { get; private set; }

		private TcpTerminalAccess()
		{
			DatabaseDriver = DatabaseDriverType.SqlCe;
			// Registry.GetValue returns null for a missing key or value, so the ?? chain falls
			// through to the protocol default; the unboxing cast expects a DWORD value.
			_port =
				(int)
				(Registry.GetValue(Consts.RegKeyUserNew2, "Port", null) ??
					Registry.GetValue(Consts.RegKeyUserNew, "Port", null) ??
					Registry.GetValue(Consts.RegKeyUserOld, "Port", null) ??
						TcpTerminalAccessProtocol.Consts.Port);
		}

		#region ITerminalAccess Members

		/// <summary>
		/// Becomes false once ConnectionContext_ConnectionClosed removes the active connection from
		/// the list, even though _activeConnection is still set.
		/// </summary>
		public bool Connected => _activeConnection != null && _acceptedConnections.Contains(_activeConnection);

		public string TerminalTagText
		{
			get
			{
				if (!Connected)
					throw new TSDException(ErrorCode.NotInitialized);
				return Query(TcpTerminalAccessProtocol.Consts.ReadText).GetString(0);
			}
			set
			{
				if (!Connected)
					throw new TSDException(ErrorCode.NotInitialized);
				Query(TcpTerminalAccessProtocol.Consts.WriteText, value);
			}
		}

		public string TerminalDate
		{
			get
			{
				if (!Connected)
					throw new TSDException(ErrorCode.NotInitialized);
				return Query(TcpTerminalAccessProtocol.Consts.GetDate).GetString(0);
			}
			set
			{
				if (!Connected)
					throw new TSDException(ErrorCode.NotInitialized);
				Query(TcpTerminalAccessProtocol.Consts.SetDate, value);
			}
		}

		public string SerialNumber
		{
			get
			{
				if (!Connected || _activeConnection == null)
					throw new TSDException(ErrorCode.NotInitialized);
				// Returns the serial number cached by InitComm or by a reconnect, without querying
				// the terminal.
				return _activeConnectionSerialNumber;
			}
		}

		public int AvailableMemory
		{
			get
			{
				if (!Connected)
					throw new TSDException(ErrorCode.NotInitialized);
				return Query(TcpTerminalAccessProtocol.Consts.AvailableMemory).GetInt32(0);
			}
		}

		public string TerminalModel
		{
			get
			{
				if (!Connected)
					throw new TSDException(ErrorCode.NotInitialized);
				// Only LinkTest sets the model, so it is null until LinkTest has run.
				return _model;
			}
		}

		public int Port
		{
			get { return _port; }
			set { _port = value; }
		}

		public void StartListening()
		{
			_hostname = Dns.GetHostName();

			#region Listening
			// Each socket is created only once; a repeated StartListening just refreshes the host
			// name sent in discovery replies.
			if (_listenSocket == null)
			{
				_listenSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				_listenSocket.Bind(new IPEndPoint(IPAddress.Any, _port));
				_listenSocket.Listen(100);
				_listenSocket.BeginAccept(OnAccept, _listenSocket);
			}
			#endregion

			#region Ping
			if (_pingSocket == null)
			{
				_pingSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				_pingRemoteEndPoint = new IPEndPoint(IPAddress.None, 0);
				_pingSocket.Bind(new IPEndPoint(IPAddress.Any, _port));
				_pingSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.PacketInformation, true);
				_pingSocket.BeginReceiveFrom(_pingBuffer, 0, _pingBuffer.Length, SocketFlags.None, ref _pingRemoteEndPoint, OnPingReceive, _pingSocket);
			}
			#endregion
		}

		public void StopListening()
		{
			#region Ping
			if (_pingSocket != null)
			{
				try
				{
					// Clears the field before closing, so the pending receive callback sees null
					// and returns instead of re-arming; errors from Close are ignored.
					Socket pingSocket = _pingSocket;
					_pingSocket = null;
					pingSocket.Close();
				}
				catch { }
			}
			#endregion

			#region Listening
			if (_listenSocket != null)
			{
				try
				{
					Socket listenSocket = _listenSocket;
					_listenSocket = null;
					listenSocket.Close();
				}
				catch { }
			}
			#endregion
		}

		public void WriteTask(string TaskName, bool? allowSurplus, string barcodeNotFoundBehavior, bool? allowPriceEdit,
			bool? autoSelectDocument, bool? autoCommitRecord, bool? activatePriceFieldAfterScanning)
		{
			if (!Connected)
				throw new TSDException(ErrorCode.NotInitialized);

			// Nullable flags go through BoolToByte, and a null barcode behaviour is sent as an
			// empty string.
			Query(TcpTerminalAccessProtocol.Consts.WriteTask, TaskName, BoolToByte(allowSurplus),
				barcodeNotFoundBehavior ?? string.Empty, BoolToByte(allowPriceEdit), BoolToByte(autoSelectDocument), BoolToByte(autoCommitRecord),
					BoolToByte(activatePriceFieldAfterScanning));
		}

		public void WriteDB(string SourceDBFileName, bool partialDatabase)
		{
			if (!Connected)
				throw new TSDException(ErrorCode.NotInitialized);

			byte[] bytes = File.ReadAllBytes(SourceDBFileName);
			try
			{
				// Announces the mode and size first; a timeout here is reported as an incompatible
				// mobile client.
				Query(TcpTerminalAccessProtocol.Consts.BeforeWriteDB, partialDatabase, bytes.Length);
			}
			catch(TimeoutException)
			{
				throw new Exception("Эта версия OLE-компоненты " + TranslationTools.Translate("несовместима с мобильным клиентом версии 3.1.4 (и более ранними)."));
			}

			// Older protocol versions take the whole file in one packet.
			if (_activeConnectionVersion < ProtocolVersion.NewChunkedTransfer) // CS before V3.1.9
				Query(TcpTerminalAccessProtocol.Consts.WriteDB, bytes);
			else // V3.1.9 and later
			{
				int chunkSize = (DatabaseDriver == DatabaseDriverType.Sqlite)
					? Consts.LargeChunkSize
					: Consts.ChunkSize;

				int offset = 0;
				while (offset < bytes.Length)
				{
					// For a 150000-byte file in 62000-byte chunks, the loop sends offsets 0, 62000
					// and 124000 with lengths 62000, 62000 and 26000, then stops at 186000. An
					// empty file sends no chunks, only FinishWriteDB.
					int chunkLength = Math.Min(chunkSize, bytes.Length - offset);

					byte[] chunkBytes = new byte[chunkLength];
					Array.Copy(bytes, offset, chunkBytes, 0, chunkLength);
					Query(TcpTerminalAccessProtocol.Consts.WriteDBChunk, chunkBytes, offset);
					offset += chunkSize;
				}

				Query(TcpTerminalAccessProtocol.Consts.FinishWriteDB);
			}
		}

		public void ReadDB(string DestDBFileName, bool partialDatabase)
		{
			if (!Connected)
				throw new TSDException(ErrorCode.NotInitialized);

			try
			{
				Query(TcpTerminalAccessProtocol.Consts.BeforeReadDB, partialDatabase);
			}
			catch (TimeoutException)
			{
				throw new Exception("Эта версия OLE-компоненты " + TranslationTools.Translate("несовместима с мобильным клиентом версии 3.1.4 (и более ранними)."));
			}

			byte[] bytes;
			if (_activeConnectionVersion >= ProtocolVersion.NewChunkedTransfer) // CS V3.1.9 and later
			{
				int offset = 0;
				List<byte[]> chunks = new List<byte[]>();
				int lastChunkSize;
				do
				{
					// Requests chunks at growing offsets until the terminal returns an empty
					// chunk; for 100000 bytes the replies of 62000, 38000 and 0 bytes leave offset
					// at 100000.
					byte[] chunkBytes = Query(TcpTerminalAccessProtocol.Consts.ReadDBChunk, offset).Fields[0];
					lastChunkSize = chunkBytes.Length;
					offset += lastChunkSize;
					chunks.Add(chunkBytes);
				}
				while (lastChunkSize > 0);
				// The offset now equals the total length, so the buffer is exactly that size and
				// the chunks are copied in order.
				bytes = new byte[offset];
				offset = 0;
				foreach (byte[] chunk in chunks)
				{
					Array.Copy(chunk, 0, bytes, offset, chunk.Length);
					offset += chunk.Length;
				}
			}
			else
				bytes = Query(TcpTerminalAccessProtocol.Consts.ReadDB).Fields[0];

			File.WriteAllBytes(DestDBFileName, bytes);
		}

		public void LinkTest()
		{
			if (!Connected)
				throw new TSDException(ErrorCode.NotInitialized);

			Packet resultPacket = Query(TcpTerminalAccessProtocol.Consts.LinkTest);
			// Besides checking the link, this caches the model returned by TerminalModel.
			_model = resultPacket.GetString(0);
		}

		public void CloseComm()
		{
			// Tells the terminal to close, then closes the socket, ignoring failures of both
			// steps; it does not remove the connection from _acceptedConnections itself.
			if (_activeConnection != null)
			{
				try
				{
					Query(TcpTerminalAccessProtocol.Consts.CloseComm);
				}
				catch { }
				try
				{
					_activeConnection.Close();
				}
				catch { }
				_activeConnection = null;
				_activeConnectionSerialNumber = null;
			}
		}

		public void InitComm()
		{
			// Resets the protocol version and driver first, so a failed InitComm leaves these
			// defaults in place.
			_activeConnectionVersion = ProtocolVersion.Unknown;
			DatabaseDriver = DatabaseDriverType.SqlCe;
			for (int i = 0; i < _acceptedConnections.Count; i++)
			{
				try
				{
					ConnectionContext connection = _acceptedConnections[i];
					Query(connection, TcpTerminalAccessProtocol.Consts.InitComm);
					DatabaseDriverType databaseDriver;
					// QuerySerialNumber also overwrites _isDemo and _demoLimitNomenclature with
					// this terminal's values.
					_activeConnectionSerialNumber = QuerySerialNumber(connection, out _activeConnectionVersion, out databaseDriver);
					DatabaseDriver = databaseDriver;
					_activeConnection = connection;
					return;
				}
				catch
				{
					// Drops the failing connection and steps i back, so the next connection, now
					// at the same index, is tried; if all fail, NoDeviceConnectedException is
					// thrown.
					_acceptedConnections.RemoveAt(i);
					i--;
				}
			}
			_activeConnection = null;
			throw new NoDeviceConnectedException();
		}
		#endregion

		/// <summary>
		/// Функция доступа к интерфейсу ITerminalAccess
		/// </summary>
		public static ITerminalAccess Instance()
		{
			if (_instance == null)
			{
				_instance = new TcpTerminalAccess();
			}
			return _instance;
		}

		#region UDP ping
		private void OnPingReceive(IAsyncResult ar)
		{
			// StopListening has cleared the field, so the callback stops without re-arming.
			if (_pingSocket == null)
				return;

			byte[] requestBytes = null;
			IPEndPoint sender = null;
			try
			{
				// Copies the datagram out of _pingBuffer because the next receive, armed below,
				// reuses that buffer.
				int receivedLength = _pingSocket.EndReceiveFrom(ar, ref _pingRemoteEndPoint);
				byte[] datagram = new byte[receivedLength];
				Array.Copy(_pingBuffer, datagram, receivedLength);
				sender = (IPEndPoint)_pingRemoteEndPoint;
				requestBytes = datagram;
			}
			catch(Exception ex)
			{
				_log.Warn("Ошибка при обработке ping-пакета", ex);
			}
			try
			{
				// Re-arms the receive before processing, and also when EndReceiveFrom failed, so
				// one bad datagram does not stop discovery.
				_pingSocket.BeginReceiveFrom(_pingBuffer, 0, _pingBuffer.Length, SocketFlags.None, ref _pingRemoteEndPoint,	OnPingReceive, _pingSocket);
			}
			catch(Exception ex)
			{
				_log.Error("Не удалось продолжить слушать ping-сокет", ex);
			}
			if (requestBytes != null)
			{
				try
				{
					ProcessDiscoveryRequest(requestBytes, sender);
				}
				catch(Exception ex)
				{
					_log.Warn("Ошибка при обработке ping-пакета", ex);
				}
			}
		}

		private void ProcessDiscoveryRequest(byte[] requestBytes, IPEndPoint sender)
		{
			XmlDocument request = new XmlDocument();
			// With no resolver, no external resources are fetched while the request loads.
			request.XmlResolver = null;
			using (MemoryStream mstream = new MemoryStream(requestBytes, false))
				request.Load(mstream);
			// Requests for other apps are ignored; a request without /discovery/request/@app
			// throws here, and OnPingReceive logs that.
			if (request.SelectSingleNode("/discovery/request/@app").Value == OLE.Consts.AppName)
			{
				XmlDocument response = new XmlDocument();

				XmlElement root = response.CreateElement("discovery");
				response.AppendChild(root);

				XmlElement service = response.CreateElement("service");
				root.AppendChild(service);
				// The reply is <discovery><service app ver port host/></discovery>, written as
				// unindented UTF-8 and sent back to the sender.
				service.Attributes.Append(response.CreateAttribute("app")).Value = OLE.Consts.AppName;
				service.Attributes.Append(response.CreateAttribute("ver")).Value = Assembly.GetExecutingAssembly().GetName().Version.ToString();
				service.Attributes.Append(response.CreateAttribute("port")).Value = _port.ToString();
				service.Attributes.Append(response.CreateAttribute("host")).Value = _hostname;

				MemoryStream mstream = new MemoryStream();
				XmlWriterSettings xws = new XmlWriterSettings();
				xws.Indent = false;
				xws.Encoding = Encoding.UTF8;
				using (XmlWriter xw = XmlWriter.Create(mstream, xws))
					response.Save(xw);
				// Checks the socket again because StopListening may have cleared it while the
				// reply was being built.
				if(_pingSocket != null)
					_pingSocket.SendTo(mstream.ToArray(), sender);
			}
		}
		#endregion

		#region TCP listener
		private void OnAccept(IAsyncResult ar)
		{
			if (_listenSocket == null)
				return;

			Socket acceptedSocket = null;
			try
			{
				acceptedSocket = _listenSocket.EndAccept(ar);
			}
			catch(Exception ex)
			{
				_log.Warn("Исключение в OnAccept при обработке входящего соединения", ex);
			}
			try
			{
				// Re-arms accept before handling the new socket, even if EndAccept failed, so
				// later terminals can still connect.
				_listenSocket.BeginAccept(OnAccept, _listenSocket);
			}
			catch (Exception ex)
			{
				_log.Fatal("Исключение в OnAccept, невозможно продолжить принимать соединения", ex);
			}
			if (acceptedSocket != null)
			{
				try
				{
					ConnectionContext connectionContext = new ConnectionContext(acceptedSocket);
					connectionContext.ConnectionClosed += ConnectionContext_ConnectionClosed;
					connectionContext.PacketReceived += ConnectionContext_PacketReceived;
					_acceptedConnections.Add(connectionContext);
					if (_activeConnection != null)
					{
						ProtocolVersion version;
						DatabaseDriverType databaseDriver;
						// QuerySerialNumber overwrites the demo fields, so they are saved here and
						// restored when the new connection belongs to a different terminal.
						bool isDemo = _isDemo;
						int demoLimitNomenclature = _demoLimitNomenclature;
						string currentSerialNumber = QuerySerialNumber(connectionContext, out version, out databaseDriver);
						if (_activeConnectionSerialNumber == currentSerialNumber)
						{
							// The same serial number means the active terminal has reconnected, so
							// the new socket takes over with its reported version and driver.
							_activeConnection = connectionContext;
							_activeConnectionSerialNumber = currentSerialNumber;
							_activeConnectionVersion = version;
							DatabaseDriver = databaseDriver;
						}
						else
						{
							// Another terminal: the active one keeps its demo state.
							_isDemo = isDemo;
							_demoLimitNomenclature = demoLimitNomenclature;
						}
					}
					// Raises TerminalConnected only when there is no usable active connection,
					// leaving it to the host to call InitComm; a same-serial reconnect raises
					// nothing.
					if (!Connected)
					{
						EventHandler terminalConnected = TerminalConnected;
						if (terminalConnected != null)
							terminalConnected(this, EventArgs.Empty);
					}
				}
				catch(Exception ex)
				{
					_log.Warn("Исключение в OnAccept при обработке входящего соединения", ex);
				}
			}
		}

		private string QuerySerialNumber(ConnectionContext connection,
			out ProtocolVersion protocolVersion, out DatabaseDriverType databaseDriver)
		{
			Packet resultPacket = Query(connection, TcpTerminalAccessProtocol.Consts.SerialNumber, (int)TcpTerminalAccessProtocol.Consts.CurrentProtocol);

			protocolVersion = ProtocolVersion.Unknown;
			// The last field of a reply is always the error code, so the count checks look one
			// field further than the index read. For example, the reply [serial, version, error]
			// yields a version while the driver stays SqlCe.
			if(resultPacket.Fields.Count > 2)
				protocolVersion = (ProtocolVersion)resultPacket.GetInt32(1);

			databaseDriver = DatabaseDriverType.SqlCe;
			if (resultPacket.Fields.Count > 3)
				databaseDriver = (DatabaseDriverType)resultPacket.GetInt32(2);

		    _isDemo = false;
            if (resultPacket.Fields.Count > 4)
		        _isDemo = resultPacket.GetBool(3);

            if (resultPacket.Fields.Count > 5)
		        _demoLimitNomenclature = resultPacket.GetInt32(4);

			return resultPacket.GetString(0);
		}

		private void ConnectionContext_ConnectionClosed(object sender, ConnectionClosedEventArgs e)
		{
			ConnectionContext connection = (ConnectionContext) sender;
			_acceptedConnections.Remove(connection);
			// Reports a disconnect when the closed connection was the active one, or when no
			// connection is active.
			if ((connection == _activeConnection) || (_activeConnection == null))
			{
				EventHandler terminalDisconnected = TerminalDisconnected;
				if (terminalDisconnected != null)
					terminalDisconnected(this, EventArgs.Empty);
			}
		}

		private void ConnectionContext_PacketReceived(object sender, PacketReceivedEventArgs e)
		{
			// Other packet codes are not handled here.
			if (e.Packet.Code == TcpTerminalAccessProtocol.Consts.EventNotify)
				OnEventNotify(e.Packet);
		}
		#endregion

		#region Query/event handling
		private void OnEventNotify(Packet packet)
		{
			// Event fields arrive in this order: document, barcode, code, cell, quantity, serial
			// number.
			string document = packet.GetString(0);
			string nomenclatureBarcode = packet.GetString(1);
			string nomenclatureCode = packet.GetString(2);
			string cell = packet.GetString(3);
			double quantity = packet.GetDouble(4);
			string serialNumber = packet.GetString(5);
			OnEventNotify(document, nomenclatureBarcode, nomenclatureCode, cell, quantity, serialNumber);
		}

		private void OnEventNotify(string document, string nomenclatureBarcode,
			string nomenclatureCode, string cell, double quantity, string serialNumber)
		{
			EventNotifyDelegate eventNotify = EventNotify;
			if (eventNotify != null)
			{
				EventData eventData = new EventData();
				eventData.Document = document;
				eventData.NomenclatureBarcode = nomenclatureBarcode;
				eventData.NomenclatureCode = nomenclatureCode;
				eventData.Cell = cell;
				eventData.Quantity = quantity;
				eventData.SerialNumber = serialNumber;
				eventNotify(eventData);
			}
		}
		#endregion

		private Packet Query(int code, params object[] queryData)
		{
			// Uses the active connection; public callers check Connected first.
			return Query(_activeConnection, code, queryData);
		}

		private Packet Query(ConnectionContext connection, int code, params object[] queryData)
		{
			Packet resultPacket;
			Packet requestPacket = new Packet((byte)code, queryData);
			// The expected reply code is the request code combined with the Reply bit, so the
			// caller only gets the answer to this request.
			resultPacket = connection.SendPacketAndWaitForPacket(requestPacket, (byte)(code | TcpTerminalAccessProtocol.Consts.Reply), Consts.PacketReplyTimeout);
			if(resultPacket == null)
				throw new Exception(TranslationTools.Translate("Связь потеряна."));
			// Any error code other than SUCCESS in the last field is thrown as a TSDException
			// instead of being returned.
			ErrorCode error = TcpTerminalAccessProtocol.GetErrorCodeFromBytes(resultPacket.Fields[resultPacket.Fields.Count - 1]);
			if (error != ErrorCode.SUCCESS)
				throw new TSDException(error);
			return resultPacket;
		}

		/// <summary>
		/// Maps null to DoNotChange, true to 1 and false to 0.
		/// </summary>
		private byte BoolToByte(bool? value)
		{
			return value == null
				? TcpTerminalAccessProtocol.Consts.DoNotChange
					: (byte)((bool)value ? 1 : 0);
		}

        /// <summary>
        /// Holds the values from the last QuerySerialNumber, unless a different terminal's
        /// reconnect restored the earlier ones.
        /// </summary>
        public bool IsDemo
        {
            get { return _isDemo; }
        }

        public int DemoLimitNomenclature
        {
            get { return _demoLimitNomenclature; }
        }
	}
}
