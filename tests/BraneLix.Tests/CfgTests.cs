/*
 * Checks that adding a found register and validating the configuration change it as expected, and
 * that Compare tells a changed copy from an equal one.
 */
using selteVan;
using Xunit;

namespace BraneLix.Tests;

public class CfgTests
{
    /// <summary>
    /// Every connection check fails, so updateCfg sees nothing answering on any port.
    /// </summary>
    class NothingListens : ISolrerexConnect
    {
        public bool checkSocketConnect(string host_, int port_) => false;
    }

    [Fact]
    public void FoundRegisterIsAddedAndTheConfigurationDiffers()
    {
        var cfg = new BraneLixCfg { fiscals = [new SocketPort2Fiscal(32040, "30-00-08-AA-00-01")] };
        var newCfg = BraneLixCfg.Clone(cfg);
        Assert.True(newCfg.updateCfg("30-00-08-AA-00-02", "/dev/ttyUSB1", new NothingListens()));
        Assert.Equal(["30-00-08-AA-00-01", "30-00-08-AA-00-02"], newCfg.fiscals.Select(f => f.FiscalMac));
        // The added register gets 32041, the port after the first register's 32040.
        Assert.Equal(32041, newCfg.fiscals[1].SocketPort);
        // The port list stays empty, so the first register is still searched on every port.
        Assert.Empty(newCfg.fiscalComPorts.names);
        Assert.NotEqual(0, BraneLixCfg.Compare(cfg, newCfg));
        Assert.Equal(0, BraneLixCfg.Compare(newCfg, BraneLixCfg.Clone(newCfg)));
    }

    [Fact]
    public void ValidateCfgDerivesPiotPortAndDropsDuplicates()
    {
        var cfg = new BraneLixCfg
        {
            fiscals = [new SocketPort2Fiscal(60008, "A"), new SocketPort2Fiscal(60009, "A"), new SocketPort2Fiscal(32041, 45000, "B")]
        };
        // The second "A" is dropped and the missing PIOT port filled in, so validateCfg reports a
        // change; a second run finds nothing left to change.
        Assert.True(cfg.validateCfg());
        Assert.Equal(2, cfg.fiscals.Length);
        Assert.Equal(50008, cfg.fiscals[0].PiotPort);
        Assert.Equal(45000, cfg.fiscals[1].PiotPort);
        Assert.False(cfg.validateCfg());
    }
}
