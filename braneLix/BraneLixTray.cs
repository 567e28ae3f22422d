/*
 * Runs the program's Windows tray icon on its own STA thread with a message loop. The menu lets
 * the user show or hide the console, open the data folder, view a device's info, send logs, search
 * for a device, and copy a port from the SolrerexDkkt config into BraneLix.cfg. Menu clicks and
 * the mouse handler run on that tray thread. The public methods updateTray, setFiscalInfo,
 * addFoundFiscal and getExeCmdPack reach the UI through Invoke or through the shared menu model. A
 * CfgStatus flag connects the Find item with whatever polls isSearchSolrerex and isAddSolrerex.
 */
using System;
using System.IO;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.Versioning;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using selteVan;
using braneLix.Tray;

namespace braneLix
{
    [SupportedOSPlatform("windows7.0")]
    public class BraneLixTray : IDisposable, IFiscalCmdPack
    {
        private Icon? trayIcon;
        /// <summary>
        /// This field is static, so it is shared by every instance. Dispose on any instance
        /// disposes the icon and sets this field back to null.
        /// </summary>
        public static NotifyIcon? notificationIcon = null;
        ToolStripItemClickedEventHandler? menuEventHandler = null;
        private readonly BraneLixTrayMenu solrerexTrayMenu;
        /// <summary>
        /// This flag tracks the state the console was last asked to be in. A left click toggles it,
        /// so it must be kept in step with the real window.
        /// </summary>
        bool consolIsShown = true;
        private FiscalInfoForm? fiscalInfoForm = null;
        private SendLogForm? sendLogForm = null;
        /// <summary>
        /// Holds the find/add state. The Find menu item, the PIoT port write, addFoundFiscal and
        /// updateTray all move it, and TrayMouseClick reads it to label the Find item.
        /// </summary>
        private CfgStatus findAddStatus = new CfgStatus();
        const int SW_HIDE = 0x00;
        const int SW_SHOWNORMAL = 1;
        const int SW_SHOWMINIMIZED = 2;
        const int SW_SHOW = 5;
        const int SW_MINIMIZE = 6;
        const int SW_RESTORE = 9;
        const int NIM_ADD = 0;
        const int NIM_DELETE = 2;
        const int NIF_MESSAGE = 0x1;
        const int NIF_ICON = 0x2;
        const int NIF_TIP = 0x4;
        const int NIF_SHOWTIP = 0x80;
        const int NIF_INFO = 0x00000010;
        const int GWL_WNDPROC = -1;
        const int ICON_BIG = 1;
        const int ICON_SMALL = 0;
        const int ICON_SMALL2 = 2;

        // Путь к файлу конфигурации SolrerexDkkt.
        private const string SOLREREX_DKKT_CFG_PATH = "c:\\ProgramData\\.solrerex.id.data\\SolrerexDkkt.cfg";

        /// <summary>
        /// A three-state flag (none, finding, adding) that is read and written through Interlocked
        /// so the tray thread and other threads can share it.
        /// </summary>
        public class CfgStatus
        {
            public const int SOLREREX_NONE = 0;
            public const int SOLREREX_FINDING = 1;
            public const int SOLREREX_ADDING = 2;

            int val = 0;
            /// <summary>
            /// Copies val into a local through Interlocked.Exchange and returns that copy, so
            /// callers compare against one snapshot.
            /// </summary>
            public int atomicGet()
            {
                int rval = 0;
                Interlocked.Exchange(ref rval, val);

                return rval;
            }

            public void reset()
            {
                Interlocked.Exchange(ref val, SOLREREX_NONE);
            }

            public void atomicSetFinding()
            {
                Interlocked.Exchange(ref val, SOLREREX_FINDING);
            }

            public void atomicSetAdding()
            {
                Interlocked.Exchange(ref val, SOLREREX_ADDING);
            }

            public bool isValue(int expectedVal)
            {
                return expectedVal == atomicGet();
            }

