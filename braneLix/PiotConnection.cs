/*
 * Exchanges KktFrame messages with one accepted TCP peer. Each frame is a 4-byte big-endian length
 * followed by that many bytes of UTF-8 JSON. Accept installs and configures the socket, then
 * starts a background reader thread that decodes frames into a concurrent queue, which callers
 * drain with TryReceiveFrame. SendFrame writes frames under its own lock, independent of the
 * reader. Errors on either side only clear the connected flag; Close, Dispose or the next Accept
 * releases the socket, each stopping and waiting for the reader under the connection lock.
 */
using selteVan;
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace braneLix
{
    /// <summary>
    /// TCP connection to PIOT using length-prefixed protocol.
    /// Supports Accept mode (PIOT connects to POS).
    /// Uses background thread for reading.
    /// Thread-safe for sending from multiple threads.
    /// Automatically cleans up all resources on errors.
    /// </summary>
    public class PiotConnection : IDisposable
    {
        #region TCP and Stream

        /// <summary>
        /// Replaced only by Accept and cleared by CloseInternal, both under connectionLock; the
        /// reader thread uses stream without that lock.
        /// </summary>
        private TcpClient tcpClient;
        private NetworkStream stream;

        #endregion

        #region Reader Thread

        /// <summary>
        /// Starts signaled, meaning no reader is running; StartReaderThread resets it and the
        /// reader sets it on exit, so CloseInternal can wait for the thread to finish.
        /// </summary>
        private readonly ManualResetEventSlim readerStoppedEvent = new ManualResetEventSlim(true);
        private Thread readerThread;
        /// <summary>
        /// readerRunning is cleared only when closing, while isConnected is also cleared by
        /// MarkDisconnected on errors; the reader loop stops when either is false.
        /// </summary>
        private volatile bool readerRunning;
        private volatile bool isConnected;
        private volatile bool isDisposed;

        /// <summary>
        /// Filled by the reader thread and drained by TryReceiveFrame on any thread, so no extra
        /// lock surrounds it.
        /// </summary>
        private readonly ConcurrentQueue<KktFrame> incomingFrames = new ConcurrentQueue<KktFrame>();

        #endregion

        #region Synchronization

        /// <summary>
        /// writeLock only serializes senders, so one frame's header and body are never interleaved
        /// with another's; connectionLock guards swapping tcpClient and stream.
        /// </summary>
        private readonly object writeLock = new object();
        private readonly object connectionLock = new object();

        #endregion

        #region Constants

        /// <summary>
        /// Used both as the socket receive buffer size and as the initial size of the reader's body
        /// buffer.
        /// </summary>
        private const int READ_BUFFER_SIZE = 8192;
        /// <summary>
        /// Applies in both directions: a larger outgoing frame is refused, and a larger incoming
        /// length prefix ends the reader and marks the connection down.
        /// </summary>
        private const int MAX_FRAME_SIZE = 1048576; // 1 MB
        /// <summary>
        /// Bounds how long one Read blocks, so a stopping reader notices readerRunning within
        /// roughly one second.
        /// </summary>
        private const int SOCKET_RECEIVE_TIMEOUT_MS = 1000;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets whether the connection is currently established.
        /// Thread-safe property.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                // The cheap volatile check comes first, skipping the lock when the connection is
                // already known to be down.
                if (isDisposed || !isConnected)
                {
                    return false;
                }

                lock (connectionLock)
                {
                    // Null fields mean the connection was closed or never accepted.
                    if (tcpClient == null || stream == null)
                    {
                        return false;
                    }

                    try
                    {
                        Socket socket = tcpClient.Client;

                        if (!socket.Connected)
                        {
                            return false;
                        }

                        // Poll with a zero timeout returns at once and reports a pending socket
                        // error without consuming data.
                        if (socket.Poll(0, SelectMode.SelectError))
                        {
                            return false;
                        }

                        return isConnected;
                    }
                    catch
                    {
                        // Any failure while probing, such as a socket disposed concurrently, is
                        // reported as not connected.
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the number of pending frames in the receive queue.
        /// </summary>
        public int PendingFramesCount => incomingFrames.Count;

        #endregion

        #region Accept Mode (PIOT as Client)

        /// <summary>
        /// Accepts an inbound TCP connection from PIOT.
        /// Closes any existing connection first.
        /// Throws ObjectDisposedException if object is disposed.
        /// </summary>
        public void Accept(TcpClient client)
        {
            if (isDisposed)
            {
                throw new ObjectDisposedException(nameof(PiotConnection));
            }

            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            lock (connectionLock)
            {
                // Stops the previous reader and waits for it before the fields are overwritten, so
                // two readers never run against this object at once.
                CloseInternal(waitForReader: true);

                // Drops frames left from the previous connection so callers do not receive them on
                // the new one.
                while (incomingFrames.TryDequeue(out _)) { }

                try
                {
                    this.tcpClient = client;

                    Socket socket = this.tcpClient.Client;

                    // KeepAlive has the OS probe an idle connection; NoDelay sends small frames
                    // without waiting to batch them with later data.
                    socket.SetSocketOption(
                        SocketOptionLevel.Socket,
                        SocketOptionName.KeepAlive,
                        true);

                    socket.SetSocketOption(
                        SocketOptionLevel.Tcp,
                        SocketOptionName.NoDelay,
                        true);

                    socket.ReceiveBufferSize = READ_BUFFER_SIZE;

                    // CRITICAL: Set ReceiveTimeout for socket operations.
                    // This allows Read() to throw timeout exception if no data,
                    // so reader thread can periodically check readerRunning flag.
                    socket.ReceiveTimeout = SOCKET_RECEIVE_TIMEOUT_MS;

                    stream = this.tcpClient.GetStream();

                    // Must be true before the reader starts, because the reader loop exits at once
                    // while isConnected is false.
                    isConnected = true;

                    StartReaderThread();

                    LOG.INFO($"PiotConnection: Accepted connection from {client.Client.RemoteEndPoint}");
                }
                catch (Exception ex)
                {
                    LOG.ERR("PiotConnection: Failed to accept connection: " + ex.Message);
                    // Does not wait for the reader, since it may never have started and
                    // readerStoppedEvent could then stay reset until the 3 s wait expired.
                    CloseInternal(waitForReader: false);
                    throw;
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Sends a KktFrame to PIOT.
        /// Returns false if connection is lost.
        /// Thread-safe - multiple threads can call simultaneously.
        /// </summary>
        public bool SendFrame(KktFrame frame)
        {
            // These flag checks come before the null check, so a null frame on a closed or
            // disposed connection returns false instead of throwing.
            if (isDisposed || !isConnected)
            {
                return false;
            }

            if (frame == null)
            {
                throw new ArgumentNullException(nameof(frame));
            }

            lock (writeLock)
            {
                // Rechecked inside the lock because another sender may have marked the connection
                // down while this thread waited.
                if (!IsConnected)
                {
                    return false;
                }

                try
                {
                    // Uses the serializer's default options, not JsonHelper's indented ones.
                    string json = JsonSerializer.Serialize(frame);
                    byte[] bytes = Encoding.UTF8.GetBytes(json);

                    if (bytes.Length > MAX_FRAME_SIZE)
                    {
                        LOG.ERR($"PiotConnection: Frame too large: {bytes.Length} bytes");
                        return false;
                    }

                    byte[] header = new byte[4];

                    // Example: a 300-byte body gives the header bytes 00 00 01 2C, which the
                    // reader decodes back with ReadInt32BigEndian.
                    BinaryPrimitives.WriteInt32BigEndian(header, bytes.Length);

                    stream.Write(header, 0, 4);
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Flush();

                    LOG.TRACE($"PiotConnection: Sent frame {frame.Kind}, RequestId={frame.RequestId}, size={bytes.Length}, PayloadJson={frame.PayloadJson}");

                    return true;
                }
                catch (System.IO.IOException ex)
                {
                    LOG.WARN("PiotConnection: Send failed (IO): " + ex.Message);
                    // Only clears the flag; the socket stays open until Close, Dispose or the next
                    // Accept releases it.
                    MarkDisconnected();
                    return false;
                }
                catch (SocketException ex)
                {
                    LOG.WARN("PiotConnection: Send failed (Socket): " + ex.Message);
                    MarkDisconnected();
                    return false;
                }
                catch (ObjectDisposedException)
                {
                    MarkDisconnected();
                    return false;
                }
                catch (Exception ex)
                {
                    LOG.ERR("PiotConnection: Send failed (unexpected): " + ex.Message);
                    MarkDisconnected();
                    return false;
                }
            }
        }

        /// <summary>
        /// Tries to receive a single KktFrame from the incoming queue.
        /// Returns null if no frame is available.
        /// </summary>
        public KktFrame TryReceiveFrame()
        {
            // Non-blocking: returns null at once when the reader has queued nothing, so callers
            // must poll.
            if (incomingFrames.TryDequeue(out KktFrame frame))
            {
                LOG.TRACE($"PiotConnection: Dequeued frame {frame.Kind}, RequestId={frame.RequestId}, PayloadJson={frame.PayloadJson}");
                return frame;
            }

            return null;
        }

        /// <summary>
        /// Closes the connection and stops the reader thread.
        /// </summary>
        public void Close()
        {
            lock (connectionLock)
            {
                CloseInternal(waitForReader: true);
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Disposes the PiotConnection and all associated resources.
        /// </summary>
        public void Dispose()
        {
            if (isDisposed)
            {
                return;
            }

            // Set before taking the lock, so concurrent Accept and SendFrame calls bail out even
            // while the close is in progress.
            isDisposed = true;

            lock (connectionLock)
            {
                CloseInternal(waitForReader: true);
            }

            // Disposed only after CloseInternal has waited, because the reader thread sets this
            // event in its finally block.
            readerStoppedEvent.Dispose();
        }

        #endregion

        #region Reader Thread

        private void StartReaderThread()
        {
            // Reset before the thread starts, so a close that follows immediately still waits for
            // this reader.
            readerStoppedEvent.Reset();

            readerRunning = true;

            readerThread = new Thread(ReaderThreadProc)
            {
                Name = "PiotConnection_Reader",
                IsBackground = true,
                Priority = ThreadPriority.AboveNormal
            };

            readerThread.Start();

            LOG.DEBUG("PiotConnection: Reader thread started");
        }

        private void ReaderThreadProc()
        {
            LOG.DEBUG("PiotConnection: Reader thread entered");

            // The header buffer is reused for every frame; the body buffer grows to the largest
            // frame seen and is reused as well.
            byte[] headerBuffer = new byte[4];
            byte[] bodyBuffer = new byte[READ_BUFFER_SIZE];

            try
            {
                while (readerRunning && isConnected)
                {
                    try
                    {
                        // False means the peer closed the stream or the reader is stopping; the
                        // readerRunning check keeps a deliberate close from being logged as a peer
                        // disconnect.
                        if (!ReadExactly(headerBuffer, 0, 4))
                        {
                            if (readerRunning)
                            {
                                LOG.INFO("PiotConnection: Connection closed by client (header read)");
                                MarkDisconnected();
                            }
                            break;
                        }

                        int frameLength = BinaryPrimitives.ReadInt32BigEndian(headerBuffer);

                        // Zero or negative lengths are rejected outright and end the reader, since
                        // no body can be read for them.
                        if (frameLength <= 0)
                        {
                            LOG.ERR($"PiotConnection: Invalid frame length: {frameLength}");
                            MarkDisconnected();
                            break;
                        }

                        if (frameLength > MAX_FRAME_SIZE)
                        {
                            LOG.ERR($"PiotConnection: Frame too large: {frameLength} bytes (max: {MAX_FRAME_SIZE})");
                            MarkDisconnected();
                            break;
                        }

                        // Example: a first 20000-byte frame replaces the 8192-byte buffer with a
                        // 20000-byte one, and later smaller frames reuse it.
                        if (bodyBuffer.Length < frameLength)
                        {
                            bodyBuffer = new byte[frameLength];
                        }

                        if (!ReadExactly(bodyBuffer, 0, frameLength))
                        {
                            if (readerRunning)
                            {
                                LOG.WARN("PiotConnection: Connection closed by client (data read)");
                                MarkDisconnected();
                            }
                            break;
                        }

                        // Decodes only the first frameLength bytes, since the reused buffer may
                        // still hold bytes from a longer earlier frame.
                        string json = Encoding.UTF8.GetString(bodyBuffer, 0, frameLength);

                        KktFrame frame;

                        try
                        {
                            frame = JsonSerializer.Deserialize<KktFrame>(json);
                        }
                        catch (JsonException ex)
                        {
                            LOG.ERR("PiotConnection: Failed to parse frame JSON: " + ex.Message);
                            LOG.TRACE("PiotConnection: Raw JSON: " + json);
                            // The malformed body was still read in full, so the next header starts
                            // at the right place and the connection is kept.
                            continue;
                        }

                        if (frame == null)
                        {
                            LOG.WARN("PiotConnection: Received null frame");
                            continue;
                        }

                        incomingFrames.Enqueue(frame);

                        LOG.DEBUG($"PiotConnection: Received frame {frame.Kind}, RequestId={frame.RequestId}, size={frameLength}");
                    }
                    catch (System.IO.IOException ex) when (ex.InnerException is SocketException se && se.SocketErrorCode == SocketError.TimedOut)
                    {
                        // Socket ReceiveTimeout timeout - this is EXPECTED!
                        // Check readerRunning flag and retry if still running.
                        // DO NOT mark as disconnected - connection is still alive.
                    }
                    catch (SocketException se) when (se.SocketErrorCode == SocketError.TimedOut)
                    {
                        // Socket ReceiveTimeout timeout - this is EXPECTED!
                        // Check readerRunning flag and retry if still running.
                        // DO NOT mark as disconnected - connection is still alive.
                    }
                    catch (System.IO.IOException ex)
                    {
                        // When readerRunning is false, the error comes from CloseInternal closing
                        // the stream, so it is neither logged nor treated as a disconnect.
                        if (readerRunning)
                        {
                            LOG.WARN("PiotConnection: Read error (IO): " + ex.Message);
                            MarkDisconnected();
                        }
                        break;
                    }
                    catch (SocketException ex)
                    {
                        if (readerRunning)
                        {
                            LOG.WARN("PiotConnection: Read error (Socket): " + ex.Message);
                            MarkDisconnected();
                        }
                        break;
                    }
                    catch (ObjectDisposedException)
                    {
                        // Raised when the stream was closed under the reader; exiting quietly
                        // leaves state to whoever closed it.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.ERR($"PiotConnection: Reader thread fatal error: {ex}");
                // An unexpected exception ends the reader; marking disconnected makes IsConnected
                // and SendFrame report failure.
                MarkDisconnected();
            }
            finally
            {
                LOG.DEBUG("PiotConnection: Reader thread exiting");
                // Signaled on every exit path, letting a waiting CloseInternal return without
                // reaching its timeout.
                readerStoppedEvent.Set();
            }
        }

        /// <summary>
        /// Loops until exactly count bytes are stored from buffer[offset], because one Read may
        /// return fewer bytes than asked. Returns false on end of stream or when the reader is told
        /// to stop. A timeout keeps the bytes already read and continues, so a frame that arrives
        /// slowly is still assembled whole.
        /// </summary>
        private bool ReadExactly(byte[] buffer, int offset, int count)
        {
            int totalRead = 0;

            while (totalRead < count)
            {
                if (!readerRunning)
                {
                    return false;
                }

                try
                {
                    int bytesRead = stream.Read(buffer, offset + totalRead, count - totalRead);

                    // Zero bytes means the peer shut down its sending side.
                    if (bytesRead == 0)
                    {
                        return false;
                    }

                    totalRead += bytesRead;
                }
                catch (System.IO.IOException ex) when (ex.InnerException is SocketException se && se.SocketErrorCode is SocketError.TimedOut or SocketError.WouldBlock)
                {
                    // Socket ReceiveTimeout timeout triggered (Mono reports it as WouldBlock) - check readerRunning flag and retry
                    if (!readerRunning)
                    {
                        return false; // Reader is stopping
                    }
                    continue; // Retry read operation
                }
                catch (SocketException ex) when (ex.SocketErrorCode is SocketError.TimedOut or SocketError.WouldBlock)
                {
                    // Socket ReceiveTimeout timeout triggered (Mono reports it as WouldBlock) - check readerRunning flag and retry
                    if (!readerRunning)
                    {
                        return false; // Reader is stopping
                    }
                    continue; // Retry read operation
                }
            }

            return true;
        }

        #endregion

        #region Connection Management

        /// <summary>
        /// Only clears the flag and takes no lock, so the reader and senders can call it from
        /// inside other locks; resources are released later by CloseInternal.
        /// </summary>
        private void MarkDisconnected()
        {
            isConnected = false;
        }

        private void CloseInternal(bool waitForReader)
        {
            // Makes repeated Close or Dispose calls no-ops once both fields have been cleared.
            if (tcpClient == null && stream == null)
            {
                return;
            }

            LOG.DEBUG($"PiotConnection: Closing connection (waitForReader={waitForReader})");

            // Cleared before the stream is closed, so the reader, when its pending Read fails,
            // sees a deliberate stop and exits without logging a disconnect.
            readerRunning = false;
            isConnected = false;

            try
            {
                stream?.Close();
            }
            catch (Exception ex)
            {
                LOG.TRACE("PiotConnection: Error closing stream: " + ex.Message);
            }

            try
            {
                tcpClient?.Close();
            }
            catch (Exception ex)
            {
                LOG.TRACE("PiotConnection: Error closing client: " + ex.Message);
            }

            stream = null;
            tcpClient = null;

            // Waits at most 3 s; the closed stream or the 1 s receive timeout normally ends the
            // reader well before then. On timeout the method only logs a warning and carries on.
            if (waitForReader && readerThread != null)
            {
                const int READER_STOP_TIMEOUT_MS = 3000;

                if (!readerStoppedEvent.Wait(READER_STOP_TIMEOUT_MS))
                {
                    LOG.WARN("PiotConnection: Reader thread did not stop in time");
                }
            }

            readerThread = null;

            LOG.INFO("PiotConnection: Connection closed");
        }

        #endregion
    }
}
