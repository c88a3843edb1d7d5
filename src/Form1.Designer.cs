namespace EasyFirewall
{
    partial class Form1
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.labelPath = new System.Windows.Forms.Label();
            this.textBoxPath = new System.Windows.Forms.TextBox();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.labelIps = new System.Windows.Forms.Label();
            this.textBoxIps = new System.Windows.Forms.TextBox();
            this.labelDirection = new System.Windows.Forms.Label();
            this.comboBoxDirection = new System.Windows.Forms.ComboBox();
            this.labelProtocol = new System.Windows.Forms.Label();
            this.comboBoxProtocol = new System.Windows.Forms.ComboBox();
            this.labelPorts = new System.Windows.Forms.Label();
            this.textBoxPorts = new System.Windows.Forms.TextBox();
            this.radioButtonWhitelist = new System.Windows.Forms.RadioButton();
            this.radioButtonBlacklist = new System.Windows.Forms.RadioButton();
            this.checkBoxDns = new System.Windows.Forms.CheckBox();
            this.labelMaxIps = new System.Windows.Forms.Label();
            this.numericUpDownMaxIps = new System.Windows.Forms.NumericUpDown();
            this.buttonApply = new System.Windows.Forms.Button();
            this.buttonDeleteAll = new System.Windows.Forms.Button();
            this.labelUrl = new System.Windows.Forms.Label();
            this.comboBoxUrl = new System.Windows.Forms.ComboBox();
            this.buttonFetch = new System.Windows.Forms.Button();
            this.checkBoxAutoFetch = new System.Windows.Forms.CheckBox();
            this.numericUpDownInterval = new System.Windows.Forms.NumericUpDown();
            this.labelMinutes = new System.Windows.Forms.Label();
            this.buttonClearTrackers = new System.Windows.Forms.Button();
            this.checkBoxMinimizeToTray = new System.Windows.Forms.CheckBox();
            this.checkBoxAutoDeleteRules = new System.Windows.Forms.CheckBox();
            this.textBoxLog = new System.Windows.Forms.TextBox();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaxIps)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownInterval)).BeginInit();
            this.SuspendLayout();
            // 
            // labelPath
            // 
            this.labelPath.AutoSize = true;
            this.labelPath.Location = new System.Drawing.Point(12, 15);
            this.labelPath.Name = "labelPath";
            this.labelPath.Text = "程序路径:";
            // 
            // textBoxPath
            // 
            this.textBoxPath.Location = new System.Drawing.Point(100, 12);
            this.textBoxPath.Name = "textBoxPath";
            this.textBoxPath.Size = new System.Drawing.Size(500, 21);
            // 
            // buttonBrowse
            // 
            this.buttonBrowse.Location = new System.Drawing.Point(610, 10);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(90, 25);
            this.buttonBrowse.Text = "浏览...";
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            // 
            // labelIps
            // 
            this.labelIps.AutoSize = true;
            this.labelIps.Location = new System.Drawing.Point(12, 45);
            this.labelIps.Name = "labelIps";
            this.labelIps.Text = "IP列表(每行一个):";
            // 
            // textBoxIps
            // 
            this.textBoxIps.Location = new System.Drawing.Point(12, 65);
            this.textBoxIps.Multiline = true;
            this.textBoxIps.Name = "textBoxIps";
            this.textBoxIps.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxIps.Size = new System.Drawing.Size(300, 190);
            // 
            // labelDirection
            // 
            this.labelDirection.AutoSize = true;
            this.labelDirection.Location = new System.Drawing.Point(330, 48);
            this.labelDirection.Name = "labelDirection";
            this.labelDirection.Text = "方向:";
            // 
            // comboBoxDirection
            // 
            this.comboBoxDirection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxDirection.Items.AddRange(new object[] { "入站", "出站", "双向" });
            this.comboBoxDirection.Location = new System.Drawing.Point(450, 45);
            this.comboBoxDirection.Name = "comboBoxDirection";
            this.comboBoxDirection.Size = new System.Drawing.Size(120, 20);
            this.comboBoxDirection.SelectedIndex = 2;
            // 
            // labelProtocol
            // 
            this.labelProtocol.AutoSize = true;
            this.labelProtocol.Location = new System.Drawing.Point(330, 78);
            this.labelProtocol.Name = "labelProtocol";
            this.labelProtocol.Text = "协议:";
            // 
            // comboBoxProtocol
            // 
            this.comboBoxProtocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxProtocol.Items.AddRange(new object[] { "全部", "TCP", "UDP" });
            this.comboBoxProtocol.Location = new System.Drawing.Point(450, 75);
            this.comboBoxProtocol.Name = "comboBoxProtocol";
            this.comboBoxProtocol.Size = new System.Drawing.Size(120, 20);
            this.comboBoxProtocol.SelectedIndex = 0;
            // 
            // labelPorts
            // 
            this.labelPorts.AutoSize = true;
            this.labelPorts.Location = new System.Drawing.Point(330, 108);
            this.labelPorts.Name = "labelPorts";
            this.labelPorts.Text = "远程端口:";
            // 
            // textBoxPorts
            // 
            this.textBoxPorts.Location = new System.Drawing.Point(330, 128);
            this.textBoxPorts.Name = "textBoxPorts";
            this.textBoxPorts.Size = new System.Drawing.Size(370, 21);
            this.textBoxPorts.Text = "可以不填写,如填写请用半角逗号隔开,例:80,443,500-700";
            // 
            // radioButtonWhitelist
            // 
            this.radioButtonWhitelist.AutoSize = true;
            this.radioButtonWhitelist.Location = new System.Drawing.Point(330, 160);
            this.radioButtonWhitelist.Name = "radioButtonWhitelist";
            this.radioButtonWhitelist.Size = new System.Drawing.Size(80, 16);
            this.radioButtonWhitelist.Text = "白名单";
            // 
            // radioButtonBlacklist
            // 
            this.radioButtonBlacklist.AutoSize = true;
            this.radioButtonBlacklist.Checked = true;
            this.radioButtonBlacklist.Location = new System.Drawing.Point(420, 160);
            this.radioButtonBlacklist.Name = "radioButtonBlacklist";
            this.radioButtonBlacklist.Size = new System.Drawing.Size(80, 16);
            this.radioButtonBlacklist.Text = "黑名单";
            // 
            // checkBoxDns
            // 
            this.checkBoxDns.AutoSize = true;
            this.checkBoxDns.Location = new System.Drawing.Point(510, 160);
            this.checkBoxDns.Name = "checkBoxDns";
            this.checkBoxDns.Size = new System.Drawing.Size(190, 16);
            this.checkBoxDns.Text = "启用DNS查询通道";
            this.checkBoxDns.CheckedChanged += new System.EventHandler(this.checkBoxDns_CheckedChanged);
            // 
            // labelMaxIps
            // 
            this.labelMaxIps.AutoSize = true;
            this.labelMaxIps.Location = new System.Drawing.Point(330, 193);
            this.labelMaxIps.Name = "labelMaxIps";
            this.labelMaxIps.Text = "每条规则最多IP数:";
            // 
            // numericUpDownMaxIps
            // 
            this.numericUpDownMaxIps.Location = new System.Drawing.Point(450, 190);
            this.numericUpDownMaxIps.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            this.numericUpDownMaxIps.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownMaxIps.Name = "numericUpDownMaxIps";
            this.numericUpDownMaxIps.Size = new System.Drawing.Size(120, 21);
            this.numericUpDownMaxIps.Value = new decimal(new int[] { 100, 0, 0, 0 });
            this.numericUpDownMaxIps.ValueChanged += new System.EventHandler(this.numericUpDownMaxIps_ValueChanged);
            // 
            // buttonApply
            // 
            this.buttonApply.Location = new System.Drawing.Point(330, 225);
            this.buttonApply.Name = "buttonApply";
            this.buttonApply.Size = new System.Drawing.Size(180, 30);
            this.buttonApply.Text = "应用规则";
            this.buttonApply.Click += new System.EventHandler(this.buttonApply_Click);
            // 
            // buttonDeleteAll
            // 
            this.buttonDeleteAll.Location = new System.Drawing.Point(520, 225);
            this.buttonDeleteAll.Name = "buttonDeleteAll";
            this.buttonDeleteAll.Size = new System.Drawing.Size(180, 30);
            this.buttonDeleteAll.Text = "删除所有规则";
            this.buttonDeleteAll.Click += new System.EventHandler(this.buttonDeleteAll_Click);
            // 
            // labelUrl
            // 
            this.labelUrl.AutoSize = true;
            this.labelUrl.Location = new System.Drawing.Point(12, 273);
            this.labelUrl.Name = "labelUrl";
            this.labelUrl.Text = "Tracker URL:";
            // 
            // comboBoxUrl
            // 
            this.comboBoxUrl.Location = new System.Drawing.Point(100, 270);
            this.comboBoxUrl.Name = "comboBoxUrl";
            this.comboBoxUrl.Size = new System.Drawing.Size(500, 20);
            // 
            // buttonFetch
            // 
            this.buttonFetch.Location = new System.Drawing.Point(610, 268);
            this.buttonFetch.Name = "buttonFetch";
            this.buttonFetch.Size = new System.Drawing.Size(90, 25);
            this.buttonFetch.Text = "立即抓取";
            this.buttonFetch.Click += new System.EventHandler(this.buttonFetch_Click);
            // 
            // checkBoxAutoFetch
            // 
            this.checkBoxAutoFetch.AutoSize = true;
            this.checkBoxAutoFetch.Location = new System.Drawing.Point(12, 305);
            this.checkBoxAutoFetch.Name = "checkBoxAutoFetch";
            this.checkBoxAutoFetch.Size = new System.Drawing.Size(80, 16);
            this.checkBoxAutoFetch.Text = "定时抓取";
            this.checkBoxAutoFetch.CheckedChanged += new System.EventHandler(this.checkBoxAutoFetch_CheckedChanged);
            // 
            // numericUpDownInterval
            // 
            this.numericUpDownInterval.Location = new System.Drawing.Point(100, 303);
            this.numericUpDownInterval.Maximum = new decimal(new int[] { 10080, 0, 0, 0 });
            this.numericUpDownInterval.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownInterval.Name = "numericUpDownInterval";
            this.numericUpDownInterval.Size = new System.Drawing.Size(80, 21);
            this.numericUpDownInterval.Value = new decimal(new int[] { 60, 0, 0, 0 });
            // 
            // labelMinutes
            // 
            this.labelMinutes.AutoSize = true;
            this.labelMinutes.Location = new System.Drawing.Point(186, 306);
            this.labelMinutes.Name = "labelMinutes";
            this.labelMinutes.Text = "分钟";
            // 
            // buttonClearTrackers
            // 
            this.buttonClearTrackers.Location = new System.Drawing.Point(610, 300);
            this.buttonClearTrackers.Name = "buttonClearTrackers";
            this.buttonClearTrackers.Size = new System.Drawing.Size(90, 25);
            this.buttonClearTrackers.Text = "清空Tracker";
            this.buttonClearTrackers.Click += new System.EventHandler(this.buttonClearTrackers_Click);
            // 
            // checkBoxMinimizeToTray
            // 
            this.checkBoxMinimizeToTray.AutoSize = true;
            this.checkBoxMinimizeToTray.Location = new System.Drawing.Point(12, 338);
            this.checkBoxMinimizeToTray.Name = "checkBoxMinimizeToTray";
            this.checkBoxMinimizeToTray.Size = new System.Drawing.Size(130, 16);
            this.checkBoxMinimizeToTray.Text = "最小化到托盘";
            this.checkBoxMinimizeToTray.CheckedChanged += new System.EventHandler(this.checkBoxMinimizeToTray_CheckedChanged);
            // 
            // checkBoxAutoDeleteRules
            // 
            this.checkBoxAutoDeleteRules.AutoSize = true;
            this.checkBoxAutoDeleteRules.Location = new System.Drawing.Point(150, 338);
            this.checkBoxAutoDeleteRules.Name = "checkBoxAutoDeleteRules";
            this.checkBoxAutoDeleteRules.Size = new System.Drawing.Size(130, 16);
            this.checkBoxAutoDeleteRules.Text = "退出时删除规则";
            this.checkBoxAutoDeleteRules.CheckedChanged += new System.EventHandler(this.checkBoxAutoDeleteRules_CheckedChanged);
            // 
            // textBoxLog
            // 
            this.textBoxLog.Location = new System.Drawing.Point(12, 370);
            this.textBoxLog.Multiline = true;
            this.textBoxLog.Name = "textBoxLog";
            this.textBoxLog.ReadOnly = true;
            this.textBoxLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxLog.Size = new System.Drawing.Size(688, 230);
            // 
            // notifyIcon
            // 
            this.notifyIcon.Icon = System.Drawing.SystemIcons.Application;
            this.notifyIcon.Text = "EasyFirewall";
            this.notifyIcon.DoubleClick += new System.EventHandler(this.notifyIcon_DoubleClick);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(712, 612);
            this.Controls.Add(this.labelPath);
            this.Controls.Add(this.textBoxPath);
            this.Controls.Add(this.buttonBrowse);
            this.Controls.Add(this.labelIps);
            this.Controls.Add(this.textBoxIps);
            this.Controls.Add(this.labelDirection);
            this.Controls.Add(this.comboBoxDirection);
            this.Controls.Add(this.labelProtocol);
            this.Controls.Add(this.comboBoxProtocol);
            this.Controls.Add(this.labelPorts);
            this.Controls.Add(this.textBoxPorts);
            this.Controls.Add(this.radioButtonWhitelist);
            this.Controls.Add(this.radioButtonBlacklist);
            this.Controls.Add(this.checkBoxDns);
            this.Controls.Add(this.labelMaxIps);
            this.Controls.Add(this.numericUpDownMaxIps);
            this.Controls.Add(this.buttonApply);
            this.Controls.Add(this.buttonDeleteAll);
            this.Controls.Add(this.labelUrl);
            this.Controls.Add(this.comboBoxUrl);
            this.Controls.Add(this.buttonFetch);
            this.Controls.Add(this.checkBoxAutoFetch);
            this.Controls.Add(this.numericUpDownInterval);
            this.Controls.Add(this.labelMinutes);
            this.Controls.Add(this.buttonClearTrackers);
            this.Controls.Add(this.checkBoxMinimizeToTray);
            this.Controls.Add(this.checkBoxAutoDeleteRules);
            this.Controls.Add(this.textBoxLog);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.Text = "EasyFirewall";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Resize += new System.EventHandler(this.Form1_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaxIps)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownInterval)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label labelPath;
        private System.Windows.Forms.TextBox textBoxPath;
        private System.Windows.Forms.Button buttonBrowse;
        private System.Windows.Forms.Label labelIps;
        private System.Windows.Forms.TextBox textBoxIps;
        private System.Windows.Forms.Label labelDirection;
        private System.Windows.Forms.ComboBox comboBoxDirection;
        private System.Windows.Forms.Label labelProtocol;
        private System.Windows.Forms.ComboBox comboBoxProtocol;
        private System.Windows.Forms.Label labelPorts;
        private System.Windows.Forms.TextBox textBoxPorts;
        private System.Windows.Forms.RadioButton radioButtonWhitelist;
        private System.Windows.Forms.RadioButton radioButtonBlacklist;
        private System.Windows.Forms.CheckBox checkBoxDns;
        private System.Windows.Forms.Label labelMaxIps;
        private System.Windows.Forms.NumericUpDown numericUpDownMaxIps;
        private System.Windows.Forms.Button buttonApply;
        private System.Windows.Forms.Button buttonDeleteAll;
        private System.Windows.Forms.Label labelUrl;
        private System.Windows.Forms.ComboBox comboBoxUrl;
        private System.Windows.Forms.Button buttonFetch;
        private System.Windows.Forms.CheckBox checkBoxAutoFetch;
        private System.Windows.Forms.NumericUpDown numericUpDownInterval;
        private System.Windows.Forms.Label labelMinutes;
        private System.Windows.Forms.Button buttonClearTrackers;
        private System.Windows.Forms.CheckBox checkBoxMinimizeToTray;
        private System.Windows.Forms.CheckBox checkBoxAutoDeleteRules;
        private System.Windows.Forms.TextBox textBoxLog;
        private System.Windows.Forms.NotifyIcon notifyIcon;
    }
}
