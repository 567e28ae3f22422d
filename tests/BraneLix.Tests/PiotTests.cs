/*
 * Tests the PIOT service run by FiscalWorker. A client connects to the worker's PIOT port, sends
 * length-prefixed JSON frames and matches answers by RequestId, storing every other frame as an
 * event. CryptRegister answers ENCRYPT and DECRYPT by reversing the DATA text, so an encrypt
 * followed by a decrypt returns the input. WithWorker waits until the worker has found and
 * reported the register, runs the job, and stops and joins the worker even when the job fails. The
 * tests cover register info, subscriptions with the events and mark block they lead to, the
 * register hold between encrypt and decrypt, error answers, and the reset when a hold expires.
 */
using System.Net.Sockets;
using System.Text.RegularExpressions;
using braneLix;
using Google.Protobuf;
using prirorix;
using selteVan;
using Xunit;

namespace BraneLix.Tests;

public class PiotTests
{
    /// <summary>A register that answers ENCRYPT/DECRYPT by reversing DATA.</summary>
    static FakeFiscalPort CryptRegister()
    {
        var port = new FakeFiscalPort();
        port.Answer = cmd =>
        {
            // Only TYPE='1' matches, so DATA abc is answered with cba; anything else, TYPE='0'
            // included, goes to Default.
            Match m = Regex.Match(cmd, "^<(EN|DE)CRYPT TYPE='1'><DATA>(.*)</DATA>");
            return m.Success ? $"<OK><DATA>{new string(m.Groups[2].Value.Reverse().ToArray())}</DATA></OK>" : port.Default(cmd);
        };
        return port;
    }

    sealed class PiotClient : IDisposable
    {
        readonly TcpClient client;
        readonly NetworkStream stream;
        /// <summary>
        /// Raised for each request so that its answer can be told apart from events.
        /// </summary>
        int requestId;
        public readonly List<KktFrame> Events = new();

        public PiotClient(int port)
        {
            client = new TcpClient("127.0.0.1", port) { ReceiveTimeout = 5000 };
            stream = client.GetStream();
        }

        public KktFrame Ask(KktMessageKind kind, string payload = "{}")
        {
            Net.SendKktFrame(stream, new KktFrame { RequestId = ++requestId, Kind = kind, PayloadJson = payload });
            // Frames with another RequestId are events pushed by the service; they are kept in
            // Events and reading goes on until the matching answer arrives, and the 5 s
            // ReceiveTimeout stops a missing answer from blocking for good.
            for (KktFrame frame; ; Events.Add(frame))
                if ((frame = Net.ReadKktFrame(stream)).RequestId == requestId)
                    return frame;
        }

        public void Dispose() => client.Close();
    }

    static void WithWorker(FakeFiscalPort port, Action<PiotClient, FiscalWorker> job)
    {
        // Both ports are free ones; the PIOT port is read back later through fiscal.PiotPort.
        var fiscal = new SocketPort2Fiscal(Net.FreePort(), Net.FreePort(), port.Mac);
        var worker = new FiscalWorker(fiscal, new FiscalComPortNames(), new FiscalComFlashTime(), port);
        string? menuText = null;
        worker.setFiscalInfo = (mac, txt, queue) => menuText = txt;
        worker.Start();
        try
        {
            // The menu text is only set once the register has been found, so the PIOT connection
            // is made after that.
            Assert.True(Net.WaitFor(() => !string.IsNullOrEmpty(menuText)));
            using var client = new PiotClient(fiscal.PiotPort);
            job(client, worker);
        }
        finally
        {
            worker.Stop();
            worker.Join();
        }
    }

