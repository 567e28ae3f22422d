/*
 * Tests FiscalWorker and the serial framing beneath it. A worker started with FakeFiscalPort finds
 * the register, reports "socket port SN:serial version" through setFiscalInfo, and passes framed
 * POS commands from its TCP socket to the register, refusing frames with a bad LRC with NAK. Other
 * tests cover losing a silent register and finding it again, running a queued command pack,
 * escaping printed text, searching ports by MAC, leaving configured registers out, and
 * ExeFiscalCmd over a scripted serial line. Every test that starts a worker stops and joins it in
 * finally.
 */
using System.Net.Sockets;
using System.Text;
using System.Xml;
using braneLix;
using braneLix.Tray;
using selteVan;
using Xunit;

namespace BraneLix.Tests;

public class WorkerTests
{
    /// <summary>
    /// Builds the same framing that the worker's socket and the serial line expect.
    /// </summary>
    static byte[] Frame(string cmd) => FiscalWorker.Frame(FiscalCommon.GetEncodingWinRU().GetBytes(cmd));

    static string Ask(NetworkStream stream, byte[] frame)
    {
        stream.Write(frame, 0, frame.Length);
        // ReadFrame gives back the answer without its framing, decoded here to text.
        Assert.True(FiscalWorker.ReadFrame(stream, out byte[]? answer));
        return FiscalCommon.GetEncodingWinRU().GetString(answer!);
    }

    [Fact]
    public void WorkerLinksRegisterShowsItAndBridgesPos()
    {
        var port = new FakeFiscalPort();
        port.Answer = cmd => cmd == "<GET INFO='0'/>" ? "<OK STATE='1'/>" : port.Default(cmd);
        var fiscal = new SocketPort2Fiscal(Net.FreePort(), 1, port.Mac);
        var worker = new FiscalWorker(fiscal, new FiscalComPortNames(), new FiscalComFlashTime(), port);
        string? menuText = null;
        worker.setFiscalInfo = (mac, txt, queue) => menuText = txt;
        worker.Start();
        try
        {
            // With the defaults the text reads "<socket port> SN:0001234567890001 1.2.22".
            Assert.True(Net.WaitFor(() => menuText == $"{fiscal.SocketPort} SN:{port.Serial} 1.2.22"), menuText);
            // The worker opened the only port the fake lists.
            Assert.Equal(port.PortNames[0], port.getPortName());

            using var client = new TcpClient("127.0.0.1", fiscal.SocketPort);
            NetworkStream stream = client.GetStream();
            Assert.Equal("<OK STATE='1'/>", Ask(stream, Frame("<GET INFO='0'/>")));
            Assert.Contains("<GET INFO='0'/>", port.Commands);

            // A frame whose LRC is wrong is refused with NAK and never reaches the register.
            byte[] bad = Frame("<DO SHIFT='OPEN'/>");
            // Flipping bits in the last byte, the LRC, makes the checksum fail.
            bad[bad.Length - 1] ^= 0x5A;
            stream.Write(bad, 0, bad.Length);
            // The refusal is a single NAK byte.
            Assert.Equal(FiscalSerialPortImpl.NAK_15, (byte)stream.ReadByte());
            Assert.DoesNotContain("<DO SHIFT='OPEN'/>", port.Commands);
        }
        finally
        {
            worker.Stop();
            worker.Join();
        }
    }

    [Fact]
    public void SilentRegisterIsClosedAndSoughtAgain()
    {
        var port = new FakeFiscalPort();
        var worker = new FiscalWorker(new SocketPort2Fiscal(Net.FreePort(), 1, port.Mac), new FiscalComPortNames(), new FiscalComFlashTime(), port);
        string? menuText = null;
        worker.setFiscalInfo = (mac, txt, queue) => menuText = txt;
        worker.Start();
        try
        {
            Assert.True(Net.WaitFor(() => !string.IsNullOrEmpty(menuText)));
            // From here on every command gets no reply.
            port.Answer = cmd => null;
            // Within 8 s the worker clears the menu text, closes the port and forgets the serial.
            Assert.True(Net.WaitFor(() => menuText == "" && !port.isOpened(), 8000));
            Assert.Null(worker.status.getFiscalSN());
            // With Default answers back, the search finds the register again.
            port.Answer = null;
            Assert.True(Net.WaitFor(() => !string.IsNullOrEmpty(menuText), 8000));
        }
        finally
        {
            worker.Stop();
            worker.Join();
        }
    }

