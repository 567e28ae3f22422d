/*
 * Runs the web thread, the status service and a worker against a loopback HTTP server that plays
 * the cloud and a fake register port. The cases are a status report offering newer firmware, a
 * download that fails on a bad block CRC or an unreachable server, a flash whose final CRC does
 * not match, and licences that the firmware version may refuse. Most downloads are driven by
 * calling downloadBlock directly until it returns false, so no web thread timing is involved.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using braneLix;
using selteVan;
using Xunit;

namespace BraneLix.Tests;

public class CloudTests
{
    /// <summary>The cloud on loopback: each POST body goes to answer, whose text is sent back.</summary>
    sealed class FakeCloud : IDisposable
    {
        readonly HttpListener listener = new();
        public readonly List<string> Posts = new();
        public readonly SolrerexHttpClientCfg Cfg;

        public FakeCloud(Func<string, string, string> answer)
        {
            int port = Net.FreePort();
            // An empty https address leaves only the http one, and the two API paths are the ones
            // the client posts to.
            Cfg = new SolrerexHttpClientCfg { baseAddressHttp = $"http://127.0.0.1:{port}", baseAddressHttps = "", postApi = "/info", postApiDownloadFW = "/fw" };
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // Serves requests one at a time until Dispose closes the listener, which makes
            // GetContext throw and ends the loop.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext ctx = listener.GetContext();
                        using var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8);
                        string body = reader.ReadToEnd();
                        // Locked because the test thread reads the list while this thread adds to
                        // it.
                        lock (Posts)
                            Posts.Add(body);
                        byte[] bytes = Encoding.UTF8.GetBytes(answer(ctx.Request.RawUrl, body));
                        ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        ctx.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() => listener.Close();
    }

    static FiscalWorker Worker(FakeFiscalPort port, SolrerexHttpClientCfg cfg, out FiscalStatusService statusService)
    {
        // Each worker gets a free socket port and the fake port's MAC, and the status service
        // knows only this worker.
        var worker = new FiscalWorker(new SocketPort2Fiscal(Net.FreePort(), 1, port.Mac), new FiscalComPortNames(), new FiscalComFlashTime(), port);
        statusService = new FiscalStatusService();
        statusService.setWorkers([worker], cfg);
        worker.statusService = statusService;
        return worker;
    }

    [Fact]
    public void StatusReportMarksTheAvailableFirmware()
    {
        // The cloud offers 1.2.23 while the fake register reports 1.2.22.
        string answer = JsonSerializer.Serialize(new BraneLixRestAnswer { infoForUser = "ok", availableImgInfoFW = new ImgInfoFW("1.2.23", 1000, 1) });
        using var cloud = new FakeCloud((url, body) => answer);
        var port = new FakeFiscalPort();
        FiscalWorker worker = Worker(port, cloud.Cfg, out FiscalStatusService statusService);
        var webThread = new BraneLixWebThread(new BraneLixRestClient(cloud.Cfg), statusService);
        worker.webThread = webThread;
        string? menuText = null;
        worker.setFiscalInfo = (mac, txt, queue) => menuText = txt;
        webThread.Start();
        worker.Start();
        try
        {
            // Waits until the menu text ends with the serial and the installed version, preceded
            // by the mark for newer firmware.
            Assert.True(Net.WaitFor(() => menuText?.EndsWith($"SN:{port.Serial} *1.2.22") == true), menuText);
            Assert.Contains($"\"sn\":\"{port.Serial}\"", cloud.Posts[0]);
            Assert.Equal("1.2.23", statusService.getAvailableInfoFW(port.Mac, out string installed).imgInfoFW.fwVersion);
            Assert.Equal("1.2.22", installed);
        }
        finally
        {
            // All stop flags first, then the joins.
            worker.Stop();
            webThread.Stop();
            worker.Join();
            webThread.Join();
        }
    }

    /// <summary>The cloud's blocks of image, 16 bytes each; the block at refusedOffset comes with a wrong CRC.</summary>
    static FakeCloud ImageCloud(byte[] image, List<long> offsets, long refusedOffset = -1) => new((url, body) =>
    {
        var req = JsonSerializer.Deserialize<ImgDownloadFW_Req>(body)!;
        offsets.Add(req.imgByteOffset);
        // Blocks are 16 bytes except the last one, so a 40-byte image is served at offsets 0, 16
        // and 32 with 16, 16 and 8 bytes.
        int len = Math.Min(16, image.Length - (int)req.imgByteOffset);
        uint blockCrc = new Crc32Calculator().CalcCrc(image, (int)req.imgByteOffset, len);
        // Inverting the CRC with ~ makes every bit of the refused block's checksum wrong.
        return new ImgDownloadFW_Answer(req) { imgBlockCRC32 = req.imgByteOffset == refusedOffset ? ~blockCrc : blockCrc, hexImgBlock = FiscalCommon.TxtHexFromBytes(image, (int)req.imgByteOffset, len) }.toJSON();
    });

    [Fact]
    public void RefusedBlockFailsTheUpgradeAndItStartsAgainFromZero()
    {
        byte[] image = Enumerable.Range(0, 40).Select(i => (byte)i).ToArray();
        var offsets = new List<long>();
        using var cloud = ImageCloud(image, offsets, 16);
        var port = new FakeFiscalPort();
        FiscalWorker worker = Worker(port, cloud.Cfg, out FiscalStatusService statusService);
        worker.status.setFiscalSN(port.Serial, "1.2.22");
        var fw = new FiscalInfoFW(port.Mac, port.Serial, new ImgInfoFW("1.2.23", image.Length, new Crc32Calculator().CalcCrc(image, 0, image.Length)), "/fw");
        Assert.True(statusService.startUpgradeFW(fw));
        var webThread = new BraneLixWebThread(new BraneLixRestClient(cloud.Cfg), statusService);
        // Offset 0 is accepted. Offset 16 arrives with a bad CRC, which ends the upgrade and
        // resets the download. The next call then finds no request and returns false.
        while (webThread.downloadBlock()) { }
        Assert.Equal([0L, 16L], offsets);
        Assert.Equal(StatusUpgradeFW.FAILED, statusService.getStatusUpgradeFW(port.Mac, out _));
        Assert.Contains("блок отклонён", statusService.getTxtRecordsUpradeFW(port.Mac).Last().txt);

        // "Обновить" for the same image starts again from offset 0.
        Assert.True(statusService.startUpgradeFW(fw));
        // One block is enough to show that the new download begins at offset 0.
        webThread.downloadBlock();
        Assert.Equal([0L, 16L, 0L], offsets);
    }

    [Fact]
    public void UnreachableCloudEndsTheUpgradeAsFailed()
    {
        // Nothing listens on the free port, so the post throws and downloadBlock takes its
        // exception branch.
        var cfg = new SolrerexHttpClientCfg { baseAddressHttp = $"http://127.0.0.1:{Net.FreePort()}", baseAddressHttps = "" };
        var port = new FakeFiscalPort();
        FiscalWorker worker = Worker(port, cfg, out FiscalStatusService statusService);
        worker.status.setFiscalSN(port.Serial, "1.2.22");
        statusService.startUpgradeFW(new FiscalInfoFW(port.Mac, port.Serial, new ImgInfoFW("1.2.23", 40, 1), "/fw"));
        Assert.True(worker.status.UpdateFW);
        Assert.True(new BraneLixWebThread(new BraneLixRestClient(cfg), statusService).downloadBlock());
        Assert.Equal(StatusUpgradeFW.FAILED, statusService.getStatusUpgradeFW(port.Mac, out _));
        // endUpgradeFW, reached through the status service, clears UpdateFW again.
        Assert.False(worker.status.UpdateFW);
        Assert.Contains("Ошибка загрузки FW 1.2.23", statusService.getTxtRecordsUpradeFW(port.Mac).Last().txt);
    }

    [Fact]
    public void DownloadedImageFailsToFlashOnWrongCrcInMode4AndCanBeTriedAgain()
    {
        // 300 zero bytes download as 19 blocks: 18 of 16 bytes and one of 12.
        byte[] image = new byte[300];
        uint crc = new Crc32Calculator().CalcCrc(image, 0, image.Length);
        using var cloud = ImageCloud(image, new List<long>());
        var port = new FakeFiscalPort();
        // The register's MODE 4 answer reports a CRC that differs from the image's in its lowest
        // bit.
        port.Answer = cmd => cmd.StartsWith("<FLASH MODE='4'")
            ? $"<OK FLASH='0x01' LENGTH='300' MARK='DEADBEEF' CRC32='{crc ^ 1:X8}'/>" : port.Default(cmd);
        FiscalWorker worker = Worker(port, cloud.Cfg, out FiscalStatusService statusService);
        worker.status.setFiscalSN(port.Serial, "1.2.22");
        var fw = new FiscalInfoFW(port.Mac, port.Serial, new ImgInfoFW("1.2.23", image.Length, crc), "/fw");
        Assert.True(statusService.startUpgradeFW(fw));
        var webThread = new BraneLixWebThread(new BraneLixRestClient(cloud.Cfg), statusService);
        // The whole image is downloaded before the worker starts, so the worker meets a finished
        // download.
        while (webThread.downloadBlock()) { }
        worker.Start();
        try
        {
            Assert.True(Net.WaitFor(() => statusService.getStatusUpgradeFW(port.Mac, out _) == StatusUpgradeFW.FAILED));
            Assert.Single(statusService.getTxtRecordsUpradeFW(port.Mac), r => r.recType == TxtRecord.RecType.ERR);
            lock (port.Commands)
            {
                // The port stays open, and the command DEVICE JOB='6' is never sent.
                Assert.Equal(2, port.Commands.Count(c => c.StartsWith("<FLASH MODE='2'")));
                Assert.DoesNotContain("<DEVICE JOB='6'/>", port.Commands);
            }
            Assert.True(port.isOpened());
            // "Обновить" for the same image is taken again.
            Assert.True(Net.WaitFor(() => statusService.startUpgradeFW(fw)));
        }
        finally
        {
            worker.Stop();
            worker.Join();
        }
    }

    [Fact]
    public void LicenceFromTheCloudIsSetOnlyWhereTheFirmwareTakesIt()
    {
        var port = new FakeFiscalPort();
        // No cloud is needed, because the answers are handed to setBraneLixRest directly.
        FiscalWorker worker = Worker(port, new SolrerexHttpClientCfg(), out FiscalStatusService statusService);
        string? menuText = null;
        int rounds = 0;
        worker.setFiscalInfo = (mac, txt, queue) => { menuText = txt; rounds++; };
        worker.Start();
        try
        {
            Assert.True(Net.WaitFor(() => !string.IsNullOrEmpty(menuText)));
            statusService.setBraneLixRest(port.Serial, port.Mac, new BraneLixRestAnswer { activeSolrerexLicense = "<SETLIC DATA='test'/>" });
            Assert.True(Net.WaitFor(() => { lock (port.Commands) return port.Commands.Contains("<SETLIC DATA='test'/>"); }));

            // Under firmware 1.2.21 the licence must not be sent.
            worker.status.setFiscalSN(port.Serial, "1.2.21");
            statusService.setBraneLixRest(port.Serial, port.Mac, new BraneLixRestAnswer { activeSolrerexLicense = "<SETLIC DATA='old'/>" });
            int seen = rounds;
            // Waiting two more rounds of setFiscalInfo makes sure the worker made at least one
            // full pass with the new licence.
            Assert.True(Net.WaitFor(() => rounds > seen + 1));
            // A licence still waiting in the status would now be set.
            worker.status.setFiscalSN(port.Serial, "1.2.22");
            seen = rounds;
            Assert.True(Net.WaitFor(() => rounds > seen + 1));
            lock (port.Commands)
                Assert.DoesNotContain("<SETLIC DATA='old'/>", port.Commands);
        }
        finally
        {
            worker.Stop();
            worker.Join();
        }
    }
}
