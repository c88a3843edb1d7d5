/*
 * Gives each test a clean slate on the machine by removing the IPData folder beside the test host
 * and the rules in the Windows Firewall policy, both before and after every test. Derived tests
 * read the Domain.txt and DNS.txt paths and look up rules through the Rules, Rule and RuleNames
 * helpers, which query the live policy on each call. TrackerListServer is a minimal local HTTP
 * server that answers every request with one fixed text, so tracker lists can be fetched without
 * network access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using NetFwTypeLib;

namespace EasyFirewall.Tests
{
    /// <summary>
    /// Each test starts and ends with no IPData folder beside the test host and no firewall rules.
    /// </summary>
    public abstract class TestSupport : IDisposable
    {
        protected static readonly string IPDataDir = Path.Combine(Application.StartupPath, "IPData");
        protected static readonly string DomainFile = Path.Combine(IPDataDir, "Domain.txt");
        protected static readonly string DnsFile = Path.Combine(IPDataDir, "DNS.txt");

        protected readonly INetFwPolicy2 Policy = new NetFwPolicy2();
        /// <summary>
        /// Collects messages when passed as a logging callback, such as Log.Add.
        /// </summary>
        protected readonly List<string> Log = new List<string>();

        protected TestSupport()
        {
            Clean();
        }

        public virtual void Dispose()
        {
            Clean();
        }

        private void Clean()
        {
            if (Directory.Exists(IPDataDir))
                Directory.Delete(IPDataDir, true);
            // Rules returns a copied list, so removing from the live collection inside the loop
            // does not disturb the enumeration. Every rule in the policy is removed by name, not
            // only this program's.
            foreach (var rule in Rules)
                Policy.Rules.Remove(rule.Name);
        }

        protected List<INetFwRule> Rules => Policy.Rules.Cast<INetFwRule>().ToList();

        /// <summary>
        /// Single throws unless exactly one rule has the name.
        /// </summary>
        protected INetFwRule Rule(string name) => Rules.Single(rule => rule.Name == name);

        /// <summary>
        /// Matches ApplicationName exactly against the path and sorts the names, so tests can
        /// compare them with a fixed ordered list.
        /// </summary>
        protected List<string> RuleNames(string processPath) =>
            Rules.Where(rule => rule.ApplicationName == processPath).Select(rule => rule.Name).OrderBy(name => name).ToList();
    }

    /// <summary>Serves one text on 127.0.0.1, at a free port, until disposed.</summary>
    public sealed class TrackerListServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public string Url { get; }

        public TrackerListServer(string body)
        {
            // Binding to port 0 lets the OS pick a free port, which is released again so
            // HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Url = $"http://127.0.0.1:{port}/trackers.txt";
            // The prefix is the root, so any path under it, including /trackers.txt, gets the
            // body.
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(async () =>
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                while (listener.IsListening)
                {
                    // After Close this await throws, which ends the loop and the task.
                    var context = await listener.GetContextAsync();
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
        }

        public void Dispose()
        {
            // After this the port refuses connections, so a disposed server's Url makes a fetch
            // fail.
            listener.Close();
        }
    }
}
