using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using _ixlato.Core.Managers;

namespace _ixlato.UI.Forms
{
    /// <summary>
    /// 防火墙端口管理：列出入站和出站规则，添加和删除端口规则（netsh advfirewall firewall）
    /// </summary>
    public class FirewallRuleManagerForm : Form
    {
        /// <summary>
        /// 一条防火墙规则
        /// </summary>
        private class FirewallRule
        {
            /// <summary>
            /// These field names must match the values in FieldNames, because ParseRules sets them
            /// by reflection with GetField. Values stay as netsh prints them, so Direction may be
            /// "In" or "入".
            /// </summary>
            public string Name;
            public string Direction;
            public string Protocol;
            public string LocalPort;
            public string Action;
            public string Enabled;
        }

        // netsh输出的字段名（英文和中文系统）
        private static readonly Dictionary<string, string> FieldNames = new Dictionary<string, string>
        {
            { "Rule Name", "Name" }, { "规则名称", "Name" },
            { "Enabled", "Enabled" }, { "已启用", "Enabled" },
            { "Direction", "Direction" }, { "方向", "Direction" },
            { "Protocol", "Protocol" }, { "协议", "Protocol" },
            { "LocalPort", "LocalPort" }, { "本地端口", "LocalPort" },
            { "Action", "Action" }, { "操作", "Action" }
        };

        private ListView _ruleListView;
        private ComboBox _filterComboBox;
        private TextBox _nameTextBox;
        private ComboBox _directionComboBox;
        private ComboBox _protocolComboBox;
        private TextBox _portTextBox;
        private ComboBox _actionComboBox;
        private Button _addButton;
        private Button _deleteButton;
        private Button _refreshButton;
        private Label _statusLabel;
        /// <summary>
        /// Replaced as a whole on every refresh. ShowRules only filters this list and never calls
        /// netsh itself.
        /// </summary>
        private List<FirewallRule> _rules = new List<FirewallRule>();

