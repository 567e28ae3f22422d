/*
 * Keeps the service configuration: an optional COM port filter, fiscal entries that pair a local
 * socket port with a fiscal MAC, HTTP endpoint settings and a minimum log level. SerializeToFile
 * writes all public properties as JSON. updateCfg registers a MAC and a COM port, probing
 * localhost through FindFreeSocketPort when it needs a new socket port. validateCfg drops unusable
 * or clashing entries and trims the array. The file location is under the common application data
 * folder, with a per-user subfolder used when an existing shared file cannot be opened for
 * writing.
 */
using System;
using System.Threading;
using System.Text.Json;
using System.Linq;
using System.IO;
using System.Security.Principal;
using System.Runtime.Versioning;
using System.Security.AccessControl;

namespace selteVan
{
    public class BraneLixCfg
    {
        public const string CFG_FILE_NAME = "BraneLix.cfg";
        public const string SOLREREX_FOLDER_NAME = ".solrerex.id.data";
        public const string LOCALHOST_IP = "127.0.0.1";
        public const int PREDEF_SOCKET_PORT = 32040;
        /// <summary>
        /// An empty or null name list means every COM port is accepted, as
        /// FiscalComPortNames.isListed shows.
        /// </summary>
        public FiscalComPortNames fiscalComPorts { get; set; }
        /// <summary>
        /// Null or empty means no register is configured. validateCfg cuts the array to at most two
        /// entries, and updateCfg only grows it from one entry to two.
        /// </summary>
        public SocketPort2Fiscal[] fiscals { get; set; }
        public SolrerexHttpClientCfg httpClientCfg { get; set; }
        public Int32 minLogLevel { get; set; }

        public BraneLixCfg() {
            resetObj();
        }
        /// <summary>
        /// Runs the default constructor first and then replaces every field with copies from the
        /// helper methods. The COM name list becomes a new List, and a null source list becomes an
        /// empty one.
        /// </summary>
        public BraneLixCfg(BraneLixCfg rhs) : this() {
            this.fiscalComPorts = new FiscalComPortNames(rhs.fiscalComPorts);
            this.fiscals = SocketPort2Fiscal.CloneFiscals(rhs.fiscals);
            this.httpClientCfg = SolrerexHttpClientCfg.Clone(rhs.httpClientCfg);
            this.minLogLevel = rhs.minLogLevel;
        }

        public static BraneLixCfg Clone(BraneLixCfg origObj)
        {
            return (origObj != null) ? (new BraneLixCfg(origObj)) : null;
        }
        
        /// <summary>
        /// The defaults are an empty COM list (all ports), no fiscal entries, log level 1 and the
        /// built-in HTTP endpoints.
        /// </summary>
        public void resetObj() {
            fiscalComPorts = new FiscalComPortNames();
            fiscals = null;
            minLogLevel = 1;
            httpClientCfg = new SolrerexHttpClientCfg();
        }
        /// <summary>
        /// Returns null when there are no entries; isEmpty uses the same test.
        /// </summary>
        public SocketPort2Fiscal getFirstFiscal() {
            return ((fiscals == null || 0 == fiscals.Length))? null : fiscals[0];
        }

