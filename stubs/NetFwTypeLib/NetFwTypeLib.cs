// Stand-in for Windows Firewall's COM type library (NetFwTypeLib, FirewallAPI.dll) on machines
// without it. It keeps the rules in memory, in one table that every policy object shares, and
// writes one line to standard output for each rule added or removed. Only the members that
// EasyFirewall calls are here; the enum values are those of the real library.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
    public enum NET_FW_RULE_DIRECTION_
    {
        NET_FW_RULE_DIR_IN = 1,
        NET_FW_RULE_DIR_OUT = 2,
        NET_FW_RULE_DIR_MAX = 3
    }

    public enum NET_FW_ACTION_
    {
        NET_FW_ACTION_BLOCK = 0,
        NET_FW_ACTION_ALLOW = 1
    }

    public interface INetFwRule
    {
        string Name { get; set; }
        string Description { get; set; }
        string ApplicationName { get; set; }
        int Protocol { get; set; }
        string RemotePorts { get; set; }
        string RemoteAddresses { get; set; }
        NET_FW_RULE_DIRECTION_ Direction { get; set; }
        NET_FW_ACTION_ Action { get; set; }
        bool Enabled { get; set; }
        string InterfaceTypes { get; set; }
    }

    public interface INetFwRule2 : INetFwRule
    {
    }

    public interface INetFwRules : IEnumerable
    {
        void Add(INetFwRule rule);
        void Remove(string name);
    }

    public interface INetFwPolicy2
    {
        INetFwRules Rules { get; }
    }

    [ProgId("HNetCfg.FWRule")]
    public class NetFwRule : INetFwRule2
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string ApplicationName { get; set; }
        public int Protocol { get; set; }
        public string RemotePorts { get; set; }
        public string RemoteAddresses { get; set; }
        public NET_FW_RULE_DIRECTION_ Direction { get; set; }
        public NET_FW_ACTION_ Action { get; set; }
        public bool Enabled { get; set; }
        public string InterfaceTypes { get; set; }

        public override string ToString()
        {
            return $"{Name} app={ApplicationName} dir={Direction} action={Action} protocol={Protocol} " +
                   $"ports={RemotePorts} addresses={RemoteAddresses} enabled={Enabled} interfaces={InterfaceTypes}";
        }
    }

    [ProgId("HNetCfg.FwPolicy2")]
    public class NetFwPolicy2 : INetFwPolicy2, INetFwRules
    {
        // The machine has one firewall, so all policy objects see the same rules.
        private static readonly List<INetFwRule> Table = new List<INetFwRule>();

        public INetFwRules Rules => this;

        public void Add(INetFwRule rule)
        {
            lock (Table)
            {
                Table.Add(rule);
            }
            Console.WriteLine("[firewall] add " + rule);
        }

        public void Remove(string name)
        {
            List<INetFwRule> removed;
            lock (Table)
            {
                removed = Table.FindAll(rule => rule.Name == name);
                Table.RemoveAll(rule => rule.Name == name);
            }
            foreach (var rule in removed)
            {
                Console.WriteLine("[firewall] remove " + rule);
            }
        }

        public IEnumerator GetEnumerator()
        {
            lock (Table)
            {
                return Table.ToArray().GetEnumerator();
            }
        }
    }
}
