/*
 * Tests the OFD exchange: a fake register reports one notice, FdoBasicThread reads it through the
 * worker, sends it to an operator over TCP and loads the operator's answer back with DO OFD LOAD.
 * FakeOperator accepts loopback connections, records each packet and replies with a chosen
 * signature and body, holding the last byte back so the reader must wait for a second segment.
 * Exchange starts the worker and the OFD thread, waits for a condition and then stops both. The
 * last test counts the process's open file descriptors to show that idle passes leave no sockets
 * behind.
 */
using System.Net;
using System.Net.Sockets;
using braneLix;
using selteVan;
using Xunit;

namespace BraneLix.Tests;

public class FdoTests
{
    /// <summary>
    /// An operator on loopback: answers every packet with signature, header and body, the last
    /// body byte in a segment of its own.
    /// </summary>
    sealed class FakeOperator : IDisposable
    {
        /// <summary>
        /// Port 0 gets a free port; Port reads the chosen number back once the listener has
        /// started.
        /// </summary>
        readonly TcpListener listener = new(IPAddress.Loopback, 0);
        public readonly List<byte[]> Received = new();
        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public FakeOperator(byte[] signature, byte[] body)
        {
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using Socket socket = listener.AcceptSocket();
                        using var stream = new NetworkStream(socket);
                        // A 30-byte head is read first, and bytes 24 and 25 give the body length
                        // little-endian: for Notice they are 3 and 0, so 3 more bytes are read.
                        byte[] head = Net.ReadExactly(stream, 30);
                        lock (Received)
                            Received.Add([.. head, .. Net.ReadExactly(stream, head[24] + (head[25] << 8))]);
                        byte[] header = new byte[26];
                        // Only the low byte of the body length is written, at offset 20 of the
                        // 26-byte header, so the bodies used here must stay under 256 bytes.
                        header[20] = (byte)body.Length;
                        byte[] answer = [.. signature, .. header, .. body];
                        // Everything but the last byte is sent, then after a pause the last byte,
                        // so an answer is only complete if the reader keeps reading until the
                        // announced body has arrived.
                        stream.Write(answer, 0, answer.Length - 1);
                        Thread.Sleep(100);
                        stream.Write(answer, answer.Length - 1, 1);
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() => listener.Stop();
    }

    /// <summary>
    /// Signature, 20 zero bytes, then 3,0 at the offsets FakeOperator reads as the body length,
    /// four more zeros, and a 3-byte body.
    /// </summary>
    static readonly byte[] Notice = [.. FiscalCommon.Signature_OFD, .. new byte[20], 3, 0, 0, 0, 0, 0, 0xA1, 0xA2, 0xA3];

    /// <summary>A register with one OFD notice; readChunk answers DO OFD READ.</summary>
    static FakeFiscalPort RegisterWithNotice(int operatorPort, Func<string, string> readChunk)
    {
        var port = new FakeFiscalPort();
        // Set by the first LOAD; after that INFO='O' reports no waiting notice, so the notice is
        // not sent again.
        bool loaded = false;
        string load() { loaded = true; return "<OK/>"; }
        // Answer table: the OFD address points at FakeOperator's port, BEGIN announces
        // Notice.Length, READ goes to readChunk, LOAD is recorded, and anything else falls through
        // to Default.
        port.Answer = cmd => cmd switch
        {
            "<GET OFD='?'/>" => $"<OK OFD='127.0.0.1' PORT='{operatorPort}' CLIENT='1'/>",
            "<GET INFO='O'/>" => $"<OK COUNT='{(loaded ? 0 : 1)}' FIRST='{(loaded ? 0 : 1)}' DATE='2026-12-14' TIME='10:00'/>",
            "<DO OFD='BEGIN'/>" => $"<OK LENGTH='{Notice.Length}'/>",
            _ when cmd.StartsWith("<DO OFD='READ'") => readChunk(cmd),
            _ when cmd.StartsWith("<DO OFD='LOAD'") => load(),
            _ => port.Default(cmd),
        };
        return port;
    }

    /// <summary>
    /// The whole notice in a single READ answer, hex-encoded under its full length.
    /// </summary>
    static string WholeNotice(string cmd) => $"<OK LENGTH='{Notice.Length}'>{FiscalCommon.TxtHexFromBytes(Notice)}</OK>";

