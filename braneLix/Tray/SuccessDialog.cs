/*
 * Shows a fixed-size modal confirmation after a successful upload, with the ticket number in the
 * text when one was returned. A copy button puts that number on the clipboard and is disabled when
 * the ticket is blank. The OK button closes the dialog with DialogResult.OK, and because it is
 * both the accept and cancel button, Enter and Esc close it the same way.
 */
using System.Drawing;
using System.Runtime.Versioning;
using System.Windows.Forms;

namespace braneLix.Tray
{
    /// <summary>
    /// Диалог успешной отправки лог-файлов: заголовок «Отправка завершена»,
    /// текст с номером заявки и кнопка копирования номера в буфер обмена.
    /// </summary>
    [SupportedOSPlatform("windows7.0")]
    public sealed class SuccessDialog : Form
    {
        public SuccessDialog(string ticket)
        {
            this.Text = "Отправка завершена";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.ClientSize = new Size(400, 140);

            UiTheme.ApplyForm(this);

            var lblMsg = new Label
            {
                AutoSize = false,
                Location = new Point(16, 18),
                Size = new Size(368, 55),
                Text = string.IsNullOrWhiteSpace(ticket)
                    ? "Данные успешно отправлены."
                    : "Данные успешно отправлены.\nНомер заявки: " + ticket
            };

            var btnCopy = new Button
            {
                Text = "Копировать номер",
                Size = new Size(160, 30),
                Location = new Point(16, 92),
                Enabled = !string.IsNullOrWhiteSpace(ticket)
            };
            UiTheme.StyleAccentButton(btnCopy);
            btnCopy.Click += (s, e) =>
            {
                try
                {
                    // The null guard gives an empty string; any clipboard exception is swallowed
                    // and the button caption stays unchanged.
                    Clipboard.SetText(ticket ?? "");
                    btnCopy.Text = "Скопировано ✓";
                }
                catch { /* буфер обмена недоступен — не критично */ }
            };

            var btnOk = new Button
            {
                Text = "OK",
                DialogResult = DialogResult.OK,
                Size = new Size(90, 30),
                Location = new Point(294, 92)
            };
            UiTheme.StyleSecondaryButton(btnOk);

            this.Controls.AddRange(new Control[] { lblMsg, btnCopy, btnOk });
            this.AcceptButton = btnOk;
            this.CancelButton = btnOk;
        }
    }
}
