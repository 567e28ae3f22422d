/*
 * Holds one tray menu item with its fallback text and two slots of text plus command queue.
 * setFiscalTxtCmdPack stores the latest values in the fiscal slot. updateMItem copies that slot
 * into the mitem slot and refreshes the item's enabled state, text and name. getMitemCmdPack reads
 * the mitem slot, so a pack becomes visible there only after updateMItem. Both slots hold
 * immutable TxtCmdPack objects and are read and swapped with Interlocked.Exchange.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Concurrent;
using selteVan;

namespace braneLix
{
    public class TxtMItem
    {
        private readonly string predefinedTxt;
        private TxtCmdPack? fiscalTxtCmdPack;
        private TxtCmdPack? mitemTxtCmdPack;
        public ToolStripItem mitem;
        public TxtMItem(string txt_, ToolStripItem mitem_)
        {
            predefinedTxt = txt_;
            mitem = mitem_;
        }

        /// <summary>
        /// Until updateMItem has copied a pack it returns null and the fallback text; a pack with
        /// empty text still returns its queue but names it with the fallback.
        /// </summary>
        public ConcurrentQueue<IExeCmdPack>? getMitemCmdPack(out string cmdPackName)
        {
            TxtCmdPack? tcp = null;
            // Exchanging into the local copies the field's current reference into tcp and leaves
            // the field unchanged, giving one snapshot to work on.
            Interlocked.Exchange(ref tcp, mitemTxtCmdPack);
            if (tcp == null)
            {
                cmdPackName = predefinedTxt;
                return null;
            }

            cmdPackName = string.IsNullOrEmpty(tcp.menuTxt) ? predefinedTxt : tcp.menuTxt;
            return tcp.fiscalCmdPack;
        }

        public void setFiscalTxtCmdPack(string menuTxt_, ConcurrentQueue<IExeCmdPack>? fiscalCmdPack_)
        {
            TxtCmdPack? tcp = null;
            Interlocked.Exchange(ref tcp, fiscalTxtCmdPack);

            // Returns early when Compare gives 0, meaning the stored text matches and the queue is
            // the same reference.
            if (TxtCmdPack.Compare(tcp, menuTxt_, fiscalCmdPack_) == 0)
                return;

            Interlocked.Exchange(ref fiscalTxtCmdPack, new TxtCmdPack(menuTxt_, fiscalCmdPack_));
        }

        /// <summary>
        /// When the fiscal slot holds "Cash 1", the item is enabled with that text; when it holds
        /// null or empty text, the item shows the fallback text and is disabled.
        /// </summary>
        public void updateMItem(string fiscalMac)
        {
            TxtCmdPack? tcpFiscal = null;
            TxtCmdPack? tcpMItem = null;
            
            Interlocked.Exchange(ref tcpFiscal, fiscalTxtCmdPack);
            Interlocked.Exchange(ref tcpMItem, mitemTxtCmdPack);

            if (TxtCmdPack.Compare(tcpFiscal, tcpMItem) == 0)
                return;

            Interlocked.Exchange(ref mitemTxtCmdPack, tcpFiscal);
            var menuTxt = tcpFiscal?.menuTxt;
            if (!string.IsNullOrEmpty(menuTxt))
                mitem.Enabled = true;
            else
            {
                menuTxt = predefinedTxt;
                mitem.Enabled = false;
            }
            // Text and Name are assigned only when they differ from the current values.
            if (string.Compare(mitem.Text, menuTxt) != 0)
                mitem.Text = menuTxt;

            if (string.Compare(mitem.Name, fiscalMac) != 0)
                mitem.Name = fiscalMac;
        }
    }

    /// <summary>
    /// Immutable pair that is replaced rather than changed, so a snapshot taken by a reader stays
    /// consistent.
    /// </summary>
    class TxtCmdPack
    {
        public readonly string menuTxt;
        public readonly ConcurrentQueue<IExeCmdPack>? fiscalCmdPack;
        public TxtCmdPack(string menuTxt_, ConcurrentQueue<IExeCmdPack>? fiscalCmdPack_)
        {
            menuTxt = menuTxt_;
            fiscalCmdPack = fiscalCmdPack_;
        }

        /// <summary>
        /// Returns 0 for the same reference or both null; if only obj_ is non-null the result is 1
        /// - 0 = 1, and if only other_ is non-null it is -1.
        /// </summary>
        public static long Compare(TxtCmdPack? obj_, TxtCmdPack? other_)
        {
            if (obj_ == other_)
                return 0;

            if (obj_ != null && other_ != null)
                return Compare(obj_, other_.menuTxt, other_.fiscalCmdPack);

            return Convert.ToInt32(obj_ != null) - Convert.ToInt32(other_ != null);

        }

        public static long Compare(TxtCmdPack? obj_, string? menuTxt_, ConcurrentQueue<IExeCmdPack>? fiscalCmdPack_)
        {
            if (obj_ == null)
                return Convert.ToInt32(obj_ != null) - Convert.ToInt32(menuTxt_ != null && fiscalCmdPack_ != null);

            // Text is compared first with String.Compare and its sign returned; the queues are
            // then compared by reference, and any mismatch gives 1.
            var r = String.Compare (obj_.menuTxt, menuTxt_);
            if (r != 0)
                return r;

            if (obj_.fiscalCmdPack != fiscalCmdPack_)
                return 1;

            return 0;
        }
    }


}
