using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using ExchangeStandIn;
using MonadTasks;
using Xunit;

namespace Backend.Tests;

public class AutoDiscoveryTests
{
    private const int InvalidParam = 87;

    private static (ExchangeAutoDiscovery, RecordingTrace) Discovery(string user)
    {
        RecordingTrace trace = new();
        ExchangeAutoDiscovery discovery = new();
        Assert.Equal(0, discovery.SetTraceObject(trace));
        Assert.Equal(0, discovery.AutoDiscoveryInit("contoso.local", user, "P@ss"));
        return (discovery, trace);
    }

    // runs the call in a fresh working directory holding AutoDiscovery.xml when a URL is given
    private static int Setting(ExchangeAutoDiscovery discovery, string url, out CExchangeDiscoveryInfo info)
    {
        string cwd = Directory.GetCurrentDirectory();
        DirectoryInfo dir = Directory.CreateTempSubdirectory();
        info = new CExchangeDiscoveryInfo();
        try
        {
            Directory.SetCurrentDirectory(dir.FullName);
            if (url != null)
            {
                File.WriteAllText("AutoDiscovery.xml", $"<AutoDiscovery><AutoDiscoverServicelUri>{url}</AutoDiscoverServicelUri></AutoDiscovery>");
            }
            return discovery.GetExchangeServerSetting("", ref info);
        }
        finally
        {
            Directory.SetCurrentDirectory(cwd);
            dir.Delete(true);
        }
    }

    [Fact]
    public void InitFindsTheMailAddressInTheDirectoryAndTracesAUserWithout()
    {
        using StandInOrg org = new();
        Discovery("alice");

        RecordingTrace trace = new();
        ExchangeAutoDiscovery discovery = new();
        discovery.SetTraceObject(trace);
        Assert.Equal(InvalidParam, discovery.AutoDiscoveryInit("contoso.local", "backupop", "P@ss"));
        Assert.Contains(trace.Lines, l => l.Contains("Could not find EmailAdress for user %s backupop"));
    }

    [Fact]
    public void SettingFromTheServiceInAutoDiscoveryXmlFillsTheInfo()
    {
        using StandInOrg org = new(o => o["Users"].AsArray().Add(JsonNode.Parse(
            "{ \"SamAccountName\": \"dave\", \"WindowsEmailAddress\": \"dave@contoso.local\" }")));
        TcpListener probe = new(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        HttpListener service = AutodiscoverService.Start(port);
        string url = $"http://127.0.0.1:{port}/autodiscover/autodiscover.xml";
        try
        {
            (ExchangeAutoDiscovery alice, _) = Discovery("alice");
            Assert.Equal(0, Setting(alice, url, out CExchangeDiscoveryInfo info));
            Assert.Equal(("Alice Archer", "5f1c2a4e-7d0b-4a41-9f0e-1a2b3c4d5e01@contoso.local", "mail.contoso.local"), (info.sDisplayName, info.sMailBoxGuid, info.RpcProxyServerName));
            Assert.Equal((2L, 10L, 1L | 2L | 0x10L), (info.RpcProxyAuthFlags, info.RpcAuthFlags, info.RpcProxyServerFlags));
            alice.AutoDiscoveryDispose();

            (ExchangeAutoDiscovery carol, _) = Discovery("carol");
            Assert.Equal(0, Setting(carol, url, out info));
            Assert.Equal((1L, 9L, 1L), (info.RpcProxyAuthFlags, info.RpcAuthFlags, info.RpcProxyServerFlags));

            // a mailbox the service does not hold: an error answer, so no settings
            (ExchangeAutoDiscovery dave, RecordingTrace trace) = Discovery("dave");
            Assert.Equal(InvalidParam, Setting(dave, url, out info));
            Assert.Contains(trace.Lines, l => l.Contains("discovery did not return any data"));
        }
        finally
        {
            service.Stop();
        }
    }

    [Fact]
    public void WithoutAutoDiscoveryXmlInit2FailsThenTheDomainUrlsGiveNoSettings()
    {
        using StandInOrg org = new();
        (ExchangeAutoDiscovery discovery, RecordingTrace trace) = Discovery("alice");

        Assert.Equal(InvalidParam, Setting(discovery, null, out _));

        Assert.Contains(trace.Lines, l => l.Contains("powershell Init2 returns"));
        Assert.Equal(3, trace.Lines.Count(l => l.Contains("contoso.local/autodiscover/autodiscover.xml failed")));
        Assert.Contains(trace.Lines, l => l.Contains("discovery did not return any data"));
    }
}
