/*
 * Tests LogSender: finding the register serial in the log, packing a folder's log files into a
 * zip, choosing the base address from the HTTP client settings, and talking to an HTTP server. The
 * upload test runs an HttpListener on a free loopback port that serves two requests, the ping and
 * the POST, and keeps the POST body for checking.
 */
using System.IO.Compression;
using System.Net;
using System.Text;
using braneLix;
using selteVan;
using Xunit;

namespace BraneLix.Tests;

public class LogSenderTests
{
    [Fact]
    public void SerialIsTheLastOneLogged()
    {
        // Two GET VER answers go through the real log; the later serial has to win.
        LOG.WARN("GetWebInfo <GET VER='?'/> <OK VER='1.2.22' MAC='30-00-08-AA-00-01' SERIAL='0000000000000001'/>");
        LOG.WARN("GetWebInfo <GET VER='?'/> <OK VER='1.2.22' MAC='30-00-08-AA-00-02' SERIAL='0000000000000002'/>");
        Assert.Equal("0000000000000002", LogSender.TryFindSerialFromLog());
    }

    [Fact]
    public void ZipHoldsTheLogFilesOfTheFolder()
    {
        // A unique temporary folder, so that no other files can end up in the zip.
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "BraneLix.log"), "line");
        File.WriteAllText(Path.Combine(dir, "BraneLix.cfg"), "{}");
        using var zip = new ZipArchive(new MemoryStream(LogSender.BuildZip(dir, "0001")));
        // The cfg file is left out; only BraneLix.log goes into the zip, stored under its bare
        // name.
        Assert.Equal(["BraneLix.log"], zip.Entries.Select(e => e.FullName));
        using var reader = new StreamReader(zip.Entries[0].Open());
        Assert.Equal("line", reader.ReadToEnd());
    }

    [Fact]
    public void BaseAddressPrefersHttps()
    {
        var cfg = new SolrerexHttpClientCfg { baseAddressHttp = "http://a/", baseAddressHttps = "https://b/" };
        // With both addresses set, HTTPS is chosen, the trailing slash is dropped and secure is
        // true.
        Assert.Equal("https://b", LogSender.ResolveBaseAddress(cfg, out bool secure));
        Assert.True(secure);
        // An empty HTTPS address falls back to HTTP with secure false.
        cfg.baseAddressHttps = "";
        Assert.Equal("http://a", LogSender.ResolveBaseAddress(cfg, out secure));
        Assert.False(secure);
    }

    [Fact]
    public void PingAndUploadGetTheTicket()
    {
        int port = Net.FreePort();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        string? uploaded = null;
        var server = Task.Run(() =>
        {
            // Serves exactly two requests, the ping and the upload, and then the loop ends.
            for (int i = 0; i < 2; i++)
            {
                HttpListenerContext ctx = listener.GetContext();
                string answer = "{\"ok\":true}";
                // Only the POST body is kept, and only the POST gets an answer with a ticket; the
                // ping gets just ok.
                if (ctx.Request.HttpMethod == "POST")
                {
                    using var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8);
                    uploaded = reader.ReadToEnd();
                    answer = "{\"ok\":true,\"ticket\":\"T-17\",\"message\":\"принято\"}";
                }
                byte[] body = Encoding.UTF8.GetBytes(answer);
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        });
        string baseAddr = $"http://127.0.0.1:{port}";
        Assert.True(LogSender.Ping(baseAddr, out string error), error);
        var result = LogSender.Upload(baseAddr, [1, 2, 3], "logs.zip", "не печатает", "0001", "1.0");
        // Waits for the server loop so that uploaded is set before it is checked.
        server.Wait(5000);
        Assert.True(result.ok);
        Assert.Equal("T-17", result.ticket);
        // Both the description and the file name appear in the posted body.
        Assert.Contains("не печатает", uploaded);
        Assert.Contains("logs.zip", uploaded);
    }

    [Fact]
    public void PingFailsWithoutServer()
    {
        // Nothing listens on a fresh free port, so the connection fails and the reason comes back
        // through error.
        Assert.False(LogSender.Ping($"http://127.0.0.1:{Net.FreePort()}", out string error));
        Assert.NotEmpty(error);
    }
}
