/*
 * Tracks the state of one fiscal device and of a firmware upgrade running on it, with shared
 * fields read and written through Interlocked or a concurrent queue. FiscalThreadStatus keeps the
 * device's serial and firmware pair, the error, upgrade and blocked-port flags, the last REST
 * answer and a pending license. Each change raises a modified flag, and updateTxt consumes that
 * flag to rebuild a one-line status text. startUpgradeFW installs a SolrerexStatusUpgradeFW
 * tracker, and the download, flashing and end calls are forwarded to whichever tracker is current.
 * The tracker turns progress counters into text records and a combined percentage, and its
 * endUpgradeFW fixes the final result once.
 */
using System.Collections.Concurrent;
using System.Linq;
using selteVan;
using static selteVan.StatusUpgradeFW;
using static selteVan.TxtRecord;

namespace braneLix;

/// <summary>
/// Immutable serial and firmware pair; a change on the device is stored by swapping in a new
/// instance rather than editing fields.
/// </summary>
public class FiscalSnFW(string fiscalSN_, string fiscalFW_)
{
    public readonly string fiscalSN = fiscalSN_;
    public readonly string fiscalFW = fiscalFW_;

    /// <summary>
    /// Returns 0 when obj_ matches the given pair. With obj_ null it returns 0 if fiscalSN_ is null
    /// or empty and -1 otherwise, so an empty serial counts as equal to no object. Non-null objects
    /// compare by serial first and fall back to firmware only on equal serials, e.g. ("A","2")
    /// against ("A","1") gives a positive result.
    /// </summary>
    public static int CmpObj(FiscalSnFW? obj_, string fiscalSN_, string fiscalFW_)
    {
        if (obj_ == null )
        {
            return Convert.ToInt32(obj_ != null) - Convert.ToInt32(!string.IsNullOrEmpty(fiscalSN_));   
        }

        var cmp = string.Compare(obj_.fiscalSN, fiscalSN_);
        return cmp == 0 ? string.Compare(obj_.fiscalFW, fiscalFW_) : cmp;
    }
}

/// <summary>
/// Progress and log for one upgrade run. Three setters feed downloaded bytes, flashed bytes and
/// remaining flash seconds; each checks its range and logs a text record when a threshold is
/// crossed. endUpgradeFW closes the run.
/// </summary>
public class SolrerexStatusUpgradeFW
{
    public const int MAX_FLASH_SECONDS_30 = 30;
    private readonly ImgInfoFW imgInfoW;
    private readonly string fiscalSN;
    private readonly ConcurrentQueue<TxtRecord> txtRecords = new();

    public int TxtRecordCount => txtRecords.Count;

    /// <summary>
    /// Held as an int so Interlocked.CompareExchange can move it out of PROCESSING exactly once.
    /// </summary>
    private int upgradeState = (int) StatusUpgradeFW.PROCESSING;
    /// <summary>
    /// Set only after the final record is enqueued, so a poller that sees it true also finds the
    /// closing record in txtRecords.
    /// </summary>
    private AtomicBool upgradeEnded = new(false);
    
    private long downloadedSize;
    private long flashedSize;
    /// <summary>
    /// Counts down from 30 to 0; starting at the maximum keeps the flash-time share of progress at
    /// 0 until the device reports.
    /// </summary>
    private long restFlashSeconds = MAX_FLASH_SECONDS_30;
    
    public SolrerexStatusUpgradeFW(ImgInfoFW imgInfoW_, string postApiDownloadFW_, string fiscalSN_)
    {
        imgInfoW = imgInfoW_;
        fiscalSN = fiscalSN_;
        
        txtRecords.Enqueue(new TxtRecord($"Обновление SN {fiscalSN} до FW {imgInfoW.fwVersion}", RecType.REGULAR));
    }

