/*
 * Collects a cash register number and a problem description, packs the diagnostic logs into a ZIP
 * and either uploads it or lets the user save it to disk. makeVisible prepares each showing: it
 * stores the HTTP client configuration, fills the number selector or switches to manual 15-digit
 * entry, and clears the comment. Send checks the number through tryResolveKkm and hands a SendArgs
 * snapshot to a BackgroundWorker. The worker builds the archive, checks the server address, size
 * and reachability, and uploads, returning a SendResult. worker_Completed then re-enables the
 * controls on the UI thread, shows the outcome and offers a save dialog when the archive can't be
 * sent. Save to disk builds the archive on the UI thread and goes straight to the save dialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Windows.Forms;
using selteVan;

namespace braneLix.Tray
{
    /// <summary>
    /// Диалоговое окно отправки комплекта диагностики BraneLix:
    /// выбор номера кассы, описание проблемы, кнопки «Отправить» / «Сохранить на диске» / «Отмена»,
    /// фоновая сборка ZIP-архива с ProgressBar. Окно немодальное.
    /// </summary>
    [SupportedOSPlatform("windows7.0")]
    public class SendLogForm : Form
    {
        /// <summary>
        /// Limits the comment box through MaxLength, and updateCounter subtracts the typed length
        /// from it to show how many characters are left.
        /// </summary>
        private const int MAX_COMMENT = 1000;

        private readonly Label lblKkmInfo;
        private readonly ComboBox cmbKkm;
        private readonly TextBox txtKkmManual;
        private readonly Label lblComment;
        private readonly TextBox txtComment;
        private readonly Label lblCounter;
        private readonly Button btnSend;
        private readonly Button btnSaveToDisk;
        private readonly Button btnCancel;
        private readonly ProgressBar progressBar;
        /// <summary>
        /// Runs worker_DoWork off the UI thread; btnSend_Click and btnSaveToDisk_Click check IsBusy
        /// so that no second run starts while one is active.
        /// </summary>
        private readonly BackgroundWorker worker;

        /// <summary>Конфигурация HTTP-клиента для определения адреса сервера.</summary>
        private SolrerexHttpClientCfg httpClientCfg;

        /// <summary>true — кассиру нужен ручной ввод номера ККТ.</summary>
        private bool manualMode = false;

        /// <summary>
        /// Builds the whole layout in code from fixed coordinates with margin M; the anchors let
        /// the comment box stretch and keep the buttons in the bottom-right corner when the form is
        /// resized.
        /// </summary>
        public SendLogForm()
        {
            this.Text = "Отправить лог. файлы";
            // Every control position below is computed from this width, so changing it shifts the
            // whole layout.
            this.ClientSize = new Size(460, 384);
            this.MinimumSize = new Size(420, 360);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormBorderStyle = FormBorderStyle.Sizable;
            this.MaximizeBox = false;
            this.ShowInTaskbar = false;

            UiTheme.ApplyForm(this);

            // With the 460-pixel client width, innerWidth is 460 - 2*12 = 436, the width each
            // full-row control gets.
            const int M = 12;
            int width = ClientSize.Width;
            int innerWidth = width - 2 * M;

            // ---- номер кассы ----
            lblKkmInfo = new Label {
                Location = new Point(M, 9),
                Size = new Size(innerWidth, 38),
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
            };

            // The combo box and the manual text box share one location; makeVisible shows exactly
            // one of them depending on how the number was obtained.
            cmbKkm = new ComboBox {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Location = new Point(M, 50),
                Size = new Size(innerWidth, 23),
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
                Visible = false,
            };

            // MaxLength matches the exact 15 digits that tryResolveKkm later demands.
            txtKkmManual = new TextBox {
                Location = new Point(M, 50),
                Size = new Size(innerWidth, 23),
                MaxLength = 15,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
                Visible = false,
            };
            // Only digits and control characters such as Backspace get through; tryResolveKkm
            // still checks length and digits again before the number is used.
            txtKkmManual.KeyPress += (s, ev) =>
            {
                if (!char.IsControl(ev.KeyChar) && !char.IsDigit(ev.KeyChar))
                    ev.Handled = true;
            };

            // ---- комментарий ----
            lblComment = new Label {
                Text = "Описание проблемы:",
                Location = new Point(M, 84),
                Size = new Size(innerWidth, 18),
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
            };

            // Anchored on all four sides, this is the only control that grows vertically when the
            // form is resized.
            txtComment = new TextBox {
                Location = new Point(M, 104),
                Size = new Size(innerWidth, 182),
                Multiline = true,
                ScrollBars = ScrollBars.Vertical,
                MaxLength = MAX_COMMENT,
                BackColor = UiTheme.CardBack,
                BorderStyle = BorderStyle.FixedSingle,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom,
            };
            // Keeps the remaining-characters label current on every edit, including the Clear call
            // in makeVisible.
            txtComment.TextChanged += (s, ev) => updateCounter();

            // Anchored to the bottom, so the counter stays under the comment box as it grows.
            lblCounter = new Label {
                Location = new Point(M, 292),
                Size = new Size(innerWidth, 18),
                TextAlign = ContentAlignment.MiddleRight,
                ForeColor = Color.FromArgb(112, 112, 112),
                Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom,
            };

            // Marquee style because the worker reports no progress percentage; setBusy only
            // toggles its visibility.
            progressBar = new ProgressBar {
                Location = new Point(M, 314),
                Size = new Size(innerWidth, 20),
                Style = ProgressBarStyle.Marquee,
                Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom,
                Visible = false,
            };

            // ---- кнопки ----
            const int btnW = 80, btnH = 30, btnGap = 8, btnY = 352;
            const int btnSaveW = 140;
            // Total width of the button row: 2*80 + 140 + 2*8 = 316 pixels.
            int totalW = 2 * btnW + btnSaveW + 2 * btnGap;
            // Right-aligns the row inside the margin: 460 - 12 - 316 = 132, so Send starts at
            // x=132, Save at 220 and Cancel at 368, ending at 448.
            int startX = width - M - totalW;

            btnSend = new Button {
                Text = "Отправить",
                Location = new Point(startX, btnY),
                Size = new Size(btnW, btnH),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
            };
            UiTheme.StyleAccentButton(btnSend);
            btnSend.Click += btnSend_Click;

            btnSaveToDisk = new Button {
                Text = "Сохранить на диске",
                Location = new Point(startX + btnW + btnGap, btnY),
                Size = new Size(btnSaveW, btnH),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
            };
            UiTheme.StyleSecondaryButton(btnSaveToDisk);
            btnSaveToDisk.Click += btnSaveToDisk_Click;

            btnCancel = new Button {
                Text = "Отмена",
                Location = new Point(startX + btnW + btnSaveW + 2 * btnGap, btnY),
                Size = new Size(btnW, btnH),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
            };
            UiTheme.StyleSecondaryButton(btnCancel);
            // Cancel only hides the form, matching OnFormClosing, so the same instance and its
            // worker are kept for reuse.
            btnCancel.Click += (s, ev) => this.Hide();

            this.Controls.AddRange(new Control[] {
                lblKkmInfo, cmbKkm, txtKkmManual,
                lblComment, txtComment, lblCounter, progressBar,
                btnSend, btnSaveToDisk, btnCancel
            });

            // Cancellation support is switched on, though the handlers shown here never request
            // it.
            worker = new BackgroundWorker { WorkerSupportsCancellation = true };
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_Completed;

            // Fills the counter label once before the first TextChanged, showing the full 1000
            // characters.
            updateCounter();
        }

        /// <summary>
        /// Показать окно для отправки. Если список номеров пуст, номер кассы
        /// определяется из журнала BraneLix.log, а при неудаче вводится вручную.
        /// </summary>
        /// <param name="fiscalSNs">Известные номера ККТ.</param>
        /// <param name="cfg">Конфигурация HTTP-клиента для определения адреса сервера.</param>
        public void makeVisible(string[] fiscalSNs, SolrerexHttpClientCfg cfg)
        {
            // Stored for btnSend_Click, which copies it into SendArgs so the worker reads its own
            // reference.
            httpClientCfg = cfg;

            // Null, empty and blank entries are dropped before Trim. Distinct runs after Trim, so
            // " 123" and "123" become one entry.
            string[] kkmSNs = (fiscalSNs ?? Array.Empty<string>())
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Select(s => s.Trim())
                .Distinct()
                .ToArray();

            // No usable numbers: a serial found in the log file is shown read-only, otherwise the
            // form switches to manual entry.
            if (kkmSNs.Length == 0)
            {
                string serial = LogSender.TryFindSerialFromLog();
                if (!string.IsNullOrEmpty(serial))
                {
                    manualMode = false;
                    txtKkmManual.Visible = false;
                    cmbKkm.Visible = true;
                    cmbKkm.Items.Clear();
                    cmbKkm.Items.Add(serial);
                    cmbKkm.SelectedIndex = 0;
                    // A single fixed entry needs no choice, so the box is shown but disabled.
                    cmbKkm.Enabled = false;
                    lblKkmInfo.Text = "Номер кассы (ККТ) определён из журнала BraneLix.log:";
                }
                else
                {
                    // manualMode changes how tryResolveKkm reads the number and which input
                    // setBusy re-enables after a send.
                    manualMode = true;
                    txtKkmManual.Visible = true;
                    cmbKkm.Visible = false;
                    txtKkmManual.Text = "";
                    lblKkmInfo.Text = "Номер кассы не определён. Введите номер ККТ (ровно 15 цифр). " +
                                      "Старшие 4 разряда будут заменены на 9999 — признак ручного ввода.";
                }
            }
            else if (kkmSNs.Length == 1)
            {
                // One known number is shown read-only in the same way as the number taken from the
                // log.
                manualMode = false;
                txtKkmManual.Visible = false;
                cmbKkm.Visible = true;
                cmbKkm.Items.Clear();
                cmbKkm.Items.Add(kkmSNs[0]);
                cmbKkm.SelectedIndex = 0;
                cmbKkm.Enabled = false;
                lblKkmInfo.Text = "Номер кассы (ККТ):";
            }
            else
            {
                // Several numbers: the first is preselected and the list is enabled so the cashier
                // can pick another.
                manualMode = false;
                txtKkmManual.Visible = false;
                cmbKkm.Visible = true;
                cmbKkm.Items.Clear();
                foreach (string s in kkmSNs)
                    cmbKkm.Items.Add(s);
                cmbKkm.SelectedIndex = 0;
                cmbKkm.Enabled = true;
                lblKkmInfo.Text = "Выберите номер кассы (ККТ) из списка:";
            }

            // Each showing starts with an empty comment and a hidden progress bar.
            txtComment.Clear();
            updateCounter();
            progressBar.Visible = false;

            // Show keeps the window modeless; restoring from Minimized, Activate and BringToFront
            // bring an already open, minimized or covered window to the front.
            this.Show();
            if (this.WindowState == FormWindowState.Minimized)
                this.WindowState = FormWindowState.Normal;
            this.Activate();
            this.BringToFront();
        }

        private void updateCounter()
        {
            // For example, after 250 typed characters the label reads 1000 - 250 = 750.
            int left = MAX_COMMENT - txtComment.TextLength;
            lblCounter.Text = $"Осталось символов: {left}";
        }

        /// <summary>
        /// Определяет номер ККТ, под которым отправляется архив.
        /// При ручном вводе старшие 4 разряда заменяются на «9999» (признак подмены).
        /// </summary>
        /// <param name="kkm">Номер ККТ для архива (информационная часть имени файла).</param>
        /// <param name="realSn">Фактический номер ККТ/ФН для чтения логов из папки.</param>
        /// <param name="error">Текст ошибки, если номер не определён; иначе null.</param>
        /// <returns>true — номер определён, отправку можно продолжать.</returns>
        private bool tryResolveKkm(out string kkm, out string realSn, out string error)
        {
            // The out values start as empty strings and a null error so that every return path
            // leaves them set.
            kkm = "";
            realSn = "";
            error = null;

            if (manualMode)
            {
                string manual = txtKkmManual.Text.Trim();
                // Trimmed input must be exactly 15 characters, all digits; anything else returns
                // false with the warning text for the caller to show.
                if (manual.Length != 15 || !manual.All(char.IsDigit))
                {
                    error = "Введите номер ККТ, состоящий ровно из 15 цифр.";
                    return false;
                }
                realSn = manual;
                // The first four digits are replaced, the rest kept: manual input 123456789012345
                // gives kkm 999956789012345 while realSn stays 123456789012345 for finding the log
                // folder.
                kkm = "9999" + manual.Substring(4);
                return true;
            }

            // Outside manual mode the number comes from the combo box, whose SelectedItem is null
            // only if makeVisible left no selection.
            if (cmbKkm.SelectedItem == null)
            {
                error = "Выберите номер кассы.";
                return false;
            }
            // For a listed number the archive name and the log lookup use the same value.
            kkm = cmbKkm.SelectedItem.ToString();
            realSn = kkm;
            return true;
        }

        private void btnSend_Click(object sender, EventArgs e)
        {
            // Ignores clicks while a send is running; setBusy also disables the button then.
            if (worker.IsBusy) return;

            if (!tryResolveKkm(out string kkm, out string realSn, out string error))
            {
                MessageBox.Show(error, this.Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Everything the worker needs is copied into a SendArgs here, on the UI thread, so
            // worker_DoWork never reads the controls.
            var args = new SendArgs
            {
                kkm = kkm,
                realSn = realSn,
                comment = txtComment.Text,
                appVersion = Program.GetAppVersion(),
                httpClientCfg = this.httpClientCfg
            };

            // Controls are locked before the worker starts and unlocked again in worker_Completed.
            setBusy(true);
            worker.RunWorkerAsync(args);
        }

        private void btnSaveToDisk_Click(object sender, EventArgs e)
        {
            // Also refused while a background send runs, so both paths never build an archive at
            // once.
            if (worker.IsBusy) return;

            if (!tryResolveKkm(out string kkm, out string realSn, out string error))
            {
                MessageBox.Show(error, this.Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                // BuildZip runs on the UI thread here, so the wait cursor is the only sign of
                // activity; the catch block resets it as well.
                this.Cursor = Cursors.WaitCursor;
                // Uses the real number to read logs from the fixed data folder, exactly as
                // worker_DoWork does.
                byte[] buf = LogSender.BuildZip(@"c:\ProgramData\.solrerex.id.data\", realSn);
                // The name carries kkm, which in manual mode has the 9999 prefix, plus a local
                // timestamp such as 20240115_093012.
                string fileName = $"SolrerexLogs_{kkm}_{DateTime.Now:yyyyMMdd_HHmmss}.zip";
                this.Cursor = Cursors.Default;

                saveArchiveLocally(new SendResult { archiveBytes = buf, fileName = fileName });
            }
            catch (Exception ex)
            {
                this.Cursor = Cursors.Default;
                MessageBox.Show("Не удалось подготовить архив: " + ex.Message, this.Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Re-enabling keeps the rules of makeVisible: the manual box only in manual mode and the
        /// combo box only when it offers more than one number.
        /// </summary>
        private void setBusy(bool busy)
        {
            btnSend.Enabled = !busy;
            btnSaveToDisk.Enabled = !busy;
            txtComment.Enabled = !busy;
            txtKkmManual.Enabled = !busy && manualMode;
            cmbKkm.Enabled = !busy && !manualMode && cmbKkm.Items.Count > 1;
            progressBar.Visible = busy;
        }

        /// <summary>
        /// Асинхронная работа: собирает zip и выполняет Ping/Upload — экранная форма
        /// с ProgressBar остаётся отзывчивой, окно приложения не «зависает».
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The worker reads only the SendArgs snapshot and hands everything back through
            // e.Result; a SendResult is always assigned, including in the catch block.
            var args = (SendArgs)e.Argument;
            var res = new SendResult();
            try
            {
                // The archive is built first, so the local-save outcomes below always carry bytes
                // to save.
                byte[] buf = LogSender.BuildZip(@"c:\ProgramData\.solrerex.id.data\", args.realSn);
                res.archiveBytes = buf;
                res.fileName = $"SolrerexLogs_{args.kkm}_{DateTime.Now:yyyyMMdd_HHmmss}.zip";

                // The out flag says whether the resolved address uses a secure channel; it drives
                // the log warning and the note added after upload.
                string baseAddr = LogSender.ResolveBaseAddress(args.httpClientCfg, out bool secure);

                // With no address the size and reachability checks are skipped and
                // worker_Completed opens the save dialog directly.
                if (string.IsNullOrEmpty(baseAddr))
                {
                    res.kind = SendResultKind.LocalSaveRequired;
                    res.message = "Адрес сервера не задан. Сохраните архив локально.";
                    e.Result = res; return;
                }

                // Передача по HTTP не зашифрована — сообщаем об этом в журнал.
                if (!secure)
                    LOG.WARN($"SendLog: отправка по незащищённому каналу HTTP '{baseAddr}'.");

                // The limit is compared in bytes; FormatSize turns both values into megabytes for
                // the message.
                if (buf.Length > 30408704L)
                {
                    res.kind = SendResultKind.TooLarge;
                    res.message =
                        $"Размер архива {FormatSize(buf.Length)} превышает " +
                        $"допустимый предел {FormatSize(30408704L)}.\n" +
                        "Архив не отправлен. Сохраните его локально.";
                    e.Result = res; return;
                }

                // Checks reachability before sending the archive; the ping error text is appended
                // on a new line when present.
                if (!LogSender.Ping(baseAddr, out string pingError))
                {
                    res.kind = SendResultKind.ServerUnavailable;
                    res.message = "Сервер недоступен." + (string.IsNullOrEmpty(pingError) ? "" : "\n" + pingError);
                    e.Result = res; return;
                }

                // Sends the archive with the comment, the number used in the file name and the
                // application version; its ok flag, message and ticket become the result.
                var uploadResult = LogSender.Upload(
                    baseAddr, buf, res.fileName, args.comment, args.kkm, args.appVersion);

                res.kind = uploadResult.ok ? SendResultKind.Success : SendResultKind.Failed;
                res.message = uploadResult.message;
                res.ticket = uploadResult.ticket;
                // After a successful upload over plain HTTP a note is added to the message.
                if (uploadResult.ok && !secure)
                    res.message += "\n(канал: HTTP)";
                e.Result = res;
            }
            catch (Exception ex)
            {
                res.kind = SendResultKind.Failed;
                res.message = "Ошибка: " + ex.Message;
                e.Result = res;
            }
        }

        /// <summary>
        /// Raised on the UI thread once worker_DoWork ends, so controls and dialogs can be used
        /// directly.
        /// </summary>
        private void worker_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // Unlocks the form before any message box, so it is usable again whatever the outcome.
            setBusy(false);

            // Covers an exception that escaped worker_DoWork; its own catch normally turns
            // failures into a Failed result instead.
            if (e.Error != null)
            {
                MessageBox.Show("Ошибка: " + e.Error.Message, this.Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            var result = e.Result as SendResult;
            // A missing result ends the call silently.
            if (result == null) return;

            switch (result.kind)
            {
                case SendResultKind.Success:
                    // The success dialog is modal over this form and disposed by the using block
                    // once it closes.
                    using (var successDlg = new SuccessDialog(result.ticket))
                        successDlg.ShowDialog(this);
                    break;
                case SendResultKind.Failed:
                    MessageBox.Show(string.IsNullOrEmpty(result.message)
                            ? "Не удалось отправить лог-файлы."
                            : result.message,
                        this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                case SendResultKind.ServerUnavailable:
                    MessageBox.Show(result.message, this.Text,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                case SendResultKind.TooLarge:
                    MessageBox.Show(result.message, this.Text,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    // After the size warning the user is offered the archive for manual transfer.
                    saveArchiveLocally(result);
                    break;
                case SendResultKind.LocalSaveRequired:
                    saveArchiveLocally(result);
                    break;
            }
        }

        /// <summary>Диалог сохранения архива в файл для ручной передачи.</summary>
        private void saveArchiveLocally(SendResult result)
        {
            // Nothing to save when no archive bytes were produced.
            if (result.archiveBytes == null) return;

            using (var dlg = new SaveFileDialog())
            {
                dlg.FileName = result.fileName;
                dlg.Filter = "ZIP архив (*.zip)|*.zip|Все файлы (*.*)|*.*";
                dlg.Title = "Сохранить архив лог-файлов";
                // Cancelling the dialog leaves the archive unsaved without any message.
                if (dlg.ShowDialog(this) != DialogResult.OK) return;

                try
                {
                    File.WriteAllBytes(dlg.FileName, result.archiveBytes);
                    MessageBox.Show("Архив сохранён:\n" + dlg.FileName, this.Text,
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Не удалось сохранить архив: " + ex.Message, this.Text,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private static string FormatSize(long bytes)
        {
            // Divides by 1024*1024; for example 1572864 bytes gives 1.50.
            double m = bytes / 1048576.0;
            return $"{m:F2} МБ";
        }

        // Скрываем, а не закрываем — окно переиспользуется.
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Only a close by the user is turned into hiding; closes for other reasons, such as
            // application exit, go through normally.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
            }
            // The base call still runs so FormClosing handlers see the cancelled or normal close.
            base.OnFormClosing(e);
        }

        /// <summary>Аргументы фоновой операции отправки.</summary>
        private sealed class SendArgs
        {
            /// <summary>
            /// Filled by btnSend_Click on the UI thread and only read by worker_DoWork.
            /// </summary>
            public string kkm = "";
            public string realSn = "";
            public string comment;
            public string appVersion = "";
            public SolrerexHttpClientCfg httpClientCfg;
        }

        /// <summary>Результат фоновой операции — обрабатывается в UI-потоке после завершения worker.</summary>
        private sealed class SendResult
        {
            /// <summary>
            /// Chosen by worker_DoWork and switched on in worker_Completed to decide between a
            /// message, the success dialog and the save dialog.
            /// </summary>
            public SendResultKind kind;
            public string message = "";
            public byte[] archiveBytes;
            public string fileName = "";
            public string ticket;
        }

        private enum SendResultKind
        {
            Success,            // отправлено успешно
            Failed,             // ошибка отправки
            ServerUnavailable,  // сервер не отвечает
            TooLarge,           // архив превышает допустимый размер — только локальное сохранение
            LocalSaveRequired   // адрес сервера не задан — только локальное сохранение
        }
    }
}
