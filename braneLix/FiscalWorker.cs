/*
 * Runs one fiscal register on a background thread. Each loop pass searches for the register when
 * its COM port is closed, publishes the status text and the command-pack queue through
 * setFiscalInfo, and serves command packs, POS clients on a loopback TCP socket and the PIOT
 * service. It then runs the FDO notice exchange, the cloud jobs and the link check. FindFiscal and
 * portOwners are static and shared by every worker and by the "add register" search, so one owner
 * at a time probes a COM port. Tick timestamps throttle searches, link checks, FDO polls and
 * status reports. Stop only sets a flag; when the thread leaves its loop it closes the port,
 * listener, clients and PIOT service.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using prirorix;
using selteVan;

namespace braneLix;

/// <summary>
/// One register on its own thread: finds the COM port whose register has the configured MAC,
/// keeps its status for the tray menu, runs the info window's command packs and bridges the POS
/// socket (SocketPort) to the register.
/// </summary>
public class FiscalWorker
{
    /// <summary>
    /// Minimum gap between two searches while the port is closed, and between two GET VER link
    /// checks while it is open.
    /// </summary>
    const int LINK_CHECK_MILLIS = 5000;
    /// <summary>
    /// Timeout for each GET VER during the search; checkLink waits twice this, 1000 ms.
    /// </summary>
    const int FIND_TIMEOUT_MILLIS = 500;
    const int FDO_POLL_MILLIS = 5000;
    /// <summary>
    /// 5 * 60 * 1000 = 300000 ms between status reports; connect zeroes lastWebInfo, so a report is
    /// due once GetTickMillis is past this interval.
    /// </summary>
    const int WEB_INFO_MILLIS = 5 * 60 * 1000;

    /// <summary>COM ports held by a worker or by the search, so that nobody else opens them.</summary>
    static readonly ConcurrentDictionary<string, object> portOwners = new();

    /// <summary>
    /// Shared with the tray menu: MAC, socket port, SN, error flags and a licence handed from
    /// flashFW to cloudJobs.
    /// </summary>
    public readonly FiscalThreadStatus status;
    public readonly IFiscalSerialPort serialPort;
    public readonly FiscalCmd fiscalCmd = new();
    /// <summary>
    /// Handed out on every loop pass through setFiscalInfo, and drained one pack per pass by
    /// runCmdPack.
    /// </summary>
    public readonly ConcurrentQueue<IExeCmdPack> cmdPacks = new();
    public readonly PiotService piotService;
    /// <summary>Notices for the operators and their answers, served by the FdoBasicThreads.</summary>
    public readonly ConcurentNotifyFDO notifyOFD = new(), notifyOISM = new(), notifyOKP = new();
    /// <summary>
    /// Called on every loop pass with the MAC, the status text (empty when there is none) and
    /// cmdPacks.
    /// </summary>
    public Action<string?, string, ConcurrentQueue<IExeCmdPack>>? setFiscalInfo;
    /// <summary>
    /// Set from outside; while null, no status reports are queued.
    /// </summary>
    public BraneLixWebThread? webThread;
    /// <summary>
    /// Set from outside; while null, cloudJobs flashes no image, and flashFW relies on it being
    /// set.
    /// </summary>
    public FiscalStatusService? statusService;
    readonly StopRequired stopRequired = new();
    readonly FiscalComPortNames comPorts;
    /// <summary>
    /// Touched only by the worker thread; every client is closed when run ends.
    /// </summary>
    readonly List<TcpClient> posClients = new();
    /// <summary>
    /// Created lazily by servePOS; stays null while the port cannot be bound, so each pass tries
    /// again.
    /// </summary>
    TcpListener? posListener;
    /// <summary>The PIOT service when its port is served; without it marking is not checked by PIOT.</summary>
    PiotService? piot;
    Thread? thread;
    /// <summary>
    /// Tick timestamps for the throttled jobs; zero makes each job due on an early pass.
    /// </summary>
    long lastLinkCheck, lastFdoPoll, lastWebInfo;

    public FiscalWorker(SocketPort2Fiscal fiscal, FiscalComPortNames comPorts_, FiscalComFlashTime flashTime, IFiscalSerialPort serialPort_)
    {
        status = new FiscalThreadStatus(ref stopRequired, fiscal, flashTime);
        comPorts = comPorts_;
        serialPort = serialPort_;
        // Built here but started only in run; piot stays null when Start returns false.
        piotService = new PiotService(fiscal.PiotPort);
    }

    public void Start()
    {
        thread = new Thread(run) { IsBackground = true, Name = "Fiscal " + status.FiscalMac };
        thread.Start();
    }

    public void Stop() => stopRequired.setStopRequired();

    public void Join() => thread?.Join(10000);

    void run()
    {
        piot = piotService.Start() ? piotService : null;
        while (!stopRequired.isStopRequired())
        {
            try
            {
                // A failed search at t=10000 is repeated only after t=15000, so a missing register
                // does not block the loop with back-to-back scans.
                if (!serialPort.isOpened() && FiscalCommon.GetTickMillis() - lastLinkCheck > LINK_CHECK_MILLIS)
                {
                    lastLinkCheck = FiscalCommon.GetTickMillis();
                    connect();
                }
                status.updateTxt();
                setFiscalInfo?.Invoke(status.FiscalMac, status.getTxtStatus() ?? "", cmdPacks);
                // While PIOT holds the register (e.g. between encrypt and decrypt) only PIOT is served.
                bool held = piot != null && piot.Wait(serialPort);
                // The non-short-circuit | serves both command packs and POS clients in the same
                // pass; when either did work, the 50 ms sleep is skipped.
                bool busy = !held && (runCmdPack() | servePOS());
                // PIOT is processed and answered even while it holds the register, since its
                // DECRYPT request is what ends an encrypt hold.
                if (piot != null)
                {
                    piot.Process();
                    answerPiot(piot);
                }
                if (!held)
                {
                    exchangeFDO();
                    cloudJobs();
                    checkLink();
                }
                if (!busy)
                    Thread.Sleep(50);
            }
            catch (Exception e) when (!stopRequired.isStopRequired())
            {
                LOG.WARN($"Fiscal {status.FiscalMac}: '{e.Message}'");
                disconnect();
            }
            catch (Exception)
            {
            }
        }
        // After the loop: close the port and release its claim, stop the listener, close the POS
        // clients and dispose PIOT.
        disconnect();
        posListener?.Stop();
        posClients.ForEach(c => c.Close());
        piotService.Dispose();
    }

    /// <summary>Opens the COM port of the register with this worker's MAC.</summary>
    public bool connect()
    {
        // Only listed ports that are free, or already claimed by this worker, are probed; only a
        // register whose MAC equals this worker's is kept.
        string? portName = FindFiscal(serialPort, comPorts, this, mac => mac == status.FiscalMac, stopRequired, out _, out string serial, out string ver);
        if (portName == null)
            return false;
        LOG.INFO($"Fiscal {status.FiscalMac} SN:{serial} FW:{ver} on {portName}");
        status.setFiscalSN(serial, ver);
        // The register's status is reloaded for the new link before any command runs on it.
        fiscalCmd.reloadFiscalStatus(serialPort);
        lastLinkCheck = FiscalCommon.GetTickMillis();
        // Makes a fresh status report due after every link, including the relink after flashing.
        lastWebInfo = 0;
        return true;
    }

    void disconnect()
    {
        // The name is read before closing, so the claim can be released under it.
        string portName = serialPort.getPortName();
        if (serialPort.isOpened())
            LOG.WARN($"Fiscal {status.FiscalMac}: close {portName}");
        serialPort.closeSerialPort();
        // Drops the claim only if this worker still holds it.
        releasePort(portName, this);
        fiscalCmd.resetObj();
        status.resetObj();
    }

    /// <summary>A register that stops answering is closed, and the search starts again.</summary>
    void checkLink()
    {
        if (!serialPort.isOpened() || FiscalCommon.GetTickMillis() - lastLinkCheck < LINK_CHECK_MILLIS)
            return;
        lastLinkCheck = FiscalCommon.GetTickMillis();
        // One GET VER with twice the search timeout. A failed send or a non-OK answer closes the
        // port; run's next passes then search again.
        if (!serialPort.exeCmd(FiscalCmd.FISCAL_CMD_VER, out string answer, FIND_TIMEOUT_MILLIS * 2) || !FiscalCmd.IsXmlOK(answer))
        {
            LOG.WARN($"Fiscal {status.FiscalMac}: no answer '{answer}'");
            disconnect();
        }
    }

    /// <summary>
    /// Tries every listed COM port that nobody holds, fastest baud rate first, and keeps the port
    /// open whose register answers GET VER with a MAC that isWanted accepts. Returns its name, or
    /// null when none answers so.
    /// </summary>
    public static string? FindFiscal(IFiscalSerialPort port, FiscalComPortNames comPorts, object owner, Func<string, bool> isWanted,
        StopRequired stop, out string mac, out string serial, out string ver)
    {
        mac = serial = ver = "";
        foreach (string portName in port.getPortNames())
        {
            // GetOrAdd returns the existing owner when someone else holds the port, so that port
            // is skipped; a port this owner already holds passes.
            if (!comPorts.isListed(portName) || portOwners.GetOrAdd(portName, owner) != owner)
                continue;
            foreach (int baudRate in FiscalSerialPortImpl.BaudRates)
            {
                if (stop.isStopRequired())
                    break;
                try
                {
                    // Each baud rate reopens the port; a stop request ends the rate loop before
                    // the next attempt.
                    port.openSerialPort(portName, baudRate, FIND_TIMEOUT_MILLIS, stop);
                    if (port.exeCmd(FiscalCmd.FISCAL_CMD_VER, out string answer, FIND_TIMEOUT_MILLIS) && FiscalCmd.IsXmlOK(answer))
                    {
                        var xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(answer);
                        XmlElement root = xmlDoc.DocumentElement!;
                        mac = root.GetAttribute(FiscalCmd.FISCAL_ATTR_MAC);
                        serial = root.GetAttribute("SERIAL");
                        ver = root.GetAttribute(FiscalCmd.FISCAL_ATTR_VER);
                        // The winning port stays open and claimed, because the return skips both
                        // the close and the release below.
                        if (isWanted(mac))
                            return portName;
                        // The register answered but has another MAC, so the other baud rates on
                        // this port are not tried.
                        LOG.DEBUG($"{portName}: register MAC='{mac}' is not wanted");
                        port.closeSerialPort();
                        break;
                    }
                }
                catch (Exception e)
                {
                    LOG.TRACE($"{portName} {baudRate}: '{e.Message}'");
                }
                // Closed after each failed attempt, so the next baud rate starts from a closed
                // port.
                port.closeSerialPort();
            }
            // Released when no wanted register answered, leaving the port free for other workers.
            releasePort(portName, owner);
        }
        return null;
    }

    /// <summary>
    /// Removing the key-value pair deletes the entry only when its value is this owner, so another
    /// owner's claim stays.
    /// </summary>
    static void releasePort(string portName, object owner)
        => ((ICollection<KeyValuePair<string, object>>)portOwners).Remove(new(portName, owner));

    /// <summary>"Найти и добавить": the port and MAC of a register that no worker serves, or nulls.</summary>
    public static string? FindNewFiscal(BraneLixCfg cfg, IFiscalSerialPort port, out string? mac)
    {
        // MACs of configured registers; an empty MAC is also refused by the filter below.
        var known = (cfg.fiscals ?? []).Select(f => f.FiscalMac).ToList();
        // The port object itself is the owner, so ports held by running workers are skipped.
        string? portName = FindFiscal(port, new FiscalComPortNames(), port, m => !string.IsNullOrEmpty(m) && !known.Contains(m),
            new StopRequired(), out string foundMac, out _, out _);
        // The found port is closed and its claim dropped at once, so a worker created for that MAC
        // can take it.
        port.closeSerialPort();
        if (portName != null)
            releasePort(portName, port);
        mac = portName == null ? null : foundMac;
        return portName;
    }

    /// <summary>Runs one queued pack of the info window command by command.</summary>
    bool runCmdPack()
    {
        if (!cmdPacks.TryDequeue(out IExeCmdPack? pack))
            return false;
        // The pack learns the port name before its first command.
        pack.setComPort(serialPort.getPortName());
        // Commands run until getLastCmd yields no more; a stop request ends the pack early, but
        // endPack still runs.
        while (!stopRequired.isStopRequired() && pack.getLastCmd(out string cmd))
        {
            fiscalCmd.exeFiscalCmd(cmd, out string answer, serialPort, pack.getCmdTimeoutMillis());
            // A null answer becomes an error answer, so the pack gets one answer for each command
            // it sent.
            pack.setAnswerAndNextCmd(answer ?? FiscalCmd.GenErrAnswerTxt("Нет ответа ККТ."));
        }
        pack.endPack();
        return true;
    }

    #region Cloud
    /// <summary>
    /// The status report goes to the cloud at link and every few minutes; a licence the cloud
    /// holds for this register is set; a downloaded firmware image is flashed.
    /// </summary>
    void cloudJobs()
    {
        if (!serialPort.isOpened())
            return;
        // A report is read from the register only when webThread is set; BraneLixWebThread posts
        // it on its own thread.
        if (webThread != null && FiscalCommon.GetTickMillis() - lastWebInfo >= WEB_INFO_MILLIS)
        {
            lastWebInfo = FiscalCommon.GetTickMillis();
            if (FiscalCmd.ReadWebInfo(serialPort, status.FiscalMac) is { } webInfo)
                webThread.queueWebInfo(webInfo);
        }
        // A licence pushed by flashFW, or from elsewhere into status, is written to the register
        // once, on this pass.
        if (status.pullSolrerexLicense() is { } license)
            FiscalCmd.SetSolrerexLicense(license.activeSolrerexLicense, serialPort);
        if (statusService == null)
            return;
        FiscalDownloadStatuses downloads = statusService.downloadStatuses;
        FlashImgFW? imgFW;
        // downloads is shared with BraneLixWebThread, so every access is taken under its lock.
        lock (downloads)
            imgFW = downloads.getImgFWtoFlash(status.FiscalMac);
        if (imgFW != null)
            flashFW(imgFW, downloads);
    }

    /// <summary>Flashes the image, reopens the port after the register's restart and ends the upgrade.</summary>
    void flashFW(FlashImgFW imgFW, FiscalDownloadStatuses downloads)
    {
        // The port is closed even after a failed flash; the register restarts, and connect
        // searches for this MAC again.
        bool flashed = fiscalCmd.flashImgFW(serialPort, imgFW, status);
        serialPort.closeSerialPort();
        // connect runs first, so the relink is tried even when flashing failed; the upgrade counts
        // only when both succeed.
        bool upgraded = connect() && flashed;
        // A licence carried with the image is queued in status and written by the next cloudJobs
        // pass.
        if (upgraded && !string.IsNullOrEmpty(imgFW.solrerexLicense_Setlic))
            status.pushSolrerexLicense(new NewSolrerexLicense { solrerexSN = imgFW.fiscalSN, activeSolrerexLicense = imgFW.solrerexLicense_Setlic });
        statusService!.endUpgradeFW(status.FiscalMac, upgraded, upgraded
            ? $"установлена FW {imgFW.fwVersion}." : $"не удалось установить FW {imgFW.fwVersion}.");
        // After a failed flash or relink "Обновить" can start the same image again.
        if (!upgraded)
            lock (downloads)
                downloads.resetDownload(status.FiscalMac, statusService);
    }
    #endregion Cloud

    #region FDO exchange
    /// <summary>
    /// Loads the operators' answers into the register, then reads its next OFD and OISM notice
    /// and, when the register asks for it, its OKP request, each only while that kind's queue is
    /// empty.
    /// </summary>
    void exchangeFDO()
    {
        // At most one exchange every FDO_POLL_MILLIS while the port is open.
        if (!serialPort.isOpened() || FiscalCommon.GetTickMillis() - lastFdoPoll < FDO_POLL_MILLIS)
            return;
        lastFdoPoll = FiscalCommon.GetTickMillis();
        try
        {
            // Answers are loaded before notices are read, so the register sees the operators'
            // replies first.
            loadAnswers(notifyOFD, "OFD", FiscalCmd.LoadOfdAnswer);
            loadAnswers(notifyOISM, "OISM", FiscalCmd.LoadAnswerOISM);
            loadAnswers(notifyOKP, "OKP", FiscalCmd.LoadAnswerOKP);
            // Each kind keeps at most one notice waiting: a new one is read only after the
            // FdoBasicThread has taken the previous one.
            if (notifyOFD.noticeToFDO.IsEmpty && fiscalCmd.readOfdNotice(serialPort, piot) is { } ofdNotice)
                notifyOFD.noticeToFDO.Enqueue(ofdNotice);
            if (notifyOISM.noticeToFDO.IsEmpty && fiscalCmd.readNoticeOISM(serialPort, piot) is { } oismNotice)
                notifyOISM.noticeToFDO.Enqueue(oismNotice);
            // The && order reads an OKP request only when the register says it needs an update.
            if (notifyOKP.noticeToFDO.IsEmpty && FiscalCmd.IsNeedUpdateOKP(serialPort) && fiscalCmd.readRequestOKP(serialPort) is { } okpRequest)
                notifyOKP.noticeToFDO.Enqueue(okpRequest);
            // A pass without ExceptionFiscalErr clears the FN error shown in the menu.
            status.ErrFN = false;
        }
        catch (ExceptionFiscalErr e)
        {
            // The FN refused to hand out its notices: the menu shows the register in error.
            LOG.WARN($"Fiscal {status.FiscalMac} notices: '{e.Message}'");
            status.ErrFN = true;
        }
    }

    void loadAnswers(ConcurentNotifyFDO notify, string fdoName, Func<byte[], IFiscalSerialPort, bool> load)
    {
        // An answer that fails to load is logged and dropped, not queued again.
        while (notify.answerFromFDO.TryDequeue(out byte[] answer))
            if (!load(answer, serialPort))
                LOG.WARN($"Fiscal {status.FiscalMac}: {fdoName} answer of {answer.Length} bytes not loaded.");
    }
    #endregion FDO exchange

    #region PIOT requests
    /// <summary>
    /// Answers the PIOT client's next request exactly once, with the response kind that follows
    /// the request kind; a request that cannot be served is answered with its error.
    /// </summary>
    void answerPiot(PiotService piot)
    {
        if (piot.GetNextRequest() is not { } request)
            return;
        string payload;
        try
        {
            // Any failure while building the answer, including a JSON parse error, is turned into
            // an Error payload below.
            payload = JsonFormatter.Default.Format(buildPiotAnswer(piot, request));
        }
        catch (Exception e)
        {
            LOG.WARN($"PIOT {request.Kind}: '{e.Message}'");
            payload = JsonFormatter.Default.Format(new Error { Code = FiscalCommon.ERR_CODE_NONE_MARK_450, Message = e.Message, Module = "ККТ" });
        }
        // Responses use the request's kind plus one; RequestId is left to SendResponse.
        piot.SendResponse(request.Kind + 1, payload);
    }

    IMessage buildPiotAnswer(PiotService piot, KktFrame request)
    {
        switch (request.Kind)
        {
            case KktMessageKind.RequestGetEcrInfo:
                return readEcrInfo();
            case KktMessageKind.RequestConnect:
                // The payload is only parsed, to check it; a malformed one throws, and answerPiot
                // sends the Error.
                JsonParser.Default.Parse<EcrInfo>(request.PayloadJson);
                piot.ConnectTCPIoT();
                // Code 0 tells the client that the connect succeeded.
                return new Error { Code = 0 };
            case KktMessageKind.RequestDisconnect:
                piot.DisconnectTCPIoT();
                break;
            case KktMessageKind.RequestSetImcPermis:
                piot.SetPermission(JsonParser.Default.Parse<ImcPermission>(request.PayloadJson));
                break;
            case KktMessageKind.RequestUpdateSetting:
                piot.SetSetting(JsonParser.Default.Parse<OismCheckSettings>(request.PayloadJson));
                break;
            case KktMessageKind.RequestEncrypt or KktMessageKind.RequestEncrypt1C:
                return cryptData(piot, "ENCRYPT", JsonParser.Default.Parse<EncryptedData>(request.PayloadJson));
            case KktMessageKind.RequestDecrypt or KktMessageKind.RequestDecrypt1C:
                return cryptData(piot, "DECRYPT", JsonParser.Default.Parse<EncryptedData>(request.PayloadJson));
            case KktMessageKind.RequestSubscribeImcPermission: piot.SubscribeImcPermission = true; break;
            case KktMessageKind.RequestSubscribeToImcLocal: piot.SubscribeToImcLocal = true; break;
            case KktMessageKind.RequestSubscribeToImcOnline: piot.SubscribeToImcOnline = true; break;
            case KktMessageKind.RequestSubscribeToReceiptData: piot.SubscribeToReceiptData = true; break;
            case KktMessageKind.RequestSubscribeToCashierRegistration: piot.SubscribeToCashierRegistration = true; break;
            case KktMessageKind.RequestSubscribeToIsmNotice: piot.SubscribeToIsmNotice = true; break;
            case KktMessageKind.RequestSubscribeToSettings: piot.SubscribeToSettings = true; break;
            case KktMessageKind.RequestSubscribeToEcrErrors: piot.SubscribeToEcrErrors = true; break;
            case KktMessageKind.RequestSubscribeToShiftOpening: piot.SubscribeToShiftOpening = true; break;
            case KktMessageKind.RequestSubscribeToShiftClosing: piot.SubscribeToShiftClosing = true; break;
            default:
                // An event or response kind throws here, so answerPiot answers it with the error.
                throw new InvalidOperationException($"Not a request: {request.Kind}");
        }
        // Requests that only change PIOT state get an empty message.
        return new Empty();
    }

    EcrInfo readEcrInfo()
    {
        // With the port closed, or a failed read of the report or the shift status, PIOT gets an
        // EcrInfo that carries only an Error.
        SolrerexWebInfo? info = serialPort.isOpened() ? FiscalCmd.ReadWebInfo(serialPort, status.FiscalMac) : null;
        if (info == null || !FiscalCmd.GetShiftStatus(serialPort, out FiscalShiftStatus shift))
            return new EcrInfo { Error = new Error { Code = FiscalCommon.ERR_CODE_NONE_MARK_450, Message = "Не подключён ККТ.", Module = "ККТ" } };
        return new EcrInfo
        {
            EcrSerial = info.sn,
            EcrFwVersion = info.version,
            EcrInn = info.userINN,
            FnSerial = info.registrationWebInfo?.lastReg_t1041_snFN ?? "",
            FnValidityDate = info.fnValidTo?.ToString("yyyy-MM-dd") ?? "",
            ShiftState = shift switch
            {
                FiscalShiftStatus.FISCAL_SHIFT_OPENED => ShiftState.Opened,
                FiscalShiftStatus.FISCAL_SHIFT_OVERDUE => ShiftState.Expired,
                _ => ShiftState.Closed,
            },
            EcrDateTime = info.currTime.ToString("yyyy-MM-dd HH:mm:ss"),
            DkktVersion = FiscalCmd.BRANELIX_VER,
        };
    }

    /// <summary>
    /// ENCRYPT holds the register for PIOT (POS commands wait) until the DECRYPT that follows, or
    /// until the hold expires and Wait resets the FN.
    /// </summary>
    EncryptedData cryptData(PiotService piot, string cmdName, EncryptedData request)
    {
        // The client's Data goes into the command as it is, with the protocol type as a number.
        string cmd = $"<{cmdName} TYPE='{(int)request.ProtocolType}'><DATA>{request.Data}</DATA></{cmdName}>";
        fiscalCmd.exeFiscalCmd(cmd, out string answer, serialPort);
        var result = new EncryptedData { ProtocolType = request.ProtocolType };
        // A null answer is passed on as empty text, so the result carries CheckCmdOK's Error
        // rather than data.
        if (!DataHelper.CheckCmdOK(answer ?? "", out string? data, out Error? error, piot))
        {
            result.Error = error;
            return result;
        }
        result.Data = data;
        if (cmdName == "ENCRYPT")
        {
            // The encrypt block and a long hold make Wait keep POS commands away until DECRYPT.
            piot.SetEncryptBlock();
            piot.HoldTime(PiotService.HOLDENCRYPT_ms);
        }
        else
        {
            // DECRYPT lifts the block and sets the shorter hold.
            piot.ResetEncryptBlock();
            piot.HoldTime(PiotService.HOLDOTHER_ms);
        }
        return result;
    }
    #endregion PIOT requests

    #region POS bridge
    /// <summary>
    /// POS clients send the register's own frames (STX, length little-endian, payload, ETX, LRC)
    /// on SocketPort and get the register's answer framed the same way.
    /// </summary>
    bool servePOS()
    {
        if (posListener == null)
        {
            try
            {
                // Bound to loopback only, so just local POS clients reach the register.
                posListener = new TcpListener(IPAddress.Loopback, status.SocketPort);
                posListener.Start();
                status.BlockedSocket = false;
                LOG.INFO($"POS socket {status.SocketPort} for {status.FiscalMac}");
            }
            catch (SocketException e)
            {
                // BlockedSocket logs only the first bind failure; later passes retry quietly until
                // one succeeds.
                if (!status.BlockedSocket)
                    LOG.WARN($"POS socket {status.SocketPort}: '{e.Message}'");
                status.BlockedSocket = true;
                posListener = null;
                return false;
            }
        }
        while (posListener.Pending())
            posClients.Add(new TcpClient { Client = posListener.AcceptSocket(), ReceiveTimeout = 2000 });
        bool busy = false;
        // The loop runs over a copy, so closed clients can be removed from posClients inside it.
        foreach (TcpClient client in posClients.ToArray())
        {
            try
            {
                // Readable with nothing available means the client closed its end.
                if (!client.Connected || (client.Client.Poll(0, SelectMode.SelectRead) && client.Available == 0))
                {
                    client.Close();
                    posClients.Remove(client);
                    continue;
                }
                if (client.Available == 0)
                    continue;
                busy = true;
                NetworkStream stream = client.GetStream();
                // A frame with a bad start byte, ETX or LRC gets a single NAK byte.
                byte[] answer = ReadFrame(stream, out byte[]? cmd) ? exePOS(cmd!) : [FiscalSerialPortImpl.NAK_15];
                stream.Write(answer, 0, answer.Length);
            }
            catch (IOException)
            {
                client.Close();
                posClients.Remove(client);
            }
        }
        return busy;
    }

    byte[] exePOS(byte[] cmd)
    {
        // Without an answer, the POS client gets a framed error answer instead.
        if (!fiscalCmd.exeFiscalCmd(cmd, cmd.Length, out byte[] answer, serialPort, piot) || answer == null)
            answer = FiscalCmd.GenErrAnswer("Нет ответа ККТ.");
        // PIOT sees every POS command with its answer, so its events follow what the register did.
        piot?.CheckEvent(cmd, cmd.Length, answer);
        return Frame(answer);
    }

    /// <summary>Reads one frame; false for a frame whose ETX or LRC is wrong.</summary>
    public static bool ReadFrame(Stream stream, out byte[]? payload)
    {
        payload = null;
        byte[] head = readExactly(stream, 3);
        if (head[0] != FiscalSerialPortImpl.STX_2)
            return false;
        // Length is little-endian, plus ETX and LRC: head 02 2C 01 means a 300-byte payload, so
        // 302 more bytes are read.
        byte[] rest = readExactly(stream, head[1] + (head[2] << 8) + 2);
        byte[] frame = [.. head, .. rest];
        // The LRC covers every byte from STX through ETX, that is, all bytes but the last.
        if (rest[rest.Length - 2] != FiscalSerialPortImpl.ETX_3 || rest[rest.Length - 1] != FiscalSerialPortImpl.Calc_LRC(frame, 0, frame.Length - 1))
            return false;
        // The payload is rest without its trailing ETX and LRC.
        payload = rest.Take(rest.Length - 2).ToArray();
        return true;
    }

    public static byte[] Frame(byte[] payload)
    {
        // A 5-byte payload gives 02 05 00, the payload, 03 and the LRC: 10 bytes. The placeholder
        // LRC is overwritten below.
        byte[] frame = [FiscalSerialPortImpl.STX_2, (byte)(payload.Length % 256), (byte)(payload.Length / 256), .. payload, FiscalSerialPortImpl.ETX_3, 0];
        frame[frame.Length - 1] = FiscalSerialPortImpl.Calc_LRC(frame, 0, frame.Length - 1);
        return frame;
    }

    static byte[] readExactly(Stream stream, int count)
    {
        byte[] buffer = new byte[count];
        // Stream.Read may return fewer bytes than asked for, so reading loops; a 0 means the
        // client closed, and servePOS drops it on the IOException.
        for (int read = 0, n; read < count; read += n)
            if ((n = stream.Read(buffer, read, count - read)) == 0)
                throw new IOException("POS client closed");
        return buffer;
    }
    #endregion POS bridge
}