    /// <summary>
    /// Returns the records from startInx_ to the end, so a poller can pass the count it already
    /// holds and receive only newer records; null when there is nothing new. The queue is copied
    /// with ToArray so the slice comes from one consistent view. A negative index makes Array.Copy
    /// throw, and the catch turns that into null.
    /// </summary>
    public TxtRecord[]? getTxtRecords(int startInx_)
    {
        if (startInx_ >= txtRecords.Count)
        {
            return null;
        }

        try
        {
            var txts = txtRecords.ToArray();
            if (startInx_ < txts.Length)
            {
                var result = new TxtRecord[txts.Length - startInx_];
                Array.Copy(txts, startInx_,  result, 0, result.Length);
                return result;
            }
        }
        catch (Exception e_)
        {
        }

        return null;
    }

    /// <summary>
    /// Always logs, but only the first call moves the state from PROCESSING to OK or FAILED and
    /// returns true; later calls return false and add no record.
    /// </summary>
    public bool endUpgradeFW(bool upgradeResult_, string txtMsg_)
    {
        var newMsg = $"SN {fiscalSN} {txtMsg_}";
        LOG.DEBUG(newMsg);
        // если он уже завершен, тогда не обрабатываем больше. ничего не делаем. Выходим
        if ((int) PROCESSING != Interlocked.CompareExchange(ref upgradeState, upgradeResult_ ? (int) OK : (int) FAILED,
                (int) PROCESSING))
        {
            return false;
        }
        
        txtRecords.Enqueue(new TxtRecord(newMsg, upgradeResult_ ? RecType.SUCCESS : RecType.ERR));
        upgradeEnded.setVal(true);
        return true;
    }

    /// <summary>
    /// Once ended, reports 100 and the stored result. Otherwise progress is the mean of three
    /// percentages: downloaded bytes, flashed bytes and elapsed flash seconds out of 30. Example: a
    /// 1000-byte image with 1000 downloaded, 500 flashed and 30 seconds left gives (100 + 50 + 0) /
    /// 3 = 50.
    /// </summary>
    public StatusUpgradeFW getStatusUpgradeFW(out int persentProgress_)
    {
        // если процесс завершен, выходим сразу!
        if (upgradeEnded.isTrue())
        {
            persentProgress_ = 100;  
            return upgradeState == (int) OK ? OK : FAILED;
        }

        long localDownload = 0;
        Interlocked.Exchange(ref localDownload, downloadedSize);
        var download = localDownload / (imgInfoW.imgByteSize / 100f);
        var flash = flashedSize / (imgInfoW.imgByteSize / 100f);
        var extFlash = (MAX_FLASH_SECONDS_30 - restFlashSeconds) / (MAX_FLASH_SECONDS_30 / 100f);
        persentProgress_ = Convert.ToInt32((download + flash + extFlash) / 3);
        return PROCESSING;
    }

    /// <summary>
    /// Rejects sizes outside 0..imgByteSize. The swap returns the previous value, and records
    /// follow the transition: the start record when the value goes from 0 to nonzero, the complete
    /// record when it first reaches the full size. With 1000 bytes, 0 to 1000 logs both, a repeated
    /// 1000 logs nothing, and a reset to 0 followed by 200 logs the start again.
    /// </summary>
    public bool setDownloadedBytesImgFW(long downloadedSize_)
    {
        if (0 > downloadedSize_ || downloadedSize_ > imgInfoW.imgByteSize)
        {
            return false;
        }

        var oldDownloadedSize = Interlocked.Exchange(ref downloadedSize, downloadedSize_);
        if (0 == oldDownloadedSize && 0 != downloadedSize_)
        {
            txtRecords.Enqueue(new TxtRecord($"Web, начало загрузки FW {imgInfoW.fwVersion}", RecType.REGULAR));
        }
        if (imgInfoW.imgByteSize <= downloadedSize_ && imgInfoW.imgByteSize > oldDownloadedSize)
        {
            txtRecords.Enqueue(new TxtRecord($"Web, полностью загружена FW {imgInfoW.fwVersion}", RecType.REGULAR));
        }
        
        return true;
    }

