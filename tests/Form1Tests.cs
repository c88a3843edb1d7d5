/*
 * Drives the main window through its named controls and checks the files, firewall rules and
 * settings each action leaves behind. Each test builds a new Form1 after TestSupport has emptied
 * the IPData folder and the firewall rules and the three settings have been reset. The form is
 * disposed before both are cleaned again. Button actions go through PerformClick on a shown form,
 * and work that finishes later is awaited by pumping window messages with PumpUntil.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using EasyFirewall.Properties;
using Xunit;

namespace EasyFirewall.Tests
{
    /// <summary>
    /// The main window as Program.Main opens it. These tests need a display with a window manager.
    /// </summary>
    public class Form1Tests : TestSupport
    {
        private readonly Form1 form;

        public Form1Tests()
        {
            // Reset and saved before the form is constructed, so the window starts from the same
            // settings in every test.
            ResetSettings();
            form = new Form1();
        }

        /// <summary>
        /// The form is disposed before base.Dispose, so any rule or file it leaves behind is still
        /// removed by the base cleanup afterwards.
        /// </summary>
        public override void Dispose()
        {
            form.Dispose();
            ResetSettings();
            base.Dispose();
        }

        private static void ResetSettings()
        {
            Settings.Default.MinimizeToTray = false;
            Settings.Default.AutoDeleteRules = false;
            Settings.Default.UrlHistory = null;
            Settings.Default.Save();
        }

        /// <summary>
        /// Looks up a control by name among the form's direct child controls only. An unknown name
        /// gives null, and a wrong T throws InvalidCastException.
        /// </summary>
        private T Get<T>(string name) where T : Control => (T)form.Controls[name];

        /// <summary>
        /// Processes pending window messages every 20 ms, so posted async continuations and form
        /// events can run, until done returns true or 10 seconds pass. A timeout returns silently
        /// and leaves the caller's assertions to fail.
        /// </summary>
        private static void PumpUntil(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(10))
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void Start_CreatesTheIPDataFilesAndLogsIt()
        {
            // No Show is needed here: constructing the form alone must create both files and write
            // these log lines.
            Assert.True(File.Exists(DomainFile));
            Assert.True(File.Exists(DnsFile));
            string log = Get<TextBox>("textBoxLog").Text;
            Assert.Contains("已创建Domain.txt文件", log);
            Assert.Contains("个DNS服务器IP地址", log);
        }

        [Fact]
        public void ApplyButton_WritesTheRulesAndTheTrackerRules()
        {
            File.WriteAllLines(DomainFile, new[] { "tracker.test|http|6969|10.1.1.1" });
            Get<TextBox>("textBoxPath").Text = "/opt/apps/client.exe";
            Get<TextBox>("textBoxIps").Text = " 1.1.1.1 \r\n\r\n2001:db8::1\r\n";
            Get<RadioButton>("radioButtonWhitelist").Checked = true;
            Get<CheckBox>("checkBoxDns").Checked = true;
            // PerformClick raises Click only when the button can be selected, which needs the form
            // to be visible.
            form.Show();

            Get<Button>("buttonApply").PerformClick();

            // The expected names are in sorted order, as RuleNames returns them. They are built
            // from the file name without its extension: IPv4 and IPv6 each with an _OUT twin, plus
            // the two tracker rules taken from Domain.txt.
            Assert.Equal(new[] { "EasyFirewall_client_IPv4", "EasyFirewall_client_IPv4_OUT", "EasyFirewall_client_IPv6",
                "EasyFirewall_client_IPv6_OUT", "EasyFirewall_client_Tracker_In", "EasyFirewall_client_Tracker_Out" },
                RuleNames("/opt/apps/client.exe"));
            // The spaces and blank lines in the text box are dropped, so the IPv4 rule holds
            // exactly the one trimmed address.
            Assert.Equal("1.1.1.1", Rule("EasyFirewall_client_IPv4").RemoteAddresses);
            Assert.Contains("10.1.1.1", Rule("EasyFirewall_client_Tracker_In").RemoteAddresses.Split(','));
        }

        [Fact]
        public void FetchButton_SavesTheListAndKeepsTheUrl()
        {
            using (var server = new TrackerListServer("http://localhost:6969/announce\n"))
            {
                Get<ComboBox>("comboBoxUrl").Text = server.Url;
                form.Show();

                Get<Button>("buttonFetch").PerformClick();
                // The fetch completes asynchronously, and the saved URL history gaining an entry
                // marks its end.
                PumpUntil(() => Settings.Default.UrlHistory.Count > 0);

                // Domain.txt lines have the form domain|protocol|port|addresses, as in the line
                // written by the apply test.
                Assert.StartsWith("localhost|http|6969|", File.ReadAllText(DomainFile));
                Assert.Equal(new[] { server.Url }, Settings.Default.UrlHistory.Cast<string>());
                Assert.Contains(server.Url, Get<ComboBox>("comboBoxUrl").Items.Cast<string>());
            }
        }

        [Fact]
        public void MinimizeToTray_HidesTheWindowWhenMinimized()
        {
            Get<CheckBox>("checkBoxMinimizeToTray").Checked = true;
            form.Show();

            form.WindowState = FormWindowState.Minimized;
            // The window is hidden in response to the minimize, so the loop waits for Visible to
            // turn false.
            PumpUntil(() => !form.Visible);

            Assert.True(Settings.Default.MinimizeToTray);
            Assert.False(form.Visible);
        }

        [Fact]
        public void AutoDeleteRules_ClosingDeletesEveryRuleTheProgramMade()
        {
            // The rule is made through FirewallRuleManager rather than through the form, so
            // closing must also remove rules the window did not create itself.
            new FirewallRuleManager(Policy, 100, null).UpdateRules(new System.Collections.Generic.HashSet<string> { "1.1.1.1" },
                "/opt/apps/client.exe", NetFwTypeLib.NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN, "TCP", "", NetFwTypeLib.NET_FW_ACTION_.NET_FW_ACTION_BLOCK);
            Get<CheckBox>("checkBoxAutoDeleteRules").Checked = true;
            form.Show();

            form.Close();

            Assert.True(Settings.Default.AutoDeleteRules);
            // Rules lists every rule in the firewall policy, so this requires that none at all
            // remain.
            Assert.Empty(Rules);
        }
    }
}
