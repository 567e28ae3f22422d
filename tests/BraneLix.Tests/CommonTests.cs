/*
 * Checks shared helpers against fixed inputs: log level filtering and where the log file sits,
 * parsing of register ERROR answers into a code and a description, moving a dictionary entry from
 * one MAC key to another, and a CRC-32 over a slice of a buffer. The log test changes the static
 * minimum level and puts it back in finally, because every test in the process shares that level.
 */
using System.Text;
using selteVan;
using Xunit;

namespace BraneLix.Tests;

public class CommonTests
{
    [Fact]
    public void LogWritesFileBesideCfgAndFiltersByLevel()
    {
        // Saved so that the shared static level is restored even when an assert fails.
        int level = LOG.minLogLevel;
        try
        {
            // With the minimum at 2, the DEBUG line falls below it and the WARN line gets through,
            // which is what the two asserts tell apart.
            LOG.minLogLevel = 2;
            // A fresh marker keeps lines from earlier runs or from other tests in the same log
            // file from matching.
            string marker = Guid.NewGuid().ToString("N");
            LOG.DEBUG("hidden " + marker);
            LOG.WARN("shown " + marker);
            // Flushed before reading, so that buffered lines are already on disk.
            LOG.Flush();
            string logPath = Path.Combine(Path.GetDirectoryName(BraneLixCfg.GetFullPathBraneLixCfg())!, "BraneLix.log");
            string txt;
            // FileShare.ReadWrite lets the file be opened while the logger still holds it open for
            // writing.
            using (var reader = new StreamReader(new FileStream(logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                txt = reader.ReadToEnd();
            Assert.Contains("WARN shown " + marker, txt);
            Assert.DoesNotContain("hidden " + marker, txt);
        }
        finally
        {
            LOG.minLogLevel = level;
        }
    }

    [Fact]
    public void ErrorAnswerGivesCodeAndDescription()
    {
        string? description = null;
        // For a known code the description comes from the code itself and replaces the '?' given
        // in DESC.
        Assert.Equal(620, FiscalCommon.GetErrCodeXml("<ERROR No='620' DESC='?'/>", ref description));
        Assert.Equal("Маркировка не разрешена", description);
        // An unknown code still returns its number, but the description is set back to null.
        Assert.Equal(777, FiscalCommon.GetErrCodeXml("<ERROR No='777'/>", ref description));
        Assert.Null(description);
        // An answer that is not an ERROR yields 0.
        Assert.Equal(0, FiscalCommon.GetErrCodeXml("<OK/>", ref description));
    }

    [Fact]
    public void ReplaceFiscalMacMovesOnlyAPresentEntry()
    {
        var mac2Item = new Dictionary<string, string> { ["30-00-08-AA-00-01"] = "item" };
        // The old MAC is not a key here, so the call returns false and leaves the dictionary as it
        // was.
        Assert.False(FiscalCommon.ReplaceFiscalMAC("30-00-08-AA-00-09", "30-00-08-AA-00-02", mac2Item));
        Assert.Equal(["30-00-08-AA-00-01"], mac2Item.Keys);
        // When the old key is present, its value moves under the new key and the old key is
        // removed.
        Assert.True(FiscalCommon.ReplaceFiscalMAC("30-00-08-AA-00-01", "30-00-08-AA-00-02", mac2Item));
        Assert.Equal(KeyValuePair.Create("30-00-08-AA-00-02", "item"), Assert.Single(mac2Item));
    }

    [Fact]
    public void Crc32OfKnownBlock()
    {
        // The "xx" and "yy" padding makes offset 2 and count 9 select exactly the nine digits;
        // 0xCBF43926 is the standard CRC-32 check value for "123456789".
        byte[] data = Encoding.ASCII.GetBytes("xx123456789yy");
        Assert.Equal(0xCBF43926u, new Crc32Calculator().CalcCrc(data, 2, 9));
    }
}