    [Fact]
    public void EcrInfoComesFromTheRegister()
    {
        var port = new FakeFiscalPort();
        // STATE='1' in the GET INFO='0' answer comes back as ShiftState.Opened.
        port.Answer = cmd => cmd == "<GET INFO='0'/>" ? "<OK STATE='1'/>" : port.Default(cmd);
        WithWorker(port, (client, worker) =>
        {
            KktFrame answer = client.Ask(KktMessageKind.RequestGetEcrInfo);
            Assert.Equal(KktMessageKind.ResponseGetEcrInfo, answer.Kind);
            EcrInfo info = JsonParser.Default.Parse<EcrInfo>(answer.PayloadJson);
            // Serial and firmware version come from the register's GET VER answer; the DKKT
            // version is the program's own.
            Assert.Equal((port.Serial, "1.2.22", ShiftState.Opened, FiscalCmd.BRANELIX_VER),
                (info.EcrSerial, info.EcrFwVersion, info.ShiftState, info.DkktVersion));
        });
    }

    [Fact]
    public void SubscriptionsConnectAndPermissionGiveEventsAndMarkBlock()
    {
        WithWorker(new FakeFiscalPort(), (client, worker) =>
        {
            Assert.Equal(KktMessageKind.ResponseConnect, client.Ask(KktMessageKind.RequestConnect).Kind);
            Assert.Equal(KktMessageKind.ResponseSubscribeImcPermission, client.Ask(KktMessageKind.RequestSubscribeImcPermission).Kind);
            Assert.Equal(KktMessageKind.ResponseSubscribeToSettings, client.Ask(KktMessageKind.RequestSubscribeToSettings).Kind);
            // A refused permission whose reason later shows up as DESC in the blocked MARK TRY
            // answer.
            client.Ask(KktMessageKind.RequestSetImcPermis, "{\"success\":false,\"reason\":\"нет\"}");
            client.Ask(KktMessageKind.RequestUpdateSetting, "{\"oismCheckTimeout\":5}");
            // These events arrived between answers and were collected by Ask.
            Assert.Contains(client.Events, e => e.Kind == KktMessageKind.EventImcPermission);
            Assert.Contains(client.Events, e => e.Kind == KktMessageKind.EventSettings);

            byte[] cmd = FiscalCommon.GetEncodingWinRU().GetBytes("<DO MARK='TRY' ST='1'><KM>30</KM></DO>");
            // While permission is refused, MARK TRY is answered locally with ERROR 620 and the
            // reason.
            Assert.True(worker.piotService.IsMarkBlock(cmd, cmd.Length, out byte[]? blocked));
            Assert.Equal("<ERROR No='620' DESC='нет'/>", FiscalCommon.GetEncodingWinRU().GetString(blocked!));
            // The 5 comes from the oismCheckTimeout setting sent above.
            Assert.Equal(5u, worker.piotService.GetOISMTimeout());

            // A DO MARK GET gives the local check event, with the command's UNIT as imcType.
            client.Ask(KktMessageKind.RequestSubscribeToImcLocal);
            // The command and the register's answer are passed in directly; the Ask that follows
            // is there to read the event pushed in between.
            worker.piotService.EventMarkGet(FiscalCommon.GetEncodingWinRU().GetBytes("<DO MARK='GET' ST='2' UNIT='5'><KM>30</KM></DO>"),
                FiscalCommon.GetEncodingWinRU().GetBytes("<OK T2004='3' RES='0'/>"));
            client.Ask(KktMessageKind.RequestSubscribeToImcOnline);
            // Exactly one local check event.
            KktFrame local = Assert.Single(client.Events, e => e.Kind == KktMessageKind.EventImcLocal);
            Assert.Contains("\"imcType\":5,", JsonParser.Default.Parse<ImcData>(local.PayloadJson).JsonData);
        });
    }