    [Fact]
    public void InfoWindowPackRunsCommandByCommand()
    {
        var port = new FakeFiscalPort();
        port.Answer = cmd => cmd == "<GET PRINTER='?'/>" ? "<OK PAPER='80'/>" : port.Default(cmd);
        var worker = new FiscalWorker(new SocketPort2Fiscal(Net.FreePort(), 1, port.Mac), new FiscalComPortNames(), new FiscalComFlashTime(), port);
        var pack = new FiscalCmdPack();
        pack.addSolrerexCmd("<GET PRINTER='?'/>");
        pack.addSolrerexCmd("<GET INFO='F'/>");
        // Queued before Start; the worker takes the pack from cmdPacks and runs it.
        worker.cmdPacks.Enqueue(pack.createExePack(500)!);
        worker.Start();
        try
        {
            Assert.True(Net.WaitFor(pack.isExeComplete));
            // Answers are kept in the order the commands were added; the second command has no
            // special answer, so Default gives OK.
            Assert.Equal("<OK PAPER='80'/>", pack.getSolrerexAnswer(0));
            Assert.Equal("<OK/>", pack.getSolrerexAnswer(1));
            // The pack records the port it ran on.
            Assert.Equal(port.getPortName(), pack.getExeComPortName());
        }
        finally
        {
            worker.Stop();
            worker.Join();
        }
    }

    [Fact]
    public void PrintedTextIsEscapedInAClosedAddElement()
    {
        // The text holds <, >, &, and quotes, so it has to be escaped to stay valid XML.
        const string txt = "450 <ERROR> & 'DESC'";
        var port = new FakeFiscalPort();
        port.openSerialPort(port.PortNames[0], 115200, 500, new StopRequired());
        Assert.True(new FiscalCmd().exeCmdPrintTxtBold(txt, port));
        // The print succeeded without cancelling the check.
        Assert.DoesNotContain("<DO CHECK='CANCEL'/>", port.Commands);
        // Both the ADD command actually sent and the error line built by FormTxtLine must parse as
        // XML and give back the text unchanged.
        foreach (string add in new[] { Assert.Single(port.Commands, c => c.StartsWith("<ADD")), FormTxtLine.NewErrLine(txt).getSolrerexTxt() })
        {
            var xml = new XmlDocument();
            xml.LoadXml(add);
            Assert.Equal(txt, xml.DocumentElement!["TEXT"]!.InnerText);
        }
    }

    [Fact]
    public void FindFiscalSkipsWrongMacAndSilentPorts()
    {
        var port = new FakeFiscalPort { PortNames = ["COM-silent", "COM-other", "COM-wanted"] };
        // The answer depends on which port is open: no reply, a register with another MAC, or the
        // fake's own identity.
        port.Answer = cmd => port.getPortName() switch
        {
            "COM-silent" => null,
            "COM-other" => "<OK VER='1.2.22' MAC='30-00-08-AA-00-09' SERIAL='9'/>",
            _ => port.Default(cmd),
        };
        // No port carries MAC ...05, so the search returns null and leaves the port closed.
        Assert.Null(FiscalWorker.FindFiscal(port, new FiscalComPortNames(), this, mac => mac == "30-00-08-AA-00-05",
            new StopRequired(), out _, out _, out _));
        Assert.False(port.isOpened());
        // The silent port and the one with the wrong MAC are skipped; the wanted port comes back
        // with its MAC, serial and version.
        Assert.Equal("COM-wanted", FiscalWorker.FindFiscal(port, new FiscalComPortNames(), this, mac => mac == port.Mac,
            new StopRequired(), out string mac, out string serial, out string ver));
        Assert.Equal((port.Mac, port.Serial, "1.2.22"), (mac, serial, ver));
    }