    /// <summary>
    /// Same range check and transition logic as setDownloadedBytesImgFW, but for bytes written to
    /// the device. Reaching the full size logs two records: the transfer is complete and the
    /// device-side update has started.
    /// </summary>
    public bool setFlashingBytesImgFW(long flashingSize_)
    {
        if (0 > flashingSize_ || flashingSize_ > imgInfoW.imgByteSize)
        {
            return false;
        }
        var oldflashSize = Interlocked.Exchange(ref flashedSize, flashingSize_);
        if (0 == oldflashSize && 0 != flashingSize_)
        {
            txtRecords.Enqueue(new TxtRecord($"ККТ, начало загрузки FW {imgInfoW.fwVersion}", RecType.REGULAR));
        }
        if (imgInfoW.imgByteSize <= flashingSize_ && imgInfoW.imgByteSize > oldflashSize)
        {
            txtRecords.Enqueue(new TxtRecord($"ККТ, полностью загружена FW {imgInfoW.fwVersion}", RecType.REGULAR));
            txtRecords.Enqueue(new TxtRecord($"ККТ, начало обновления FW {imgInfoW.fwVersion}", RecType.REGULAR));
        }
        return true;
    }

    /// <summary>
    /// Accepts 0..30 seconds. The finished record is logged only on a step from a positive value to
    /// 0, so repeated zeros add nothing.
    /// </summary>
    public bool setFlashingRestSecondsImgFW(int restSecond_)
    {
        if (0 > restSecond_ || restSecond_ > MAX_FLASH_SECONDS_30)
        {
            return false;
        }

        var oldRestSecond = Interlocked.Exchange(ref restFlashSeconds, restSecond_);
        if (0 < oldRestSecond && 0 == restSecond_)
        {
            txtRecords.Enqueue(new TxtRecord($"ККТ, закончено обновление FW {imgInfoW.fwVersion}", RecType.REGULAR));
        }
        return true;
    }

    /// <summary>
    /// Adds a warning as an ERR record unless it is empty or equal to the text of the newest
    /// record, which suppresses the same warning repeated in a row. Last() enumerates the queue;
    /// any exception it raises is swallowed and the warning is still added.
    /// </summary>
    public bool setWarnUpgradeFW(string txtWarn_)
    {
        if (string.IsNullOrEmpty(txtWarn_))
        {
            return false;
        }

        try
        {
            var last = txtRecords.Last();
            if (last != null && txtWarn_.CompareTo(last.txt) == 0)
            {
                return false;
            }
        }
        catch 
        {
        }
        
        txtRecords.Enqueue(new TxtRecord(txtWarn_, RecType.ERR));
        return true;
    }
}

/// <summary>
/// Status of one fiscal device connection. Setters call setModified only when a value really
/// changes, and updateTxt rebuilds the status text only while that flag is set.
/// </summary>
public class FiscalThreadStatus
{
    public const int MAX_FLASH_SECONDS_30 = 30;
    /// <summary>
    /// The setter compares the old and new answers with BraneLixRestAnswer.CompareTo. It stores the
    /// value and marks the status modified only when they differ, so reassigning an equal answer
    /// leaves the text untouched.
    /// </summary>
    public BraneLixRestAnswer CurrBraneLixRestAnswer
    {
        get
        {
            BraneLixRestAnswer? tempBraneLixRestAnswer = null;   
            Interlocked.Exchange(ref tempBraneLixRestAnswer, braneLixRestAnswer);
            return tempBraneLixRestAnswer;
        }
        set
        {
            BraneLixRestAnswer? tempOldBraneLixRestAnswer = null;   
            Interlocked.Exchange(ref tempOldBraneLixRestAnswer, braneLixRestAnswer);
            if (0 == BraneLixRestAnswer.CompareTo(tempOldBraneLixRestAnswer, value))
            {
                return;
            }
            Interlocked.Exchange(ref braneLixRestAnswer, value);
            setModified();
        }
    }
    /// <summary>
    /// Starts at 1 so the first updateTxt call, made from the constructor, builds the text.
    /// </summary>
    private long modified = 1;

