/*
 * Drives a fiscal device over an IFiscalSerialPort by sending XML text commands and parsing the
 * XML answers; most callers treat an answer that starts with "<OK" as success. Static readers
 * gather device facts into a SolrerexWebInfo: version, MAC, shift state, the queued document
 * counter, FN validity, clock, registrations and license. Each instance caches three HostPort
 * endpoints (OFD, OISM, OKP). They are filled by reloadFiscalStatus or fetched lazily on first
 * use, and the read methods pair them with data read from the device as a NoticePackageFDO. Server
 * replies go back to the device as hex through the Load methods. The exeFiscalCmd overloads pass
 * commands through and rewrite the answers to MARK GET and MARK REQ unless isFiscalClientFDO is
 * set; the REQ path first forwards the device's data to the OISM host. The class also runs a
 * multi-step firmware flash and a text print sequence.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using selteVan;

namespace braneLix
{
	/// <summary>
	/// An instance carries per-device state: the three cached endpoints and the client flag that
	/// decides whether MARK answers are rewritten. The static members work only through the port
	/// passed in.
	/// </summary>
	public class FiscalCmd
	{
		/// <summary>
		/// Attribute names read from the answer to FISCAL_CMD_VER.
		/// </summary>
		public const string FISCAL_ATTR_VER        = "VER";
		public const string FISCAL_ATTR_MAC        = "MAC";
		/// <summary>
		/// Lowest firmware version for which IsLicenseSupported returns true. The comparison is
		/// done by FiscalCommon.CmpVersion.
		/// </summary>
		public const string FIRST_FW_VER_WITH_LICENSE = "1.2.22";

		/// <summary>
		/// Fixed query and action commands sent as text through exeCmd or exeFiscalCmd.
		/// </summary>
		public const string FISCAL_CMD_VER                = "<GET VER='?'/>";
		public const string FISCAL_CMD_TIME               = "<GET DATE='?' TIME='?'/>";
		public const string FISCAL_CMD_GET_OFD_STATUS     = "<GET OFD='?'/>";
		public const string FISCAL_CMD_GET_OISM_STATUS    = "<GET OISM='?'/>";
		public const string FISCAL_CMD_GET_OKP_STATUS     = "<GET OKP='?'/>";
		public const string FISCAL_CMD_GET_PRINTER_INFO   = "<GET PRINTER='?'/>";
		public const string FISCAL_CMD_GET_PRINTER_ERR    = "<DEVICE JOB='3'/>";
		public const string FISCAL_CMD_SHIFT_STATUS       = "<GET INFO='0'/>";
		public const string FISCAL_CMD_OFD_INFO           = "<GET INFO='O'/>";
		public const string FISCAL_CMD_OFD_BEGIN          = "<DO OFD='BEGIN'/>";
		public const string FISCAL_CMD_OFD_END            = "<DO OFD='END'/>";
		public const string FISCAL_CMD_GET_FIRST_REG      = "<GET REG='0'/>";
		public const string FISCAL_CMD_GET_REG_INFO		  = "<GET REG='?'/>"; //Последняя регистрация
		public const string FISCAL_CMD_SINGLE_LINE        = "<ADD LINE='1'/>";
		public const string FISCAL_CMD_GET_LICENSE        = "<GETLIC/>";
		public const string FISCAL_CMD_GET_FN_STATUS      = "<GET INFO='F'/>";

		/// <summary>
		/// Chunked read formats: {0} is the requested byte count and {1} is the byte offset into
		/// the data the device prepared after BEGIN.
		/// </summary>
		public const string FISCAL_CMD_OFD_READ_FRMT      = "<DO OFD='READ' LENGTH='{0}' OFFSET='{1}'/>";
		public const string FISCAL_CMD_OISM_INFO          = "<GET INFO='N'/>";
		public const string FISCAL_CMD_OISM_BEGIN         = "<DO OISM='BEGIN'/>";
		public const string FISCAL_CMD_OISM_END           = "<DO OISM='END'/>";
		public const string FISCAL_CMD_OISM_READ_FRMT     = "<DO OISM='READ' LENGTH='{0}' OFFSET='{1}'/>";
		/// <summary>
		/// Load formats: {0} is the byte count and {1} is the same bytes as two hex digits each, so
		/// the body text is twice as long as LENGTH.
		/// </summary>
		public const string FISCAL_CMD_OFD_LOAD_FRMT      = "<DO OFD='LOAD' LENGTH='{0}'>{1}</DO>";
		public const string FISCAL_CMD_OISM_LOAD_FRMT     = "<DO OISM='LOAD' LENGTH='{0}'>{1}</DO>";
		public const string FISCAL_CMD_MARK_LOAD_FRMT     = "<DO MARK='LOAD'>{0}</DO>";

		/// <summary>
		/// The same status queries, encoded once with the WinRU encoding. ExeCmdGetOFD,
		/// ExeCmdGetOISM and ExeCmdGetOKP send them through the byte overload of exeCmd.
		/// </summary>
		public static readonly byte[] FISCAL_CMD_GET_OFD  = FiscalCommon.GetEncodingWinRU().GetBytes(FISCAL_CMD_GET_OFD_STATUS);
		public static readonly byte[] FISCAL_CMD_GET_OISM = FiscalCommon.GetEncodingWinRU().GetBytes(FISCAL_CMD_GET_OISM_STATUS);
        public static readonly byte[] FISCAL_CMD_GET_OKP  = FiscalCommon.GetEncodingWinRU().GetBytes(FISCAL_CMD_GET_OKP_STATUS);

        /// <summary>
        /// Copied into every SolrerexWebInfo built by ReadWebInfo.
        /// </summary>
        public static string BRANELIX_VER  = Program.GetAppVersion();
        public static string BRANELIX_ARCH = Program.GetAppArch();

        /// <summary>
        /// Wraps a message in an ERROR element. Answers built from it never start with "&lt;OK", so
        /// IsXmlOK rejects them.
        /// </summary>
        public const string ANSWER_ERR_FRMT                  = "<ERROR>{0}</ERROR>";

        /// <summary>
        /// Must equal the MARK attribute of the flash mode 4 answer exactly; the comparison in
        /// flashImgFW is case-sensitive.
        /// </summary>
        public const string FISCAL_FLASH_CHECK = "DEADBEEF";

		public static bool SynchCurrTime(IFiscalSerialPort fiscalSerialPort)
		{
			return false;
		}

		/// <summary>
		/// When true, exeFiscalCmd returns MARK GET and MARK REQ answers unchanged.
		/// reloadFiscalStatus sets it from the CLIENT attribute: true only when CLIENT parses to 0.
		/// </summary>
		public bool isFiscalClientFDO    = false;
		/// <summary>
		/// Clears only the client flag and the OFD endpoint. The OISM and OKP endpoints keep their
		/// values.
		/// </summary>
		public void resetObj() {

			isFiscalClientFDO = false;

			hostPortOfd.resetObj();
		}
		/// <summary>
		/// Cached endpoints, empty until fetched. The read methods hand a createCopy of them to
		/// each NoticePackageFDO, and DoMarkReqExt uses the OISM one directly.
		/// </summary>
		private readonly HostPort hostPortOfd  = new HostPort();
        private readonly HostPort hostPortOISM = new HostPort();
        private readonly HostPort hostPortOKP  = new HostPort();
        /// <summary>
        /// Sends GET REG='0' (first registration) and then GET REG='?' (last registration), loading
        /// both answers into the caller's xmlDoc, which is overwritten. It returns null if either
        /// exeCmd fails, if either answer lacks a non-empty DATE, or on any exception, such as
        /// malformed XML or a DATE not in yyyy-MM-dd form. Every missing T-value becomes
        /// "undefined" instead.
        /// </summary>
        public static SolrerexWebRegInfo? readFirstRegWebInfo(IFiscalSerialPort fiscalSerialPort, XmlDocument xmlDoc)
		{
            try
            {
					//
				// Первая регистрация
                string fiscalCmd = FISCAL_CMD_GET_FIRST_REG;
                string ansver = null;
                // The answer is not checked for "<OK". An ERROR answer parses as XML but has no
                // DATE, so it ends in the null branch below.
                if (!fiscalSerialPort.exeCmd(fiscalCmd, out ansver, 1000)) return null;
                xmlDoc.LoadXml(ansver);

				//
				// First Reg
                XmlAttribute? xmlAttr;
				DateTime     firstRegistrationFnDate;

                XmlElement xmlElem = xmlDoc.DocumentElement;
				if (xmlElem != null && (xmlAttr = xmlElem.Attributes["DATE"]) != null && xmlAttr.InnerText != null && 0 < xmlAttr.InnerText.Length)
				{
					// ParseExact accepts only a four-digit year, two-digit month and two-digit day
					// joined by hyphens. Anything else throws, and the catch below turns that into
					// null.
					firstRegistrationFnDate = DateTime.ParseExact(xmlAttr.InnerText, "yyyy-MM-dd", CultureInfo.InvariantCulture);
				}
				else
				{
					LOG.WARN($"Not found first registration date: '{ansver}'");
					return null;
				}

				// The serial number T1041 is read as an attribute of the root element.
				string first_reg_t1041_snFn = xmlElem.Attributes["T1041"]?.InnerText ?? "undefined";

				//
				// Last Reg
				fiscalCmd = FISCAL_CMD_GET_REG_INFO;
				ansver    = null;
				if (!fiscalSerialPort.exeCmd(fiscalCmd, out ansver, 1000)) return null;
				xmlDoc.LoadXml(ansver);

				DateTime lastRegistrationFnDate;
				xmlElem = xmlDoc.DocumentElement;
                if (xmlElem != null && (xmlAttr = xmlElem.Attributes["DATE"]) != null && xmlAttr.InnerText != null && 0 < xmlAttr.InnerText.Length)
                {
                    lastRegistrationFnDate = DateTime.ParseExact(xmlAttr.InnerText, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                }
                else
                {
                    LOG.WARN($"Not found first registration date: '{ansver}'");
                    return null;
                }
                
				string last_reg_t1041_snFn     = xmlElem.Attributes["T1041"]?.InnerText ?? "undefined";

                // The XmlElement string indexer returns the first child element with that name. So
                // T1009, T1187 and T1048 come from child element text, while T1041 and T1018 come
                // from attributes.
                string last_reg_t1009_PaymentAddress = xmlElem["T1009"]?.InnerText ?? "undefined";
                string last_reg_t1187_PaymentPlace = xmlElem["T1187"]?.InnerText ?? "undefined";
                string last_t1018_companyINN   = xmlElem.Attributes["T1018"]?.InnerText ?? "undefined";

				string last_reg_t1048_companyName = xmlElem["T1048"]?.InnerText ?? "undefined";
				
				return new SolrerexWebRegInfo
                {
                    firstRegistrationFnDate = firstRegistrationFnDate,
                    lastRegistrationFnDate  = lastRegistrationFnDate,
                    firstReg_t1041_snFN     = first_reg_t1041_snFn,
                    lastReg_t1041_snFN      = last_reg_t1041_snFn,
                    lastReg_t1009_PaymentAddress = last_reg_t1009_PaymentAddress,
                    lastReg_t1187_PaymentPlace = last_reg_t1187_PaymentPlace,
                    lastReg_t1018_companyINN    = last_t1018_companyINN,
                    lastReg_t1048_companyName = last_reg_t1048_companyName,
                };
            }
			catch (Exception e)
			{
				LOG.WARN($"readFirstRegWebInfo {e.Message}");
				return null;
			}
		}

		/// <summary>
		/// Builds the device summary from a fixed command order: VER, shift INFO='0', FN INFO='F',
		/// clock, registrations, then license. A failed exeCmd at VER, shift, FN or license aborts
		/// with null, and so does any exception. Missing optional attributes, by contrast, only
		/// leave fields at their defaults. A null MAC returns null before anything is sent.
		/// </summary>
		public static SolrerexWebInfo? ReadWebInfo(IFiscalSerialPort fiscalSerialPort, string fiscalMacAddr)
		{
			if (fiscalMacAddr == null) return null;

			try
			{
				XmlDocument xmlDoc = new XmlDocument();
				XmlAttribute xmlAttr;

				string fiscalCmd = FISCAL_CMD_VER;
				string ansver;
				// Only the version query requires "<OK" here. The later queries are parsed
				// whatever their root element is.
				if (!fiscalSerialPort.exeCmd(fiscalCmd, out ansver, 500) || !FiscalCmd.IsXmlOK(ansver)) return null;

				LOG.DEBUG($"GetWebInfo {fiscalCmd} {ansver}");

				SolrerexWebInfo newInfo = new SolrerexWebInfo();
				newInfo.braneLixVer = BRANELIX_VER;
				newInfo.braneLixArch = BRANELIX_ARCH;

				xmlDoc.LoadXml(ansver);
                XmlElement xmlElem = xmlDoc.DocumentElement;
				if (xmlElem != null && (xmlAttr = xmlElem.Attributes[FISCAL_ATTR_VER]) != null)
					newInfo.version = xmlAttr.InnerText;

				// The device's MAC must compare equal to fiscalMacAddr, or the whole summary is
				// dropped. This means data read from a different device on this port is not
				// returned under that address.
				if (xmlElem != null && (xmlAttr = xmlElem.Attributes[FISCAL_ATTR_MAC]) != null && xmlAttr.InnerText != null && 0 == fiscalMacAddr.CompareTo(xmlAttr.InnerText))
				{
					newInfo.macAddr = fiscalMacAddr;
				}
				else
				{
					LOG.WARN($"Unexpected MAC address.");
					return null;
				}

				if (xmlElem != null && (xmlAttr = xmlElem.Attributes["SERIAL"]) != null)
					newInfo.sn = xmlAttr.InnerText;

				fiscalCmd = FISCAL_CMD_SHIFT_STATUS;
				ansver = null;
				if (!fiscalSerialPort.exeCmd(fiscalCmd, out ansver, 1000)) return null;

				xmlDoc.LoadXml(ansver);
				xmlElem = xmlDoc.DocumentElement;
				// STATE "0" maps to Closed and "1" maps to Open. Any other value, including an
				// empty one, maps to Overdue.
				if (xmlElem != null && (xmlAttr = xmlElem.Attributes["STATE"]) != null)
				{
					switch (xmlAttr.InnerText)
					{
						case "0":
							newInfo.shiftStatus = "Closed";
							break;
						case "1":
							newInfo.shiftStatus = "Open";
							break;
						default:
							newInfo.shiftStatus = "Overdue";
							break;
					}

					//
					// Состояние документов
					XmlNodeList xmlOfdCounters = xmlElem.GetElementsByTagName("OFD");
					if (xmlOfdCounters != null && 0 < xmlOfdCounters.Count)
					{
						XmlNode xmlOfdCounter = xmlOfdCounters.Item(0);
						newInfo.countQueuedDocs = int.Parse(xmlOfdCounter.Attributes["COUNT"].InnerText);
						if (0 < newInfo.countQueuedDocs)
						{
							var xmlDate = xmlOfdCounter.Attributes["DATE"].InnerText;
							var xmlTime = xmlOfdCounter.Attributes["TIME"].InnerText;
							newInfo.firstQueuedDate = DateTime.ParseExact(xmlDate + " " + xmlTime, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
						}
					}
				}

				fiscalCmd = FISCAL_CMD_GET_FN_STATUS;
				ansver = null;
				if (!fiscalSerialPort.exeCmd(fiscalCmd, out ansver, 1000)) return null;

				xmlDoc.LoadXml(ansver);
				xmlElem = xmlDoc.DocumentElement;
				// A missing or malformed VALID sets fnValidTo to the local current time instead of
				// failing the summary.
				if (xmlElem != null)
					try
					{
						newInfo.fnValidTo = DateTime.ParseExact(xmlElem.Attributes["VALID"].InnerText, "yyyy-MM-dd", CultureInfo.InvariantCulture);
					}
					catch
					{
						newInfo.fnValidTo = DateTime.Now;
					}

				// If the clock query fails, currTime keeps its default value.
				DateTime? fdNow = FiscalCmd.prvtGetDateTimeKKT(fiscalSerialPort);
				if (fdNow.HasValue) newInfo.currTime = fdNow.Value;

				// xmlDoc can be reused because every earlier answer has already been read out of
				// it. A null registration does not fail the summary; userINN then becomes an empty
				// string.
				newInfo.registrationWebInfo = FiscalCmd.readFirstRegWebInfo(fiscalSerialPort, xmlDoc);
				newInfo.userINN = newInfo.registrationWebInfo?.lastReg_t1018_companyINN ?? "";

                //
                // Лицензия
                XmlAttribute? attrSN;

                // A transport failure here aborts the summary. A non-OK answer, or one missing SN
                // or CREATE, only leaves licenseId null. A CREATE that is not yyyy-MM-dd HH:mm:ss
                // throws, and the catch turns that into a null summary.
                fiscalCmd = FISCAL_CMD_GET_LICENSE;
                ansver = null;
                if (!fiscalSerialPort.exeCmd(fiscalCmd, out ansver, 1000)) return null;

                xmlDoc.LoadXml(ansver);

                xmlElem = xmlDoc.DocumentElement;
                if (xmlElem != null
                    && IsXmlOK(ansver)
                    && (xmlAttr = xmlElem.Attributes["CREATE"]) != null
                    && (attrSN = xmlElem.Attributes["SN"]) != null
                    && xmlAttr.InnerText != null
                    && 0 < xmlAttr.InnerText.Length)
                {
                    newInfo.licenseId = new SolrerexLicenseId { SN = attrSN.InnerText,
                        CREATE = DateTime.ParseExact(xmlAttr.InnerText, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                    };
                }
                else
                {
                    LOG.WARN($"Not found license: '{ansver}'");
                    newInfo.licenseId = null;
                }


                return newInfo;
			}
			catch (Exception e)
			{
				LOG.WARN($"ReadWebInfo {e.Message}");
				return null;
			}
		}

        /// <summary>
        /// Sends GET INFO='K' and returns true only when the OK answer has a NeedUpdate attribute
        /// that parses to 1. A failed send, a non-OK answer or any exception returns false. Only
        /// non-OK answers other than error 450 are logged.
        /// </summary>
        public static bool IsNeedUpdateOKP(IFiscalSerialPort fiscalSerialPort)
        {
            const string cmdOKP = "<GET INFO='K'/>";
            try
            {
                string ansver = null;
                if (!fiscalSerialPort.exeCmd(cmdOKP, out ansver, OKP_TIMEOUT) || !IsXmlOK(ansver))
                {
                    int errCode = FiscalCommon.GetErrCodeXml(ansver);

                    // Неправильный запрос
                    if (FiscalCommon.ERR_CODE_NONE_MARK_450 == errCode) return false;

                    LOG.WARN($"OKP answer from {fiscalSerialPort.getPortName()} FN '{ansver}'.");
                    return false;
                }

                LOG.INFO($"GET INFO=OKP '{ansver}'.");

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(ansver);
                XmlElement xmlElem = xmlDoc.DocumentElement;
                XmlAttribute? attrNeedUpdate = null;

                // NeedUpdate='1' gives true and '0' gives false. A non-numeric value makes
                // int.Parse throw, and the catch then returns false.
                return xmlElem != null
                    && (attrNeedUpdate = xmlElem.Attributes["NeedUpdate"]) != null
                    && attrNeedUpdate.InnerText != null
                    && 1 == int.Parse(attrNeedUpdate.InnerText);
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// fiscalStatus is set to 0 first, so every false return leaves that value. It returns true
        /// only for an OK answer with a STATE attribute, mapped the same way as in ReadWebInfo. The
        /// 5 s timeout is longer than the 1 s used by the summary queries.
        /// </summary>
        public static bool GetShiftStatus(IFiscalSerialPort fiscalSerialPort, out FiscalShiftStatus fiscalStatus)
		{
			string fiscalCmd = FISCAL_CMD_SHIFT_STATUS;
			fiscalStatus = 0;

			try
			{
				XmlAttribute xmlAttr;

				string ansver;
				if (!fiscalSerialPort.exeCmd(fiscalCmd, out ansver, 5000) || !FiscalCmd.IsXmlOK(ansver))
				{
					LOG.INFO("FiscalCMD: " + fiscalCmd);
					LOG.WARN($"FiscalAnswer: {ansver}.");
					return false;
				}

				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(ansver);

				XmlElement xmlElem = xmlDoc.DocumentElement;
				if (xmlElem != null && (xmlAttr = xmlElem.Attributes["STATE"]) != null)
				{
					switch (xmlAttr.InnerText)
					{
						case "0":
							fiscalStatus = FiscalShiftStatus.FISCAL_SHIFT_CLOSED;
							break;
						case "1":
							fiscalStatus = FiscalShiftStatus.FISCAL_SHIFT_OPENED;
							break;
						default:
							fiscalStatus = FiscalShiftStatus.FISCAL_SHIFT_OVERDUE;
							break;
					}

					return true;
				}
			}
			catch (Exception)
			{
			}

			return false;
		}

		/// <summary>
		/// Does nothing and returns false for a null or empty array. Otherwise it sends the bytes
		/// as a LOAD with LENGTH equal to the byte count and succeeds only on an "&lt;OK" answer.
		/// The hex text comes from FiscalCommon.TxtHexFromBytes.
		/// </summary>
		public static bool LoadAnswerOKP(byte[] okpAnswer, IFiscalSerialPort fiscalSerialPort)
		{
			if (okpAnswer == null || 1 > okpAnswer.Length) return false;

			string sOKP = FiscalCommon.TxtHexFromBytes(okpAnswer);

			string cmdTxt = $"<DO OKP='LOAD' LENGTH='{okpAnswer.Length}'>{sOKP}</DO>";
			string ansver;
			bool exeTrue = fiscalSerialPort.exeCmd(cmdTxt, out ansver, OKP_TIMEOUT) && FiscalCmd.IsXmlOK(ansver);
            if (!exeTrue)
            {
                LOG.WARN($"OKP answer from FN '{ansver}'.");
                return exeTrue;
            }
            LOG.INFO($"Loaded OKP answer to FN '{ansver}'.");
            return exeTrue;
		}

		/// <summary>
		/// Each byte becomes two uppercase hex digits. For example, {0x0A, 0xFF} is sent as &lt;DO
		/// OISM='LOAD' LENGTH='2'&gt;0AFF&lt;/DO&gt;. Success requires the send to complete and the
		/// answer to start with "&lt;OK".
		/// </summary>
		public static bool LoadAnswerOISM(byte[] oismAnswer, IFiscalSerialPort fiscalSerialPort)
		{
			if (oismAnswer == null || 1 > oismAnswer.Length) return false;

			string sOISM = "";
			foreach (byte b in oismAnswer) sOISM += (b.ToString("X2"));

			string cmdTxt  = string.Format(FISCAL_CMD_OISM_LOAD_FRMT, oismAnswer.Length, sOISM);
			string ansver;
			bool exeTrue = fiscalSerialPort.exeCmd(cmdTxt, out ansver, OISM_TIMEOUT) && FiscalCmd.IsXmlOK(ansver);
            if (!exeTrue)
            {
                LOG.WARN($"OISM answer from FN '{ansver}'.");
                return exeTrue;
            }
            LOG.DEBUG($"Loaded OISM answer to FN '{ansver}'.");
			return exeTrue;
		}

		/// <summary>
		/// Works the same way as LoadAnswerOISM, but with the OFD load format and timeout.
		/// </summary>
		public static bool LoadOfdAnswer(byte[] ofdAnswer, IFiscalSerialPort fiscalSerialPort)
		{
			if (ofdAnswer == null || 1 > ofdAnswer.Length) return false;

			string sOFD = "";
			foreach (byte b in ofdAnswer) sOFD += (b.ToString("X2"));

			string cmdTxt  = string.Format(FISCAL_CMD_OFD_LOAD_FRMT, ofdAnswer.Length, sOFD);
			string ansver;
			bool exeTrue = fiscalSerialPort.exeCmd(cmdTxt, out ansver, OFD_TIMEOUT) && FiscalCmd.IsXmlOK(ansver);
            if (!exeTrue)
            {
                LOG.WARN($"OFD answer from FN '{ansver}'.");
                return exeTrue;
            }
            LOG.DEBUG($"Loaded OFD answer to FN '{ansver}'.");
			return exeTrue;
		}

        /// <summary>
        /// Returns a package only when the device yields a non-empty request and the endpoint copy
        /// is not empty. An XmlException from ReadRequestOKP is not caught here and reaches the
        /// caller.
        /// </summary>
        public NoticePackageFDO readRequestOKP(IFiscalSerialPort fiscalSerialPort)
        {
            if (fiscalSerialPort == null) return null;

            // The host is fetched once and then reused until reloadFiscalStatus replaces it.
            if (hostPortOKP.isEmpty() && !ExeCmdGetOKP(fiscalSerialPort, hostPortOKP))
            {
                LOG.WARN($"Failed get OKP host port {fiscalSerialPort.getPortName()}");
                return null;
            }

            byte[] okpRequest = ReadRequestOKP(fiscalSerialPort);

            HostPort okpHostPort;
            if (okpRequest != null && 0 < okpRequest.Length && (okpHostPort = hostPortOKP.createCopy()) != null && !okpHostPort.isEmpty())
                return new NoticePackageFDO(okpHostPort, okpRequest);

            return null;
        }

        /// <summary>
        /// Sends DO OKP='READ' and parses the answer whether or not exeCmd reported success. The
        /// document text is the hex payload, and its LENGTH must equal half the text length and lie
        /// between 1 and 1048576. For example, LENGTH='3' with text "0A0B0C" passes, while
        /// LENGTH='3' with "0A0B" is rejected. Only TimeoutException is caught, so XML errors
        /// propagate.
        /// </summary>
        public static byte[] ReadRequestOKP(IFiscalSerialPort fiscalSerialPort)
        {
            byte[] okpRequest = null;

            string txtAnswer;
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                int okpLen = 0;
                fiscalSerialPort.exeCmd("<DO OKP='READ'/>", out txtAnswer, OKP_TIMEOUT);
                xmlDoc.LoadXml(txtAnswer);

                XmlElement xmlElem = xmlDoc.DocumentElement;
                XmlAttribute? xmlAttr = null;
                if (xmlElem != null
                    && (xmlAttr = xmlElem.Attributes["LENGTH"]) != null
                    && xmlAttr.InnerText != null)
                {
                    okpLen = FiscalCommon.ToInt(xmlAttr.InnerText);
                }

                // A missing or zero LENGTH, or an empty payload, returns null without a warning.
                if (1 > okpLen || xmlDoc.InnerText == null || 1 > xmlDoc.InnerText.Length)
                    return null;

                if (1 > okpLen || 1048576 < okpLen ||
                    okpLen != xmlDoc.InnerText.Length / 2)
                {
                    okpLen = 0;
                    LOG.WARN("Invalid size of OKP request Len=" + okpLen.ToString() + " TxtLen=" + xmlDoc.InnerText.Length.ToString());
                    return null;
                }

                okpRequest = FiscalCommon.TxtHex2bytes(xmlDoc.InnerText);
            }
            catch (TimeoutException)
            {
                okpRequest = null;
            }

            return okpRequest;
        }

        /// <summary>
        /// The second emptiness check covers an ExeCmdGetOISM call that returned true but left the
        /// host empty. ParseXml2HostPort resets the endpoint and fills only the attributes it
        /// finds.
        /// </summary>
        public NoticePackageFDO readNoticeOISM(IFiscalSerialPort fiscalSerialPort, PiotService piotService)
        {
            if (fiscalSerialPort == null) return null;

			if (hostPortOISM.isEmpty() && !ExeCmdGetOISM(fiscalSerialPort, hostPortOISM))
			{
				LOG.WARN($"Failed get OISM host port {fiscalSerialPort.getPortName()}");
				return null;
			}

			if (hostPortOISM.isEmpty()) return null;

			var oismNotice = FiscalCmd.ReadNoticeOISM(fiscalSerialPort, piotService);

            HostPort oismHostPort;
			if (oismNotice != null && 0 < oismNotice.Length && (oismHostPort = hostPortOISM.createCopy()) != null && !oismHostPort.isEmpty())
				return new NoticePackageFDO(oismHostPort, oismNotice);

			return null;
        }
        /// <summary>
        /// Protocol: INFO='N' gives the PENDING count; if that is above zero, BEGIN gives the total
        /// byte LENGTH; READ is repeated in 500-byte requests at the running offset; END closes the
        /// transfer. Error 450 returns null quietly. Any other non-OK answer, or an ERROR root,
        /// throws ExceptionFiscalErr to the caller. Timeouts and XML errors are absorbed and return
        /// the current oismNotice.
        /// </summary>
        public static byte[] ReadNoticeOISM(IFiscalSerialPort fiscalSerialPort, PiotService piotService)
        {
			byte[] oismNotice = null;

			string txtAnswer;
			XmlDocument xmlDoc = new XmlDocument();
			try
			{
				fiscalSerialPort.exeCmd(FISCAL_CMD_OISM_INFO, out txtAnswer, GENERAL_CMD_TIMEOUT);
				if (txtAnswer == null || 1 > txtAnswer.Length) return null;

				if (!IsXmlOK(txtAnswer))
				{
					int errCode = FiscalCommon.GetErrCodeXml(txtAnswer);

					// Неправильный запрос
					if (FiscalCommon.ERR_CODE_NONE_MARK_450 == errCode) return null;

					LOG.ERR($"FN Error '{txtAnswer}'");
					throw new ExceptionFiscalErr($"FN Error '{txtAnswer}'");
				}

                // The raw INFO answer reaches the PIOT service before the count is checked, so the
                // service sees it even when nothing is pending.
                if (piotService != null)
                {
                    piotService.EventOISM(txtAnswer);
                }
				
				int oismCount = 0;
				xmlDoc.LoadXml(txtAnswer);

				{
					XmlElement xmlKkt = xmlDoc.DocumentElement;
					XmlAttribute xmlAttr = null;
					if (xmlKkt != null
						&& (xmlAttr = xmlKkt.Attributes["PENDING"]) != null
						&& xmlAttr.InnerText != null)
					{
						// int.Parse throws FormatException on a non-numeric PENDING. That
						// exception is not among those caught below.
						oismCount = int.Parse(xmlAttr.InnerText);
					}
					else if (xmlKkt != null && xmlKkt.Name != null && 0 == xmlKkt.Name.CompareTo("ERROR"))
					{
						LOG.ERR($"FN Error '{txtAnswer}'");
						throw new ExceptionFiscalErr($"FN Error '{txtAnswer}'");
					}
				}

				if (1 > oismCount) return null;

				LOG.DEBUG($"OISM Count={oismCount} ready.");

				fiscalSerialPort.exeCmd(FISCAL_CMD_OISM_BEGIN, out txtAnswer, OISM_TIMEOUT);

				xmlDoc.LoadXml(txtAnswer);
				{
					XmlElement xmlOism = xmlDoc.DocumentElement;
					XmlAttribute xmlAttr = null;
					if (xmlOism != null
						&& (xmlAttr = xmlOism.Attributes["LENGTH"]) != null
						&& xmlAttr.InnerText != null)
					{
						// From here on, oismCount is the byte total from BEGIN, not the document
						// count.
						oismCount = FiscalCommon.ToInt(xmlAttr.InnerText);
					}
				}

				if (1 > oismCount) return null;

				if (1 > oismCount || 1048576 < oismCount)
				{
					oismCount = 0;
					LOG.WARN($"Invalid size of noticeOISM Len={oismCount}");
					return null;
				}

				oismNotice = new byte[oismCount];

				int readOffset = 0;
				while (readOffset < oismCount)
				{
					// 500 is only the requested size. rdLen is then replaced by the LENGTH the
					// device returns, and the offset advances by that amount. For a 1200-byte
					// total, three replies of 500, 500 and 200 end the loop at offset 1200.
					int rdLen = 500;
					string rdCmd = string.Format(FISCAL_CMD_OISM_READ_FRMT, rdLen, readOffset);
					fiscalSerialPort.exeCmd(rdCmd, out txtAnswer, OISM_TIMEOUT);

					xmlDoc.LoadXml(txtAnswer);

					{
						XmlElement xmlOism = xmlDoc.DocumentElement;
						XmlAttribute xmlAttr = null;
						rdLen = 0;
						// A chunk counts only if its root is OK and its LENGTH equals half the hex
						// text length. A failing chunk discards the whole notice and leaves the
						// loop.
						if (xmlOism != null && xmlOism.Name != null && 0 == xmlOism.Name.CompareTo("OK")
							&& (xmlAttr = xmlOism.Attributes["LENGTH"]) != null
							&& xmlAttr.InnerText != null)
						{
							rdLen = FiscalCommon.ToInt(xmlAttr.InnerText);
						}

						int valLen = (xmlOism == null || xmlDoc == null) ? 0 : xmlDoc.InnerText.Length;
						if (1 > rdLen || rdLen != valLen / 2)
						{
							oismNotice = null;
							LOG.WARN($"OISM Error rdLen={rdLen} but ValLen={valLen} '{txtAnswer}'");
							break;
						}

						int index = 0;
						// Each pair of characters is parsed as one hex byte, upper or lower case,
						// and placed at readOffset plus its index within the chunk.
						for (int pos = 0; xmlDoc != null && xmlDoc.InnerText != null && pos < xmlDoc.InnerText.Length; pos += 2)
						{
							char[] nTxt = new char[2] { xmlDoc.InnerText[pos], xmlDoc.InnerText[pos + 1] };
							oismNotice[readOffset + index] = byte.Parse(new string(nTxt), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
							++index;
						}
					}

					readOffset += rdLen;
				}

				// END is sent even after a failed chunk breaks the loop.
				fiscalSerialPort.exeCmd(FISCAL_CMD_OISM_END, out txtAnswer, OISM_TIMEOUT);
				LOG.DEBUG($"OISM Cmd END '{txtAnswer}'");
			}
			catch (TimeoutException)
			{
			}
			catch (XmlException xmlEx)
			{
				LOG.WARN(("Cannot read OISM Notice, Xml Exception: " + xmlEx.Message));
			}

			return oismNotice;
        }

        /// <summary>
        /// Sends the encoded GET OKP query and requires the raw answer to begin exactly with the
        /// bytes "&lt;OK". It then fills hostPort_ from the OKP and PORT attributes. Because
        /// ParseXml2HostPort resets the endpoint first, a parse exception leaves the endpoint
        /// reset; the call then returns false.
        /// </summary>
        public static bool ExeCmdGetOKP(IFiscalSerialPort fiscalSerialPort, HostPort hostPort_)
        {
            if (fiscalSerialPort == null || hostPort_ == null) return false;

            byte[] requestBin = FISCAL_CMD_GET_OKP;
            string answerTxt = null;

            try
            {
                if (!fiscalSerialPort.exeCmd(requestBin, requestBin.Length, out byte[] answerBin, 1000)) return false;

                answerTxt = FiscalCommon.GetEncodingWinRU().GetString(answerBin);

                if (!IsXmlOK(answerBin))
                {
                    LOG.ERR($"Failed exe GET_OKP '{answerTxt}'.");
                    return false;
                }

                ParseXml2HostPort(answerTxt, "OKP", hostPort_);
                return true;
            }
            catch (Exception e)
            {
                LOG.ERR($"Failed exe GET_OKP {e.Message} '{answerTxt}'.");
                return false;
            }
        }

        /// <summary>
        /// Works the same way as ExeCmdGetOKP, but uses the GET OISM query and reads the host from
        /// the OISM attribute.
        /// </summary>
        public static bool ExeCmdGetOISM(IFiscalSerialPort fiscalSerialPort, HostPort hostPort_)
        {
            if (fiscalSerialPort == null || hostPort_ == null) return false;

            byte[] requestBin = FISCAL_CMD_GET_OISM;
            string answerTxt = null;

            try
            {
                if (!fiscalSerialPort.exeCmd(requestBin, requestBin.Length, out byte[] answerBin, 1000)) return false;

                answerTxt = FiscalCommon.GetEncodingWinRU().GetString(answerBin);

                if (!IsXmlOK(answerBin))
                {
                    LOG.ERR($"Failed exe GET_OISM '{answerTxt}'.");
                    return false;
                }

                ParseXml2HostPort(answerTxt, "OISM", hostPort_);
                return true;
            }
            catch (Exception e)
            {
                LOG.ERR($"Failed exe GET_OISM {e.Message} '{answerTxt}'.");
                return false;
            }
        }

        /// <summary>
        /// Works the same way as ExeCmdGetOKP, but uses the GET OFD query and reads the host from
        /// the OFD attribute.
        /// </summary>
        public static bool ExeCmdGetOFD(IFiscalSerialPort fiscalSerialPort, HostPort hostPort_)
        {
            if (fiscalSerialPort == null || hostPort_ == null) return false;

            byte[] requestBin = FISCAL_CMD_GET_OFD;
            string answerTxt = null;

            try
            {
				if (!fiscalSerialPort.exeCmd(requestBin, requestBin.Length, out byte[] answerBin, 1000)) return false;

				answerTxt = FiscalCommon.GetEncodingWinRU().GetString(answerBin);

				if (!IsXmlOK(answerBin))
                {
                    LOG.ERR($"Failed exe GET_OFD '{answerTxt}'.");
                    return false;
                }

                ParseXml2HostPort(answerTxt, "OFD", hostPort_);
                return true;
            }
            catch (Exception e)
            {
                LOG.ERR($"Failed exe GET_OFD {e.Message} '{answerTxt}'.");
                return false;
            }
        }

        /// <summary>
        /// Resets hostPort_ and then sets the host from the attribute named attrHost and the port
        /// from PORT, passing the text to setPort. A missing attribute leaves that part in its
        /// reset state. LoadXml exceptions are not caught here.
        /// </summary>
        public static void ParseXml2HostPort(string xmlTxt, string attrHost, HostPort hostPort_)
        {
            hostPort_.resetObj();

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlTxt);
            XmlElement xmlElem = xmlDoc.DocumentElement;

            XmlAttribute xmlAttr;
            if (xmlElem != null && ((xmlAttr = xmlElem.Attributes[attrHost]) != null))
            {
                hostPort_.host = xmlAttr.InnerText;
            }

            if (xmlElem != null && ((xmlAttr = xmlElem.Attributes["PORT"]) != null))
            {
                hostPort_.setPort(xmlAttr.InnerText);
            }
        }

		/// <summary>
		/// Unlike readNoticeOISM, there is no separate emptiness check after fetching. An empty
		/// endpoint is caught instead by the isEmpty test on the copy below.
		/// </summary>
		public NoticePackageFDO readOfdNotice(IFiscalSerialPort fiscalSerialPort, PiotService piotService)
		{
			if (fiscalSerialPort == null) return null;

			if (hostPortOfd.isEmpty() && !ExeCmdGetOFD(fiscalSerialPort, hostPortOfd))
			{
				LOG.WARN($"Failed get OFD host port {fiscalSerialPort.getPortName()}");
				return null;
			}

			var ofdNotice = FiscalCmd.ReadOfdNotice(fiscalSerialPort, piotService);

			HostPort ofdHostPort;
			if (ofdNotice != null && 0 < ofdNotice.Length && (ofdHostPort = hostPortOfd.createCopy()) != null && !ofdHostPort.isEmpty())
				return new NoticePackageFDO(ofdHostPort, ofdNotice);

			return null;
		}

		/// <summary>
		/// Follows the same INFO, BEGIN, READ, END sequence as ReadNoticeOISM, with the OFD
		/// commands. The count comes from COUNT, and there is no quiet path for error 450.
		/// </summary>
		public static byte[] ReadOfdNotice(IFiscalSerialPort fiscalSerialPort, PiotService piotService = null)
        {
            byte[] ofdNotice = null;
		
			string txtAnswer;
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                // Any answer that is not OK throws ExceptionFiscalErr to the caller. Only timeouts
                // and XML errors are absorbed: null before the size is known, else what was read.
                fiscalSerialPort.exeCmd(FISCAL_CMD_OFD_INFO, out txtAnswer, GENERAL_CMD_TIMEOUT);

                if (!IsXmlOK(txtAnswer))
                {
					LOG.ERR($"FN Error '{txtAnswer}'");
					throw new ExceptionFiscalErr($"FN Error '{txtAnswer}'.");
				}

                if (piotService != null)
                {
					piotService.EventOFD(txtAnswer);
				}

                int ofdCount = 0;
                xmlDoc.LoadXml(txtAnswer);
                
                {
					XmlElement xmlKkt = xmlDoc.DocumentElement;
					XmlAttribute xmlAttr = null;
					if (xmlKkt != null
						&& (xmlAttr = xmlKkt.Attributes["COUNT"]) != null
						&& xmlAttr.InnerText != null)
					{
						// A non-numeric COUNT makes int.Parse throw FormatException, which is not
						// among the exceptions caught below.
						ofdCount = int.Parse(xmlAttr.InnerText);
					}
					else if (xmlKkt != null && xmlKkt.Name != null && 0 == xmlKkt.Name.CompareTo("ERROR"))
					{
						LOG.ERR($"FN Error '{txtAnswer}'");
						throw new ExceptionFiscalErr($"FN Error '{txtAnswer}'.");
					}
				}

                if (1 > ofdCount) return null;

                LOG.DEBUG($"OFD Count={ofdCount} ready.");

                fiscalSerialPort.exeCmd(FISCAL_CMD_OFD_BEGIN, out txtAnswer, OFD_TIMEOUT);

                xmlDoc.LoadXml(txtAnswer);
				{
					XmlElement xmlOfd = xmlDoc.DocumentElement;
					XmlAttribute xmlAttr = null;
					if (xmlOfd != null
						&& (xmlAttr = xmlOfd.Attributes["LENGTH"]) != null
						&& xmlAttr.InnerText != null)
					{
						// As in the OISM reader, the count is replaced here by the total byte
						// LENGTH that BEGIN reports.
						ofdCount = int.Parse(xmlAttr.InnerText);
					}
				}

                if (1 > ofdCount) return null;

                if (1 > ofdCount || 1048576 < ofdCount)
                {
                    ofdCount = 0;
                    LOG.WARN($"Invalid size of noticeOFD Len={ofdCount}");
                    return null;
                }

                ofdNotice = new byte[ofdCount];

                int readOffset = 0;
                while (readOffset < ofdCount)
                {
                    int rdLen = 500;
                    string rdCmd = string.Format(FISCAL_CMD_OFD_READ_FRMT, rdLen, readOffset);
                    fiscalSerialPort.exeCmd(rdCmd, out txtAnswer, OFD_TIMEOUT);

					xmlDoc.LoadXml(txtAnswer);

					{
						XmlElement xmlOfd  = xmlDoc.DocumentElement;
						XmlAttribute xmlAttr = null;
						rdLen = 0;
						// Unlike the OISM reader, this loop does not require the chunk's root
						// element to be OK. A LENGTH attribute that matches the hex text is
						// enough.
						if (xmlOfd != null
							&& (xmlAttr = xmlOfd.Attributes["LENGTH"]) != null
							&& xmlAttr.InnerText != null)
						{
							rdLen = int.Parse(xmlAttr.InnerText);
						}

						int valLen = (xmlOfd == null || xmlDoc == null) ? 0 : xmlDoc.InnerText.Length;
						if (1 > rdLen || rdLen != valLen / 2)
						{
							ofdNotice = null;
							LOG.WARN($"OFD Error rdLen={rdLen} but ValLen={valLen} '{txtAnswer}'.");
							break;
						}

						int index = 0;
						for (int pos = 0; xmlDoc != null && xmlDoc.InnerText != null && pos < xmlDoc.InnerText.Length; pos += 2)
						{
							char[] nTxt = new char[2] { xmlDoc.InnerText[pos], xmlDoc.InnerText[pos + 1] };
							ofdNotice[readOffset + index] = byte.Parse(new string(nTxt), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
							++index;
						}

					}

                    readOffset += rdLen;
                }

                // END is sent even when a chunk failed and the loop was broken.
                fiscalSerialPort.exeCmd(FISCAL_CMD_OFD_END, out txtAnswer, OFD_TIMEOUT);
                LOG.DEBUG($"OFD Cmd END '{txtAnswer}'");
            }
            catch (TimeoutException)
            {
            }
            catch (XmlException xmlEx)
            {
                LOG.WARN(("Cannot read OFD Notice, Xml Exception: " + xmlEx.Message));
            }

            return ofdNotice;
        }

        /// <summary>
        /// Refreshes the client flag and all three endpoints from GET OFD, GET OISM and GET OKP. A
        /// failed or non-OK OFD answer returns at once and changes nothing. A missing CLIENT
        /// attribute also returns before the OISM and OKP endpoints are refreshed. An exception is
        /// logged, and the OISM and OKP refresh still runs.
        /// </summary>
        public void reloadFiscalStatus(IFiscalSerialPort fiscalSerialPort)
        {
            string ansver = null;
            try
            {

                if (!fiscalSerialPort.exeCmd(FISCAL_CMD_GET_OFD_STATUS, out ansver, 1000) || !FiscalCmd.IsXmlOK(ansver)) return;

				// Cleared before parsing, so a parse failure leaves the flag false and the OFD
				// endpoint reset.
				isFiscalClientFDO = false;
				hostPortOfd.resetObj();

                FiscalCmd.ParseXml2HostPort(ansver, "OFD", hostPortOfd);

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(ansver);
                XmlElement xmlElem = xmlDoc.DocumentElement;
                XmlAttribute xmlAttr = null;
                if (xmlElem != null
                    && (xmlAttr = xmlElem.Attributes["CLIENT"]) != null
                    && xmlAttr.InnerText != null
                    && 1 <= xmlAttr.InnerText.Length)
                {
                    // CLIENT='0' sets the flag. Any other number clears it, and a non-numeric
                    // value throws into the catch.
                    isFiscalClientFDO = 0 == int.Parse(xmlAttr.InnerText);
                }
                else
                {
                    return;
                }

            }
            catch (Exception e)
            {
                LOG.WARN($"Failed GET_OFD {e.Message} '{ansver}'");
            }

            // These calls overwrite any endpoints fetched lazily earlier, and their failures are
            // ignored.
            FiscalCmd.ExeCmdGetOISM(fiscalSerialPort, hostPortOISM);
            FiscalCmd.ExeCmdGetOKP(fiscalSerialPort, hostPortOKP);
        }

        /// <summary>
        /// Opens a text document, adds the text with form 044001, closes the document and prints.
        /// isOpenFormat records whether the finally block must send CANCEL. CANCEL is needed after
        /// a successful open, or when the open fails with error 22 because a document is already
        /// open. Once CLOSE succeeds, a failed PRINT does not cancel. A disconnected port yields an
        /// ERROR answer, which fails the IsXmlOK check on the first step.
        /// </summary>
        public bool exeCmdPrintTxtBold(string txt, IFiscalSerialPort fiscalSerialPort)
        {
            bool isOpenFormat = false;
            string fiscalCmd = null;
            string ansver = null;

            try
            {
                if (!exeFiscalCmd(fiscalCmd = "<DO CHECK='TXT'/>", out ansver, fiscalSerialPort, 5000) || !FiscalCmd.IsXmlOK(ansver))
                {
                    LOG.WARN("Failed " + fiscalCmd + "\n\t" + ansver);
                    if (FiscalCommon.ERR_CODE_OPENED_DOC_22 == FiscalCommon.GetErrCodeXml(ansver))
                        isOpenFormat = true; //Если формат открыт (успешный закрыли), то тоже закрыть на всякий случай
                    return false;
                }

                isOpenFormat = true;

                // txt is escaped for XML, so markup in it is printed as text.
                fiscalCmd = "<ADD FORM='044001'><TEXT>" + System.Security.SecurityElement.Escape(txt) + "</TEXT></ADD>";
                if (!exeFiscalCmd(fiscalCmd, out ansver, fiscalSerialPort, 5000) || !FiscalCmd.IsXmlOK(ansver))
                {
                    LOG.WARN("Failed " + fiscalCmd + "\n\t" + ansver);
                    return false;
                }

                if (!exeFiscalCmd(fiscalCmd = "<DO CHECK='CLOSE'/>", out ansver, fiscalSerialPort, 5000) || !FiscalCmd.IsXmlOK(ansver))
                {
                    LOG.WARN("Failed " + fiscalCmd + "\n\t" + ansver);
                    return false;
                }

                isOpenFormat = false;

                if (!exeFiscalCmd(fiscalCmd = "<PRINT/>", out ansver, fiscalSerialPort, 20000) || !FiscalCmd.IsXmlOK(ansver))
                {
                    LOG.WARN("Failed " + fiscalCmd + "\n\t" + ansver);
                    return false;
                }

                return true;
            }
            catch (Exception)
            {
                LOG.WARN($"Failed print text '{txt}' {fiscalCmd}.");
            }
            finally
            {
                if (isOpenFormat)
                {
                    try
                    {
                        exeFiscalCmd("<DO CHECK='CANCEL'/>", out ansver, fiscalSerialPort, 5000);
                    }
                    catch { }//Отмена - на всяк случай
                }
            }

            return false;
        }

        /// <summary>
        /// Flashes firmware in six steps: start with the total length and CRC32 (mode 1), send the
        /// image in chunks (mode 2), finish (mode 3), verify (mode 4), install with DEVICE JOB='6',
        /// then close the port and wait. Any failed step returns false. An exception is logged and
        /// also returns false. fiscalThreadStatus receives the byte progress and the remaining wait
        /// seconds.
        /// </summary>
        public bool flashImgFW(IFiscalSerialPort fiscalSerialPort, FlashImgFW newImgFw, FiscalThreadStatus fiscalThreadStatus)
        {
            if (fiscalSerialPort == null || newImgFw == null)
            {
                LOG.WARN($"Cannot flash FW with null arguments.");
                return false;
            }

            string fiscalCmd = "";
            string ansver = null;

            try
            {
                //
                // 1. Стартуем обновление ФПО
                LOG.INFO($"1. Flash FW {newImgFw.fwVersion} SN{newImgFw.fiscalSN}");

                string crc32val = newImgFw.getTxtCRC32();
                int fwLen = newImgFw.downloadedBytes.Length;
                fiscalCmd = $"<FLASH MODE='1' LENGTH='{fwLen}' OFFSET='123' CRC32='{crc32val}'/>";
                if (!exeFiscalCmd(fiscalCmd, out ansver, fiscalSerialPort, FLASH_CMD_TIMEOUT))
                {
                    LOG.WARN($"Failed Cmd: {fiscalCmd}");
                    LOG.WARN($"Failed CmdAnswer: {ansver}");
                    return false;
                }

                //
                // 2. Грузим ФПО
                int outOffset = 0;
                const int stepLen = 256;
                int currStep = 0;
                int currRepeat = 0;

                while (outOffset < newImgFw.downloadedBytes.Length)
                {
                    // Chunks are at most 256 bytes. A 1000-byte image goes as 256, 256, 256 and
                    // 232 bytes at offsets 0, 256, 512 and 768.
                    int btLen = Math.Min(stepLen, newImgFw.downloadedBytes.Length - outOffset);

                    ansver = null;
                    fiscalCmd = $"<FLASH MODE='2' LENGTH='{btLen}' OFFSET='{outOffset}'>" +
                        FiscalCommon.TxtHexFromBytes(newImgFw.downloadedBytes, outOffset, btLen) +
                        "</FLASH>";
                    if (!exeFiscalCmd(fiscalCmd, out ansver, fiscalSerialPort, 20000))
                    {
                        // Only a failure with an empty answer is retried, after a 100 ms pause and
                        // at the same offset. currRepeat is incremented before the test, so the
                        // tenth consecutive failure of one chunk ends the flash. A failure that
                        // carries an answer ends it immediately.
                        if (string.IsNullOrEmpty(ansver) && 10 > ++currRepeat)
                        {
                            LOG.INFO($"2.{currStep} REPEATE-{currRepeat}: Flash FW {newImgFw.fwVersion} pos={outOffset} SN{newImgFw.fiscalSN}");
                            Thread.Sleep(100);
                            fiscalThreadStatus.setFlashingBytesImgFW(outOffset);
                            continue;
                        }

                        LOG.WARN($"Failed Load FW Cmd: LENGTH={btLen} OFFSET={outOffset}");
                        LOG.WARN($"Failed CmdAnswer: {ansver}");
                        return false;
                    }

                    LOG.INFO($"2.{currStep} Flash FW {newImgFw.fwVersion} pos={outOffset} SN{newImgFw.fiscalSN}");
                    Thread.Sleep(100);

                    // The retry counter restarts for every chunk that succeeds.
                    currRepeat = 0;
                    outOffset += btLen;
                    ++currStep;
					fiscalThreadStatus.setFlashingBytesImgFW(outOffset);
                }
                
				fiscalThreadStatus.setFlashingBytesImgFW(outOffset);

				//
				// 3. Заверщаем загрузку ФПО
				LOG.INFO($"3. Flash FW {newImgFw.fwVersion} SN{newImgFw.fiscalSN}");
                ansver = null;
                fiscalCmd = $"<FLASH MODE='3' LENGTH='0' OFFSET='0'/>";
                if (!exeFiscalCmd(fiscalCmd, out ansver, fiscalSerialPort, FLASH_CMD_TIMEOUT)) 
                {
                    LOG.WARN($"Failed Load FW Cmd: {fiscalCmd}");
                    LOG.WARN($"Failed CmdAnswer: {ansver}");
                    return false;
                }

                //
                // 4. Проверяем загрузку
                XmlElement xmlKkt = null;
                XmlAttribute xmlAttr = null;
                LOG.INFO($"4. Flash FW {newImgFw.fwVersion} SN{newImgFw.fiscalSN}");
                ansver = null;
                fiscalCmd = $"<FLASH MODE='4' LENGTH='0' OFFSET='123'/>";
                if (!exeFiscalCmd(fiscalCmd, out ansver, fiscalSerialPort, FLASH_CMD_TIMEOUT) || ansver == null)
                {
                    LOG.WARN($"Failed Load FW Cmd: {fiscalCmd}");
                    LOG.WARN($"Failed CmdAnswer: {ansver}");
                    return false;
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(ansver);
                xmlKkt = xmlDoc.DocumentElement;
                if (xmlKkt == null)
                {
                    LOG.WARN($"Cannot flash FW, empty Xml document.");
                    return false;
                }

                string checkFlash = "";
                xmlAttr = xmlKkt.Attributes["FLASH"];
                // FLASH must be present and at least two characters long. Its text is kept for the
                // status switch below.
                if (xmlAttr == null || String.IsNullOrEmpty(xmlAttr.InnerText) || 2 > xmlAttr.InnerText.Length ||
                    String.IsNullOrEmpty(checkFlash = xmlAttr.InnerText))
                {
                    LOG.WARN($"Not found xmlAttr FLASH in {ansver}");
                    return false;
                }

                xmlAttr = xmlKkt.Attributes["LENGTH"];
                // The device must report exactly the number of bytes that were sent.
                // Convert.ToInt32 throws on non-numeric text, which lands in the outer catch.
                if (xmlAttr == null || String.IsNullOrEmpty(xmlAttr.InnerText) ||
                    newImgFw.downloadedBytes.Length != Convert.ToInt32(xmlAttr.InnerText))
                {
                    LOG.WARN($"Invalid or Not found xmlAttr LENGTH. ExpectedLen={newImgFw.downloadedBytes.Length} Answer: '{ansver}'");
                    return false;
                }

                xmlAttr = xmlKkt.Attributes["MARK"];
                if (xmlAttr == null || 0 != String.Compare(FISCAL_FLASH_CHECK, xmlAttr.InnerText))
                {
                    LOG.WARN($"Invalid or Not found xmlAttr check-MARK in {ansver}");
                    return false;
                }

                xmlAttr = xmlKkt.Attributes["CRC32"];
                if (xmlAttr == null || String.IsNullOrEmpty(xmlAttr.InnerText) ||
                    newImgFw.imgCRC32 != Convert.ToUInt32(xmlAttr.InnerText, 16))
                {
                    LOG.WARN($"Invalid or Not found xmlAttr CRC in {ansver}");
                    return false;
                }

                // The status must match one of these strings exactly. For example, "0x1" or "1"
                // falls to the default branch and fails. Codes 0x01, 0x03 and 0x07 continue; 0x00
                // and unknown codes stop.
                switch (checkFlash)
                {
                    case "0x00":
                        LOG.WARN($"Not loaded FW {newImgFw.fwVersion} SN{newImgFw.fiscalSN} {ansver}");
                        return false;
                    case "0x01":
                        LOG.INFO($"SUCCESS: Loaded FW {newImgFw.fwVersion} SN{newImgFw.fiscalSN}");
                        break;
                    case "0x03":
                        LOG.INFO($"SUCCESS: Ready to install FW {newImgFw.fwVersion} SN{newImgFw.fiscalSN}");
                        break;
                    case "0x07":
                        LOG.INFO($"Already installed FW {newImgFw.fwVersion} SN{newImgFw.fiscalSN}");
                        break;
                    default:
                        LOG.WARN($"Unknown status FW {newImgFw.fwVersion} SN{newImgFw.fiscalSN} {ansver}");
                        return false;
                }

                //
                // 5. Установим ФПО
                LOG.INFO($"5. Flashing FW {newImgFw.fwVersion} SN{newImgFw.fiscalSN}");
                // The log is flushed before the install command, since the device is expected to
                // go away during installation.
                LOG.Flush();
                ansver = null;
                fiscalCmd = $"<DEVICE JOB='6'/>";
                if (!exeFiscalCmd(fiscalCmd, out ansver, fiscalSerialPort, FLASH_CMD_TIMEOUT))
                {
                    LOG.WARN($"Failed Load FW Cmd: {fiscalCmd}");
                    LOG.WARN($"Failed CmdAnswer: {ansver}");
                    return false;
                }

                //
                // 6. Установка ФПО запущена
				fiscalThreadStatus.startFlashingFW(fiscalSerialPort.getPortName());
				// The port is closed before the countdown, and nothing here reopens it. The method
				// returns true once MAX_FLASH_SECONDS_30 one-second waits have passed.
				fiscalSerialPort.closeSerialPort();

				int restSec = FiscalThreadStatus.MAX_FLASH_SECONDS_30;
                while (0 < restSec)
                {
                    LOG.INFO($"FLASHING FW Wait {restSec} seconds. SN{newImgFw.fiscalSN}");
                    LOG.Flush();
                    Thread.Sleep(1000);
                    --restSec;

					fiscalThreadStatus.setFlashingRestSecondsImgFW(restSec);
				}

				fiscalThreadStatus.setFlashingRestSecondsImgFW(restSec);

				LOG.INFO($"SUCCESS: flash FW {newImgFw.fwVersion} SN{newImgFw.fiscalSN}.");

                return true;
            }
            catch (Exception e)
            {
                LOG.WARN($"Failed flash FW {newImgFw.fwVersion} SN{newImgFw.fiscalSN}: '{e.Message}'.");
            }

            return false;
        }

        /// <summary>
        /// The license text itself is sent as the command, with a 3 s timeout. Success requires an
        /// answer starting with "&lt;OK". A null or empty license returns false without sending,
        /// and exceptions are logged and return false.
        /// </summary>
        public static bool SetSolrerexLicense(string newLicense_, IFiscalSerialPort fiscalSerialPort_)
        {

            if (String.IsNullOrEmpty(newLicense_))
            {
                LOG.INFO($"Cannot set empty Solrerex license.");
                return false;
            }

            try
            {

                string txtOK = null;
                if (!fiscalSerialPort_.exeCmd(newLicense_, out txtOK, SOLREREX_LICENSE_TIMEOUT_3) || !IsXmlOK(txtOK))
                {
                    LOG.WARN("Cannot set solrerex license, cmd='" + newLicense_ + "'");
                    LOG.WARN("Cannot set solrerex license, Answer '" + txtOK + "'");
                    return false;
                }

                LOG.INFO("Updated license: " + txtOK);


                return true;
            }
            catch (Exception e)
            {
                LOG.WARN("Failed set solrerex license, " + e.Message);
            }

            return false;
        }

        /// <summary>
        /// Returns false for an empty version. Otherwise it returns true when CmpVersion against
        /// 1.2.22 gives zero or more.
        /// </summary>
        public static bool IsLicenseSupported(string fwVersion)
        {
            return !string.IsNullOrEmpty(fwVersion) && 0 <= FiscalCommon.CmpVersion(fwVersion, FIRST_FW_VER_WITH_LICENSE);
        }


        /// <summary>
        /// Compares the first three bytes with "&lt;OK", case-sensitively, so leading whitespace or
        /// lower case fails. Null or empty input returns false.
        /// </summary>
        public static bool IsXmlOK(byte[] byteAnswer)
        {
            if (byteAnswer == null || 1 > byteAnswer.Length) return false;

            byte[] xmlOK = new byte[] {(byte)'<', (byte)'O', (byte)'K' };

            return 0 == FiscalCommon.CmpBytes(byteAnswer, 0, xmlOK, 0, xmlOK.Length);
        }

        /// <summary>
        /// Unlike the byte overload, this comparison ignores case, so "&lt;ok" also passes. Null
        /// returns false, and so does text shorter than "&lt;OK", since the compared prefixes then
        /// differ.
        /// </summary>
        public static bool IsXmlOK(string txtAnswer)
        {
            const string sCMP = "<OK";
            return txtAnswer != null && 0 == String.Compare(txtAnswer, 0, sCMP, 0, sCMP.Length, true);
        }

        /// <summary>
        /// Encodes with the WinRU encoding, delegates to the byte overload, and decodes the answer
        /// back. Its return value is the byte overload's result, not whether the answer is OK, so
        /// callers still test IsXmlOK. An empty command returns false with a null answer, and a
        /// decoding failure leaves the answer null.
        /// </summary>
        public bool exeFiscalCmd(string txtCmd, out string txtCmdAnswer, IFiscalSerialPort fiscalSerialPort, int timeOutMillis = GENERAL_CMD_TIMEOUT)
        {
            txtCmdAnswer = null;

            if (String.IsNullOrEmpty(txtCmd)) return false;

            Encoding pageCode = FiscalCommon.GetEncodingWinRU();
            byte[] fiscalCmd = pageCode.GetBytes(txtCmd);

            bool exeTrue = exeFiscalCmd(fiscalCmd, fiscalCmd.Length, out byte[] cmdAnswer, fiscalSerialPort, timeOutMillis);

            //
			// Ответ на фискальную команду преобразуем в текст
			try
			{
				if (cmdAnswer != null)
					txtCmdAnswer = pageCode.GetString(cmdAnswer);
			}
			catch (Exception) { }

			return exeTrue;
        }

        /// <summary>
        /// A null or closed port returns true with a built ERROR answer, so true means only that an
        /// answer is available. A MARK GET or MARK REQ answer is rewritten only when the flag is
        /// clear and the device answered OK. If the GET test matches, the REQ test is skipped and
        /// oismVerify stays false. The oismTrue result of DoMarkReqExt is discarded here.
        /// </summary>
        public bool exeFiscalCmd(byte[] fiscalCmd, int cmdLen, out byte[] cmdAnswer,
            IFiscalSerialPort fiscalSerialPort,
             int timeOutMillis = GENERAL_CMD_TIMEOUT)
        {

            if (fiscalSerialPort == null || !fiscalSerialPort.isOpened())
            {
                cmdAnswer = FiscalCommon.GetEncodingWinRU().GetBytes(String.Format(ANSWER_ERR_FRMT, "Не подключён ККТ."));
                return true;
            }

            cmdAnswer = null;
            if (1 > cmdLen || !fiscalSerialPort.exeCmd(fiscalCmd, cmdLen, out cmdAnswer, timeOutMillis)) return false;

            //
            // Проверка 'MARK' команды
            bool fiscalCmdMarkGet = false, fiscalCmdMarkReq = false, oismVerify = false;
            if (!isFiscalClientFDO &&
                ((fiscalCmdMarkGet = IsFiscalCmd_MarkGet(fiscalCmd, cmdLen)) ||
                (fiscalCmdMarkReq = IsFiscalCmd_MarkREQ(fiscalCmd, cmdLen, out oismVerify))) &&
                IsXmlOK(cmdAnswer))
            {
                //
                // Подмена ответов ....
                if (fiscalCmdMarkGet) return DoMarkGetExt(ref cmdAnswer);
                if (fiscalCmdMarkReq) return DoMarkReqExt(ref cmdAnswer, fiscalSerialPort, oismVerify, out bool oismTrue);
            }

            return true;
        }

        /// <summary>
        /// Adds PIOT hooks to the plain byte overload. IsMarkBlock can answer a command without
        /// sending it; EventMarkGet sees the rewritten GET answer; and for a verified REQ,
        /// IsOISMBlock can replace the answer and force true. EventMarkReq fires only when the OISM
        /// exchange completed.
        /// </summary>
        public bool exeFiscalCmd(byte[] fiscalCmd, int cmdLen, out byte[] cmdAnswer,
            IFiscalSerialPort fiscalSerialPort, PiotService piotService,
            int timeOutMillis = GENERAL_CMD_TIMEOUT)
        {
            if (fiscalSerialPort == null || !fiscalSerialPort.isOpened())
            {
                cmdAnswer = FiscalCommon.GetEncodingWinRU().GetBytes(String.Format(ANSWER_ERR_FRMT, "Не подключён ККТ."));
                return true;
            }

            cmdAnswer = null;
            if (1 > cmdLen) return false;

            //
            //Check and replace if OISM DEZAKTIV
            if (piotService != null && piotService.IsMarkBlock(fiscalCmd, cmdLen, out cmdAnswer))
                return true;

            if (!fiscalSerialPort.exeCmd(fiscalCmd, cmdLen, out cmdAnswer, timeOutMillis)) return false;

            //
            // Проверка 'MARK' команды
            bool fiscalCmdMarkGet = false, fiscalCmdMarkReq = false, oismVerify = false;
            if (!isFiscalClientFDO &&
                ((fiscalCmdMarkGet = IsFiscalCmd_MarkGet(fiscalCmd, cmdLen)) ||
                (fiscalCmdMarkReq = IsFiscalCmd_MarkREQ(fiscalCmd, cmdLen, out oismVerify))) &&
                IsXmlOK(cmdAnswer))
            {
                //
                // Подмена ответов ....
                if (fiscalCmdMarkGet)
                {
                    bool okGet = DoMarkGetExt(ref cmdAnswer);
                    if (piotService != null)
                    {
                        piotService.EventMarkGet(fiscalCmd, cmdAnswer);
                    }
                    return okGet;
                }

                if (fiscalCmdMarkReq)
                {
                    bool oismTrue = false;
                    bool oismOK = DoMarkReqExt(ref cmdAnswer, fiscalSerialPort, oismVerify, out oismTrue);
                    if (oismVerify && piotService != null)
                    {
                        if (piotService.IsOISMBlock(ref cmdAnswer))
                            return true;

                        if (oismTrue && cmdAnswer != null)
                            piotService.EventMarkReq(cmdAnswer);
                    }
                    return oismOK;
                }
            }

            return true;
        }

        /// <summary>
        /// With VERIFY='No' the device answer stays unchanged. Otherwise the hex text of the device
        /// answer is decoded and sent to the OISM endpoint with Fdo.SendPacket. The reply is loaded
        /// into the device with MARK LOAD, and cmdAnswer is rebuilt from the two answers. It
        /// returns false when the endpoint cannot be fetched or the LOAD send fails. When OISM
        /// gives no reply or an exception occurs, it returns true with an ERROR answer, which the
        /// outer IsXmlOK checks then reject.
        /// </summary>
        private bool DoMarkReqExt(ref byte[] cmdAnswer, 
            IFiscalSerialPort fiscalSerialPort,
            bool oismVerify, out bool oismTrue)
        {
            oismTrue = false;

            if (!oismVerify) return true;//Команда без проверки ОИСМ

            if (hostPortOISM.isEmpty() && !FiscalCmd.ExeCmdGetOISM(fiscalSerialPort, hostPortOISM))
            {
                LOG.WARN("Failed DoMarkReqExt, not defined HostPortOISM.");
                return false;
            }

            Encoding pageCode = FiscalCommon.GetEncodingWinRU();
            // This is the cached endpoint itself, not a copy, so a refresh during the exchange
            // changes what the error texts report.
            HostPort oismHost = hostPortOISM;

            try
            {
                //XML фискальника
                LOG.DEBUG("<DO MARK='REQ' ...");
                string xmlFN = pageCode.GetString(cmdAnswer);
                LOG.DEBUG("\t" + xmlFN);

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xmlFN);


                // Проверяем маркированный товар
                byte[] responseBin;
                if (!String.IsNullOrEmpty(xmlDoc.InnerText) &&
                    null != (responseBin = Fdo.SendPacket(FiscalCommon.TxtHex2bytes(xmlDoc.InnerText), oismHost, FiscalCommon.Signature_OISM)))
                {
                    //
                    // Передаём ответ
                    string txtResponse = FiscalCommon.TxtHexFromBytes(responseBin);
                    string loadCmd = string.Format(FISCAL_CMD_MARK_LOAD_FRMT, txtResponse);
                    
                    LOG.DEBUG(loadCmd);
                    string fnAnswer;
                    if (fiscalSerialPort.exeCmd(loadCmd, out fnAnswer, GENERAL_CMD_TIMEOUT))
                    {
                        LOG.DEBUG("\t" + fnAnswer);

                        XmlElement xmlKkt = xmlDoc.DocumentElement, xmlFNSrv = null;
                        XmlAttribute xmlAttr;

                        int mask = 0, t2004 = 0, res = 0;
                        if (xmlKkt != null && (xmlAttr = xmlKkt.Attributes["Ext"]) != null)
                        {
                            // Bit 0 of Ext is cleared: 5 becomes 4, while 4 stays 4.
                            mask = (FiscalCommon.ToInt(xmlAttr.InnerText) & ~1);
                        }

                        if (xmlKkt != null && (xmlAttr = xmlKkt.Attributes["T2004"]) != null)
                        {
                            t2004 = FiscalCommon.IntFrom0x(xmlAttr.InnerText);
                        }

                        if (xmlKkt != null && (xmlAttr = xmlKkt.Attributes["RES"]) != null)
                        {
                            res = FiscalCommon.ToInt(xmlAttr.InnerText);
                        }

                        XmlDocument xmlFNSrvDoc = new XmlDocument();
                        xmlFNSrvDoc.LoadXml(fnAnswer);

						string sAttrFNSrv = "";
                        xmlFNSrv = xmlFNSrvDoc.DocumentElement;
                        if (xmlFNSrv != null && xmlFNSrv.Attributes != null && 0 < xmlFNSrv.Attributes.Count)
                        {
							// The attributes of the device's LOAD answer are written through an
							// XmlTextWriter set to single quotes, after a leading space. The
							// result is inserted after RES in the rebuilt answer.
							using (StringWriter textWriter = new StringWriter())
							{
								using (XmlTextWriter xmlWriter = new XmlTextWriter(textWriter))
								{
									xmlWriter.QuoteChar = '\'';
									textWriter.Write(" ");
									foreach (XmlAttribute attr in xmlFNSrv.Attributes)
									{
										if (attr != null)
											attr.WriteTo(xmlWriter);
									}
									xmlWriter.Flush();
									sAttrFNSrv = textWriter.GetStringBuilder().ToString();
								}
							}
						}

						// T2004 is printed as at least two uppercase hex digits: 15 gives 0x0F.
						// Unlike DoMarkGetExt, it is not masked to one byte here, so 0x1AB stays
						// 0x1AB.
						string fn2Kkt = $"<OK Ext='{mask}' T2004='0x{t2004:X2}' RES='{res}'{sAttrFNSrv}/>";
						LOG.DEBUG("OUT: " + fn2Kkt);

						// !! Возвращаем в ККТ
						cmdAnswer = pageCode.GetBytes(fn2Kkt);
						oismTrue = true;
						return true;
					}

                    cmdAnswer = pageCode.GetBytes(String.Format(ANSWER_ERR_FRMT, "Error MARK='LOAD'"));
                    return false;
                }

                // This is reached when SendPacket returns null or the device answer has no text to
                // send.
                LOG.DEBUG("No answer from OISM.");

                // Нет ответа - не передаём маркированный товар
                cmdAnswer = pageCode.GetBytes(String.Format(ANSWER_ERR_FRMT, "No answer from OISM  '" + oismHost.host + ":" + oismHost.port + "'"));

                return true;
            }
            catch (Exception e)
            {
                LOG.WARN(e.Message);

                // Ошибка при передачи маркированного товра - не передаём маркированный товар
                cmdAnswer = pageCode.GetBytes(String.Format(ANSWER_ERR_FRMT, e.Message + " OISM '" + oismHost.host + ":" + oismHost.port + "'"));

                return true;
            }
        }

        /// <summary>
        /// Rebuilds an OK answer with only Ext (bit 0 cleared), T2004 (masked to its low byte, so
        /// 0x1AB becomes 0xAB) and RES. Missing attributes default to 0. A parse failure replaces
        /// the answer with an ERROR answer and returns false.
        /// </summary>
        private bool DoMarkGetExt(ref byte[] cmdAnswer)
        {
            Encoding pageCode = FiscalCommon.GetEncodingWinRU();

            try
            {
                LOG.DEBUG("<DO MARK='GET' ...");
                string xmlFN = pageCode.GetString(cmdAnswer);
                LOG.DEBUG("\t" + xmlFN);

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xmlFN);

                XmlElement xmlKkt = xmlDoc.DocumentElement;
                XmlAttribute xmlAttr;

                int mask = 0, t2004 = 0, res = 0;
                if (xmlKkt != null && (xmlAttr = xmlKkt.Attributes["Ext"]) != null)
                {
                    mask = (FiscalCommon.ToInt(xmlAttr.InnerText) & ~1);
                }

                if (xmlKkt != null && (xmlAttr = xmlKkt.Attributes["T2004"]) != null)
                {
                    t2004 = 0xff & FiscalCommon.IntFrom0x(xmlAttr.InnerText);
                }

                if (xmlKkt != null && (xmlAttr = xmlKkt.Attributes["RES"]) != null)
                {
                    res = FiscalCommon.ToInt(xmlAttr.InnerText);
                }

                string fn2Kkt = $"<OK Ext='{mask}' T2004='0x{t2004:X2}' RES='{res}'/>";
                LOG.DEBUG("OUT: " + fn2Kkt);

                cmdAnswer = pageCode.GetBytes(fn2Kkt);
                return true;
            }
            catch (Exception e)
            {
                LOG.WARN(e.Message);
                cmdAnswer = pageCode.GetBytes(String.Format(ANSWER_ERR_FRMT, e.Message));
                return false;
            }
        }

        /// <summary>
        /// Recognises only commands that begin exactly with &lt;DO MARK='REQ'&gt; or the
        /// double-quoted form, with this spacing and case. Once the prefix matches, the method
        /// returns true. oismVerify stays true unless the command parses and has VERIFY equal to
        /// "No", in any case; a parse failure also keeps verification on.
        /// </summary>
        public static bool IsFiscalCmd_MarkREQ(byte[] fiscalCmd, int cmdLen, out bool oismVerify)
        {
            oismVerify = false;

            if (fiscalCmd == null || 1 > cmdLen) return false;

            byte[] cmdSingleQuote = new byte[] { (byte)'<', (byte)'D', (byte)'O', (byte)' ',
                    (byte)'M',(byte)'A',(byte)'R',(byte)'K',(byte)'=',(byte)'\'',
                    (byte)'R',(byte)'E',(byte)'Q',(byte)'\'' };
            byte[] cmdDoubleQuote = new byte[] { (byte)'<', (byte)'D', (byte)'O', (byte)' ',
                    (byte)'M',(byte)'A',(byte)'R',(byte)'K',(byte)'=',(byte)'\"',
                    (byte)'R',(byte)'E',(byte)'Q',(byte)'\"' };

            if (!(((cmdLen >= cmdSingleQuote.Length) && (0 == FiscalCommon.CmpBytes(fiscalCmd, 0, cmdSingleQuote, 0, cmdSingleQuote.Length))) ||
                ((cmdLen >= cmdDoubleQuote.Length) && (0 == FiscalCommon.CmpBytes(fiscalCmd, 0, cmdDoubleQuote, 0, cmdDoubleQuote.Length)))))
                return false;

            try
            {
                oismVerify = true; // По умолчанию проверяем маркированные товары

                string xmlCmd = FiscalCommon.GetEncodingWinRU().GetString(fiscalCmd, 0, cmdLen);
                LOG.DEBUG(xmlCmd);
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xmlCmd);
                XmlElement xmlKkt = xmlDoc.DocumentElement;
                XmlAttribute xmlAttr = null;
                if (xmlKkt != null
                    && (xmlAttr = xmlKkt.Attributes["VERIFY"]) != null
                    && xmlAttr.InnerText != null
                    && string.Equals(xmlAttr.InnerText, "No", StringComparison.OrdinalIgnoreCase))
                {
                    oismVerify = false; // Не проверять маркированные товары
                }
            }
            catch (Exception)
            {
            }

            return true;
        }

        /// <summary>
        /// Uses the same prefix test as IsFiscalCmd_MarkREQ, but for GET, and has no attribute
        /// parsing.
        /// </summary>
        private static bool IsFiscalCmd_MarkGet(byte[] fiscalCmd, int cmdLen)
        {
            if (fiscalCmd == null || 1 > cmdLen) return false;

            byte[] cmdSingleQuote = new byte[] { (byte)'<', (byte)'D', (byte)'O', (byte)' ',
                    (byte)'M',(byte)'A',(byte)'R',(byte)'K',(byte)'=',(byte)'\'',
                    (byte)'G',(byte)'E',(byte)'T',(byte)'\'' };
            byte[] cmdDoubleQuote = new byte[] { (byte)'<', (byte)'D', (byte)'O', (byte)' ',
                    (byte)'M',(byte)'A',(byte)'R',(byte)'K',(byte)'=',(byte)'\"',
                    (byte)'G',(byte)'E',(byte)'T',(byte)'\"' };

            return ((cmdLen >= cmdSingleQuote.Length) && (0 == FiscalCommon.CmpBytes(fiscalCmd, 0, cmdSingleQuote, 0, cmdSingleQuote.Length))) ||
                ((cmdLen >= cmdDoubleQuote.Length) && (0 == FiscalCommon.CmpBytes(fiscalCmd, 0, cmdDoubleQuote, 0, cmdDoubleQuote.Length)));
        }

        /// <summary>
        /// Byte form of GenErrAnswerTxt, encoded with the WinRU encoding as all device traffic here
        /// is.
        /// </summary>
        public static byte[] GenErrAnswer(string txtErr)
        {
            return FiscalCommon.GetEncodingWinRU().GetBytes(GenErrAnswerTxt(txtErr));
        }

        public static string GenErrAnswerTxt(string txtErr)
        {
            return String.Format(ANSWER_ERR_FRMT, txtErr);
        }

		/// <summary>
		/// Timeouts in milliseconds, passed to exeCmd.
		/// </summary>
		private const int OFD_TIMEOUT                   = 5000;
        private const int OISM_TIMEOUT                  = 5000;
        private const int OKP_TIMEOUT                   = 5000;
        private const int SOLREREX_LICENSE_TIMEOUT_3       = 3000;
        private const int GENERAL_CMD_TIMEOUT           = 30000;
        private const int FLASH_CMD_TIMEOUT             = 60000;

        public const double  KKT_TIME_DIFF_MIN_ACCEPT = 4;

		// Получение времени в касссе
		public static DateTime? GetDateTimeFromSolrerexAnswer(string solrerexAnswer)
		{
			// Any parse exception is logged and turned into null.
			try
			{
				return prvtGetDateTimeFromSolrerexAnswer(solrerexAnswer);
			}
			catch (Exception e)
			{
                LOG.WARN("GetDateTimeFromSolrerexAnswer '" + e.Message + "'");
			}
			return null;
		}

		private static DateTime? prvtGetDateTimeFromSolrerexAnswer(string solrerexAnswer)
		{
			// Reads DATE and TIME from the root element and joins them to second precision. A
			// missing attribute or empty input returns null, while malformed XML or a value in a
			// different format throws to the caller.
			if (String.IsNullOrEmpty(solrerexAnswer)) return null;

			XmlDocument xmlKkt = new XmlDocument();
			xmlKkt.LoadXml(solrerexAnswer);
			XmlElement xmlFiscal = xmlKkt.DocumentElement;
			XmlAttribute xmlDate = null, xmlTime = null;
			if (xmlFiscal == null
				|| null == (xmlDate = xmlFiscal.Attributes["DATE"])
				|| null == (xmlTime = xmlFiscal.Attributes["TIME"]))
			{
				return null;
			}

			return DateTime.ParseExact(xmlDate.InnerText + " " + xmlTime.InnerText, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}

		private static DateTime? prvtGetDateTimeKKT(IFiscalSerialPort fiscalSerialPort)
		{
			// Sends GET DATE TIME with a 1 s timeout. A failed send or any exception returns null.
			try
			{
				string ansver = null;
				if(!fiscalSerialPort.exeCmd(FISCAL_CMD_TIME, out ansver, 1000)) return null;
				return prvtGetDateTimeFromSolrerexAnswer(ansver);
			}
			catch (Exception e)
			{
				LOG.WARN($"prvtGetDateTimeKKT '{e.Message}'");
			}

			return null;
		}
	}
}
