using System;
using System.Windows.Forms;
using System.Net.Http;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Linq;
using System.Threading.Tasks;

namespace EasyFirewall
{
    /// <summary>
    /// Main must run on an STA thread because Windows Forms requires it.
    /// </summary>
    static class Program
    {
        /// <summary>
        ///  应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            // To customize application configuration such as set high DPI settings or default font,
            // see https://aka.ms/applicationconfiguration.
            ApplicationConfiguration.Initialize();
            // The application keeps running until this form closes.
            Application.Run(new Form1());
        }
    }

    /// <summary>
    /// Keeps the tracker list in IPData/Domain.txt, one line per tracker as
    /// "domain|protocol|ports|ips", and writes the active DNS servers to IPData/DNS.txt.
    /// </summary>
    public class TrackerManager
    {
        private readonly string _domainFile;
        private readonly string _dnsFile;
        private readonly Action<string> _logAction;
        private System.Windows.Forms.Timer _fetchTimer;
        private readonly HttpClient _httpClient;
        private HashSet<string> _previousTrackers;

        public class TrackerInfo
        {
            public string Domain { get; set; }
            public string Protocol { get; set; }
            public HashSet<int> Ports { get; set; }
            public HashSet<string> IpAddresses { get; set; }

            /// <summary>
            /// Both sets start empty and never null, so callers can add to them directly.
            /// </summary>
            public TrackerInfo()
            {
                Ports = new HashSet<int>();
                IpAddresses = new HashSet<string>();
            }
        }

        public TrackerManager(Action<string> logAction)
        {
            _logAction = logAction;
            _domainFile = Path.Combine(Application.StartupPath, "IPData", "Domain.txt");
            _dnsFile = Path.Combine(Application.StartupPath, "IPData", "DNS.txt");
            _httpClient = new HttpClient();
            _previousTrackers = new HashSet<string>();
            // This must run before UpdateDnsServers, because it creates the IPData directory that
            // DNS.txt is written into.
            InitializeDomainFile();
            UpdateDnsServers();
        }

        private void InitializeDomainFile()
        {
            try
            {
                string directory = Path.GetDirectoryName(_domainFile);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                    _logAction?.Invoke("已创建IPData目录");
                }

                if (!File.Exists(_domainFile))
                {
                    File.WriteAllText(_domainFile, "");
                    _logAction?.Invoke("已创建Domain.txt文件");
                }
                else
                {
                    // These are whole saved lines, not the "domain|protocol" keys.
                    _previousTrackers = new HashSet<string>(File.ReadAllLines(_domainFile));
                    _logAction?.Invoke($"已加载 {_previousTrackers.Count} 个tracker地址");
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the constructor still completes when the file
                // cannot be created.
                _logAction?.Invoke($"初始化Domain.txt失败: {ex.Message}");
            }
        }

        private void UpdateDnsServers()
        {
            try
            {
                HashSet<string> dnsServers = new HashSet<string>();
                
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Only interfaces that are up contribute, and the set removes servers shared
                    // by several adapters.
                    if (nic.OperationalStatus == OperationalStatus.Up)
                    {
                        foreach (IPAddress dns in nic.GetIPProperties().DnsAddresses)
                        {
                            string dnsIp = dns.ToString();
                            // 过滤掉IPv6链路本地地址和零区域标识
                            if (!dnsIp.Contains("%") && !dnsIp.StartsWith("fe80") && !dnsIp.StartsWith("fec0"))
                            {
                                dnsServers.Add(dnsIp);
                            }
                        }
                    }
                }

                // When nothing is found, an existing DNS.txt is left unchanged rather than
                // emptied.
                if (dnsServers.Count > 0)
                {
                    // Sorting keeps the file text the same for the same set of servers.
                    File.WriteAllLines(_dnsFile, dnsServers.OrderBy(ip => ip));
                    _logAction?.Invoke($"添加 {dnsServers.Count} 个DNS服务器IP地址");
                }
                else
                {
                    _logAction?.Invoke("未找到有效的DNS服务器地址");
                }
            }
            catch (Exception ex)
            {
                _logAction?.Invoke($"更新DNS服务器列表失败: {ex.Message}");
            }
        }

        public async Task FetchTrackers(string url)
        {
            try
            {
                _logAction?.Invoke($"开始从 {url} 抓取tracker列表");
                using (HttpClient client = new HttpClient())
                {
                    string response = await client.GetStringAsync(url);
                    // The host lookups block, so they run off the caller's (UI) thread.
                    var trackers = await Task.Run(() => ParseTrackers(response));
                    // An empty result leaves Domain.txt as it was.
                    if (trackers.Count > 0)
                    {
                        SaveTrackers(trackers);
                    }
                    else
                    {
                        _logAction?.Invoke("未找到有效的tracker地址");
                    }
                }
            }
            catch (Exception ex)
            {
                _logAction?.Invoke($"抓取tracker列表失败: {ex.Message}");
                // Rethrown after logging, so an awaiting caller still sees the failure.
                throw;
            }
        }

        /// <summary>
        /// Trackers are matched by "domain|protocol". A changed IP set counts as an update, but a
        /// change in ports alone does not, and the file is rewritten only when something changed.
        /// </summary>
        private void CheckAndSaveTrackers(List<TrackerInfo> trackers)
        {
            try
            {
                var newTrackers = trackers.ToDictionary(t => t.Domain + "|" + t.Protocol, t => t.IpAddresses);
                var oldTrackers = ParseTrackers(File.ReadAllText(_domainFile)).ToDictionary(t => t.Domain + "|" + t.Protocol, t => t.IpAddresses);
                
                var additions = newTrackers.Keys.Except(oldTrackers.Keys).ToList();
                var removals = oldTrackers.Keys.Except(newTrackers.Keys).ToList();
                var updates = newTrackers.Keys.Intersect(oldTrackers.Keys)
                    .Where(key => !newTrackers[key].SetEquals(oldTrackers[key])).ToList();

                if (additions.Any() || removals.Any() || updates.Any())
                {
                    _logAction?.Invoke($"Tracker列表有变化: 新增{additions.Count}个, 移除{removals.Count}个, 更新{updates.Count}个");
                    SaveTrackers(trackers);
                    _previousTrackers = new HashSet<string>(newTrackers.Keys);
                }
                else
                {
                    _logAction?.Invoke("Tracker列表没有变化");
                }
            }
            catch (Exception ex)
            {
                _logAction?.Invoke($"检查tracker变化失败: {ex.Message}");
            }
        }

        /// <summary>
        /// Merges lines by "domain|protocol", so the same host with several ports gives one entry
        /// with all its ports. Hosts that resolve to no address are left out of the result.
        /// </summary>
        private List<TrackerInfo> ParseTrackers(string content)
        {
            Dictionary<string, TrackerInfo> trackers = new Dictionary<string, TrackerInfo>();
            // Splitting on both characters with RemoveEmptyEntries handles CRLF and LF line
            // endings without producing blank lines.
            string[] lines = content.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            
            foreach (string line in lines)
            {
                string trimmedLine = line.Trim();
                if (string.IsNullOrWhiteSpace(trimmedLine))
                    continue;

                try
                {
                    string domain;
                    string protocol;
                    
                    if (Uri.TryCreate(trimmedLine, UriKind.Absolute, out Uri uri))
                    {
                        domain = uri.Host;
                        protocol = uri.Scheme;
                    }
                    else
                    {
                        if (IPAddress.TryParse(trimmedLine, out IPAddress ip))
                        {
                            // A bare IP line is its own domain and address, so a repeated IP is
                            // stored once.
                            var key = trimmedLine + "|ip";
                            if (!trackers.TryGetValue(key, out var trackerInfo))
                            {
                                trackerInfo = new TrackerInfo { Domain = trimmedLine, Protocol = "ip" };
                                trackerInfo.IpAddresses.Add(trimmedLine);
                                trackers[key] = trackerInfo;
                            }
                        }
                        // A non-URI line that is not an IP, such as a hostname without a scheme,
                        // is skipped.
                        continue;
                    }

                    var trackerKey = $"{domain}|{protocol}";
                    if (!trackers.TryGetValue(trackerKey, out var info))
                    {
                        info = new TrackerInfo { Domain = domain, Protocol = protocol };
                        trackers[trackerKey] = info;
                    }

                    // Uri reports -1 when the scheme has no default port and none is given, so
                    // only real ports are stored.
                    if (uri.Port > 0)
                        info.Ports.Add(uri.Port);

                    try
                    {
                        // This lookup blocks, one host at a time, on the thread that called
                        // ParseTrackers. A failure is logged and the line is kept, but it gets no
                        // addresses.
                        IPHostEntry hostEntry = Dns.GetHostEntry(domain);
                        foreach (IPAddress ip in hostEntry.AddressList)
                        {
                            info.IpAddresses.Add(ip.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        _logAction?.Invoke($"解析域名 {domain} 失败: {ex.Message}");
                    }
                }
                catch (Exception ex)
                {
                    _logAction?.Invoke($"解析tracker地址失败: {trimmedLine}, 错误: {ex.Message}");
                }
            }

            var validTrackers = trackers.Values.Where(t => t.IpAddresses.Any()).ToList();
            _logAction?.Invoke($"成功解析 {validTrackers.Count} 个有效的tracker地址");
            return validTrackers;
        }

        private void SaveTrackers(List<TrackerInfo> trackers)
        {
            try
            {
                // This makes sure IPData exists before writing. It also reloads _previousTrackers
                // from the file as it stands before the overwrite.
                InitializeDomainFile();

                var formatted = trackers.Select(t => 
                    $"{t.Domain}|{t.Protocol}|{string.Join(",", t.Ports.OrderBy(p => p))}|{string.Join(",", t.IpAddresses.OrderBy(ip => ip))}");

                File.WriteAllLines(_domainFile, formatted);
                _logAction?.Invoke($"已保存 {trackers.Count} 个tracker地址到文件");
            }
            catch (Exception ex)
            {
                _logAction?.Invoke($"保存tracker列表失败: {ex.Message}");
            }
        }

        public List<TrackerInfo> GetTrackers()
        {
            try
            {
                if (!File.Exists(_domainFile))
                    return new List<TrackerInfo>();

                var trackers = new List<TrackerInfo>();
                string[] lines = File.ReadAllLines(_domainFile);
                
                foreach (string line in lines)
                {
                    string[] parts = line.Split('|');
                    // Lines that do not have exactly four fields are skipped without any message.
                    if (parts.Length == 4)
                    {
                        var info = new TrackerInfo
                        {
                            Domain = parts[0],
                            Protocol = parts[1]
                        };

                        // 解析端口
                        foreach (string port in parts[2].Split(','))
                        {
                            // An empty ports field parses to nothing, so the entry gets no ports.
                            if (int.TryParse(port, out int portNum))
                                info.Ports.Add(portNum);
                        }

                        // 解析IP地址
                        foreach (string ip in parts[3].Split(','))
                        {
                            info.IpAddresses.Add(ip);
                        }

                        trackers.Add(info);
                    }
                }
                return trackers;
            }
            catch (Exception ex)
            {
                _logAction?.Invoke($"读取tracker列表失败: {ex.Message}");
                return new List<TrackerInfo>();
            }
        }

        public void ClearTrackers()
        {
            try
            {
                // The file is emptied but kept, so later reads still find it.
                File.WriteAllText(_domainFile, "");
                _previousTrackers.Clear();
                _logAction?.Invoke("已清空tracker列表");
            }
            catch (Exception ex)
            {
                _logAction?.Invoke($"清空tracker列表失败: {ex.Message}");
            }
        }

        public void StartAutoFetch(int interval, string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                _logAction?.Invoke("请先输入抓取URL");
                return;
            }

            // Only one timer runs at a time. Starting again replaces the earlier interval and URL.
            StopAutoFetch();
            _fetchTimer = new System.Windows.Forms.Timer();
            // Minutes are converted to milliseconds, so 5 gives 300000. The timer rejects values
            // below 1, so interval must be at least 1. The first fetch happens after one interval,
            // not at once.
            _fetchTimer.Interval = interval * 60 * 1000; // 转换为毫秒
            // Ticks run on the UI thread.
            _fetchTimer.Tick += async (s, e) =>
            {
                try
                {
                    await FetchTrackers(url);
                }
                catch (Exception)
                {
                    // FetchTrackers has already written the failure to the log.
                }
            };
            _fetchTimer.Start();
            _logAction?.Invoke($"已启动定时抓取，间隔 {interval} 分钟");
        }

        public void StopAutoFetch()
        {
            // Calling this with no active timer does nothing and logs nothing.
            if (_fetchTimer != null)
            {
                _fetchTimer.Stop();
                _fetchTimer.Dispose();
                _fetchTimer = null;
                _logAction?.Invoke("已停止定时抓取");
            }
        }

        public void Dispose()
        {
            StopAutoFetch();
            _httpClient.Dispose();
        }
    }

    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // These calls must come before the first window is created.
#if NETCOREAPP3_0_OR_GREATER
            Application.SetHighDpiMode(HighDpiMode.SystemAware);
#endif
        }
    }
} 
