/*
 * Implements IFiscalSerialPort over System.IO.Ports.SerialPort. Each command is framed as STX, a
 * two-byte length, the payload without ETB bytes, ETX and an XOR checksum. Chunks are then read
 * until the second-to-last received byte is ETX. Leading NAK bytes of the reply are skipped and
 * the checksum is verified. The reply is returned without its ETX and checksum. openSerialPort
 * must precede exeCmd and readLine; it also stores the stop check polled between reads.
 */
using System.IO.Ports;
using selteVan;
using System.Text;

namespace braneLix;

/// <summary>
/// The explicit ISerialPort members forward to the base SerialPort, so the static ExeFiscalCmd
/// methods can run on this class or on any other ISerialPort.
/// </summary>
internal class SerialPortImp : SerialPort, ISerialPort
{    
    public SerialPortImp(string portName, int baudRate) : base(portName, baudRate) { }
    void ISerialPort.Write(byte[] buffer, int offset, int count) => base.Write(buffer, offset, count);
    int ISerialPort.Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, count);
}

public class FiscalSerialPortImpl : IFiscalSerialPort
{
    public static readonly int[] BaudRates = new int[] { 115200, 57600, 38400, 19200, 9600 };
    string[] IFiscalSerialPort.getPortNames() => SerialPort.GetPortNames();
    string IFiscalSerialPort.getPortName() => systemSerialPort?.PortName ?? "";
    void IFiscalSerialPort.closeSerialPort() => close();
    bool IFiscalSerialPort.isOpened() => systemSerialPort is { IsOpen: true };
    /// <summary>
    /// Changes the rate of the current port object and returns false only if no port was ever
    /// opened.
    /// </summary>
    bool IFiscalSerialPort.setBaudRate(int baudRate)
    {
        if (systemSerialPort == null)
            return false;
        systemSerialPort.BaudRate = baudRate;
        return true;
    }
    bool IFiscalSerialPort.openSerialPort(string serialPortName, int baudRate, int newWriteTimeout, StopRequired stopRequired_)
    {
        // A port still open from an earlier call is closed first, so its handle is released.
        close();
        // The read timeout is always CMD_READ_TIMEOUT; the longer timeout passed to exeCmd is
        // spent in 200 ms steps. If Open throws, systemSerialPort keeps the earlier, already
        // closed, port.
        SerialPortImp port = new SerialPortImp(serialPortName, baudRate) { WriteTimeout = newWriteTimeout, ReadTimeout = CMD_READ_TIMEOUT };
        port.Open();
        systemSerialPort = port;
        stopRequired = stopRequired_;
        return true;
    }
    string IFiscalSerialPort.readLine()
    {
        if (systemSerialPort == null)
            throw new ArgumentNullException("Not opened FiscalSerialPortImpl.");
        return systemSerialPort.ReadLine();
    }
    bool IFiscalSerialPort.exeCmd(string txtCmd, out string txtAnswer, int newReadTimeout)
        => ExeFiscalCmd(txtCmd, out txtAnswer, newReadTimeout, systemSerialPort!, stopRequired);
    public static bool ExeFiscalCmd<TSerialPort>(string txtCmd, out string txtAnswer, int newReadTimeout, TSerialPort serialPort, StopRequired stopRequired) where TSerialPort : ISerialPort
    {
        txtAnswer = "";
        if (serialPort == null)
            throw new ArgumentNullException("Not opened FiscalSerialPort.");
        Encoding encodingWin = FiscalCommon.GetEncodingWinRU();
        byte[] txtBytes = encodingWin.GetBytes(txtCmd);
        bool ret = ExeFiscalCmd(txtBytes, txtBytes.Length, out byte[] answerBytes, newReadTimeout, serialPort, stopRequired);
        // The answer is decoded only on success; otherwise txtAnswer stays empty.
        if (ret)
            txtAnswer = encodingWin.GetString(answerBytes);
        return ret;
    }
    bool IFiscalSerialPort.exeCmd(byte[] cmdBytes, int cmdByteLen, out byte[] byteAnswer, int newReadTimeout)
        => ExeFiscalCmd(cmdBytes, cmdByteLen, out byteAnswer, newReadTimeout, systemSerialPort!, stopRequired);
    /// <summary>
    /// Exceptions from Close are swallowed, and the field is not cleared, so getPortName still
    /// reports the closed port.
    /// </summary>
    private void close()
    {
        try
        {
            if (systemSerialPort?.IsOpen == true)
                systemSerialPort.Close();
        }
        catch (Exception)
        {
        }
    }
    public static bool ExeFiscalCmd<TSerialPort>(byte[] payload, int cmdByteLen, out byte[] byteAnswer, int newReadTimeout, TSerialPort serialPort, StopRequired stopRequired) where TSerialPort : ISerialPort
    {
        byteAnswer = new byte[0];
        if (serialPort == null)
            throw new ArgumentNullException("Not opened FiscalSerialPortImpl.");

        bool ret = false;
        // Five extra bytes hold STX, two length bytes, ETX and the checksum. Dropped ETB bytes
        // leave an unsent tail, since only inxCmd bytes are written. cmdByteLen must not exceed
        // payload.Length.
        byte[] cmdBytes = new byte[cmdByteLen + 5];
        cmdBytes[0] = STX_2;
        cmdBytes[1] = 0;
        cmdBytes[2] = 0;

        int i = 0, inxCmd = 3, payloadLen = 0;
        for (; i < cmdByteLen; i++)
            if (payload[i] != ETB_17)
            {
                cmdBytes[inxCmd] = payload[i];
                payloadLen++;
                inxCmd++;
            }
        cmdBytes[inxCmd] = ETX_3;
        inxCmd++;
        // The length field is little-endian and holds payloadLen, the payload size after ETB
        // bytes are dropped; for 300 bytes it is 44 then 1.
        cmdBytes[1] = Convert.ToByte(payloadLen % 256);
        // Convert.ToByte throws OverflowException when payloadLen is 65536 or more.
        cmdBytes[2] = Convert.ToByte(payloadLen / 256);
        // For payload 41h the frame is 02 01 00 41 03, whose XOR is 41h, giving 02 01 00 41 03 41
        // on the wire.
        cmdBytes[inxCmd] = Calc_LRC(cmdBytes, 0, inxCmd);
        inxCmd++;
        try
        {
            // Only a write timeout returns false; other write exceptions propagate to the caller.
            serialPort.Write(cmdBytes, 0, inxCmd);
        }
        catch (TimeoutException)
        {
            return false;
        }
        byte[] answerBytes = new byte[4096 << 2];
        int answerSize = 0, inxStartAnswer = 0;
        // Only timed-out reads reduce the budget. With 1000 ms it falls 800, 600, 400, 200, 0,
        // -200, allowing six timed-out reads.
        int curTimeout = newReadTimeout;
        do
        {
            try
            {
                int ready = serialPort.Read(answerBytes, answerSize, answerBytes.Length - answerSize);
                if (0 < ready) answerSize += ready;             
                // The end is taken as ETX followed by exactly one checksum byte, checked after
                // each chunk.
                if (1 < answerSize && ETX_3 == answerBytes[answerSize - 2])
                {
                    // For 15 02 01 00 41 03 41, inxStartAnswer becomes 1 and the XOR of bytes 1..5
                    // is 41h, so ret is true.
                    for (; inxStartAnswer < answerSize && NAK_15 == answerBytes[inxStartAnswer]; inxStartAnswer++) ;
                    ret = answerBytes[answerSize - 1] == Calc_LRC(answerBytes, inxStartAnswer, answerSize - 1);
                    // Drops ETX and the checksum; with the example above the answer is 02 01 00
                    // 41. A checksum mismatch still ends the loop with ret false.
                    answerSize -= 2;
                    break;
                }
            }
            catch (TimeoutException)
            {
                curTimeout -= CMD_READ_TIMEOUT;
            }
            // Polled after every read attempt, including timeouts, so a stop request aborts the
            // exchange with an exception.
            if (stopRequired != null && stopRequired.isStopRequired())
                throw new ApplicationException("Stop required TRUE");
        }
        while (0 <= curTimeout);
        // On timeout or checksum mismatch byteAnswer stays an empty array.
        if (ret)
                byteAnswer = answerBytes.Take(new Range(inxStartAnswer, answerSize)).ToArray();
        return ret;
    }
    #region private
    /// <summary>
    /// XOR over buff[inxStart] up to, but not including, buff[inxEnd]; an empty range gives 0.
    /// </summary>
    public static byte Calc_LRC(byte[] buff, int inxStart, int inxEnd)
    {
        byte LRC = 0;
        for (int i = inxStart; i < inxEnd; i++)
            LRC ^= buff[i];
        return LRC;
    }
    public static readonly byte STX_2 = 2;
    public static readonly byte ETX_3 = 3;
    public static readonly byte ETB_17 = 23;
    public static readonly byte NAK_15 = 21;
    private static readonly int CMD_READ_TIMEOUT = 200;
    private SerialPortImp? systemSerialPort = null;
    /// <summary>
    /// Set by openSerialPort; when it is null the stop check is skipped.
    /// </summary>
    StopRequired? stopRequired=null;
    #endregion private
}