    /// <summary>Runs the worker and the OFD thread until done, or for millis at the most.</summary>
    static void Exchange(FakeFiscalPort register, Func<bool> done, int millis)
    {
        var worker = new FiscalWorker(new SocketPort2Fiscal(Net.FreePort(), 1, register.Mac), new FiscalComPortNames(), new FiscalComFlashTime(), register);
        var stop = new StopRequired();
        // The worker's notifyOFD is the OFD thread's only notice source.
        var ofdThread = new FdoBasicThread<ConcurentNotifyFDO>(ref stop, [worker.notifyOFD], "OFD", FiscalCommon.Signature_OFD);
        worker.Start();
        ofdThread.startThread();
        Net.WaitFor(done, millis);
        // The stop flag is raised first; the worker is then stopped and joined before the OFD
        // thread is joined.
        stop.setStopRequired();
        worker.Stop();
        worker.Join();
        ofdThread.joinThread();
    }

    static string[] Loads(FakeFiscalPort register)
    {
        // Locked because the worker thread may still be adding commands.
        lock (register.Commands)
            return register.Commands.Where(c => c.StartsWith("<DO OFD='LOAD'")).ToArray();
    }

    [Fact]
    public void NoticeGoesToTheOperatorAndItsAnswerIsLoaded()
    {
        using var ofd = new FakeOperator(FiscalCommon.Signature_OFD, [0x0B, 0x0C]);
        FakeFiscalPort register = RegisterWithNotice(ofd.Port, WholeNotice);
        // Waits until a LOAD has been sent or 15 s have passed.
        Exchange(register, () => Loads(register).Length > 0, 15000);
        // The operator received the notice bytes exactly, and only once.
        Assert.Equal(Notice, Assert.Single(ofd.Received));
        string load = Assert.Single(Loads(register));
        // LENGTH 32 is the 4-byte signature, the 26-byte header and the 2-byte body; the hex shows
        // 40 zeros for header bytes 0 to 19, then 02 at byte 20, five zero bytes, and 0B0C.
        Assert.Equal($"<DO OFD='LOAD' LENGTH='32'>{FiscalCommon.TxtHexFromBytes(FiscalCommon.Signature_OFD)}{new string('0', 40)}0200000000000B0C</DO>", load);
    }

    [Fact]
    public void WrongSignatureAnswerIsNotLoaded()
    {
        // The operator answers with the OISM signature where the OFD signature is expected.
        using var ofd = new FakeOperator(FiscalCommon.Signature_OISM, [0x0B]);
        FakeFiscalPort register = RegisterWithNotice(ofd.Port, WholeNotice);
        // The condition is never true, so the exchange runs the full 6.5 s, which leaves time for
        // the notice to be sent.
        Exchange(register, () => false, 6500);
        // The notice still reaches the operator; only the answer is kept from the register.
        Assert.NotEmpty(ofd.Received);
        Assert.Empty(Loads(register));
    }

    [Fact]
    public void ChunkOfWrongLengthSendsNothing()
    {
        using var ofd = new FakeOperator(FiscalCommon.Signature_OFD, [0x0B]);
        // Each READ returns 2 bytes while LENGTH announces the whole notice, so the chunk never
        // matches its length.
        FakeFiscalPort register = RegisterWithNotice(ofd.Port, cmd => $"<OK LENGTH='{Notice.Length}'>A1A2</OK>");
        Exchange(register, () => false, 1500);
        lock (register.Commands)
            Assert.Contains(register.Commands, c => c.StartsWith("<DO OFD='READ'"));
        // Neither the operator nor the register receives anything.
        Assert.Empty(ofd.Received);
        Assert.Empty(Loads(register));
    }

    [Fact]
    public void IdlePassesLeaveNoSocketOpen()
    {
        var stop = new StopRequired();
        // One empty notify source and no worker, so each pass finds no notice and returns 0.
        var ofdThread = new FdoBasicThread<ConcurentNotifyFDO>(ref stop, [new ConcurentNotifyFDO()], "OFD", FiscalCommon.Signature_OFD);
        // /proc/self/fd lists the process's open descriptors, so this test needs Linux.
        int before = Directory.GetFileSystemEntries("/proc/self/fd").Length;
        for (int i = 0; i < 200; i++)
            Assert.Equal(0, ofdThread.processNoticeFDO());
        // A margin of 100 tolerates descriptors opened by tests running in parallel, while 200
        // passes that each left a socket open would exceed it.
        Assert.InRange(Directory.GetFileSystemEntries("/proc/self/fd").Length - before, int.MinValue, 100);
    }
}
