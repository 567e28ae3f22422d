/*
 * Turns a fiscal-device command and the device's XML answer into display lines (FormTxtLine
 * arrays) for a tray form. postRun matches the command text by case-insensitive prefix against a
 * fixed set of commands and hands the answer to one static formatter per command. Each formatter
 * first checks the answer with FiscalCmd.IsXmlOK; on failure it shows the error code and text from
 * GetErrCodeXml in red, and otherwise it reads attributes of the root element through XmlDocument.
 * Several formatters also run live checks: socket connects to hosts named in the answer, HTTP
 * posts to configured addresses, and firmware and license comparisons through IFiscalStatusGet.
 * The two fields set by resetObj are the only state carried between calls, so resetObj is meant to
 * run before postRun.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Globalization;
using static selteVan.FiscalCommon;

using selteVan;
using System.Windows.Forms;

namespace braneLix.Tray
{
    public class PostRunCmdPack
    {
        /// <summary>
        /// HTTP addresses used only by the OKP status formatter; while null or empty, the
        /// personal-cabinet server is shown as not set and no HTTP check runs.
        /// </summary>
        SolrerexHttpClientCfg? httpClientCfg = null;
        /// <summary>
        /// Source of firmware and license data for the version and license formatters; stays null
        /// until resetObj supplies it.
        /// </summary>
        IFiscalStatusGet? fiscalStatusGet = null;

        /// <summary>
        /// Replaces both shared dependencies at once; passing null for the status source switches
        /// off the latest-version lookup in the version formatter.
        /// </summary>
        public void resetObj(SolrerexHttpClientCfg httpClientCfg_, IFiscalStatusGet? fiscalStatusGet_)
        {
            httpClientCfg = httpClientCfg_;
            fiscalStatusGet = fiscalStatusGet_;
        }

        /// <summary>
        /// Returns the lines to show for one command and its answer, or null when nothing needs
        /// showing. Commands are matched in the order written, by prefix, so a command that starts
        /// with a listed text plus extra characters still takes that branch.
        /// </summary>
        public FormTxtLine[]? postRun(string solrerexCmd, string solrerexAnswer, DateTime? answerTime, string? currFiscalMAC)
        {
            // CmpSolrerexCmd returns 0 only on a case-insensitive prefix match; for example "<get
            // info='o'/>" also selects this branch.
            if (CmpSolrerexCmd(solrerexCmd, "<GET INFO='O'/>") == 0)
            {
                return PostRun_GetOfdInfo(solrerexAnswer);
            }
            else if (CmpSolrerexCmd(solrerexCmd, "<GET INFO='N'/>") == 0)
            {
                return PostRun_GetOismInfo(solrerexAnswer);
            }
            else if (CmpSolrerexCmd(solrerexCmd, "<GET OFD='?'/>") == 0)
            {
                return PostRun_GetOfdStatus(solrerexAnswer);
            }
            else if (CmpSolrerexCmd(solrerexCmd, "<GET OISM='?'/>") == 0)
            {
                return PostRun_GetOismStatus(solrerexAnswer);
            }
            else if (CmpSolrerexCmd(solrerexCmd, "<GET OKP='?'/>") == 0)
            {
                // This is the only branch that uses the HTTP configuration, and it passes the
                // field as it stands, possibly null.
                return PostRun_GetOkpStatus(solrerexAnswer, httpClientCfg);
            }
            else
            if (CmpSolrerexCmd(solrerexCmd, "<GET DATE='?' TIME='?'/>") == 0)
            {
                return PostRun_GetDateTime(solrerexAnswer, answerTime);
            }
            else
            if (CmpSolrerexCmd(solrerexCmd, "<GET VER='?'/>") == 0)
            {
                // The status source is passed through so the formatter can compare the reported
                // firmware with the latest one it can obtain.
                return PostRun_GetVer(solrerexAnswer, fiscalStatusGet);
            }
            else
            if (CmpSolrerexCmd(solrerexCmd, "<GETLIC/>") == 0)
            {
                // currFiscalMAC picks the device whose firmware information is checked against the
                // license in the answer.
                return PostRun_GetSolrerexLicense(solrerexAnswer, currFiscalMAC, fiscalStatusGet);
            }
            else
            if (CmpSolrerexCmd(solrerexCmd, "<GET REG='?'/>") == 0)
            {
                return PostRun_GetRegInfo(solrerexAnswer);
            }
            else
            if (CmpSolrerexCmd(solrerexCmd, "<GET PRINTER='?'/>") == 0)
            {
                return PostRun_GetPrinterInfo(solrerexAnswer);
            }
            else
            if (CmpSolrerexCmd(solrerexCmd, "<DEVICE JOB='3'/>") == 0)
            {
                return PostRun_GetPrinterErr(solrerexAnswer);
            }
            else
            if (!string.IsNullOrEmpty(solrerexAnswer) && !FiscalCmd.IsXmlOK(solrerexAnswer))
            {
                string? addText = null;
                // The returned error code is not used here; only the text written into addText is
                // shown.
                FiscalCommon.GetErrCodeXml(solrerexAnswer, ref addText);

                // The first line is black and the other two red; null parts are shown as empty
                // lines through the ?? "" guards.
                return new FormTxtLine[] {
                    FormTxtLine.NewNonPrintable(solrerexCmd??"", Color.Black),
                    FormTxtLine.NewNonPrintable(solrerexAnswer??"", Color.Red),          
                    FormTxtLine.NewNonPrintable(addText??"", Color.Red),
                };
            }

            // Reached for an unlisted command whose answer is empty or passes the XML check;
            // callers must accept null.
            return null;
        }

        /// <summary>
        /// Reports the result of the printer-error job as one centred line: green OK when the
        /// answer passes the XML check, otherwise the best available error text in red.
        /// </summary>
        static FormTxtLine[] PostRun_GetPrinterErr(string solrerexAnswer)
        {

            try
            {
                FormTxtLine? oLine2 = null;

                // Both an empty answer and one rejected by IsXmlOK go through the error decoder,
                // so GetErrCodeXml can receive an empty string here.
                if (string.IsNullOrEmpty(solrerexAnswer) || false == FiscalCmd.IsXmlOK(solrerexAnswer))
                {
                    string? addText = null;
                    int errCode = FiscalCommon.GetErrCodeXml(solrerexAnswer, ref addText);
                    // The code is shown only together with its text; when no text is decoded, str
                    // stays null and the raw answer is used instead.
                    string? str = string.IsNullOrEmpty(addText)? null : $"{errCode} {addText}";
                    
                    // Falls back in three steps: decoded "code text", then the raw answer, then
                    // the fixed no-data text when the answer is empty.
                    if (!string.IsNullOrEmpty(str))
                    {
                        oLine2 = new FormTxtLine(str, HorizontalAlignment.Center, Color.Red, true);
                    }
                    else
                    if (!string.IsNullOrEmpty(solrerexAnswer))
                    {
                        oLine2 = new FormTxtLine(solrerexAnswer, HorizontalAlignment.Center, Color.Red, true);
                    }
                    else
                    {
                        // Only reached when the answer is null or empty, since any non-empty
                        // answer is shown raw in the branch above.
                        oLine2 = new FormTxtLine("Нет данных", HorizontalAlignment.Center, Color.Red, true);
                    }
                }
                else
                {
                    // Nothing is read from a successful answer; passing the XML check alone makes
                    // the green OK.
                    oLine2 = new FormTxtLine("OK", HorizontalAlignment.Center, Color.Green, true);
                }

                return new FormTxtLine[] {
                    oLine2
                };
            }
            catch (Exception e)
            {
                LOG.WARN($"PostRun_GetPrinterInfo '{e.Message}'");

                return new FormTxtLine[] { FormTxtLine.NewErrLine(e.Message) };
            }
        }

        /// <summary>
        /// Builds four lines, two captions each followed by a value: the printer model decoded from
        /// the PRINTER attribute and the paper width from PAPER.
        /// </summary>
        static FormTxtLine[] PostRun_GetPrinterInfo(string solrerexAnswer)
        {

            try
            {
                FormTxtLine? oLine2 = null, oLine4 = null;

                if (string.IsNullOrEmpty(solrerexAnswer) || false == FiscalCmd.IsXmlOK(solrerexAnswer))
                {
                    string? addText = null;
                    int errCode = FiscalCommon.GetErrCodeXml(solrerexAnswer, ref addText);
                    // With no decoded text the second value line repeats the no-data text;
                    // otherwise it shows "code text", for example "12 text" for code 12.
                    string errText = string.IsNullOrEmpty(addText) ? "Нет данных" : $"{errCode} {addText}";

                    // On failure the model line always shows the no-data text, and the error goes
                    // on the paper-width line.
                    oLine2 = new FormTxtLine("Нет данных", HorizontalAlignment.Center, Color.Red, true);
                    oLine4 = new FormTxtLine(errText, HorizontalAlignment.Center, Color.Red, true);
                }
                else
                {
                    string printerModel = "Без принтера";
                    string? paperWidth = null;

                    XmlDocument oXmlDocument1 = new XmlDocument();
                    oXmlDocument1.LoadXml(solrerexAnswer);

                    XmlElement? oXmlElement = oXmlDocument1.DocumentElement;

                    XmlAttribute? attr = null;
                    if (null != oXmlElement)
                    {
                        // A missing PRINTER attribute keeps the default set above, the same text
                        // as code "0".
                        if (null != (attr = (oXmlElement.Attributes["PRINTER"])))
                        {
                            switch (attr.InnerText)
                            {
                                case "0": printerModel = "Без принтера"; break;
                                case "1": printerModel = "Solrerex RP-809"; break;
                                case "2": printerModel = "Solrerex F80"; break;
                                // Any value other than the three known codes, including an empty
                                // one, gives the not-detected text.
                                default: printerModel = "Не определён"; break;
                            }
                        }
                    }
                    if (null != oXmlElement)
                    {
                        if (null != (attr = (oXmlElement.Attributes["PAPER"])))
                        {
                            // Appends a millimetre suffix to the raw text, so PAPER="80" becomes
                            // "80 мм"; an empty attribute still gives " мм".
                            paperWidth = attr.InnerText + " мм";
                        }
                    }

                    oLine2 = new FormTxtLine(printerModel, HorizontalAlignment.Center);
                    // paperWidth is null when PAPER is missing; the line is still created and
                    // placed in the result.
                    oLine4 = new FormTxtLine(paperWidth, HorizontalAlignment.Center);
                }

                return new FormTxtLine[] {
                    new FormTxtLine("Модель принтера:"),
                    oLine2,
                    new FormTxtLine("Ширина ленты:"),
                    oLine4
                };
            }
            catch (Exception e)
            {
                LOG.WARN($"PostRun_GetPrinterInfo '{e.Message}'");

                return new FormTxtLine[] { FormTxtLine.NewErrLine(e.Message) };
            }
        }

        /// <summary>
        /// Returns the registration number from attribute T1037 and, only when T1077 is present and
        /// non-empty, a second caption and value pair, so the array holds either two or four lines.
        /// </summary>
        static FormTxtLine[] PostRun_GetRegInfo(string solrerexAnswer)
        {

            try
            {
                FormTxtLine? oLine2 = null, oLine4 = null;

                if (string.IsNullOrEmpty(solrerexAnswer) || false == FiscalCmd.IsXmlOK(solrerexAnswer))
                {
                    string? addText = null;
                    int errCode = FiscalCommon.GetErrCodeXml(solrerexAnswer, ref addText);

                    // On failure only oLine2 is set, so oLine4 stays null and the two-line form is
                    // returned.
                    oLine2 = new FormTxtLine(string.IsNullOrEmpty(addText)?"Нет данных":$"{errCode} {addText}", HorizontalAlignment.Center, Color.Red, true);
                }
                else
                {
                    string? regNumber = null;

                    XmlDocument oXmlDocument1 = new XmlDocument();
                    oXmlDocument1.LoadXml(solrerexAnswer);

                    XmlElement? oXmlElement = oXmlDocument1.DocumentElement;

                    XmlAttribute? attr = null;
                    if (null != oXmlElement)
                    {
                        if (null != (attr = (oXmlElement.Attributes["T1037"])))
                        {
                            regNumber = attr.InnerText;
                        }
                    }

                    oLine2 = new FormTxtLine(regNumber, HorizontalAlignment.Center);

                    // T1077 is read independently of T1037; an empty value is treated like a
                    // missing one and yields no extra lines.
                    if (null != oXmlElement && null != (attr = (oXmlElement.Attributes["T1077"])))
                    {
                        if (false == string.IsNullOrEmpty(attr.InnerText))
                        {
                            oLine4 = new FormTxtLine(attr.InnerText, HorizontalAlignment.Center);
                        }
                    }
                }

                // The length of the result depends on whether oLine4 was built, so callers cannot
                // assume a fixed count.
                return null == oLine4
                    ? new FormTxtLine[] {
                        new FormTxtLine("Регистрационный номер:"),
                        oLine2
                    }
                    : new FormTxtLine[] {
                        new FormTxtLine("Регистрационный номер:"),
                        oLine2,
                        new FormTxtLine("Фискальный признак(ФП):"),
                        oLine4
                    };
            }
            catch (Exception e)
            {
                LOG.WARN($"PostRun_GetRegInfo '{e.Message}'");

                return new FormTxtLine[] { FormTxtLine.NewErrLine(e.Message) };
            }
        }

        /// <summary>
        /// Shows the license end date and upper firmware bound on one line, turned red when any of
        /// the checks below fails: serial number mismatch, firmware version outside the licensed
        /// range, expired or unreadable end date.
        /// </summary>
        static FormTxtLine[] PostRun_GetSolrerexLicense(string solrerexAnswer, string? currFiscalMAC, IFiscalStatusGet? fiscalStatusGet)
        {
            try
            {
                FormTxtLine? oLine2 = null;

                if (string.IsNullOrEmpty(solrerexAnswer) || false == FiscalCmd.IsXmlOK(solrerexAnswer))
                {
                    string? addText = null;
                    int errCode = FiscalCommon.GetErrCodeXml(solrerexAnswer, ref addText);
                    oLine2 = new FormTxtLine(string.IsNullOrEmpty(addText) ? "Нет данных" : $"{errCode} {addText}", HorizontalAlignment.Center, Color.Red, true);
                }
                else
                {
                    // These four hold the SN, DATE, FWB and FWE attributes; each stays null when
                    // its attribute is missing.
                    string? str1 = null;  //SN
                    string? str2 = null;  //DATE
                    string? str3 = null;  //FWB
                    string? str4 = null;  //FWE

                    XmlDocument oXmlDocument1 = new XmlDocument();
                    oXmlDocument1.LoadXml(solrerexAnswer);

                    XmlElement? oXmlElement = oXmlDocument1.DocumentElement;

                    XmlAttribute? attr = null;
                    if (null != oXmlElement)
                    {
                        if (null != (attr = (oXmlElement.Attributes["SN"])))
                        {
                            str1 = attr.InnerText;
                        }
                    }
                    if (null != oXmlElement)
                    {
                        if (null != (attr = (oXmlElement.Attributes["DATE"])))
                        {
                            str2 = attr.InnerText;
                        }
                    }
                    if (null != oXmlElement)
                    {
                        if (null != (attr = (oXmlElement.Attributes["FWB"])))
                        {
                            str3 = attr.InnerText;
                        }
                    }
                    if (null != oXmlElement)
                    {
                        if (null != (attr = (oXmlElement.Attributes["FWE"])))
                        {
                            str4 = attr.InnerText;
                        }
                    }

                    //Check license
                    {
                        bool bWarning = false;

                        string? sErrorMsg = null;
                        // Asks the status source for firmware data of the device named by
                        // currFiscalMAC; the result may be null, and the checks below handle that
                        // through ?. operators.
                        selteVan.FiscalInfoFW? oActualInfo = fiscalStatusGet.getAvailableInfoFW(currFiscalMAC, out sErrorMsg);

                        // string.Compare treats two nulls as equal, so a missing SN with no actual
                        // data raises no warning, while null against a value, or any differing
                        // text, does.
                        if (0 != string.Compare(str1, oActualInfo?.fiscalSN))
                        {
                            bWarning = true;
                            LOG.WARN($"Lincese warning: different SN license={str1} and actual={oActualInfo?.fiscalSN}");
                        }

                        // FWB works as the lower bound and FWE as the upper one: a positive
                        // CmpVersion result against FWB or a negative one against FWE flags the
                        // version; either bound is skipped when its attribute is missing.
                        if ((null != str3 && null != sErrorMsg && 0 < selteVan.FiscalCommon.CmpVersion(str3, sErrorMsg))
                            || (null != str4 && null != sErrorMsg && 0 > selteVan.FiscalCommon.CmpVersion(str4, sErrorMsg)))
                        {
                            bWarning = true;
                            LOG.WARN($"Lincese warning: actual FW version {sErrorMsg} is out of license {str3} and {str4}");
                        }

                        // The same range test applied to the firmware image version from the
                        // actual device information, skipped when that information or its image
                        // data is absent.
                        if ((null != str3 && null != oActualInfo?.imgInfoFW && 0 < selteVan.FiscalCommon.CmpVersion(str3, oActualInfo.imgInfoFW.fwVersion))
                            || (null != str4 && null != oActualInfo?.imgInfoFW && 0 > selteVan.FiscalCommon.CmpVersion(str4, oActualInfo.imgInfoFW.fwVersion)))
                        {
                            bWarning = true;
                            LOG.WARN($"Lincese warning: available FW version {oActualInfo.imgInfoFW.fwVersion} is out of license {str3} and {str4}");
                        }


                        try
                        {
                            DateTime dtNow = DateTime.Now;
                            // ParseExact needs exactly yyyy-MM-dd; a missing DATE (null) or any
                            // other shape throws and is turned into a warning by the catch below.
                            DateTime dtLicenseEnd = DateTime.ParseExact(str2, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                            // The parsed date is midnight, so it is already earlier than the
                            // current time on the end day itself and the warning starts on that
                            // day, not the day after.
                            if (0 > dtLicenseEnd.CompareTo(dtNow))
                            {
                                bWarning = true;
                                LOG.WARN($"Lincese warning: today is after license's end {str2}");
                            }
                        }
                        catch (Exception e)
                        {
                            // Only the date check is wrapped here, so a bad date marks the line
                            // red while the rest of the license output is still produced.
                            bWarning = true;
                            LOG.WARN($"Failed PostRun_GetSolrerexLicense, {e.Message}");
                        }

                        //Make line
                        string sLine = $"до {str2}, до версии {str4}";
                        // The text is the same either way; a warning only changes colour and the
                        // last flag passed to FormTxtLine.
                        oLine2 = bWarning
                            ? new FormTxtLine(sLine, HorizontalAlignment.Center, Color.Red, true)
                            : new FormTxtLine(sLine, HorizontalAlignment.Center);
                    }
                }

                return new FormTxtLine[] {
                    new FormTxtLine("Лицензия Solrerex:"),
                    oLine2
                };
            }
            catch (Exception e)
            {
                LOG.WARN($"PostRun_GetSolrerexLicense '{e.Message}'");

                return new FormTxtLine[] { FormTxtLine.NewErrLine(e.Message) };
            }
        }

        /// <summary>
        /// Shows firmware version and MAC from the VER and MAC attributes, and when the status
        /// source can answer for that MAC, either marks the version as current or adds a red line
        /// with the latest version, its description and user information.
        /// </summary>
        static FormTxtLine[] PostRun_GetVer(string solrerexAnswer, IFiscalStatusGet? fiscalStatusGet)
        {
            try
            {
                FormTxtLine? oLineVersion = null;
                FormTxtLine? oLineLastVersionLink = null;
                FormTxtLine? oLineMAC = null;

                // In the error branch oLineLastVersionLink is never set, so the result still has
                // five entries with a null third one.
                if (string.IsNullOrEmpty(solrerexAnswer) || false == FiscalCmd.IsXmlOK(solrerexAnswer))
                {
                    string? addText = null;
                    int errCode = FiscalCommon.GetErrCodeXml(solrerexAnswer, ref addText);
                    oLineVersion = new FormTxtLine(string.IsNullOrEmpty(addText) ? "Нет данных" : $"{errCode} {addText}", HorizontalAlignment.Center, Color.Red, true);
                    // The MAC value is always the no-data text on failure; the decoded error is
                    // shown on the version line only.
                    oLineMAC = new FormTxtLine("Нет данных", HorizontalAlignment.Center, Color.Red, true);
                }
                else
                {
                    string? fwVer = null;
                    string? mac = null;

                    XmlDocument oXmlDocument1 = new XmlDocument();
                    oXmlDocument1.LoadXml(solrerexAnswer);

                    XmlElement? oXmlElement = oXmlDocument1.DocumentElement;

                    XmlAttribute? attr = null;
                    if (null != oXmlElement)
                    {
                        if (null != (attr = (oXmlElement.Attributes["VER"])))
                        {
                            fwVer = attr.InnerText;
                        }
                    }
                    if (null != oXmlElement)
                    {
                        if (null != (attr = (oXmlElement.Attributes["MAC"])))
                        {
                            mac = attr.InnerText;
                        }
                    }

                    //Check last version
                    {
                        bool isCurrentVer = false;
                        string? versionPrefix = null;

                        // The lookup is keyed by the MAC read from the answer, which is null when
                        // MAC is missing; with no status source the whole check is skipped and the
                        // version is shown without prefix.
                        BraneLixRestAnswer? restApiAnswer = fiscalStatusGet?.getBraneLixRest(mac);

                        // The assignment inside the condition sets isCurrentVer to true when the
                        // versions are equal. It is only set when VER is non-empty and the service
                        // answered; if the first test fails, the assignment never runs.
                        if (false == string.IsNullOrEmpty(fwVer) && null != restApiAnswer && false == (isCurrentVer = 0 == fwVer.CompareTo(restApiAnswer.AvailableFwVer)))
                        {
                            // Built only when VER is non-empty, the service answered and the
                            // versions differ by ordinal comparison; the three parts are joined
                            // with line breaks.
                            oLineLastVersionLink = new FormTxtLine($"Актуальная: {restApiAnswer.AvailableFwVer}\n{restApiAnswer.availableFwDescription}\n{restApiAnswer.infoForUser}", HorizontalAlignment.Center, Color.Red, true);
                        }
                        else
                        if (isCurrentVer)
                        {
                            // Reached only when the comparison above found equal versions; in
                            // every other case versionPrefix stays null and concatenation shows
                            // fwVer alone.
                            versionPrefix = "Актуальная: ";
                        }

                        // Concatenating a null prefix and a null version gives an empty string, so
                        // a missing VER yields an empty value line.
                        oLineVersion = new FormTxtLine(versionPrefix + fwVer, HorizontalAlignment.Center);
                        oLineMAC = new FormTxtLine(mac, HorizontalAlignment.Center);
                    }
                }

                // The third entry is null unless a newer version was found; callers must tolerate
                // null entries in the array.
                return new FormTxtLine[] {
                    new FormTxtLine("Версия прошивки:"),
                    oLineVersion,
                    oLineLastVersionLink,
                    new FormTxtLine("MAC:"),
                    oLineMAC
                };
            }
            catch (Exception e)
            {
                LOG.WARN($"PostRun_GetVer '{e.Message}'");

                return new FormTxtLine[] { FormTxtLine.NewErrLine(e.Message) };
            }
        }

        /// <summary>
        /// Shows the device time next to the POS time in one format and marks the device line red
        /// when it cannot be read or differs from answerTime by more than
        /// FiscalCmd.KKT_TIME_DIFF_MIN_ACCEPT minutes in either direction.
        /// </summary>
        static FormTxtLine[] PostRun_GetDateTime(string solrerexAnswer, DateTime? answerTime)
        {
            FormTxtLine? oLineCaption = null;
            try
            {
                oLineCaption = new FormTxtLine("Дата и время:");

                string sFormat = "HH:mm dd.MM.yyyy";

                string? fiscalTime = null;
                // POS time is the moment the answer arrived, when the caller supplied it.
                string? posTime = answerTime?.ToString(sFormat);
                // Falls back to the current clock only for display; the difference check below
                // still uses answerTime.
                posTime ??= DateTime.Now.ToString(sFormat);

                bool warningFiscalTime = true;

                // A null result covers both an error answer and one without a usable time, and
                // both go to the error decoding below.
                DateTime? eSolrerexAnswerTime = FiscalCmd.GetDateTimeFromSolrerexAnswer(solrerexAnswer);
                if (null == eSolrerexAnswerTime)
                {
                    string? addText = null;
                    int errCode = FiscalCommon.GetErrCodeXml(solrerexAnswer, ref addText);

                    warningFiscalTime = true;
                    fiscalTime = string.IsNullOrEmpty(addText) ? "Нет данных" : $"{errCode} {addText}";
                }
                else
                {
                    try
                    {
                        DateTime tmAct = eSolrerexAnswerTime.Value;                   
                        
                        fiscalTime = tmAct.ToString(sFormat);

                        // Device minus POS time: a positive diff means the device clock is ahead.
                        double diff = tmAct.Subtract((DateTime)answerTime).TotalMinutes;
                        // For a limit L the warning is set when diff < -L or diff > L; with L = 5,
                        // a device 7 minutes ahead gives diff 7 and a red line, while 3 minutes
                        // behind gives -3 and no warning.
                        warningFiscalTime = -FiscalCmd.KKT_TIME_DIFF_MIN_ACCEPT > diff || diff > FiscalCmd.KKT_TIME_DIFF_MIN_ACCEPT;
                    }
                    catch (Exception e)
                    {
                        // Any failure while formatting or comparing shows a fixed text about
                        // failing to get the device time instead of dropping the lines.
                        fiscalTime = "Ошибка получения времени ККТ";
                        warningFiscalTime = true;

                        LOG.WARN(e.Message ?? "");
                    }
                }

                return new FormTxtLine[] {
                    oLineCaption,
                    new FormTxtLine($"ККТ: {fiscalTime}", HorizontalAlignment.Center, warningFiscalTime ? Color.Red : Color.Black, warningFiscalTime),
                    new FormTxtLine($"POS: {posTime}", HorizontalAlignment.Center)
                };
            }
            catch (Exception e)
            {
                LOG.WARN($"PostRun_GetDateTime '{e.Message}'");

                // The caption made before the failure is kept as the first line when it exists; it
                // is null only if its own constructor threw.
                return new FormTxtLine[] { oLineCaption, FormTxtLine.NewErrLine(e.Message) };
            }
        }

        /// <summary>
        /// Checks the OKP server named in the answer by a socket connect, then both configured HTTP
        /// and HTTPS addresses by posts; the result always has eight slots, some of which may be
        /// null.
        /// </summary>
        static FormTxtLine[] PostRun_GetOkpStatus(string solrerexAnswer, SolrerexHttpClientCfg? httpClientCfg)
        {
            try
            {
                // Shared formatter so every connection state looks the same: plain text when
                // connected, red when not.
                Func<bool, FormTxtLine> fmtConnection = (bool bConnected) =>
                {
                    return bConnected
                        ? new FormTxtLine("Есть связь", HorizontalAlignment.Center)
                        : new FormTxtLine("НЕТ связи", HorizontalAlignment.Center, Color.Red, true);
                };

                FormTxtLine? oLine2 = null;
                bool connected = false;

                if (string.IsNullOrEmpty(solrerexAnswer) || false == FiscalCmd.IsXmlOK(solrerexAnswer))
                {
                    string? addText = null;
                    int errCode = FiscalCommon.GetErrCodeXml(solrerexAnswer, ref addText);
                    oLine2 = new FormTxtLine(string.IsNullOrEmpty(addText) ? "Нет данных" : $"{errCode} {addText}", HorizontalAlignment.Center, Color.Red, true);
                }
                else
                {
                    string? okpHost = null;
                    int port = 0;

                    XmlDocument oXmlDocument1 = new XmlDocument();
                    oXmlDocument1.LoadXml(solrerexAnswer);

                    XmlElement? oXmlElement = oXmlDocument1.DocumentElement;

                    XmlAttribute? attr = null;
                    if (null != oXmlElement)
                    {
                        if (null != (attr = (oXmlElement.Attributes["OKP"])))
                        {
                            okpHost = attr.InnerText;
                        }
                    }
                    if (null != oXmlElement)
                    {
                        if (null != (attr = (oXmlElement.Attributes["PORT"])))
                        {
                            if (false == string.IsNullOrEmpty(attr.InnerText))
                            {
                                try
                                {
                                    port = Convert.ToInt32(attr.InnerText);
                                }
                                catch (Exception e)
                                {
                                    port = -1;

                                    LOG.WARN($"OKP Port '{e.Message}'");
                                }
                            }
                        }
                    }

                    // Port is 0 when PORT is missing or empty and -1 when it does not parse;
                    // either value is still passed to CheckSocketConnect.
                    connected = CheckSocketConnect(okpHost, port);

                    // Shows host and port as read, for example "host:7777", or ":0" when both
                    // attributes are missing.
                    oLine2 = new FormTxtLine($"{okpHost}:{port}", HorizontalAlignment.Center);
                }

                // The last four slots are filled by index from the end, so with Length 8 they are
                // positions 4 to 7; adding entries before them keeps that mapping.
                var arrRet = new FormTxtLine[] {
                    new FormTxtLine("ОКП Сервер:"),
                    oLine2,
                    fmtConnection(connected),
                    new FormTxtLine("Сервер ЛК:"),
                    null,
                    null ,
                    null,
                    null  
                };

                // With no configuration only slot Length-4 gets the not-set text and the three
                // slots after it stay null.
                if (null == httpClientCfg || (httpClientCfg?.isEmpty()??true))
                {
                    arrRet[arrRet.Length - 4] = new FormTxtLine("Не задан", HorizontalAlignment.Center);
                }
                else
                {                    
                    // The two posts run one after the other and both run even when the first
                    // fails.
                    bool connectedHttp = CheckInternetDoPost(httpClientCfg.baseAddressHttp);

                    arrRet[arrRet.Length - 4] = new FormTxtLine(httpClientCfg.baseAddressHttp, HorizontalAlignment.Center);
                    arrRet[arrRet.Length - 3] = fmtConnection(connectedHttp);

                    bool connectedHttps = CheckInternetDoPost(httpClientCfg.baseAddressHttps);

                    arrRet[arrRet.Length - 2] = new FormTxtLine(httpClientCfg.baseAddressHttps, HorizontalAlignment.Center);
                    arrRet[arrRet.Length - 1] = fmtConnection(connectedHttps);
                }

                return arrRet;
            }
            catch (Exception e)
            {
                LOG.WARN($"PostRun_GetOkpStatus '{e.Message}'");

                return new FormTxtLine[] { FormTxtLine.NewErrLine(e.Message) };
            }
        }

        /// <summary>
        /// Shows the OISM server from the OISM and PORT attributes and whether a socket connect to
        /// it succeeds; on an error answer it returns the caption and a red error line without
        /// trying to connect.
        /// </summary>
        static FormTxtLine[] PostRun_GetOismStatus(string solrerexAnswer)
        {
            try
            {
                FormTxtLine oLine = new FormTxtLine("ОИСМ Сервер:");

                if (string.IsNullOrEmpty(solrerexAnswer) || false == FiscalCmd.IsXmlOK(solrerexAnswer))
                {
                    string? addText = null;
                    int errCode = FiscalCommon.GetErrCodeXml(solrerexAnswer, ref addText);
                    string? errText = string.IsNullOrEmpty(addText) ? "Нет данных" : $"{errCode} {addText}";

                    return new FormTxtLine[] {
                        oLine,
                        new FormTxtLine(errText, HorizontalAlignment.Center, Color.Red, true)
                    };
                }

                string? oismHost = null;
                // Stays 0 when PORT is missing or empty, so the connect is attempted with port 0.
                int port = 0;

                XmlDocument oXmlDocument1 = new XmlDocument();
                oXmlDocument1.LoadXml(solrerexAnswer);

                XmlElement? oXmlElement = oXmlDocument1.DocumentElement;

                XmlAttribute? attr = null;
                if (null != oXmlElement)
                {
                    if (null != (attr = (oXmlElement.Attributes["OISM"])))
                    {
                        oismHost = attr.InnerText;
                    }
                }
                if (null != oXmlElement)
                {
                    if (null != (attr = (oXmlElement.Attributes["PORT"])))
                    {
                        if (false == string.IsNullOrEmpty(attr.InnerText))
                        {
                            try
                            {
                                // Convert.ToInt32 throws on non-numeric or out-of-range text; the
                                // catch turns that into -1.
                                port = Convert.ToInt32(attr.InnerText);
                            }
                            catch (Exception e)
                            {
                                port = -1;

                                LOG.WARN($"OISM Port '{e.Message}'");
                            }
                        }
                    }
                }

                // Runs even when the host is null, and its result picks the plain or red
                // connection line.
                bool connected = CheckSocketConnect(oismHost, port);

                return new FormTxtLine[] {
                    oLine,
                    new FormTxtLine($"{oismHost}:{port}", HorizontalAlignment.Center),
                    connected
                    ? new FormTxtLine("Есть связь", HorizontalAlignment.Center)
                    : new FormTxtLine("НЕТ связи", HorizontalAlignment.Center, Color.Red, true)
                };
            }
            catch (Exception e)
            {
                LOG.WARN($"PostRun_GetOismStatus '{e.Message}'");

                return new FormTxtLine[] { FormTxtLine.NewErrLine(e.Message) };
            }
        }

        /// <summary>
        /// Same steps as the OISM status formatter, reading the OFD attribute for the host.
        /// </summary>
        static FormTxtLine[] PostRun_GetOfdStatus(string solrerexAnswer)
        {
            try
            {
                FormTxtLine oLine = new FormTxtLine("ОФД Сервер:");

                if (string.IsNullOrEmpty(solrerexAnswer) || false == FiscalCmd.IsXmlOK(solrerexAnswer))
                {
                    string? addText = null;
                    int errCode = FiscalCommon.GetErrCodeXml(solrerexAnswer, ref addText);
                    string? errText = string.IsNullOrEmpty(addText) ? "Нет данных" : $"{errCode} {addText}";

                    return new FormTxtLine[] {
                        oLine,
                        new FormTxtLine(errText, HorizontalAlignment.Center, Color.Red, true)
                    };
                }

                // Defaults used when the attributes are missing: null host and port 0, shown as
                // ":0".
                string? ofdHost = null;
                int port = 0;

                XmlDocument oXmlDocument1 = new XmlDocument();
                oXmlDocument1.LoadXml(solrerexAnswer);

                XmlElement? oXmlElement = oXmlDocument1.DocumentElement;

                XmlAttribute? attr = null;
                if (null != oXmlElement)
                {
                    if (null != (attr = (oXmlElement.Attributes["OFD"])))
                    {
                        ofdHost = attr.InnerText;
                    }
                }
                if (null != oXmlElement)
                {
                    if (null != (attr = (oXmlElement.Attributes["PORT"])))
                    {
                        if (false == string.IsNullOrEmpty(attr.InnerText))
                        {
                            try
                            {
                                // A value such as "12x" or one beyond int range throws and becomes
                                // -1 below.
                                port = Convert.ToInt32(attr.InnerText);
                            }
                            catch (Exception e)
                            {
                                port = -1;

                                LOG.WARN($"OFD Port '{e.Message}'");
                            }
                        }
                    }
                }

                bool connected = CheckSocketConnect(ofdHost, port);

                return new FormTxtLine[] {
                    oLine,
                    new FormTxtLine($"{ofdHost}:{port}", HorizontalAlignment.Center),
                    connected
                    ? new FormTxtLine("Есть связь", HorizontalAlignment.Center)
                    : new FormTxtLine("НЕТ связи", HorizontalAlignment.Center, Color.Red, true)
                };
            }
            catch (Exception e)
            {
                LOG.WARN($"PostRun_GetOfdStatus '{e.Message}'");

                return new FormTxtLine[] { FormTxtLine.NewErrLine(e.Message) };
            }
        }

        /// <summary>
        /// Shows the count of not-yet-sent fiscal documents from COUNT and the storage serial from
        /// FN; an error answer gives a different caption with a red error line instead.
        /// </summary>
        static FormTxtLine[] PostRun_GetOfdInfo(string solrerexAnswer)
        {
            try
            {
                if (string.IsNullOrEmpty(solrerexAnswer) || false == FiscalCmd.IsXmlOK(solrerexAnswer))
                {
                    string? addText = null;
                    int errCode = FiscalCommon.GetErrCodeXml(solrerexAnswer, ref addText);
                    string? errText = string.IsNullOrEmpty(addText) ? "Нет данных" : $"{errCode} {addText}";

                    return new FormTxtLine[] {
                        new FormTxtLine("ФН:"),
                        new FormTxtLine(errText, HorizontalAlignment.Center, Color.Red, true)
                    };
                }

                string? fnSerial = null;
                // Stays 0 when COUNT is missing or empty, which is shown as the normal, non-red
                // value.
                int notPassedTickets = 0;

                XmlDocument oXmlDocument1 = new XmlDocument();
                oXmlDocument1.LoadXml(solrerexAnswer);

                XmlElement? oXmlElement = oXmlDocument1.DocumentElement;

                XmlAttribute? attr = null;
                if (null != oXmlElement)
                {
                    if (null != (attr = (oXmlElement.Attributes["FN"])))
                    {
                        fnSerial = attr.InnerText;
                    }
                }
                if (null != oXmlElement)
                {
                    // An empty COUNT is skipped and keeps 0; only non-empty text is parsed.
                    if (null != (attr = (oXmlElement.Attributes["COUNT"])))
                    {
                        if (false == string.IsNullOrEmpty(attr.InnerText))
                        {
                            try
                            {
                                notPassedTickets = Convert.ToInt32(attr.InnerText);
                            }
                            catch (Exception e)
                            {
                                // -1 marks a COUNT that could not be parsed; being non-zero it is
                                // shown in red.
                                notPassedTickets = -1;

                                LOG.WARN($"OFD Count '{e.Message}'");
                            }
                        }
                    }
                }

                // Every non-zero count, including the -1 parse failure, is drawn red; fnSerial is
                // shown as an empty string when FN is missing.
                return new FormTxtLine[] {
                    new FormTxtLine("Непереданных ФД:"),
                    notPassedTickets == 0
                        ? new FormTxtLine($"{notPassedTickets}", HorizontalAlignment.Center)
                        : new FormTxtLine($"{notPassedTickets}", HorizontalAlignment.Center, Color.Red, true),
                    new FormTxtLine("ФН Заводской номер:"),
                    new FormTxtLine($"{fnSerial}", HorizontalAlignment.Center)
                };
            }
            catch (Exception e)
            {
                LOG.WARN($"PostRun_GetOfdInfo '{e.Message}'");

                return new FormTxtLine[] { FormTxtLine.NewErrLine(e.Message) };
            }
        }

        /// <summary>
        /// Shows how many OISM notifications are queued, read from the PENDING attribute; zero is
        /// plain, anything else is red.
        /// </summary>
        static FormTxtLine[] PostRun_GetOismInfo(string solrerexAnswer)
        {
            try
            {
                if (string.IsNullOrEmpty(solrerexAnswer) || false == FiscalCmd.IsXmlOK(solrerexAnswer))
                {
                    string? addText = null;
                    int errCode = FiscalCommon.GetErrCodeXml(solrerexAnswer, ref addText);
                    string? errText = string.IsNullOrEmpty(addText) ? "Нет данных" : $"{errCode} {addText}";

                    return new FormTxtLine[] {
                        new FormTxtLine("Количество уведомлений ОИСМ в очереди:"),
                        new FormTxtLine(errText, HorizontalAlignment.Center, Color.Red, true)
                    };
                }

                // Stays 0 when PENDING is missing or empty, so an answer without it looks like an
                // empty queue.
                int notPassedTickets = 0;

                XmlDocument oXmlDocument1 = new XmlDocument();
                oXmlDocument1.LoadXml(solrerexAnswer);

                XmlElement? oXmlElement = oXmlDocument1.DocumentElement;

                XmlAttribute? attr = null;
                if (null != oXmlElement)
                {
                    if (null != (attr = (oXmlElement.Attributes["PENDING"])))
                    {
                        if (false == string.IsNullOrEmpty(attr.InnerText))
                        {
                            try
                            {
                                notPassedTickets = Convert.ToInt32(attr.InnerText);
                            }
                            catch (Exception e)
                            {
                                // -1 marks unparsable PENDING text and, being non-zero, is shown
                                // red.
                                notPassedTickets = -1;

                                LOG.WARN($"OISM Count '{e.Message}'");
                            }
                        }
                    }
                }

                // Always two lines whether PENDING was read or defaulted.
                return new FormTxtLine[] {
                    new FormTxtLine("Количество уведомлений ОИСМ в очереди:"),
                    notPassedTickets == 0
                        ? new FormTxtLine($"{notPassedTickets}", HorizontalAlignment.Center)
                        : new FormTxtLine($"{notPassedTickets}", HorizontalAlignment.Center, Color.Red, true),
                };
            }
            catch (Exception e)
            {
                LOG.WARN($"PostRun_GetOismInfo '{e.Message}'");

                return new FormTxtLine[] { FormTxtLine.NewErrLine(e.Message) };
            }
        }

        /// <summary>
        /// Returns 0 only when solrerexCmd begins with expectedCmd, ignoring case. An empty or null
        /// argument gives 1, never a match. A command shorter than expectedCmd compares as unequal.
        /// </summary>
        static long CmpSolrerexCmd(string solrerexCmd, string expectedCmd)
        {
            // string.Compare with a length compares at most expectedCmd.Length characters of each
            // string, so extra characters after the prefix in solrerexCmd are ignored.
            return
                string.IsNullOrEmpty(solrerexCmd) || string.IsNullOrEmpty(expectedCmd)
                ? 1
                : string.Compare(solrerexCmd, 0, expectedCmd, 0, expectedCmd.Length, true);
        }


    }
}
