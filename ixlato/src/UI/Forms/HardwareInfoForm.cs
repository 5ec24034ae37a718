using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using _ixlato.Utils;

namespace _ixlato.UI.Forms
{
    /// <summary>
    /// 硬件信息窗体：显示CPU、内存、硬盘、分区、显卡、主板、BIOS、网卡、声卡、USB设备和开机时间
    /// </summary>
    public class HardwareInfoForm : Form
    {
        private ListView _infoListView;
        private Label _uptimeLabel;
        private Button _refreshButton;
        private Button _closeButton;

        public HardwareInfoForm()
        {
            InitializeComponent();
            Load += async (s, e) => await LoadHardwareInfoAsync();
        }

        private void InitializeComponent()
        {
            SuspendLayout();

            Text = "硬件信息";
            Size = new Size(760, 600);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            Font = new Font("微软雅黑", 9F);

            _infoListView = new ListView
            {
                Location = new Point(12, 12),
                Size = new Size(720, 500),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                View = View.Details,
                FullRowSelect = true,
                GridLines = true,
                ShowGroups = true
            };
            _infoListView.Columns.Add("项目", 180);
            _infoListView.Columns.Add("值", 520);

            _uptimeLabel = new Label
            {
                Location = new Point(12, 525),
                Size = new Size(450, 23),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left,
                Text = "开机时间：正在读取...",
                TextAlign = ContentAlignment.MiddleLeft
            };

            _refreshButton = new Button
            {
                Location = new Point(566, 522),
                Size = new Size(80, 28),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                Text = "刷新"
            };
            _refreshButton.Click += async (s, e) => await LoadHardwareInfoAsync();

            _closeButton = new Button
            {
                Location = new Point(652, 522),
                Size = new Size(80, 28),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                Text = "关闭",
                DialogResult = DialogResult.Cancel
            };
            CancelButton = _closeButton;

            Controls.Add(_infoListView);
            Controls.Add(_uptimeLabel);
            Controls.Add(_refreshButton);
            Controls.Add(_closeButton);

            ResumeLayout(false);
        }

        /// <summary>
        /// 在后台读取硬件信息（WMI查询较慢），然后显示
        /// </summary>
        private async Task LoadHardwareInfoAsync()
        {
            _refreshButton.Enabled = false;
            _uptimeLabel.Text = "正在读取硬件信息...";
            // All helper queries run in the order listed on one background thread, and the
            // sections keep that order in the list.
            var sections = await Task.Run(() => new List<KeyValuePair<string, List<Dictionary<string, string>>>>
            {
                Section("处理器", HardwareInfoHelper.GetCpuInfo()),
                Section("内存", HardwareInfoHelper.GetMemoryInfo()),
                Section("硬盘", HardwareInfoHelper.GetDiskInfo()),
                Section("分区", HardwareInfoHelper.GetPartitionInfo()),
                Section("显卡", HardwareInfoHelper.GetGraphicsCardInfo()),
                Section("主板", HardwareInfoHelper.GetMotherboardInfo()),
                Section("BIOS", HardwareInfoHelper.GetBiosInfo()),
                Section("网络适配器", HardwareInfoHelper.GetNetworkAdapterInfo()),
                Section("声卡", HardwareInfoHelper.GetSoundCardInfo()),
                Section("USB设备", HardwareInfoHelper.GetUsbDeviceInfo())
            });
            string uptime = await Task.Run(() => HardwareInfoHelper.GetSystemUptimeString());
            // The form may be closed while the queries run, and touching its controls after
            // disposal would throw.
            if (IsDisposed)
                return;

            _infoListView.BeginUpdate();
            _infoListView.Items.Clear();
            // Groups are cleared with the items, or each refresh would add another set of empty
            // group headers.
            _infoListView.Groups.Clear();
            foreach (var section in sections)
            {
                // An empty section still gets its own group, holding a single "未检测到" row.
                if (section.Value.Count == 0)
                    AddRow(AddGroup(section.Key), "", "未检测到");
                for (int i = 0; i < section.Value.Count; i++)
                {
                    // Headers are numbered only when a section has several items, for example "硬盘
                    // 1" and "硬盘 2". A single item keeps the plain title.
                    var group = AddGroup(section.Value.Count > 1 ? $"{section.Key} {i + 1}" : section.Key);
                    foreach (var entry in section.Value[i])
                    {
                        // 多行的值（如内存条详情）每行一项
                        string[] lines = (entry.Value ?? "").Split('\n');
                        for (int line = 0; line < lines.Length; line++)
                            AddRow(group, line == 0 ? entry.Key : "", lines[line]);
                    }
                }
            }
            _infoListView.EndUpdate();

            _uptimeLabel.Text = "开机时间：" + uptime;
            _refreshButton.Enabled = true;
        }

        private static KeyValuePair<string, List<Dictionary<string, string>>> Section(string title, List<Dictionary<string, string>> items)
        {
            return new KeyValuePair<string, List<Dictionary<string, string>>>(title, items);
        }

        private static KeyValuePair<string, List<Dictionary<string, string>>> Section(string title, Dictionary<string, string> item)
        {
            // An empty dictionary becomes an empty list, so it shows as not detected rather than
            // as an empty group.
            return Section(title, item.Count > 0 ? new List<Dictionary<string, string>> { item } : new List<Dictionary<string, string>>());
        }

        private ListViewGroup AddGroup(string header)
        {
            var group = new ListViewGroup(header);
            _infoListView.Groups.Add(group);
            return group;
        }

        private void AddRow(ListViewGroup group, string name, string value)
        {
            _infoListView.Items.Add(new ListViewItem(new[] { name, value }, group));
        }
    }
}
