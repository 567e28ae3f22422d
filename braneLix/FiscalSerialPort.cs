/*
 * Declares the serial-port contract used to exchange fiscal commands, a holder pairing an FDO host
 * and port with a byte notice, and a queue-based INotifyFDO. Notices wait in one concurrent queue
 * and answers are appended to another.
 */
using System.IO.Ports;

using selteVan;

namespace braneLix;

public interface IFiscalSerialPort
{
    string[] getPortNames();
    string getPortName();
    bool isOpened();
    public bool setBaudRate(int baudRate);
    public bool openSerialPort(string serialPortName, int baudRate, int newWriteTimeout, StopRequired stopRequired);
    public void closeSerialPort();
    bool exeCmd(string txtCmd, out string txtAnswer, int newReadTimeout);
    bool exeCmd(byte[] cmdBytes, int cmdByteLen, out byte[] byteAnswer, int newReadTimeout);
    public string readLine();
}

public class NoticePackageFDO
{
    public HostPort hostPortFDO;
    public byte[] noticeFDO;
    public NoticePackageFDO(HostPort hostPortFDO_, byte[] noticeFDO_)
    {
        hostPortFDO = hostPortFDO_; noticeFDO = noticeFDO_;
    }
}

public class ConcurentNotifyFDO : INotifyFDO
{
    public System.Collections.Concurrent.ConcurrentQueue<NoticePackageFDO> noticeToFDO = new ();
    public System.Collections.Concurrent.ConcurrentQueue<byte[]> answerFromFDO = new ();
    /// <summary>
    /// Peeking leaves the notice queued, so it stays queued until tryDequeueNoticeOFD removes it.
    /// </summary>
    public bool tryPeekNoticeOFD(out NoticePackageFDO outNoticeFDO)
        => noticeToFDO.TryPeek(out outNoticeFDO);
    public bool tryDequeueNoticeOFD(out NoticePackageFDO outNoticeFDO)
        => noticeToFDO.TryDequeue(out outNoticeFDO);
    public void addAnswerFromOFD(byte[] noticeFDO)
        => answerFromFDO.Enqueue(noticeFDO);
}
