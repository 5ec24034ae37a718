/*
 * Builds a modal settings dialog with four tabs and moves values between its controls and several
 * stores: the per-user Windows Run registry key, AppConfig, UserSettings, the log file, and the
 * local-mode, shortcut and autorun managers. The constructor sets up the form, builds every
 * control, wires handlers and then loads current values, so handlers are already attached while
 * values are loaded. The close-to-tray, update-check and log-size controls save on each change.
 * Startup, run mode and cloud source are written only when OK or Apply runs ApplyAllSettings. OK
 * closes the dialog only when that apply succeeds, while Cancel closes it without writing anything
 * further.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Management;
using System.Text;
using System.Windows.Forms;
using _ixlato.Core.Configuration;
using _ixlato.Core.Interfaces;
using _ixlato.Core.Managers;
using _ixlato.Core.Models;

namespace _ixlato.UI.Forms
{
    public class SoftwareSettingsDialog : Form
    {
        #region 控件定义

        /// <summary>
        /// Hosts the four tab pages; it is created in InitializeUI before any tab builder runs,
        /// because each builder adds its own page to it.
        /// </summary>
        private TabControl _tabControl;
        private TabPage _generalTabPage;
        private TabPage _autorunTabPage;
        private TabPage _thirdPartyToolsTabPage;
        private TabPage _logCleanupTabPage;

        // 常规设置
        private CheckBox _startupCheckBox;
        /// <summary>
        /// Shows the state of the startup check box rather than the registry; UpdateStartupStatus
        /// rewrites it whenever the box changes or a startup apply finishes.
        /// </summary>
        private Label _startupStatusLabel;

        // 关闭设置
        private CheckBox _minimizeToTrayCheckBox;
        /// <summary>
        /// Fixed help text for the close-to-tray option; only InitializeGeneralTab sets it.
        /// </summary>
        private Label _minimizeToTrayLabel;

        // 检查更新
        private CheckBox _checkUpdateOnStartupCheckBox;
        private Label _checkUpdateLabel;

        // 日志清理
        private Label _logCleanupSizeLabel;
        /// <summary>
        /// Holds the limit in whole megabytes, from 1 to 1024; its ValueChanged handler saves each
        /// change straight to AppConfig.
        /// </summary>
        private NumericUpDown _logCleanupSizeNumericUpDown;
        private Label _currentLogSizeLabel;
        /// <summary>
        /// Receives the formatted log size from UpdateCurrentLogSize, or a failure text in red.
        /// </summary>
        private Label _currentLogSizeValueLabel;
        private Button _deleteLogButton;
        private Label _logCleanupInfoLabel;

        // 快捷方式
        private Label _shortcutStatusLabel;
        /// <summary>
        /// UpdateShortcutStatus sets the enabled state of the create and delete buttons together,
        /// so only the action that matches the current shortcut state is offered.
        /// </summary>
        private Button _createShortcutButton;
        private Button _deleteShortcutButton;

        // 自动任务
        private Label _autorunInfoLabel;
        private Button _manageAutorunButton;
        /// <summary>
        /// Summarises task counts from AutorunTaskManager; it is refreshed during loading and again
        /// after the task manager dialog closes.
        /// </summary>
        private Label _autorunStatusLabel;

        // 第三方工具设置（模式选项）
        private RadioButton _cloudModeRadioButton;
        /// <summary>
        /// The three mode buttons share one group box, and ApplyThirdPartyToolsSettings maps
        /// whichever one is checked to the stored string Cloud, Diy or Local.
        /// </summary>
        private RadioButton _diyModeRadioButton;
        private RadioButton _localModeRadioButton;
        private Label _localModeInfoLabel;
        private Button _syncToLocalButton;
        /// <summary>
        /// Shows whether local data is present; both UpdateSyncStatus and the sync handler write
        /// it.
        /// </summary>
        private Label _syncStatusLabel;
        private Label _cloudSourceLabel;
        /// <summary>
        /// Editable cloud source address; on apply it is saved trimmed, and a blank entry is
        /// replaced by the built-in default.
        /// </summary>
        private TextBox _cloudSourceTextBox;
        private Label _diyModeInfoLabel;
        private Button _openDiyFolderButton;
        private Button _openDiyEditorButton;
        private Button _openCloudEditorButton;

        // 按钮
        private Button _okButton;
        /// <summary>
        /// Carries DialogResult.Cancel, so clicking it closes the modal dialog without any handler
        /// and without applying pending values.
        /// </summary>
        private Button _cancelButton;
        /// <summary>
        /// Runs the same apply as OK but keeps the dialog open.
        /// </summary>
        private Button _applyButton;

        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        public SoftwareSettingsDialog()
        {
            // Sets form-level size, border, icon and title before any child control exists.
            InitializeComponent();
            InitializeUI();
            // Handlers are attached before LoadCurrentSettings, so assigning loaded values raises
            // the controls' change events; for the controls that save immediately, this writes a
            // loaded value back only when it differs from the control's initial value.
            SetupEventHandlers();
            LoadCurrentSettings();
        }

        /// <summary>
        /// 初始化组件
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SoftwareSettingsDialog));
            this.SuspendLayout();
            // 
            // SoftwareSettingsDialog
            // 
            this.ClientSize = new System.Drawing.Size(484, 620);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SoftwareSettingsDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "软件设置";
            this.ResumeLayout(false);

        }

        /// <summary>
        /// 初始化UI
        /// </summary>
        private void InitializeUI()
        {
            // 创建选项卡控件
            _tabControl = new TabControl
            {
                Location = new Point(12, 12),
                Size = new Size(460, 560),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };

            // 初始化各个选项卡
            InitializeGeneralTab();
            // Each builder appends its page to _tabControl, so this call order fixes the tab order
            // that follows the general tab.
            InitializeAutorunTab();
            InitializeThirdPartyToolsTab();
            InitializeLogCleanupTab();

            // 创建按钮
            _okButton = new Button
            {
                Location = new Point(235, 580),
                Size = new Size(75, 25),
                Text = "确定",
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right
            };

            // The buttons sit at x 235, 316 and 397 with width 75, which leaves 6 pixels between
            // them. The last one ends at 472, the same right edge as the tab control (12 plus
            // 460). Their y of 580 lies just below the tab control's bottom at 572.
            _cancelButton = new Button
            {
                Location = new Point(316, 580),
                Size = new Size(75, 25),
                Text = "取消",
                DialogResult = DialogResult.Cancel,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right
            };

            _applyButton = new Button
            {
                Location = new Point(397, 580),
                Size = new Size(75, 25),
                Text = "应用",
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right
            };

            // 添加控件到窗体
            Controls.AddRange(new Control[]
            {
                _tabControl, _okButton, _cancelButton, _applyButton
            });
        }

        /// <summary>
        /// 初始化常规设置选项卡
        /// </summary>
        private void InitializeGeneralTab()
        {
            // Four group boxes are stacked at y 20, 140, 260 and 360 inside a 400-pixel width.
            _generalTabPage = new TabPage("常规设置");

            // 开机启动设置
            GroupBox startupGroupBox = new GroupBox
            {
                Location = new Point(20, 20),
                Size = new Size(400, 100),
                Text = "开机启动"
            };

            // Its state reaches the registry only on apply; toggling the box by itself changes
            // just the status label.
            _startupCheckBox = new CheckBox
            {
                Location = new Point(20, 30),
                Size = new Size(200, 20),
                Text = "随系统启动运行"
            };

            // Blue means not set; UpdateStartupStatus turns it green when the box is checked.
            _startupStatusLabel = new Label
            {
                Location = new Point(20, 55),
                Size = new Size(360, 20),
                Text = "状态：未设置",
                ForeColor = Color.Blue
            };

            startupGroupBox.Controls.AddRange(new Control[] { _startupCheckBox, _startupStatusLabel });

            // 关闭设置
            GroupBox closeGroupBox = new GroupBox
            {
                Location = new Point(20, 140),
                Size = new Size(400, 100),
                Text = "关闭设置"
            };

            // Unlike the startup box, this one is saved to AppConfig as soon as it changes.
            _minimizeToTrayCheckBox = new CheckBox
            {
                Location = new Point(20, 30),
                Size = new Size(200, 20),
                Text = "关闭按钮最小化到托盘"
            };

            _minimizeToTrayLabel = new Label
            {
                Location = new Point(20, 55),
                Size = new Size(360, 20),
                Text = "启用后，点击关闭按钮将最小化到托盘；禁用则直接退出程序",
                ForeColor = Color.Gray
            };

            closeGroupBox.Controls.AddRange(new Control[] { _minimizeToTrayCheckBox, _minimizeToTrayLabel });

            // 快捷方式管理
            GroupBox shortcutGroupBox = new GroupBox
            {
                Location = new Point(20, 260),
                Size = new Size(400, 80),
                Text = "桌面快捷方式"
            };

            // Placeholder text that stays until UpdateShortcutStatus runs during loading.
            _shortcutStatusLabel = new Label
            {
                Location = new Point(20, 25),
                Size = new Size(360, 20),
                Text = "状态：检查中...",
                ForeColor = Color.Blue
            };

            _createShortcutButton = new Button
            {
                Location = new Point(20, 50),
                Size = new Size(100, 25),
                Text = "创建快捷方式"
            };

            _deleteShortcutButton = new Button
            {
                Location = new Point(130, 50),
                Size = new Size(100, 25),
                Text = "删除快捷方式"
            };

            shortcutGroupBox.Controls.AddRange(new Control[] { _shortcutStatusLabel, _createShortcutButton, _deleteShortcutButton });

            // 检查更新设置
            GroupBox checkUpdateGroupBox = new GroupBox
            {
                Location = new Point(20, 360),
                Size = new Size(400, 80),
                Text = "检查更新"
            };

            // Saves through UserSettings on each change rather than through AppConfig.
            _checkUpdateOnStartupCheckBox = new CheckBox
            {
                Location = new Point(20, 30),
                Size = new Size(200, 20),
                Text = "启动时检查更新"
            };

            _checkUpdateLabel = new Label
            {
                Location = new Point(20, 55),
                Size = new Size(360, 20),
                Text = "启用后，软件启动时会自动检查是否有新版本",
                ForeColor = Color.Gray
            };

            checkUpdateGroupBox.Controls.AddRange(new Control[] { _checkUpdateOnStartupCheckBox, _checkUpdateLabel });

            // 添加到常规设置选项卡
            _generalTabPage.Controls.AddRange(new Control[] { startupGroupBox, closeGroupBox, shortcutGroupBox, checkUpdateGroupBox });
            _tabControl.TabPages.Add(_generalTabPage);
        }

        /// <summary>
        /// 初始化自动任务选项卡
        /// </summary>
        private void InitializeAutorunTab()
        {
            _autorunTabPage = new TabPage("自动任务");

            _autorunInfoLabel = new Label
            {
                Location = new Point(20, 20),
                Size = new Size(400, 60),
                Text = "自动任务管理\n\n在这里可以统一管理所有工具的自动运行任务，包括定时关机、系统清理、文件备份等。每个工具都可以设置独立的执行计划。",
                ForeColor = Color.Blue
            };

            // The font is built from the form's current font with bold style; the other emphasised
            // buttons use the same pattern.
            _manageAutorunButton = new Button
            {
                Location = new Point(20, 100),
                Size = new Size(120, 35),
                Text = "管理自动任务",
                BackColor = Color.LightBlue,
                Font = new Font(Font, FontStyle.Bold)
            };

            // UpdateAutorunStatus replaces this text during LoadCurrentSettings.
            _autorunStatusLabel = new Label
            {
                Location = new Point(20, 150),
                Size = new Size(400, 40),
                Text = "正在加载任务状态...",
                ForeColor = Color.Gray
            };

            _autorunTabPage.Controls.AddRange(new Control[] { _autorunInfoLabel, _manageAutorunButton, _autorunStatusLabel });
            _tabControl.TabPages.Add(_autorunTabPage);
        }

        /// <summary>
        /// 初始化第三方工具设置选项卡
        /// </summary>
        private void InitializeThirdPartyToolsTab()
        {
            _thirdPartyToolsTabPage = new TabPage("第三方工具设置");

            // 模式选择区域
            GroupBox modeGroupBox = new GroupBox
            {
                Location = new Point(20, 20),
                Size = new Size(400, 200),
                Text = "运行模式"
            };

            // Checked at creation so that a mode is selected before LoadThirdPartyToolsSettings
            // overwrites all three states.
            _cloudModeRadioButton = new RadioButton
            {
                Location = new Point(20, 30),
                Size = new Size(350, 20),
                Text = "云端模式",
                Checked = true
            };

            // The description labels are local variables because their text never changes after
            // creation.
            Label cloudDescLabel = new Label
            {
                Location = new Point(40, 55),
                Size = new Size(360, 30),
                Text = "每次打开软件时从云端读取配置文件，需要手动下载工具",
                ForeColor = Color.Gray
            };

            _cloudSourceLabel = new Label
            {
                Location = new Point(40, 90),
                Size = new Size(80, 20),
                Text = "云端源：",
                TextAlign = ContentAlignment.MiddleLeft
            };

            // The initial text matches the default used when loading with no stored source and
            // when saving a blank value; LoadThirdPartyToolsSettings replaces it with the stored
            // address.
            _cloudSourceTextBox = new TextBox
            {
                Location = new Point(120, 88),
                Size = new Size(280, 23),
                Text = "https://www.toolcloud.example/cloud/yuan/fenlei.txt"
            };

            _diyModeRadioButton = new RadioButton
            {
                Location = new Point(20, 120),
                Size = new Size(350, 20),
                Text = "DIY模式"
            };

            Label diyDescLabel = new Label
            {
                Location = new Point(40, 145),
                Size = new Size(360, 30),
                Text = "使用本地DIY目录的配置文件，完全自定义工具列表",
                ForeColor = Color.Gray
            };

            // Has no description label of its own; its explanation sits in the local-mode group
            // box below.
            _localModeRadioButton = new RadioButton
            {
                Location = new Point(20, 175),
                Size = new Size(350, 20),
                Text = "本地模式"
            };

            modeGroupBox.Controls.AddRange(new Control[] {
                _cloudModeRadioButton, cloudDescLabel,
                _cloudSourceLabel, _cloudSourceTextBox,
                _diyModeRadioButton, diyDescLabel,
                _localModeRadioButton
            });

            // DIY模式区域
            GroupBox diyGroupBox = new GroupBox
            {
                Location = new Point(20, 240),
                Size = new Size(400, 130),
                Text = "DIY模式设置"
            };

            _diyModeInfoLabel = new Label
            {
                Location = new Point(20, 25),
                Size = new Size(360, 35),
                Text = "DIY模式配置文件保存在 Data\\DIY 目录。\n使用内置编辑器管理分类和软件。",
                ForeColor = Color.Blue
            };

            _openDiyFolderButton = new Button
            {
                Location = new Point(20, 60),
                Size = new Size(120, 25),
                Text = "打开DIY文件夹",
                BackColor = Color.LightGreen,
                Font = new Font(Font, FontStyle.Bold)
            };

            _openDiyEditorButton = new Button
            {
                Location = new Point(150, 60),
                Size = new Size(120, 25),
                Text = "打开DIY编辑器",
                BackColor = Color.LightBlue,
                Font = new Font(Font, FontStyle.Bold)
            };
            // These two click handlers are attached here rather than in SetupEventHandlers, which
            // does not touch them.
            _openDiyEditorButton.Click += OpenDiyEditorButton_Click;

            _openCloudEditorButton = new Button
            {
                Location = new Point(20, 95),
                Size = new Size(250, 25),
                Text = "打开云端编辑器",
                BackColor = Color.Orange,
                Font = new Font(Font, FontStyle.Bold)
            };
            _openCloudEditorButton.Click += OpenCloudEditorButton_Click;

            diyGroupBox.Controls.AddRange(new Control[] {
                _diyModeInfoLabel,
                _openDiyFolderButton,
                _openDiyEditorButton,
                _openCloudEditorButton
            });

            // 本地模式区域
            GroupBox localGroupBox = new GroupBox
            {
                Location = new Point(20, 390),
                Size = new Size(400, 160),
                Text = "本地模式设置"
            };

            _localModeInfoLabel = new Label
            {
                Location = new Point(20, 25),
                Size = new Size(360, 50),
                Text = "本地模式会自动下载所有配置文件和软件包到本地。\n配置文件保存在 Data 目录，软件包保存在 tool 目录。\n启用本地模式后，软件将完全离线运行。",
                ForeColor = Color.Blue
            };

            // Starts an asynchronous sync; the local-mode radio button also calls the same handler
            // when the user agrees to sync.
            _syncToLocalButton = new Button
            {
                Location = new Point(20, 85),
                Size = new Size(120, 35),
                Text = "同步到本地",
                BackColor = Color.LightBlue,
                Font = new Font(Font, FontStyle.Bold)
            };

            // UpdateSyncStatus replaces this initial text when the third-party settings load.
            _syncStatusLabel = new Label
            {
                Location = new Point(20, 125),
                Size = new Size(360, 30),
                Text = "状态：未同步",
                ForeColor = Color.Gray
            };

            localGroupBox.Controls.AddRange(new Control[] {
                _localModeInfoLabel,
                _syncToLocalButton,
                _syncStatusLabel
            });

            _thirdPartyToolsTabPage.Controls.AddRange(new Control[] { modeGroupBox, diyGroupBox, localGroupBox });
            _tabControl.TabPages.Add(_thirdPartyToolsTabPage);
        }

        /// <summary>
        /// 初始化日志清理选项卡
        /// </summary>
        private void InitializeLogCleanupTab()
        {
            _logCleanupTabPage = new TabPage("日志清理");

            // 日志大小限制设置
            GroupBox logSizeGroupBox = new GroupBox
            {
                Location = new Point(20, 20),
                Size = new Size(400, 80),
                Text = "日志文件大小限制"
            };

            _logCleanupSizeLabel = new Label
            {
                Location = new Point(20, 30),
                Size = new Size(150, 20),
                Text = "最大文件大小：",
                TextAlign = ContentAlignment.MiddleLeft
            };

            // The value starts at 1, the same default LoadLogCleanupSettings uses when no size is
            // stored.
            _logCleanupSizeNumericUpDown = new NumericUpDown
            {
                Location = new Point(170, 28),
                Size = new Size(80, 25),
                Minimum = 1,
                Maximum = 1024,
                Value = 1,
                DecimalPlaces = 0
            };

            Label mbLabel = new Label
            {
                Location = new Point(260, 30),
                Size = new Size(50, 20),
                Text = "MB",
                TextAlign = ContentAlignment.MiddleLeft
            };

            Label logSizeInfoLabel = new Label
            {
                Location = new Point(20, 55),
                Size = new Size(360, 20),
                Text = "当日志文件大小超过此值时，程序启动时会自动删除日志文件",
                ForeColor = Color.Gray,
                Font = new Font(Font, FontStyle.Regular)
            };

            logSizeGroupBox.Controls.AddRange(new Control[] { _logCleanupSizeLabel, _logCleanupSizeNumericUpDown, mbLabel, logSizeInfoLabel });

            // 当前日志文件信息
            GroupBox logInfoGroupBox = new GroupBox
            {
                Location = new Point(20, 120),
                Size = new Size(400, 80),
                Text = "当前日志文件"
            };

            _currentLogSizeLabel = new Label
            {
                Location = new Point(20, 25),
                Size = new Size(120, 20),
                Text = "文件大小：",
                TextAlign = ContentAlignment.MiddleLeft
            };

            // Holds a size string from LogManager; it is filled first in LoadLogCleanupSettings
            // and again in OnLoad.
            _currentLogSizeValueLabel = new Label
            {
                Location = new Point(140, 25),
                Size = new Size(200, 20),
                Text = "计算中...",
                ForeColor = Color.Blue,
                Font = new Font(Font, FontStyle.Bold)
            };

            _deleteLogButton = new Button
            {
                Location = new Point(20, 50),
                Size = new Size(120, 30),
                Text = "立即删除",
                BackColor = Color.FromArgb(220, 53, 69),
                ForeColor = Color.White,
                UseVisualStyleBackColor = false
            };

            logInfoGroupBox.Controls.AddRange(new Control[] { _currentLogSizeLabel, _currentLogSizeValueLabel, _deleteLogButton });


            // 日志清理说明
            _logCleanupInfoLabel = new Label
            {
                Location = new Point(20, 220),
                Size = new Size(400, 80),
                Text = "说明：\n• 程序启动时会自动检查日志文件大小\n• 当日志文件大小超过设定的最大值时，会自动删除日志文件\n• 点击\"立即删除\"按钮可手动删除当前日志文件",
                ForeColor = Color.Gray
            };

            _logCleanupTabPage.Controls.AddRange(new Control[] { logSizeGroupBox, logInfoGroupBox, _logCleanupInfoLabel });
            _tabControl.TabPages.Add(_logCleanupTabPage);
        }

        /// <summary>
        /// 设置事件处理器
        /// </summary>
        private void SetupEventHandlers()
        {
            // The check boxes and the numeric box also raise these change events for programmatic
            // assignments, which LoadCurrentSettings makes right after this method.
            _startupCheckBox.CheckedChanged += StartupCheckBox_CheckedChanged;
            _minimizeToTrayCheckBox.CheckedChanged += MinimizeToTrayCheckBox_CheckedChanged;
            _checkUpdateOnStartupCheckBox.CheckedChanged += CheckUpdateOnStartupCheckBox_CheckedChanged;
            _logCleanupSizeNumericUpDown.ValueChanged += LogCleanupSizeNumericUpDown_ValueChanged;
            _deleteLogButton.Click += DeleteLogButton_Click;
            _manageAutorunButton.Click += ManageAutorunButton_Click;
            _createShortcutButton.Click += CreateShortcutButton_Click;
            _deleteShortcutButton.Click += DeleteShortcutButton_Click;

            // 模式选择事件
            _cloudModeRadioButton.CheckedChanged += CloudModeRadioButton_CheckedChanged;
            _diyModeRadioButton.CheckedChanged += DiyModeRadioButton_CheckedChanged;
            _localModeRadioButton.CheckedChanged += LocalModeRadioButton_CheckedChanged;
            _syncToLocalButton.Click += SyncToLocalButton_Click;
            _openDiyFolderButton.Click += OpenDiyFolderButton_Click;

            // OK and Apply share ApplyAllSettings; Cancel needs no handler because of its
            // DialogResult.
            _okButton.Click += OkButton_Click;
            _applyButton.Click += ApplyButton_Click;
        }

        /// <summary>
        /// 加载当前设置
        /// </summary>
        private void LoadCurrentSettings()
        {
            // 设置当前状态
            _startupCheckBox.Checked = IsStartupEnabled();
            // The label follows the box, which was just set from the registry, so at load time it
            // reflects the real Run entry.
            UpdateStartupStatus();

            // 加载最小化到托盘设置
            var config = AppConfig.Instance;
            // A missing key reads as true, so close-to-tray is on by default. A stored true
            // changes the box from its unchecked start, which fires the save handler and writes
            // true back.
            _minimizeToTrayCheckBox.Checked = config.GetBool("AppSettings", "CloseToTray", true);

            // 加载检查更新设置
            _checkUpdateOnStartupCheckBox.Checked = UserSettings.CheckUpdateOnStartup;

            // 加载日志清理设置
            LoadLogCleanupSettings();

            // 加载快捷方式状态
            UpdateShortcutStatus();

            // 加载自动任务状态
            UpdateAutorunStatus();

            // 加载第三方工具设置
            LoadThirdPartyToolsSettings();
        }

        /// <summary>
        /// 加载第三方工具设置
        /// </summary>
        private void LoadThirdPartyToolsSettings()
        {
            var config = AppConfig.Instance;
            // Each button is set by an exact, case-sensitive comparison, so an unrecognised mode
            // string leaves all three unchecked; ApplyThirdPartyToolsSettings then saves Cloud.
            var mode = config.GetString("ThirdPartyTools", "Mode", "Cloud");

            // Cloud is assigned first, so with Diy stored the cloud button goes false before the
            // DIY button goes true. With Local stored, the local button's handler runs here and
            // performs its sync check.
            _cloudModeRadioButton.Checked = mode == "Cloud";
            _diyModeRadioButton.Checked = mode == "Diy";
            _localModeRadioButton.Checked = mode == "Local";

            // 加载云端源
            var cloudSourceUrl = config.GetString("ThirdPartyTools", "CloudSourceUrl",
                "https://www.toolcloud.example/cloud/yuan/fenlei.txt");
            _cloudSourceTextBox.Text = cloudSourceUrl;

            // The label depends only on LocalModeManager, not on which mode is selected.
            UpdateSyncStatus();
        }
        /// <summary>
        /// 更新同步状态显示
        /// </summary>
        private void UpdateSyncStatus()
        {
            // Called after loading and in the finally block of every sync attempt, so the label
            // ends up showing whether local data is available.
            if (LocalModeManager.IsLocalModeAvailable())
            {
                _syncStatusLabel.Text = "状态：已同步到本地";
                _syncStatusLabel.ForeColor = Color.Green;
            }
            else
            {
                _syncStatusLabel.Text = "状态：未同步，需要先同步到本地才能使用本地模式";
                _syncStatusLabel.ForeColor = Color.Orange;
            }
        }
        /// <summary>
        /// 云端模式单选按钮改变事件
        /// </summary>
        private void CloudModeRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Runs on both check and uncheck. Only the newly checked button clears its siblings,
            // so the follow-up events raised by those clears do nothing further.
            if (_cloudModeRadioButton.Checked)
            {
                _diyModeRadioButton.Checked = false;
                _localModeRadioButton.Checked = false;
            }
        }

        /// <summary>
        /// DIY模式单选按钮改变事件
        /// </summary>
        private void DiyModeRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Same pattern as the cloud handler, applied to the DIY button.
            if (_diyModeRadioButton.Checked)
            {
                _cloudModeRadioButton.Checked = false;
                _localModeRadioButton.Checked = false;
            }
        }

        /// <summary>
        /// 本地模式单选按钮改变事件
        /// </summary>
        private void LocalModeRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Besides clearing its siblings, selecting local mode checks whether local data exists
            // and, if not, offers to sync.
            if (_localModeRadioButton.Checked)
            {
                _cloudModeRadioButton.Checked = false;
                _diyModeRadioButton.Checked = false;

                // 检查是否已同步
                if (!LocalModeManager.IsLocalModeAvailable())
                {
                    // Yes starts the sync without waiting for it, because the sync handler is
                    // async void and returns at its first await. No moves the selection back to
                    // cloud mode.
                    var result = MessageBox.Show(
                        this,
                        "本地模式需要先同步配置文件到本地。\n\n是否现在同步？",
                        "提示",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question);

                    if (result == DialogResult.Yes)
                    {
                        // 触发同步
                        SyncToLocalButton_Click(sender, e);
                    }
                    else
                    {
                        // 用户不同步，切换回云端模式
                        _cloudModeRadioButton.Checked = true;
                        _localModeRadioButton.Checked = false;
                    }
                }
            }
        }

        /// <summary>
        /// 打开DIY编辑器按钮点击事件
        /// </summary>
        private void OpenDiyEditorButton_Click(object sender, EventArgs e)
        {
            try
            {
                // The editor is shown modally and disposed when it closes.
                using (var editor = new DiyEditorForm())
                {
                    editor.ShowDialog(this);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, $"打开DIY编辑器失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// 打开DIY文件夹按钮点击事件
        /// </summary>
        private void OpenDiyFolderButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Creates the DIY directory first, so explorer has a folder to open even on first
                // use.
                AppPaths.EnsureDiyDirectoryExists();
                var diyPath = AppPaths.DiyDirectory;
                Process.Start("explorer.exe", diyPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, $"打开DIY文件夹失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// 打开云端编辑器按钮点击事件
        /// </summary>
        private void OpenCloudEditorButton_Click(object sender, EventArgs e)
        {
            try
            {
                // 使用默认浏览器打开
                var startInfo = new ProcessStartInfo
                {
                    FileName = "https://www.toolcloud.example/yuan.html",
                    UseShellExecute = true
                };
                // UseShellExecute true lets the shell open the address in the default browser;
                // starting an address as a plain file name needs it.
                Process.Start(startInfo);
                LogManager.LogInfo("已打开云端编辑器：https://www.toolcloud.example/yuan.html");
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, $"打开云端编辑器失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                LogManager.LogError("打开云端编辑器失败", ex);
            }
        }

        /// <summary>
        /// 同步到本地按钮点击事件
        /// </summary>
        private async void SyncToLocalButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Disables the button during the sync so it can't start twice; the finally block
                // restores it on every outcome.
                _syncToLocalButton.Enabled = false;
                _syncToLocalButton.Text = "同步中...";
                _syncStatusLabel.Text = "状态：正在同步...";
                _syncStatusLabel.ForeColor = Color.Blue;

                // A Progress<T> created on the UI thread posts each report back to that thread, so
                // the label can be set directly; DoEvents pumps pending messages so the new text
                // is painted.
                var progress = new Progress<string>(message =>
                {
                    _syncStatusLabel.Text = $"状态：{message}";
                    Application.DoEvents();
                });

                // A reported failure comes back as false, and the call can also throw. Both paths
                // show an error, but only the exception path logs here.
                var success = await LocalModeManager.SyncAllToLocalAsync(progress);

                if (success)
                {
                    // The finally block's UpdateSyncStatus overwrites this text, so it lasts only
                    // while the message box is open.
                    _syncStatusLabel.Text = "状态：同步完成！";
                    _syncStatusLabel.ForeColor = Color.Green;

                    MessageBox.Show(
                        this,
                        "所有配置文件和软件包已成功同步到本地！\n\n切换到本地模式后即可离线使用。",
                        "同步成功",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                }
                else
                {
                    _syncStatusLabel.Text = "状态：同步失败，请查看日志";
                    _syncStatusLabel.ForeColor = Color.Red;

                    MessageBox.Show(
                        this,
                        "同步失败，请查看日志文件了解详情。",
                        "同步失败",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                // Puts the exception message into the label before the message box opens;
                // UpdateSyncStatus in the finally block then replaces it.
                _syncStatusLabel.Text = $"状态：同步失败 - {ex.Message}";
                _syncStatusLabel.ForeColor = Color.Red;

                MessageBox.Show(
                    this,
                    $"同步时发生错误：{ex.Message}",
                    "错误",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);

                LogManager.LogError("同步到本地失败", ex);
            }
            finally
            {
                _syncToLocalButton.Enabled = true;
                _syncToLocalButton.Text = "同步到本地";
                UpdateSyncStatus();
            }
        }

        /// <summary>
        /// 检查开机启动是否已设置
        /// </summary>
        private bool IsStartupEnabled()
        {
            try
            {
                // Opens the per-user Run key read-only; a missing key yields null and counts as
                // disabled.
                using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                    "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", false))
                {
                    if (key != null)
                    {
                        // The value name "ixlato" must match the name written and deleted in
                        // ApplyStartupSettings.
                        var value = key.GetValue("ixlato") as string;
                        // Any non-empty value counts as enabled; the stored path is not compared
                        // with the current executable.
                        return !string.IsNullOrEmpty(value);
                    }
                }
                return false;
            }
            catch
            {
                // Any registry error, such as denied access, reads as not enabled.
                return false;
            }
        }

        /// <summary>
        /// 管理自动任务按钮点击事件
        /// </summary>
        private void ManageAutorunButton_Click(object sender, EventArgs e)
        {
            try
            {
                // After the modal task manager closes, the summary is recomputed so that edits
                // made there show at once.
                var dialog = new AutorunTaskManagerDialog();
                dialog.ShowDialog(this);

                // 更新状态显示
                UpdateAutorunStatus();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"打开自动任务管理失败：{ex.Message}",
                    "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// 开机启动多选框选择改变事件
        /// </summary>
        private void StartupCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Only the label changes here; ApplyStartupSettings writes the registry later.
            UpdateStartupStatus();
        }

        /// <summary>
        /// 最小化到托盘多选框选择改变事件
        /// </summary>
        private void MinimizeToTrayCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // 保存设置到配置文件
            try
            {
                var config = AppConfig.Instance;
                // Saved immediately, and Cancel does not undo it. Errors while saving are ignored
                // and the box keeps its new state.
                config.SetBool("AppSettings", "CloseToTray", _minimizeToTrayCheckBox.Checked);
                config.SaveConfiguration();
            }
            catch
            {
                // 忽略保存失败
            }
        }

        /// <summary>
        /// 启动时检查更新多选框选择改变事件
        /// </summary>
        private void CheckUpdateOnStartupCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // 保存设置到用户配置
            UserSettings.CheckUpdateOnStartup = _checkUpdateOnStartupCheckBox.Checked;
            // Persists at once through UserSettings, whether the dialog later closes with OK,
            // Apply or Cancel.
            UserSettings.Save();
        }

        /// <summary>
        /// 加载设置时的初始化
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // Refreshing here, after the form has loaded, picks up the log size at display time;
            // LoadLogCleanupSettings already filled it once during construction.
            base.OnLoad(e);
            // 在窗体完全加载后再更新日志文件大小
            UpdateCurrentLogSize();
        }

        /// <summary>
        /// 加载日志清理设置
        /// </summary>
        private void LoadLogCleanupSettings()
        {
            // 加载日志大小限制设置
            var config = AppConfig.Instance;
            var logSizeMB = config.GetInt("AppSettings", "LogCleanupSizeMB", 1);
            // NumericUpDown throws on a value outside 1 to 1024, so the stored size must lie in
            // that range. A stored 5 changes the value from 1, which fires the save handler and
            // writes 5 back.
            _logCleanupSizeNumericUpDown.Value = logSizeMB;

            // 更新当前日志文件大小显示
            UpdateCurrentLogSize();
        }

        /// <summary>
        /// 更新当前日志文件大小显示
        /// </summary>
        private void UpdateCurrentLogSize()
        {
            try
            {
                // Any exception from LogManager turns the label red with a failure text instead of
                // escaping.
                var logSizeFormatted = LogManager.GetLogFileSizeFormatted();
                _currentLogSizeValueLabel.Text = logSizeFormatted;
                _currentLogSizeValueLabel.ForeColor = Color.Blue;
            }
            catch
            {
                _currentLogSizeValueLabel.Text = "获取失败";
                _currentLogSizeValueLabel.ForeColor = Color.Red;
            }
        }

        /// <summary>
        /// 日志大小限制数值改变事件
        /// </summary>
        private void LogCleanupSizeNumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            // 保存设置到配置文件
            try
            {
                var config = AppConfig.Instance;
                // The cast drops any fraction; the range of 1 to 1024 fits easily in an int.
                var sizeMB = (int)_logCleanupSizeNumericUpDown.Value;
                config.SetInt("AppSettings", "LogCleanupSizeMB", sizeMB);
                config.SaveConfiguration();
            }
            catch
            {
                // 忽略保存失败
            }
        }

        /// <summary>
        /// 立即删除日志按钮点击事件
        /// </summary>
        private void DeleteLogButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Asks for confirmation first; declining does nothing.
                var result = MessageBox.Show(
                    this,
                    "确定要立即删除日志文件吗？\n\n此操作不可恢复。",
                    "确认删除",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning);

                if (result == DialogResult.Yes)
                {
                    // A false return covers cases such as a missing or locked file; the size label
                    // is refreshed only after a successful delete.
                    var success = LogManager.DeleteLogFile();
                    if (success)
                    {
                        MessageBox.Show(this, "日志文件已成功删除！", "删除成功", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        UpdateCurrentLogSize();
                    }
                    else
                    {
                        MessageBox.Show(this, "日志文件删除失败，可能文件不存在或正在被使用。", "删除失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, $"删除日志文件时发生错误：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// 确定按钮点击事件
        /// </summary>
        private void OkButton_Click(object sender, EventArgs e)
        {
            // The dialog stays open when applying fails, so the user can change the choice, for
            // example by syncing before selecting local mode.
            if (ApplyAllSettings())
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        /// <summary>
        /// 应用按钮点击事件
        /// </summary>
        private void ApplyButton_Click(object sender, EventArgs e)
        {
            // ApplyAllSettings shows the success or error message itself, so its return value is
            // not needed here.
            ApplyAllSettings();
        }

        /// <summary>
        /// 应用所有设置
        /// </summary>
        private bool ApplyAllSettings()
        {
            // Startup is applied before the third-party settings. A registry failure therefore
            // skips the mode and source save entirely, while a third-party failure leaves the
            // startup value that was already written in place.
            try
            {
                // 应用开机启动设置
                ApplyStartupSettings();

                // 应用第三方工具设置
                ApplyThirdPartyToolsSettings();

                // Shown on every successful apply, including the one OK triggers just before the
                // dialog closes.
                MessageBox.Show("设置已保存", "成功", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"保存设置失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// 应用第三方工具设置
        /// </summary>
        private void ApplyThirdPartyToolsSettings()
        {
            var config = AppConfig.Instance;

            // 保存模式设置
            string mode;
            // Falls back to Cloud when no button is checked, as happens after loading an
            // unrecognised stored mode.
            if (_cloudModeRadioButton.Checked)
                mode = "Cloud";
            else if (_diyModeRadioButton.Checked)
                mode = "Diy";
            else if (_localModeRadioButton.Checked)
                mode = "Local";
            else
                mode = "Cloud";

            // 如果选择本地模式但未同步，警告用户
            if (mode == "Local" && !LocalModeManager.IsLocalModeAvailable())
            {
                // Thrown before anything is written, so neither the mode nor the cloud source
                // changes; ApplyAllSettings shows this message and reports failure.
                throw new Exception("本地模式需要先同步配置文件。请先点击(同步到本地)按钮。");
            }

            config.SetString("ThirdPartyTools", "Mode", mode);

            // 保存云端源
            var cloudSourceUrl = _cloudSourceTextBox.Text.Trim();
            // A box holding only spaces trims to empty, so the built-in default address is saved
            // instead.
            if (string.IsNullOrEmpty(cloudSourceUrl))
            {
                // 如果为空，使用默认值
                cloudSourceUrl = "https://www.toolcloud.example/cloud/yuan/fenlei.txt";
            }
            config.SetString("ThirdPartyTools", "CloudSourceUrl", cloudSourceUrl);

            // One save covers both the mode and the source set above.
            config.SaveConfiguration();

            // 记录日志
            var modeName = mode == "Diy" ? "DIY模式" :
                          mode == "Local" ? "本地模式" : "云端模式";
            LogManager.LogInfo($"第三方工具模式已设置为：{modeName}，云端源：{cloudSourceUrl}");
        }

        /// <summary>
        /// 应用开机启动设置
        /// </summary>
        private void ApplyStartupSettings()
        {
            try
            {
                // Opens the Run key for writing; if the key does not exist, nothing is written and
                // no error is raised.
                using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                    "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
                {
                    if (key != null)
                    {
                        if (_startupCheckBox.Checked)
                        {
                            var executablePath = Application.ExecutablePath;
                            // The path is quoted so that one with spaces, such as C:\Program
                            // Files\App\app.exe, is read as a single command.
                            key.SetValue("ixlato", $"\"{executablePath}\"");
                        }
                        else
                        {
                            // Passing false suppresses the exception when the value is already
                            // absent, so turning startup off twice is harmless.
                            key.DeleteValue("ixlato", false);
                        }
                    }
                }
                // Refreshes the label from the check box once the write has succeeded.
                UpdateStartupStatus();
            }
            catch (Exception ex)
            {
                // Any registry error is rethrown with a prefixed message for ApplyAllSettings to
                // display.
                throw new Exception($"设置开机启动失败：{ex.Message}");
            }
        }

        /// <summary>
        /// 更新开机启动状态显示
        /// </summary>
        private void UpdateStartupStatus()
        {
            if (_startupCheckBox.Checked)
            {
                _startupStatusLabel.Text = "状态：已设置开机启动";
                _startupStatusLabel.ForeColor = Color.Green;
            }
            else
            {
                _startupStatusLabel.Text = "状态：未设置开机启动";
                _startupStatusLabel.ForeColor = Color.Blue;
            }
        }

        /// <summary>
        /// 更新自动任务状态显示
        /// </summary>
        private void UpdateAutorunStatus()
        {
            try
            {
                var taskManager = AutorunTaskManager.Instance;
                var allTasks = taskManager.Tasks;
                // Both counts come from the same task collection. Three tasks with one enabled
                // gives a label of three in total and one enabled, in green; with none enabled the
                // label turns blue.
                var enabledTasks = allTasks.Where(t => t.IsEnabled).ToList();

                if (allTasks.Count == 0)
                {
                    _autorunStatusLabel.Text = "当前没有自动任务";
                    _autorunStatusLabel.ForeColor = Color.Gray;
                }
                else
                {
                    _autorunStatusLabel.Text = $"共 {allTasks.Count} 个任务，{enabledTasks.Count} 个已启用";
                    _autorunStatusLabel.ForeColor = enabledTasks.Count > 0 ? Color.Green : Color.Blue;
                }
            }
            catch (Exception ex)
            {
                // Errors from the task manager appear in the label in red instead of being raised.
                _autorunStatusLabel.Text = $"加载任务状态失败：{ex.Message}";
                _autorunStatusLabel.ForeColor = Color.Red;
            }
        }

        /// <summary>
        /// 创建桌面快捷方式按钮点击事件
        /// </summary>
        private void CreateShortcutButton_Click(object sender, EventArgs e)
        {
            try
            {
                // The status refreshes only on success; a false result leaves the buttons as they
                // were.
                bool result = DesktopShortcutManager.CreateDesktopShortcut();
                if (result)
                {
                    MessageBox.Show("桌面快捷方式创建成功！", "成功", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    UpdateShortcutStatus();
                }
                else
                {
                    MessageBox.Show("桌面快捷方式创建失败！", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"创建桌面快捷方式时发生错误：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// 删除桌面快捷方式按钮点击事件
        /// </summary>
        private void DeleteShortcutButton_Click(object sender, EventArgs e)
        {
            try
            {
                var result = MessageBox.Show("确定要删除桌面快捷方式吗？", "确认删除", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (result == DialogResult.Yes)
                {
                    // Runs only after the user confirms; a false result leaves the status and
                    // buttons unchanged.
                    bool deleteResult = DesktopShortcutManager.DeleteDesktopShortcut();
                    if (deleteResult)
                    {
                        MessageBox.Show("桌面快捷方式删除成功！", "成功", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        UpdateShortcutStatus();
                    }
                    else
                    {
                        MessageBox.Show("桌面快捷方式删除失败！", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"删除桌面快捷方式时发生错误：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// 更新快捷方式状态显示
        /// </summary>
        private void UpdateShortcutStatus()
        {
            try
            {
                // Both queries run before branching, and an existing file wins whatever
                // ShouldCreateDesktopShortcut returns.
                bool exists = DesktopShortcutManager.DesktopShortcutExists();
                bool shouldCreate = DesktopShortcutManager.ShouldCreateDesktopShortcut();

                if (exists)
                {
                    _shortcutStatusLabel.Text = "状态：桌面快捷方式已存在";
                    _shortcutStatusLabel.ForeColor = Color.Green;
                    _createShortcutButton.Enabled = false;
                    _deleteShortcutButton.Enabled = true;
                }
                else if (shouldCreate)
                {
                    // When the file is missing, the second flag only chooses the wording and
                    // colour; creation is enabled in both cases.
                    _shortcutStatusLabel.Text = "状态：桌面快捷方式不存在，可以创建";
                    _shortcutStatusLabel.ForeColor = Color.Blue;
                    _createShortcutButton.Enabled = true;
                    _deleteShortcutButton.Enabled = false;
                }
                else
                {
                    _shortcutStatusLabel.Text = "状态：桌面快捷方式已创建过但文件不存在";
                    _shortcutStatusLabel.ForeColor = Color.Orange;
                    _createShortcutButton.Enabled = true;
                    _deleteShortcutButton.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                // On error both buttons are disabled, so neither action can run while this state
                // stands.
                _shortcutStatusLabel.Text = $"状态：检查失败 - {ex.Message}";
                _shortcutStatusLabel.ForeColor = Color.Red;
                _createShortcutButton.Enabled = false;
                _deleteShortcutButton.Enabled = false;
            }
        }
    }
}
