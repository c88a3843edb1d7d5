/*
 * Windows Forms window that turns a program path, an IP list, a direction, a protocol, ports and a
 * white or black list choice into firewall rules through a FirewallRuleManager built on the COM
 * policy object created from the "HNetCfg.FwPolicy2" ProgID. It also drives a TrackerManager that
 * fetches trackers from a URL, on demand or on a timer, and Apply passes those trackers on for
 * tracker rules. Both managers write through Log, which moves each message onto the UI thread.
 * User settings keep the URL history and the tray and delete-on-exit choices, and closing can
 * delete every rule before the tracker manager is disposed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Forms;
using EasyFirewall.Properties;
using NetFwTypeLib;

namespace EasyFirewall
{
    public partial class Form1 : Form
    {
        // In the order of comboBoxDirection's items: 入站, 出站, 双向.
        private static readonly NET_FW_RULE_DIRECTION_[] Directions =
        {
            NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN,
            NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_OUT,
            NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_MAX
        };

        /// <summary>
        /// Created once in the constructor and shared by every handler, including the closing one
        /// that disposes it.
        /// </summary>
        private readonly TrackerManager trackerManager;
        private readonly FirewallRuleManager firewallRuleManager;

        /// <summary>
        /// InitializeComponent has to come first, because the rule manager's per-rule IP limit is
        /// read from numericUpDownMaxIps, whose designer default is 100.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            trackerManager = new TrackerManager(Log);
            var firewallPolicy = (INetFwPolicy2)Microsoft.VisualBasic.Interaction.CreateObject("HNetCfg.FwPolicy2");
            firewallRuleManager = new FirewallRuleManager(firewallPolicy, (int)numericUpDownMaxIps.Value, Log);

            // On a first run the saved history can be null; replacing it here lets
            // buttonFetch_Click call Contains and Add without a null check.
            if (Settings.Default.UrlHistory == null)
            {
                Settings.Default.UrlHistory = new StringCollection();
            }
            foreach (string url in Settings.Default.UrlHistory)
            {
                comboBoxUrl.Items.Add(url);
            }
            checkBoxMinimizeToTray.Checked = Settings.Default.MinimizeToTray;
            checkBoxAutoDeleteRules.Checked = Settings.Default.AutoDeleteRules;
        }

        /// <summary>
        /// Invoke blocks the calling thread until the UI thread has appended the line, so messages
        /// from both threads keep their order in the box.
        /// </summary>
        private void Log(string message)
        {
            // TrackerManager also logs from the thread that resolves the fetched hosts.
            if (InvokeRequired)
            {
                Invoke(new Action<string>(Log), message);
                return;
            }
            textBoxLog.AppendText($"[{DateTime.Now:HH:mm:ss}] {message}{Environment.NewLine}");
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog { Filter = "程序文件 (*.exe)|*.exe" })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    textBoxPath.Text = dialog.FileName;
                }
            }
        }

        private void buttonApply_Click(object sender, EventArgs e)
        {
            string processPath = textBoxPath.Text;
            if (string.IsNullOrWhiteSpace(processPath))
            {
                Log("请先选择程序路径");
                return;
            }

            var ipList = new HashSet<string>(textBoxIps.Lines.Select(line => line.Trim()).Where(line => line.Length > 0));
            // The combo box is a drop-down list whose designer default is index 2, so the index is
            // always 0 to 2 and maps straight into Directions.
            var direction = Directions[comboBoxDirection.SelectedIndex];
            bool isWhitelist = radioButtonWhitelist.Checked;
            var action = isWhitelist ? NET_FW_ACTION_.NET_FW_ACTION_ALLOW : NET_FW_ACTION_.NET_FW_ACTION_BLOCK;
            try
            {
                // UpdateRules removes the program's tracker rules too, so they are made after it.
                firewallRuleManager.UpdateRules(ipList, processPath, direction, comboBoxProtocol.Text, textBoxPorts.Text, action);
                firewallRuleManager.CreateTrackerRules(processPath, trackerManager.GetTrackers(), isWhitelist, checkBoxDns.Checked, direction);
            }
            catch (Exception ex)
            {
                // Errors from either manager call, such as the invalid-ports error that
                // UpdateRules throws for "80-70", end up in this box and not in the log box.
                MessageBox.Show(ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void buttonDeleteAll_Click(object sender, EventArgs e)
        {
            firewallRuleManager.DeleteAllRulesForAllProcesses();
        }

        private void checkBoxDns_CheckedChanged(object sender, EventArgs e)
        {
            // Rules are removed only when the box is unchecked; checking it again does nothing
            // until Apply is pressed.
            if (!checkBoxDns.Checked && !string.IsNullOrWhiteSpace(textBoxPath.Text))
            {
                firewallRuleManager.DeleteTrackerRules(textBoxPath.Text);
            }
        }

        private void numericUpDownMaxIps_ValueChanged(object sender, EventArgs e)
        {
            // The new limit applies to rules made by later Apply presses; existing rules keep
            // their split.
            firewallRuleManager.UpdateMaxIpsPerRule((int)numericUpDownMaxIps.Value);
        }

        private async void buttonFetch_Click(object sender, EventArgs e)
        {
            string url = comboBoxUrl.Text.Trim();
            if (string.IsNullOrEmpty(url))
            {
                Log("请先输入抓取URL");
                return;
            }

            try
            {
                // The failure path returns early, so a URL is added to the history only after a
                // fetch succeeds.
                await trackerManager.FetchTrackers(url);
            }
            catch (Exception)
            {
                // FetchTrackers has already written the failure to the log.
                return;
            }

            // The URL is saved to settings and shown in the combo box at the same time, which
            // keeps the two lists matching.
            if (!Settings.Default.UrlHistory.Contains(url))
            {
                Settings.Default.UrlHistory.Add(url);
                Settings.Default.Save();
                comboBoxUrl.Items.Add(url);
            }
        }

        private void checkBoxAutoFetch_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxAutoFetch.Checked)
            {
                // The interval and URL are read only when the box is checked; editing either one
                // later has no effect until the box is unchecked and checked again.
                trackerManager.StartAutoFetch((int)numericUpDownInterval.Value, comboBoxUrl.Text.Trim());
            }
            else
            {
                trackerManager.StopAutoFetch();
            }
        }

        private void buttonClearTrackers_Click(object sender, EventArgs e)
        {
            trackerManager.ClearTrackers();
        }

        private void checkBoxMinimizeToTray_CheckedChanged(object sender, EventArgs e)
        {
            Settings.Default.MinimizeToTray = checkBoxMinimizeToTray.Checked;
            Settings.Default.Save();
        }

        private void checkBoxAutoDeleteRules_CheckedChanged(object sender, EventArgs e)
        {
            Settings.Default.AutoDeleteRules = checkBoxAutoDeleteRules.Checked;
            Settings.Default.Save();
        }

        private void Form1_Resize(object sender, EventArgs e)
        {
            // Resize also fires on restore and on ordinary resizing, so the window is hidden only
            // when it is minimized and the saved setting asks for the tray.
            if (WindowState == FormWindowState.Minimized && Settings.Default.MinimizeToTray)
            {
                Hide();
                notifyIcon.Visible = true;
            }
        }

        private void notifyIcon_DoubleClick(object sender, EventArgs e)
        {
            // The window is shown before its state is restored, so a window hidden while minimized
            // comes back at normal size.
            Show();
            WindowState = FormWindowState.Normal;
            notifyIcon.Visible = false;
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The saved setting is read here, and the checkbox handler saves each change, so the
            // two always agree.
            if (Settings.Default.AutoDeleteRules)
            {
                try
                {
                    firewallRuleManager.DeleteAllRulesForAllProcesses();
                }
                catch (Exception)
                {
                    // DeleteAllRulesForAllProcesses has already written the failure to the log.
                }
            }
            // The tracker manager is disposed after the rules are deleted, whether or not the
            // deletion failed.
            trackerManager.Dispose();
            notifyIcon.Visible = false;
        }
    }
}
