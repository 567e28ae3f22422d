/*
 * Test doubles shared by the suites. FakeFiscalPort stands in for a serial register: it records
 * each text command in Commands and answers through the Answer delegate, or through Default when
 * Answer is null; Default reports version, MAC and serial for GET VER and plain OK for everything
 * else. A null answer counts as no reply. Net holds the socket helpers: picking a free loopback
 * port, writing and reading PIOT frames as a 4-byte big-endian length followed by a JSON body,
 * exact-length reads, and polling for a condition.
 */
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using braneLix;
using selteVan;

namespace BraneLix.Tests;

/// <summary>A register behind IFiscalSerialPort: answers each command through Answer.</summary>
class FakeFiscalPort : IFiscalSerialPort
{
    /// <summary>
    /// Default identity of the fake; tests compare menu text and search results against these
    /// values.
    /// </summary>
    public string Mac = "30-00-08-AA-00-01";
    public string Serial = "0001234567890001";
    /// <summary>
    /// A single static counter for all instances; Interlocked keeps the names unique when tests
    /// build ports in parallel.
    /// </summary>
    static int lastPort;
    /// <summary>A name of its own, as the workers share which ports they hold.</summary>
    public string[] PortNames = ["COM" + Interlocked.Increment(ref lastPort)];
    /// <summary>
    /// Tests swap this while a worker is running, so the change applies to the next command sent;
    /// null means Default.
    /// </summary>
    public Func<string, string?>? Answer;
    public readonly List<string> Commands = new();
    string portName = "";
    bool opened;

    public string? Default(string cmd) => cmd.StartsWith("<GET VER") ? $"<OK VER='1.2.22' MAC='{Mac}' SERIAL='{Serial}'/>" : "<OK/>";
    public string[] getPortNames() => PortNames;
    public string getPortName() => portName;
    public bool isOpened() => opened;
    public bool setBaudRate(int baudRate) => true;
    public bool openSerialPort(string serialPortName, int baudRate, int newWriteTimeout, StopRequired stopRequired)
    {
        portName = serialPortName;
        return opened = true;
    }
    public void closeSerialPort() => opened = false;
    public bool exeCmd(string txtCmd, out string txtAnswer, int newReadTimeout)
    {
        // Locked because worker threads add to the list while test threads read it under the same
        // lock.
        lock (Commands)
            Commands.Add(txtCmd);
        // A null answer makes exeCmd return false with an empty answer, which is how a silent
        // register is modelled.
        string? answer = (Answer ?? Default)(txtCmd);
        txtAnswer = answer ?? "";
        return answer != null;
    }
    public bool exeCmd(byte[] cmdBytes, int cmdByteLen, out byte[] byteAnswer, int newReadTimeout)
    {
        // Byte commands are decoded and re-encoded with the Windows Russian encoding, so both
        // overloads share one answer path and one command log.
        Encoding win = FiscalCommon.GetEncodingWinRU();
        bool ok = exeCmd(win.GetString(cmdBytes, 0, cmdByteLen), out string answer, newReadTimeout);
        byteAnswer = win.GetBytes(answer);
        return ok;
    }
    public string readLine() => "";
}

static class Net
{
    public static int FreePort()
    {
        // Port 0 lets the OS choose a free port; the listener is stopped so that the caller can
        // bind that port itself.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>Writes a PIOT frame as PiotConnection reads it: big-endian length, JSON.</summary>
    public static void SendKktFrame(Stream stream, KktFrame frame)
    {
        byte[] body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(frame));
        byte[] head = new byte[4];
        BinaryPrimitives.WriteInt32BigEndian(head, body.Length);
        stream.Write(head, 0, 4);
        stream.Write(body, 0, body.Length);
    }

    public static KktFrame ReadKktFrame(Stream stream)
    {
        byte[] head = ReadExactly(stream, 4);
        // The length read from the 4-byte head decides how many body bytes are read before the
        // JSON is deserialized.
        return JsonSerializer.Deserialize<KktFrame>(ReadExactly(stream, BinaryPrimitives.ReadInt32BigEndian(head)))!;
    }

    public static byte[] ReadExactly(Stream stream, int count)
    {
        byte[] buffer = new byte[count];
        // Stream.Read may return fewer bytes than asked for, so the loop repeats until count bytes
        // have arrived; a read of 0 means the peer closed and is thrown as an IOException.
        for (int read = 0, n; read < count; read += n)
            if ((n = stream.Read(buffer, read, count - read)) == 0)
                throw new IOException("closed");
        return buffer;
    }

    public static bool WaitFor(Func<bool> condition, int millis = 10000)
    {
        // Polls every 20 ms until the deadline passes; the final check after the loop gives a
        // condition that turns true just at the end one more chance.
        for (var end = DateTime.Now.AddMilliseconds(millis); DateTime.Now < end; Thread.Sleep(20))
            if (condition())
                return true;
        return condition();
    }
}
