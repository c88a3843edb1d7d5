using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NetFwTypeLib;
using Xunit;

namespace EasyFirewall.Tests
{
    public class FirewallRuleManagerTests : TestSupport
    {
        private const string App = "/opt/apps/client.exe";
        /// <summary>
        /// Same file name as App in another folder, so both programs get the same rule-name prefix.
        /// </summary>
        private const string SameNamedApp = "/opt/other/client.exe";
        /// <summary>
        /// The exact designer text of textBoxPorts, which the manager has to read as no ports.
        /// </summary>
        private const string PortsHint = "可以不填写,如填写请用半角逗号隔开,例:80,443,500-700";
        private const NET_FW_RULE_DIRECTION_ In = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
        private const NET_FW_RULE_DIRECTION_ Both = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_MAX;
        private const NET_FW_ACTION_ Block = NET_FW_ACTION_.NET_FW_ACTION_BLOCK;
        private const NET_FW_ACTION_ Allow = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;

        private readonly FirewallRuleManager manager;

        public FirewallRuleManagerTests()
        {
            // A limit of two means three IPv4 addresses split into the groups IPv4_1 and IPv4_2.
            manager = new FirewallRuleManager(Policy, 2, Log.Add);
        }

        private static HashSet<string> Ips(params string[] ips) => new HashSet<string>(ips);

        [Fact]
        public void BlackListSplitsByFamilyAndLimit_AndApplyingAgainReplacesOnlyThatProgramsRules()
        {
            // This rule belongs to another program and has to survive the later applies for App.
            manager.UpdateRules(Ips("9.9.9.9"), "/opt/apps/other.exe", In, "TCP", "443", Block);

            // The three IPv4 addresses give two groups, the IPv6 address one, and "not-an-ip"
            // none; "全部" with ports gives TCP and UDP rules, and both directions add _OUT twins,
            // so 3 × 2 × 2 = 12 names.
            manager.UpdateRules(Ips("1.1.1.1", "2.2.2.2", "3.3.3.3", "2001:db8::1", "not-an-ip"), App, Both, "全部", "80, 500-700", Block);

            var names = new List<string>();
            foreach (var group in new[] { "IPv4_1", "IPv4_2", "IPv6" })
                foreach (var protocol in new[] { "TCP", "UDP" })
                    names.AddRange(new[] { $"EasyFirewall_client_{group}_{protocol}", $"EasyFirewall_client_{group}_{protocol}_OUT" });
            Assert.Equal(names.OrderBy(name => name), RuleNames(App));

            var tcpIn = Rule("EasyFirewall_client_IPv4_1_TCP");
            Assert.Equal((In, Block, 6, "80, 500-700"), (tcpIn.Direction, tcpIn.Action, tcpIn.Protocol, tcpIn.RemotePorts));
            Assert.Equal(NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_OUT, Rule("EasyFirewall_client_IPv4_1_TCP_OUT").Direction);
            Assert.Equal(17, Rule("EasyFirewall_client_IPv4_2_UDP").Protocol);
            // Which addresses land in which group is not fixed, so the sorted union of both groups
            // is checked.
            Assert.Equal(new[] { "1.1.1.1", "2.2.2.2", "3.3.3.3" },
                new[] { "IPv4_1", "IPv4_2" }.SelectMany(group => Rule($"EasyFirewall_client_{group}_TCP").RemoteAddresses.Split(',')).OrderBy(ip => ip));
            Assert.Equal("2001:db8::1", Rule("EasyFirewall_client_IPv6_UDP_OUT").RemoteAddresses);

            // The ports box's hint counts as no ports.
            manager.UpdateRules(Ips("4.4.4.4"), App, In, "UDP", PortsHint, Allow);

            // One group, one protocol and inbound only give a single rule with no index, protocol
            // or _OUT suffix, and it replaces all twelve earlier rules.
            Assert.Equal(new[] { "EasyFirewall_client_IPv4" }, RuleNames(App));
            var rule = Rule("EasyFirewall_client_IPv4");
            Assert.Equal((Allow, 17, null, "4.4.4.4"), (rule.Action, rule.Protocol, rule.RemotePorts, rule.RemoteAddresses));
            Assert.Equal(new[] { "EasyFirewall_other_IPv4" }, RuleNames("/opt/apps/other.exe"));
        }

        [Fact]
        public void ApplyingAgain_KeepsTheRulesOfASameNamedProgramInAnotherFolder()
        {
            // The rule is the same for both paths, so only the application path can tell the two
            // programs apart when rules are removed.
            manager.UpdateRules(Ips("9.9.9.9"), SameNamedApp, In, "TCP", "", Block);
            manager.UpdateRules(Ips("1.1.1.1"), App, In, "TCP", "", Block);

            manager.UpdateRules(Ips("2.2.2.2"), App, In, "TCP", "", Block);

            Assert.Equal(new[] { (SameNamedApp, "9.9.9.9"), (App, "2.2.2.2") },
                Rules.Select(rule => (rule.ApplicationName, rule.RemoteAddresses)));
        }