        /// <summary>
        /// Returns false at once for a null array. Otherwise the result is true only when
        /// EnsurePiotPort changed some PiotPort, because removing or compacting entries never sets
        /// anyChanged.
        /// </summary>
        public bool validateCfg() {
            bool anyChanged = false;
            if(null == fiscals) {
                return false;
            }

            // Records each PiotPort before EnsurePiotPort so that a change made by the call can be
            // detected. Null entries are passed over through the null-conditional operators.
            foreach(var item in fiscals) {
                int piotPort = item?.PiotPort ?? 0;
                item?.EnsurePiotPort();
                if(item != null && piotPort != item.PiotPort) {
                    anyChanged=true;
                }
            }

            // Entries without a positive SocketPort or a MAC are blanked. Each kept entry then
            // blanks every other entry that shares its MAC, its SocketPort or a positive PiotPort,
            // so the earlier entry wins. Example: [A(32040, X), B(32040, Y)] keeps A and blanks B
            // because of the port clash.
            for(int i=0; i < fiscals.Length; i++ ) {
                var it0 = fiscals[i];
                if(   null == it0 
                   || 1 > it0.SocketPort
                   || string.IsNullOrEmpty(it0.FiscalMac))
                {
                    // erase invalid element
                    fiscals[i] = null;
                    continue;
                }
                for(int j=0; null != it0 && j < fiscals.Length; j++ ) {
                    var it1 = fiscals[j];
                    if(null != it1 && ! object.ReferenceEquals(it0, it1))
                    {
                        // string.Compare here is case-sensitive, so MACs that differ only in
                        // letter case are not treated as duplicates.
                        if(0==string.Compare(it0.FiscalMac, it1.FiscalMac)) {
                            Console.WriteLine("Fiscal MAC"+it0.FiscalMac+" already defined in CFG file.");
                            fiscals[j] = null;
                        } else if (it0.SocketPort == it1.SocketPort)
                        {
                            Console.WriteLine($"Fiscal Port={it0.SocketPort} already defined in CFG file.");
                            fiscals[j] = null;
                        } else if (it0.PiotPort > 0 && it1.PiotPort > 0 && it0.PiotPort == it1.PiotPort)
                        {
                            Console.WriteLine($"Fiscal PiotPort={it0.PiotPort} already defined in CFG file.");
                            fiscals[j] = null;
                        }
                    }
                }
            }

            // The survivor count is capped at two, and the array is rebuilt only when the count
            // differs from its length. Example: [A, null, C] becomes [A, C], and three valid
            // entries shrink to the first two. Afterwards no null slots remain; the array is null
            // if nothing survives, and an empty array is left as it is.
            Int32 countFiscals = 0;
            foreach(var item in fiscals) {
                countFiscals += Convert.ToInt32(item != null);
            }
            if (countFiscals > 2) {
                countFiscals = 2;
            }
            if(countFiscals==fiscals.Length) {
                return anyChanged;
            }
            if (countFiscals == 0) {
                fiscals = null;
                return anyChanged;
            }
            // Copies survivors in their original order until the new array is full.
            var newFiscals = new SocketPort2Fiscal[countFiscals];
            Int32 idxDst = 0;
            for(int i=0; i < fiscals.Length && idxDst < newFiscals.Length; i++ ) {
                if (fiscals[i]!=null) {
                    newFiscals[idxDst] = fiscals[i];
                    idxDst++;
                }
            }
            fiscals = newFiscals;
            return anyChanged;
        }
        /// <summary>
        /// Any exception abandons the write and returns false. The constants are not written, since
        /// only properties are serialized.
        /// </summary>
        public bool SerializeToFile(string fpath) {
            try {
                string jsonString = System.Text.Json.JsonSerializer.Serialize(this);
                File.WriteAllText(fpath, jsonString);
                return true;
            } catch (Exception) { 
            }
            return false;
        }
        /// <summary>
        /// Returns false without changes when there is no connection object or when both the MAC
        /// and the COM name are empty. Otherwise it returns whether the fiscal array or the COM
        /// list was altered.
        /// </summary>
        public bool updateCfg(string fiscalMac_, string fiscalCom_ ,ISolrerexConnect solrerexConnect_)
        {
            if (null==solrerexConnect_) {
                return false;
            }
            if (string.IsNullOrEmpty(fiscalMac_) && string.IsNullOrEmpty(fiscalCom_)) {
                return false;
            }
            bool isChanged= false;
            // create fiscals[0] if does not present yet.
            if (fiscals==null || -1 == Array.FindIndex(fiscals, item => (string.Compare(item.FiscalMac, fiscalMac_)==0))) {
                if (null!=fiscals && 1==fiscals.Length) {
                    var newFiscals = new SocketPort2Fiscal[2] {
                        fiscals[0],
                        null
                    };
                    int freeSocketPort = FindFreeSocketPort(solrerexConnect_, fiscals[0].SocketPort);
                    newFiscals[1] = new SocketPort2Fiscal(freeSocketPort, fiscalMac_);
                    this.fiscals = newFiscals;
                    isChanged = true;
                } else if(null != fiscals && 2 == fiscals.Length) {
                    // With two entries, the entry at index 0 moves to index 1 and is reused for
                    // the new MAC, keeping its socket port. The old second entry becomes the
                    // first. Example: [A(32040, X), B(32041, Y)] with MAC Z gives [B(32041, Y),
                    // A(32040, Z)].
                    var first = Interlocked.Exchange(ref fiscals[0], fiscals[1]);
                    first.FiscalMac = fiscalMac_;
                    fiscals[1] = first;
                    isChanged = true;
                } else {

                    // A null, empty or longer-than-two array is replaced by a single entry on a
                    // free port.
                    int newSocketPort = FindFreeSocketPort(solrerexConnect_);
                    fiscals = new SocketPort2Fiscal[1] {new SocketPort2Fiscal(newSocketPort, fiscalMac_)};
                    isChanged = true;
                }
            }
            // With two registers, the COM port is added only when a port list is already in use,
            // so an empty or null list keeps meaning every port.
            bool doUpdateCom = (1==fiscals.Length) 
                || (1 < fiscals.Length && 0 < fiscalComPorts?.names?.Count);
            if(doUpdateCom)
            {
                if(null!=fiscalComPorts) {
                    // addComPort returns false for an empty name or one already listed, which
                    // leaves isChanged as it was.
                    isChanged |= fiscalComPorts.addComPort(fiscalCom_);
                } else {
                    fiscalComPorts = new FiscalComPortNames(fiscalCom_);
                    isChanged = true;
                }
            }
            return isChanged;
        }
        
