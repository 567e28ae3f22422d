#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace prirorix {

  #region Enums
  /// <summary>
  /// Protobuf enums decode unknown or absent values as zero, so OismSkipUnspecified is what an
  /// unset skip answer reads as; it must stay zero.
  /// </summary>
  public enum OismSkipAnswer {
    [pbr::OriginalName("OISM_SKIP_UNSPECIFIED")] OismSkipUnspecified = 0,
    [pbr::OriginalName("OISM_SKIP_FORBID")] OismSkipForbid = 1,
    [pbr::OriginalName("OISM_SKIP_ALLOW")] OismSkipAllow = 2,
    [pbr::OriginalName("OISM_SKIP_UOT_CHOICE")] OismSkipUotChoice = 3,
  }
  #endregion
	/// <summary>
	/// Closed is zero, so a message without this field reads as a closed shift.
	/// </summary>
	public enum ShiftState {
    [pbr::OriginalName("CLOSED")] Closed = 0,
    [pbr::OriginalName("OPENED")] Opened = 1,
    [pbr::OriginalName("EXPIRED")] Expired = 2,
  }
  
  #region Enums
  /// <summary>
  /// An unset protocol type decodes as Controlled, the zero value.
  /// </summary>
  public enum ProtocolType {
    [pbr::OriginalName("CONTROLLED")] Controlled = 0,
    [pbr::OriginalName("TRUSTED")] Trusted = 1,
  }
  #endregion
}

#endregion Designer generated code
