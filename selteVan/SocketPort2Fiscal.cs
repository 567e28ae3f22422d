using System;

namespace selteVan
{
    /// <summary>   Socket port 2 fiscal. </summary>
    public class SocketPort2Fiscal
    {
        /// <summary>   Gets or sets the port of the socket. Socket port non 0 is enabled the socket function </summary>
        public int SocketPort { get; set; }

        /// <summary>
        /// Gets or sets the PIOT fiscal MESSAGE port. If 0 the port will be generated from SocketPort per convention.
        /// </summary>
        public int PiotPort { get; set; }

        /// <summary>   Gets or sets the MAC address of the fiscal. </summary>
        public string FiscalMac { get; set; }

        /// <summary>   Default constructor. </summary>
        public SocketPort2Fiscal()
        {
            SocketPort = 0;
            PiotPort = 0;
            FiscalMac = null;
        }

        public SocketPort2Fiscal(int port_,  string mac_)
        {
            SocketPort = port_;
            PiotPort = 0;
            FiscalMac = mac_;
        }

        public SocketPort2Fiscal(int port_, int piotPort_, string mac_)
        {
            SocketPort = port_;
            PiotPort = piotPort_;
            FiscalMac = mac_;
        }

        public SocketPort2Fiscal(SocketPort2Fiscal rhs) : this(rhs.SocketPort, rhs.PiotPort, rhs.FiscalMac) { }

        /// <summary>
        /// Derive the PIOT port from the socket port:
        /// prefix digit 5 + remaining digits (e.g. 60008 -> 50008). Falls back to 50000 + socketPort % 10000
        /// when the prefix-substitution does not give a valid port number.
        /// </summary>
        private static int GeneratePiotPort(int socketPort)
        {
            if (socketPort <= 0) return 0;
            string s = socketPort.ToString();
            if (s.Length > 0)
            {
                // Keeps the remaining digits and swaps in 5 as the leading one, so 60008 gives
                // 50008 and a single-digit port such as 7 gives 5.
                s = "5" + s.Substring(1);
                int candidate;
                // Six-digit or longer ports overflow the range, e.g. 123456 becomes 523456, so
                // they drop to the fallback.
                if (int.TryParse(s, out candidate) && candidate >= 1 && candidate <= 65535)
                    return candidate;
            }
            // Fallback keeps the last four digits under 50000, e.g. 123456 gives 53456.
            return 50000 + (socketPort % 10000);
        }

        /// <summary>
        /// Resolves PiotPort from SocketPort if PiotPort wasn't set explicitly. Idempotent — safe to call
        /// repeatedly.
        /// </summary>
        public void EnsurePiotPort()
        {
            // An explicitly set PiotPort is never overwritten, and a zero or negative SocketPort
            // leaves it at 0.
            if (PiotPort == 0 && SocketPort > 0)
                PiotPort = GeneratePiotPort(SocketPort);
        }

        /// <summary>   Clones fiscals. </summary>
        /// <param name="rhs">  The right-hand-side to clone. </param>
        /// <returns>   The clone of the fiscals. </returns>
        public static SocketPort2Fiscal[] CloneFiscals(SocketPort2Fiscal[] rhs)
        {
            if (rhs == null)
                return null;

            // Each element is copied into a new instance, so changing a clone leaves the source
            // array untouched.
            SocketPort2Fiscal[] fiscalsClone = new SocketPort2Fiscal[rhs.Length];
            for (int i = 0; i < fiscalsClone.Length; i++)
                fiscalsClone[i] = new SocketPort2Fiscal(rhs[i]);

            return fiscalsClone;
        }

        /// <summary>   Query if 'this' object i empty from fiscal. Non 0 port and pvalid mac is the requirement. </summary>
        /// <returns>   True if the object is empty, false if not. </returns>
        public bool isEmpty()
        {
            // Negative ports also count as empty, not only 0.
            return 1 > SocketPort || string.IsNullOrEmpty(FiscalMac);
        }
        /// <summary>   Tool for easy sorting as intended. </summary>
        public static int Compare(SocketPort2Fiscal left, SocketPort2Fiscal right)
        {
            // A null entry sorts before any non-null one, and two nulls compare equal.
            if ((null == left) || (null == right))
                return Convert.ToInt32(left != null) - Convert.ToInt32(right != null);

            // Order is SocketPort, then PiotPort, then MAC, so an underived PiotPort of 0 sorts
            // before a derived one.
            if (left.SocketPort != right.SocketPort)
                return left.SocketPort - right.SocketPort;

            if (left.PiotPort != right.PiotPort)
                return left.PiotPort - right.PiotPort;

            // Culture-sensitive string comparison, where a null MAC sorts first.
            return String.Compare(left.FiscalMac, right.FiscalMac);

        }     // Compare 


        public override string ToString()
        {
            return $"{SocketPort} PiotPort:{PiotPort} MAC:{FiscalMac}";
        }
    }
}
