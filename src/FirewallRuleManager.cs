/*
 * Maintains Windows Firewall rules for one program at a time through the COM firewall policy,
 * giving every rule it creates a name that starts with "EasyFirewall_" so the rules can be found
 * again. UpdateRules clears the program's tagged rules, splits the addresses into IPv4 and IPv6
 * batches of at most _maxIpsPerRule, and passes each batch through CreateNewRule and
 * CreateProtocolSpecificRule to SetupRuleProperties. In whitelist mode, CreateTrackerRules first
 * runs DeleteTrackerRules. It then gathers tracker addresses plus addresses read from an
 * IPData/DNS.txt file and adds allow rules through CreateFirewallRule. Progress and failures go to
 * an optional log callback, and most public paths rethrow after logging.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using NetFwTypeLib;

namespace EasyFirewall
{
    /// <summary>
    /// Holds no rule state of its own; every lookup walks the live policy's rule collection, so
    /// rules added or removed elsewhere are seen on the next call.
    /// </summary>
    public class FirewallRuleManager
    {
        /// <summary>
        /// Live firewall policy object; Rules.Add and Rules.Remove on it take effect in the system
        /// firewall immediately.
        /// </summary>
        private readonly INetFwPolicy2 _firewallPolicy;
        /// <summary>
        /// Batch size used by every splitting loop. The loops advance by this value, so it has to
        /// be positive for them to move forward.
        /// </summary>
        private int _maxIpsPerRule;
        /// <summary>
        /// May be null; every call goes through ?.Invoke, so logging is skipped in that case.
        /// </summary>
        private readonly Action<string> _logAction;

        /// <summary>
        /// Stores the three dependencies as given; nothing is validated or contacted until a method
        /// runs.
        /// </summary>
        public FirewallRuleManager(INetFwPolicy2 firewallPolicy, int maxIpsPerRule, Action<string> logAction)
        {
            _firewallPolicy = firewallPolicy;
            _maxIpsPerRule = maxIpsPerRule;
            _logAction = logAction;
        }

        /// <summary>
        /// skipInboundBlock is not read. Example with _maxIpsPerRule = 3 and seven IPv4 addresses:
        /// batches of 3, 3 and 1 become EasyFirewall_app_IPv4_1, _IPv4_2 and _IPv4_3, and five
        /// addresses or fewer would give the plain name EasyFirewall_app_IPv4.
        /// </summary>
        public void UpdateRules(HashSet<string> ipList, string processPath, NET_FW_RULE_DIRECTION_ direction, string protocol, string ports, NET_FW_ACTION_ action, bool skipInboundBlock = false)
        {
            try
            {
                // 首先删除该程序的所有旧规则
                DeleteRules(processPath);

                // 处理IP列表
                var ipv4List = ipList.Where(ip => IsIPv4Address(ip)).ToList();
                var ipv6List = ipList.Where(ip => IsIPv6Address(ip)).ToList();

                // 创建IPv4防火墙规则
                if (ipv4List.Any())
                {
                    // Skip and Take over the list restart from the front on each pass, giving
                    // consecutive slices of at most _maxIpsPerRule items.
                    for (int i = 0; i < ipv4List.Count; i += _maxIpsPerRule)
                    {
                        var batchIps = ipv4List.Skip(i).Take(_maxIpsPerRule).ToList();
                        // The numeric suffix is added only when more than one batch exists, so a
                        // single batch keeps the shorter name.
                        string ruleNameSuffix = ipv4List.Count <= _maxIpsPerRule ? "" : $"_{(i / _maxIpsPerRule) + 1}";
                        // Only the file name is used, so two programs with the same file name in
                        // different folders produce identical rule names. Deletion therefore also
                        // compares ApplicationName.
                        string ruleName = "EasyFirewall_" + Path.GetFileNameWithoutExtension(processPath) + "_IPv4" + ruleNameSuffix;
                        
                        CreateNewRule(ruleName, batchIps, processPath, direction, protocol, ports, action);
                    }
                }

                // 创建IPv6防火墙规则
                if (ipv6List.Any())
                {
                    // Same batching as for IPv4, kept in a separate loop so IPv4 and IPv6
                    // addresses never share a rule.
                    for (int i = 0; i < ipv6List.Count; i += _maxIpsPerRule)
                    {
                        var batchIps = ipv6List.Skip(i).Take(_maxIpsPerRule).ToList();
                        string ruleNameSuffix = ipv6List.Count <= _maxIpsPerRule ? "" : $"_{(i / _maxIpsPerRule) + 1}";
                        string ruleName = "EasyFirewall_" + Path.GetFileNameWithoutExtension(processPath) + "_IPv6" + ruleNameSuffix;
                        
                        CreateNewRule(ruleName, batchIps, processPath, direction, protocol, ports, action);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged here and rethrown, so rules already added before the
                // failure stay in place.
                _logAction?.Invoke($"更新规则失败: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Selects rules by exact ApplicationName plus the bare prefix, so it also removes the
        /// Tracker rules for the same program. Calling UpdateRules after CreateTrackerRules
        /// therefore discards them.
        /// </summary>
        private void DeleteRules(string processPath)
        {
            try
            {
                // 获取所有规则
                var rules = _firewallPolicy.Rules;
                // The list is filled during enumeration and acted on afterwards, as the comment
                // below explains.
                var rulesToDelete = new List<INetFwRule>();

                // 收集需要删除的规则
                foreach (INetFwRule rule in rules)
                {
                    // 检查是否是我们创建的规则
                    if (rule.ApplicationName == processPath && rule.Name.StartsWith("EasyFirewall_"))
                    {
                        rulesToDelete.Add(rule);
                    }
                }

                // 删除规则
                int deletedCount = rulesToDelete.Count;
                foreach (var rule in rulesToDelete)
                {
                    // Rules are gathered first and removed afterwards, so the rules collection is
                    // not changed while it is being enumerated. Remove works by name, and programs
                    // with the same file name share rule names, so each rule first gets a name of
                    // its own.
                    rule.Name = Guid.NewGuid().ToString();
                    _firewallPolicy.Rules.Remove(rule.Name);
                }

                // 只在删除了规则后打印日志
                if (deletedCount > 0)
                {
                    // Logged only when something was found, so a first-time update produces no
                    // deletion message.
                    _logAction?.Invoke($"已删除 {processPath} 的 {deletedCount} 条规则");
                }
            }
            catch (Exception ex)
            {
                // Because the exception is rethrown, UpdateRules stops before creating any new
                // rules if deletion fails.
                _logAction?.Invoke($"删除规则失败: {ex.Message}");
                throw;
            }
        }

        private bool IsIPv4Address(string ip)
        {
            return Regex.IsMatch(ip, @"^(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$");
        }

        private bool IsIPv6Address(string ip)
        {
            // Anything the IPv4 pattern accepts is excluded first, which keeps the two lists
            // disjoint even for forms IPAddress would also parse.
            if (IsIPv4Address(ip)) return false;
            return IPAddress.TryParse(ip, out var addr) && addr.AddressFamily == AddressFamily.InterNetworkV6;
        }

        /// <summary>
        /// Applies the same batching again. When called from UpdateRules each list already fits one
        /// batch, so the loop runs once and keeps ruleName unchanged.
        /// </summary>
        private void CreateNewRule(string ruleName, List<string> ipList, string processPath, 
            NET_FW_RULE_DIRECTION_ direction, string protocol, string ports, NET_FW_ACTION_ action)
        {
            // Any failure is logged with the rule name and rethrown to the caller.
            try
            {
                // 检查是否需要端口信息
                bool needsPorts = !string.IsNullOrWhiteSpace(ports) && 
                                  ports != "可以不填写,如填写请用半角逗号隔开,例:80,443,500-700";

                // 确保不超过最大IP数量
                for (int i = 0; i < ipList.Count; i += _maxIpsPerRule)
                {
                    // Batches here are sliced the same way as in UpdateRules.
                    var batchIps = ipList.Skip(i).Take(_maxIpsPerRule).ToList();
                    // Example: a 7-address list with a limit of 3 would give ruleName_1,
                    // ruleName_2 and ruleName_3.
                    var adjustedRuleName = ipList.Count <= _maxIpsPerRule ? ruleName : $"{ruleName}_{(i / _maxIpsPerRule) + 1}";

                    // With all protocols selected and ports given, TCP and UDP rules are made
                    // separately. Example: EasyFirewall_app_IPv4 with ports "80,443" becomes
                    // EasyFirewall_app_IPv4_TCP and EasyFirewall_app_IPv4_UDP.
                    if (protocol == "全部")
                    {
                        // 如果是全部协议，但指定了端口，需要分别为TCP和UDP创建规则
                        if (needsPorts)
                        {
                            CreateProtocolSpecificRule(adjustedRuleName + "_TCP", batchIps, processPath, direction, "TCP", ports, action);
                            CreateProtocolSpecificRule(adjustedRuleName + "_UDP", batchIps, processPath, direction, "UDP", ports, action);
                        }
                        else
                        {
                            // 全部协议且没有端口限制
                            CreateProtocolSpecificRule(adjustedRuleName, batchIps, processPath, direction, "全部", null, action);
                        }
                    }
                    else
                    {
                        // 指定了特定协议(TCP或UDP)
                        CreateProtocolSpecificRule(adjustedRuleName, batchIps, processPath, direction, protocol, ports, action);
                    }

                    // Logged once per batch even when the batch produced two or four firewall
                    // rules.
                    _logAction?.Invoke($"已创建规则组 {adjustedRuleName}，包含 {batchIps.Count} 个IP地址");
                }
            }
            catch (Exception ex)
            {
                _logAction?.Invoke($"创建规则失败 {ruleName}: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Treats NET_FW_RULE_DIR_MAX as both directions: it adds an inbound rule under ruleName
        /// and an outbound rule under ruleName + "_OUT", with identical settings apart from
        /// direction and description.
        /// </summary>
        private void CreateProtocolSpecificRule(string ruleName, List<string> ipList, string processPath, 
            NET_FW_RULE_DIRECTION_ direction, string protocol, string ports, NET_FW_ACTION_ action)
        {
            // Both rules use the same address and port settings, so a port error from
            // SetupRuleProperties on the inbound rule stops the method before the outbound rule is
            // added.
            if (direction == NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_MAX)
            {
                // 双向规则：创建入站和出站两条规则
                var inboundRule = (INetFwRule2)Microsoft.VisualBasic.Interaction.CreateObject("HNetCfg.FWRule");
                inboundRule.Name = ruleName;
                inboundRule.Description = "EasyFirewall创建的规则";
                inboundRule.ApplicationName = processPath;
                inboundRule.Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
                SetupRuleProperties(inboundRule, string.Join(",", ipList), ports, protocol, action);
                // Each rule is added right after its properties are set, so an exception on the
                // outbound rule leaves the inbound one installed.
                _firewallPolicy.Rules.Add(inboundRule);

                var outboundRule = (INetFwRule2)Microsoft.VisualBasic.Interaction.CreateObject("HNetCfg.FWRule");
                outboundRule.Name = ruleName + "_OUT";
                outboundRule.Description = "EasyFirewall创建的规则(出站)";
                outboundRule.ApplicationName = processPath;
                outboundRule.Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_OUT;
                SetupRuleProperties(outboundRule, string.Join(",", ipList), ports, protocol, action);
                _firewallPolicy.Rules.Add(outboundRule);
            }
            else
            {
                // 单向规则：只创建一条规则
                var rule = (INetFwRule2)Microsoft.VisualBasic.Interaction.CreateObject("HNetCfg.FWRule");
                rule.Name = ruleName;
                rule.Description = "EasyFirewall创建的规则";
                rule.ApplicationName = processPath;
                rule.Direction = direction;
                // Any other direction value is passed through unchanged as the single rule's
                // direction.
                SetupRuleProperties(rule, string.Join(",", ipList), ports, protocol, action);
                _firewallPolicy.Rules.Add(rule);
            }
        }

        /// <summary>
        /// An empty address string becomes "*", meaning any remote address. Ports are applied only
        /// for a specific protocol, and text equal to the input hint is ignored, as is blank text.
        /// </summary>
        private void SetupRuleProperties(INetFwRule2 rule, string remoteAddresses, string remotePorts, 
            string protocol, NET_FW_ACTION_ action)
        {
            rule.Enabled = true;
            rule.InterfaceTypes = "All";
            rule.Action = action;
            rule.RemoteAddresses = !string.IsNullOrWhiteSpace(remoteAddresses) ? remoteAddresses : "*";
            
            // 设置协议
            rule.Protocol = GetProtocolNumber(protocol);

            // 只在指定了具体协议(TCP或UDP)且不是默认提示文本时设置端口
            if (protocol != "全部" && !string.IsNullOrWhiteSpace(remotePorts) && 
                remotePorts != "可以不填写,如填写请用半角逗号隔开,例:80,443,500-700")
            {
                // Malformed port text throws instead of being skipped, so the whole update fails
                // rather than creating a rule without the port limit.
                if (IsValidPorts(remotePorts))
                {
                    rule.RemotePorts = remotePorts;
                }
                else
                {
                    throw new Exception("端口格式无效，请使用正确的格式，例如：80,443,500-700");
                }
            }
        }

        /// <summary>
        /// Accepts a comma-separated list of single ports or low-high ranges, each parsed as an
        /// unsigned 16-bit value. Example: "80, 443,500-700" passes, while "700-500", "1-2-3",
        /// "70000" and a trailing comma fail.
        /// </summary>
        private bool IsValidPorts(string ports)
        {
            if (string.IsNullOrWhiteSpace(ports)) return true;
            
            var portGroups = ports.Split(',');
            foreach (var portGroup in portGroups)
            {
                var portRange = portGroup.Trim();
                // Any entry containing a dash is treated as a range, so a negative number like
                // "-5" splits into an empty start part and is rejected.
                if (portRange.Contains("-"))
                {
                    var rangeParts = portRange.Split('-');
                    if (rangeParts.Length != 2 || 
                        !ushort.TryParse(rangeParts[0], out var start) || 
                        !ushort.TryParse(rangeParts[1], out var end) ||
                        start > end)
                    {
                        return false;
                    }
                }
                else
                {
                    if (!ushort.TryParse(portRange, out _))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private int GetProtocolNumber(string protocol)
        {
            // Matching is case-insensitive for TCP (6) and UDP (17). The all-protocols label and
            // any unrecognised text both map to 256, the firewall API's any-protocol value.
            return protocol.ToUpper() switch
            {
                "TCP" => 6,
                "UDP" => 17,
                "全部" => 256,
                _ => 256
            };
        }

        /// <summary>
        /// Reads one address per line from IPData/DNS.txt under the application folder. Lines are
        /// not trimmed or validated here; the caller filters them.
        /// </summary>
        private List<string> GetSystemDnsServers()
        {
            var dnsServers = new HashSet<string>();

            try
            {
                // 从DNS文件读取
                string dnsFilePath = Path.Combine(System.Windows.Forms.Application.StartupPath, "IPData", "DNS.txt");
                if (File.Exists(dnsFilePath))
                {
                    // The set removes exact duplicate lines, so the logged count is distinct
                    // lines, including any blank or invalid ones.
                    dnsServers.UnionWith(File.ReadAllLines(dnsFilePath));
                    _logAction?.Invoke($"已从文件加载 {dnsServers.Count} 个DNS服务器地址");
                }
                else
                {
                    _logAction?.Invoke("DNS服务器地址文件不存在");
                }

                // A missing file returns an empty list rather than failing.
                return dnsServers.ToList();
            }
            catch (Exception ex)
            {
                _logAction?.Invoke($"读取DNS服务器地址失败: {ex.Message}");
                // Read errors are logged and swallowed, so the caller continues with whatever was
                // collected before the error.
                return dnsServers.ToList();
            }
        }

        /// <summary>
        /// Returns early, leaving any existing Tracker rules untouched, when DNS is disabled, the
        /// tracker list is empty, or blacklist mode is chosen; only the whitelist path deletes and
        /// rebuilds them.
        /// </summary>
        public void CreateTrackerRules(string processPath, List<TrackerManager.TrackerInfo> trackers, bool isWhitelist, bool enableDns, 
            NET_FW_RULE_DIRECTION_ direction)
        {
            try
            {
                // 如果未启用DNS查询通道，直接返回不做处理
                if (!enableDns)
                {
                    _logAction?.Invoke("未启用DNS查询通道，跳过创建规则");
                    return;
                }

                // 检查trackers是否为null或为空
                if (trackers == null || trackers.Count == 0)
                {
                    _logAction?.Invoke("没有可用的Tracker地址");
                    return;
                }

                if (isWhitelist)
                {
                    // 先删除该程序的所有Tracker相关规则
                    DeleteTrackerRules(processPath);

                    // 收集所有Tracker的IP和端口
                    var allIps = new HashSet<string>();
                    // Ports 53, 80 and 443 are always in the set, and tracker ports are merged in.
                    var allPorts = new HashSet<int> { 53, 80, 443 };

                    // 添加系统DNS服务器
                    var dnsServers = GetSystemDnsServers();
                    foreach (var dnsServer in dnsServers)
                    {
                        if (IsValidIpAddress(dnsServer))
                        {
                            allIps.Add(dnsServer);
                        }
                    }

                    foreach (var tracker in trackers)
                    {
                        if (tracker.IpAddresses != null)
                        {
                            // A tracker with null addresses or ports is skipped instead of failing
                            // the whole run.
                            allIps.UnionWith(tracker.IpAddresses.Where(IsValidIpAddress));
                        }
                        if (tracker.Ports != null)
                        {
                            allPorts.UnionWith(tracker.Ports);
                        }
                    }

                    // 如果没有有效的IP地址，直接返回
                    if (!allIps.Any())
                    {
                        _logAction?.Invoke("没有找到有效的IP地址，跳过创建规则");
                        // This return happens after DeleteTrackerRules, so the program is left
                        // with no Tracker rules at all.
                        return;
                    }

                    // 将IP和端口列表转换为规则
                    try
                    {
                        var ipList = allIps.Where(ip => !string.IsNullOrWhiteSpace(ip)).Select(ip => ip.Trim()).Distinct().ToList();
                        var portList = allPorts.ToList();

                        _logAction?.Invoke($"正在添加 {ipList.Count} 个Tracker和DNS服务器IP地址到防火墙规则");
                        
                        // 创建规则
                        CreateFirewallRule(processPath, ipList, portList, "All", direction);
                    }
                    catch (Exception ex)
                    {
                        _logAction?.Invoke($"创建规则失败: {ex.Message}");
                        // The failure is rethrown into the outer catch, which logs a second
                        // message before rethrowing again.
                        throw;
                    }
                }
                else
                {
                    // 黑名单模式下不处理Tracker规则
                    _logAction?.Invoke("黑名单模式下不需要创建Tracker规则");
                }
            }
            catch (Exception ex)
            {
                _logAction?.Invoke($"创建Tracker规则失败: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Accepts both IPv4 and IPv6 text after trimming; blank or null input is rejected before
        /// parsing.
        /// </summary>
        private bool IsValidIpAddress(string ipAddress)
        {
            if (string.IsNullOrWhiteSpace(ipAddress)) return false;
            return IPAddress.TryParse(ipAddress.Trim(), out _);
        }

        private void CreateDirectionalRule(string processPath, string ruleSuffix, string description, 
            int protocol, string ports, string addresses, NET_FW_RULE_DIRECTION_ direction)
        {
            // Creates the firewall rule COM object from its ProgID, the same object the other
            // methods obtain through Interaction.CreateObject.
            var rule = (INetFwRule2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));

            string directionSuffix = direction == NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_OUT ? "Out" : "In";

            rule.Name = $"EasyFirewall_{Path.GetFileNameWithoutExtension(processPath)}_{ruleSuffix}_{directionSuffix}";
            rule.Description = description;
            rule.ApplicationName = processPath;
            rule.Protocol = protocol;
            rule.RemotePorts = ports;
            rule.RemoteAddresses = addresses;
            rule.Direction = direction;
            rule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
            rule.Enabled = true;

            _firewallPolicy.Rules.Add(rule);
        }

        /// <summary>
        /// The name filter includes the file name and "_Tracker", so the program's ordinary address
        /// rules are kept.
        /// </summary>
        public void DeleteTrackerRules(string processPath)
        {
            try
            {
                var rulesToDelete = new List<INetFwRule>();
                foreach (INetFwRule rule in _firewallPolicy.Rules)
                {
                    // The name prefix uses the file name without its folder, so programs with the
                    // same file name share it. The ApplicationName comparison keeps them apart, and
                    // each rule gets a name of its own before Remove, which works by name.
                    if (rule.ApplicationName == processPath && rule.Name.StartsWith("EasyFirewall_" + Path.GetFileNameWithoutExtension(processPath) + "_Tracker"))
                    {
                        rulesToDelete.Add(rule);
                    }
                }

                foreach (var rule in rulesToDelete)
                {
                    rule.Name = Guid.NewGuid().ToString();
                    // Renaming before Remove makes the name unique, so removal by name hits only
                    // this rule.
                    _firewallPolicy.Rules.Remove(rule.Name);
                }

                if (rulesToDelete.Count > 0)
                {
                    _logAction?.Invoke($"已删除 {rulesToDelete.Count} 条Tracker相关规则");
                }
            }
            catch (Exception ex)
            {
                _logAction?.Invoke($"删除Tracker规则失败: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Direction In gives one inbound rule, Out one outbound rule, and NET_FW_RULE_DIR_MAX
        /// both. Any other value adds no rule but still logs success.
        /// </summary>
        private void CreateFirewallRule(string processPath, List<string> ips, List<int> ports, 
            string ipVersion, NET_FW_RULE_DIRECTION_ direction)
        {
            try
            {
                string ipList = string.Join(",", ips);  // 不指定具体端口，允许所有端口
                // The names built from this base start with the prefix DeleteTrackerRules searches
                // for, so the next whitelist run finds and replaces them.
                string baseName = "EasyFirewall_" + Path.GetFileNameWithoutExtension(processPath) + "_Tracker";

                // 添加入站规则
                if (direction == NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN || 
                    direction == NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_MAX)
                {
                    var inRule = (INetFwRule2)Microsoft.VisualBasic.Interaction.CreateObject("HNetCfg.FWRule");
                    inRule.Name = baseName + "_In";
                    inRule.Description = "允许Tracker和DNS服务器回连";
                    inRule.ApplicationName = processPath;
                    inRule.Protocol = 256; // 所有协议
                    // All addresses go into one rule, without the per-rule batching used by
                    // UpdateRules.
                    inRule.RemoteAddresses = ipList;
                    inRule.Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
                    inRule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
                    inRule.Enabled = true;
                    inRule.InterfaceTypes = "All";
                    _firewallPolicy.Rules.Add(inRule);
                }

                // 添加出站规则
                if (direction == NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_OUT || 
                    direction == NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_MAX)
                {
                    var outRule = (INetFwRule2)Microsoft.VisualBasic.Interaction.CreateObject("HNetCfg.FWRule");
                    outRule.Name = baseName + "_Out";
                    outRule.Description = "允许访问Tracker和DNS服务器";
                    outRule.ApplicationName = processPath;
                    outRule.Protocol = 256; // 所有协议
                    outRule.RemoteAddresses = ipList;
                    outRule.Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_OUT;
                    outRule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
                    outRule.Enabled = true;
                    outRule.InterfaceTypes = "All";
                    _firewallPolicy.Rules.Add(outRule);
                }

                // The count is of addresses, not of rules added.
                _logAction?.Invoke($"已成功创建Tracker和DNS防火墙规则,包含 {ips.Count} 个IP地址");
            }
            catch (Exception ex)
            {
                _logAction?.Invoke($"创建防火墙规则失败: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Only later UpdateRules or CreateNewRule calls use the new value; existing rules are not
        /// re-split.
        /// </summary>
        public void UpdateMaxIpsPerRule(int newValue)
        {
            _maxIpsPerRule = newValue;
            _logAction?.Invoke($"已更新每条规则的最大IP数量为: {newValue}");
        }

        /// <summary>
        /// Matches on the prefix alone, so it removes tagged rules for every program.
        /// </summary>
        public void DeleteAllRulesForAllProcesses()
        {
            try
            {
                var rules = _firewallPolicy.Rules;
                var rulesToDelete = new List<string>();

                // 收集所有需要删除的规则
                foreach (INetFwRule rule in rules)
                {
                    // Names are collected as strings here, unlike the per-program deletions, and
                    // removed by name afterwards.
                    if (rule.Name.StartsWith("EasyFirewall_"))
                    {
                        rulesToDelete.Add(rule.Name);
                    }
                }

                // 删除规则
                int deletedCount = rulesToDelete.Count;
                foreach (var ruleName in rulesToDelete)
                {
                    try
                    {
                        // Each removal is tried on its own; a failure is logged and the loop moves
                        // on to the next name.
                        _firewallPolicy.Rules.Remove(ruleName);
                    }
                    catch (Exception ex)
                    {
                        _logAction?.Invoke($"删除规则失败 {ruleName}: {ex.Message}");
                    }
                }

                // The count reports rules found, including any whose removal failed above.
                _logAction?.Invoke($"已删除所有规则，共 {deletedCount} 条");
            }
            catch (Exception ex)
            {
                _logAction?.Invoke($"删除所有规则失败: {ex.Message}");
                throw;
            }
        }
    }
}
