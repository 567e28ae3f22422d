using System.Drawing;
using System.Windows.Forms;
using selteVan;

namespace braneLix.Tray
{
    /// <summary>
    /// Класс работы со строкой печатной формы
    /// </summary>
    public class FormTxtLine
    {
        /// <summary>
        /// Текст в строке
        /// </summary>
        public readonly string txt;
        /// <summary>
        /// Выравнивание текста в строке
        /// </summary>
        public readonly HorizontalAlignment horzAlign;
        /// <summary>
        /// Цвет текста
        /// </summary>
        public readonly Color txtClr;
        /// <summary>
        /// Текст полужирным
        /// </summary>
        public readonly bool boldFont;

        /// <summary>
        /// False keeps the line on screen only: getSolrerexTxt returns null for it, so it never
        /// reaches the printer markup.
        /// </summary>
        private readonly bool printableSolrerex;

        public FormTxtLine(string txt_) : this(txt_, HorizontalAlignment.Left, Color.Black, false, true)
        {
        }

        public FormTxtLine(string txt_, Color txtClr_) : this(txt_, HorizontalAlignment.Left, txtClr_, false, true)
        {
        }

        public FormTxtLine(string txt_, HorizontalAlignment horzAlign_) : this(txt_ , horzAlign_, Color.Black, false, true)
        {
        }

        public FormTxtLine(string txt_, HorizontalAlignment horzAlign_, Color txtClr_, bool boldFont_) : this(txt_, horzAlign_, txtClr_, boldFont_, true)
        {
        }

        public FormTxtLine(string txt_, HorizontalAlignment horzAlign_, Color txtClr_, bool boldFont_, bool printableSolrerex_)
        {
            txt = txt_;
            horzAlign = horzAlign_;
            txtClr = txtClr_;
            boldFont = boldFont_;
            printableSolrerex = printableSolrerex_;
        }

        public string getSolrerexTxt()
        {
            // Null means nothing to print; an empty text is treated like a screen-only line rather
            // than sent as an empty ADD element.
            if (printableSolrerex == false || string.IsNullOrEmpty(txt))
            {
                return null;
            }

            // Only "0" and "2" are produced for the bold digit.
            string bold = "0";
            if (boldFont)
            {
                bold = "2";
            }

            string align = null;
            switch (horzAlign)
            {
                case HorizontalAlignment.Right:
                    align = "2";
                    break;
                case HorizontalAlignment.Center:
                    align = "1";
                    break;
                // Left and any other alignment value print as left-aligned.
                default:
                    align = "0";
                    break;
            }

            // The FORM code puts the bold digit second and the alignment digit last; for example,
            // bold centred text gives FORM='020001'. The text is escaped for XML.
            return $"<ADD FORM='0{bold}000{align}'><TEXT>{System.Security.SecurityElement.Escape(txt)}</TEXT></ADD>";
        }

        public override string ToString()
        {
            return txt;
        }

        // Создать строку с ошибкой,
        // записанной в шрифт "По умолчанию"(00)
        public static FormTxtLine NewErrLine(string txt_)
        {
            // Red, left-aligned, not bold and still printable.
            return new FormTxtLine(txt_, Color.Red);
        }

        public static FormTxtLine NewNonPrintable(string txt_, Color txtClr_)
        {
            return new FormTxtLine(txt_, HorizontalAlignment.Left, txtClr_, false, false);
        }

        public static FormTxtLine FromTxtRecord(TxtRecord txtRec)
        {
            // A null record yields a null line, so callers must check the result.
            if (txtRec == null)
            {
                return null;
            }

            // For example, 14:05 on 3 March 2024 at UTC+3 gives "14:05 03.03.2024 UTC(+03)"
            // followed by the record text.
            string txt = txtRec.recTime.ToString("HH:mm dd.MM.yyyy UTC(zz)") + " " + txtRec.txt;

            FormTxtLine result = null;
            switch (txtRec.recType)
            {
                case TxtRecord.RecType.ERR:
                    result = new FormTxtLine(txt, HorizontalAlignment.Left, Color.Red, true);
                    break;
                case TxtRecord.RecType.SUCCESS:
                    result = new FormTxtLine(txt, HorizontalAlignment.Left, Color.Green, true);
                    break;
                // Records of any other type get the default black, non-bold line.
                default:
                    result = new FormTxtLine(txt);
                    break;
            }

            return result;
        }
    }
}
