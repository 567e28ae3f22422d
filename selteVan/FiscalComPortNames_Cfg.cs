/*
 * Holds two parts of BraneLixCfg: the list of accepted fiscal COM port names and the HTTP endpoint
 * settings. An empty or null name list means every port is accepted, which isListed, ToString and
 * BraneLixCfg.updateCfg rely on. Both types provide copying and a Compare used by
 * BraneLixCfg.Compare, where null sorts before non-null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace selteVan
{
    public class FiscalComPortNames
    {
        public FiscalComPortNames() {
            this.names = new List<string>();
        }
        /// <summary>
        /// params lets a single name be passed directly, and the array is copied into a new List.
        /// </summary>
        public FiscalComPortNames(params string[] comPorts) {
            this.names = new List<string>(comPorts);
        }
        public List<string> names { get; set;}
        /// <summary>
        /// A null source or a null source list gives an empty list, which means all ports.
        /// </summary>
        public FiscalComPortNames(FiscalComPortNames rhs) {
            this.names = new List<string>(rhs?.names ?? new List<string>());
        }

        /// <summary>
        /// False for a null or empty name. Otherwise true when the list is null or empty, or when
        /// it holds the name ignoring case, so "com3" matches "COM3".
        /// </summary>
        public bool isListed(string comName) {
            return comName != null && 0 < comName.Length
                && (null==names || 0==names.Count ||
                    (-1 != names.FindIndex(item => string.Equals(item, comName, StringComparison.OrdinalIgnoreCase))));
        }
        /// <summary>
        /// Duplicates are refused by the case-insensitive match; the Count check is needed because
        /// isListed accepts everything while the list is empty or null. A null list is created.
        /// </summary>
        public bool addComPort(string comName)
        {
            if(string.IsNullOrEmpty(comName) 
                || (0 < names?.Count && isListed(comName))) {
                return false;
            }
            (this.names ??= new List<string>()).Add(comName);
            return true;
        }
  		public override string ToString ()	{
            if (null != names 
                && 0 != names.Count) {
                return string.Join(",", names);
            }
			return "All COM-ports";
		}

        /// <summary>
        /// Lists that differ in content, order or letter case return 1 whichever side comes first.
        /// A null list equals an empty one.
        /// </summary>
        public static int Compare(FiscalComPortNames left, FiscalComPortNames right)
        {
            if (null == left || null == right)
            {
                return (Convert.ToInt32(left != null) - Convert.ToInt32(right != null));
            }
            if(!(left.names ?? new List<string>()).SequenceEqual(right.names ?? new List<string>())) {
                return 1;
            }
            return 0;
        }
    }

    public class SolrerexHttpClientCfg
    {
        public string baseAddressHttp { get; set;}
        public string baseAddressHttps { get; set;}
        public string postApi { get; set;}
        public string postApiDownloadFW { get; set;}

        public SolrerexHttpClientCfg() {
            resetObj();
        }
        
        /// <summary>
        /// Null strings in the source become empty strings in the copy.
        /// </summary>
        public static SolrerexHttpClientCfg Clone(SolrerexHttpClientCfg other_) {
            if(null == other_) {
                return null;
            }
            return new SolrerexHttpClientCfg() {
                baseAddressHttp = other_.baseAddressHttp ?? "",
                baseAddressHttps = other_.baseAddressHttps ?? "",
                postApi = other_.postApi ?? "",
                postApiDownloadFW = other_.postApiDownloadFW ?? ""
            };
        }
        /// <summary>
        /// True only when both base addresses are null or empty; the API paths are not checked.
        /// </summary>
        public bool isEmpty() {
            return string.IsNullOrEmpty(this.baseAddressHttp)
                && string.IsNullOrEmpty(this.baseAddressHttps);
        }

        /// <summary>
        /// The built-in endpoints, which the constructor also sets.
        /// </summary>
        public void resetObj() {
            baseAddressHttp = "http://account.fiscalcloud.example";
            baseAddressHttps = "https://account.fiscalcloud.example";
            postApi = "/index.php?s=datastore";
            postApiDownloadFW = "/index.php?s=fwget";
        }

        /// <summary>
        /// Compares the four strings in declaration order and returns the first non-zero CmpTxt
        /// result.
        /// </summary>
        public static int Compare(SolrerexHttpClientCfg left, SolrerexHttpClientCfg right)
        {
            if (null == left || null == right)
            {
                return (Convert.ToInt32(left != null) - Convert.ToInt32(right != null));
            }
            
            Int32 cmp;
            if ((cmp=CmpTxt(left.baseAddressHttp, right.baseAddressHttp))!=0){
                return cmp;
            }
            if ((cmp=CmpTxt(left.baseAddressHttps, right.baseAddressHttps))!=0){
                return cmp;
            }
            if ((cmp=CmpTxt(left.postApi,right.postApi))!=0){
                return cmp;
            }
            return CmpTxt(left.postApiDownloadFW, right.postApiDownloadFW);
        }
        
        /// <summary>
        /// Null and empty count as equal. Otherwise the culture-sensitive string.Compare decides,
        /// with null sorting before any non-empty string.
        /// </summary>
        public static Int32 CmpTxt(string lhs, string rhs) {
            if(!string.IsNullOrEmpty(lhs) || !string.IsNullOrEmpty(rhs)) {
                return string.Compare(lhs, rhs);
            }
            return 0;
        }
    };
}
