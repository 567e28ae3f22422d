/*
 * Builds one protobuf FileDescriptor for the prirorix message and enum types and exposes it, so
 * Google.Protobuf reflection (descriptor lookup, JSON formatting, field access by descriptor) can
 * work with these types. The static constructor joins the embedded base64 fragments and decodes
 * them into serialized descriptor bytes. It then hands those bytes to
 * FileDescriptor.FromGeneratedCode, together with the Empty well-known type as a dependency and a
 * table that binds each described enum and message to its CLR type, parser and property names. The
 * descriptor field is written once there and afterwards only read through the Descriptor property.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace prirorix {

  /// <summary>Holder for reflection information generated from prirorix.proto</summary>
  public static class PriroRixReflection {
    /// <summary>
    /// Holds the result of the static constructor. Because the runtime runs the type initializer
    /// before any static member is first used, a caller never sees this field null.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Every read returns the same cached instance. The first read from anywhere triggers the
    /// static constructor, so the decoding and linking work happens at most once per application
    /// domain.
    /// </summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    /// <summary>
    /// The runtime runs type initializers once and in a thread-safe way, so no lock is needed here.
    /// If decoding or FromGeneratedCode throws, the runtime wraps the error in a
    /// TypeInitializationException. Every later use of this class then fails the same way, rather
    /// than retrying.
    /// </summary>
    static PriroRixReflection() {
      // The fragments are concatenated in their listed order before decoding. Reordering or
      // editing any fragment changes the decoded bytes and breaks descriptor parsing. A string
      // that is not valid base64 makes Convert.FromBase64String throw a FormatException.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChFka2t0X3RzcGlvdC5wcm90bxILZGtrdF90c3Bpb3QaG2dvb2dsZS9wcm90",
            "b2J1Zi9lbXB0eS5wcm90byK3AwoHRWNySW5mbxIhCgVlcnJvchgBIAEoCzIS",
            "LmRra3RfdHNwaW90LkVycm9yEhIKCmVjcl9zZXJpYWwYAiABKAkSFgoOZWNy",
            "X3JlZ19udW1iZXIYAyABKAkSDwoHZWNyX2lubhgEIAEoCRIRCglmbl9zZXJp",
            "YWwYBSABKAkSEgoKZm5fdmVyc2lvbhgGIAEoCRIYChBmbl92YWxpZGl0eV9k",
            "YXRlGAcgASgJEiEKGWZuX2Zpc2NhbF9kb2N1bWVudF9udW1iZXIYCCABKA0S",
            "IAoYZm5fZmlzY2FsX2RvY3VtZW50X2NvdW50GAkgASgNEhYKDmZuX2ZyZWVf",
            "bWVtb3J5GAogASgNEhIKCm1vZGVsX25hbWUYCyABKAkSFgoOZWNyX2Z3X3Zl",
            "cnNpb24YDCABKAkSFAoMZGtrdF92ZXJzaW9uGA0gASgJEhEKCWRldmVsb3Bl",
            "chgOIAEoCRIUCgxtYW51ZmFjdHVyZXIYDyABKAkSLAoLc2hpZnRfc3RhdGUY",
            "ECABKA4yFy5ka2t0X3RzcGlvdC5TaGlmdFN0YXRlEhUKDWVjcl9kYXRlX3Rp",
            "bWUYESABKAkiLQoHRWNyTGlzdBIiCgRsaXN0GAEgAygLMhQuZGtrdF90c3Bp",
            "b3QuRWNySW5mbyI2CgVFcnJvchIMCgRjb2RlGAEgASgNEg8KB21lc3NhZ2UY",
            "AiABKAkSDgoGbW9kdWxlGAMgASgJIjwKC0Nhc2hpZXJJbmZvEhUKDW9wZXJh",
            "dG9yX25hbWUYASABKAkSFgoOb3BlcmF0b3JfdmF0aW4YAiABKAkiMAoNSW1j",
            "UGVybWlzc2lvbhIPCgdzdWNjZXNzGAEgASgIEg4KBnJlYXNvbhgCIAEoCSIc",
            "CgdJbWNEYXRhEhEKCWpzb25fZGF0YRgBIAEoCSImCgNJbWMSCwoDY2lzGAEg",
            "ASgJEhIKCm9mZF9zdGF0dXMYAiABKAkiVwoOUmVjZWlwdEltY0RhdGESEgoK",
            "cmVjZWlwdF9pZBgBIAEoDRIdCgNpbWMYAiADKAsyEC5ka2t0X3RzcGlvdC5J",
            "bWMSEgoKb2ZkX3N0YXR1cxgDIAEoCSJJCg1Jc21Ob3RpY2VEYXRhEhIKCmlz",
            "c3VlX2RhdGUYASABKAkSEQoJc2VuZF9kYXRlGAIgASgJEhEKCW5vdGljZV9p",
            "ZBgDIAEoDSKnAQoNRW5jcnlwdGVkRGF0YRIjCgVlcnJvchgBIAEoCzISLmRr",
            "a3RfdHNwaW90LkVycm9ySAASDgoEZGF0YRgCIAEoCUgAEhcKCmV4dHJhX2Rh",
            "dGEYAyABKAlIAYgBARIwCg1wcm90b2NvbF90eXBlGAQgASgOMhkuZGtrdF90",
            "c3Bpb3QuUHJvdG9jb2xUeXBlQgcKBVZhbHVlQg0KC19leHRyYV9kYXRhIpgB",
            "ChBJbWNDaGVja1NldHRpbmdzEiQKF2Nkbl9jb2Rlc19jaGVja190aW1lb3V0",
            "GAEgASgNSACIAQESJQoYY2RuX2hlYWx0aF9jaGVja190aW1lb3V0GAIgASgN",
            "SAGIAQFCGgoYX2Nkbl9jb2Rlc19jaGVja190aW1lb3V0QhsKGV9jZG5faGVh",
            "bHRoX2NoZWNrX3RpbWVvdXQinAEKEU9pc21DaGVja1NldHRpbmdzEh8KEm9p",
            "c21fY2hlY2tfdGltZW91dBgBIAEoDUgAiAEBEjoKEG9pc21fc2tpcF9hbnN3",
            "ZXIYAiABKA4yGy5ka2t0X3RzcGlvdC5PaXNtU2tpcEFuc3dlckgBiAEBQhUK",
            "E19vaXNtX2NoZWNrX3RpbWVvdXRCEwoRX29pc21fc2tpcF9hbnN3ZXIqMQoK",
            "U2hpZnRTdGF0ZRIKCgZDTE9TRUQQABIKCgZPUEVORUQQARILCgdFWFBJUkVE",
            "EAIqKwoMUHJvdG9jb2xUeXBlEg4KCkNPTlRST0xMRUQQABILCgdUUlVTVEVE",
            "EAEqcAoOT2lzbVNraXBBbnN3ZXISGQoVT0lTTV9TS0lQX1VOU1BFQ0lGSUVE",
            "EAASFAoQT0lTTV9TS0lQX0ZPUkJJRBABEhMKD09JU01fU0tJUF9BTExPVxAC",
            "EhgKFE9JU01fU0tJUF9VT1RfQ0hPSUNFEAMyoQoKDVRTUElPVFNlcnZpY2US",
            "QwoTR2V0Q29ubmVjdGVkRWNyTGlzdBIWLmdvb2dsZS5wcm90b2J1Zi5FbXB0",
            "eRoULmRra3RfdHNwaW90LkVjckxpc3QSMwoHQ29ubmVjdBIULmRra3RfdHNw",
            "aW90LkVjckluZm8aEi5ka2t0X3RzcGlvdC5FcnJvchI6CgpHZXRFY3JJbmZv",
            "EhYuZ29vZ2xlLnByb3RvYnVmLkVtcHR5GhQuZGtrdF90c3Bpb3QuRWNySW5m",
            "bxJEChRTdWJzY3JpYmVUb0VjckVycm9ycxIWLmdvb2dsZS5wcm90b2J1Zi5F",
            "bXB0eRoSLmRra3RfdHNwaW90LkVycm9yMAESUQodU3Vic2NyaWJlVG9TaGlm",
            "dE9wZW5pbmdFdmVudHMSFi5nb29nbGUucHJvdG9idWYuRW1wdHkaFi5nb29n",
            "bGUucHJvdG9idWYuRW1wdHkwARJRCh1TdWJzY3JpYmVUb1NoaWZ0Q2xvc2lu",
            "Z0V2ZW50cxIWLmdvb2dsZS5wcm90b2J1Zi5FbXB0eRoWLmdvb2dsZS5wcm90",
            "b2J1Zi5FbXB0eTABEkYKEFNldEltY1Blcm1pc3Npb24SGi5ka2t0X3RzcGlv",
            "dC5JbWNQZXJtaXNzaW9uGhYuZ29vZ2xlLnByb3RvYnVmLkVtcHR5ElQKIFN1",
            "YnNjcmliZVRvSW1jUGVybWlzc2lvblJlcXVlc3RzEhYuZ29vZ2xlLnByb3Rv",
            "YnVmLkVtcHR5GhYuZ29vZ2xlLnByb3RvYnVmLkVtcHR5MAESUgogU3Vic2Ny",
            "aWJlVG9JbWNMb2NhbE1ldGhvZHNFdmVudHMSFi5nb29nbGUucHJvdG9idWYu",
            "RW1wdHkaFC5ka2t0X3RzcGlvdC5JbWNEYXRhMAESUwohU3Vic2NyaWJlVG9J",
            "bWNPbmxpbmVNZXRob2RzRXZlbnRzEhYuZ29vZ2xlLnByb3RvYnVmLkVtcHR5",
            "GhQuZGtrdF90c3Bpb3QuSW1jRGF0YTABEk8KFlN1YnNjcmliZVRvUmVjZWlw",
            "dERhdGESFi5nb29nbGUucHJvdG9idWYuRW1wdHkaGy5ka2t0X3RzcGlvdC5S",
            "ZWNlaXB0SW1jRGF0YTABEloKJFN1YnNjcmliZVRvQ2FzaGllclJlZ2lzdHJh",
            "dGlvbkV2ZW50cxIWLmdvb2dsZS5wcm90b2J1Zi5FbXB0eRoYLmRra3RfdHNw",
            "aW90LkNhc2hpZXJJbmZvMAESUgoaU3Vic2NyaWJlVG9Jc21Ob3RpY2VFdmVu",
            "dHMSFi5nb29nbGUucHJvdG9idWYuRW1wdHkaGi5ka2t0X3RzcGlvdC5Jc21O",
            "b3RpY2VEYXRhMAESRQoLRW5jcnlwdERhdGESGi5ka2t0X3RzcGlvdC5FbmNy",
            "eXB0ZWREYXRhGhouZGtrdF90c3Bpb3QuRW5jcnlwdGVkRGF0YRJFCgtEZWNy",
            "eXB0RGF0YRIaLmRra3RfdHNwaW90LkVuY3J5cHRlZERhdGEaGi5ka2t0X3Rz",
            "cGlvdC5FbmNyeXB0ZWREYXRhEkgKDlVwZGF0ZVNldHRpbmdzEh4uZGtrdF90",
            "c3Bpb3QuT2lzbUNoZWNrU2V0dGluZ3MaFi5nb29nbGUucHJvdG9idWYuRW1w",
            "dHkSTgoTU3Vic2NyaWJlVG9TZXR0aW5ncxIWLmdvb2dsZS5wcm90b2J1Zi5F",
            "bXB0eRodLmRra3RfdHNwaW90LkltY0NoZWNrU2V0dGluZ3MwAUIOqgILZGtr",
            "dF90c3Bpb3RiBnByb3RvMw=="));
      // The dependency array has to supply the descriptor of every file the serialized descriptor
      // imports; here that is only EmptyReflection.Descriptor. The three enum types and twelve
      // message entries are matched to the descriptor's enums and messages by position, so their
      // order must follow the order inside the serialized data. Within each entry, the string
      // array names the CLR properties in field order. The second array, where present, names
      // oneofs: EncryptedData has a real oneof called Value plus ExtraData. ImcCheckSettings and
      // OismCheckSettings repeat each property name there, which is the form Google.Protobuf uses
      // for a single field with explicit presence. The trailing nulls mean an entry declares no
      // nested types or extensions of its own, and the outer null means the file declares no
      // top-level extensions.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.EmptyReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::prirorix.ShiftState), typeof(global::prirorix.ProtocolType), typeof(global::prirorix.OismSkipAnswer), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::prirorix.EcrInfo), global::prirorix.EcrInfo.Parser, new[]{ "Error", "EcrSerial", "EcrRegNumber", "EcrInn", "FnSerial", "FnVersion", "FnValidityDate", "FnFiscalDocumentNumber", "FnFiscalDocumentCount", "FnFreeMemory", "ModelName", "EcrFwVersion", "DkktVersion", "Developer", "Manufacturer", "ShiftState", "EcrDateTime" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::prirorix.EcrList), global::prirorix.EcrList.Parser, new[]{ "List" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::prirorix.Error), global::prirorix.Error.Parser, new[]{ "Code", "Message", "Module" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::prirorix.CashierInfo), global::prirorix.CashierInfo.Parser, new[]{ "OperatorName", "OperatorVatin" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::prirorix.ImcPermission), global::prirorix.ImcPermission.Parser, new[]{ "Success", "Reason" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::prirorix.ImcData), global::prirorix.ImcData.Parser, new[]{ "JsonData" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::prirorix.Imc), global::prirorix.Imc.Parser, new[]{ "Cis", "OfdStatus" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::prirorix.ReceiptImcData), global::prirorix.ReceiptImcData.Parser, new[]{ "ReceiptId", "Imc", "OfdStatus" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::prirorix.IsmNoticeData), global::prirorix.IsmNoticeData.Parser, new[]{ "IssueDate", "SendDate", "NoticeId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::prirorix.EncryptedData), global::prirorix.EncryptedData.Parser, new[]{ "Error", "Data", "ExtraData", "ProtocolType" }, new[]{ "Value", "ExtraData" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::prirorix.ImcCheckSettings), global::prirorix.ImcCheckSettings.Parser, new[]{ "CdnCodesCheckTimeout", "CdnHealthCheckTimeout" }, new[]{ "CdnCodesCheckTimeout", "CdnHealthCheckTimeout" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::prirorix.OismCheckSettings), global::prirorix.OismCheckSettings.Parser, new[]{ "OismCheckTimeout", "OismSkipAnswer" }, new[]{ "OismCheckTimeout", "OismSkipAnswer" }, null, null, null)
          }));
    }
  }
}
#endregion Designer generated code
