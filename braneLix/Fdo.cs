/*
 * Sends one request over TCP and reads back a framed reply: a 4-byte signature, a 26-byte header,
 * then a body whose length the header gives. SendPacket connects and sends, then fills each piece
 * with ReceiveAll. It returns the signature, header and body joined in that order. A read failure
 * or a signature mismatch is logged and gives null, while a connect or send failure reaches the
 * caller.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using selteVan;

namespace braneLix
{
  public class Fdo
  {
    public static byte[] SendPacket( byte[] packetToSend, HostPort hostPort, byte[] expectedSignature )
    {
      // Convenience overload that supplies a new IPv4 TCP socket, which the other overload then
      // closes.
      return SendPacket(packetToSend, new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp),
                        hostPort,
                        expectedSignature);
    }
    
    public static byte[] SendPacket( byte[] packetToSend, Socket socket, HostPort hostPort, byte[] expectedSignature )
    {
      selteVan.LOG.DEBUG($"SendPacket={packetToSend.Length} to '{hostPort.host}:{hostPort.port}'");
      try
      {
        socket.Connect(hostPort.host, hostPort.port);
        socket.Send(packetToSend);
      }
      catch
      {
        // A failed connect or send still closes the socket; the caller gets the exception.
        socket.Close();
        throw;
      }
      byte[] resultPacket = null;
      try
      {
        // Each Receive call waits up to 10 seconds before it throws.
        socket.ReceiveTimeout = 10000;
        byte[] bSignature = new byte[4];
        if (!ReceiveAll(socket, bSignature, 0, bSignature.Length))
        {
          selteVan.LOG.WARN( "Cannot read signature");
          throw new ExceptionFiscalErr("Cannot read signature");
        }
        byte[] bHeader = new byte[26];
        if (!ReceiveAll(socket, bHeader, 0, bHeader.Length))
        {
          selteVan.LOG.WARN( "Cannot read header");
          throw new ExceptionFiscalErr("Cannot read header");
        }

        // The body length is little-endian in header bytes 20 and 21; for 0x10 and 0x01 it is 256
        // + 16 = 272, so the result is 4 + 26 + 272 = 302 bytes.
        int iSummLenAnswerBody = bHeader[21] * 256 + bHeader[20];

        resultPacket = new byte[bSignature.Length + bHeader.Length + iSummLenAnswerBody];

        // A body length of 0 makes ReceiveAll return false, so such a reply ends as null.
        if (!ReceiveAll(socket, resultPacket, resultPacket.Length - iSummLenAnswerBody, iSummLenAnswerBody))
        {
          selteVan.LOG.WARN( "Cannot read answer");
          throw new ExceptionFiscalErr("Cannot read answer");
        }

        // Each expected byte is compared with the received signature byte at the same index.
        if(expectedSignature.Where((t, i) => bSignature[i] != t).Any())
        {
          selteVan.LOG.WARN( "Incorrect signature of answer from OFD");
          throw new ExceptionFiscalErr("Incorrect signature of answer from OFD");
        }
        selteVan.LOG.DEBUG($"\t ReceivedPacket from '{hostPort.host}:{hostPort.port}'");
        // The body was read straight into its final slot, so only the signature and header are
        // copied in front of it.
        bSignature.CopyTo(resultPacket, 0);
        bHeader.CopyTo(resultPacket, bSignature.Length);
      }
      catch (Exception ex)
      {
        // Any failure in the read phase is turned into a null result instead of an exception.
        resultPacket = null;
        selteVan.LOG.WARN($"Cannot read answer from '{hostPort.host}:{hostPort.port}' '{ex.Message}'");
      }
      finally
      {
        socket.Shutdown(SocketShutdown.Both);
        socket.Close();
      }

      return resultPacket;
    }

    /// <summary>
    /// Reads size bytes over as many Receive calls as the reply's segments take; false when the
    /// peer closes first, or for a size of 0.
    /// </summary>
    static bool ReceiveAll( Socket socket, byte[] buffer, int offset, int size )
    {
      int read = 0;
      for (int n = 1; read < size && 0 < n; read += n)
        n = socket.Receive(buffer, offset + read, size - read, SocketFlags.None);
      return 0 < size && read == size;
    }
  }
}