    [Fact]
    public void FindNewFiscalLeavesConfiguredRegistersOut()
    {
        var port = new FakeFiscalPort();
        // The register's MAC is already in the configuration, so it does not count as new.
        var cfg = new BraneLixCfg { fiscals = [new SocketPort2Fiscal(32040, port.Mac)] };
        Assert.Null(FiscalWorker.FindNewFiscal(cfg, port, out string? mac));
        Assert.Null(mac);
        // Once the configured MAC differs, the same register counts as new; its port and MAC come
        // back and the port is left closed.
        cfg.fiscals[0].FiscalMac = "30-00-08-AA-00-05";
        Assert.Equal(port.PortNames[0], FiscalWorker.FindNewFiscal(cfg, port, out mac));
        Assert.Equal(port.Mac, mac);
        Assert.False(port.isOpened());
    }

    [Fact]
    public void SerialFrameWithBadLrcIsNoAnswer()
    {
        var line = new FakeSerialLine();
        // Answer frame: text, ETX, then an LRC computed over everything before it.
        byte[] answer = [.. Encoding.ASCII.GetBytes("<OK/>"), FiscalSerialPortImpl.ETX_3, 0];
        answer[answer.Length - 1] = FiscalSerialPortImpl.Calc_LRC(answer, 0, answer.Length - 1);
        // A NAK byte comes ahead of the valid frame, and the call still succeeds.
        line.Answer = [FiscalSerialPortImpl.NAK_15, .. answer];
        Assert.True(FiscalSerialPortImpl.ExeFiscalCmd("<GET VER='?'/>", out string txt, 1000, line, new StopRequired()));
        Assert.Equal("<OK/>", txt);
        // The bytes written equal the worker's Frame output, so serial and socket framing match.
        Assert.Equal(Frame("<GET VER='?'/>"), line.Written);
        // An ETB byte is left out of the frame and out of its length.
        byte[] withEtb = [.. Encoding.ASCII.GetBytes("<GET VER='?'/>"), FiscalSerialPortImpl.ETB_17];
        // The command ends with an ETB byte and its length counts that byte.
        Assert.True(FiscalSerialPortImpl.ExeFiscalCmd(withEtb, withEtb.Length, out byte[] _, 1000, line, new StopRequired()));
        Assert.Equal(Frame("<GET VER='?'/>"), line.Written);
        // One flipped bit in the LRC makes the answer count as no answer.
        answer[answer.Length - 1] ^= 1;
        line.Answer = answer;
        Assert.False(FiscalSerialPortImpl.ExeFiscalCmd("<GET VER='?'/>", out txt, 1000, line, new StopRequired()));
        // An empty answer makes Read throw TimeoutException at once, so the call returns false.
        line.Answer = [];
        Assert.False(FiscalSerialPortImpl.ExeFiscalCmd("<GET VER='?'/>", out txt, 400, line, new StopRequired()));
    }

    class FakeSerialLine : ISerialPort
    {
        /// <summary>
        /// Scripted bytes handed out to reads.
        /// </summary>
        public byte[] Answer = [];
        public byte[] Written = [];
        int read;
        public void Write(byte[] buffer, int offset, int count)
        {
            Written = buffer.Skip(offset).Take(count).ToArray();
            // Each write starts reading from the beginning of Answer again, so every command gets
            // the same scripted reply.
            read = 0;
        }
        public int Read(byte[] buffer, int offset, int count)
        {
            // Reading past Answer throws TimeoutException, as a serial port does when its read
            // timeout runs out.
            if (read >= Answer.Length)
                throw new TimeoutException();
            int n = Math.Min(count, Answer.Length - read);
            Array.Copy(Answer, read, buffer, offset, n);
            read += n;
            return n;
        }
    }
}
