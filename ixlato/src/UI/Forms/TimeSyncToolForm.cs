/*
 * Configures network time synchronisation and runs it on demand or on a timer while the window is
 * open. The constructor builds the controls, fills the server list from the manager, loads saved
 * settings into the controls, shows the manager's last result, subscribes to its SyncCompleted
 * event and arms the local timer. A sync flows from the Sync Now button or a timer tick through
 * PerformSyncAsync to the manager's SyncNowAsync, and UpdateStatus renders the result into the
 * status label and log box. Saving builds a fresh TimeSyncSettings from the controls, hands it to
 * the manager and re-evaluates both the background preference and the local timer.
 * InitializeComponent must run first because later steps touch its controls, and LoadServers must
 * precede LoadSettings so that SelectedValue has bound items to match.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Text;
using System.Windows.Forms;
using _ixlato.Core.Abstract;
using _ixlato.Core.Configuration;
using _ixlato.Core.Managers;
using _ixlato.Core.Models;

namespace _ixlato.UI.Forms
{
    /// <summary>
    /// 时间同步工具窗口
    /// </summary>
    public class TimeSyncToolForm : BaseToolForm
    {
        private readonly TimeSyncManager _timeSyncManager;
        private ComboBox _serverComboBox;
        private Label _serverDetailLabel;
        private CheckBox _customServerCheckBox;
        private TextBox _customServerTextBox;
        private NumericUpDown _intervalNumeric;
        private CheckBox _enableScheduleCheckBox;
        private CheckBox _enableBackgroundCheckBox;
        private Button _syncNowButton;
        private Button _saveButton;
        private Button _closeButton;
        private Label _statusLabel;
        private TextBox _logTextBox;
        private ProgressBar _progressBar;
        private bool _disposed;
        /// <summary>
        /// With only System.Windows.Forms imported, this is the Forms timer, so Tick runs on the UI
        /// thread and PerformSyncAsync may touch controls directly.
        /// </summary>
        private readonly Timer _scheduleTimer = new Timer();

        public TimeSyncToolForm()
        {
            // A shared singleton. Its SyncCompleted subscription must be removed in Dispose, or
            // the manager would keep this closed form alive and keep calling it.
            _timeSyncManager = TimeSyncManager.Instance;
            InitializeComponent();
            LoadServers();
            LoadSettings();
            // Shows the last result that the manager holds, which may come from a background sync
            // run before this window opened.
            UpdateStatus(_timeSyncManager.LastResult);
            _timeSyncManager.SyncCompleted += OnSyncCompleted;
            // Each tick takes the same path as the Sync Now button, including the custom-host
            // check, which can show a message box.
            _scheduleTimer.Tick += async (s, e) => await PerformSyncAsync();
            // Stopping on close halts ticks at once, even though the timer itself is disposed only
            // later in Dispose.
            FormClosed += (s, e) => _scheduleTimer.Stop();
            ApplySchedule();
        }

        /// <summary>
        /// 启用定时同步但不后台运行时，本窗口打开期间按间隔同步（后台运行时由后台服务同步）
        /// </summary>
        private void ApplySchedule()
        {
            var settings = _timeSyncManager.GetSettings();
            // The product is computed in long so large intervals cannot overflow, then capped at
            // int.MaxValue milliseconds; for example 3600 seconds gives 3,600,000 ms.
            _scheduleTimer.Interval = (int)Math.Min(int.MaxValue, settings.SyncIntervalSeconds * 1000L);
            // The local timer runs only when scheduled sync is on and background sync is off; with
            // background sync on, this window schedules nothing itself.
            _scheduleTimer.Enabled = settings.EnableScheduledSync && !settings.EnableBackgroundSync;
        }

        protected override string GetToolName()
        {
            return "时间同步工具";
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Unsubscribed only on an explicit dispose. The _disposed flag makes a
                    // repeated Dispose call harmless.
                    _timeSyncManager.SyncCompleted -= OnSyncCompleted;
                    _scheduleTimer.Dispose();
                }
                _disposed = true;
            }

            // The base class is disposed on every call, including repeated ones after _disposed is
            // already set.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Controls use fixed pixel positions, so moving one row means adjusting the Y of
        /// everything below it by hand.
        /// </summary>
        private void InitializeComponent()
        {
            Text = "时间同步工具";
            Size = new Size(760, 620);
            MinimumSize = new Size(720, 560);
            StartPosition = FormStartPosition.CenterParent;
            Icon = LoadTimeSyncIcon();

            var titleLabel = new Label
            {
                Text = "时间同步设置",
                Font = new Font("Microsoft YaHei", 12, FontStyle.Bold),
                Location = new Point(20, 20),
                AutoSize = true
            };

            var serverLabel = new Label
            {
                Text = "时间服务器：",
                Location = new Point(20, 70),
                AutoSize = true
            };

            _serverComboBox = new ComboBox
            {
                Location = new Point(120, 66),
                Width = 320,
                DropDownStyle = ComboBoxStyle.DropDownList
            };
            _serverComboBox.SelectedIndexChanged += (s, e) => UpdateServerDescription();

            _serverDetailLabel = new Label
            {
                Location = new Point(120, 95),
                Size = new Size(460, 40),
                ForeColor = Color.DimGray
            };

            _customServerCheckBox = new CheckBox
            {
                Text = "使用自定义服务器",
                Location = new Point(20, 140),
                AutoSize = true
            };
            _customServerCheckBox.CheckedChanged += (s, e) => ToggleCustomServer();

            _customServerTextBox = new TextBox
            {
                Location = new Point(40, 170),
                Width = 360,
                Enabled = false
            };

            _enableScheduleCheckBox = new CheckBox
            {
                Text = "启用定时同步（按间隔自动同步时间）",
                Location = new Point(20, 210),
                AutoSize = true
            };
            _enableScheduleCheckBox.CheckedChanged += (s, e) => UpdateScheduleControls();

            var intervalLabel = new Label
            {
                Text = "同步间隔（秒）：",
                Location = new Point(40, 240),
                AutoSize = true
            };

            _intervalNumeric = new NumericUpDown
            {
                Location = new Point(160, 236),
                Minimum = 5,
                Maximum = int.MaxValue,
                Value = 3600,
                Width = 120
            };

            _enableBackgroundCheckBox = new CheckBox
            {
                Text = "同步时保持后台运行（关闭此界面后继续）",
                Location = new Point(40, 270),
                Width = 450
            };

            _syncNowButton = new Button
            {
                Text = "立即同步",
                Location = new Point(20, 310),
                Size = new Size(120, 32)
            };
            _syncNowButton.Click += async (s, e) => await PerformSyncAsync();

            _saveButton = new Button
            {
                Text = "保存设置",
                Location = new Point(150, 310),
                Size = new Size(120, 32)
            };
            _saveButton.Click += (s, e) => SaveSettings();

            _closeButton = new Button
            {
                Text = "关闭",
                Location = new Point(280, 310),
                Size = new Size(120, 32)
            };
            _closeButton.Click += (s, e) => Close();

            _progressBar = new ProgressBar
            {
                Location = new Point(20, 355),
                Size = new Size(460, 12),
                Style = ProgressBarStyle.Marquee,
                Visible = false
            };

            _statusLabel = new Label
            {
                Text = "状态：尚未同步",
                Location = new Point(20, 382),
                AutoSize = true,
                ForeColor = Color.Gray
            };

            var logLabel = new Label
            {
                Text = "执行日志：",
                Location = new Point(20, 415),
                AutoSize = true
            };

            _logTextBox = new TextBox
            {
                Location = new Point(20, 440),
                Size = new Size(700, 130),
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Vertical
            };

            Controls.Add(titleLabel);
            Controls.Add(serverLabel);
            Controls.Add(_serverComboBox);
            Controls.Add(_serverDetailLabel);
            Controls.Add(_customServerCheckBox);
            Controls.Add(_customServerTextBox);
            Controls.Add(_enableScheduleCheckBox);
            Controls.Add(intervalLabel);
            Controls.Add(_intervalNumeric);
            Controls.Add(_enableBackgroundCheckBox);
            Controls.Add(_syncNowButton);
            Controls.Add(_saveButton);
            Controls.Add(_closeButton);
            Controls.Add(_progressBar);
            Controls.Add(_statusLabel);
            Controls.Add(logLabel);
            Controls.Add(_logTextBox);
        }

        private void LoadServers()
        {
            // ToList takes a copy, so servers the manager adds later do not appear until the
            // window is reopened.
            var servers = _timeSyncManager.BuiltInServers.ToList();
            // Binding the data source selects the first server and raises SelectedIndexChanged,
            // which fills the description label before any settings are applied.
            _serverComboBox.DataSource = servers;
            _serverComboBox.DisplayMember = nameof(TimeSyncServer.Name);
            _serverComboBox.ValueMember = nameof(TimeSyncServer.Id);
        }

        private void LoadSettings()
        {
            var settings = _timeSyncManager.GetSettings();
            // With no saved Id the combo keeps the first server that binding selected.
            if (!string.IsNullOrWhiteSpace(settings.SelectedServerId))
            {
                // An Id not present in the list clears the selection, so the first server is
                // selected again.
                _serverComboBox.SelectedValue = settings.SelectedServerId;
                if (_serverComboBox.SelectedIndex < 0 && _serverComboBox.Items.Count > 0) _serverComboBox.SelectedIndex = 0;
            }

            _customServerCheckBox.Checked = settings.UseCustomServer;
            _customServerTextBox.Text = settings.CustomServerHost ?? string.Empty;
            // Clamped because assigning a value outside Minimum..Maximum to NumericUpDown throws.
            // A stored 0, for example, becomes 5.
            _intervalNumeric.Value = Math.Min(_intervalNumeric.Maximum, Math.Max(_intervalNumeric.Minimum, settings.SyncIntervalSeconds));
            _enableScheduleCheckBox.Checked = settings.EnableScheduledSync;
            _enableBackgroundCheckBox.Checked = settings.EnableBackgroundSync;

            // Called explicitly because setting Checked to its current value raises no
            // CheckedChanged, which would leave dependent controls stale.
            ToggleCustomServer();
            UpdateScheduleControls();
            UpdateServerDescription();
        }

        private void ToggleCustomServer()
        {
            _customServerTextBox.Enabled = _customServerCheckBox.Checked;
        }

        private void UpdateScheduleControls()
        {
            var enabled = _enableScheduleCheckBox.Checked;
            _intervalNumeric.Enabled = enabled;
            _enableBackgroundCheckBox.Enabled = enabled;
            if (!enabled)
            {
                // Background sync is meaningful only with scheduling. Unchecking here matches the
                // AND applied again in SaveSettings.
                _enableBackgroundCheckBox.Checked = false;
            }
        }

        private async Task PerformSyncAsync()
        {
            // Only the custom-host case is checked here; with custom mode off the selected
            // built-in server's host is used without further validation.
            if (_customServerCheckBox.Checked && string.IsNullOrWhiteSpace(_customServerTextBox.Text))
            {
                MessageBox.Show(this, "请填写自定义时间服务器地址", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                _customServerTextBox.Focus();
                return;
            }

            // Controls are disabled before the await and restored in finally, so a failed sync
            // still returns the window to its normal state.
            SetBusyState(true);
            string? serverHost = null;
            try
            {
                // serverHost can be null when no built-in server is selected. The manager receives
                // that null as is.
                serverHost = _customServerCheckBox.Checked
                    ? _customServerTextBox.Text.Trim()
                    : (_serverComboBox.SelectedItem as TimeSyncServer)?.Host;

                var result = await _timeSyncManager.SyncNowAsync(serverHost);
                UpdateStatus(result);
            }
            catch (Exception ex)
            {
                // Exceptions become a failed result so that the status area and log still show
                // what happened, with the host that was attempted.
                UpdateStatus(TimeSyncResult.CreatePartial("同步失败：" + ex.Message, serverHost, DateTime.Now, null, null, null, ex));
            }
            finally
            {
                SetBusyState(false);
            }
        }

        private void SaveSettings()
        {
            // The same rule as in PerformSyncAsync, so a custom mode with an empty host can be
            // neither run nor saved.
            if (_customServerCheckBox.Checked && string.IsNullOrWhiteSpace(_customServerTextBox.Text))
            {
                MessageBox.Show(this, "自定义服务器地址不能为空", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var selectedServer = _serverComboBox.SelectedItem as TimeSyncServer;
            var settings = new TimeSyncSettings
            {
                SelectedServerId = selectedServer?.Id,
                UseCustomServer = _customServerCheckBox.Checked,
                CustomServerHost = _customServerTextBox.Text.Trim(),
                EnableScheduledSync = _enableScheduleCheckBox.Checked,
                SyncIntervalSeconds = (int)_intervalNumeric.Value,
                EnableBackgroundSync = _enableScheduleCheckBox.Checked && _enableBackgroundCheckBox.Checked
            };

            _timeSyncManager.SaveSettings(settings);
            // Applied right after saving so background behaviour follows the new settings without
            // a restart.
            _timeSyncManager.ApplyBackgroundPreference();
            ApplySchedule();

            MessageBox.Show(this, "设置保存成功", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// A null result means no sync has happened yet; the label and log go back to their initial
        /// state.
        /// </summary>
        private void UpdateStatus(TimeSyncResult? result)
        {
            if (result == null)
            {
                _statusLabel.Text = "状态：尚未同步";
                _statusLabel.ForeColor = Color.Gray;
                _logTextBox.Clear();
                return;
            }

            // Green marks success and orange any failure, including exceptions turned into results
            // by PerformSyncAsync.
            _statusLabel.ForeColor = result.Success ? Color.SeaGreen : Color.DarkOrange;
            _statusLabel.Text = "状态：" + result.Message;

            // Each optional part is added only if present, so a failed result may list just the
            // local time and server.
            var builder = new StringBuilder();
            builder.AppendLine($"本地时间：{result.LocalTimeBefore:yyyy-MM-dd HH:mm:ss}");
            if (!string.IsNullOrWhiteSpace(result.ServerHost))
            {
                builder.AppendLine("服务器：" + result.ServerHost);
            }

            if (result.NetworkTimeUtc.HasValue)
            {
                // The network time arrives in UTC and is shown in local time so it compares
                // directly with the line above.
                builder.AppendLine($"网络时间：{result.NetworkTimeUtc.Value.ToLocalTime():yyyy-MM-dd HH:mm:ss}");
            }

            if (result.Offset.HasValue)
            {
                // F0 rounds to whole milliseconds, e.g. an offset of 12.6 ms is shown as 13 ms.
                builder.AppendLine($"时间偏差：{result.Offset.Value.TotalMilliseconds:F0} ms");
            }

            if (result.RoundtripTime.HasValue)
            {
                builder.AppendLine($"往返延迟：{result.RoundtripTime.Value.TotalMilliseconds:F0} ms");
            }

            // The log is replaced rather than appended, so only the latest result is visible.
            _logTextBox.Text = builder.ToString();
        }

        private void UpdateServerDescription()
        {
            // SelectedItem is null when the list is empty or nothing is selected, which clears the
            // label.
            var server = _serverComboBox.SelectedItem as TimeSyncServer;
            if (server == null)
            {
                _serverDetailLabel.Text = string.Empty;
                return;
            }

            _serverDetailLabel.Text = server.Provider + " · " + server.Description;
        }

        private void SetBusyState(bool busy)
        {
            // Close stays enabled while busy; the form can be closed during a sync, which is why
            // OnSyncCompleted checks the handle.
            _syncNowButton.Enabled = !busy;
            _saveButton.Enabled = !busy;
            _serverComboBox.Enabled = !busy;
            // The custom host box is re-enabled only if custom mode is still checked, keeping the
            // rule set by ToggleCustomServer.
            _customServerTextBox.Enabled = !busy && _customServerCheckBox.Checked;
            _progressBar.Visible = busy;
            UseWaitCursor = busy;
        }

        private void OnSyncCompleted(object? sender, TimeSyncResult result)
        {
            // The event can fire from another thread, before the handle exists or after the form
            // is gone. BeginInvoke needs a live handle.
            if (!IsHandleCreated)
            {
                return;
            }

            try
            {
                // Marshals to the UI thread. Exceptions are swallowed because a race with form
                // disposal must not crash the sync caller.
                BeginInvoke(new Action(() => UpdateStatus(result)));
            }
            catch
            {
            }
        }

        private Icon LoadTimeSyncIcon()
        {
            try
            {
                var filePath = Path.Combine(AppPaths.BaseDirectory, "logo.ico");
                if (File.Exists(filePath))
                {
                    // The Icon is created from the file each time this runs.
                    return new Icon(filePath);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogWarning("加载时间同步工具图标失败", ex);
            }

            // Fallback when the file is absent or fails to load, so the window always has an icon.
            return SystemIcons.Information;
        }

    }
}
