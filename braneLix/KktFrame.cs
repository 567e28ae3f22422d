namespace braneLix
{
    /// <summary>
    /// One message between PIOT and the register: PiotConnection sends it as JSON behind a
    /// four-byte big-endian length.
    /// </summary>
    public class KktFrame
    {
        /// <summary>Above zero for a request and its response; zero for an event.</summary>
        public int RequestId { get; set; }
        public KktMessageKind Kind { get; set; }
        /// <summary>Protobuf JSON of the prirorix message that goes with Kind.</summary>
        public string PayloadJson { get; set; } = "";
    }
}