        public FirewallRuleManagerForm()
        {
            InitializeComponent();
            Load += async (s, e) => await RefreshRulesAsync();
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            Text = "防火墙端口管理";
            Size = new Size(800, 560);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            Font = new Font("微软雅黑", 9F);

            Controls.Add(new Label { Text = "显示：", Location = new Point(12, 15), Size = new Size(45, 23) });
            _filterComboBox = CreateComboBox(new Point(60, 12), 100, "全部", "入站", "出站");
            _filterComboBox.SelectedIndexChanged += (s, e) => ShowRules();
            _refreshButton = new Button { Text = "刷新", Location = new Point(170, 10), Size = new Size(80, 28) };
            _refreshButton.Click += async (s, e) => await RefreshRulesAsync();
            _deleteButton = new Button { Text = "删除选中规则", Location = new Point(260, 10), Size = new Size(110, 28) };
            _deleteButton.Click += async (s, e) => await DeleteSelectedRuleAsync();

            _ruleListView = new ListView
            {
                Location = new Point(12, 45),
                Size = new Size(760, 330),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                View = View.Details,
                FullRowSelect = true,
                GridLines = true,
                MultiSelect = false
            };
            _ruleListView.Columns.Add("名称", 300);
            _ruleListView.Columns.Add("方向", 60);
            _ruleListView.Columns.Add("协议", 60);
            _ruleListView.Columns.Add("本地端口", 120);
            _ruleListView.Columns.Add("操作", 70);
            _ruleListView.Columns.Add("启用", 60);

            var addGroup = new GroupBox
            {
                Text = "添加端口规则",
                Location = new Point(12, 385),
                Size = new Size(760, 95),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            addGroup.Controls.Add(new Label { Text = "名称：", Location = new Point(10, 28), Size = new Size(45, 23) });
            _nameTextBox = new TextBox { Location = new Point(60, 25), Size = new Size(220, 25) };
            addGroup.Controls.Add(new Label { Text = "端口：", Location = new Point(295, 28), Size = new Size(45, 23) });
            _portTextBox = new TextBox { Location = new Point(345, 25), Size = new Size(120, 25) };
            addGroup.Controls.Add(new Label { Text = "方向：", Location = new Point(10, 60), Size = new Size(45, 23) });
            _directionComboBox = CreateComboBox(new Point(60, 57), 80, "入站", "出站");
            addGroup.Controls.Add(new Label { Text = "协议：", Location = new Point(155, 60), Size = new Size(45, 23) });
            _protocolComboBox = CreateComboBox(new Point(205, 57), 75, "TCP", "UDP");
            addGroup.Controls.Add(new Label { Text = "操作：", Location = new Point(295, 60), Size = new Size(45, 23) });
            _actionComboBox = CreateComboBox(new Point(345, 57), 80, "允许", "阻止");
            _addButton = new Button { Text = "添加规则", Location = new Point(480, 40), Size = new Size(100, 32) };
            _addButton.Click += async (s, e) => await AddRuleAsync();
            addGroup.Controls.AddRange(new Control[] { _nameTextBox, _portTextBox, _directionComboBox, _protocolComboBox, _actionComboBox, _addButton });

            _statusLabel = new Label
            {
                Location = new Point(12, 490),
                Size = new Size(760, 22),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Text = "就绪"
            };

            Controls.AddRange(new Control[] { _filterComboBox, _refreshButton, _deleteButton, _ruleListView, addGroup, _statusLabel });
            ResumeLayout(false);
        }

        /// <summary>
        /// DropDownList with index 0 preselected means SelectedIndex is never -1, so index-to-value
        /// mappings elsewhere always hit a valid item.
        /// </summary>
        private static ComboBox CreateComboBox(Point location, int width, params object[] items)
        {
            var comboBox = new ComboBox { Location = location, Size = new Size(width, 25), DropDownStyle = ComboBoxStyle.DropDownList };
            comboBox.Items.AddRange(items);
            comboBox.SelectedIndex = 0;
            return comboBox;
        }

        /// <summary>
        /// 运行 netsh advfirewall firewall ...，返回退出码和输出
        /// </summary>
        private static async Task<(int ExitCode, string Output)> RunNetshAsync(string arguments)
        {
            // Runs on a thread-pool thread because ReadToEnd and WaitForExit block until netsh
            // exits. Output is read to the end before waiting, so a full stdout pipe cannot stall
            // netsh.
            return await Task.Run(() =>
            {
                using (var process = Process.Start(new ProcessStartInfo
                {
                    FileName = "netsh.exe",
                    Arguments = "advfirewall firewall " + arguments,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true
                }))
                {
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return (process.ExitCode, output.Trim());
                }
            });
        }

        /// <summary>
        /// 解析 show rule 的输出
        /// </summary>
        private static List<FirewallRule> ParseRules(string output)
        {
            var rules = new List<FirewallRule>();
            FirewallRule rule = null;
            foreach (string line in output.Split('\n'))
            {
                // Each line is "Key: value" with an ASCII or full-width colon. The key stops at
                // the first colon, so a value containing colons keeps its tail. Lines with unknown
                // keys, such as separators or other fields, are skipped.
                var match = Regex.Match(line, @"^([^:：]+)[:：]\s*(.*)$");
                if (!match.Success || !FieldNames.TryGetValue(match.Groups[1].Value.Trim(), out string field))
                    continue;
                string value = match.Groups[2].Value.Trim();
                // A name line starts a new rule. Fields seen before any name line have no rule and
                // are dropped. For example, "Rule Name: Web" followed by "LocalPort: 80" gives one
                // rule with LocalPort "80".
                if (field == "Name")
                    rules.Add(rule = new FirewallRule { Name = value });
                else if (rule != null)
                    typeof(FirewallRule).GetField(field).SetValue(rule, value);
            }
            return rules;
        }

        private async Task RefreshRulesAsync()
        {
            _statusLabel.Text = "正在读取防火墙规则...";
            _refreshButton.Enabled = false;
            try
            {
                var result = await RunNetshAsync("show rule name=all");
                // A non-zero exit code gives an empty list rather than an error, so the status
                // then reports 0 rules.
                _rules = result.ExitCode == 0 ? ParseRules(result.Output) : new List<FirewallRule>();
                ShowRules();
                // Anything not recognised as inbound counts as outbound, so the two counts always
                // add up to the total.
                _statusLabel.Text = $"共 {_rules.Count} 条规则（入站 {_rules.Count(r => IsInbound(r))} 条，出站 {_rules.Count(r => !IsInbound(r))} 条）";
            }
            catch (Exception ex)
            {
                LogManager.LogError("读取防火墙规则失败", ex);
                _statusLabel.Text = "读取防火墙规则失败：" + ex.Message;
            }
            finally
            {
                _refreshButton.Enabled = true;
            }
        }

        private static bool IsInbound(FirewallRule rule)
        {
            // Matches both the English and the Chinese netsh output. Any other value is treated as
            // outbound.
            return rule.Direction == "In" || rule.Direction == "入";
        }

        private void ShowRules()
        {
            _ruleListView.BeginUpdate();
            _ruleListView.Items.Clear();
            // Filter index 0 shows all rules, 1 inbound only and 2 outbound only, following the
            // combo item order.
            foreach (var rule in _rules.Where(r => _filterComboBox.SelectedIndex == 0 || IsInbound(r) == (_filterComboBox.SelectedIndex == 1)))
            {
                var item = new ListViewItem(new[] { rule.Name, IsInbound(rule) ? "入站" : "出站", rule.Protocol, rule.LocalPort, rule.Action, rule.Enabled }) { Tag = rule };
                _ruleListView.Items.Add(item);
            }
            _ruleListView.EndUpdate();
        }

        private async Task AddRuleAsync()
        {
            string name = _nameTextBox.Text.Trim();
            string port = _portTextBox.Text.Trim();
            // The name is wrapped in double quotes on the netsh command line, so a quote inside it
            // is rejected.
            if (name.Length == 0 || name.Contains("\""))
            {
                MessageBox.Show(this, "请输入规则名称（不能包含引号）！", "输入错误", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // 端口、端口范围或逗号分隔的列表，例如 8080、8000-8100、80,443
            if (!Regex.IsMatch(port, @"^\d{1,5}(-\d{1,5})?(,\d{1,5}(-\d{1,5})?)*$") ||
                Regex.Matches(port, @"\d+").Cast<Match>().Any(m => int.Parse(m.Value) < 1 || int.Parse(m.Value) > 65535))
            {
                // Reached when the pattern fails or any single number, range ends included, is
                // outside 1-65535, for example "0-80" or "70000".
                MessageBox.Show(this, "请输入有效的端口（1-65535），例如 8080、8000-8100 或 80,443", "输入错误", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Index 0 maps to in/allow and index 1 to out/block. The protocol item text (TCP or
            // UDP) is passed as shown.
            string direction = _directionComboBox.SelectedIndex == 0 ? "in" : "out";
            string action = _actionComboBox.SelectedIndex == 0 ? "allow" : "block";
            // Only the name needs quoting, since the port was restricted above to digits, commas
            // and hyphens.
            var result = await RunNetshAsync($"add rule name=\"{name}\" dir={direction} action={action} protocol={_protocolComboBox.SelectedItem} localport={port}");
            if (result.ExitCode != 0)
            {
                MessageBox.Show(this, "添加规则失败（可能需要管理员权限）：\n\n" + result.Output, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            _nameTextBox.Clear();
            _portTextBox.Clear();
            // Refresh first and set the status afterwards, because RefreshRulesAsync overwrites
            // the status label with the rule counts.
            await RefreshRulesAsync();
            _statusLabel.Text = $"已添加规则：{name}";
        }

        private async Task DeleteSelectedRuleAsync()
        {
            if (_ruleListView.SelectedItems.Count == 0)
            {
                _statusLabel.Text = "请先选择要删除的规则";
                return;
            }

            var rule = (FirewallRule)_ruleListView.SelectedItems[0].Tag;
            if (MessageBox.Show(this, $"确定要删除规则\"{rule.Name}\"吗？", "确认删除", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;

            // dir limits the delete to the selected rule's direction. The name is the one parsed
            // from netsh output.
            var result = await RunNetshAsync($"delete rule name=\"{rule.Name}\" dir={(IsInbound(rule) ? "in" : "out")}");
            if (result.ExitCode != 0)
            {
                MessageBox.Show(this, "删除规则失败（可能需要管理员权限）：\n\n" + result.Output, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Same order as after adding: the refresh would otherwise overwrite this status text.
            await RefreshRulesAsync();
            _statusLabel.Text = $"已删除规则：{rule.Name}";
        }
    }
}
