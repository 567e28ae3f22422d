/*
 * Tracks, for each fiscal register MAC, a firmware image downloaded in blocks from a web server,
 * and hands over a verified copy for flashing. FiscalDownloadStatuses keeps one ImgDownloadStatus
 * per MAC. addInfoFW sets a new target image. getDownloadReq builds a request at the current
 * offset of the first status still missing bytes. addDownloadAnswer checks each returned hex block
 * and appends it. Blocks must arrive strictly in order, and a rejected block resets that status.
 * getImgFWtoFlash releases the complete image once, after size and CRC32 match.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace selteVan
{
/// <summary>
/// State of one register's download: the target image description, the receive buffer, the running
/// size and CRC, and a one-shot flag that gates handing out the image.
/// </summary>
public class ImgDownloadStatus {
    public String fiscalSN { get; set; } = null;
    public ImgInfoFW imgInfoFW { get; set; } = null;
    /// <summary>
    /// Count of contiguous bytes received from offset 0. It is both the offset of the next request
    /// and the offset the next answer must carry.
    /// </summary>
    public  long downloadedSize { get; set; } = 0;
    /// <summary>
    /// CRC32 over downloadedBytes[0..downloadedSize). It is recomputed after every accepted block.
    /// </summary>
    public UInt32 downloadedCRC32 { get; set; } = 0;
    /// <summary>Блоб с образом ПО фискального накопителя.</summary>
    public byte[] downloadedBytes = null;
    public String postApiDownloadFW  = null;
    /// <summary>
    /// Set once when a download completes with a matching CRC. getImgFWtoFlash, reset and
    /// setFiscalInfoFW clear it, so each completed download yields at most one FlashImgFW.
    /// </summary>
    private Boolean flashRequired    = false;
    /// <summary>
    /// Taken from the first answer with a non-empty activeSolrerexLicense, and kept until reset.
    /// </summary>
    public String solrerexLicense_Setlic  = null;
    public String braneLixVer        = null;
    /// <summary>
    /// braneLixVer is not touched by reset or setFiscalInfoFW. It is copied into every download
    /// request.
    /// </summary>
    public ImgDownloadStatus(String braneLixVer_) { braneLixVer=braneLixVer_; }
    /// <summary>Сброс состояния сервера обновлений.</summary>
    public void reset()
    {
        // Clears everything but braneLixVer. With imgInfoFW null, getDownloadReq returns null
        // until setFiscalInfoFW gives a new target.
        fiscalSN           = null;
        imgInfoFW          = null;
        postApiDownloadFW  = null;
        downloadedSize     = 0;
        downloadedCRC32    = 0;
        downloadedBytes    = null;
        solrerexLicense_Setlic= null;
        flashRequired      = false;
    }
    /// <summary>Метод вернет результат только один раз.</summary>
    public FlashImgFW getImgFWtoFlash(String fiscalMAC_)
    {
        // Re-checks size, whole-image CRC and buffer length against imgInfoFW, and also requires
        // flashRequired, so an incomplete or mismatched image is never returned.
        if (String.IsNullOrEmpty(fiscalMAC_) || String.IsNullOrEmpty(fiscalSN) || imgInfoFW == null || !FiscalCommon.IsValidImgSize(imgInfoFW.imgByteSize)
                || imgInfoFW.imgByteSize != downloadedSize || imgInfoFW.imgCRC32 != downloadedCRC32
                || (downloadedBytes == null || downloadedBytes.Length != imgInfoFW.imgByteSize)
                || !flashRequired
                ) return null;
        // Clearing the flag first makes a second call return null until another download
        // completes.
        flashRequired = false;
        // ToArray passes a copy, so the caller does not share the buffer kept here.
        return new FlashImgFW(fiscalMAC_, fiscalSN, imgInfoFW.fwVersion, imgInfoFW.imgCRC32, downloadedBytes.ToArray(), solrerexLicense_Setlic);
    }
    public ImgDownloadFW_Req getDownloadReq(String fiscalMAC_)
    {
        if (FiscalCommon.IsEmpty(fiscalMAC_)
             || FiscalCommon.IsEmpty(fiscalSN) 
             || imgInfoFW == null
            ) return null;
        // Once every byte is in, no request is built. A CRC mismatch is only logged at this point.
        if (this.downloadedSize == this.imgInfoFW.imgByteSize)
        {
            if (this.downloadedCRC32 != this.imgInfoFW.imgCRC32) LOG.WARN($"Failed CRC32 check for downloaded '{this.imgInfoFW.fwVersion}' SN='{this.fiscalSN}'");
            return null;
        }
        // The request asks from downloadedSize. For example, after 4096 of 10000 bytes the next
        // request starts at offset 4096.
        return new ImgDownloadFW_Req(fiscalMAC_, this.fiscalSN, imgInfoFW.fwVersion, imgInfoFW.imgCRC32, downloadedSize) { braneLixVer = this.braneLixVer };
    }
    /// <param name="downloadAnswer">Полученные данные с Web сервера.</param>
    public Boolean addDownloadAnswer(ImgDownloadFW_Answer downloadAnswer, IFiscalStatusSet fiscalStatus, out Boolean downloadComplete)
    {
        // The checks run in order: SN, target present, version, image CRC, hex text shape, offset,
        // buffer, decode, block CRC. Each failure logs and returns false without changing
        // downloadedSize.
        downloadComplete = false;
        if (downloadAnswer == null) return false;
        // String.Compare treats two nulls as equal, so a null SN on both sides passes.
        if (String.Compare(this.fiscalSN, downloadAnswer.requestedDownload.fiscalSN) != 0)
        {
            LOG.WARN($"Ignore download. Failed SN check. ExpectedSN='{fiscalSN}' receivedSN='{downloadAnswer.requestedDownload.fiscalSN}'");
            return false;
        }
        if (this.imgInfoFW == null)
        {
            LOG.WARN("Ignore download. Empty imgInfoFW.");
            return false;
        }
        if (String.Compare(this.imgInfoFW.fwVersion, downloadAnswer.requestedDownload.fwVersion) != 0)
        {
            LOG.WARN($"Ignore download. Failed VERSION check. ExpectedVER='{this.imgInfoFW.fwVersion}' receivedVER='{downloadAnswer.requestedDownload.fwVersion}'");
            return false;
        }
        if (this.imgInfoFW.imgCRC32 != downloadAnswer.requestedDownload.imgCRC32)
        {
            LOG.WARN($"Ignore download. Failed FW image CRC check. ExpectedCRC={this.imgInfoFW.imgCRC32} receivedCRC={downloadAnswer.requestedDownload.imgCRC32}");
            return false;
        }
        int txtLen=0;
        // The hex text must be non-null, even in length and at least 16 characters long, which is
        // two characters per byte. For example, 32 characters give a 16-byte block.
        if (downloadAnswer.hexImgBlock != null && 16 <= (txtLen = downloadAnswer.hexImgBlock.Length) && (txtLen % 2) == 0) {}
        else
        {
            LOG.WARN($"Ignore download. Invalid data block. TxtLen={txtLen} Ver={this.imgInfoFW.fwVersion}");
            return false;
        }
        // The block must start exactly at downloadedSize and fit inside the image. For example,
        // with an image of 10000, an offset of 9990 and 40 characters (20 bytes), 9990+20=10010 >
        // 10000, so the block is rejected.
        if (   !FiscalCommon.IsValidImgSize(this.imgInfoFW.imgByteSize) 
            || downloadAnswer.requestedDownload.imgByteOffset < 0 || downloadAnswer.requestedDownload.imgByteOffset + (txtLen / 2) > this.imgInfoFW.imgByteSize
            || this.downloadedSize != downloadAnswer.requestedDownload.imgByteOffset)
        {
            LOG.WARN($"Ignore download. Failed offset Check. ImgSize={this.imgInfoFW.imgByteSize} OffsetInImage={downloadAnswer.requestedDownload.imgByteOffset} ByteBlockSize={txtLen / 2} DownloadedSize={this.downloadedSize} Ver={this.imgInfoFW.fwVersion}");
            return false;
        }
        // The buffer is allocated here if setFiscalInfoFW left it null.
        if (downloadedBytes == null) downloadedBytes = new byte[this.imgInfoFW.imgByteSize];
        if (downloadedBytes.Length != this.imgInfoFW.imgByteSize)
        {
            LOG.WARN($"Ignore download. Invalid buffer size={downloadedBytes.Length} imgSize={this.imgInfoFW.imgByteSize} Ver={this.imgInfoFW.fwVersion}");
            return false;
        }
        Int32 startOffset = Convert.ToInt32(downloadedSize);
        // Decodes the hex straight into the image buffer at the current end. The count of bytes
        // written must equal half the text length.
        Int32 bytesCopied = FiscalCommon.TxtHex2bytes(downloadAnswer.hexImgBlock, this.downloadedBytes, startOffset);
        // On rejection, any bytes already written stay in the buffer, but downloadedSize is not
        // advanced, so they are not counted.
        if (bytesCopied < 1 || bytesCopied != (txtLen / 2))
        {
            LOG.WARN($"Ignore download. Failed byte convert, newByteSize={bytesCopied} Ver={this.imgInfoFW.fwVersion}");
            return false;
        }
        Crc32Calculator crcAlg = new Crc32Calculator();
        // The block CRC covers only the bytes just written. It is compared with the CRC the server
        // sent for the block.
        UInt32 calcCRC=crcAlg.CalcCrc(downloadedBytes, startOffset, bytesCopied);
        if (calcCRC != downloadAnswer.imgBlockCRC32)
        {
            LOG.WARN($"Ignore download. Failed block CRC check calcCRC={calcCRC} receivedCRC={downloadAnswer.imgBlockCRC32} Ver={this.imgInfoFW.fwVersion}");
            return false;
        }
        this.downloadedSize += bytesCopied;
        // The whole-prefix CRC is recomputed from offset 0 each time, so its cost grows with the
        // amount downloaded.
        this.downloadedCRC32 = crcAlg.CalcCrc(downloadedBytes, 0, Convert.ToInt32(this.downloadedSize));
        if (downloadAnswer.requestedDownload != null) fiscalStatus.setDownloadedBytesImgFW(downloadAnswer.requestedDownload.fiscalMAC, downloadedSize);
        // The download is complete only when the size reaches imgByteSize and the whole-image CRC
        // matches.
        downloadComplete = this.downloadedSize == this.imgInfoFW.imgByteSize && this.downloadedCRC32==this.imgInfoFW.imgCRC32;
        LOG.INFO($"Downloaded {this.downloadedSize} of {this.imgInfoFW.imgByteSize} bytes.");
        // Because of the offset check above, the size cannot pass imgByteSize, so this fires when
        // the image is full but the CRC is wrong. Returning false makes the caller reset the
        // status.
        if( this.downloadedSize>this.imgInfoFW.imgByteSize || (this.downloadedSize == this.imgInfoFW.imgByteSize && this.downloadedCRC32 != this.imgInfoFW.imgCRC32))
        {
            LOG.WARN($"Failed CRC check of FW image.");
            return false;
        }
        // Set only on the transition to complete. getImgFWtoFlash consumes it once.
        if(!flashRequired && downloadComplete){
            LOG.INFO($"Download complete and Flash ImageFW is required. Ver={imgInfoFW.fwVersion}");
            flashRequired = true;
        }
        // The first non-empty license wins. Later answers do not overwrite it.
        if (!String.IsNullOrEmpty(downloadAnswer.activeSolrerexLicense) && String.IsNullOrEmpty(this.solrerexLicense_Setlic)) this.solrerexLicense_Setlic = downloadAnswer.activeSolrerexLicense;
        return true;
    }
    
    /// <summary>Сравнить введенные в строки, когда задана новое задание на обновление. </summary>
    public Int32 CompareTo(String fiscalSN_, ImgInfoFW imgInfoFW_)
    {
        // Returns 0 only when both the SN and the image info match. A null sorts before a non-null
        // value. addInfoFW uses this to skip identical info that would otherwise restart the
        // download.
        Int32 cmpr;
        // For example, this.fiscalSN="X" and fiscalSN_=null give 1-0=1.
        if (this.fiscalSN == null != (fiscalSN_ == null)) return Convert.ToInt32(this.fiscalSN != null) - Convert.ToInt32(fiscalSN_ != null);
        if (this.fiscalSN != null && (cmpr = this.fiscalSN.CompareTo(fiscalSN_)) != 0) return cmpr;
        if (this.imgInfoFW == null != (imgInfoFW_ == null)) return Convert.ToInt32(this.imgInfoFW != null) - Convert.ToInt32(imgInfoFW_ != null);
        if (this.imgInfoFW != null && (cmpr = this.imgInfoFW.CompareTo(imgInfoFW_)) != 0) return cmpr;
        return 0;
    }
    /// <summary>Сохранить состояние и значения для обновления ПО ФР.</summary>
    public void setFiscalInfoFW(String fiscalMAC_,  String fiscalSN_,  ImgInfoFW imgInfoFW_, String postApiDownloadFW_)
    {
        // Always restarts progress from zero. A null or invalid-size image leaves the status with
        // no target, so no requests are made.
        this.fiscalSN = fiscalSN_;
        if (imgInfoFW_ == null)
        {
            this.imgInfoFW = null;
            LOG.INFO($"Stop download FW. SN='{this.fiscalSN}' MAC='{fiscalMAC_}'");
        }
        else if (!FiscalCommon.IsValidImgSize(imgInfoFW_.imgByteSize))
        {
            this.imgInfoFW = null;
            LOG.WARN($"Invalid FW Image size={imgInfoFW_.imgByteSize}");
        }
        else this.imgInfoFW = imgInfoFW_;
        this.downloadedSize = 0;
        this.downloadedCRC32 = 0;
        this.downloadedBytes = null;
        this.flashRequired = false;
        this.postApiDownloadFW = postApiDownloadFW_;
        if (this.imgInfoFW != null && !FiscalCommon.IsEmpty(fiscalSN) && !FiscalCommon.IsEmpty(fiscalMAC_))
        {
            // The buffer is preallocated only when the image, SN and MAC are all present.
            // Otherwise addDownloadAnswer allocates it.
            downloadedBytes = new byte[this.imgInfoFW.imgByteSize];
            LOG.INFO($"Download FW. VER='{this.imgInfoFW.fwVersion}' SN='{fiscalSN}' MAC='{fiscalMAC_}'");
        }
    }
}
/// <summary>Статусы скачивания и Зашивания ПО ФР от веб-сервера.</summary>
public class FiscalDownloadStatuses {
    /// <summary>Для каждого ФР своя структура, т.к. качаем параллельно.</summary>
    private Dictionary<String, ImgDownloadStatus> mac2Download { get; set; }

    /// <summary>
    /// Creates one empty status per non-empty MAC. All of them share braneLixVer_.
    /// </summary>
    public FiscalDownloadStatuses(String[] fiscalMACs_, String braneLixVer_)
    {
        mac2Download = new Dictionary<string, ImgDownloadStatus>();
        init(fiscalMACs_, braneLixVer_);
    }

    /// <summary>
    /// Each non-null status is reset and reported as a failed upgrade. Exceptions are swallowed per
    /// entry, so one failure does not stop the rest.
    /// </summary>
    public void resetDownloads(IFiscalStatusSet fiscalStatusSet)
    {
        foreach (KeyValuePair<string, ImgDownloadStatus> inf in mac2Download)
        {
            try
            {
                if (inf.Value != null)
                {
                    inf.Value.reset();
                    fiscalStatusSet.endUpgradeFW(inf.Key, false, "Общая отмена обновлений FW");
                }
            }
            catch (Exception) { }
        }
    }
    /// <summary>Если FiscalMAC не найден, берем единственный имеющийся статус и перемещаем под правильный key.</summary>
    private ImgDownloadStatus requestDownloadStatus(String fiscalMAC_)
    {
        // An exact MAC match is returned directly. If there is no match and the map holds exactly
        // one entry, that entry is returned after FiscalCommon.ReplaceFiscalMAC gets the old key,
        // the new MAC and the map. With zero or several entries, the result is null.
        ImgDownloadStatus imgDownStat = null;
        if (mac2Download.TryGetValue(fiscalMAC_, out imgDownStat)) return imgDownStat;
        if (1 != mac2Download.Count) return null;
        KeyValuePair<String, ImgDownloadStatus> onlyOneInf = mac2Download.First();
        imgDownStat = onlyOneInf.Value;
        FiscalCommon.ReplaceFiscalMAC(onlyOneInf.Key, fiscalMAC_, mac2Download);
        return imgDownStat;
    }
    /// <summary>Сброс состояния сервера обновлений для ФР, без перезапуска. </summary>
    public Boolean resetDownload(String fiscalMAC_, IFiscalStatusSet fiscalStatusSet)
    {
        ImgDownloadStatus imgDownloadStatus = null;
        // Uses the single-entry fallback, so an unknown MAC can still cancel the only download.
        if (String.IsNullOrEmpty(fiscalMAC_) || (imgDownloadStatus = requestDownloadStatus(fiscalMAC_)) == null) return false;
        imgDownloadStatus.reset();
        fiscalStatusSet.endUpgradeFW(fiscalMAC_, false, "Отмена обновления FW");
        return true;
    }
    public Boolean addInfoFW(FiscalInfoFW fiscalInfoFW_)
    {
        try
        {
            ImgDownloadStatus imgDownloadStatus = null;
            if (fiscalInfoFW_ == null || fiscalInfoFW_.fiscalMAC == null 
                || (imgDownloadStatus = requestDownloadStatus(fiscalInfoFW_.fiscalMAC))== null) return false;
            // Identical SN and image info return false and leave the progress intact.
            if( 0 == imgDownloadStatus.CompareTo(fiscalInfoFW_.fiscalSN, fiscalInfoFW_.imgInfoFW)) return false;
            imgDownloadStatus.setFiscalInfoFW(fiscalInfoFW_.fiscalMAC, fiscalInfoFW_.fiscalSN, fiscalInfoFW_.imgInfoFW, fiscalInfoFW_.postApiDownloadFW);
            return true;
        }
        catch (Exception exc) { LOG.WARN($"Cannot add FiscalInfoFW: '{exc.Message}'"); }
        return false;
    }
    public FlashImgFW getImgFWtoFlash(String fiscalMAC_)
    {
        ImgDownloadStatus imgDownloadStatus = null;
        try
        {
            // Uses exact lookup only, with no single-entry fallback, unlike addInfoFW and
            // resetDownload.
            if (String.IsNullOrEmpty(fiscalMAC_) || !mac2Download.TryGetValue(fiscalMAC_, out imgDownloadStatus) || imgDownloadStatus == null) return null;
            return imgDownloadStatus.getImgFWtoFlash(fiscalMAC_);
        }
        catch (Exception) { }
        return null;
    }
    /// <summary>Получить ссылку на состояние (объект) обновления по MAC ФР. Может потребоваться для получения BLOB обновления из памяти.</summary>
    public ImgDownloadStatus getImgDownloadStatus(String fiscalMAC_)
    {
        ImgDownloadStatus imgDownloadStatus = null;
        if (String.IsNullOrEmpty(fiscalMAC_) || !mac2Download.TryGetValue(fiscalMAC_, out imgDownloadStatus)) return null;
        return imgDownloadStatus;
    }
    public ImgDownloadFW_Req getDownloadReq(out String postApiDownloadFW_)
    {
        postApiDownloadFW_ = null;
        ImgDownloadFW_Req downloadReq = null;
        // The first status in enumeration order that still needs bytes wins. It keeps being chosen
        // until it finishes, is reset or is given a new target, so downloads proceed one after
        // another.
        foreach (KeyValuePair<String, ImgDownloadStatus> inf in mac2Download)
        {
            if (inf.Value == null) continue;
            if ((downloadReq=inf.Value.getDownloadReq(inf.Key)) != null)
            {
                // The caller gets the post API address of the same status that produced the
                // request.
                postApiDownloadFW_ = inf.Value.postApiDownloadFW;
                return downloadReq;
            }
        }
        return null;
    }
    /// <param name="downloadAnswer">Полученные данные с Web сервера.</param>
    public Boolean addDownloadAnswer(ImgDownloadFW_Answer downloadAnswer, IFiscalStatusSet fiscalStatus, out Boolean downloadComplete)
    {
        downloadComplete = false;
        // The answer must carry the request it replies to, because routing is by that request's
        // MAC. There is no single-entry fallback here.
        if (downloadAnswer == null || downloadAnswer.requestedDownload == null || String.IsNullOrEmpty(downloadAnswer.requestedDownload.fiscalMAC)) return false;
        String fiscalMAC_ = downloadAnswer.requestedDownload.fiscalMAC;
        ImgDownloadStatus imgDownloadStatus = null;
       
        if (!mac2Download.TryGetValue(fiscalMAC_, out imgDownloadStatus) || imgDownloadStatus == null)
        {
            LOG.WARN($"Ignore download. Not found fiscalMAC: '{fiscalMAC_}'");
            return false;
        }
        // An empty block is treated as an abort by the server. The status is reset and the upgrade
        // ended as failed, yet the method returns true with downloadComplete false.
        if (String.IsNullOrEmpty(downloadAnswer.hexImgBlock))
        {
            imgDownloadStatus.reset();
            LOG.WARN($"Download FW aborted by getting empty data block.");
            fiscalStatus.endUpgradeFW(downloadAnswer.getFiscalMAC(), false, "Ошибка загрузки FW с Web, получен пустой блок данных.");
        }
        else if (!imgDownloadStatus.addDownloadAnswer(downloadAnswer, fiscalStatus, out downloadComplete))
        {
            // Any rejected block discards all progress and the target. No further requests are
            // built until addInfoFW supplies info again.
            imgDownloadStatus.reset();
            LOG.WARN($"Download FW aborted.");
            return false;
        }
        return true;
    }
    /// <summary>Добавить и удалить при инициализации веб-сервера. </summary>
    private void init(String[] fiscalMACs_, String braneLixVer_)
    {
        //== Удалить не используемые статусы. ==
        foreach (KeyValuePair<String, ImgDownloadStatus> imgDownStat in mac2Download)
        {
            if (!fiscalMACs_.Contains(imgDownStat.Key)) mac2Download.Remove(imgDownStat.Key);
        }
        //== Добавить если нет. ==
        foreach (String inMac in fiscalMACs_)
        {
            // Empty and null MACs are skipped. A MAC repeated in the array is added only once.
            if (inMac != null && 0 < inMac.Length && !mac2Download.ContainsKey(inMac)) mac2Download.Add(inMac, new ImgDownloadStatus(braneLixVer_));
        }
    }
}
/// <summary>
/// Read-only carrier of a finished image for flashing. downloadedBytes holds the copy made in
/// getImgFWtoFlash.
/// </summary>
public class FlashImgFW
{
    public readonly String fiscalMac;
    public readonly String fiscalSN;
    public readonly String fwVersion;
    public readonly UInt32 imgCRC32;
    public readonly byte[] downloadedBytes;
    public readonly String solrerexLicense_Setlic = null;
    public FlashImgFW(String fiscalMac_, String fiscalSN_, String fwVersion_, UInt32 imgCRC32_, byte[] downloadedBytes_, String solrerexLicense_Setlic_)
    {
        fiscalMac = fiscalMac_;
        fiscalSN = fiscalSN_;
        fwVersion = fwVersion_;
        imgCRC32 = imgCRC32_;
        downloadedBytes = downloadedBytes_;
        solrerexLicense_Setlic = solrerexLicense_Setlic_;
    }
    public String getTxtCRC32()
    {
        // X8 gives eight upper-case hex digits, zero-padded. For example, 0x1A2B becomes
        // "00001A2B".
        return imgCRC32.ToString("X8");
    }
}

/// <summary>
/// A text entry stamped with the local time when it is constructed.
/// </summary>
public class TxtRecord { 
    public enum RecType { REGULAR = 0, SUCCESS = 1, ERR = -1 }
    public readonly String txt;
    public readonly RecType recType;
    public readonly DateTime recTime;
    public TxtRecord(String txt_, RecType type_) { txt = txt_; recType = type_; recTime = DateTime.Now; }
    /// <summary>
    /// Orders by type first, then by text. Enum CompareTo compares the underlying values, so
    /// ERR(-1) &lt; REGULAR(0) &lt; SUCCESS(1).
    /// </summary>
    public Int32 cmpObj(TxtRecord.RecType type_, String  txt_) {  Int32 cmpType=recType.CompareTo(type_);   if( cmpType == 0) return String.Compare(txt, txt_);   return cmpType; }
}
}
