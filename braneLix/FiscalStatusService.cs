/*
 * Looks up each register by MAC among the FiscalWorker array that setWorkers installed, and
 * answers through that worker's status. An unknown MAC gets false, 0, an empty array, NONE or null
 * rather than an error. setWorkers also replaces the download tracker that BraneLixWebThread and
 * Program.StopWorkers lock. Starting an upgrade from the menu first queues the image in that
 * tracker, then starts the register's own progress record. endUpgradeFW, called by the web thread
 * when a block fails, closes that record and clears UpdateFW.
 */
using selteVan;

namespace braneLix;

/// <summary>
/// The registers' state for the tray, the info window and the download: every call goes to the
/// FiscalThreadStatus of the worker that serves the register with that MAC.
/// </summary>
public class FiscalStatusService : IFiscalStatusGet, IFiscalStatusSet, ISolrerexUpgrade
{
    /// <summary>
    /// Only setWorkers replaces this array, as a whole. Lookups take the first worker whose MAC
    /// matches.
    /// </summary>
    FiscalWorker[] workers = [];
    SolrerexHttpClientCfg httpClientCfg = new();
    /// <summary>
    /// setWorkers recreates this tracker, so each user copies the reference into a local, then
    /// locks and works on that same object.
    /// </summary>
    public FiscalDownloadStatuses downloadStatuses { get; private set; } = new([], FiscalCmd.BRANELIX_VER);

    /// <summary>The workers of a newly loaded configuration take over.</summary>
    public void setWorkers(FiscalWorker[] workers_, SolrerexHttpClientCfg httpClientCfg_)
    {
        // The new tracker knows only the new workers' MACs. Downloads held by the old one can no
        // longer be reached through this service.
        downloadStatuses = new(workers_.Select(w => w.status.FiscalMac).ToArray(), FiscalCmd.BRANELIX_VER);
        httpClientCfg = httpClientCfg_;
        workers = workers_;
    }

    FiscalWorker? worker(string fiscalMac) => workers.FirstOrDefault(w => w.status.FiscalMac == fiscalMac);
    FiscalThreadStatus? status(string fiscalMac) => worker(fiscalMac)?.status;

    public BraneLixRestAnswer getBraneLixRest(string fiscalMac) => status(fiscalMac)?.CurrBraneLixRestAnswer!;
    public int getCountTxtRecordsUpradeFW(string fiscalMac) => status(fiscalMac)?.getCountTxtRecordsUpradeFW() ?? 0;
    public TxtRecord[] getTxtRecordsUpradeFW(string fiscalMac, int startInx = 0) => status(fiscalMac)?.getTxtRecordsUpradeFW(startInx) ?? [];
    public StatusUpgradeFW getStatusUpgradeFW(string fiscalMac, out int persentProgress)
    {
        persentProgress = 0;
        // The out value must be set even when the MAC is unknown, so it starts at 0.
        return status(fiscalMac)?.getStatusUpgradeFW(out persentProgress) ?? StatusUpgradeFW.NONE;
    }
    public bool isFlashingFW(string fiscalMac)
        => worker(fiscalMac) is { } w && w.status.isFlashingFW(w.serialPort.getPortName());
    public FiscalInfoFW getAvailableInfoFW(string fiscalMac, out string currfiscalFW)
    {
        FiscalThreadStatus? st = status(fiscalMac);
        FiscalSnFW? snFW = st?.getFiscalSN();
        currfiscalFW = snFW?.fiscalFW!;
        ImgInfoFW? available = st?.CurrBraneLixRestAnswer?.availableImgInfoFW;
        // Null when the cloud's last answer offered no image. The current download path is
        // attached so the later download posts to it.
        return available == null ? null! : new FiscalInfoFW(fiscalMac, snFW?.fiscalSN!, available, httpClientCfg.postApiDownloadFW);
    }
    public string[] getConnectedFiscalSNs()
        => workers.Select(w => w.status.getFiscalSN()?.fiscalSN).Where(sn => !string.IsNullOrEmpty(sn)).ToArray()!;

    /// <summary>
    /// fiscalSN is used only to name the licence. For an unknown MAC the answer is dropped and
    /// false returned.
    /// </summary>
    public bool setBraneLixRest(string fiscalSN, string fiscalMac, BraneLixRestAnswer newVal)
    {
        if (status(fiscalMac) is not { } st)
            return false;
        st.CurrBraneLixRestAnswer = newVal;
        // A licence the account holds for this register is handed on; the worker sets it.
        if (!string.IsNullOrEmpty(newVal?.activeSolrerexLicense))
            st.pushSolrerexLicense(new NewSolrerexLicense { solrerexSN = fiscalSN, activeSolrerexLicense = newVal!.activeSolrerexLicense });
        return true;
    }
    public bool startUpgradeFW(string fiscalMac, ImgInfoFW imgInfoFW, string postApiDownloadFW_)
    {
        if (status(fiscalMac) is not { } st)
            return false;
        // UpdateFW is raised before the register's tracker starts; endUpgradeFW lowers it again.
        st.UpdateFW = true;
        return st.startUpgradeFW(imgInfoFW, postApiDownloadFW_);
    }
    public bool endUpgradeFW(string fiscalMac, bool upgradeResult, string endTxtMsg_)
    {
        if (status(fiscalMac) is not { } st)
            return false;
        st.UpdateFW = false;
        return st.endUpgradeFW(upgradeResult, endTxtMsg_);
    }
    public bool setDownloadedBytesImgFW(string fiscalMac, long downloadedSize_)
        => status(fiscalMac)?.setDownloadedBytesImgFW((int)downloadedSize_) == true;
    public bool setFlashingBytesImgFW(string fiscalMac, long flashingSize_)
        => status(fiscalMac)?.setFlashingBytesImgFW((int)flashingSize_) == true;

    /// <summary>"Обновить": the download of the image is queued and its tracker started.</summary>
    public bool startUpgradeFW(FiscalInfoFW fiscalInfoFW2Upgrade)
    {
        FiscalDownloadStatuses downloads = downloadStatuses;
        lock (downloads)
        {
            // When the download tracker refuses the image, the register's status is left
            // untouched.
            if (!downloads.addInfoFW(fiscalInfoFW2Upgrade))
                return false;
        }
        return startUpgradeFW(fiscalInfoFW2Upgrade.fiscalMAC, fiscalInfoFW2Upgrade.imgInfoFW, fiscalInfoFW2Upgrade.postApiDownloadFW);
    }
}
