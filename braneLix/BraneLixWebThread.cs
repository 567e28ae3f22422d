using System.Collections.Concurrent;
using selteVan;

namespace braneLix;

/// <summary>
/// The cloud account's thread: posts the registers' status reports and downloads, block by
/// block, the firmware images that "Обновить" asked for.
/// </summary>
public class BraneLixWebThread(BraneLixRestClient restClient, FiscalStatusService statusService)
{
    readonly ConcurrentQueue<SolrerexWebInfo> webInfos = new();
    readonly StopRequired stopRequired = new();
    Thread? thread;

    public void queueWebInfo(SolrerexWebInfo webInfo) => webInfos.Enqueue(webInfo);

    public void Start()
    {
        thread = new Thread(() =>
        {
            while (!stopRequired.isStopRequired())
                if (!postNextWebInfo() & !downloadBlock())
                    Thread.Sleep(200);
        }) { IsBackground = true, Name = "Web" };
        thread.Start();
    }

    public void Stop() => stopRequired.setStopRequired();

    public void Join() => thread?.Join(35000);

    /// <summary>The answer is kept for the register: available FW, user info, licence.</summary>
    bool postNextWebInfo()
    {
        if (!webInfos.TryDequeue(out SolrerexWebInfo? webInfo))
            return false;
        try
        {
            BraneLixRestAnswer? answer = restClient.postWebInfo(webInfo);
            if (answer != null)
                statusService.setBraneLixRest(webInfo.sn, webInfo.macAddr, answer);
        }
        catch (Exception e)
        {
            LOG.WARN($"Web info SN{webInfo.sn}: '{e.GetBaseException().Message}'");
        }
        return true;
    }

    /// <summary>
    /// One block of a requested image; a refused block or a download the cloud cannot serve ends
    /// the upgrade as failed with its message.
    /// </summary>
    public bool downloadBlock()
    {
        FiscalDownloadStatuses downloads = statusService.downloadStatuses;
        ImgDownloadFW_Req? downloadReq;
        string postApiDownloadFW;
        lock (downloads)
            downloadReq = downloads.getDownloadReq(out postApiDownloadFW);
        if (downloadReq == null)
            return false;
        string failure;
        try
        {
            ImgDownloadFW_Answer? answer = restClient.postDownloadFW(downloadReq, postApiDownloadFW);
            lock (downloads)
                if (answer != null && downloads.addDownloadAnswer(answer, statusService, out _))
                    return true;
            failure = $"Ошибка загрузки FW {downloadReq.fwVersion} с Web: блок отклонён.";
        }
        catch (Exception e)
        {
            failure = $"Ошибка загрузки FW {downloadReq.fwVersion} с Web: {e.GetBaseException().Message}";
        }
        LOG.WARN(failure);
        statusService.endUpgradeFW(downloadReq.fiscalMAC, false, failure);
        lock (downloads)
            downloads.resetDownload(downloadReq.fiscalMAC, statusService);
        return true;
    }
}
