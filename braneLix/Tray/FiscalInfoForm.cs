/*
 * A Windows Forms window that shows the state of one fiscal device, identified by a MAC string,
 * and runs status-query, print and firmware-upgrade jobs on it, streaming their output into a rich
 * text box. Button handlers build a FiscalCmdPack and pass it to FiscalInfoFormCtrl.addCmdPack,
 * which checks that the device is free, enqueues an executable pack on the device's queue and
 * calls back startSolrerexMonitor. A BackgroundWorker then polls either the pack or the upgrade
 * status and sends lines back through ReportProgress, so the text box is only touched on the UI
 * thread. Until makeVisible calls init, the controller has no MAC and no queue, so every pack is
 * refused.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using selteVan;

namespace braneLix.Tray
{
    [System.Runtime.Versioning.SupportedOSPlatform("windows7.0")]
    public class FiscalInfoForm : Form, IFiscalInfoForm
    {

        /// <summary>
        /// Shared with FiscalInfoFormCtrl.addCmdPack, which shows the same warning when it refuses
        /// a pack during flashing.
        /// </summary>
        public const string TXT_INFO_UPGRADING_FW = "Обновление FW в процессе";

        /// <summary>
        /// A single worker serves both monitor modes; the IsBusy check in startSolrerexMonitor
        /// keeps a second monitor from starting while one runs.
        /// </summary>
        private readonly System.ComponentModel.BackgroundWorker backgroundCmdWorker;
        private readonly FiscalInfoFormCtrl currFormCtrl;
        private bool solrerexTxtFormChanged = false;
        
        /// <summary>
        /// Null until makeVisible sets it; passed through addCmdPack to postRunCmdPack.resetObj.
        /// </summary>
        private SolrerexHttpClientCfg httpClientCfg = null;

        private System.ComponentModel.IContainer components = null;
        private Button buttonPrint;
        private Button buttonRefresh;
        private RichTextBox richTextBox1;
        private ProgressBar progressBarCmd;
        private Button buttonUpgradeFW;

        /// <summary>
        /// Per-command timeout in milliseconds, handed to createExePack through addCmdPack for both
        /// status and print packs.
        /// </summary>
        private int FISCAL_CMD_TIMEOUT_MILLIS_5 = 5000;


        /// <summary>
        /// Query commands sent, in this order, by the Test button; the answers are turned into text
        /// by postRunCmdPack in the same order. With 11 entries, the pack monitor's bar steps by
        /// about 9 percent per answer.
        /// </summary>
        private string[] StatusCmdPack = new string[] {

            "<GET INFO='O'/>",

            "<GET INFO='N'/>",

            "<GET OFD='?'/>",

            "<GET OISM='?'/>",

            "<GET OKP='?'/>",

            "<GET DATE='?' TIME='?'/>", // Дата и Время ККТ/ФР

            "<GET VER='?'/>", // Версии
            "<GETLIC/>",      // Лицензии

            "<GET REG='?'/>", // Регистрационные данные

            "<GET PRINTER='?'/>",

            "<DEVICE JOB='3'/>",
        };


        /// <summary>
        /// Used on the worker thread by postRun, and reset on the UI thread by addCmdPack before
        /// each new pack.
        /// </summary>
        private readonly PostRunCmdPack postRunCmdPack = new PostRunCmdPack();
        /// <summary>
        /// Printable text gathered from displayed lines; the Print button sends each entry as one
        /// command. Cleared by the Test and Upgrade buttons and by resetForm.
        /// </summary>
        private readonly List<string> solrerexTxtForm = new List<string>();


        /// <summary>
        /// InitializeComponent must run first, because the controls, including the progress bar
        /// hidden here, are null until it creates them. The bar stays hidden until a monitor
        /// starts.
        /// </summary>
        public FiscalInfoForm(IFiscalCmdPack fiscalCmdPack_, IFiscalStatusGet fiscalStatusGet_, ISolrerexUpgrade solrerexUpgrade_)
        {
            InitializeComponent();
            progressBarCmd.Hide();

            // The controller constructor only stores its arguments, so it can receive this form
            // before the worker exists.
            currFormCtrl = new FiscalInfoFormCtrl(this, fiscalCmdPack_, fiscalStatusGet_, solrerexUpgrade_);

            // Both flags are required: without them ReportProgress and CancelAsync, used by the
            // monitors and by OnFormClosing, throw InvalidOperationException.
            backgroundCmdWorker = new System.ComponentModel.BackgroundWorker
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };
            this.backgroundCmdWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundCmd_DoWork);
            this.backgroundCmdWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundCmd_Completed);
            this.backgroundCmdWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundCmd_Changed);
        }


        /// <summary>
        /// Runs on the UI thread after a run that was not cancelled. For an upgrade run the result
        /// is not a FiscalCmdPack, so only the title is refreshed. After a command pack, two lines
        /// naming the COM port are added.
        /// </summary>
        private void backgroundMonitor_Completed(FiscalCmdPack cmdPack)
        {
            if (cmdPack == null)
            {
                currFormCtrl.refreshFormTitle();
                return;
            }
            
            appendTxtLines(new FormTxtLine[] {
                new FormTxtLine("COM порт ККТ:"),
                new FormTxtLine(cmdPack.getExeComPortName(), System.Windows.Forms.HorizontalAlignment.Right)
            });
        }


        /// <summary>
        /// Runs on the worker thread and returns true once every command's answer has been
        /// reported, false on a null pack or on cancellation. Progress is the share of commands
        /// done before the current one: with 11 commands, i = 5 gives Convert.ToInt32(45.45) = 45
        /// and i = 10 gives 91, so this loop never reports 100.
        /// </summary>
        private bool backgroundMonitor_CmdPack(FiscalCmdPack cmdPack, System.ComponentModel.BackgroundWorker worker)
        {
            if (cmdPack == null)
            {
                LOG.WARN("Undefined argument cmdPack.");
                return false;
            }
            // Read once, so commands added to the pack after the monitor starts are never
            // reported.
            int totalCmdCount = cmdPack.CmdCount;

            for (int i = 0; i < totalCmdCount;)
            {
                if (worker.CancellationPending == true)
                {
                    return false;
                }

                // This is the count of finished commands, the index of the one being run. While
                // the current index has not been finished, the loop sleeps 100 ms and polls again,
                // with no overall timeout, so only cancellation can end a pack that never
                // completes.
                int readyExeCmdCount = cmdPack.getLastExeCmdInx();
                if (i >= readyExeCmdCount)
                {
                    System.Threading.Thread.Sleep(100);
                    continue;
                }
                // Reports every command finished since the last poll, one progress event each, so
                // no answer is skipped when several complete between polls.
                while (i < totalCmdCount && i < readyExeCmdCount)
                {
                    int exePercent = Convert.ToInt32(i * (100.0 / totalCmdCount));
                    // Runs on the worker thread and turns one command, its answer and the answer
                    // time into display lines for the current MAC.
                    FormTxtLine[] strLines = postRunCmdPack.postRun(
                        cmdPack.getSolrerexCmd(i), cmdPack.getSolrerexAnswer(i), cmdPack.getSolrerexAnswerDateTime(i),
                        currFormCtrl.getCurrFiscalMAC());
                    // The lines travel as UserState to backgroundCmd_Changed, which appends them
                    // on the UI thread.
                    worker.ReportProgress(exePercent, strLines);
                    i += 1;
                }

            }
            return true;
        }


        /// <summary>
        /// Polls the upgrade status on the worker thread until it is no longer PROCESSING. Returns
        /// false on a null argument, on cancellation or on timeout. Each idle pass sleeps 100 ms,
        /// so 6000 idle passes in a row, about 600 seconds with no change in percentage and no new
        /// records, end the wait with an error line.
        /// </summary>
        private bool backgroundMonitor_UpgradeFW(StatusUpgradeFW? statusUpgradeFW, System.ComponentModel.BackgroundWorker worker)
        {
            if (!statusUpgradeFW.HasValue)
            {
                LOG.WARN("Undefined argument statusUpgradeFW.");
                return false;
            }

            // -1 differs from any non-negative percentage, so the first pass always reports.
            int prevProgress = -1;
            int persentProgress = 0;
            // Count of records already shown; passed as the start index so each fetch returns only
            // newer records.
            int txtRecInx = 0;
            int idlePassesLeft = 6000;


            TxtRecord[] txtRecords = null;
            // The status is fetched again on every pass, and the loop ends as soon as it leaves
            // PROCESSING.
            while (StatusUpgradeFW.PROCESSING ==
                   (statusUpgradeFW = currFormCtrl.getStatusUpgradeFW(out persentProgress)))
            {
                if (worker.CancellationPending == true)
                {
                    return false;
                }
                if (idlePassesLeft < 0)
                {
                    TxtRecord[] timeoutRecs = new[] { new TxtRecord(
                        "Превышение времени ожидание окончания обновления FW.",
                            TxtRecord.RecType.ERR) };
                    worker.ReportProgress(persentProgress, timeoutRecs);
                    return false;
                }
                txtRecords = currFormCtrl.getTxtRecordsUpradeFW(txtRecInx);
                if (prevProgress != persentProgress
                    || (txtRecords!=null && txtRecords.Length>0))
                {
                    // Any activity restarts the idle count; the decrement below then leaves 5999.
                    idlePassesLeft = 6000;
                    txtRecInx += txtRecords==null ? 0 : txtRecords.Length;
                    worker.ReportProgress(persentProgress, txtRecords);
                } else
                {
                    System.Threading.Thread.Sleep(100);
                }

                prevProgress = persentProgress;
                idlePassesLeft -= 1;
            }

            // Records written as the upgrade finished are fetched once more so the final messages
            // reach the text box.
            txtRecords = currFormCtrl.getTxtRecordsUpradeFW(txtRecInx);
            if (txtRecords != null && txtRecords.Length > 0)
            {
                txtRecInx += txtRecords == null ? 0 : txtRecords.Length;
                worker.ReportProgress(persentProgress, txtRecords);
            }


            return true;
        }



        /// <summary>
        /// Chooses the monitor by argument type: a FiscalCmdPack runs the pack monitor, and a boxed
        /// StatusUpgradeFW runs the upgrade monitor. Any other argument runs neither. Exceptions
        /// are logged and turned into Cancel, so backgroundCmd_Completed treats them as a cancelled
        /// run.
        /// </summary>
        private void backgroundCmd_DoWork(object sender, System.ComponentModel.DoWorkEventArgs eventArgs)
        {
            try
            {
                System.ComponentModel.BackgroundWorker worker = sender as
                    System.ComponentModel.BackgroundWorker;
                if (worker == null)
                {
                    LOG.WARN("Undefined sender worker.");
                    return;
                }

                FiscalCmdPack cmdPack = eventArgs.Argument as FiscalCmdPack;
                StatusUpgradeFW? statusUpgradeFW = null;
                if (cmdPack != null)
                {
                    backgroundMonitor_CmdPack(cmdPack, worker);
                }
                else if ((statusUpgradeFW = eventArgs.Argument as StatusUpgradeFW?) != null)
                {
                    backgroundMonitor_UpgradeFW(statusUpgradeFW, worker);
                }
                // Setting Cancel here makes the completion handler report a cancelled run instead
                // of processing the result.
                if (worker.CancellationPending == true)
                {
                    eventArgs.Cancel = true;
                }

                // The argument is passed through as the result so the completion handler can tell
                // a pack run from an upgrade run.
                eventArgs.Result = eventArgs.Argument;
            }
            catch (Exception e)
            {
                LOG.WARN("FiscalInfoFrom-1 '" + e.Message + "'");
                if (eventArgs != null)
                {
                    eventArgs.Cancel = true;
                }
            }
        }


        /// <summary>
        /// Runs on the UI thread. Whatever the outcome, it re-enables the three buttons and hides
        /// the bar, undoing what startSolrerexMonitor disabled.
        /// </summary>
        private void backgroundCmd_Completed(object sender, System.ComponentModel.RunWorkerCompletedEventArgs eventArgs)
        {
            try
            {
                if (eventArgs.Error != null)
                {
                    LOG.WARN(eventArgs.Error.Message);
                    showMessageBoxWarn(eventArgs.Error.Message);
                }
                else if (eventArgs.Cancelled)
                {
                    LOG.INFO("Canceled SolrerexCmdPack");
                }
                else
                {
                    LOG.INFO("Complete SolrerexCmdPack '" + (eventArgs.Result == null
                                    ? ""
                                    : eventArgs.Result.ToString())
                                + "'");

                    // For an upgrade run the result is a boxed enum, so this is null and
                    // backgroundMonitor_Completed only refreshes the title.
                    FiscalCmdPack resCmdPack = eventArgs.Result as FiscalCmdPack;
                    this.backgroundMonitor_Completed(resCmdPack);
                    richTextBox1.SelectionStart = 0;
                }

                this.buttonUpgradeFW.Enabled = true;
                this.buttonPrint.Enabled = true;
                this.buttonRefresh.Enabled = true;
                this.progressBarCmd.Hide();

            }
            catch (Exception e)
            {
                LOG.WARN("FiscalInfoFrom-2 '" + e.Message + "'");
            }
        }


        /// <summary>
        /// UserState is a FormTxtLine[] from the pack monitor or a TxtRecord[] from the upgrade
        /// monitor. Anything else adds no text, but the percentage is still applied.
        /// </summary>
        private void backgroundCmd_Changed(object sender, System.ComponentModel.ProgressChangedEventArgs eventArgs)
        {
            try
            {
                FormTxtLine[] strLines = eventArgs.UserState as FormTxtLine[];
                TxtRecord[] txtRecs = null;
                if (strLines != null)
                {
                    appendTxtLines(strLines);
                }
                else if ((txtRecs = eventArgs.UserState as TxtRecord[]) != null)
                {
                    appendTxtLines(txtRecs);
                }
                // The text is appended before this line, so a percentage outside the bar's 0 to
                // 100 range throws here and is logged without losing the text.
                progressBarCmd.Value = eventArgs.ProgressPercentage;
            }
            catch (Exception e)
            {
                LOG.WARN("FiscalInfoFrom-4 '" + e.Message + "'");
                LOG.WARN(e.StackTrace);
            }
        }


        /// <summary>
        /// Unlike the FormTxtLine overload, this one does not require a submitted pack, so upgrade
        /// records show even when no command pack was ever enqueued.
        /// </summary>
        private void appendTxtLines(TxtRecord[] txtRecs)
        {
            if (txtRecs == null) return;
            foreach (TxtRecord txtRec in txtRecs)
            {
                appendTxtLine(FormTxtLine.FromTxtRecord(txtRec));
            }
        }


        private void appendTxtLines(FormTxtLine[] txtLines)
        {
            // Lines are dropped while the controller holds no last pack, for example after
            // refreshFiscal has cleared it because the device queue changed.
            if (txtLines == null || currFormCtrl.getLastFiscalCmdPack() == null)
            {
                return;
            }
            try
            {
                for (int i = 0; txtLines != null && i < txtLines.Length; i++)
                {
                    appendTxtLine(txtLines[i]);
                }
            }
            catch (Exception e)
            {
                LOG.WARN("FiscalInfoFrom-3 '" + e.Message + "'");
                LOG.WARN(e.StackTrace);
            }
        }


        /// <summary>
        /// Moves the caret to the end, applies this line's colour, alignment and optional bold, and
        /// appends the line. It then restores the defaults so the next line starts plain. Null or
        /// empty text is skipped and is not stored for printing.
        /// </summary>
        private void appendTxtLine(FormTxtLine txtLine)
        {
            if (txtLine == null || string.IsNullOrEmpty(txtLine.txt)) return;

            richTextBox1.SelectionStart = richTextBox1.TextLength;
            richTextBox1.SelectionColor = txtLine.txtClr;
            richTextBox1.SelectionAlignment = txtLine.horzAlign;
            if (txtLine.boldFont)
            {
                richTextBox1.SelectionFont = new Font(
                    richTextBox1.Font, FontStyle.Bold);
            }
            richTextBox1.AppendText(txtLine.ToString() + "\n");

            richTextBox1.SelectionAlignment = HorizontalAlignment.Left;
            richTextBox1.SelectionColor = richTextBox1.ForeColor;
            richTextBox1.SelectionFont = richTextBox1.Font;

            // Only lines with non-empty printable text are kept, so the printed copy can contain
            // fewer lines than the screen.
            string txt = txtLine == null ? null : txtLine.getSolrerexTxt();
            if (!string.IsNullOrEmpty(txt))
            {
                solrerexTxtFormChanged = true;
                solrerexTxtForm.Add(txt);
            }
        }


        /// <summary>
        /// init runs first because it binds the controller to the MAC and its queue and may clear
        /// the form. If an upgrade is running, its monitor is attached. Otherwise, for any non-zero
        /// status, the stored upgrade records are shown from index 0.
        /// </summary>
        public void makeVisible(string fiscalMAC, SolrerexHttpClientCfg httpClientCfg_)
        {
            currFormCtrl.init(fiscalMAC);
            this.httpClientCfg = httpClientCfg_;
            this.Show();

            StatusUpgradeFW statusUpgrade = 0;
            if (!startMonitorUpgradeFW(out statusUpgrade))
            {
                if (statusUpgrade != 0)
                {
                    appendTxtLines(currFormCtrl.getTxtRecordsUpradeFW(0));
                }
            }
        }


        /// <summary>
        /// Returns true, and starts the upgrade monitor, only when the current status is
        /// PROCESSING; the status is returned either way.
        /// </summary>
        private bool startMonitorUpgradeFW(out StatusUpgradeFW statusUpgrade)
        {
            int progress;
            if (StatusUpgradeFW.PROCESSING != (statusUpgrade = currFormCtrl.getStatusUpgradeFW(out progress)))
            {
                return false;
            }
            startSolrerexMonitor(statusUpgrade);
            return true;
        }


        /// <summary>
        /// Also called by the controller through IFiscalInfoForm after a pack is enqueued. Refuses
        /// while the worker is busy. Otherwise it disables all three buttons until
        /// backgroundCmd_Completed enables them again, which stops this form from starting a second
        /// job.
        /// </summary>
        public bool startSolrerexMonitor(object monitorArg)
        {
            if (this.backgroundCmdWorker.IsBusy)
            {
                LOG.WARN("Busy BackgroundCmdWorker.");
                return false;
            }
            solrerexTxtFormChanged = false;
            this.buttonUpgradeFW.Enabled = false;
            this.buttonPrint.Enabled = false;
            this.buttonRefresh.Enabled = false;
            this.progressBarCmd.Show();
            this.progressBarCmd.Value = 0;

            this.backgroundCmdWorker.RunWorkerAsync(monitorArg);
            return true;
        }


        public void showMessageBoxWarn(string txt)
        {
            // Uses the current caption as the title, which setFormTitle fills with the device
            // name.
            showMessageBoxWarn(txt, Text);
        }


        public void showMessageBoxWarn(string txt, string txtTitle)
        {
            MessageBox.Show(txt, txtTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }


        /// <summary>
        /// Called by the controller with the pack name; null or empty shows a fallback label
        /// instead.
        /// </summary>
        void IFiscalInfoForm.setFormTitle(string newTitle)
        {
            Text = "Состояние: " + (string.IsNullOrEmpty(newTitle) ? "Не определён" : newTitle);
        }


        /// <summary>
        /// Called by refreshFiscal when the device queue changes, so output from another queue does
        /// not remain on screen or in the print list.
        /// </summary>
        void IFiscalInfoForm.resetForm()
        {
            solrerexTxtForm.Clear();
            solrerexTxtFormChanged = false;
            richTextBox1.Clear();
        }


        /// <summary>
        /// Cancels the monitor and drops the controller's queue reference for every close reason.
        /// Only a user close is turned into a hide, so the same instance can be shown again through
        /// makeVisible. Other reasons, such as application exit, let the close go ahead.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs eventArgs)
        {
            base.OnFormClosing(eventArgs);

            backgroundCmdWorker.CancelAsync();
            currFormCtrl.onCloseForm();

            if (CloseReason.UserClosing != eventArgs.CloseReason)
            {
                return;
            }

            // Нужно скрыть форму вместо действительного закрытия.
            Hide();
            eventArgs.Cancel = true;
        }


        /// <summary>
        /// Does nothing while no printable text is stored or while firmware is flashing. Otherwise
        /// it frames the stored lines with fixed header and footer commands, puts the form caption
        /// into one header command, and submits the pack. A failure to add any command aborts
        /// without sending.
        /// </summary>
        private void buttonPrint_Click(object sender, EventArgs e)
        {
            if (solrerexTxtForm.Count == 0)
            {
                return;
            }

            if (currFormCtrl.isFlashingFW())
            {
                showMessageBoxWarn(TXT_INFO_UPGRADING_FW);
                return;
            }

            FiscalCmdPack cmdPack = new FiscalCmdPack();
            // cmd is assigned inside each test, so after the short-circuit it names the command
            // that failed.
            string cmd;

            if (!cmdPack.addSolrerexCmd(cmd = "<DO CHECK='TXT'/>")
                || !cmdPack.addSolrerexCmd(cmd = "<ADD LINE='1'/>")
                || !cmdPack.addSolrerexCmd(cmd = "<ADD FEED='15'/>")
                || !cmdPack.addSolrerexCmd(cmd = "<ADD FORM='012201'><TEXT>" + this.Text + "</TEXT></ADD>") 
                || !cmdPack.addSolrerexCmd(cmd = "<ADD FEED='10'/>")
                )
            {
                LOG.WARN("Failed add cmd to pack '" + cmd + "'.");
                return;
            }

            foreach (string printTxt in solrerexTxtForm)
            {
                if (!cmdPack.addSolrerexCmd(printTxt))
                {
                    LOG.WARN("Failed add cmd to pack '" + printTxt + "'.");
                    return;
                }
            }

            if (!cmdPack.addSolrerexCmd(cmd = "<ADD LINE='1'/>")
                || !cmdPack.addSolrerexCmd(cmd = "<DO CHECK='CLOSE'/>")
                || !cmdPack.addSolrerexCmd(cmd = "<PRINT/>"))
            {
                LOG.WARN("Failed add cmd to pack '" + cmd + "'.");
                return;
            }

            // The controller shows its own message when it refuses; the result is not used here.
            currFormCtrl.addCmdPack(cmdPack, FISCAL_CMD_TIMEOUT_MILLIS_5, postRunCmdPack, httpClientCfg);
        }


        /// <summary>
        /// Clears the screen and the print list first. If an upgrade is in progress, its monitor is
        /// attached and no query is sent. Commands that fail to be added are only logged, and the
        /// pack is sent with the rest.
        /// </summary>
        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            richTextBox1.Clear();
            solrerexTxtForm.Clear();

            StatusUpgradeFW statusUpgrade = 0;
            if (startMonitorUpgradeFW(out statusUpgrade)
                && StatusUpgradeFW.PROCESSING == statusUpgrade)
            {
                return;
            }

            if (currFormCtrl.isFlashingFW())
            {
                showMessageBoxWarn(TXT_INFO_UPGRADING_FW);
                return;
            }

            FiscalCmdPack cmdPack = new FiscalCmdPack();
            foreach (string cmdTxt in StatusCmdPack)
            {
                if (!cmdPack.addSolrerexCmd(cmdTxt))
                {
                    LOG.WARN("Failed add cmd to pack '" + cmdTxt + "'.");
                }
            }

            currFormCtrl.addCmdPack(cmdPack, FISCAL_CMD_TIMEOUT_MILLIS_5, postRunCmdPack, httpClientCfg);
        }


        /// <summary>
        /// Same prelude as the Test button. The controller then checks for and starts the upgrade,
        /// and the monitor is attached only when the status right after the start is PROCESSING.
        /// </summary>
        private void buttonUpgradeFW_Click(object sender, EventArgs e)
        {
            richTextBox1.Clear();
            solrerexTxtForm.Clear();

            StatusUpgradeFW statusUpgrade = 0;
            if (startMonitorUpgradeFW(out statusUpgrade)
                && StatusUpgradeFW.PROCESSING == statusUpgrade)
            {
                return;
            }
            if (currFormCtrl.isFlashingFW())
            {
                showMessageBoxWarn(TXT_INFO_UPGRADING_FW);
                return;
            }

            statusUpgrade = 0;
            if (currFormCtrl.startUpgradeFW(out statusUpgrade))
            {
                startSolrerexMonitor(statusUpgrade);
            }
        }


        /// <summary>
        /// components is never assigned in the shown code, so only base.Dispose runs; it also
        /// disposes the controls held in Controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Lays out a read-only text box filling the top, with the progress bar and three buttons
        /// anchored to the bottom. Button images and the icon come from the form's resources.
        /// TopMost keeps the window above other windows.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FiscalInfoForm));
            this.buttonPrint = new Button();
            this.buttonRefresh = new Button();
            this.richTextBox1 = new RichTextBox();
            this.progressBarCmd = new ProgressBar();
            this.buttonUpgradeFW = new Button();
            this.SuspendLayout();
            // 
            // buttonPrint
            // 
            this.buttonPrint.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonPrint.Image = (Image)resources.GetObject("buttonPrint.Image");
            this.buttonPrint.ImageAlign = ContentAlignment.MiddleLeft;
            this.buttonPrint.Location = new Point(385, 385);
            this.buttonPrint.Name = "buttonPrint";
            this.buttonPrint.Size = new Size(86, 40);
            this.buttonPrint.TabIndex = 0;
            this.buttonPrint.Text = "Печать";
            this.buttonPrint.TextAlign = ContentAlignment.MiddleRight;
            this.buttonPrint.UseVisualStyleBackColor = true;
            this.buttonPrint.Click += new EventHandler(this.buttonPrint_Click);
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonRefresh.Image = (Image)resources.GetObject("buttonRefresh.Image");
            this.buttonRefresh.ImageAlign = ContentAlignment.MiddleLeft;
            this.buttonRefresh.Location = new Point(316, 385);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new Size(68, 40);
            this.buttonRefresh.TabIndex = 1;
            this.buttonRefresh.Text = "Тест";
            this.buttonRefresh.TextAlign = ContentAlignment.MiddleRight;
            this.buttonRefresh.UseVisualStyleBackColor = true;
            this.buttonRefresh.Click += new EventHandler(this.buttonRefresh_Click);
            // 
            // richTextBox1
            // 
            this.richTextBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.richTextBox1.Location = new Point(4, 3);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ReadOnly = true;
            this.richTextBox1.Size = new Size(467, 376);
            this.richTextBox1.TabIndex = 2;
            this.richTextBox1.Text = "";
            // 
            // progressBarCmd
            // 
            this.progressBarCmd.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.progressBarCmd.Location = new Point(4, 387);
            this.progressBarCmd.Name = "progressBarCmd";
            this.progressBarCmd.Size = new Size(210, 32);
            this.progressBarCmd.TabIndex = 3;
            // 
            // buttonUpgradeFW
            // 
            this.buttonUpgradeFW.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonUpgradeFW.Image = (Image)resources.GetObject("buttonUpgradeFW.Image");
            this.buttonUpgradeFW.ImageAlign = ContentAlignment.MiddleLeft;
            this.buttonUpgradeFW.Location = new Point(220, 385);
            this.buttonUpgradeFW.Name = "buttonUpgradeFW";
            this.buttonUpgradeFW.Size = new Size(94, 40);
            this.buttonUpgradeFW.TabIndex = 4;
            this.buttonUpgradeFW.Text = "Обновить";
            this.buttonUpgradeFW.TextAlign = ContentAlignment.MiddleRight;
            this.buttonUpgradeFW.UseVisualStyleBackColor = true;
            this.buttonUpgradeFW.Click += new EventHandler(this.buttonUpgradeFW_Click);
            // 
            // FiscalInfoForm
            // 
            this.AutoScaleDimensions = new SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(475, 429);
            this.Controls.Add(this.buttonUpgradeFW);
            this.Controls.Add(this.progressBarCmd);
            this.Controls.Add(this.richTextBox1);
            this.Controls.Add(this.buttonRefresh);
            this.Controls.Add(this.buttonPrint);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MinimumSize = new Size(490, 460);
            this.Name = "FiscalInfoForm";
            this.Text = "FiscalInfoForm";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }



    /// <summary>
    /// Links the form to one device. It holds the MAC, the device's executable-pack queue from
    /// IFiscalCmdPack and the last pack submitted. It runs the checks that must pass before a pack
    /// is enqueued or an upgrade starts, and calls back into the form through IFiscalInfoForm.
    /// </summary>
    public class FiscalInfoFormCtrl
    {
        /// <summary>
        /// The constructor accepts null here and only logs it.
        /// </summary>
        private readonly IFiscalInfoForm thisForm = null;
        private readonly IFiscalCmdPack fiscalCmdPack = null;
        private string currFiscalMac = null;
        /// <summary>
        /// Null until init and after onCloseForm. addCmdPack refuses a pack while it is null or not
        /// empty.
        /// </summary>
        private ConcurrentQueue<IExeCmdPack> exeCmdQueue = null;
        /// <summary>
        /// The pack enqueued last. It blocks new packs until it reports completion, enables display
        /// of FormTxtLine output, and is cleared when the queue changes.
        /// </summary>
        private FiscalCmdPack lastFiscalCmdPack = null;
        private readonly IFiscalStatusGet fiscalStatusGet;
        private readonly ISolrerexUpgrade solrerexUpgrade;



        public FiscalInfoFormCtrl(IFiscalInfoForm currForm, 
             IFiscalCmdPack fiscalCmdPack_, IFiscalStatusGet fiscalStatusGet_, ISolrerexUpgrade solrerexUpgrade_)
        {
            if (currForm == null)
            {
                LOG.WARN("Null IFiscalInfoForm.");
            }
            this.thisForm = currForm;
            fiscalCmdPack = fiscalCmdPack_;
            fiscalStatusGet = fiscalStatusGet_;
            solrerexUpgrade = solrerexUpgrade_;
        }



        /// <summary>
        /// The MAC must be set before refreshFiscal, which uses it to look up the queue.
        /// </summary>
        public void init(string fiscalMac)
        {
            currFiscalMac = fiscalMac;
            this.refreshFiscal();
        }

        public string getCurrFiscalMAC()
        {
            return currFiscalMac;
        }


        /// <summary>
        /// Compares queue references. A different queue, including a real one after onCloseForm set
        /// the field to null, clears the form and forgets the last pack. With no IFiscalCmdPack the
        /// queue stays null and the title shows the fallback label.
        /// </summary>
        private void refreshFiscal()
        {
            string cmdPackName = null;
            ConcurrentQueue<IExeCmdPack> cmdPackQueue = null;
            if (fiscalCmdPack != null)
            {
                cmdPackQueue = fiscalCmdPack.getExeCmdPack(currFiscalMac, out cmdPackName);
            }

            if (exeCmdQueue != cmdPackQueue)
            {
                lastFiscalCmdPack = null;
                thisForm.resetForm();
            }

            exeCmdQueue = cmdPackQueue;
            if (thisForm != null)
            {
                thisForm.setFormTitle(cmdPackName);
            }
        }


        /// <summary>
        /// Refreshes only the caption; the returned queue is ignored.
        /// </summary>
        public void refreshFormTitle()
        {
            string cmdPackName = null;
            if (fiscalCmdPack == null || thisForm == null)
            {
                return;
            }
            fiscalCmdPack.getExeCmdPack(currFiscalMac, out cmdPackName);
            thisForm.setFormTitle(cmdPackName);
        }


        // возвращается последняя добавленная команда, но выполняться могут предыдущие.
        public FiscalCmdPack getLastFiscalCmdPack()
        {
            return lastFiscalCmdPack;
        }


        /// <summary>
        /// The percentage is returned through the out parameter for the current MAC.
        /// </summary>
        public StatusUpgradeFW getStatusUpgradeFW(out int persentProgress)
        {
            return this.fiscalStatusGet.getStatusUpgradeFW(this.currFiscalMac, out persentProgress);
        }


        /// <summary>
        /// startInx is the first record to return; the upgrade monitor passes the number of records
        /// already shown.
        /// </summary>
        public TxtRecord[] getTxtRecordsUpradeFW(int startInx = 0)
        {
            return this.fiscalStatusGet.getTxtRecordsUpradeFW(this.currFiscalMac, startInx);
        }

        
        /// <summary>
        /// With the queue dropped, addCmdPack refuses packs while the form is hidden, and the next
        /// init sees a changed queue and resets the form.
        /// </summary>
        public void onCloseForm()
        {
            exeCmdQueue = null;
        }


        /// <summary>
        /// Each refusal shows its own message box and returns false. After the provider accepts the
        /// upgrade, the status is read once, and true is returned only when it is PROCESSING, so an
        /// upgrade that ends at once is not monitored.
        /// </summary>
        public bool startUpgradeFW(out StatusUpgradeFW statusUpgrade_)
        {
            statusUpgrade_ = 0;
            string currFiscalFW = null;
            FiscalInfoFW availableFW = fiscalStatusGet.getAvailableInfoFW(currFiscalMac, out currFiscalFW);
            if (availableFW == null || availableFW.imgInfoFW == null)
            {
                thisForm.showMessageBoxWarn("Нет данных о доступном обновлении FW."
                    , "Обновление FW отменено.");
                return false;
            }

            // The installed version comes back in currFiscalFW. An update to the same version
            // string is refused.
            if (string.Compare(currFiscalFW, availableFW.imgInfoFW.fwVersion) == 0)
            {
                thisForm.showMessageBoxWarn(
                    "Установленная версия FW " + currFiscalFW + " совпадает с версией на обновление FW."
                    , "Обновление FW отменено.");
                return false;
            }

            if (!solrerexUpgrade.startUpgradeFW(availableFW))
            {
                thisForm.showMessageBoxWarn("Не удалось начать это обновление до версии FW "
                    + availableFW.imgInfoFW.fwVersion + "."
                    , "Обновление FW отменено.");
                return false;
            }

            int progr;
            return (StatusUpgradeFW.PROCESSING == (statusUpgrade_  = getStatusUpgradeFW(out progr)));
        }


        /// <summary>
        /// The title refresh and the reset of the post-run converter happen before any check, so a
        /// refused call still performs them. The checks run in order: null pack, no queue, queue
        /// not empty, previous pack unfinished, firmware flashing. Then the executable pack is
        /// built with the timeout, enqueued and recorded as the last pack.
        /// </summary>
        public bool addCmdPack(FiscalCmdPack newCmdPack, int cmdTimeoutMillis,
            PostRunCmdPack postRunCmdPack, SolrerexHttpClientCfg httpClientCfg_)
        {
            refreshFormTitle();

            if (postRunCmdPack != null)
            {
                postRunCmdPack.resetObj(httpClientCfg_, fiscalStatusGet);
            }

            if (newCmdPack == null)
            {
                showMessageBoxWarn("Пустой пакет команд Solrerex-KKT.");
                return false;
            }

            if (exeCmdQueue == null)
            {
                showMessageBoxWarn("Не найден Solrerex KKT.");
                return false;
            }

            // Any pack still waiting in the queue blocks a new one.
            if (!exeCmdQueue.IsEmpty)
            {
                showMessageBoxWarn("Solrerex KKT занят другой задачей.");
                return false;
            }

            if (lastFiscalCmdPack != null && !lastFiscalCmdPack.isExeComplete())
            {
                showMessageBoxWarn("Предыдущая задача ещё на исполнении.");
                return false;
            }

            if (this.isFlashingFW())
            {
                showMessageBoxWarn(FiscalInfoForm.TXT_INFO_UPGRADING_FW);
                return false;
            }

            // A null result is only logged; no message box is shown.
            IExeCmdPack exeCmdPack = newCmdPack.createExePack(cmdTimeoutMillis);
            if (exeCmdPack == null)
            {
                LOG.WARN("Not created IExeCmdPack");
                return false;
            }

            exeCmdQueue.Enqueue(exeCmdPack);
            lastFiscalCmdPack = newCmdPack;

            if (newCmdPack == null || !newCmdPack.isLockedPack())
            {
                LOG.WARN("NULL or not ready CmdPack.");
                return false;
            }

            if (thisForm != null)
            {
                // If the form's worker is busy, the enqueued pack is not monitored and its output
                // does not appear.
                if (!thisForm.startSolrerexMonitor(newCmdPack))
                {
                    LOG.WARN("Failed to start CmdMonitor in Form.");
                }
            }

            return true;
        }


        /// <summary>
        /// Every warning is logged; the box appears only when a form is attached.
        /// </summary>
        public void  showMessageBoxWarn(string txt)
        {
            LOG.WARN("MessageBoxWarn " + txt + ".");
            if (this.thisForm == null)
            {
                return;
            }
            this.thisForm.showMessageBoxWarn(txt);
        }



        public bool isFlashingFW()
        {
            return this.fiscalStatusGet.isFlashingFW(currFiscalMac);
        }

    }///class FiscalInfoFormCtrl
    
}///namespace
