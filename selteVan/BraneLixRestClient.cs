/*
 * Posts JSON to the cloud account and reads typed replies back: BraneLixRestClient serializes a
 * request object, sends it through one shared HttpClient to the resolved base address plus an API
 * path, and passes the reply text to the matching FromJSON. postWebInfo sends a SolrerexWebInfo
 * status report and reads a BraneLixRestAnswer, whose availableImgInfoFW describes firmware on
 * offer. postDownloadFW sends an ImgDownloadFW_Req for one block at a byte offset and gets an
 * ImgDownloadFW_Answer that carries the request back. Transport and HTTP failures throw out of the
 * post, while each FromJSON here catches parse errors, logs a warning and returns null.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Net.Http.Json;
using System.Text.Json.Serialization;

namespace selteVan
{
    /// <summary>
    /// The cloud account over HTTP: status reports and firmware blocks are posted as JSON to the
    /// base address (https when set, else http) + postApi or postApiDownloadFW.
    /// </summary>
    public class BraneLixRestClient
    {
        /// <summary>
        /// Static, so every client instance shares one handler and connection pool; a request
        /// slower than 30 seconds is cancelled and surfaces as an exception from post.
        /// </summary>
        static readonly HttpClient httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        /// <summary>
        /// Kept by reference, so later changes the caller makes to this object are seen by the next
        /// post.
        /// </summary>
        readonly SolrerexHttpClientCfg httpClientCfg;

        public BraneLixRestClient(SolrerexHttpClientCfg httpClientCfg_) {
            httpClientCfg = httpClientCfg_;
        }

        public BraneLixRestAnswer postWebInfo(SolrerexWebInfo webInfo) {
            // A null result means the reply body was empty or did not parse; connection and status
            // errors reach the caller as exceptions instead.
            return BraneLixRestAnswer.FromJSON(post(httpClientCfg.postApi, webInfo));
        }

        /// <summary>
        /// Unlike postWebInfo, the path is supplied by the caller rather than read from
        /// httpClientCfg.postApiDownloadFW.
        /// </summary>
        public ImgDownloadFW_Answer postDownloadFW(ImgDownloadFW_Req downloadReq, string postApiDownloadFW) {
            return ImgDownloadFW_Answer.FromJSON(post(postApiDownloadFW, downloadReq));
        }

        /// <summary>The answer's text; throws when the cloud cannot be reached or refuses.</summary>
        string post<T>(string postApi, T content) {
            // The second output of ResolveBaseAddress is discarded; only the address string is
            // used.
            string baseAddress = braneLix.LogSender.ResolveBaseAddress(httpClientCfg, out _);
            if (string.IsNullOrEmpty(baseAddress)) {
                throw new InvalidOperationException("Не задан адрес сервера ЛК.");
            }
            using (HttpResponseMessage response = httpClient.PostAsJsonAsync(baseAddress + postApi, content).Result) {
                // A non-success status throws HttpRequestException here, so the body of an error
                // reply is never read.
                response.EnsureSuccessStatusCode();
                return response.Content.ReadAsStringAsync().Result;
            }
        }
    }

    /// <summary>
    /// Licence identifier: serial number and creation time.
    /// </summary>
    public class SolrerexLicenseId {
        public SolrerexLicenseId() {}
        public string SN { get; set; }
        /// <summary>
        /// System.Text.Json writes and reads DateTime as ISO 8601 text.
        /// </summary>
        public DateTime CREATE { get; set; }
    };

    public class SolrerexWebRegInfo
    {
        public SolrerexWebRegInfo() {}
        /// <summary>
        /// Non-nullable, so a date missing from the JSON stays DateTime.MinValue.
        /// </summary>
        public DateTime firstRegistrationFnDate { get; set; }
        public DateTime lastRegistrationFnDate { get; set; }
        public string firstReg_t1041_snFN {get; set;}
        public string lastReg_t1041_snFN {get; set;}
        public string lastReg_t1009_PaymentAddress {get; set;}
        public string lastReg_t1187_PaymentPlace {get; set;}
        public string lastReg_t1018_companyINN {get; set;}
        public string lastReg_t1048_companyName {get; set;}
    }

    /// <summary>
    /// Status report sent to the cloud account. resetDownload is a field, and System.Text.Json does
    /// not serialize fields by default.
    /// </summary>
    public class SolrerexWebInfo
    {
        public string     sn { get; set; }
        public bool resetDownload = false;

        /// <summary>
        /// Nullable, so an absent date is sent as JSON null rather than a default date.
        /// </summary>
        public DateTime? firstQueuedDate { get; set; }
        public Int32 countQueuedDocs { get; set; }

        public DateTime? fnValidTo { get; set; }
        public string version { get; set; }
        public string shiftStatus { get; set; }

        public DateTime currTime { get; set; }
        public string     macAddr { get; set; }
        public string     userINN { get; set; }

        public string braneLixVer { get; set; }
        public string braneLixArch { get; set; }
        public SolrerexLicenseId licenseId { get; set; }

        public SolrerexWebRegInfo registrationWebInfo { get; set; }

        /// <summary>
        /// String members start as "" so they serialize as empty strings rather than null;
        /// licenseId is left null.
        /// </summary>
        public SolrerexWebInfo() {
            sn = "";
            firstQueuedDate = null;
            countQueuedDocs = 0;
            // fnValidTo uses local time while currTime uses UTC.
            fnValidTo = DateTime.Now;
            version = "";
            shiftStatus = "";
            currTime = DateTime.UtcNow;
            macAddr = "";
            userINN = "";
            braneLixVer = "";
            braneLixArch = "";
            registrationWebInfo = null;
        }
    }
    public class NewSolrerexLicense {
        public string solrerexSN { get; set;}
        public string activeSolrerexLicense {get; set;}
    }

    /// <summary>
    /// Cloud reply holding a user message, the available firmware and the active licence.
    /// </summary>
    public class BraneLixRestAnswer
    {
        public const string POST_API_DOWNLOAD_FW = "/api/solrerex_download_fw";

        public string infoForUser { get; set; }
        public string availableFwDescription {get; set;}
        public ImgInfoFW availableImgInfoFW {get; set;}
        public string activeSolrerexLicense {get;set;}

        /// <summary>
        /// A get-only property, so System.Text.Json includes it in toJSON output but skips it when
        /// deserializing.
        /// </summary>
        public string AvailableFwVer {
            get {
                if(null != this.availableImgInfoFW) {
                    return availableImgInfoFW.fwVersion;
                }
                return "";
            }
        }

        public string toJSON() {
            return System.Text.Json.JsonSerializer.Serialize(this);
        }

        /// <summary>
        /// Null or empty input, or JSON that does not parse, gives null; a parse failure is logged
        /// as a warning.
        /// </summary>
        public static BraneLixRestAnswer FromJSON(string jsonContent) {
            if (string.IsNullOrEmpty(jsonContent)) {
                return null;
            }
            try {
                return System.Text.Json.JsonSerializer.Deserialize<BraneLixRestAnswer>(jsonContent);
            }
            catch (Exception e) {
                // Only the exception message is logged here, not the JSON text, unlike the other
                // FromJSON methods that include it.
                LOG.WARN("Cannot parse '" + e.Message + "'");
            }
            return null;
        }
        /// <summary>
        /// Null sorts below non-null; activeSolrerexLicense takes no part in the ordering.
        /// </summary>
        public static int CompareTo(BraneLixRestAnswer lhs, BraneLixRestAnswer rhs)
        {
            if (null!=lhs && null != rhs)
            {
                return lhs.CompareTo(rhs);
            }
            // For example a null lhs and a non-null rhs give 0 - 1 = -1; two nulls give 0.
            return (Convert.ToInt32(null != lhs) - Convert.ToInt32(null != rhs));
        }
        public Int32 CompareTo(BraneLixRestAnswer other) {
            if(null==other) {
                return 1;
            }
            // string.Compare is culture-sensitive and puts null before any string.
            Int32 cmp = string.Compare(this.infoForUser, other.infoForUser);
            if (0!=cmp) {
                return cmp;
            }
            // Through the static overload, so when messages match an answer without firmware info
            // sorts after one that has it.
            cmp = ImgInfoFW.CompareTo(this.availableImgInfoFW, other.availableImgInfoFW);
            if (0!=cmp) {
                return cmp;
            }
            return string.Compare(this.availableFwDescription, other.availableFwDescription);
        }
    };

    /// <summary>
    /// Identifies a firmware image by version, byte size and CRC32.
    /// </summary>
    public class ImgInfoFW {
        public ImgInfoFW() {
            this.fwVersion = "";
            this.imgByteSize = 0;
            this.imgCRC32 = 0;
        }
        public ImgInfoFW(string fwVersion_, Int64 imgByteSize_, uint imgCRC32_) {
            this.fwVersion = fwVersion_;
            this.imgByteSize = imgByteSize_;
            this.imgCRC32 = imgCRC32_;
        }
        public string fwVersion { get; set; }
        public Int64 imgByteSize { get; set; }
        public uint imgCRC32 { get; set; }

        /// <summary>
        /// outOther must be non-null; all three fields are overwritten.
        /// </summary>
        public void copyTo(ImgInfoFW outOther) {
            outOther.fwVersion = this.fwVersion;
            outOther.imgByteSize = this.imgByteSize;
            outOther.imgCRC32 = this.imgCRC32;
        }


        /// <summary>
        /// Here the null handling is reversed compared with the other Compare methods: a null lhs
        /// gives 1 and sorts after a non-null one.
        /// </summary>
        public static int CompareTo(ImgInfoFW lhs, ImgInfoFW rhs)
        {
            if (null!=lhs && null != rhs)
            {
                return lhs.CompareTo(rhs);
            }
            // For example a null lhs with a non-null rhs gives 1 - 0 = 1, and two nulls give 0.
            return (Convert.ToInt32(null == lhs) - Convert.ToInt32(null == rhs));
        }
        /// <summary>
        /// Compared by firmware version, then image size, then CRC32.
        /// </summary>
        public Int32 CompareTo(ImgInfoFW other) {
            if(null==other) {
                return 1;
            }
            Int32 cmp = FiscalCommon.CmpVersion(this.fwVersion, other.fwVersion);
            if (0!=cmp) {
                return cmp;
            }
            if (this.imgByteSize != other.imgByteSize) {
                // The size difference is a 64-bit value, and Convert.ToInt32 throws
                // OverflowException when it does not fit in 32 bits.
                return Convert.ToInt32(this.imgByteSize - other.imgByteSize);
            }
            if (this.imgCRC32 != other.imgCRC32) {
                // Compared rather than subtracted because the values are unsigned: 1 - 2 in uint
                // wraps to a huge number instead of going negative.
                return (this.imgCRC32 < other.imgCRC32)? -1 : 1;
            }
            return 0;
        }
    }
    public class FiscalInfoFW
    {
        /// <summary>
        /// A readonly field, fixed at construction, and System.Text.Json leaves fields out by
        /// default, so it is not sent when this object is serialized.
        /// </summary>
        public readonly string postApiDownloadFW;
        public string fiscalMAC {get; set;}
        public string fiscalSN {get; set;}
        public ImgInfoFW imgInfoFW {get; set;}


        public FiscalInfoFW(string fiscalMAC_, string fiscalSN_, ImgInfoFW imgInfoFW_, string postApiDownloadFW_) {
            this.fiscalMAC = fiscalMAC_;
            this.fiscalSN = fiscalSN_;
            this.imgInfoFW = imgInfoFW_;
            this.postApiDownloadFW = postApiDownloadFW_;
        }
    }

    public class SolrerexWebInfo_Answer
    {
        public string deliveryStatus { get; set; }
        /// <summary>
        /// Null when the reply carries no upgrade description.
        /// </summary>
        public ImgInfoFW upgradeFW { get; set; }

        public string toJSON()
        {
            return System.Text.Json.JsonSerializer.Serialize(this);
        }

        /// <summary>
        /// Only null is rejected in advance; an empty string reaches the deserializer, which
        /// throws, so it is logged and gives null.
        /// </summary>
        public static SolrerexWebInfo_Answer FromJSON(string jsonContent) {
            if (null == jsonContent) {
                return null;
            }
            try {
                return System.Text.Json.JsonSerializer.Deserialize<SolrerexWebInfo_Answer>(jsonContent);
            }
            catch (Exception e) {
                // The whole JSON text is logged along with the error message.
                LOG.WARN("Cannot parse '" + e.Message + "', JSON:'" + jsonContent + "'");
            }
            return null;
        }

    };
    
    /// <summary>
    /// Request for one block of the firmware image, starting at imgByteOffset.
    /// </summary>
    public class ImgDownloadFW_Req
    {
        public string fiscalMAC { get; set; }
        public string fiscalSN { get; set; }
        public string fwVersion { get; set; }
        public uint imgCRC32 { get; set; }
        public Int64 imgByteOffset { get; set; }
        public string braneLixVer { get; set; }

        public ImgDownloadFW_Req() {

        }
        public ImgDownloadFW_Req(string fiscalMAC_, string fiscalSN_, string fwVersion_, uint imgCRC32_, Int64 byteOffset_) {
            this.fiscalMAC = fiscalMAC_;
            this.fiscalSN = fiscalSN_;
            this.fwVersion = fwVersion_;
            this.imgCRC32 = imgCRC32_;
            this.imgByteOffset = byteOffset_;
        }

        /// <summary>
        /// A different offset always returns 1, so only the other fields give a real ordering.
        /// </summary>
        public Int32 CompareTo(ImgDownloadFW_Req other) {
            if(null == other) {
                return 1;
            }
            Int32 cmp = string.Compare(this.fiscalMAC, other.fiscalMAC);
            if(cmp!=0) {
                return cmp;
            }
            cmp = string.Compare(this.fiscalSN, other.fiscalSN);
            if(cmp!=0) {
                return cmp;
            }
            cmp = string.Compare(this.fwVersion, other.fwVersion);
            if(cmp!=0) {
                return cmp;
            }
            if(this.imgCRC32 != other.imgCRC32) {
                return (this.imgCRC32 < other.imgCRC32)? -1 : 1;
            }
            // For example offsets 0 and 4096 give 1 whichever side is this, and equal offsets give
            // 0.
            return Convert.ToInt32(this.imgByteOffset != other.imgByteOffset);
        }

        public static ImgDownloadFW_Req FromJSON(string jsonContent) {
            if (string.IsNullOrEmpty(jsonContent)) {
                return null;
            }
            try {
                return System.Text.Json.JsonSerializer.Deserialize<ImgDownloadFW_Req>(jsonContent);
            }
            catch (Exception e) {
                LOG.WARN("Cannot parse '" + e.Message + "', JSON:'" + jsonContent + "'");
            }
            return null;
        }

        /// <summary>
        /// Builds a single-line summary of the request for logs; a failure while formatting falls
        /// back to the type name from base.ToString.
        /// </summary>
        public override string ToString ()	{
            try {
		        return $"SN{this.fiscalSN} VerFW{this.fwVersion} MAC{this.fiscalMAC} CRC{this.imgCRC32} Offset{this.imgByteOffset}";
            }
            catch (Exception) {
            }
            return base.ToString ();
        }
    }
    
    /// <summary>
    /// One image block as hex text, with its own CRC32 and the request it answers.
    /// </summary>
    public class ImgDownloadFW_Answer
    {
        /// <summary>
        /// Echoes the request, so the receiver can match the block to the MAC, version and offset
        /// it asked for.
        /// </summary>
        public ImgDownloadFW_Req requestedDownload { get; set; }
        public uint imgBlockCRC32 { get; set; }
        /// <summary>
        /// The image block as hex text; imgBlockCRC32 is its checksum.
        /// </summary>
        public string hexImgBlock { get; set; }
        public string activeSolrerexLicense {get; set;}
        
        public ImgDownloadFW_Answer() {

        }
        /// <summary>
        /// Null when the answer carries no request.
        /// </summary>
        public string getFiscalMAC() {
            if(null != requestedDownload) {
                return requestedDownload.fiscalMAC;
            }
            return null;
        }
        /// <summary>
        /// Starts with no block data and a zero CRC, to be filled in once a block is available.
        /// </summary>
        public ImgDownloadFW_Answer(ImgDownloadFW_Req requestedDownload_)
        {
            requestedDownload = requestedDownload_;
            imgBlockCRC32 = 0;
            hexImgBlock = null;
        }
        public static ImgDownloadFW_Answer FromJSON(string jsonContent) {
            if (string.IsNullOrEmpty(jsonContent)) {
                return null;
            }
            try {
                return System.Text.Json.JsonSerializer.Deserialize<ImgDownloadFW_Answer>(jsonContent);
            }
            catch (Exception e) {
                // Only the exception message is logged, not the JSON text.
                LOG.WARN("Cannot parse '" + e.Message + "'");
            }
            return null;
        }
		/// <summary>
		/// Serializes all four properties, including the nested request.
		/// </summary>
		public string toJSON ()	{
            return System.Text.Json.JsonSerializer.Serialize(this);
		}

    };
    
}
