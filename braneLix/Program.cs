/*
 * Loads the configuration, builds one FiscalWorker per configured register and starts them
 * together with the tray, the web thread and the three operator threads. The main thread then
 * wakes every second to serve the tray's register search and to compare a fresh read of the
 * configuration with the running one. On a difference it stops everything, rebuilds the workers
 * and starts again. StopWorkers and StartWorkers share static state (the web thread, the operator
 * threads and their stop flag), so each stop must come before the next start.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Json;
using selteVan;

namespace braneLix;

/// <summary>
/// Starts the tray, one worker per configured register, and reloads them when BraneLix.cfg
/// changes, until the menu's "Выход".
/// </summary>
public static class Program
{
    [DllImport("kernel32.dll")]
    public static extern IntPtr GetConsoleWindow();
    [DllImport("user32.dll")]
    public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
    [DllImport("shell32.dll", CharSet = CharSet.Auto)]
    public static extern int ExtractIconEx(string lpszFile, int nIconIndex, IntPtr[]? phiconLarge, IntPtr[]? phiconSmall, int nIcons);
    [DllImport("user32.dll")]
    public static extern bool DestroyIcon(IntPtr hIcon);

    public static string GetAppVersion() => Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "";
    public static string GetAppArch() => Environment.Is64BitProcess ? "x64" : "x86";
    public static string GetAppInfo() => $"BraneLix {GetAppVersion()} {GetAppArch()}";

    /// <summary>
    /// Static, so all workers share one flash timing object and it survives reloads.
    /// </summary>
    static readonly FiscalComFlashTime fiscalComFlashTime = new();
    /// <summary>
    /// Each StartWorkers replaces this flag, so the stop set for the previous workers does not stop
    /// the new operator threads.
    /// </summary>
    static StopRequired fdoStop = new();
    static FdoBasicThread<ConcurentNotifyFDO>[] fdoThreads = [];
    static BraneLixWebThread? webThread;

    public static void Main()
    {
        ManualResetEvent exitRequired = new(false);
        // Null means the file could not be read; the tray is told so and defaults run instead.
        BraneLixCfg? loaded = LoadCfg();
        BraneLixCfg cfg = loaded ?? new BraneLixCfg();
        LOG.minLogLevel = cfg.minLogLevel;
        LOG.INFO($"Start {GetAppInfo()} cfg='{BraneLixCfg.GetFullPathBraneLixCfg()}'");

        FiscalStatusService statusService = new();
        FiscalWorker[] workers = CreateWorkers(cfg, statusService);
        // Declared before it is built so the exit handler can capture it.
        BraneLixTray? tray = null;
        // "Выход" runs on the tray's thread, which owns the tray icon and so disposes it.
        tray = new(cfg.fiscals ?? [], new AtomicBool(loaded != null), cfg.httpClientCfg,
            (sender, e) => { tray?.Dispose(); exitRequired.Set(); }, statusService, statusService);
        StartWorkers(workers, tray, cfg, statusService);

        while (!exitRequired.WaitOne(1000))
        {
            if (tray.isSearchSolrerex())
            {
                string? portName = FiscalWorker.FindNewFiscal(cfg, new FiscalSerialPortImpl(), out string? mac);
                tray.addFoundFiscal(portName, mac, cfg);
            }
            BraneLixCfg? newCfg = LoadCfg();
            // An unreadable file keeps the running configuration, and an equal one changes
            // nothing.
            if (newCfg == null || 0 == BraneLixCfg.Compare(cfg, newCfg))
                continue;
            LOG.INFO("BraneLix.cfg changed, reload.");
            // The old workers are stopped and joined before new ones are made and setWorkers
            // replaces the download tracker.
            StopWorkers(workers, statusService);
            cfg = newCfg;
            LOG.minLogLevel = cfg.minLogLevel;
            workers = CreateWorkers(cfg, statusService);
            tray.updateTray(cfg.fiscals ?? [], new AtomicBool(true), cfg.httpClientCfg);
            StartWorkers(workers, tray, cfg, statusService);
        }
        LOG.INFO("Exit.");
        StopWorkers(workers, statusService);
        LOG.Flush();
        // Ends the process even if a thread outlived its join timeout.
        Environment.Exit(0);
    }

    /// <summary>
    /// BraneLix.cfg, validated and saved again when validation changed it; a missing file is an
    /// empty configuration, an unreadable one gives null.
    /// </summary>
    public static BraneLixCfg? LoadCfg()
    {
        string fpath = BraneLixCfg.GetFullPathBraneLixCfg();
        try
        {
            if (!File.Exists(fpath))
                return new BraneLixCfg();
            BraneLixCfg cfg = JsonSerializer.Deserialize<BraneLixCfg>(File.ReadAllText(fpath)) ?? new BraneLixCfg();
            // validateCfg returns true when it changed the data, so the file is rewritten only
            // then.
            if (cfg.validateCfg())
                cfg.SerializeToFile(fpath);
            return cfg;
        }
        catch (Exception e)
        {
            // Any read or JSON error ends here, and Main then keeps the configuration it already
            // had.
            LOG.ERR($"Cannot load '{fpath}': '{e.Message}'");
        }
        return null;
    }

    static FiscalWorker[] CreateWorkers(BraneLixCfg cfg, FiscalStatusService statusService)
    {
        // Every worker shares the same port list from the configuration.
        FiscalWorker[] workers = (cfg.fiscals ?? []).Select(fiscal =>
            new FiscalWorker(fiscal, cfg.fiscalComPorts, fiscalComFlashTime, new FiscalSerialPortImpl())).ToArray();
        statusService.setWorkers(workers, cfg.httpClientCfg);
        return workers;
    }

    /// <summary>
    /// The workers, the cloud's thread, and one thread per operator kind over all registers'
    /// notices.
    /// </summary>
    static void StartWorkers(FiscalWorker[] workers, BraneLixTray tray, BraneLixCfg cfg, FiscalStatusService statusService)
    {
        webThread = new BraneLixWebThread(new BraneLixRestClient(cfg.httpClientCfg), statusService);
        webThread.Start();
        foreach (FiscalWorker worker in workers)
        {
            // Set before Start so the worker's thread sees them from its first pass.
            worker.setFiscalInfo = tray.setFiscalInfo;
            worker.webThread = webThread;
            worker.statusService = statusService;
            worker.Start();
        }
        fdoStop = new StopRequired();
        // Each operator thread takes the notices of its kind from every worker, in worker order.
        fdoThreads =
        [
            new(ref fdoStop, workers.Select(w => w.notifyOFD).ToArray(), "OFD", FiscalCommon.Signature_OFD),
            new(ref fdoStop, workers.Select(w => w.notifyOISM).ToArray(), "OISM", FiscalCommon.Signature_OISM),
            new(ref fdoStop, workers.Select(w => w.notifyOKP).ToArray(), "OKP", FiscalCommon.Signature_OKP),
        ];
        foreach (var fdoThread in fdoThreads)
            fdoThread.startThread();
    }

    static void StopWorkers(FiscalWorker[] workers, FiscalStatusService statusService)
    {
        FiscalDownloadStatuses downloads = statusService.downloadStatuses;
        // Pending downloads are reset first, while the web thread is still running.
        lock (downloads)
            downloads.resetDownloads(statusService);
        // Every stop flag is set before any join, so the threads wind down together rather than
        // one after another.
        fdoStop.setStopRequired();
        webThread?.Stop();
        foreach (FiscalWorker worker in workers)
            worker.Stop();
        foreach (FiscalWorker worker in workers)
            worker.Join();
        foreach (var fdoThread in fdoThreads)
            fdoThread.joinThread();
        webThread?.Join();
    }
}