        [Fact]
        public void AllProtocolsWithoutPorts_GivesOneAnyProtocolRule()
        {
            manager.UpdateRules(Ips("1.1.1.1"), App, In, "全部", "", Block);

            var rule = Rule("EasyFirewall_client_IPv4");
            // "全部" without ports gives protocol 256 and no per-protocol split.
            Assert.Equal((256, null), (rule.Protocol, rule.RemotePorts));
        }

        [Theory]
        [InlineData("80-70")]
        [InlineData("65536")]
        public void BadPorts_ThrowTheCodesOwnError(string ports)
        {
            // "80-70" is a reversed range and "65536" is above the highest port; both must throw
            // the same message and log a failure.
            var error = Assert.Throws<Exception>(() => manager.UpdateRules(Ips("1.1.1.1"), App, In, "TCP", ports, Block));

            Assert.Equal("端口格式无效，请使用正确的格式，例如：80,443,500-700", error.Message);
            Assert.Contains(Log, line => line.StartsWith("更新规则失败"));
        }

        private void ApplyWithTrackers(bool isWhitelist, bool enableDns, string processPath = App)
        {
            var trackerManager = new TrackerManager(null);
            File.WriteAllLines(DnsFile, new[] { "10.0.0.53", "", "# not an address" });
            File.WriteAllLines(DomainFile, new[] { "tracker.test|http|6969|10.1.1.1,2001:db8::2" });

            manager.UpdateRules(Ips("5.5.5.5"), processPath, Both, "TCP", "", isWhitelist ? Allow : Block);
            manager.CreateTrackerRules(processPath, trackerManager.GetTrackers(), isWhitelist, enableDns, Both);
        }

        [Fact]
        public void WhiteListWithDnsChannel_AllowsTrackerAndDnsAddresses()
        {
            ApplyWithTrackers(true, true);

            Assert.Contains("EasyFirewall_client_IPv4", RuleNames(App));
            // Tracker rules are named _Tracker_In and _Tracker_Out, not with the _OUT suffix of
            // ordinary rules.
            foreach (var (name, direction) in new[] { ("EasyFirewall_client_Tracker_In", In), ("EasyFirewall_client_Tracker_Out", NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_OUT) })
            {
                var rule = Rule(name);
                Assert.Equal((direction, Allow, 256), (rule.Direction, rule.Action, rule.Protocol));
                // One rule holds the DNS address and both tracker addresses, IPv4 and IPv6
                // together.
                Assert.Equal(new[] { "10.0.0.53", "10.1.1.1", "2001:db8::2" }, rule.RemoteAddresses.Split(',').OrderBy(ip => ip));
            }
        }

        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void BlackListOrChannelOff_GivesNoTrackerRules(bool isWhitelist, bool enableDns)
        {
            ApplyWithTrackers(isWhitelist, enableDns);

            // Tracker rules appear only for a whitelist with the DNS channel on.
            Assert.DoesNotContain(RuleNames(App), name => name.Contains("_Tracker"));
        }

        [Fact]
        public void DeleteTrackerRules_RemovesOnlyThatProgramsTrackerRules()
        {
            ApplyWithTrackers(true, true);
            ApplyWithTrackers(true, true, SameNamedApp);

            manager.DeleteTrackerRules(App);

            Assert.Equal(new[] { "EasyFirewall_client_IPv4", "EasyFirewall_client_IPv4_OUT" }, RuleNames(App));
            // The other program keeps its two ordinary rules and its two tracker rules.
            Assert.Equal(4, RuleNames(SameNamedApp).Count);
        }

        [Fact]
        public void UpdateMaxIpsPerRule_SplitsLaterRulesByTheNewNumber()
        {
            // With a limit of three, the three addresses fit in one rule, so the name has no group
            // index.
            manager.UpdateMaxIpsPerRule(3);
            manager.UpdateRules(Ips("1.1.1.1", "2.2.2.2", "3.3.3.3"), App, In, "TCP", "", Block);

            Assert.Equal(new[] { "EasyFirewall_client_IPv4" }, RuleNames(App));
            Assert.Equal(3, Rule("EasyFirewall_client_IPv4").RemoteAddresses.Split(',').Length);
        }

        [Fact]
        public void DeleteAllRulesForAllProcesses_LeavesRulesOfOtherNames()
        {
            manager.UpdateRules(Ips("1.1.1.1"), App, In, "TCP", "", Block);
            manager.UpdateRules(Ips("2.2.2.2"), "/opt/apps/other.exe", Both, "UDP", "", Block);
            Policy.Rules.Add(new NetFwRule { Name = "Remote Desktop", ApplicationName = App });

            manager.DeleteAllRulesForAllProcesses();

            Assert.Equal(new[] { "Remote Desktop" }, Rules.Select(rule => rule.Name));
            // The count is 3: one inbound TCP rule for App and an inbound and an _OUT rule for the
            // other program; the "Remote Desktop" rule is not counted.
            Assert.Contains("已删除所有规则，共 3 条", Log);
        }
    }
}