        /// <summary>
        /// Find a free socket port. If reservedPort fits to port then the next one port will be examined.
        /// </summary>
        public static int FindFreeSocketPort(ISolrerexConnect solrerexConnect_, int reservedPort = -1 )
        {
            Int32 socketPort = BraneLixCfg.PREDEF_SOCKET_PORT;
            const int MAX_TRIES=5; // try 5 ports only
            for (int i = 0; i < MAX_TRIES && solrerexConnect_!=null; i++ ) {
                if (reservedPort != socketPort ) {
                    if (!solrerexConnect_.checkSocketConnect(BraneLixCfg.LOCALHOST_IP, socketPort)) {
                        return socketPort;
                    }
                }
                socketPort++;
            }
            // reset
            socketPort = BraneLixCfg.PREDEF_SOCKET_PORT;
            // If all five probes answer or the connection is null, the result is 32040, or 32041
            // when 32040 is the reserved port. This fallback port is not probed again.
            return socketPort + Convert.ToInt32(reservedPort == socketPort);
        }

        /// <summary>
        /// Null sorts before non-null. The method then compares the COM lists, the HTTP settings,
        /// the log level, whether fiscals is present, the array length and finally each pair of
        /// entries, returning the first non-zero result; 0 means all of these match.
        /// </summary>
        public static int Compare(BraneLixCfg left, BraneLixCfg right)
        {
            if (null == left || null == right)
            {
                return (Convert.ToInt32(left != null) - Convert.ToInt32(right != null));
            }
            
            int cmp;
            if ((cmp=FiscalComPortNames.Compare(left.fiscalComPorts, right.fiscalComPorts))!=0){
                return cmp;
            }
            if ((cmp=SolrerexHttpClientCfg.Compare(left.httpClientCfg, right.httpClientCfg))!=0){
                return cmp;
            }
            if (left.minLogLevel != right.minLogLevel){
                return left.minLogLevel - right.minLogLevel;
            }
            if(null==left.fiscals || null==right.fiscals) {
                return (Convert.ToInt32(left.fiscals != null) - Convert.ToInt32(right.fiscals != null));
            }
            if(left.fiscals.Length != right.fiscals.Length) {
                return (left.fiscals.Length - right.fiscals.Length);
            }
            for(int i=0; i< left.fiscals.Length; ++i) {
                cmp = SocketPort2Fiscal.Compare(left.fiscals[i], right.fiscals[i]);
                if(0!=cmp) {
                    return cmp;
                }
            }
            return 0;
        }
        /// <summary>
        /// Creates the folder under the common application data path when it is missing. Any
        /// exception yields null.
        /// </summary>
        public static string GetSolrerexDataDir()
        {
            try {
                string commonDir = Path.Combine(
                    Environment.GetFolderPath
                        (Environment.SpecialFolder.CommonApplicationData),
                        SOLREREX_FOLDER_NAME);
                if (!Directory.Exists(commonDir))
                {
                    Directory.CreateDirectory(commonDir);
                }
                return commonDir;
            } catch {            
            }
            return null;
   
        }
        public static string GetSolrerexUserDataDir()
        {
            string commonDir = GetSolrerexDataDir();
            if (null == commonDir) {
                return null;
            }
            try {
                string userName = CurrentUserName();
                string userDir = Path.Combine(commonDir, userName??"unknonw_user");
                if (!Directory.Exists(userDir))
                {
                    Directory.CreateDirectory(userDir);
                }
                return userDir;
            } catch {            
            }
            return null;
        }
        /// <summary>
        /// Prefers the shared path when the file is absent or can be opened for writing, and
        /// otherwise points into the per-user folder. If that folder cannot be made, Path.Combine
        /// receives null and throws, and the catch returns null.
        /// </summary>
        public static string GetSolrerexDataFPath(string fpath)
        {
            string commonDir = GetSolrerexDataDir();
            if (null == commonDir) {
                return null;
            }
            try {
                string commonPath = Path.Combine(commonDir, fpath);
                FileInfo  commonFile = new FileInfo(commonPath);
                if(!commonFile.Exists) {
                    return commonPath;
                }
                if(BraneLixCfg.IsWritable(commonPath)) {
                    return commonPath;
                }
                return Path.Combine(GetSolrerexUserDataDir(), fpath);
            } catch {            
            }
            return null;

        }
        public static string GetFullPathBraneLixCfg()
        {
            return GetSolrerexDataFPath(CFG_FILE_NAME);
        }
        public bool isEmpty()
        {
            return (fiscals == null || 0 == fiscals.Length);
        }
        /// <summary>
        /// WindowsIdentity ties this method to Windows. The identity is disposed after its name is
        /// read.
        /// </summary>
        public static string CurrentUserName() {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent()) {
                return identity.Name;
            }
        }
        /// <summary>
        /// FileMode.Open neither creates nor truncates the file, so the probe leaves its contents
        /// unchanged. A missing file or any other error gives false.
        /// </summary>
        public static bool IsWritable(string filePath)
        {
            try
            {
                using (new FileStream(filePath, FileMode.Open, FileAccess.Write))
                {
                    return true;
                }
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (FileNotFoundException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
     }
}
