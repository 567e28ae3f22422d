using System;

namespace selteVan
{
	/// <summary>
	/// Host and port pair; a port below 1 or a null or empty host counts as empty.
	/// </summary>
	public class HostPort
	{
		public HostPort() {
            resetObj();
        }
		public string host { get; set; }
		public Int32 port { get; set; }
        /// <summary>
        /// This will clear whole object values to empty-state.
        /// </summary>
		public void resetObj() {
			host = null;
            port = 0;
		}
        /// <summary>
        /// This will return a duplicate of current class object.
        /// Will return null only when MemberwiseClone() fails to do that.
        /// </summary>
        public HostPort createCopy() {
            // MemberwiseClone copies every field, so only the host needs fixing up afterwards; a
            // null host becomes an empty string in the copy.
            HostPort rc = this.MemberwiseClone() as HostPort;
            if(null == rc) {
                return rc;
            }
            rc.host = this.host ?? "";
            return rc;
        }
		public HostPort(string host_, Int32 port_) {
			this.host = host_;
			this.port = port_;
		}

        public bool isEmpty() {
            return string.IsNullOrEmpty(this.host)
                || (1 > port);
        }
        public static bool IsEmpty(HostPort other) {
            return null == other
                || other.isEmpty();
        }
        /// <summary>
        /// The port is left unchanged when the text does not convert to a value from 1 to 65535.
        /// </summary>
        public bool setPort(string txtPort) {
            Int32 newPort;
            if (!ConvertPort(txtPort, out newPort))
            {
                return false;
            }
            this.port = newPort;
            return true;
        }
        /// <summary>
        /// Accepts only 1..65535; text that is not a number, or null, gives false with newPort left
        /// at 0, while "70000" gives false with newPort at 70000.
        /// </summary>
        public static bool ConvertPort(string txtPort, out Int32 newPort ) {
            newPort = 0;
            try
            {
                newPort = Convert.ToInt32( txtPort );
                return ((1 <= newPort) && (newPort <= 65535));
            }
            catch{
                // error convert to Int32
            }
            return false;
        }
		public override string ToString ()	{
			if(string.IsNullOrEmpty(host)) {
				return "";
			}
			return string.Format("{0}:{1}", host, port);
		}
	}
}
