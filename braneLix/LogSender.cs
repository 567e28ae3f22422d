using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Text.Json;
using System.Text.RegularExpressions;
using selteVan;

namespace braneLix
{
    /// <summary>
    /// Packs the log files into a zip and sends it to the cloud account (SendLogForm).
    /// </summary>
    public static class LogSender
    {
        private const string API_LOG_PING = "/api/logs/ping";
        private const string API_LOG_UPLOAD = "/api/logs/upload";

        /// <summary>Ответ сервера на загрузку архива.</summary>
        public class UploadResult
        {
            public bool ok;
            public string message = "";
            public string? ticket;
        }

        /// <summary>
        /// The serial number of the last register answer in BraneLix.log that names one (GET VER
        /// answer: SERIAL='...'); empty when there is none or the log cannot be read.
        /// </summary>
        public static string TryFindSerialFromLog()
        {
            try
            {
                string txt;
                using (var fs = new FileStream(LOG.GetLogFilePath(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (var rd = new StreamReader(fs))
                    txt = rd.ReadToEnd();
                var found = Regex.Matches(txt, @"SERIAL=['""]([^'""]+)['""]");
                return found.Count > 0 ? found[found.Count - 1].Groups[1].Value.Trim() : "";
            }
            catch (Exception e)
            {
                LOG.DEBUG($"SendLog: no serial in log '{e.Message}'");
            }
            return "";
        }

        /// <summary>
        /// Zip of the *.log files in dir, read while the program keeps writing them. realSn is not
        /// read: the caller names the register (kkm) in the archive's file name.
        /// </summary>
        public static byte[] BuildZip(string dir, string realSn)
        {
            using (var ms = new MemoryStream())
            {
                using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    foreach (var fpath in Directory.Exists(dir) ? Directory.GetFiles(dir, "*.log") : [])
                    {
                        var entry = zip.CreateEntry(Path.GetFileName(fpath), CompressionLevel.Optimal);
                        entry.LastWriteTime = File.GetLastWriteTime(fpath);
                        using (var src = new FileStream(fpath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                        using (var dst = entry.Open())
                            src.CopyTo(dst);
                    }
                }
                return ms.ToArray();
            }
        }

        /// <summary>The https base address when the cfg sets one, else the http one; null when neither.</summary>
        public static string? ResolveBaseAddress(SolrerexHttpClientCfg cfg, out bool secure)
        {
            secure = !string.IsNullOrWhiteSpace(cfg?.baseAddressHttps);
            if (secure)
                return cfg.baseAddressHttps.Trim().TrimEnd('/');
            return string.IsNullOrWhiteSpace(cfg?.baseAddressHttp) ? null : cfg.baseAddressHttp.Trim().TrimEnd('/');
        }

        public static bool Ping(string baseAddr, out string error)
        {
            error = "";
            try
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) })
                using (var response = client.GetAsync(baseAddr.TrimEnd('/') + API_LOG_PING).Result)
                {
                    if (response.IsSuccessStatusCode)
                        return true;
                    error = $"HTTP {(int)response.StatusCode} {response.ReasonPhrase}";
                }
            }
            catch (Exception e)
            {
                error = e.GetBaseException().Message;
            }
            LOG.WARN($"SendLog: ping '{baseAddr}' failed '{error}'");
            return false;
        }

        /// <summary>
        /// multipart/form-data POST: the zip as "file", and "kkm", "comment", "appVersion"; the
        /// answer is JSON {ok, ticket, message}.
        /// </summary>
        public static UploadResult Upload(string baseAddr, byte[] zip, string fileName, string comment, string kkm, string appVersion)
        {
            var res = new UploadResult();
            try
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromMinutes(5) })
                using (var form = new MultipartFormDataContent())
                {
                    var file = new ByteArrayContent(zip);
                    file.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/zip");
                    form.Add(file, "file", fileName);
                    form.Add(new StringContent(kkm ?? ""), "kkm");
                    form.Add(new StringContent(comment ?? ""), "comment");
                    form.Add(new StringContent(appVersion ?? ""), "appVersion");

                    using (var response = client.PostAsync(baseAddr.TrimEnd('/') + API_LOG_UPLOAD, form).Result)
                    {
                        string body = response.Content.ReadAsStringAsync().Result;
                        LOG.INFO($"SendLog: upload {fileName} ({zip.Length} bytes) answer {(int)response.StatusCode} '{body}'");
                        // An error status may still carry a JSON message for the cashier.
                        try
                        {
                            using (var doc = JsonDocument.Parse(body))
                            {
                                var root = doc.RootElement;
                                res.ok = response.IsSuccessStatusCode && root.TryGetProperty("ok", out var ok) && ok.ValueKind == JsonValueKind.True;
                                if (root.TryGetProperty("ticket", out var ticket) && ticket.ValueKind != JsonValueKind.Null)
                                    res.ticket = ticket.ToString();
                                if (root.TryGetProperty("message", out var msg) && msg.ValueKind == JsonValueKind.String)
                                    res.message = msg.GetString() ?? "";
                            }
                        }
                        catch (JsonException) when (!response.IsSuccessStatusCode)
                        {
                        }
                        if (!response.IsSuccessStatusCode)
                            res.message = $"Сервер ответил HTTP {(int)response.StatusCode} {response.ReasonPhrase}. {res.message}".TrimEnd();
                        if (string.IsNullOrEmpty(res.message))
                            res.message = res.ok ? "Лог-файлы отправлены." : "Сервер не принял лог-файлы.";
                    }
                }
            }
            catch (Exception e)
            {
                res.ok = false;
                res.message = "Ошибка отправки: " + e.GetBaseException().Message;
                LOG.WARN("SendLog: " + res.message);
            }
            return res;
        }
    }
}