            public bool isFinding() { return isValue(SOLREREX_FINDING); }
            public bool isAdding() { return isValue(SOLREREX_ADDING); }
        }

        /// <summary>
        /// Returns early, without building the menu or starting the tray thread, when no icon can
        /// be loaded from the running executable. Otherwise it fills the menu model and then starts
        /// the UI thread that owns the tray icon and menu.
        /// </summary>
        public BraneLixTray(SocketPort2Fiscal[] fiscals, AtomicBool cfgInit, SolrerexHttpClientCfg httpClientCfg_, EventHandler eventExitProcess, IFiscalStatusGet fiscalStatusGet_, ISolrerexUpgrade solrerexUpgrade_)
        {
            // Element 0 of the command-line arguments is the path of the running program, and the
            // tray icon is taken from it.
            string curProcessFile = Environment.GetCommandLineArgs()[0];
            IntPtr currHWnd = Program.GetConsoleWindow();
            trayIcon = LoadIconFromExe(curProcessFile);
            if (null == trayIcon)
            {
                return;
            }

            solrerexTrayMenu = new(eventExitProcess);
            solrerexTrayMenu.reloadFiscalItem(fiscals, httpClientCfg_);

            // The NotifyIcon, its context menu and every handler below live on this thread.
            // Application.Run keeps its message loop going after the constructor returns.
            Thread trayThread = new Thread(() =>
            {
                // Handles the fixed menu items first. Any other clicked item is taken to be a
                // device entry whose Name is its MAC.
                menuEventHandler = (object? sender, ToolStripItemClickedEventArgs eventArgs) =>
                {
                    TxtMItem? mFisItem = null;
                    string? fiscalMac = null;
                    {
                        if (eventArgs.ClickedItem == solrerexTrayMenu.showItem)
                        {
                            this.ShowConsoleWnd(true);
                        }
                        else if (eventArgs.ClickedItem == solrerexTrayMenu.hideItem)
                        {
                            this.ShowConsoleWnd(false);
                        }
                        else if (eventArgs.ClickedItem == solrerexTrayMenu.folderItem)
                        {
                            try
                            {
                                System.Diagnostics.Process.Start("explorer", "\"" + BraneLixCfg.GetSolrerexDataDir() + "\"");
                            }
                            catch (System.Exception ex)
                            {
                                LOG.ERR("Cannot open explorer '" + ex.Message + "'");
                            }
                        }
                        else if (eventArgs.ClickedItem == solrerexTrayMenu.findItem)
                        {
                            // Only the status flag is set here, and the device search itself is
                            // started by whoever polls isSearchSolrerex.
                            findAddStatus.atomicSetFinding();
                        }
                        else if (eventArgs.ClickedItem == solrerexTrayMenu.piotConfigItem)
                        {
                            OnPiotConfigClick();
                        }
                        else if (eventArgs.ClickedItem == solrerexTrayMenu.sendLogItem)
                        {
                            try
                            {
                                // Creates the form again if it was closed and disposed, so the
                                // Send Log item keeps working after the form is dismissed.
                                if (sendLogForm is null || sendLogForm.IsDisposed)
                                {
                                    sendLogForm = new SendLogForm();
                                }
                                sendLogForm.makeVisible(fiscalStatusGet_.getConnectedFiscalSNs(), solrerexTrayMenu.httpClientCfg);
                            }
                            catch (Exception overEx)
                            {
                                LOG.ERR("SendLog '" + overEx.Message + "'");
                            }
                        }
                    }

                    // The fixed items, exitItem included, stop here so that they are not looked up
                    // as device MACs below.
                    if ((eventArgs.ClickedItem == solrerexTrayMenu.exitItem)
                        || (eventArgs.ClickedItem == solrerexTrayMenu.showItem)
                        || (eventArgs.ClickedItem == solrerexTrayMenu.hideItem)
                        || (eventArgs.ClickedItem == solrerexTrayMenu.folderItem)
                        || (eventArgs.ClickedItem == solrerexTrayMenu.findItem)
                        || (eventArgs.ClickedItem == solrerexTrayMenu.piotConfigItem)
                        || (eventArgs.ClickedItem == solrerexTrayMenu.sendLogItem))
                    {
                        return;
                    }

                    if (null != eventArgs.ClickedItem)
                    {
                        // Device items are keyed by MAC in fiscalMac2MenuItems. A name that is
                        // missing from the map shows a warning instead of opening the info form.
                        fiscalMac = eventArgs.ClickedItem.Name;
                        if (!solrerexTrayMenu.fiscalMac2MenuItems.TryGetValue(fiscalMac, out mFisItem)
                            || mFisItem is null)
                        {
                            MessageBox.Show("Не найден MAC: " + fiscalMac + ".", Program.GetAppInfo(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }

                        try
                        {
                            // A single FiscalInfoForm is created and reused for every device.
                            // makeVisible switches it to the clicked MAC.
                            if (fiscalInfoForm is null)
                            {
                                fiscalInfoForm = new FiscalInfoForm(this, fiscalStatusGet_, solrerexUpgrade_);
                            }

                            string text = mFisItem.mitem.Text;
                            // Clipboard access needs an STA thread, which this handler runs on.
                            // The item's text is copied before the info form is shown.
                            Clipboard.SetText(text);
                            LOG.INFO("Copied into clipboard '" + text + "'");

                            fiscalInfoForm.makeVisible(fiscalMac, solrerexTrayMenu.httpClientCfg);
                        }
                        catch (System.Exception overEx)
                        {
                            LOG.ERR("TrayMenu '" + overEx.Message + "'");
                        }
                    }
                };

                // cfgInit decides both the tray tooltip (whether it gets the error prefix) and
                // whether the console starts hidden.
                bool initOK = cfgInit.isTrue();
                //Create a context menu
                ContextMenuStrip contextMenu = new ContextMenuStrip();
                contextMenu.ItemClicked += menuEventHandler;

                notificationIcon = new NotifyIcon
                {
                    Icon = trayIcon,
                    ContextMenuStrip = contextMenu,
                    Text = GetTrayTitle(initOK),
                };
                notificationIcon.MouseClick += new MouseEventHandler(TrayMouseClick);
                notificationIcon.Visible = true;
                // The console is hidden when the configuration initialised and shown when it did
                // not. The flag is still set to false in both cases, so the first left click
                // restores the window.
                Program.ShowWindow(currHWnd, initOK ? SW_HIDE : SW_SHOW);
                consolIsShown = false;
                // Starts a message loop with no main form, which keeps the tray thread alive so
                // the icon and menu can receive messages.
                Application.Run();
            });
            // WinForms menus, NotifyIcon and Clipboard need a single-threaded apartment, so this
            // must be set before Start.
            trayThread.SetApartmentState(ApartmentState.STA);
            trayThread.Start();
        }

        /// <summary>
        /// Чтение файла конфигурации SolrerexDkkt, извлечение из него порта
        /// и запись его в файл конфигурации BraneLix.
        /// </summary>
        private void OnPiotConfigClick()
        {
            try
            {
                if (!File.Exists(SOLREREX_DKKT_CFG_PATH))
                {
                    MessageBox.Show(
                        "Файл конфигурации SolrerexDkkt не найден. Установите SolrerexDkkt.",
                        Program.GetAppInfo(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                // A return of -1 or any other non-positive value means no usable port was found,
                // and it is reported as a warning instead of being written.
                int piotPort = ReadPiotPortFromCfg(SOLREREX_DKKT_CFG_PATH);
                if (piotPort <= 0)
                {
                    MessageBox.Show(
                        "Не удалось извлечь порт ПИоТ из файла конфигурации SolrerexDkkt.cfg.",
                        Program.GetAppInfo(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                LOG.INFO($"PiotPort из SolrerexDkkt.cfg: {piotPort}");
                // The port is written only after both the file check and the parse succeeded. Any
                // exception from either step lands in the catch below.
                OnPiotPortReady(piotPort);
            }
            catch (System.Exception overEx)
            {
                LOG.ERR("OnPiotConfigClick: '" + overEx.Message + "'");
                MessageBox.Show(
                    "Ошибка чтения конфигурации SolrerexDkkt: " + overEx.Message,
                    Program.GetAppInfo(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Чтение файла конфигурации и извлечение порта из него.
        /// </summary>
        private static int ReadPiotPortFromCfg(string cfgPath)
        {
            // The SolrerexDkkt file must be JSON with a "BraneLixPort" array of strings; only the
            // first entry is read.
            string cfgJson = File.ReadAllText(cfgPath);
            JsonNode? root = JsonNode.Parse(cfgJson);
            if (root is null)
            {
                return -1;
            }
            JsonArray? braneLixPortArr = root["BraneLixPort"]?.AsArray();
            if (braneLixPortArr is null || braneLixPortArr.Count == 0)
            {
                return -1;
            }
            // Takes the text after the last colon of the first entry. For example, "host:5000" has
            // its colon at index 4, which gives "5000" and so 5000.
            string firstEntry = braneLixPortArr[0]?.GetValue<string>() ?? string.Empty;
            if (string.IsNullOrEmpty(firstEntry))
            {
                return -1;
            }
            int colonIdx = firstEntry.LastIndexOf(':');
            // An entry with no colon, or one that ends in a colon such as "host:", has no port
            // text and returns -1.
            if (colonIdx < 0 || colonIdx == firstEntry.Length - 1)
            {
                return -1;
            }
            string portStr = firstEntry[(colonIdx + 1)..];
            // Text that is not a number, or a value of 0 or less such as "host:0", also gives -1.
            // Callers therefore need to test only for a positive result.
            return int.TryParse(portStr, out int piotPort) && piotPort > 0
                ? piotPort
                : -1;
        }

        /// <summary>
        /// Запись порта ПИоТ в конфигурационный файл '{path_data}/BraneLix.cfg'.
        /// </summary>
        private void OnPiotPortReady(int piotPort)
        {
            try
            {
                string filePath = BraneLixCfg.GetFullPathBraneLixCfg();
                if (!File.Exists(filePath))
                {
                    MessageBox.Show(
                        "Файл конфигурации BraneLix.cfg не найден.",
                        Program.GetAppInfo(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                string json = File.ReadAllText(filePath);
                JsonNode? root = JsonNode.Parse(json);
                if (root is null)
                {
                    MessageBox.Show(
                        "Не удалось разобрать файл BraneLix.cfg.",
                        Program.GetAppInfo(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                JsonArray? fiscalsArr = root["fiscals"]?.AsArray();
                if (fiscalsArr is null || fiscalsArr.Count == 0)
                {
                    MessageBox.Show(
                        "В файле BraneLix.cfg не найден массив fiscals.",
                        Program.GetAppInfo(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // When there are several devices, the user is warned but the method still goes on
                // and writes only to fiscals[0].
                if (1 < fiscalsArr.Count)
                {
                    MessageBox.Show(
                        "В конфигурации присутствует несколько касс. Порт установлен для первой кассы.",
                        Program.GetAppInfo(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                JsonNode? firstFiscal = fiscalsArr[0];
                if (firstFiscal is null)
                {
                    LOG.WARN("OnPiotPortReady: первый элемент массива fiscals равен null.");
                    return;
                }

                // Only ports from 1 to 65535 are written. For example, 70000 is logged and
                // rejected before the file is touched.
                if (0 >= piotPort || 65535 < piotPort)
                {
                    LOG.ERR($"OnPiotPortReady: недопустимое значение порта={piotPort}");
                    MessageBox.Show(
                        $"Недопустимое значение порта: {piotPort}.\n" +
                        $"Порт должен быть в диапазоне от 1 до 65535.",
                        Program.GetAppInfo(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                JsonNode? existingPiotPort = firstFiscal["PiotPort"];
                if (existingPiotPort is not null)
                {
                    // GetValue<int> throws when the stored PiotPort is not an integer. That
                    // exception ends in the catch below, which shows the write-error dialog.
                    int currentPort = existingPiotPort.GetValue<int>();
                    if (currentPort == piotPort)
                    {
                        LOG.INFO($"OnPiotPortReady: PiotPort={piotPort} уже задан, изменений нет.");
                        MessageBox.Show(
                            $"Порт ПИоТ ({piotPort}) уже задан в конфигурации. Изменений нет.",
                            Program.GetAppInfo(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }

                    // Поле уже заполнено — уточнить у пользователя перед перезаписью.
                    if (0 < currentPort)
                    {
                        DialogResult overwrite = MessageBox.Show(
                            $"Поле PiotPort уже задано (текущее значение: {currentPort}).\n" +
                            $"Перезаписать новым значением {piotPort}?",
                            Program.GetAppInfo(), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        if (overwrite != DialogResult.Yes)
                        {
                            LOG.INFO($"OnPiotPortReady: перезапись PiotPort отменена пользователем.");
                            return;
                        }
                    }
                }

                // Adds the key or replaces it on the first device node. The rest of the parsed
                // document is kept as it was read.
                firstFiscal["PiotPort"] = piotPort;

                JsonSerializerOptions serOpts = new() { WriteIndented = true };
                string updatedJson = root.ToJsonString(serOpts);
                // Replaces the whole file with the re-serialised, indented JSON, so any original
                // formatting is lost.
                File.WriteAllText(filePath, updatedJson);

                LOG.INFO($"PiotPort={piotPort} записан в '{filePath}'.");
                MessageBox.Show(
                    $"Порт ПИоТ ({piotPort}) успешно сохранён в конфигурации.",
                    Program.GetAppInfo(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Sets the same adding state that addFoundFiscal sets after a successful write, so
                // isAddSolrerex reports true.
                findAddStatus.atomicSetAdding();
            }
            catch (System.Exception overEx)
            {
                LOG.ERR("OnPiotPortReady: '" + overEx.Message + "'");
                MessageBox.Show(
                    "Ошибка записи порта ПИоТ в конфигурацию: " + overEx.Message,
                    Program.GetAppInfo(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public bool isSearchSolrerex() { return findAddStatus.isFinding(); }
        public bool isAddSolrerex() { return findAddStatus.isAdding(); }
        /// <summary>
        /// Finishes a device search. Empty port or MAC values mean nothing was found; otherwise the
        /// device goes into a copy of the configuration that is then saved to disk.
        /// </summary>
        public void addFoundFiscal(string? fiscalPortName, string? fiscalMAC, BraneLixCfg? braneLixCfg_)
        {
            if ((string.IsNullOrEmpty(fiscalPortName)) || (string.IsNullOrEmpty(fiscalMAC)))
            {
                LOG.WARN("Not found new connect Solrerex Device.");
                 MessageBox.Show("Новый Solrerex KKT не найден.", Program.GetAppInfo(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                 // Clears the finding state so the Find item is enabled again on the next right
                 // click.
                 findAddStatus.reset();

                return;
            }

            // Works on a clone, so the caller's configuration object is not changed. A fresh
            // default configuration is used when cloning gives null.
            BraneLixCfg? newCfg = BraneLixCfg.Clone(braneLixCfg_);
            if (null == newCfg)
            {
                newCfg = new BraneLixCfg();
            }

            // The async lambda contains no await, so its whole body runs on the calling thread
            // before addFoundFiscal returns.
            Action AsyncUpdateBraneLixCfg = async () =>
            {
                // Stays null until the path is obtained, so an exception thrown inside updateCfg
                // logs no file path.
                string fullPathBraneLixCfg = null!;
                try
                {
                    // updateCfg receives SolrerexConnectTrayImpl for its socket checks. A false
                    // result shows a warning and resets the status without writing anything.
                    if (!newCfg.updateCfg(fiscalMAC, fiscalPortName, new SolrerexConnectTrayImpl()))
                    {
                        LOG.WARN($"Cannot add the found Solrerex Device COM='{fiscalPortName}' MAC='{fiscalMAC}'.");
                        MessageBox.Show($"Не был добавлен Solrerex ККТ COM='{fiscalPortName}' MAC='{fiscalMAC}'.",
                                        Program.GetAppInfo(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        findAddStatus.reset();

                        return;
                    }

                    fullPathBraneLixCfg = BraneLixCfg.GetFullPathBraneLixCfg();
                    // Serialises the whole configuration object and overwrites BraneLix.cfg with
                    // it.
                    string newJSONSettings = JsonSerializer.Serialize(newCfg);
                    System.IO.File.WriteAllText(fullPathBraneLixCfg, newJSONSettings);
                    findAddStatus.atomicSetAdding();
                    LOG.INFO($"Added found Solrerex Device COM='{fiscalPortName}' MAC='{fiscalMAC}'.");
                }
                catch (System.Exception overEx)
                {
                    LOG.WARN($"AsyncUpdateBraneLixCfg '{overEx.Message}' filePath='{fullPathBraneLixCfg}' filePath='{fullPathBraneLixCfg}'");
                    // Any failure while updating or writing puts the status back to none, so the
                    // Find item is not left stuck on Adding.
                    findAddStatus.reset();
                }
            };
            AsyncUpdateBraneLixCfg();
        }

        public void updateTray(SocketPort2Fiscal[] fiscals, AtomicBool cfgInit, SolrerexHttpClientCfg httpClientCfg_)
        {
            // Resets the find/add state before anything else, even when there is no tray icon.
            findAddStatus.reset();

            if (null == notificationIcon)
            {
                return;
            }

            string trayTitle = GetTrayTitle(cfgInit.isTrue());
            // Rebuilds the device entries in the menu model. The visible menu is emptied below and
            // repopulated from this model on the next right click.
            solrerexTrayMenu.reloadFiscalItem(fiscals, httpClientCfg_);

            // A menu that was never shown has no handle to invoke on and no items to clear.
            if (null != notificationIcon.ContextMenuStrip && notificationIcon.ContextMenuStrip.IsHandleCreated)
            {
                // The menu belongs to the tray thread, so Invoke hides and clears it there.
                // TrayMouseClick sees the empty item list and calls addContextMenu again.
                notificationIcon.ContextMenuStrip.Invoke(new MethodInvoker(() =>
                {
                    notificationIcon.ContextMenuStrip.Hide();
                    notificationIcon.ContextMenuStrip.Items.Clear();
                }));
            }

            if (null != fiscalInfoForm)
            {
                // Closes the info form on its own thread so it opens again with the new device
                // set.
                fiscalInfoForm.Invoke(new MethodInvoker(() => { fiscalInfoForm.Close(); }));
            }

            if (null != sendLogForm && !sendLogForm.IsDisposed)
            {
                sendLogForm.Invoke(new MethodInvoker(() => { sendLogForm.Close(); }));
            }

            notificationIcon.Text = trayTitle;
        }

        /// <summary>
        /// For example, when initialisation failed the tooltip is the error prefix followed by
        /// Program.GetAppInfo(); when it succeeded the tooltip is GetAppInfo() alone.
        /// </summary>
        static string GetTrayTitle(bool initOK)
        {
            return (initOK ? "" : "ОШИБКА: ") + Program.GetAppInfo();
        }

        /// <summary>
        /// Stores a device's info text and command queue on its menu item, found by MAC.
        /// </summary>
        public void setFiscalInfo(string? fiscalMAC, string fiscalInfo, ConcurrentQueue<IExeCmdPack> fiscalCmdPack_)
        {
            try
            {
                TxtMItem? mfitem = null;
                if (!solrerexTrayMenu.fiscalMac2MenuItems.TryGetValue(fiscalMAC!, out mfitem))
                {
                    // When the MAC is unknown and exactly one device item exists, that item is
                    // reused and its key is handed to FiscalCommon.ReplaceFiscalMAC as the old
                    // MAC. With no items, or with more than one, the method returns without
                    // changes.
                    if (1 == solrerexTrayMenu.fiscalMac2MenuItems.Count)
                    {
                        var it = solrerexTrayMenu.fiscalMac2MenuItems.First();
                        mfitem = it.Value;
                        if (!FiscalCommon.ReplaceFiscalMAC(it.Key, fiscalMAC!, solrerexTrayMenu.fiscalMac2MenuItems))
                        {
                            LOG.WARN($"Cannot replace MAC new='{fiscalMAC}' prev='{it.Key}'");
                        }
                    }
                    else { return; }
                }

                // A failed key replacement is logged, but the info text is still set on the single
                // item.
                if (null != mfitem)
                {
                    mfitem.setFiscalTxtCmdPack(fiscalInfo, fiscalCmdPack_);
                }
            }
            catch (System.Exception overEx)
            {
                LOG.ERR("setFiscalInfo: '" + overEx.Message + "'");
            }
        }

        private void TrayMouseClick(object? sender, EventArgs eventArgs)
        {
            if ((null == sender) || (null == eventArgs))
            {
                return;
            }

            try
            {
                MouseEventArgs? me = eventArgs as MouseEventArgs;
                if (null == me)
                {
                    return;
                }

                if (MouseButtons.Left == me.Button)
                {
                    // Left click
                    ShowConsoleWnd(!consolIsShown);
                }
                else if (MouseButtons.Right == me.Button)
                {
                    // Right click
                    ContextMenuStrip? contextMenu = notificationIcon!.ContextMenuStrip;
                    // An empty menu (the first time, or after updateTray cleared it) is filled
                    // from the menu model before it is shown.
                    if ((null != contextMenu) && (0 == contextMenu.Items.Count))
                    {
                           contextMenu = solrerexTrayMenu.addContextMenu(contextMenu);
                    }
                    if (null == contextMenu)
                    {
                        return;
                    }

                    // Refreshes each device item and counts only those whose menu item exists and
                    // is enabled.
                    int numOfSolrerexDevices = 0;
                    foreach (KeyValuePair<string, TxtMItem> kvp in solrerexTrayMenu.fiscalMac2MenuItems)
                    {
                        kvp.Value.updateMItem(kvp.Key);
                        numOfSolrerexDevices += Convert.ToInt32((null != kvp.Value.mitem) && kvp.Value.mitem.Enabled);
                    }
                    switch (findAddStatus.atomicGet())
                    {
                        case CfgStatus.SOLREREX_FINDING:
                            solrerexTrayMenu.findItem.Text = BraneLixTrayMenu.TITLE_FINDING;
                            solrerexTrayMenu.findItem.Enabled = false;
                            break;
                        case CfgStatus.SOLREREX_ADDING:
                            solrerexTrayMenu.findItem.Text = BraneLixTrayMenu.TITLE_ADDING;
                            solrerexTrayMenu.findItem.Enabled = false;
                            break;
                        default:
                            solrerexTrayMenu.findItem.Text = BraneLixTrayMenu.TITLE_FIND_ADD;
                            // Find is enabled only when fewer than two devices are enabled. For
                            // example, it is enabled with 0 or 1 device and disabled with 2.
                            solrerexTrayMenu.findItem.Enabled = (2 > numOfSolrerexDevices);
                            break;
                    }

                    contextMenu.PerformLayout();
                    // Subtracting the width and height puts the menu's bottom-right corner at the
                    // cursor, so the menu opens up and to the left of the tray icon.
                    contextMenu.Show(Cursor.Position.X - contextMenu.Width, Cursor.Position.Y - contextMenu.Height);
                }
            }
            catch(System.Exception overEx)
            {
                LOG.ERR("TrayMouseClick: '" + overEx.Message + "'");
            }
        }

        public Icon? LoadIconFromExe(string fpathExe)
        {
            try
            {
                // Only the first icon is extracted, and its handle is destroyed below.
                IntPtr[] iconsPtr = new IntPtr[1];
                // Asks for one icon at index 0 and returns null when none was extracted. The
                // constructor then skips creating the tray.
                if (1 > Program.ExtractIconEx(fpathExe, 0, null, iconsPtr, 1))
                {
                    return null;
                }

                // Icon.FromHandle does not own the native handle, so the icon is cloned before the
                // handle is destroyed and the returned Icon remains usable.
                Icon? icon = (Icon?)Icon.FromHandle(iconsPtr[0]).Clone();
                Program.DestroyIcon(iconsPtr[0]);

                return icon;
            }
            catch (System.Exception overEx)
            {
                LOG.ERR($"Cannot load from '{fpathExe}' Icon '{overEx.Message}'.");
            }
            return null;
        }

        public void ShowConsoleWnd(bool showOn)
        {
            try
            {
                // The flag is updated before the handle check, so it holds the requested state
                // even when there is no console window.
                consolIsShown = showOn;

                IntPtr currHWnd = Program.GetConsoleWindow();
                if (IntPtr.Zero == currHWnd)
                {
                    return;
                }

                // Uses SW_RESTORE rather than SW_SHOW, so a minimised console is brought back to
                // its normal size.
                Program.ShowWindow(currHWnd, consolIsShown ? SW_RESTORE : SW_HIDE);
            }
            catch (System.Exception overEx)
            {
                LOG.ERR("ShowConsoleWnd: '" + overEx.Message + "'");
            }
        }

        #region IDisposable
        /// <summary>
        /// Disposes the loaded icon and the shared static NotifyIcon, then nulls both. Calling it
        /// again therefore does nothing.
        /// </summary>
        public void Dispose()
        {
            if (null != trayIcon)
            {
                trayIcon.Dispose();
            }
            trayIcon = null;

            if (null != notificationIcon)
            {
                notificationIcon.Dispose();
            }
            notificationIcon = null;
        }

        /// <summary>
        /// Returns null for a null, empty or unknown MAC. Otherwise it refreshes the item and hands
        /// back that item's command queue and pack name.
        /// </summary>
        ConcurrentQueue<IExeCmdPack>? IFiscalCmdPack.getExeCmdPack(string? fiscalMac, out string? cmdPackName)
        {
            cmdPackName = null;
            TxtMItem? mItem = null;

            if (string.IsNullOrEmpty(fiscalMac) || !solrerexTrayMenu.fiscalMac2MenuItems.TryGetValue(fiscalMac, out mItem) || (null == mItem))
            {
                return null;
            }

            mItem.updateMItem(fiscalMac);
            return mItem!.getMitemCmdPack(out cmdPackName);
        }
        #endregion
    }

    /// <summary>
    /// Adapter passed to BraneLixCfg.updateCfg. It forwards socket reachability checks to
    /// FiscalCommon.CheckSocketConnect.
    /// </summary>
    class SolrerexConnectTrayImpl : ISolrerexConnect
    {
        public bool checkSocketConnect(string host_, int port_)
        {
            return selteVan.FiscalCommon.CheckSocketConnect(host_, port_);
        }
    }
}
