/*
 * Serves a single TCP client over a framed request and response link, and turns fiscal-device
 * command traffic into events for the subscriptions that client has set. The main loop calls
 * Process to accept a client, build service events and flush the queue. It pairs GetNextRequest
 * with SendResponse, and only one request is open at a time. On the command path, IsMarkBlock and
 * IsOISMBlock can supply a ready error answer for a command, and CheckEvent, EventMarkGet,
 * EventMarkReq, EventOFD and EventOISM parse commands and answers with regular expressions to
 * queue protobuf-JSON events. The TCPIoT flag, one-shot event flags, permission, OISM settings and
 * the hold deadline that Wait checks are all written under stateLock.
 */
using prirorix;
using Google.Protobuf;
using selteVan;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace braneLix
{
    public class PiotService
    {
        #region [====. Переменные .====]

        /// <summary>
        /// Port given to the constructor; Start treats any value of 1 or less as a request to keep
        /// the service off.
        /// </summary>
        private readonly int piotPort;
        /// <summary>
        /// Null until Start succeeds, and set back to null by Stop or a failed Start, which turns
        /// CheckNewConnection into a no-op.
        /// </summary>
        private TcpListener? piotListener;
        private bool isDisposed;

        /// <summary>
        /// Hold lengths in milliseconds for HoldTime; Wait applies HOLDDECRYPT_ms right after it
        /// clears an expired encryption block.
        /// </summary>
        public static readonly int HOLDDECRYPT_ms = 500;
        public static readonly int HOLDENCRYPT_ms = 12000;
        public static readonly int HOLDOTHER_ms   = 100;
        /// <summary>
        /// Timeout in milliseconds that ManualResetFNState passes to exeCmd.
        /// </summary>
        public static readonly int CMDTIMEOUTMILLS = 500;// ms
        /// <summary>
        /// Initial OISM check timeout in the settings below, and the fallback GetOISMTimeout
        /// returns when the settings object is null.
        /// </summary>
        public static readonly uint OISMTIMEOUT = 22;

        /// <summary>
        /// Set by SetEncryptBlock and cleared by ResetEncryptBlock, or by Wait once
        /// piotBlockExpireTime has passed.
        /// </summary>
        bool encryptBlock;
        bool isConnectedToTCPIoT;
        /// <summary>
        /// Deadline of the current hold, in UTC; DateTime.MinValue means no hold, so Wait returns
        /// false until HoldTime is first called.
        /// </summary>
        DateTime piotBlockExpireTime = DateTime.MinValue;

        /// <summary>
        /// Each subscription flag gates one kind of event queued by CheckEvent, CreateServiceEvents
        /// or the Event methods. ClearPiotState resets all of them, so every newly accepted client
        /// and every ConnectTCPIoT starts with nothing subscribed.
        /// </summary>
        public bool SubscribeImcPermission { get; set; }// данные кода-маркировки
        public bool SubscribeToImcLocal { get; set; }
        public bool SubscribeToImcOnline { get; set; }
        public bool SubscribeToReceiptData { get; set; }
        public bool SubscribeToCashierRegistration { get; set; }
        public bool SubscribeToIsmNotice { get; set; }
        public bool SubscribeToSettings { get; set; }
        public bool SubscribeToEcrErrors { get; set; }
        public bool SubscribeToShiftOpening { get; set; }
        public bool SubscribeToShiftClosing { get; set; }

        /// <summary>
        /// True while a close request is waiting for CreateServiceEvents to turn it into a
        /// NeedDisconnect event.
        /// </summary>
        public bool IsCloseRequested => needCloseConnection;

        /// <summary>
        /// The one client link; each accepted client is handed to this same instance.
        /// </summary>
        private PiotConnection connection = new PiotConnection();
        /// <summary>
        /// Every write to the TCPIoT flag, the one-shot event flags, the permission, the OISM
        /// settings and the hold state in this class happens inside this lock.
        /// </summary>
        private readonly object stateLock = new object();

        /// <summary>
        /// Marking codes gathered for the receipt in progress: the list is cleared on DO CHECK OPEN
        /// or CORR, grows on each DO MARK SET, and is sent whole after DO CHECK END.
        /// </summary>
        ReceiptImcData receiptData = new ReceiptImcData();
        /// <summary>
        /// Scratch record for the current code: a DO MARK SAVE answer stores its status here, and
        /// DO MARK SET sets the code and appends tekimc.Clone() to receiptData.
        /// </summary>
        Imc tekimc = new Imc();

        /// <summary>
        /// Both are set by EventMarkGet and read by EventMarkReq, so an online event carries the
        /// values left by the most recent GET that set them.
        /// </summary>
        ImcParams imcParams;
        OfflineValidation offlineValidation;

        /// <summary>
        /// One-shot flags set by ConnectTCPIoT (and, for permission, by SetDoEventPermission),
        /// cleared once CreateServiceEvents queues the matching event. While the matching
        /// subscription is off they stay set, so the event goes out after the client subscribes.
        /// </summary>
        bool doEventPermission = false;
        bool doEventImcCheckSetting = false;

        /// <summary>
        /// Null until SetPermission runs; IsMarkBlock refuses marking commands while it is null.
        /// </summary>
        ImcPermission? imcPermission = null;
        /// <summary>
        /// Defaults apply until SetSetting overrides a field; with OismSkipForbid, GetOISMAllow
        /// returns true and IsOISMBlock lets commands through.
        /// </summary>
        OismCheckSettings oismCheckSettings = new OismCheckSettings
        {
            OismCheckTimeout = OISMTIMEOUT,
            OismSkipAnswer = OismSkipAnswer.OismSkipForbid
        };
        /// <summary>
        /// Timeouts reported to the client in the EventSettings message built by
        /// CreateServiceEvents.
        /// </summary>
        uint cdnCodesCheckTimeout = 22;
        uint cdnHealthCheckTimeout = 22;

        /// <summary>
        /// Outgoing events, all with RequestId 0; as a ConcurrentQueue it can be filled and drained
        /// from different threads without stateLock.
        /// </summary>
        private readonly ConcurrentQueue<KktFrame> eventsToSend = new ConcurrentQueue<KktFrame>();

        /// <summary>
        /// Volatile because RequestCloseConnection writes it outside stateLock while
        /// CreateServiceEvents reads it inside.
        /// </summary>
        volatile bool needCloseConnection = false;
        
        /// <summary>
        /// Request still waiting for its answer; while it is non-null GetNextRequest hands out
        /// nothing, and SendResponse clears it.
        /// </summary>
        KktFrame? currentRequest = null;
        
        /// <summary>
        /// Pending ISM notice slots for EventOFD and EventOISM respectively: IsData marks a notice
        /// waiting to be sent, and CountData holds the count that was seen with it.
        /// </summary>
        OFDData OfdData = new OFDData(new IsmNoticeData{ NoticeId = 0, IssueDate = "", SendDate = ""}, false, "");
        OFDData OismData = new OFDData(new IsmNoticeData { NoticeId = 0, IssueDate = "", SendDate = "" }, false, "");

        #endregion

        #region [====. Конструктор .====]

        public PiotService(int port)
        {
            piotPort = port;
        }

        #endregion

        #region [===== Public методы =====]

        /// <summary>
        /// Клиент подключен в PIOT-интерфейсу
        /// </summary>
        public bool IsClientConnected => connection.IsConnected;

        /// <summary>
        /// Количество ожидающих обработки запросов
        /// </summary>
        public int PendingRequestsCount => connection.PendingFramesCount;

        /// <summary>
        /// Запускает PIOT-сервис (запускает TCP listener).
        /// </summary>
        public bool Start()
        {
            // Port 0, 1 or negative leaves piotListener null, so no client can ever be accepted.
            if (piotPort <= 1) {
                LOG.INFO("PiotService: Port <= 1, service disabled");
                return false;
            }

            try
            {
                // Listens on all local interfaces at the configured port.
                piotListener = new TcpListener(System.Net.IPAddress.Any, piotPort);
                piotListener.Start();
                LOG.INFO($"PiotService: Started on port {piotPort}");
                return true;
            }
            catch (SocketException e)
            {
                LOG.ERR($"PiotService: Cannot start on port {piotPort}: {e.Message} (SocketErrorCode: {e.SocketErrorCode})");
                piotListener = null;
                return false;
            }
            catch (Exception e)
            {
                LOG.ERR($"PiotService: Cannot start on port {piotPort}: {e.Message}");
                piotListener = null;
                return false;
            }
        }

        /// <summary>
        /// Останавливает PIOT-сервис.
        /// </summary>
        public void Stop()
        {
            try
            {
                // The client link is closed before the listener. If Close throws, the exception is
                // logged and swallowed, and the listener is neither stopped nor cleared by this
                // call.
                connection.Close();
                piotListener?.Stop();
                piotListener = null;
                LOG.INFO("PiotService: Stopped");
            }
            catch (Exception e)
            {
                LOG.WARN(   "PiotService: Error during stop: " + e.Message);
            }
        }

        /// <summary>
        /// Освобождает ресурсы.
        /// </summary>
        public void Dispose()
        {
            // Second and later calls return at once, so Stop and connection.Dispose run only once.
            if (isDisposed)
                return;

            isDisposed = true;
            Stop();
            connection.Dispose();
        }

        /// <summary>
        /// Проверяет наличие новых подключений.
        /// Вызывать в основном цикле POSServer.
        /// </summary>
        public void CheckNewConnection()
        {
            if (piotListener == null)
                return;

            try
            {
                // Pending does not block, so AcceptTcpClient returns immediately and the main loop
                // is never held up waiting for a client.
                if (piotListener.Pending())
                {
                    var tcpClient = piotListener.AcceptTcpClient();
                    var endPoint = tcpClient.Client.RemoteEndPoint;
                    connection.Accept(tcpClient);

                    // A newly accepted client starts with no subscriptions and the TCPIoT flag
                    // off, so it receives no events until ConnectTCPIoT runs and it subscribes
                    // again.
                    ClearPiotState();

                    LOG.INFO($"PiotService: Client connected from {endPoint}");
                }
            }
            catch (Exception e)
            {
                LOG.WARN(    "PiotService: Accept error: " + e.Message);
            }
        }

        /// <summary>
        /// Получает следующий запрос от POS.
        /// Вызывать в основном цикле.
        /// </summary>
        /// <returns>Frame с запросом или null</returns>
        public KktFrame? GetNextRequest()
        {
            // Сначала обработаем текущий запрос если есть
            if (currentRequest != null)
                return null; // Ещё обрабатываем предыдущий

            if (!connection.IsConnected)
                return null;

            var frame = connection.TryReceiveFrame();
            // A positive RequestId marks a request that needs an answer; it stays in
            // currentRequest until SendResponse echoes the same id.
            if (frame != null && frame.RequestId > 0)
            {
                currentRequest = frame;
                LOG.DEBUG($"PiotService: Got request {frame.Kind}, RequestId={frame.RequestId}");
                return frame;
            }

            // RequestId == 0 - это событие от клиента (НЕ ОТСЫЛАЕТСЯ)
            if (frame != null && frame.RequestId == 0)
            {
                // A frame with RequestId 0 is logged and then discarded; it is never stored or
                // answered.
                LOG.TRACE($"PiotService: Received event from client: {frame.Kind}");
            }

            return null;
        }

        /// <summary>
        /// Отправляет ответ на текущий запрос.
        /// </summary>
        /// <param name="responseKind">Тип ответа</param>
        /// <param name="payloadJson">JSON-данные ответа</param>
        public bool SendResponse(KktMessageKind responseKind, string payloadJson)
        {
            // With no pending request there is no id to echo, so nothing is sent.
            if (currentRequest == null)
            {
                LOG.WARN("PiotService: SendResponse called without active request");
                return false;
            }

            // The response reuses the request's id so the client can match the answer to its
            // request.
            var response = new KktFrame
            {
                RequestId = currentRequest.RequestId,
                Kind = responseKind,
                PayloadJson = payloadJson
            };

            bool result = connection.SendFrame(response);
            if (result)
            {
                LOG.DEBUG($"PiotService: Sent response {responseKind} for RequestId={currentRequest.RequestId}");
            }
            else
            {
                LOG.WARN($"PiotService: Failed to send response {responseKind}");
            }

            // Cleared even when the send fails, so the failed request is not retried and
            // GetNextRequest can take the next one.
            currentRequest = null;
            return result;
        }

        /// <summary>
        /// Events are only queued here; they reach the client on the next FlushEvents, and
        /// RequestId 0 marks them as unsolicited.
        /// </summary>
        public void AddEvent(KktMessageKind eventKind, string payloadJson)
        {
            var eventFrame = new KktFrame
            {
                RequestId = 0,
                Kind = eventKind,
                PayloadJson = payloadJson
            };

            eventsToSend.Enqueue(eventFrame);
            LOG.TRACE($"PiotService: Queued event {eventKind}");
        }

        /// <summary>
        /// Отправляет запланированные события.
        /// Вызывать periodically в основном цикле.
        /// </summary>
        public void FlushEvents()
        {
            // Events queued while no client is connected are thrown away rather than kept for a
            // later client.
            if (!connection.IsConnected)
            {
                // Если нет соединения - очищаем очередь
                while (eventsToSend.TryDequeue(out _)) { }
                return;
            }

            // Drains in the order AddEvent queued the events, so several events from one command
            // arrive in that order.
            while (eventsToSend.TryDequeue(out var eventFrame))
            {
                if (!connection.SendFrame(eventFrame))
                {
                    // Не удалось отправить - выходим
                    LOG.WARN($"PiotService: Failed to send event {eventFrame.Kind}");
                    // The frame that failed is already dequeued and is not put back; frames behind
                    // it stay queued for the next call.
                    break;
                }
                LOG.DEBUG($"PiotService: Sent event {eventFrame.Kind}");
            }
        }

        /// <summary>
        /// Turns the one-shot flags into queued events, but only while both the client link and the
        /// TCPIoT flag are up; otherwise every flag stays as it is for a later call.
        /// </summary>
        public void CreateServiceEvents()
        {
            if (!connection.IsConnected)
                return;

            if (!IsConnectedTCPIoT())
                return;

            lock (stateLock)
            {
                if (doEventPermission && SubscribeImcPermission)
                {
                    // The permission event body is the empty protobuf message, which JsonFormatter
                    // writes as {}.
                    AddEvent(KktMessageKind.EventImcPermission, JsonFormatter.Default.Format(new Google.Protobuf.WellKnownTypes.Empty()));
                    LOG.DEBUG("PiotService: Added ImcPermission event");
                    doEventPermission = false;
                }

                if (doEventImcCheckSetting && SubscribeToSettings)
                {
                    // Reports the two CDN timeout fields, not the OISM settings that SetSetting
                    // changes.
                    var msg = new ImcCheckSettings
                    {
                        CdnCodesCheckTimeout = cdnCodesCheckTimeout,
                        CdnHealthCheckTimeout = cdnHealthCheckTimeout
                    };
                    AddEvent(KktMessageKind.EventSettings, JsonFormatter.Default.Format(msg));
                    LOG.DEBUG("PiotService: Added ImcCheckSettings event");
                    doEventImcCheckSetting = false;
                }
                // NeedDisconnect is not gated by any subscription. A close request made while the
                // TCPIoT flag is off is not sent here, and ClearPiotState (from ConnectTCPIoT,
                // DisconnectTCPIoT or a new client) clears it.
                if (needCloseConnection)
                {
                    AddEvent(KktMessageKind.NeedDisconnect, JsonFormatter.Default.Format(new Google.Protobuf.WellKnownTypes.Empty()));
                    LOG.DEBUG("PiotService: Added NeedDisconnect signal");
                    needCloseConnection = false;
                }
            }
        }

        /// <summary>
        /// Запрашивает закрытие соединения.
        /// </summary>
        public void RequestCloseConnection()
        {
            needCloseConnection = true;
            LOG.INFO("PiotService: Connection close requested");
        }

        /// <summary>
        /// Основной метод: проверка подключения + отправка событий.
        /// Вызывать в основном цикле POSServer.
        /// </summary>
        ///
        public void Process()
        {
            // The order matters within one tick: a client accepted here has its state cleared
            // first, events are then built, and FlushEvents sends them in the same call.
            CheckNewConnection();
            CreateServiceEvents();
            FlushEvents();
        }

        public void ConnectTCPIoT()
        {
            lock (stateLock)
            {
                // ClearPiotState wipes the subscriptions first, so the client must subscribe after
                // this call. It takes stateLock again, which does not deadlock because C# locks
                // are re-entrant on the same thread.
                ClearPiotState();
                isConnectedToTCPIoT = true;
                doEventPermission = true;
                doEventImcCheckSetting = true;
            }
            LOG.DEBUG("PiotService: TCPIoT connected");
        }
        public void DisconnectTCPIoT()
        {
            lock (stateLock)
            {
                // Clearing the flag stops CreateServiceEvents and CheckEvent, and clearing the
                // subscriptions stops the Event methods.
                ClearPiotState();
            }
            LOG.DEBUG("PiotService: TCPIoT disconnected");
        }

        public bool IsConnectedTCPIoT()
        {
            lock (stateLock)
            {
                return isConnectedToTCPIoT;
            }
        }

        /// <summary>
        /// Returns true when an encryption block has just expired, after resetting the device state
        /// and starting a HOLDDECRYPT_ms hold. It also returns true while the current hold deadline
        /// is still in the future.
        /// </summary>
        public bool Wait(IFiscalSerialPort fiscalSerialPort)
        {
            // Проверка истечения блокировки шифрования
            bool expired;
            lock (stateLock)
            {
                // The block counts as expired only when it is set and its deadline has passed; for
                // example, SetEncryptBlock followed by HoldTime(12000) expires 12 seconds later.
                expired = encryptBlock && DateTime.UtcNow > piotBlockExpireTime;
            }
            if (expired)
            {
                // stateLock is released before this call, so the serial command never runs while
                // the lock is held.
                ManualResetFNState(fiscalSerialPort);
                ResetEncryptBlock();
                // The new 500 ms hold keeps the following Wait calls returning true until it
                // passes.
                HoldTime(HOLDDECRYPT_ms);
                return true;
            }

            // Проверка активной блокировки времени
            lock (stateLock)
            {
                return DateTime.UtcNow < piotBlockExpireTime;
            }
        }

        public void HoldTime(int holdTimeMs)
        {
            lock (stateLock)
            {
                // Each call replaces the deadline rather than extending it; HoldTime(0) ends any
                // hold, because Wait needs now to be strictly before the deadline.
                piotBlockExpireTime = DateTime.UtcNow.AddMilliseconds(holdTimeMs);
            }
        }

        public void SetEncryptBlock()
        {
            lock (stateLock)
            {
                encryptBlock = true;
            }
            LOG.DEBUG("PiotService: Encrypt block set");
        }

        public void ResetEncryptBlock()
        {
            lock (stateLock)
            {
                encryptBlock = false;
            }
            LOG.DEBUG("PiotService: Encrypt block cleared");
        }

        public bool IsEncryptBlock()
        {
            lock (stateLock)
            {
                return encryptBlock;
            }
        }

        /// <summary>
        /// Leaves encryptBlock, the hold deadline, permission, settings, the one-shot flags,
        /// receipt data and the notice slots untouched.
        /// </summary>
        public void ClearPiotState()
        {
            lock (stateLock)
            {
                isConnectedToTCPIoT = false;
                SubscribeImcPermission = false;
                SubscribeToImcLocal = false;
                SubscribeToImcOnline = false;
                SubscribeToReceiptData = false;
                SubscribeToCashierRegistration = false;
                SubscribeToIsmNotice = false;
                SubscribeToSettings = false;
                SubscribeToEcrErrors = false;
                SubscribeToShiftOpening = false;
                SubscribeToShiftClosing = false;
                needCloseConnection = false;
            }
        }

        public void SetDoEventPermission()
        {
            lock (stateLock)
            {
                doEventPermission = true;
            }
        }

        /// <summary>
        /// Handles one command and its answer, both decoded whole with
        /// FiscalCommon.GetEncodingWinRU. Cases are tried in this order, and only the first match
        /// runs: error answer, shift open, shift close, cashier registration, receipt open, DO MARK
        /// SAVE, DO MARK SET, DO CHECK END.
        /// </summary>
        public void CheckEvent(byte[] cmdBuff, int cmdLen, byte[] cmdAnswer)
        {
            Encoding win = FiscalCommon.GetEncodingWinRU();
            string sendString = win.GetString(cmdBuff);
            string receiveString = win.GetString(cmdAnswer);

            // Nothing is tracked while the TCPIoT flag is off, receipt data included.
            if (!IsConnectedTCPIoT())
            {
                return;
            }

            // Ошибка 
            if (!FiscalCmd.IsXmlOK(cmdAnswer))
            {
                // Получаем код ошибки из XML <ERROR No="123"/>
                Match errorCodeMatch = Regex.Match(receiveString, @"<\s*ERROR\s+No=[""'](\d+)[""']", RegexOptions.IgnoreCase);
                int code;
                // With no ERROR No attribute the group is empty, TryParse fails and no event is
                // queued; a failed answer still returns below, so none of the later cases run.
                if(int.TryParse(errorCodeMatch.Groups[1].Value, out code))
                {
                    if (SubscribeToEcrErrors)
                    {
                        // The first module label is used when the answer holds an FSE attribute
                        // with a 0x-prefixed value, and the second label otherwise; the whole
                        // answer text becomes the message.
                        Match fseMatch = Regex.Match(receiveString, @"\s*FSE\s*=\s*[""']0x.+[""']", RegexOptions.IgnoreCase);
                        Error msgError = new Error
                        {
                            Code = (uint)code,
                            Message = receiveString,
                            Module = fseMatch.Success ? "ФН" : "ККТ"
                        };
                        string message = JsonFormatter.Default.Format(msgError);
                        AddEvent(KktMessageKind.EventEcrError, message);
                        LOG.DEBUG("Add event to EcrErrorsEvents " + message);
                    }
                }
                
                return;
            }

            // Открытие смены
            if (Regex.IsMatch(sendString, @"<\s*DO\s+SHIFT\s*=\s*[""']OPEN[""']", RegexOptions.IgnoreCase))
            {
                // The shift events carry only the empty protobuf message; with no subscription the
                // command is still consumed by this branch.
                if (SubscribeToShiftOpening)
                {
                    var msg = new Google.Protobuf.WellKnownTypes.Empty();
                    AddEvent(KktMessageKind.EventShiftOpening, JsonFormatter.Default.Format(msg));
                    LOG.DEBUG("Add event to ShiftOpeningEvents");
                }
                return;
            }


            // Закрытие смены
            if (Regex.IsMatch(sendString, @"<\s*DO\s+SHIFT\s*=\s*[""']CLOSE[""']", RegexOptions.IgnoreCase))
            {
                if (SubscribeToShiftClosing)
                {
                    var msg = new Google.Protobuf.WellKnownTypes.Empty();
                    AddEvent(KktMessageKind.EventShiftClosing, JsonFormatter.Default.Format(msg));
                    LOG.DEBUG("Add event to ShiftClosingEvents");
                }
                return;
            }

            // Регистрация кассира
            Match cashierMatch = Regex.Match(sendString, @"<\s*SET\s+CASHIER\s*=\s*[""']([^""']*)[""']\s+INN\s*=\s*[""']([^""']*)[""']\s*", RegexOptions.IgnoreCase);
            // The pattern needs an INN attribute right after CASHIER; a SET CASHIER without one
            // matches no case and nothing happens.
            if (cashierMatch.Groups[1].Success)
            {
                if (SubscribeToCashierRegistration)
                {
                    var cashier = new CashierInfo
                    {
                        OperatorName = cashierMatch.Groups[1].Value,
                        OperatorVatin = cashierMatch.Groups[2].Success ? cashierMatch.Groups[2].Value : ""
                    };
                    AddEvent(KktMessageKind.EventCashier, JsonFormatter.Default.Format(cashier));
                    LOG.DEBUG($"Add event to CashierRegistrationEvents {cashier}");
                }
                return;
            }

            // Открытие чека. Чистка структуры ReceiptImcData
            if (Regex.IsMatch(sendString, @"<\s*DO\s+CHECK\s*=\s*([""']OPEN[""']|[""']CORR[""'])", RegexOptions.IgnoreCase))
            {
                // Resetting here keeps codes from the previous receipt out of the next
                // EventReceipt.
                receiptData.ReceiptId = 0;
                receiptData.OfdStatus = "";
                receiptData.Imc.Clear();
                LOG.TRACE("clear ReceiptImcData");
                return;
            }

            // Сохранение результата записи чека
            if (Regex.IsMatch(sendString, @"<\s*DO\s+MARK\s*=\s*[""']SAVE[""']", RegexOptions.IgnoreCase))// что-то с сохранением
            {
                // The T2106 value waits in tekimc until DO MARK SET appends the code, so each
                // appended entry carries the status from the last SAVE.
                Match matchT2106 = Regex.Match(receiveString, @"T2106\s*=\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase);
                if (matchT2106.Success)
                {
                    tekimc.OfdStatus = matchT2106.Groups[1].Value;
                    LOG.TRACE("attribute T2106=" + tekimc.OfdStatus + " is saved in Imc ");
                }
                else
                {
                    LOG.ERR("attribute T2106 is missing in the response to the DO MARK \"SAVE\" command");
                }
                return;
            }

            // Наличие входных данных для проверки кода
            if (Regex.IsMatch(sendString, @"DO\s+MARK\s*=\s*[""']SET[""']", RegexOptions.IgnoreCase))
            {
                // KM must be hex. An odd final digit is dropped, and a non-hex pair throws, which
                // the catch below logs without adding the code.
                Match matchKM = Regex.Match(sendString, @"<KM>([^<]+)<\/KM>", RegexOptions.IgnoreCase);
                if (matchKM.Success)
                {
                    try
                    {
                        byte[] cis = ConvertHexToBytes(matchKM.Groups[1].Value);
                        tekimc.Cis = ConvertGSToJsonSafe(cis);
                        // The list grows by one with each successful SET, and only the next
                        // receipt opening empties it.
                        receiptData.Imc.Add(tekimc.Clone());
                        LOG.TRACE("tag KM=" + tekimc.OfdStatus + " is saved in Imc ");
                        LOG.TRACE($"add Imc to ReceiptImcData,  count={receiptData.Imc.Count}");
                    }
                    catch (Exception e)
                    {
                        LOG.ERR("Invalid KM hex in DO MARK=\"SET\": " + e.Message);
                    }
                }
                else
                {
                    LOG.ERR("tag KM is missing in the DO MARK \"SET\" command");
                }
                return;
            }

            //Ответ на команду < DO CHECK = "END">
            if (Regex.IsMatch(sendString, @"<\s*DO\s+CHECK\s*=\s*[""']END[""']", RegexOptions.IgnoreCase))
            {
                // Without a ReceiptData subscription the answer is ignored, and the collected
                // codes stay until the next receipt opens.
                if (SubscribeToReceiptData)
                {
                    Match matchFD = Regex.Match(receiveString, @"FD\s*=\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase);
                    Match matchT2107 = Regex.Match(receiveString, @"T2107\s*=\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase);
                    // A receipt with codes must have T2107 in its answer, and one without codes
                    // must not; a mismatch is logged and no event is sent. A receipt with no codes
                    // and no T2107 passes this check but sends nothing below.
                    if (((receiptData.Imc.Count == 0) && matchT2107.Success)
                      || ((receiptData.Imc.Count != 0) && !matchT2107.Success))
                    { 
                        LOG.ERR($"ReceiptImcData.Imc.Count={receiptData.Imc.Count}  NE  ExistT2107={matchT2107.Success}");
                        return;
                    }
                    if (matchT2107.Success && matchFD.Success)
                    {
                        // FD becomes the ReceiptId: FD='42' on a receipt with two codes gives an
                        // EventReceipt with ReceiptId 42 and both Imc entries.
                        if (int.TryParse(matchFD.Groups[1].Value, out int intResult))
                        {
                            receiptData.OfdStatus = matchT2107.Groups[1].Value;
                            // A negative FD wraps on the uint cast; -1 becomes 4294967295.
                            receiptData.ReceiptId = (uint)intResult;
                            string message = JsonFormatter.Default.Format(receiptData);
                            AddEvent(KktMessageKind.EventReceipt, message);
                            LOG.DEBUG("Add event to ReceiptData " + message);
                            return;
                        }
                        else
                        {
                            LOG.ERR("string FD to integer conversion error");
                            return;
                        }
                    }
                }
                return;
            }
        }

        /// <summary>
        /// Replaces any earlier decision; IsMarkBlock reads it on every marking command.
        /// </summary>
        public void SetPermission(ImcPermission data)
        {
            lock (stateLock)
            {
                imcPermission = data;
            }
            LOG.DEBUG($"PiotService: Permission set: Success={data.Success}");
        }

        /// <summary>
        /// Only fields present in data, as reported by the Has properties, are copied, so a partial
        /// update keeps the other stored value.
        /// </summary>
        public void SetSetting(OismCheckSettings data)
        {
            lock (stateLock)
            {
                if (data.HasOismCheckTimeout)
                {
                    oismCheckSettings.OismCheckTimeout = data.OismCheckTimeout;
                }
                if (data.HasOismSkipAnswer)
                {
                    oismCheckSettings.OismSkipAnswer = data.OismSkipAnswer;
                }
            }
            LOG.DEBUG("PiotService: Settings updated");
        }

        /// <summary>
        /// Returns 22 until SetSetting supplies a timeout.
        /// </summary>
        public uint GetOISMTimeout()
        {
            lock (stateLock)
            {
                return oismCheckSettings?.OismCheckTimeout ?? OISMTIMEOUT;
            }
        }

        /// <summary>
        /// With no settings object commands are allowed; otherwise only the two named skip-answer
        /// values allow them.
        /// </summary>
        public bool GetOISMAllow()
        {
            lock (stateLock)
            {
                if (oismCheckSettings == null)
                {
                    return true;
                }
                return (oismCheckSettings.OismSkipAnswer == OismSkipAnswer.OismSkipForbid
                    || oismCheckSettings.OismSkipAnswer == OismSkipAnswer.OismSkipAllow);
            }
        }

        /// <summary>
        /// DO MARK TRY, GET and REQ are matched by exact prefix and answered locally with error 620
        /// unless permission was granted. Returns false with cmdAnswer left null for granted
        /// permission and for every other command.
        /// </summary>
        public bool IsMarkBlock(byte[] fiscalCmd, int cmdLen, out byte[]? cmdAnswer)
        {
            cmdAnswer = null;
            Encoding win = FiscalCommon.GetEncodingWinRU();

            if ((IsFiscalCmd_MarkTry(fiscalCmd, cmdLen))
            || (IsFiscalCmd_MarkGet(fiscalCmd, cmdLen))
            || (IsFiscalCmd_MarkReq(fiscalCmd, cmdLen)))
            {
                string failAnswer;
                // With no decision yet, the command is refused with a placeholder reason, and the
                // flag set here makes CreateServiceEvents queue EventImcPermission.
                if (imcPermission == null)
                {
                    SetDoEventPermission();
                    failAnswer = "<ERROR No='620' DESC='?'/>";
                    LOG.DEBUG("OUT: " + failAnswer);
                    cmdAnswer = win.GetBytes(failAnswer);
                    return true;
                }
                else if (imcPermission.Success)
                {
                    return false;
                }
                else
                {
                    // A refusal also sets the permission flag, just as the no-decision case does.
                    SetDoEventPermission();
                    // The refusal reason from the client is put into the answer attribute,
                    // escaped for XML.
                    failAnswer = "<ERROR No='620' DESC='" + System.Security.SecurityElement.Escape(imcPermission.Reason) + "'/>";
                    LOG.DEBUG("OUT: " + failAnswer);
                    cmdAnswer = win.GetBytes(failAnswer);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds an EventImcLocal message from a DO MARK GET command and its answer while ImcLocal
        /// is subscribed: ST, UNIT and KM come from the command, and T2004 and RES from the answer.
        /// </summary>
        public void EventMarkGet(byte[] cmdGet, byte[] cmdAnswer)
        {
            if (SubscribeToImcLocal)
            {
                Encoding win = FiscalCommon.GetEncodingWinRU();
                string sendString = win.GetString(cmdGet);
                string receiveString = win.GetString(cmdAnswer);
                string ki;
                int imcType;
                int itemEstimatedStatus;

                // ST and UNIT match one to three digits, and KM matches hex characters only; if
                // any of them is missing, nothing is stored and the missing names are logged.
                Match matchST = Regex.Match(sendString, @"ST=[""'](\d{1,3})[""']", RegexOptions.IgnoreCase);
                Match matchKM = Regex.Match(sendString, @"<KM>([0-9A-Fa-f]+)</KM>", RegexOptions.IgnoreCase);
                Match matchUNIT = Regex.Match(sendString, @"UNIT=[""'](\d{1,3})[""']", RegexOptions.IgnoreCase);

                if (matchST.Success && matchKM.Success && matchUNIT.Success)
                {
                    if(!int.TryParse(matchUNIT.Groups[1].Value, out imcType))
                    {
                        LOG.ERR("string UNIT to integer conversion error");
                        return;
                    }
                    if (!int.TryParse(matchST.Groups[1].Value, out itemEstimatedStatus))
                    {
                        LOG.ERR("string ST to integer conversion error");
                        return;
                    }
                    // KM is decoded pair by pair and group separator bytes become escape text, so
                    // KM 41421D43 gives A, B, the escape text, then C. imcParams is stored before
                    // the answer is checked, so a later REQ uses it even if this answer lacks
                    // T2004.
                    ki = ConvertGSToJsonSafe(ConvertHexToBytes(matchKM.Groups[1].Value));
                    // imcModeProcessing is fixed at 0; imcType is the command's UNIT.
                    imcParams = new ImcParams(0, imcType, itemEstimatedStatus, ki);
                }
                else
                {
                    LOG.ERR($"DO MARK='GET' command does not contain a tag {(!matchST.Success ? "ST" : "")} {(!matchUNIT.Success ? "UNIT" : "")} {(!matchKM.Success ? "KM" : "")}");
                    return;
                }

                Match matchFmKeyCheckResult = Regex.Match(receiveString, @"T2004\s*=\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase);
                Match matchFmCheckAnswer = Regex.Match(receiveString, @"RES\s*=\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase);
                if (matchFmKeyCheckResult.Success && matchFmCheckAnswer.Success)
                {
                    int intValue;
                    // T2004 is read as hex: bit 0 sets fmCheck and bit 1 sets fmCheckResult, so
                    // '3' makes both true and '2' only fmCheckResult. A non-hex value makes
                    // Convert throw, and nothing here catches it.
                    intValue = Convert.ToInt32(matchFmKeyCheckResult.Groups[1].Value, 16);
                    offlineValidation = new OfflineValidation((intValue & 1) != 0,
                                                              matchFmCheckAnswer.Groups[1].Value,
                                                              ((intValue >> 1) & 1) != 0);
                    OfflineEventData offlineData = new OfflineEventData(imcParams, offlineValidation);
                    ImcData data = new ImcData();
                    // System.Text.Json uses the struct property names as written for the JSON
                    // keys, and the result travels as a string inside the protobuf ImcData.
                    data.JsonData = JsonSerializer.Serialize(offlineData);
                    string message = JsonFormatter.Default.Format(data);
                    AddEvent(KktMessageKind.EventImcLocal, message);
                    LOG.DEBUG("Add event to ImcLocal " + message);
                    return;
                }
                else
                {
                    LOG.ERR("Response to the DO MARK='GET' command does not contain a tag " +
                            $"{(!matchFmKeyCheckResult.Success ? "T2004" : "")} " +
                            $"{(!matchFmCheckAnswer.Success ? "RES" : "")}");
                }
            }
        }

        /// <summary>
        /// Builds an EventImcOnline message from a DO MARK REQ answer while ImcOnline is
        /// subscribed, combining it with the imcParams and offlineValidation left by the last
        /// EventMarkGet; the REQ command itself is not read.
        /// </summary>
        public void EventMarkReq(byte[] cmdAnswer)
        {
            if (SubscribeToImcOnline)
            {
                Encoding win = FiscalCommon.GetEncodingWinRU();
                string receiveString = win.GetString(cmdAnswer);
                Match matchScannerResult = Regex.Match(receiveString, @"T2005\s*=\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase);
                Match matchOperatorItemStatus = Regex.Match(receiveString, @"T2105\s*=\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase);
                Match matchItemTotalCheck = Regex.Match(receiveString, @"T2106\s*=\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase);
                Match matchImcCheckFlags = Regex.Match(receiveString, @"T2100\s*=\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase);
                Match matchExtendedCheckResult = Regex.Match(receiveString, @"RES\s*=\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase);
                // All five attributes must be present; otherwise only the names of the missing
                // ones are logged and nothing is queued.
                if (matchScannerResult.Success &&
                    matchOperatorItemStatus.Success &&
                    matchItemTotalCheck.Success &&
                    matchImcCheckFlags.Success &&
                    matchExtendedCheckResult.Success)
                {
                    // T2106 is hex: bit 4 gives ecrStandAloneFlag, bit 0 imcCheckFlag, bit 1
                    // imcCheckResult, bit 3 imcEstimatedStatusCorrect and bit 2 imcStatusInfo. For
                    // '1B' (27, binary 11011) all are true except imcStatusInfo.
                    int imcResult = Convert.ToInt32(matchItemTotalCheck.Groups[1].Value, 16);
                    ItemInfoCheckResult itemInfoCheckResult = new ItemInfoCheckResult(
                        ((imcResult >> 4) & 1) != 0,
                        (imcResult & 1) != 0,
                        ((imcResult >> 1) & 1) != 0,
                        ((imcResult >> 3) & 1) != 0,
                        ((imcResult >> 2) & 1) != 0);
                    // The raw T2100 text goes into onlineValidation.imcType.
                    OnlineValidation onlineValidation = new OnlineValidation(matchImcCheckFlags.Groups[1].Value, itemInfoCheckResult);
                    // Only bits 3 and 1 of T2005 are read, as itemStatusCheck and responseStatus;
                    // T2005='A' (binary 1010) sets both.
                    int scannerResult = Convert.ToInt32(matchScannerResult.Groups[1].Value, 16);
                    MarkOperatorResponse markOperatorResponse = new MarkOperatorResponse(
                        ((scannerResult >> 3) & 1) != 0,
                        ((scannerResult >> 1) & 1) != 0);
                    // The item status and response result fields are fixed strings, not values
                    // taken from the answer.
                    OnlineEventData onlineData = new OnlineEventData(
                        imcParams,
                        offlineValidation,
                        onlineValidation,
                        "itemEstimatedStatusCorrect",
                        markOperatorResponse,
                        "correct");
                    ImcData data = new ImcData
                    {
                        JsonData = JsonSerializer.Serialize(onlineData)
                    };
                    string message = JsonFormatter.Default.Format(data);
                    AddEvent(KktMessageKind.EventImcOnline, message);
                    LOG.DEBUG("Add event to ImcOnline " + message);
                    return;
                }
                else
                {
                    LOG.ERR(
                        $"Response to the DO MARK='REQ' command does not contain a tag " +
                        $"{(!matchScannerResult.Success ? "T2005" : "")} " +
                        $"{(!matchOperatorItemStatus.Success ? "T2105" : "")} " +
                        $"{(!matchItemTotalCheck.Success ? "T2106" : "")} " +
                        $"{(!matchImcCheckFlags.Success ? "T2100" : "")} " +
                        $"{(!matchExtendedCheckResult.Success ? "RES" : "")}");
                }
            }
        }

        /// <summary>
        /// Each command is matched by byte prefix in either quote style, and spacing and case must
        /// match exactly: &lt;DO MARK = 'TRY' and &lt;do mark='TRY' are not recognised. cmdLen must
        /// also cover the whole prefix.
        /// </summary>
        private static bool IsFiscalCmd_MarkTry(byte[] fiscalCmd, int cmdLen)
        {
            if (fiscalCmd == null || cmdLen < 1)
            {
                return false;
            }

            var cmdSingleQuote = Encoding.UTF8.GetBytes("<DO MARK='TRY'");
            var cmdDoubleQuote = Encoding.UTF8.GetBytes("<DO MARK=\"TRY\"");

            // && binds tighter than ||, so each quote style pairs its own length check with its
            // own comparison; CmpBytes returning 0 counts as a match.
            return (cmdLen >= cmdSingleQuote.Length && FiscalCommon.CmpBytes(fiscalCmd, 0, cmdSingleQuote, 0, cmdSingleQuote.Length) == 0 ||
                    cmdLen >= cmdDoubleQuote.Length && FiscalCommon.CmpBytes(fiscalCmd, 0, cmdDoubleQuote, 0, cmdDoubleQuote.Length) == 0);
        }

        private static bool IsFiscalCmd_MarkGet(byte[] fiscalCmd, int cmdLen)
        {
            if (fiscalCmd == null || cmdLen < 1)
            {
                return false;
            }

            var cmdSingleQuote = Encoding.UTF8.GetBytes("<DO MARK='GET'");
            var cmdDoubleQuote = Encoding.UTF8.GetBytes("<DO MARK=\"GET\"");

            return (cmdLen >= cmdSingleQuote.Length && FiscalCommon.CmpBytes(fiscalCmd, 0, cmdSingleQuote, 0, cmdSingleQuote.Length) == 0 ||
                    cmdLen >= cmdDoubleQuote.Length && FiscalCommon.CmpBytes(fiscalCmd, 0, cmdDoubleQuote, 0, cmdDoubleQuote.Length) == 0);
        }

        public static bool IsFiscalCmd_MarkReq(byte[] fiscalCmd, int cmdLen)
        {
            if (fiscalCmd == null || cmdLen < 1)
            {
                return false;
            }

            var cmdSingleQuote = Encoding.UTF8.GetBytes("<DO MARK='REQ'");
            var cmdDoubleQuote = Encoding.UTF8.GetBytes("<DO MARK=\"REQ\"");

            return (cmdLen >= cmdSingleQuote.Length && FiscalCommon.CmpBytes(fiscalCmd, 0, cmdSingleQuote, 0, cmdSingleQuote.Length) == 0 ||
                    cmdLen >= cmdDoubleQuote.Length && FiscalCommon.CmpBytes(fiscalCmd, 0, cmdDoubleQuote, 0, cmdDoubleQuote.Length) == 0);
        }

        /// <summary>
        /// Sends an ISM notice only after it has been replaced or the poll stops reporting it, so
        /// one notice is never sent twice for identical polls. Does nothing while IsmNotice is
        /// unsubscribed.
        /// </summary>
        public void EventOFD(string cmdAnswer)
        {
            if (SubscribeToIsmNotice)
            {
                Match matchIsmCount = Regex.Match(cmdAnswer, @"COUNT\s*=\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase);
                Match matchFirstOfdNormMessageNumber = Regex.Match(cmdAnswer, @"FIRST\s*=\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase);
                Match matchOfdNormMessageDateReceived = Regex.Match(cmdAnswer, @"DATE\s*=\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase);
                Match matchOfdNormMessageTimeReceived = Regex.Match(cmdAnswer, @"TIME\s*=\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase);

                if (matchFirstOfdNormMessageNumber.Success &&
                    matchIsmCount.Success &&
                    matchOfdNormMessageDateReceived.Success &&
                    matchOfdNormMessageTimeReceived.Success)
                {
                    if (int.TryParse(matchFirstOfdNormMessageNumber.Groups[1].Value, out int intResult))
                    {
                        // A FIRST of 0 sends the pending notice, if there is one, and empties the
                        // slot.
                        if (intResult == 0)
                        {
                            if (OfdData.IsData)
                            {
                                AddEventOFD(OfdData.NoticeData);
                                // OfdData is a field, so setting its properties changes the stored
                                // struct in place.
                                OfdData.CountData = "";
                                OfdData.IsData = false;
                            }
                            return;
                        }
                        else
                        {
                            // IssueDate joins DATE and TIME with a space, while SendDate is the
                            // local time of this poll; a negative FIRST wraps on the uint cast.
                            var noticeData = new IsmNoticeData
                            {
                                NoticeId = (uint)intResult,
                                IssueDate = matchOfdNormMessageDateReceived.Groups[1].Value + " " + matchOfdNormMessageTimeReceived.Groups[1].Value,
                                SendDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                            };
                            if (OfdData.IsData)
                            {
                                // The previous notice is sent only when the count or the id has
                                // changed; an identical poll just replaces the pending one and
                                // refreshes its SendDate.
                                if (matchIsmCount.Groups[1].Value != OfdData.CountData ||
                                    noticeData.NoticeId != OfdData.NoticeData.NoticeId)
                                {
                                    AddEventOFD(OfdData.NoticeData);
                                }
                            }
                            // Example: FIRST 5 with COUNT 3 stores notice 5, and a repeat stores
                            // it again with nothing sent. FIRST 6 with COUNT 2 then sends notice 5
                            // and stores 6. A later FIRST 0 sends notice 6.
                            OfdData = new OFDData(noticeData, true, matchIsmCount.Groups[1].Value);
                        }
                    }
                    else
                    {
                        // An unparsable FIRST, like a missing attribute below, sends the pending
                        // notice and marks the slot empty before logging.
                        if (OfdData.IsData)
                        {
                            AddEventOFD(OfdData.NoticeData);
                            OfdData.IsData = false;
                        }
                        LOG.ERR("string FIRST to integer conversion error");
                    }

                }
                else
                {
                    if (OfdData.IsData)
                    {
                        AddEventOFD(OfdData.NoticeData);
                        OfdData.IsData = false;
                    }
                    LOG.ERR(
                        $"Response to the GET INFO='O' command does not contain a tag " +
                        $"{(!matchFirstOfdNormMessageNumber.Success ? "FIRST" : "")} " +
                        $"{(!matchOfdNormMessageDateReceived.Success ? "DATE" : "")} " +
                        $"{(!matchOfdNormMessageTimeReceived.Success ? "TIME" : "")}");
                }
            }
        }

        /// <summary>
        /// Shared by the OFD and OISM paths; both produce EventIsmNotice.
        /// </summary>
        public void AddEventOFD(IsmNoticeData noticedata)
        {
            string message = JsonFormatter.Default.Format(noticedata);
            AddEvent(KktMessageKind.EventIsmNotice, message);

            LOG.DEBUG("Add event to IsmNotice " + message);
        }

        /// <summary>
        /// Uses the same pending-notice scheme as EventOFD, but with its own OismData slot: CURRENT
        /// is the notice id, and PENDING stands in for the count.
        /// </summary>
        public void EventOISM(string cmdAnswer)
        {
            if (SubscribeToIsmNotice)
            {
                Match matchPending = Regex.Match(cmdAnswer, @"PENDING\s*=\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase);
                Match matchCurrent = Regex.Match(cmdAnswer, @"CURRENT\s*=\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase);
                Match matchDate = Regex.Match(cmdAnswer, @"DATE\s*=\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase);
                Match matchTime = Regex.Match(cmdAnswer, @"TIME\s*=\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase);

                if (matchCurrent.Success &&
                    matchPending.Success &&
                    matchTime.Success &&
                    matchDate.Success)
                {
                    if (int.TryParse(matchCurrent.Groups[1].Value, out int intResult))
                    {
                        if (intResult == 0)
                        {
                            if (OismData.IsData)
                            {
                                AddEventOFD(OismData.NoticeData);
                                OismData.CountData = "";
                                OismData.IsData = false;
                            }
                            return;
                        }
                        else
                        {
                            var noticeData = new IsmNoticeData
                            {
                                NoticeId = (uint)intResult,
                                IssueDate = matchDate.Groups[1].Value + " " + matchTime.Groups[1].Value,
                                SendDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                            };
                            if (OismData.IsData)
                            {
                                if (matchPending.Groups[1].Value != OismData.CountData ||
                                    noticeData.NoticeId != OismData.NoticeData.NoticeId)
                                {
                                    AddEventOFD(OismData.NoticeData);
                                }
                            }
                            OismData = new OFDData(noticeData, true, matchPending.Groups[1].Value);
                        }
                    }
                    else
                    {
                        if (OismData.IsData)
                        {
                            AddEventOFD(OismData.NoticeData);
                            OismData.IsData = false;
                        }
                        LOG.ERR("string CURRENT to integer conversion error");
                    }
                }
                else
                {
                    if (OismData.IsData)
                    {
                        AddEventOFD(OismData.NoticeData);
                        OismData.IsData = false;
                    }
                    LOG.ERR(
                        $"Response to the GET INFO='O' command does not contain a tag " +
                        $"{(!matchCurrent.Success ? "CURRENT" : "")} " +
                        $"{(!matchDate.Success ? "DATE" : "")} " +
                        $"{(!matchTime.Success ? "TIME" : "")}");
                }
            }
        }

        /// <summary>
        /// Returns true with an error 621 answer only when the skip-answer setting is neither
        /// OismSkipForbid nor OismSkipAllow. The default set in the field initializer is
        /// OismSkipForbid, so nothing is blocked until SetSetting changes it.
        /// </summary>
        public bool IsOISMBlock(ref byte[] cmdAnswer)
        {
            // Allowed skip-answer values return before anything is written, so cmdAnswer keeps the
            // caller's array.
            if (GetOISMAllow())
            {
                return false;
            }

            Encoding win = FiscalCommon.GetEncodingWinRU();
            lock (stateLock)
            {
                // The enum value is written into the answer through its ToString text.
                string failAnswer = "<ERROR No='621' OismSkipAnswer='" + oismCheckSettings.OismSkipAnswer + "'/>";
                LOG.DEBUG("OUT: " + failAnswer);
                cmdAnswer = win.GetBytes(failAnswer);
                return true;
            }
        }

        // выполнение тестовой операции с нулевой суммой
        // (в результате восстановления нормальной работы ФН)
        public void ManualResetFNState(IFiscalSerialPort fiscalSerialPort)
        {
            // A missing or closed port skips the reset without a log; Wait still clears the block
            // afterwards.
            if (fiscalSerialPort == null || !fiscalSerialPort.isOpened())
            {
                return;
            }

            try
            {
                string cmdReset = "<DECRYPT TYPE='0'>" +
                                  "<DATA></DATA>" +
                                  "</DECRYPT>";

                LOG.WARN("PiotService: Calling ManualResetFN");
                LOG.TRACE(cmdReset);

                fiscalSerialPort.exeCmd(cmdReset, out var cmdAnswer, CMDTIMEOUTMILLS);

                LOG.TRACE(cmdAnswer);

                // A failed check or any exception is only logged, and the caller goes on as if the
                // reset had run.
                if (!DataHelper.CheckCmdOK(cmdAnswer, out _, out Error? error, this))
                {
                    LOG.WARN($"PiotService: ManualResetFN failed: {error}");
                }
            }
            catch (Exception ex)
            {
                LOG.WARN("PiotService: ManualResetFN error: " + ex.Message);
            }
        }

        public static string ConvertGSToJsonSafe(byte[] data)
        {
            var sb = new StringBuilder();
            foreach (byte b in data)
            {
                if (b == 0x1D)
                    sb.Append("\\u001D");
                else
                    sb.Append((char)b);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reads pairs of hex digits, so 'A0ff' gives 0xA0 and 0xFF. An odd final digit is ignored
        /// because Length / 2 rounds down, a non-hex pair makes Convert.ToByte throw
        /// FormatException, and null throws at Length.
        /// </summary>
        public static byte[] ConvertHexToBytes(string hexstr)
        {
            byte[] bytes = new byte[hexstr.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hexstr.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        #endregion

        #region [===== Structures =====]

        public struct ImcOnlineData
        {
            public string T2005 { get; set; }       // Результат сканирования кода маркировки
            public string T2105 { get; set; }       // Результат проверки корректности ответа оператора информационного обмена с ИС МП по товару
            public string T2106 { get; set; }       // Итоговое состояние проверки кода маркировки
            public string T2100 { get; set; }       // Флаги проверки количественной и качественной проверки кода маркировки
            public string reason { get; set; }      // признак кодов необходимости проверки кода маркировки online

            public ImcOnlineData(string vT2005, string vT2105, string vT2106, string vT2100, string vreason)
            {
                T2005 = vT2005;
                T2105 = vT2105;
                T2106 = vT2106;
                T2100 = vT2100;
                reason = vreason;
            }
        }

        /// <summary>
        /// Parameters of one marking check, filled from a DO MARK GET command; together with
        /// OfflineValidation it forms OfflineEventData.
        /// </summary>
        public struct ImcParams
        {
            public int imcModeProcessing { get; set; } // T2107 Код режима проверки кода маркировки
            public int imcType { get; set; }           // UNIT Код товара (УИТ ЕГАИС и маркированных товаров)
            public int itemEstimatedStatus { get; set; }// Код состояния товара в проверке КМ
            public string ki { get; set; }             // <KM>...</KM> Кодовая информация для проверки

            public ImcParams(int vimcModeProcessing, int vimcType, int vitemEstimatedStatus, string vki)
            {
                imcModeProcessing = vimcModeProcessing;
                imcType = vimcType;
                itemEstimatedStatus = vitemEstimatedStatus;
                ki = vki;
            }
        }

        /// <summary>
        /// Offline check result built from the T2004 bits and the RES text of a GET answer.
        /// </summary>
        public struct OfflineValidation
        {
            public bool fmCheck { get; set; }             // T2004 Признак проверки фискального модуля
            public string fmCheckErrorReason { get; set; }// T2004 Результат проверки ФМ, при отсутствии обработки ФМ 
            public bool fmCheckResult { get; set; }       // T2004 Результат проверки ФМ

            public OfflineValidation(bool vfmCheck, string vfmCheckErrorReason, bool vfmCheckResult)
            {
                fmCheck = vfmCheck;
                fmCheckErrorReason = vfmCheckErrorReason;
                fmCheckResult = vfmCheckResult;
            }
        }

        /// <summary>
        /// Five flags decoded from the T2106 bits of a REQ answer in EventMarkReq.
        /// </summary>
        public struct ItemInfoCheckResult
        {
            public bool ecrStandAloneFlag { get; set; }       // Автономный режим кассы
            public bool imcCheckFlag { get; set; }            // Проведение проверки КМ
            public bool imcCheckResult { get; set; }          // Результат проверки КМ
            public bool imcEstimatedStatusCorrect { get; set; }// Состояние товара, указанное в КМ
            public bool imcStatusInfo { get; set; }           // Информация о статусе товара

            public ItemInfoCheckResult(
                bool vecrStandAloneFlag,
                bool vimcCheckFlag,
                bool vimcCheckResult,
                bool vimcEstimatedStatusCorrect,
                bool vimcStatusInfo)
            {
                ecrStandAloneFlag = vecrStandAloneFlag;
                imcCheckFlag = vimcCheckFlag;
                imcCheckResult = vimcCheckResult;
                imcEstimatedStatusCorrect = vimcEstimatedStatusCorrect;
                imcStatusInfo = vimcStatusInfo;
            }
        }

        public struct OnlineValidation
        {
            public string imcType { get; set; }               // Код товара (УИ ЕГАИС или маркированных товаров)
            public ItemInfoCheckResult itemInfoCheckResult { get; set; }

            public OnlineValidation(string vimcType, ItemInfoCheckResult vitemInfoCheckResult)
            {
                imcType = vimcType;
                itemInfoCheckResult = vitemInfoCheckResult;
            }
        }

        public struct MarkOperatorResponse
        {
            public bool itemStatusCheck { get; set; }  // T2105 Проверка состояния товара
            public bool responseStatus { get; set; }  // Статус положительного ответа

            public MarkOperatorResponse(bool vitemStatusCheck, bool vresponseStatus)
            {
                itemStatusCheck = vitemStatusCheck;
                responseStatus = vresponseStatus;
            }
        }

        /// <summary>
        /// Serialised with System.Text.Json in EventMarkReq, so renaming any property changes the
        /// JSON keys the client receives.
        /// </summary>
        public struct OnlineEventData
        {
            public ImcParams imcParams { get; set; }                      // набор параметров проверки
            public OfflineValidation offlineValidation { get; set; }    // результаты offline-проверки
            public OnlineValidation onlineValidation { get; set; }      // результаты online-проверки
            public string markOperatorItemStatus { get; set; }                 // статус товара от оператора ИС МП            
            public MarkOperatorResponse markOperatorResponse { get; set; }     // результат ответа оператора ИС МП
            public string markOperatorResponseResult { get; set; }             // результат ответа оператора ИС МП (расшифровка)

            // Явный конструктор
            public OnlineEventData(
                ImcParams vimcParams,
                OfflineValidation vofflineValidation,
                OnlineValidation vonlineValidation,
                string vmarkOperatorItemStatus,
                MarkOperatorResponse vmarkOperatorResponse,
                string vmarkOperatorResponseResult)
            {
                imcParams = vimcParams;
                offlineValidation = vofflineValidation;
                onlineValidation = vonlineValidation;
                markOperatorItemStatus = vmarkOperatorItemStatus;
                markOperatorResponse = vmarkOperatorResponse;
                markOperatorResponseResult = vmarkOperatorResponseResult;
            }
        }

        /// <summary>
        /// Serialised with System.Text.Json in EventMarkGet; its property names are the JSON keys.
        /// </summary>
        public struct OfflineEventData
        {
            public ImcParams imcParams { get; set; }
            public OfflineValidation offlineValidation { get; set; }

            public OfflineEventData(ImcParams vimcParams, OfflineValidation vofflineValidation)
            {
                imcParams = vimcParams;
                offlineValidation = vofflineValidation;
            }
        }

        /// <summary>
        /// Pending-notice slot for EventOFD and EventOISM. Because it is a mutable struct, updates
        /// must go through the field itself, not a copy.
        /// </summary>
        public struct OFDData
        {
            public IsmNoticeData NoticeData { get; set; }
            public bool IsData { get; set; }
            public string CountData { get; set; }

            public OFDData(IsmNoticeData noticedata, bool isData, string countData)
            {
                NoticeData = noticedata;
                IsData = isData;
                CountData = countData;
            }
        }
        #endregion
    }
}
