/*
 * Runs a named background thread that keeps forwarding queued notices from a set of notifiers over
 * TCP. runThread loops until the shared StopRequired reports a stop, calling processNoticeFDO on
 * each pass. processNoticeFDO peeks one notice per notifier and sends it on a fresh socket through
 * Fdo.SendPacket. It passes any reply back to that notifier and then dequeues the notice. The
 * thread is created unstarted in the constructor, so startThread must be called, and joinThread
 * then waits for the loop to end.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using selteVan;

namespace braneLix
{
  public class FdoBasicThread<TNotifyInterface>
  {
    public readonly byte[] expectedSignature;

    private StopRequired stopRequired;
    private TNotifyInterface[] fdoNotifiers;
    private string fdoName;
    private Thread currThread;

    public FdoBasicThread( ref StopRequired stopRequired_
                         , TNotifyInterface[] fdoNotifiers_
                         , string fdoName_, byte[] expectedSignature_ 
                         )
    {
      stopRequired = stopRequired_;
      fdoNotifiers = fdoNotifiers_;
      fdoName = fdoName_;
      expectedSignature = expectedSignature_;

      currThread = new Thread(runThread);
      currThread.Name = "FDO-" + fdoName_;
    }

    public bool isStarted()
    {
      return currThread != null && currThread.IsAlive;
    }

    public void startThread()
    {
      currThread.Start();
    }

    public void joinThread()
    {
      try
      {
        if( currThread != null )
        {
          currThread.Join();
        }
      }
      catch( Exception ex )
      {
      }
    }

    public void runThread()
    {
      selteVan.LOG.INFO("Run Thread " + fdoName + ".");

      // A pass that sends nothing waits 300 ms before polling again. A pass that throws is logged
      // and followed by a 5 second pause.
      while( !stopRequired.isStopRequired() )
      {
        try
        {
          int iCountNotices = processNoticeFDO();
          if( iCountNotices < 1 )
          {
            Thread.Sleep(300);
          }
        }
        catch (Exception ex)
        {
          selteVan.LOG.WARN($"Cannot send notice to FDO {fdoName} '{ex.Message}'");
          Thread.Sleep(5000);
        }
      }
      selteVan.LOG.INFO("Exit Thread " + fdoName + ".");
    }

    public int processNoticeFDO()
    {
      int countProcessedNotices = 0;
      Socket socketFDO = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
      foreach(TNotifyInterface inotify in fdoNotifiers )
      {
        // Each notifier must also implement INotifyFDO; otherwise the cast throws, and runThread
        // catches it.
        INotifyFDO notifyFdo = (INotifyFDO)inotify;
        if( notifyFdo != null )
        {
          NoticePackageFDO notice = null;
          HostPort hostPort = null;
          // A notice that is empty or has no host is never dequeued, so it is peeked again on
          // every pass.
          if( notifyFdo.tryPeekNoticeOFD(out notice) && notice != null && 1 <= notice.noticeFDO.Length)
          {
            hostPort = notice.hostPortFDO;
            if (hostPort != null && !hostPort.isEmpty())
            {
              LOG.DEBUG($"START Process notice to {fdoName} '{hostPort}'");

              try
              {
                socketFDO.Shutdown(SocketShutdown.Both);
              }
              catch (Exception ex)
              {
              }
              // Shutdown throws on a socket that never connected, so Close comes after it.
              socketFDO.Close();
              socketFDO = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

              // A null answer still counts and is dequeued, so that notice is dropped. If
              // SendPacket throws instead, the dequeue is skipped and the notice is retried after
              // runThread's pause.
              byte[] answer = Fdo.SendPacket(notice.noticeFDO, socketFDO, hostPort, expectedSignature);
              countProcessedNotices++;
              if (answer != null)
              {
                notifyFdo.addAnswerFromOFD(answer);
              }
              notifyFdo.tryDequeueNoticeOFD(out notice);
              LOG.DEBUG($"END Process notice to {fdoName} '{hostPort}'");
            }
          }
        }
      }
      // The last socket is released here, whether or not any notice was sent.
      try
      {
        socketFDO.Shutdown(SocketShutdown.Both);
      }
      catch (Exception ex)
      {
      }
      socketFDO.Close();
      return countProcessedNotices;
    }
  }
}