    private SolrerexStatusUpgradeFW? solrerexStatusUpgradeFW;
    private readonly FiscalComFlashTime fiscalComFlashTime;
    
    public readonly StopRequired stopRequired;
    public readonly SocketPort2Fiscal? portFiscal;
    private FiscalSnFW? fiscalSnFW;
    private BraneLixRestAnswer? braneLixRestAnswer;
    private NewSolrerexLicense? _newSolrerexLicense;
    /// <summary>
    /// Holds 0 or 1; the bool properties below read it with Interlocked.Read.
    /// </summary>
    private long errFN; //AtomicBool
    private long updateFW; //AtomicBool
    private long blockedSocket; //AtomicBool
    private string statusTxt;

    public FiscalThreadStatus(ref StopRequired stopRequired_, SocketPort2Fiscal? newPortFiscal, FiscalComFlashTime fiscalComFlashTime_)
    {
        stopRequired = stopRequired_;
        portFiscal = newPortFiscal;
        fiscalComFlashTime = fiscalComFlashTime_;
        updateTxt(); 
    }

    public int SocketPort => null != portFiscal ? portFiscal.SocketPort : 0;
    public string FiscalMac => (null != portFiscal) ? portFiscal.FiscalMac : "";
    /// <summary>
    /// A missing stopRequired counts as a stop request.
    /// </summary>
    public bool IsStopRequired => (stopRequired == null) || stopRequired.isStopRequired();

    /// <summary>
    /// Exchange returns the old value, so setModified runs only on an actual flip; UpdateFW and
    /// BlockedSocket follow the same pattern.
    /// </summary>
    public bool ErrFN
    {
        get => 1 == Interlocked.Read(ref errFN);
        set
        {
            if (Interlocked.Exchange(ref errFN, Convert.ToInt64(value)) != Convert.ToInt64(value))
            {
                setModified();   
            }
        }
    }
    
    public bool UpdateFW {
        get => 1 == Interlocked.Read(ref updateFW);
        set
        {
            if (Interlocked.Exchange(ref updateFW, Convert.ToInt64(value)) != Convert.ToInt64(value))
            {
                setModified();   
            }
        }
    }
    
    public bool BlockedSocket {
        get => 1 == Interlocked.Read(ref blockedSocket);
        set
        {
            if (Interlocked.Exchange(ref blockedSocket, Convert.ToInt64(value)) != Convert.ToInt64(value))
            {
                setModified();   
            }
        }
    }

    /// <summary>
    /// Replaces the pair only when CmpObj reports a difference. With no pair stored, a null or
    /// empty serial compares equal, so the field stays null and the text is not marked for rebuild.
    /// </summary>
    public void setFiscalSN(string fiscalSN_, string fiscalFW_)
    {
        if (FiscalSnFW.CmpObj(fiscalSnFW, fiscalSN_, fiscalFW_) == 0)
        {
            return;
        }
        
        Interlocked.Exchange(ref fiscalSnFW, new FiscalSnFW(fiscalSN_, fiscalFW_) );
        setModified();   
    }

