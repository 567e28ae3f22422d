/*
 * Builds the tray context menu: the constructor creates the fixed items with images embedded in
 * the assembly, reloadFiscalItem adds one disabled entry per cash register to a concurrent
 * dictionary keyed by the register's FiscalMac, and addContextMenu appends those register entries
 * ahead of the fixed items on a strip the caller supplies. Register entries appear only if
 * reloadFiscalItem has run before addContextMenu.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.Versioning;
using System.Drawing;
using System.Collections.Concurrent;
using selteVan;

namespace braneLix
{
    [SupportedOSPlatform("windows7.0")]
    public class BraneLixTrayMenu
    {
        /// <summary>
        /// Each item is created once in the constructor and the same instance is added by every
        /// addContextMenu call; only exitItem gets a click handler here.
        /// </summary>
        public ToolStripItem showItem;
        public ToolStripItem hideItem;
        public ToolStripItem folderItem;
        public ToolStripItem findItem;
        public ToolStripItem exitItem;

        public ToolStripItem piotConfigItem;
        public ToolStripItem sendLogItem;

        /// <summary>
        /// Text for findItem; the constructor starts it with TITLE_FIND_ADD.
        /// </summary>
        public const string TITLE_FIND_ADD = "Найти и добавить";
        public const string TITLE_FINDING = "Поиск...";
        public const string TITLE_ADDING = "Добавление...";

        /// <summary>
        /// reloadFiscalItem only adds or replaces entries, so a register missing from a later
        /// reload keeps its entry.
        /// </summary>
        public ConcurrentDictionary<string, TxtMItem> fiscalMac2MenuItems = new();

        /// <summary>
        /// Swapped atomically on each reload and may be null.
        /// </summary>
        public SolrerexHttpClientCfg? httpClientCfg;

        private Bitmap bmpCashier;

        public BraneLixTrayMenu(EventHandler eventExitProcess_)
        {
            // The ! only quiets the nullable check: when the resource cannot be loaded, the
            // register items built in reloadFiscalItem have no image.
            bmpCashier = LoadAssemblyBMP("resources.cashier32x32.png")!;
            Bitmap? bmpLogWnd = LoadAssemblyBMP("resources.wnd_log32x32.png");
            Bitmap? bmpMinWnd = LoadAssemblyBMP("resources.wnd_min32x32.png");
            Bitmap? bmpExit = LoadAssemblyBMP("resources.exit_32x32.bmp");

            Bitmap? bmpFolder = LoadAssemblyBMP("resources.folder32x32.png");
            Bitmap? bmpFind = LoadAssemblyBMP("resources.search_kkt32x32.png");
            Bitmap? bmpPiot = LoadAssemblyBMP("resources.piot32x32.png");
            Bitmap? bmpMailLog = LoadAssemblyBMP("resources.send_log32x32.png");

            showItem = new ToolStripMenuItem("Показать", bmpLogWnd);
            hideItem = new ToolStripMenuItem("Свернуть", bmpMinWnd);
            folderItem = new ToolStripMenuItem("Solrerex 1-F", bmpFolder);
            findItem = new ToolStripMenuItem(TITLE_FIND_ADD, bmpFind);
            exitItem = new ToolStripMenuItem("Выход", bmpExit, eventExitProcess_);
            piotConfigItem = new ToolStripMenuItem("Настроить ТС ПИоТ", bmpPiot);
            sendLogItem = new ToolStripMenuItem("Отправить лог. файлы", bmpMailLog);
        }

        /// <summary>
        /// Appends to currMenu without clearing it, so the caller controls what the strip already
        /// holds.
        /// </summary>
        public ContextMenuStrip addContextMenu(ContextMenuStrip currMenu)
        {
            // The values are copied to an array first, so a concurrent reloadFiscalItem cannot
            // change the collection while it is walked.
            var arrFiscalMenuItems = fiscalMac2MenuItems.Values.ToArray();
            foreach (var item in arrFiscalMenuItems)
                currMenu.Items.Add(item.mitem);

            // With two registers the top reads register, register, separator, find; with none it
            // reads find, separator, so a separator always comes before show and hide.
            if (arrFiscalMenuItems.Length > 0)
            {
                currMenu.Items.Add(new ToolStripSeparator());
                currMenu.Items.Add(findItem);
            }
            else
            {
                currMenu.Items.Add(findItem);
                currMenu.Items.Add(new ToolStripSeparator());
            }

            currMenu.Items.Add(showItem);
            currMenu.Items.Add(hideItem);
            currMenu.Items.Add(new ToolStripSeparator());

            currMenu.Items.Add(piotConfigItem);
            currMenu.Items.Add(sendLogItem);

            currMenu.Items.Add(folderItem);
            currMenu.Items.Add(exitItem);
            return currMenu;
        }

        /// <summary>
        /// A null fiscals array only replaces the client config.
        /// </summary>
        public void reloadFiscalItem(SocketPort2Fiscal[]? fiscals, SolrerexHttpClientCfg? httpClientCfg_)
        {
            Interlocked.Exchange(ref httpClientCfg, httpClientCfg_);

            for (int i = 0; fiscals != null && i < fiscals.Length; ++i)
            {
                // The register's ToString becomes both the visible text and the TxtMItem fallback
                // text; the item stays disabled until TxtMItem.updateMItem gets a non-empty menu
                // text.
                string fiscalTitle = fiscals[i].ToString()!;
                ToolStripItem tsm = new ToolStripMenuItem(fiscals[i].ToString(), bmpCashier);
                tsm.Name = fiscals[i].FiscalMac;
                tsm.Enabled = false;
                // A repeated FiscalMac replaces the old TxtMItem, dropping any command packs it
                // held.
                fiscalMac2MenuItems[fiscals[i].FiscalMac] = new TxtMItem(fiscalTitle, tsm);
            }
        }

        /// <summary>
        /// Looks up the resource under "BraneLix." plus fileName, and logs and returns null on any
        /// failure, so each menu item may have no image.
        /// </summary>
        private static Bitmap? LoadAssemblyBMP(string fileName)
        {
            try
            {
                // GetManifestResourceStream returns null for a missing name, and the Bitmap
                // constructor then throws, which lands in the catch below.
                return new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("BraneLix." + fileName)!);
            }
            catch (Exception e)
            {
                LOG.ERR($"Cannot load image '{fileName}' '{e.Message}'.");
            }
            return null;
        }
    }
}
