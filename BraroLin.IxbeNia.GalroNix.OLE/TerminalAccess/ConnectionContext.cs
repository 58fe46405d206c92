/*
 * Frames an asynchronous socket into a stream of packets. The receive callback collects bytes,
 * splits off single ACK and NAK bytes and whole Packet frames, answers each frame with an ACK
 * byte, and hands the batch to a thread-pool thread that raises PacketReceived. Outgoing packets
 * are numbered and held in _unconfirmedPackets until an incoming ACK matches them by order, which
 * releases the sender waiting in SendPacket. SendPacketAndWaitForPacket builds request/response
 * calls on top of this by attaching temporary handlers to the three events.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using log4net;
using System.Threading;
using BraroLin.Common.Translation;

namespace BraroLin.IxbeNia.GalroNix.OLE.TerminalAccess
{
    /// <summary>
    /// Представляет соединение с удалённым устройством, предоставляет методы для приема/передачи пакетов.
    /// </summary>
    class ConnectionContext
    {
        /// <summary>
        /// ACKWaitTimeout is in milliseconds and is passed to Packet.WaitForACK; InitialBufferSize
        /// is the starting receive buffer size, which only ever grows.
        /// </summary>
        static private class Consts
        {
            internal static readonly int ACKWaitTimeout = 4000;
            internal static readonly int InitialBufferSize = 4096;
        }

        public event EventHandler<DataTransferEventArgs> DataTransfer;
        public event EventHandler<PacketReceivedEventArgs> PacketReceived;
        public event EventHandler<ConnectionClosedEventArgs> ConnectionClosed;

        /// <summary>
        /// Also the lock object that serializes buffer parsing and outgoing writes.
        /// </summary>
        private Socket _socket;
        private byte[] _receiveBuffer;
        /// <summary>
        /// Number of received bytes not yet consumed at the start of _receiveBuffer, and the
        /// position where the next receive writes.
        /// </summary>
        private int _bufferOffset;
        /// <summary>
        /// Keyed by send sequence number, starting at 1.
        /// </summary>
        private Dictionary<int, Packet> _unconfirmedPackets = new Dictionary<int, Packet>();
        /// <summary>
        /// The nth ACK byte received confirms the nth packet sent through SendPacket; ACK bytes
        /// that this side sends are not counted.
        /// </summary>
        private int _sentPacketCount, _receiveACKCount;
        /// <summary>
        /// Running totals reported through DataTransfer.
        /// </summary>
        private long _bytesSent, _bytesReceived;
        private bool _closedBySelf = false;
        private ILog _log = LogManager.GetLogger("ConnectionContext");

        /// <summary>
        /// Создает ConnectionContext, инициализируя его переданным <see cref="System.Net.Sockets.Socket"/>.
        /// </summary>
        public ConnectionContext(Socket s)
        {
            _receiveBuffer = new byte[Consts.InitialBufferSize];
            _socket = s;
            // Receiving starts at once, so handlers attached after construction can miss packets
            // that arrive early.
            _socket.BeginReceive(_receiveBuffer, _bufferOffset, _receiveBuffer.Length, SocketFlags.None, new AsyncCallback(OnReceive), this);
        }

        /// <summary>
        /// Обработка завершения асинхронного чтения из сокета
        /// </summary>
        private void OnReceive(IAsyncResult ar)
        {
            try
            {
                int bytesReceivedInCurrentTransfer = _socket.EndReceive(ar);
                _bufferOffset += bytesReceivedInCurrentTransfer;
                // EndReceive returns 0 when the peer has finished sending.
                if (bytesReceivedInCurrentTransfer == 0)
                {
                    // Соединение закрыто
                    if (_closedBySelf)
                        _socket.Close();
                    else
                    {
                        // The peer ended first: shut down our send side, report a closure with no
                        // error, then release the socket.
                        _socket.Shutdown(SocketShutdown.Send);
                        OnConnectionClosed(null);
                        _socket.Close();
                    }
                    // Returning without BeginReceive ends the receive loop.
                    return;
                }
                _bytesReceived += bytesReceivedInCurrentTransfer;
                List<Packet> receivedPackets = new List<Packet>();
                lock (_socket)
                {
                    int dataOffset = 0;
                    // В обработку входят только пакеты, помещающиеся полностью в буфере. Остальные оставляем для следующего вызова (ориентированный на сообщения протокол)
                    while (dataOffset < _bufferOffset)
                    {
                        // A lone 0x03 or 0x04 byte between frames is an ACK or NAK for a packet
                        // this side sent, not the start of a frame.
                        if (_receiveBuffer[dataOffset] == Packet.Consts.ACKh)
                        {
                            ConfirmReceived(true);
                            dataOffset++;
                            continue;
                        }
                        else if (_receiveBuffer[dataOffset] == Packet.Consts.NAKh)
                        {
                            // A NAK throws inside ConfirmReceived, and the outer catch turns that
                            // into closing the connection.
                            ConfirmReceived(false);
                            dataOffset++;
                            continue;
                        }
                        Packet packet;
                        // On an incomplete frame TryParse returns false and leaves dataOffset at
                        // that frame's start; a malformed frame or a CRC mismatch throws instead.
                        if (!Packet.TryParse(_receiveBuffer, ref dataOffset, _bufferOffset, out packet))
                            break;
                        receivedPackets.Add(packet);
                    }
                    // Example: 100 bytes are buffered and frames of 30 and 50 bytes are parsed, so
                    // dataOffset is 80; 20 bytes move to the front and _bufferOffset becomes 20.
                    if (dataOffset != 0)
                    {
                        // Сместить остатки неполных пакетов в начало массива
                        if (dataOffset < _bufferOffset)
                            Array.Copy(_receiveBuffer, dataOffset, _receiveBuffer, 0, _bufferOffset - dataOffset);
                        _bufferOffset -= dataOffset;
                    }
                    // Если осталось меньше половины буфера, удваиваем буфер
                    if (_bufferOffset > _receiveBuffer.Length / 2)
                    {
                        // Doubling once more than half the buffer is filled leaves room for frames
                        // larger than the buffer. For example, 2100 of 4096 bytes pending gives an
                        // 8192-byte buffer with those 2100 bytes copied over.
                        byte[] tmp = new byte[_receiveBuffer.Length * 2];
                        Array.Copy(_receiveBuffer, tmp, _bufferOffset);
                        _receiveBuffer = tmp;
                    }
                }
                // Собранные пакеты пересылаем в обработку в отдельном потоке
                if (receivedPackets.Count > 0)
                {
                    // One ACK is sent per parsed frame, before any handler runs.
                    for (int i = 0; i < receivedPackets.Count; i++)
                        SendBytes(new byte[] { Packet.Consts.ACKh });
                    // Handlers run off the receive thread, so a handler can wait for a reply
                    // without blocking the loop that delivers that reply.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(InvokePacketReceivedEvent), receivedPackets);
                }
                // Начинаем ожидать следующих данных
                _socket.BeginReceive(_receiveBuffer, _bufferOffset, _receiveBuffer.Length - _bufferOffset, SocketFlags.None, new AsyncCallback(OnReceive), this);
                // Raised after the next receive is posted; its handlers run on this callback
                // thread.
                OnDataTransfer();
            }
            catch (Exception ex)
            {
                // Any exception, including InvalidPacketDataException from parsing or a NAK, ends
                // the loop here, and the exception is passed to ConnectionClosed handlers.
                _socket.Close();
                OnConnectionClosed(ex);
            }
        }

        /// <summary>
        /// Matches ACKs to sent packets purely by count, so it relies on the terminal acknowledging
        /// packets in the order they were sent. For example, after packets 1 to 3 are sent, the
        /// first ACK byte removes key 1 and signals that packet's waiter. An ACK with no pending
        /// packet of that number throws.
        /// </summary>
        private void ConfirmReceived(bool isCrcCorrect)
        {
            if (!isCrcCorrect)
                throw new InvalidPacketDataException("Сбой передачи данных: ошибка CRC.");
            _receiveACKCount++;
            // Подтверждаем доставку отправленного пакета
            Packet ackedPacket;
            lock (_unconfirmedPackets)
            {
                if (!_unconfirmedPackets.TryGetValue(_receiveACKCount, out ackedPacket))
                    throw new InvalidPacketDataException("Сбой передачи данных: неожиданный ACK.");
                _unconfirmedPackets.Remove(_receiveACKCount);
            }
            ackedPacket.OnACK();
        }

        /// <summary>
        /// Each packet's handlers are called inside their own try, so a failure on one packet is
        /// logged and the rest of the batch is still delivered.
        /// </summary>
        private void InvokePacketReceivedEvent(object state)
        {
            try
            {
                foreach (Packet p in (List<Packet>)state)
                {
                    try
                    {
                        OnPacketReceived(p);
                    }
                    catch (Exception ex)
                    {
                        _log.Warn("InvokePacketReceivedEvent", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Warn("InvokePacketReceivedEvent", ex);
            }
        }

        /// <summary>
        /// Send is blocking; the lock keeps frames and ACK bytes from concurrent senders from
        /// interleaving, and it guards _bytesSent.
        /// </summary>
        private void SendBytes(byte[] data)
        {
            lock (_socket)
                _bytesSent += _socket.Send(data);
        }

        /// <summary>
        /// Производит отправку пакета, ожидая подтверждения приема пакета.
        /// </summary>
        /// <returns>true, если получено подтверждение приема пакета. false, если время ожидания истекло.</returns>
        public bool SendPacket(Packet packet) { return SendPacket(packet,true); }
        /// <summary>
        /// The packet is registered before its bytes go out, so an ACK that arrives immediately
        /// already finds it. With WaitForACK false the method returns true at once, but the packet
        /// still takes a sequence number and stays in _unconfirmedPackets until its ACK arrives.
        /// </summary>
        public bool SendPacket(Packet packet, bool WaitForACK)
        {
            lock (_unconfirmedPackets)
                _unconfirmedPackets[++_sentPacketCount] = packet;
            SendBytes(packet.ToByteArray());
            return !WaitForACK || packet.WaitForACK(Consts.ACKWaitTimeout);
        }

        /// <summary>
        /// Отправляет пакет на терминал и ожидает получения ответного пакета с кодом <i>packedCode</i> с таймаутом <i>timeout</i>.<br/>
        /// Возвращает полученный пакет или генерирует исключение в случае ошибки.
        /// </summary>
        public Packet SendPacketAndWaitForPacket(Packet packet, byte packetCode, TimeSpan timeout)
        {
            // One event is shared by three handlers: a matching reply, a connection closure, and
            // any data transfer.
            ManualResetEvent packetEvent = new ManualResetEvent(false);
            Packet result = null;
            EventHandler<PacketReceivedEventArgs> packetHandler = delegate(object sender, PacketReceivedEventArgs e)
            {
                if (e.Packet.Code != packetCode)
                    return;
                result = e.Packet;
                packetEvent.Set();
            };
            EventHandler<ConnectionClosedEventArgs> closeHandler = delegate(object sender, ConnectionClosedEventArgs e)
            {
                // After a closure, result stays null and the loop keeps waiting, so the call ends
                // with TimeoutException once the timeout passes with no traffic.
                result = null;
                packetEvent.Set();
            };
            // Waking on every transfer restarts the wait, so timeout limits the gap between bursts
            // of traffic rather than the total time. For example, with a 5 s timeout, a reply that
            // streams in over 20 s still succeeds.
            EventHandler<DataTransferEventArgs> transferHandler = delegate(object sender, DataTransferEventArgs e)
            {
                packetEvent.Set();
            };
            try
            {
                // Handlers are attached before sending so that a fast reply is not missed.
                PacketReceived += packetHandler;
                ConnectionClosed += closeHandler;
                DataTransfer += transferHandler;
                // The ACK result is not checked here; the loop below relies on its own timeout.
                SendPacket(packet);
                while (result == null)
                {
                    if (!packetEvent.WaitOne((int)timeout.TotalMilliseconds, false))
                        throw new TimeoutException(TranslationTools.Translate("Ответ не получен. Возможно, соединение разорвано."));
                    // Wake-ups caused by traffic leave result null, so the event is reset and the
                    // wait starts again.
                    packetEvent.Reset();
                }
                return result;
            }
            finally
            {
                // Removing the handlers in finally keeps them from piling up on this long-lived
                // connection after a timeout or an exception.
                PacketReceived -= packetHandler;
                ConnectionClosed -= closeHandler;
                DataTransfer -= transferHandler;
            }
        }

        /// <summary>
        /// Закрывает соединение (отправляет EOF).
        /// </summary>
        public void Close()
        {
            try
            {
                // Only the send side is shut down, which sends EOF; the socket itself is closed by
                // the receive callback when the peer's end of stream arrives.
                _socket.Shutdown(SocketShutdown.Send);
            }
            catch (ObjectDisposedException)
            {
                // A disposed socket means the connection is already gone, so there is nothing left
                // to do.
                return;
            }
        }

        private void OnPacketReceived(Packet packet)
        {
            if (PacketReceived != null)
                PacketReceived(this, new PacketReceivedEventArgs(packet));
        }
        private void OnConnectionClosed(Exception error)
        {
            if (ConnectionClosed != null)
                ConnectionClosed(this, new ConnectionClosedEventArgs(error));
        }
        private void OnDataTransfer()
        {
            // Exceptions from DataTransfer handlers are swallowed because this runs inside
            // OnReceive's try, where they would otherwise close the connection.
            try
            {
                if (DataTransfer != null)
                    DataTransfer(this, new DataTransferEventArgs(_bytesReceived, _bytesSent));
            }
            catch { }
        }
    }

    #region Event args

    internal class PacketReceivedEventArgs : EventArgs
    {
        public Packet Packet { get; private set; }

        internal PacketReceivedEventArgs(Packet packet) { this.Packet = packet; }
    }

    internal class ConnectionClosedEventArgs : EventArgs
    {
        /// <summary>
        /// Null when the peer ended the stream normally; otherwise the exception that stopped the
        /// receive loop.
        /// </summary>
        public Exception Error { get; private set; }

        internal ConnectionClosedEventArgs(Exception error) { this.Error = error; }
    }

    /// <summary>
    /// Thrown for framing errors, CRC failures, NAKs and unmatched ACKs; OnReceive handles it like
    /// any socket error.
    /// </summary>
    internal class InvalidPacketDataException : Exception { 
        internal InvalidPacketDataException() { }
        internal InvalidPacketDataException(string message)
            : base(message) { }
    }

    internal class DataTransferEventArgs : EventArgs
    {
        /// <summary>
        /// Both values are running totals since the connection was created.
        /// </summary>
        public long bytesReceived { get; private set; }
        public long bytesSent { get; private set; }

        internal DataTransferEventArgs(long bytesReceived, long bytesSent) { this.bytesReceived = bytesReceived; this.bytesSent = bytesSent; }
    }

    #endregion
}