    /// <summary>
    /// The compare-exchange clears the flag before the text is built, so a change made during the
    /// build sets it again and the next call rebuilds. The order of checks is: blocked port first;
    /// then, with a known serial, the upgrade label, the error label or the normal line. With
    /// neither a blocked port nor a serial, the text becomes null.
    /// </summary>
    public void updateTxt()
    {
        if (0 == Interlocked.CompareExchange(ref modified, 0, 1))
        {
            return;
        }
        
        try
        {
            string? newStatusTxt = null;
            string? stickSign = null;
            var hasFiscalSN = null != fiscalSnFW && !string.IsNullOrEmpty(fiscalSnFW.fiscalSN);
            var currBraneLixRestAnswer = CurrBraneLixRestAnswer;
            if (BlockedSocket)
            {
                newStatusTxt = $"{SocketPort}: заблокирован порт";
            }
            else if (hasFiscalSN)
            {
                string? txt = null;
                if (UpdateFW)
                {
                    txt = "ОБНОВЛЕНИЕ";
                }
                else if (ErrFN)
                {
                    txt = "ОШИБКА";
                }
                else if (currBraneLixRestAnswer is { availableImgInfoFW: not null } 
                         && fiscalSnFW != null 
                         && 0 != string.Compare(fiscalSnFW.fiscalFW, currBraneLixRestAnswer.availableImgInfoFW.fwVersion)) 
                {
                    // A star marks a device whose firmware differs from the version offered in the
                    // current REST answer. For example, port 5000, SN 123 and FW 1.0 with 1.1
                    // available gives "5000 SN:123 *1.0".
                    stickSign = "*";
                }

                newStatusTxt = !string.IsNullOrEmpty(txt) ? 
                    $"{txt}: SN:{fiscalSnFW.fiscalSN}" : 
                    $"{SocketPort} SN:{fiscalSnFW.fiscalSN} {stickSign}{fiscalSnFW.fiscalFW}";
            }

            Interlocked.Exchange(ref statusTxt, newStatusTxt);
        }
        catch 
        {
            // The text is rebuilt again on the next call.
            setModified();
        }
    }

    /// <summary>
    /// Clears the device identity, the error and upgrade flags and any pending license, then
    /// rebuilds the text at once. The blocked-port flag, the REST answer and the upgrade tracker
    /// are kept.
    /// </summary>
    public void resetObj()
    {
        Interlocked.Exchange(ref fiscalSnFW, null);
        Interlocked.Exchange(ref errFN, 0);
        Interlocked.Exchange(ref updateFW, 0);
        Interlocked.Exchange(ref _newSolrerexLicense, null);
        setModified();
        updateTxt();
    }

    public void pushSolrerexLicense(NewSolrerexLicense newLicense_)
    {
        Interlocked.Exchange(ref _newSolrerexLicense, newLicense_);
        setModified();
    }

    /// <summary>
    /// Takes the pending license and clears it in one exchange, so only one caller receives it. It
    /// is returned only if the current serial equals the license's solrerexSN and
    /// FiscalCmd.IsLicenseSupported accepts the firmware; otherwise it is dropped, not put back.
    /// </summary>
    public NewSolrerexLicense? pullSolrerexLicense()
    {
        var license = Interlocked.Exchange(ref _newSolrerexLicense, null);
        if (license == null)
        {
            return null;
        }

        setModified();
        
        var fiscalSN = getFiscalSN();
        if (fiscalSN == null)
        {
            return null;
        }
        
        if (fiscalSN.fiscalSN != license.solrerexSN)
        {
            return null;
        }

        if (!FiscalCmd.IsLicenseSupported(fiscalSN.fiscalFW))
        {
            return null;
        }
        
        return license;
    }

    /// <summary>
    /// Copies the current reference into a local; because the pair is immutable, both fields a
    /// caller reads belong to the same pair.
    /// </summary>
    public FiscalSnFW? getFiscalSN()
    {
        FiscalSnFW?  tempFiscalSnFW = null;
        Interlocked.Exchange(ref tempFiscalSnFW, fiscalSnFW);
        return tempFiscalSnFW;
    }

    /// <summary>
    /// Returns the text from the last updateTxt without rebuilding it; the result can be null.
    /// </summary>
    public string? getTxtStatus()
    {
        return statusTxt;
    }
    
    // конец методов доступа

    private void setModified()
    {
        Interlocked.Exchange(ref modified, 1);
    }

