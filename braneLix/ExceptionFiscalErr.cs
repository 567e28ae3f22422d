/*
 * Message-only exception that Fdo.SendPacket raises for unreadable or mismatched replies.
 */
using System;

namespace braneLix
{
  public class ExceptionFiscalErr : Exception
  {
    public ExceptionFiscalErr( string msg ) : base( msg ) { }
  }
}