    [Fact]
    public void EncryptHoldsTheRegisterUntilDecrypt()
    {
        var port = CryptRegister();
        WithWorker(port, (client, worker) =>
        {
            KktFrame encrypted = client.Ask(KktMessageKind.RequestEncrypt1C, "{\"data\":\"abc\",\"protocolType\":\"TRUSTED\"}");
            Assert.Equal(KktMessageKind.ResponseEncrypt1C, encrypted.Kind);
            Assert.Equal("cba", JsonParser.Default.Parse<EncryptedData>(encrypted.PayloadJson).Data);
            // The hold is still on after a successful encrypt, and Wait on the worker's port
            // reports it.
            Assert.True(worker.piotService.IsEncryptBlock());
            Assert.True(worker.piotService.Wait(worker.serialPort));

            // A POS command sent during the hold waits, while the worker goes on with its rounds.
            using var pos = new TcpClient("127.0.0.1", worker.status.SocketPort) { ReceiveTimeout = 5000 };
            byte[] ver = FiscalWorker.Frame(FiscalCommon.GetEncodingWinRU().GetBytes("<GET VER='?'/>"));
            pos.GetStream().Write(ver, 0, ver.Length);
            int rounds = 0;
            // setFiscalInfo is called on each worker round, so two calls show the worker keeps
            // running while the POS command waits.
            worker.setFiscalInfo = (mac, txt, queue) => rounds++;
            Assert.True(Net.WaitFor(() => rounds >= 2));

            KktFrame decrypted = client.Ask(KktMessageKind.RequestDecrypt, "{\"data\":\"cba\",\"protocolType\":\"TRUSTED\"}");
            Assert.Equal("abc", JsonParser.Default.Parse<EncryptedData>(decrypted.PayloadJson).Data);
            Assert.False(worker.piotService.IsEncryptBlock());
            // The POS client has had no answer during the hold.
            Assert.Equal(0, pos.Available);
            lock (port.Commands)
                Assert.DoesNotContain("<DECRYPT TYPE='0'><DATA></DATA></DECRYPT>", port.Commands);
            // Once the hold ends, the waiting GET VER runs and its answer reaches the POS client.
            Assert.True(FiscalWorker.ReadFrame(pos.GetStream(), out byte[]? answer));
            Assert.StartsWith("<OK VER=", FiscalCommon.GetEncodingWinRU().GetString(answer!));
        });
    }

    [Fact]
    public void UnservedRequestsAreAnsweredWithTheirError()
    {
        var port = CryptRegister();
        WithWorker(port, (client, worker) =>
        {
            // A payload that is not JSON is answered with the matching response kind, carrying an
            // Error with code 450.
            KktFrame malformed = client.Ask(KktMessageKind.RequestSetImcPermis, "garbage");
            Assert.Equal(KktMessageKind.ResponseSetImcPermis, malformed.Kind);
            Assert.Equal(450u, JsonParser.Default.Parse<Error>(malformed.PayloadJson).Code);

            // TYPE='0' is refused by this register: its ERROR comes back inside EncryptedData.
            port.Answer = cmd => cmd.StartsWith("<ENCRYPT") ? "<ERROR No='450' DESC='?'/>" : port.Default(cmd);
            // A TYPE='0' request, now answered by the register with ERROR 450.
            EncryptedData refused = JsonParser.Default.Parse<EncryptedData>(client.Ask(KktMessageKind.RequestEncrypt, "{\"data\":\"abc\"}").PayloadJson);
            // Code 450 from the register is returned with the module set to the register.
            Assert.Equal((450u, "ККТ"), (refused.Error.Code, refused.Error.Module));
            // A refused encrypt does not start a hold.
            Assert.False(worker.piotService.IsEncryptBlock());
        });
    }

    [Fact]
    public void ExpiredEncryptBlockResetsTheFn()
    {
        var port = CryptRegister();
        // The port is opened here directly, since no worker runs in this test.
        port.openSerialPort("COM7", 115200, 500, new StopRequired());
        var piot = new PiotService(0);
        piot.SetEncryptBlock();
        // A negative hold time leaves the hold already expired by the time Wait checks it.
        piot.HoldTime(-1);
        Assert.True(piot.Wait(port));
        // On expiry Wait sends an empty DECRYPT TYPE='0' to the register and drops the hold.
        Assert.Contains("<DECRYPT TYPE='0'><DATA></DATA></DECRYPT>", port.Commands);
        Assert.False(piot.IsEncryptBlock());
    }
}