    /// <summary>
    /// Replaces any previous tracker, discarding its records and state; a null image clears the
    /// tracker. The serial falls back to "Undefined" when none is known, and the method always
    /// returns true.
    /// </summary>
    public bool startUpgradeFW(ImgInfoFW imgInfoW_, string postApiDownloadFW_)
    {
        var fiscalSN = getFiscalSN()?.fiscalSN;
        Interlocked.Exchange(ref solrerexStatusUpgradeFW, null == imgInfoW_ ? 
            null : new SolrerexStatusUpgradeFW(imgInfoW_, postApiDownloadFW_, string.IsNullOrEmpty(fiscalSN) ? "Undefined" : fiscalSN));
        return true;
    }
    
    /// <summary>
    /// Each forwarding method reads the tracker reference once into a local, so the null check and
    /// the call use the same tracker even if startUpgradeFW swaps it. With no tracker, these
    /// methods return false.
    /// </summary>
    public bool endUpgradeFW(bool bresultFW_, string txtMsg_)
    {
        SolrerexStatusUpgradeFW? localStatus = null;
        Interlocked.Exchange(ref localStatus, solrerexStatusUpgradeFW);
        return (localStatus != null) && localStatus.endUpgradeFW(bresultFW_, txtMsg_);
    }

    public bool setWarnUpgradeFW(string txtErr_)
    {
        SolrerexStatusUpgradeFW? localStatus = null;
        Interlocked.Exchange(ref localStatus, solrerexStatusUpgradeFW);
        return (localStatus != null) && localStatus.setWarnUpgradeFW(txtErr_);
    }

    public int getCountTxtRecordsUpradeFW()
    {
        SolrerexStatusUpgradeFW? localStatus = null;   
        Interlocked.Exchange(ref localStatus, solrerexStatusUpgradeFW);
        return (localStatus != null) ? localStatus.TxtRecordCount : 0;
    }
    
    public TxtRecord[] getTxtRecordsUpradeFW(int startInx_)
    {
        SolrerexStatusUpgradeFW? localStatus = null;   
        Interlocked.Exchange(ref localStatus, solrerexStatusUpgradeFW);
        // With no tracker this returns an empty array, but an active tracker returns null when
        // there are no new records.
        return (localStatus != null) ? localStatus.getTxtRecords(startInx_) : [];
    }

    public StatusUpgradeFW getStatusUpgradeFW(out int persentProgress_)
    {
        persentProgress_ = 0;
        SolrerexStatusUpgradeFW? localStatus = null;   
        Interlocked.Exchange(ref localStatus, solrerexStatusUpgradeFW);
        // Without a tracker the result is default(StatusUpgradeFW) and progress stays 0.
        return (localStatus != null) ? localStatus.getStatusUpgradeFW(out persentProgress_) : default;
    }

    public bool setDownloadedBytesImgFW(int downloadedSize_)
    {
        SolrerexStatusUpgradeFW? localStatus = null;   
        Interlocked.Exchange(ref localStatus, solrerexStatusUpgradeFW);
        return (localStatus != null) && localStatus.setDownloadedBytesImgFW(downloadedSize_);
    }

    /// <summary>
    /// Flash-timing calls go to fiscalComFlashTime, keyed by serial port name, not to the upgrade
    /// tracker.
    /// </summary>
    public void startFlashingFW(string serialPortName_)
    {
        fiscalComFlashTime.startFlashingFW(serialPortName_);
    }
    
    public bool setFlashingBytesImgFW(int offset_)
    {
        SolrerexStatusUpgradeFW? localStatus = null;   
        Interlocked.Exchange(ref localStatus, solrerexStatusUpgradeFW);
        return (localStatus != null) && localStatus.setFlashingBytesImgFW(offset_);
    }

    public bool setFlashingRestSecondsImgFW(int restSecond_)
    {
        SolrerexStatusUpgradeFW? localStatus = null;   
        Interlocked.Exchange(ref localStatus, solrerexStatusUpgradeFW);
        return (localStatus != null) && localStatus.setFlashingRestSecondsImgFW(restSecond_);
    }

    public bool isFlashingFW(string serialPortName_)
    {
        return fiscalComFlashTime.isFlashingFW(serialPortName_);
    }
    
}
