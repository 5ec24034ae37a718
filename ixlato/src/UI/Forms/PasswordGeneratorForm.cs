/*
 * Generates passwords from user-chosen options, analyzes the strength of one or many passwords,
 * and keeps default generation settings in the application configuration, all in one fixed-size
 * tabbed dialog. The constructor builds the generator, analyzer and settings tabs, wires handlers,
 * seeds the shared _currentOptions from saved settings, and only then creates the status timer.
 * Choosing a template replaces _currentOptions and pushes it into the controls. Generate copies
 * the controls back into it before calling PasswordGenerator. Analysis splits the input into
 * lines, runs PasswordSecurityAnalyzer on a background task and returns to the UI thread with
 * Invoke, while reports rerun the analysis from the current text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using _ixlato.Core.Interfaces;
using _ixlato.Core.Abstract;
using _ixlato.Core.Configuration;
using _ixlato.Core.Models;
using _ixlato.Utils;

namespace _ixlato.UI.Forms
{
    /// <summary>
    /// 专业密码生成器窗体
    /// </summary>
    public class PasswordGeneratorForm : BaseToolForm
    {
        #region 字段和控件
        // 主标签页
        private TabControl _mainTabControl;
        /// <summary>
        /// The three pages are built by the Create*Tab methods and added in this order by
        /// InitializeUI, so the generator page is the one shown when the form opens.
        /// </summary>
        private TabPage _generatorTabPage;
        private TabPage _analyzerTabPage;
        private TabPage _settingsTabPage;

        // 生成器控件
        private GroupBox _templateGroupBox;
        /// <summary>
        /// Holds only display strings and stores no template value with each item, so the selected
        /// position alone decides which template is applied.
        /// </summary>
        private System.Windows.Forms.ComboBox _templateComboBox;
        private GroupBox _lengthGroupBox;
        /// <summary>
        /// The default length box on the settings tab uses the same 1–256 bounds, so a length one
        /// box accepts is always accepted by the other.
        /// </summary>
        private NumericUpDown _lengthNumericUpDown;
        private GroupBox _countGroupBox;
        /// <summary>
        /// Only UpdateOptionsFromUI reads this box and UpdateUIFromOptions never writes it, so the
        /// chosen count survives a template switch.
        /// </summary>
        private NumericUpDown _countNumericUpDown;
        private GroupBox _characterGroupBox;
        private CheckBox _uppercaseCheckBox;
        private CheckBox _lowercaseCheckBox;
        private CheckBox _numbersCheckBox;
        private CheckBox _specialCharsCheckBox;
        /// <summary>
        /// Its text goes into CustomChars as typed, spaces included; how those characters join the
        /// pool is decided by PasswordGenerator.
        /// </summary>
        private TextBox _customCharsTextBox;
        private GroupBox _optionsGroupBox;
        private CheckBox _excludeSimilarCheckBox;
        private CheckBox _excludeAmbiguousCheckBox;
        private CheckBox _ensureEachTypeCheckBox;
        private Button _generateButton;
        private GroupBox _resultGroupBox;
        private ListBox _passwordListBox;
        private Button _copySelectedButton;
        private Button _copyAllButton;
        private Button _clearButton;

        // 分析器控件
        private GroupBox _analyzerInputGroupBox;
        /// <summary>
        /// Shared by three paths: the user types into it, AnalyzeStrengthButton_Click fills it from
        /// the generated list, and GenerateAnalysisReport reads it again for copy and export.
        /// </summary>
        private TextBox _analyzePasswordTextBox;
        private Button _analyzeButton;
        private GroupBox _analysisResultGroupBox;
        private Label _strengthLabel;
        /// <summary>
        /// Switches to Marquee while a background analysis runs and back to Continuous when results
        /// are shown, where its Value carries the single or averaged score.
        /// </summary>
        private ProgressBar _strengthProgressBar;
        private Label _entropyLabel;
        private Label _crackTimeLabel;
        /// <summary>
        /// Shows the analyzer's suggestions for one password, but in batch mode it is refilled with
        /// summary lines and a strength distribution instead.
        /// </summary>
        private ListBox _suggestionsListBox;
        private GroupBox _characterStatsGroupBox;
        /// <summary>
        /// In batch mode these five labels show averages with one decimal place rather than whole
        /// counts.
        /// </summary>
        private Label _uppercaseCountLabel;
        private Label _lowercaseCountLabel;
        private Label _numberCountLabel;
        private Label _specialCharCountLabel;
        private Label _uniqueCharCountLabel;

        // 设置控件  
        private GroupBox _defaultSettingsGroupBox;
        /// <summary>
        /// The settings-tab controls mirror five configuration keys. They are written to
        /// configuration only by SaveSettingsButton_Click and are read back into the generator only
        /// at construction, by LoadDefaultSettings.
        /// </summary>
        private NumericUpDown _defaultLengthNumericUpDown;
        private CheckBox _defaultUppercaseCheckBox;
        private CheckBox _defaultLowercaseCheckBox;
        private CheckBox _defaultNumbersCheckBox;
        private CheckBox _defaultSpecialCharsCheckBox;
        private Button _saveSettingsButton;
        private Button _resetSettingsButton;

        // 数据
        private PasswordGenerationOptions _currentOptions;
        /// <summary>
        /// Placed on the generator tab, so status messages raised from the analyzer and settings
        /// tabs also appear here, on a tab that may not be visible at the time.
        /// </summary>
        private Label _operationStatusLabel;
        /// <summary>
        /// A Windows Forms timer, so its Tick runs on the UI thread and can update the status label
        /// directly.
        /// </summary>
        private Timer _statusTimer;
        #endregion

        /// <summary>
        /// 初始化密码生成器窗体
        /// </summary>
        public PasswordGeneratorForm()
        {
            // 初始化UI和事件
            InitializeComponent();
            // InitializeUI must run before SetupEventHandlers and LoadDefaultSettings, because
            // both use controls that InitializeUI creates. The status timer is created last, so
            // nothing in these steps may call ShowStatus before InitializeStatusTimer has run.
            InitializeUI();
            SetupEventHandlers();
            // Runs after SetupEventHandlers but never changes the template combo box, so no
            // template handler fires during loading and the Strong entry stays selected.
            LoadDefaultSettings();
            InitializeStatusTimer();
        }

        #region 基类实现
        /// <summary>
        /// Supplies the base tool form with the display name of this tool.
        /// </summary>
        protected override string GetToolName()
        {
            return "密码生成器";
        }
        #endregion

        #region 界面初始化
        /// <summary>
        /// Every control is placed with fixed Locations and Sizes, so a fixed dialog border with no
        /// maximize box keeps the window at the 900 by 650 size they are laid out for.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 设置窗体属性
            this.Text = "专业密码生成器";
            Size = new Size(900, 650);
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = true;
            Icon = SystemIcons.Shield;
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Each Create*Tab call assigns its page field, so all three must run before the
        /// TabPages.Add calls. The font set on the tab control applies to the tab headers and to
        /// any child that sets no font of its own.
        /// </summary>
        private void InitializeUI()
        {
            // 创建主选项卡控件
            _mainTabControl = new TabControl()
            {
                Dock = DockStyle.Fill,
                Font = new Font("Microsoft YaHei", 9F)
            };

            // 创建生成器选项卡
            CreateGeneratorTab();

            // 创建分析器选项卡
            CreateAnalyzerTab();

            // 创建设置选项卡
            CreateSettingsTab();

            // 添加选项卡到主控件
            _mainTabControl.TabPages.Add(_generatorTabPage);
            _mainTabControl.TabPages.Add(_analyzerTabPage);
            _mainTabControl.TabPages.Add(_settingsTabPage);

            // 添加到窗体
            this.Controls.Add(_mainTabControl);
        }

        /// <summary>
        /// Lays the page out with absolute coordinates: a top row of template, length and count
        /// groups, a row of character, option and custom groups at y 80, the Generate button and
        /// status label near y 180, and the result list from y 230.
        /// </summary>
        private void CreateGeneratorTab()
        {
            _generatorTabPage = new TabPage("密码生成")
            {
                Padding = new Padding(8)
            };

            // 模板组
            _templateGroupBox = new GroupBox()
            {
                Text = "密码模板",
                Location = new Point(8, 8),
                Size = new Size(200, 60),
                Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold)
            };

            // DropDownList forbids typed text, so once SelectedIndex is set the value is always a
            // position in the item list rather than free input.
            _templateComboBox = new ComboBox()
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Location = new Point(8, 20),
                Size = new Size(180, 25),
                Font = new Font("Microsoft YaHei", 9F)
            };
            // Index 0, the custom entry, is treated like every other entry and is also passed
            // through ApplyTemplate, which then decides the options it yields.
            _templateComboBox.Items.AddRange(new string[]
            {
                "自定义",
                "强密码（推荐）",
                "数字密码",
                "字母密码",
                "字母数字密码",
                "PIN码",
                "密码短语"
            });
            // Handlers are attached only later in SetupEventHandlers, so this initial selection
            // raises no TemplateComboBox_SelectedIndexChanged. LoadDefaultSettings applies the
            // Strong template separately.
            _templateComboBox.SelectedIndex = 1; // 默认选择强密码

            _templateGroupBox.Controls.Add(_templateComboBox);

            // 长度组
            _lengthGroupBox = new GroupBox()
            {
                Text = "密码长度",
                Location = new Point(220, 8),
                Size = new Size(100, 60),
                Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold)
            };

            // The initial 12 lasts only until LoadDefaultSettings, which sets the box to the
            // Length that ApplyTemplate returns for the configured default.
            _lengthNumericUpDown = new NumericUpDown()
            {
                Location = new Point(8, 20),
                Size = new Size(80, 25),
                Minimum = 1,
                Maximum = 256,
                Value = 12,
                Font = new Font("Microsoft YaHei", 9F)
            };

            _lengthGroupBox.Controls.Add(_lengthNumericUpDown);

            // 数量组
            _countGroupBox = new GroupBox()
            {
                Text = "生成数量",
                Location = new Point(330, 8),
                Size = new Size(100, 60),
                Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold)
            };

            // Allows up to 1000 passwords per click, and the whole batch is produced before the
            // result list is changed.
            _countNumericUpDown = new NumericUpDown()
            {
                Location = new Point(8, 20),
                Size = new Size(80, 25),
                Minimum = 1,
                Maximum = 1000,
                Value = 1,
                Font = new Font("Microsoft YaHei", 9F)
            };

            _countGroupBox.Controls.Add(_countNumericUpDown);

            // 字符类型组
            _characterGroupBox = new GroupBox()
            {
                Text = "字符类型",
                Location = new Point(8, 80),
                Size = new Size(350, 80),
                Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold)
            };

            // These initial Checked values are overwritten by LoadDefaultSettings, which applies
            // the saved Include* defaults on top of the Strong template.
            _uppercaseCheckBox = new CheckBox()
            {
                Text = "大写字母 (A-Z)",
                Location = new Point(8, 20),
                Size = new Size(120, 20),
                Checked = true,
                Font = new Font("Microsoft YaHei", 9F)
            };

            _lowercaseCheckBox = new CheckBox()
            {
                Text = "小写字母 (a-z)",
                Location = new Point(140, 20),
                Size = new Size(120, 20),
                Checked = true,
                Font = new Font("Microsoft YaHei", 9F)
            };

            _numbersCheckBox = new CheckBox()
            {
                Text = "数字 (0-9)",
                Location = new Point(8, 45),
                Size = new Size(100, 20),
                Checked = true,
                Font = new Font("Microsoft YaHei", 9F)
            };

            // The caption lists sample symbols only; the checkbox sets just IncludeSpecialChars,
            // and the actual symbol set is chosen by PasswordGenerator.
            _specialCharsCheckBox = new CheckBox()
            {
                Text = "特殊字符 (!@#$%^&*)",
                Location = new Point(120, 45),
                Size = new Size(150, 20),
                Checked = true,
                Font = new Font("Microsoft YaHei", 9F)
            };

            _characterGroupBox.Controls.AddRange(new Control[]
            {
                _uppercaseCheckBox, _lowercaseCheckBox, _numbersCheckBox, _specialCharsCheckBox
            });

            // 选项组
            _optionsGroupBox = new GroupBox()
            {
                Text = "生成选项",
                Location = new Point(370, 80),
                Size = new Size(200, 100),
                Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold)
            };

            // The two exclusion boxes and the ensure-each-type box only set flags on the options
            // object; their effect on the generated text is decided by PasswordGenerator.
            _excludeSimilarCheckBox = new CheckBox()
            {
                Text = "排除相似字符",
                Location = new Point(8, 20),
                Size = new Size(140, 20),
                Checked = false,
                Font = new Font("Microsoft YaHei", 9F)
            };

            _excludeAmbiguousCheckBox = new CheckBox()
            {
                Text = "排除歧义字符",
                Location = new Point(8, 45),
                Size = new Size(140, 20),
                Checked = false,
                Font = new Font("Microsoft YaHei", 9F)
            };

            _ensureEachTypeCheckBox = new CheckBox()
            {
                Text = "确保每种类型",
                Location = new Point(8, 70),
                Size = new Size(140, 20),
                Checked = true,
                Font = new Font("Microsoft YaHei", 9F)
            };

            _optionsGroupBox.Controls.AddRange(new Control[]
            {
                _excludeSimilarCheckBox, _excludeAmbiguousCheckBox, _ensureEachTypeCheckBox
            });

            // 自定义字符组
            GroupBox customCharsGroupBox = new GroupBox()
            {
                Text = "自定义字符",
                Location = new Point(580, 80),
                Size = new Size(200, 100),
                Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold)
            };

            // Single-line box with no length limit set; duplicates, or characters already covered
            // by the checkboxes, are passed on exactly as typed.
            _customCharsTextBox = new TextBox()
            {
                Location = new Point(8, 20),
                Size = new Size(180, 25),
                Font = new Font("Microsoft YaHei", 9F)
            };

            customCharsGroupBox.Controls.Add(_customCharsTextBox);

            // 生成按钮
            _generateButton = new Button()
            {
                Text = "生成密码",
                Location = new Point(8, 180),
                Size = new Size(100, 35),
                BackColor = Color.FromArgb(0, 120, 215),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold)
            };

            // 操作状态标签
            _operationStatusLabel = new Label()
            {
                Text = "就绪",
                Location = new Point(120, 190),
                Size = new Size(200, 20),
                Font = new Font("Microsoft YaHei", 9F),
                ForeColor = Color.Green
            };

            // 结果组
            _resultGroupBox = new GroupBox()
            {
                Text = "生成的密码",
                Location = new Point(8, 230),
                Size = new Size(860, 380),
                Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold)
            };

            // MultiExtended allows Shift and Ctrl selection, which Copy Selected relies on to copy
            // several passwords at once.
            _passwordListBox = new ListBox()
            {
                Location = new Point(8, 25),
                Size = new Size(750, 320),
                Font = new Font("Consolas", 9F),
                SelectionMode = SelectionMode.MultiExtended
            };

            _copySelectedButton = new Button()
            {
                Text = "复制选中",
                Location = new Point(770, 25),
                Size = new Size(80, 30),
                Font = new Font("Microsoft YaHei", 9F)
            };

            _copyAllButton = new Button()
            {
                Text = "复制全部",
                Location = new Point(770, 60),
                Size = new Size(80, 30),
                Font = new Font("Microsoft YaHei", 9F)
            };

            _clearButton = new Button()
            {
                Text = "清空",
                Location = new Point(770, 95),
                Size = new Size(80, 30),
                Font = new Font("Microsoft YaHei", 9F)
            };

            // Kept only in a local, so SetupEventHandlers later finds it by its Text. Changing the
            // caption without changing that lookup leaves the button with no handler.
            Button analyzeStrengthButton = new Button()
            {
                Text = "分析强度",
                Location = new Point(770, 130),
                Size = new Size(80, 30),
                BackColor = Color.FromArgb(0, 150, 136),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold)
            };

            _resultGroupBox.Controls.AddRange(new Control[]
            {
                _passwordListBox, _copySelectedButton, _copyAllButton, _clearButton, analyzeStrengthButton
            });

            // 添加所有控件到生成器选项卡
            _generatorTabPage.Controls.AddRange(new Control[]
            {
                _templateGroupBox, _lengthGroupBox, _countGroupBox, _characterGroupBox,
                _optionsGroupBox, customCharsGroupBox, _generateButton, _operationStatusLabel, _resultGroupBox
            });
        }

        /// <summary>
        /// The input group spans the width at the top, and the results group and the character
        /// statistics group sit side by side below it, each 450 pixels tall.
        /// </summary>
        private void CreateAnalyzerTab()
        {
            _analyzerTabPage = new TabPage("密码分析")
            {
                Padding = new Padding(8)
            };

            // 输入组
            _analyzerInputGroupBox = new GroupBox()
            {
                Text = "输入要分析的密码（一行一个，支持批量分析）",
                Location = new Point(8, 8),
                Size = new Size(880, 140),
                Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold)
            };

            // Multiline input with one password per line feeds the batch analysis. Password
            // masking is off so each line can be checked visually.
            _analyzePasswordTextBox = new TextBox()
            {
                Location = new Point(8, 25),
                Size = new Size(750, 100),
                Font = new Font("Consolas", 9F),
                Multiline = true,
                ScrollBars = ScrollBars.Vertical,
                UseSystemPasswordChar = false
            };

            _analyzeButton = new Button()
            {
                Text = "分析密码",
                Location = new Point(770, 25),
                Size = new Size(100, 60),
                BackColor = Color.FromArgb(0, 120, 215),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold)
            };

            // Like the export button below, this button is held only in a local and is bound in
            // SetupEventHandlers through a lookup on its exact caption.
            Button copyResultButton = new Button()
            {
                Text = "复制结果",
                Location = new Point(770, 90),
                Size = new Size(100, 25),
                BackColor = Color.FromArgb(76, 175, 80),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold)
            };

            Button exportResultButton = new Button()
            {
                Text = "导出结果",
                Location = new Point(770, 120),
                Size = new Size(100, 25),
                BackColor = Color.FromArgb(255, 152, 0),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold)
            };

            _analyzerInputGroupBox.Controls.AddRange(new Control[]
            {
                _analyzePasswordTextBox, _analyzeButton, copyResultButton, exportResultButton
            });

            // 分析结果组
            _analysisResultGroupBox = new GroupBox()
            {
                Text = "分析结果",
                Location = new Point(8, 160),
                Size = new Size(430, 450),
                Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold)
            };

            // These initial texts remain until the first analysis. DisplayAnalysisResult and
            // DisplayBatchAnalysisResult both overwrite them, and the batch version adds an
            // average prefix.
            _strengthLabel = new Label()
            {
                Text = "强度: 未分析",
                Location = new Point(8, 25),
                Size = new Size(400, 20),
                Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold)
            };

            // Maximum is 100, so StrengthScore must stay between 0 and 100 or setting Value
            // throws.
            _strengthProgressBar = new ProgressBar()
            {
                Location = new Point(8, 50),
                Size = new Size(400, 20),
                Maximum = 100
            };

            _entropyLabel = new Label()
            {
                Text = "熵值: --",
                Location = new Point(8, 80),
                Size = new Size(200, 20),
                Font = new Font("Microsoft YaHei", 9F)
            };

            _crackTimeLabel = new Label()
            {
                Text = "破解时间: --",
                Location = new Point(220, 80),
                Size = new Size(200, 20),
                Font = new Font("Microsoft YaHei", 9F)
            };

            _suggestionsListBox = new ListBox()
            {
                Location = new Point(8, 110),
                Size = new Size(400, 330),
                Font = new Font("Microsoft YaHei", 8F)
            };

            _analysisResultGroupBox.Controls.AddRange(new Control[]
            {
                _strengthLabel, _strengthProgressBar, _entropyLabel, _crackTimeLabel, _suggestionsListBox
            });

            // 字符统计组
            _characterStatsGroupBox = new GroupBox()
            {
                Text = "字符统计",
                Location = new Point(450, 160),
                Size = new Size(438, 450),
                Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold)
            };

            _uppercaseCountLabel = new Label()
            {
                Text = "大写字母: 0",
                Location = new Point(8, 25),
                Size = new Size(200, 20),
                Font = new Font("Microsoft YaHei", 9F)
            };

            _lowercaseCountLabel = new Label()
            {
                Text = "小写字母: 0",
                Location = new Point(8, 50),
                Size = new Size(200, 20),
                Font = new Font("Microsoft YaHei", 9F)
            };

            _numberCountLabel = new Label()
            {
                Text = "数字: 0",
                Location = new Point(8, 75),
                Size = new Size(200, 20),
                Font = new Font("Microsoft YaHei", 9F)
            };

            _specialCharCountLabel = new Label()
            {
                Text = "特殊字符: 0",
                Location = new Point(8, 100),
                Size = new Size(200, 20),
                Font = new Font("Microsoft YaHei", 9F)
            };

            _uniqueCharCountLabel = new Label()
            {
                Text = "唯一字符: 0",
                Location = new Point(8, 125),
                Size = new Size(200, 20),
                Font = new Font("Microsoft YaHei", 9F)
            };

            _characterStatsGroupBox.Controls.AddRange(new Control[]
            {
                _uppercaseCountLabel, _lowercaseCountLabel, _numberCountLabel,
                _specialCharCountLabel, _uniqueCharCountLabel
            });

            // 添加所有控件到分析器选项卡
            _analyzerTabPage.Controls.AddRange(new Control[]
            {
                _analyzerInputGroupBox, _analysisResultGroupBox, _characterStatsGroupBox
            });
        }

        /// <summary>
        /// The five input controls here correspond to five keys in the PasswordGenerator
        /// configuration section. The label is a local because nothing reads it later.
        /// </summary>
        private void CreateSettingsTab()
        {
            _settingsTabPage = new TabPage("设置")
            {
                Padding = new Padding(8)
            };

            // 默认设置组
            _defaultSettingsGroupBox = new GroupBox()
            {
                Text = "默认生成设置",
                Location = new Point(8, 8),
                Size = new Size(880, 580),
                Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold)
            };

            Label defaultLengthLabel = new Label()
            {
                Text = "默认长度:",
                Location = new Point(20, 30),
                Size = new Size(80, 20),
                Font = new Font("Microsoft YaHei", 9F)
            };

            _defaultLengthNumericUpDown = new NumericUpDown()
            {
                Location = new Point(110, 28),
                Size = new Size(80, 25),
                Minimum = 1,
                Maximum = 256,
                Value = 12,
                Font = new Font("Microsoft YaHei", 9F)
            };

            _defaultUppercaseCheckBox = new CheckBox()
            {
                Text = "默认包含大写字母",
                Location = new Point(20, 70),
                Size = new Size(150, 20),
                Checked = true,
                Font = new Font("Microsoft YaHei", 9F)
            };

            _defaultLowercaseCheckBox = new CheckBox()
            {
                Text = "默认包含小写字母",
                Location = new Point(200, 70),
                Size = new Size(150, 20),
                Checked = true,
                Font = new Font("Microsoft YaHei", 9F)
            };

            _defaultNumbersCheckBox = new CheckBox()
            {
                Text = "默认包含数字",
                Location = new Point(20, 100),
                Size = new Size(150, 20),
                Checked = true,
                Font = new Font("Microsoft YaHei", 9F)
            };

            _defaultSpecialCharsCheckBox = new CheckBox()
            {
                Text = "默认包含特殊字符",
                Location = new Point(200, 100),
                Size = new Size(150, 20),
                Checked = true,
                Font = new Font("Microsoft YaHei", 9F)
            };

            // Save and reset act only on this tab's controls; neither touches the generator tab or
            // _currentOptions.
            _saveSettingsButton = new Button()
            {
                Text = "保存设置",
                Location = new Point(20, 150),
                Size = new Size(100, 35),
                BackColor = Color.FromArgb(0, 120, 215),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold)
            };

            _resetSettingsButton = new Button()
            {
                Text = "重置设置",
                Location = new Point(140, 150),
                Size = new Size(100, 35),
                Font = new Font("Microsoft YaHei", 9F)
            };

            _defaultSettingsGroupBox.Controls.AddRange(new Control[]
            {
                defaultLengthLabel, _defaultLengthNumericUpDown, _defaultUppercaseCheckBox,
                _defaultLowercaseCheckBox, _defaultNumbersCheckBox, _defaultSpecialCharsCheckBox,
                _saveSettingsButton, _resetSettingsButton
            });

            // 添加到设置选项卡
            _settingsTabPage.Controls.Add(_defaultSettingsGroupBox);
        }
        #endregion

        #region 事件处理
        /// <summary>
        /// Eight handlers are bound through fields. The three buttons created as locals are found
        /// by scanning their parent group's Button children for an exact caption.
        /// </summary>
        private void SetupEventHandlers()
        {
            _templateComboBox.SelectedIndexChanged += TemplateComboBox_SelectedIndexChanged;
            _generateButton.Click += GenerateButton_Click;
            _copySelectedButton.Click += CopySelectedButton_Click;
            _copyAllButton.Click += CopyAllButton_Click;
            _clearButton.Click += ClearButton_Click;
            _analyzeButton.Click += AnalyzeButton_Click;
            _saveSettingsButton.Click += SaveSettingsButton_Click;
            _resetSettingsButton.Click += ResetSettingsButton_Click;

            // 查找并绑定动态创建的按钮事件
            var analyzeStrengthButton = _resultGroupBox.Controls.OfType<Button>()
                .FirstOrDefault(b => b.Text == "分析强度");
            // FirstOrDefault yields null when no caption matches, and this check then leaves that
            // button unbound without raising any error.
            if (analyzeStrengthButton != null)
            {
                analyzeStrengthButton.Click += AnalyzeStrengthButton_Click;
            }

            var copyResultButton = _analyzerInputGroupBox.Controls.OfType<Button>()
                .FirstOrDefault(b => b.Text == "复制结果");
            if (copyResultButton != null)
            {
                copyResultButton.Click += CopyResultButton_Click;
            }

            var exportResultButton = _analyzerInputGroupBox.Controls.OfType<Button>()
                .FirstOrDefault(b => b.Text == "导出结果");
            if (exportResultButton != null)
            {
                exportResultButton.Click += ExportResultButton_Click;
            }
        }

        private void LoadDefaultSettings()
        {
            // Seeds _currentOptions before any generation. UpdateOptionsFromUI writes into this
            // object and never replaces it, so it must not be null when Generate is clicked.
            var config = AppConfig.Instance;
            // The literal 12 and the true values passed to the config reads match what
            // ResetSettingsButton_Click restores on the settings tab.
            _currentOptions = PasswordGenerator.ApplyTemplate(PasswordTemplate.Strong, config.GetInt("PasswordGenerator", "DefaultLength", 12));
            // Chained assignment: the config value goes into the settings checkbox, and the same
            // bool then goes into the options. For example, a stored false for IncludeUppercase
            // unticks the default box and clears IncludeUppercase, overriding whatever the Strong
            // template set.
            _currentOptions.IncludeUppercase = _defaultUppercaseCheckBox.Checked = config.GetBool("PasswordGenerator", "IncludeUppercase", true);
            _currentOptions.IncludeLowercase = _defaultLowercaseCheckBox.Checked = config.GetBool("PasswordGenerator", "IncludeLowercase", true);
            _currentOptions.IncludeNumbers = _defaultNumbersCheckBox.Checked = config.GetBool("PasswordGenerator", "IncludeNumbers", true);
            _currentOptions.IncludeSpecialChars = _defaultSpecialCharsCheckBox.Checked = config.GetBool("PasswordGenerator", "IncludeSpecialChars", true);
            // The settings box takes _currentOptions.Length, the length ApplyTemplate returned for
            // the configured default, rather than the raw config value.
            _defaultLengthNumericUpDown.Value = _currentOptions.Length;
            // Pushes the combined template-plus-config options into the generator controls; this
            // call gives the generator checkboxes their startup state.
            UpdateUIFromOptions();
        }

        private void TemplateComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // This cast ties the combo box item order to the PasswordTemplate enum order.
            // Reordering or inserting items at line 172 changes which template each entry applies.
            var template = (PasswordTemplate)_templateComboBox.SelectedIndex;
            var length = (int)_lengthNumericUpDown.Value;
            // The length currently in the box is passed to the template, so switching templates
            // keeps the user's length. The template then rewrites every other option field.
            _currentOptions = PasswordGenerator.ApplyTemplate(template, length);
            // No handlers are attached to the length box, the checkboxes or the custom text box,
            // so writing the options back raises no further events.
            UpdateUIFromOptions();
        }

        private void GenerateButton_Click(object sender, EventArgs e)
        {
            try
            {
                // The template only seeds the options. Every checkbox and box value is copied back
                // here, so the user's manual edits after choosing a template take effect.
                UpdateOptionsFromUI();

                // IsValid gates generation. When it fails, the list is left untouched, so earlier
                // results stay visible.
                if (!_currentOptions.IsValid())
                {
                    // A failed IsValid check leads only to this modal warning, which asks for at
                    // least one character type; no status message is set.
                    MessageBox.Show("请至少选择一种字符类型！", "错误", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // Runs on the UI thread, unlike analysis, so the form stays blocked until the
                // whole batch is returned.
                var passwords = PasswordGenerator.GeneratePasswords(_currentOptions);
                // Clearing happens only after generation succeeds. If GeneratePasswords throws,
                // the catch shows the error and the old list remains.
                _passwordListBox.Items.Clear();

                foreach (var password in passwords)
                {
                    _passwordListBox.Items.Add(password);
                }

                // Reports passwords.Count, the number actually returned, rather than the value in
                // the count box.
                ShowStatus($"成功生成 {passwords.Count} 个密码！");
            }
            catch (Exception ex)
            {
                // Errors go to a modal box rather than the status label, and the values already
                // copied from the UI stay in _currentOptions.
                MessageBox.Show($"生成密码时发生错误：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void CopySelectedButton_Click(object sender, EventArgs e)
        {
            // With nothing selected, only a red status message is shown and the clipboard is left
            // unchanged.
            if (_passwordListBox.SelectedItems.Count == 0)
            {
                ShowStatus("请先选择要复制的密码！", false);
                return;
            }

            // Cast<string> requires every list item to be a string. Only generated passwords are
            // ever added to this list.
            var selectedPasswords = _passwordListBox.SelectedItems.Cast<string>().ToArray();
            // Joined with Environment.NewLine and no trailing break, so two selected passwords
            // become two lines.
            var text = string.Join(Environment.NewLine, selectedPasswords);

            // Clipboard.SetText needs the UI (STA) thread. This handler runs there because it is a
            // button click.
            Clipboard.SetText(text);
            ShowStatus($"已复制 {selectedPasswords.Length} 个密码到剪贴板！");
        }

        /// <summary>
        /// Copies every item in list order, whatever the current selection is.
        /// </summary>
        private void CopyAllButton_Click(object sender, EventArgs e)
        {
            if (_passwordListBox.Items.Count == 0)
            {
                ShowStatus("没有密码可复制！", false);
                return;
            }

            var allPasswords = _passwordListBox.Items.Cast<string>().ToArray();
            var text = string.Join(Environment.NewLine, allPasswords);

            Clipboard.SetText(text);
            ShowStatus($"已复制全部 {allPasswords.Length} 个密码到剪贴板！");
        }

        /// <summary>
        /// Only the list is cleared; the clipboard and _currentOptions keep whatever they held.
        /// </summary>
        private void ClearButton_Click(object sender, EventArgs e)
        {
            _passwordListBox.Items.Clear();
            ShowStatus("已清空所有密码！");
        }

        private void AnalyzeButton_Click(object sender, EventArgs e)
        {
            // Trim removes only leading and trailing whitespace. Inner lines are trimmed again
            // after the split.
            var input = _analyzePasswordTextBox.Text.Trim();
            // Whitespace-only input becomes empty after Trim and stops here with a red status
            // message.
            if (string.IsNullOrEmpty(input))
            {
                ShowStatus("请输入要分析的密码！", false);
                return;
            }

            // 支持批量分析（多行输入）
            var passwords = input.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                                 .Select(p => p.Trim())
                                 .Where(p => !string.IsNullOrEmpty(p))
                                 .ToArray();

            // Input made only of line breaks or spaces is rejected here even though the whole-text
            // check above passed.
            if (passwords.Length == 0)
            {
                ShowStatus("请输入有效的密码！", false);
                return;
            }

            // 显示分析中状态
            _strengthProgressBar.Value = 0;
            // Value was reset just above, so when the bar returns to Continuous it does not show
            // the previous score before the new one is written.
            _strengthProgressBar.Style = ProgressBarStyle.Marquee;
            // The marquee steps every 50 ms while analysis runs, and both callbacks set the speed
            // back to 0 when results arrive.
            _strengthProgressBar.MarqueeAnimationSpeed = 50;

            // 在后台线程进行分析，避免UI阻塞
            Task.Run(() =>
            {
                // Exactly one line shows that password's own analysis. Two or more lines show
                // averages instead.
                if (passwords.Length == 1)
                {
                    // 单个密码分析
                    var analysis = PasswordSecurityAnalyzer.AnalyzePassword(passwords[0]);
                    
                    // 回到UI线程更新界面
                    Invoke(new Action(() =>
                    {
                        // Invoke blocks the worker until this delegate finishes on the UI thread,
                        // so the bar is restored and the labels are filled before the task
                        // completes.
                        _strengthProgressBar.Style = ProgressBarStyle.Continuous;
                        _strengthProgressBar.MarqueeAnimationSpeed = 0;
                        DisplayAnalysisResult(analysis);
                        ShowStatus("密码分析完成！");
                    }));
                }
                else
                {
                    // 批量密码分析
                    var analyses = passwords.Select(p => PasswordSecurityAnalyzer.AnalyzePassword(p)).ToArray();
                    
                    // 回到UI线程更新界面
                    Invoke(new Action(() =>
                    {
                        _strengthProgressBar.Style = ProgressBarStyle.Continuous;
                        _strengthProgressBar.MarqueeAnimationSpeed = 0;
                        DisplayBatchAnalysisResult(analyses, passwords);
                        ShowStatus($"批量分析完成！共分析 {passwords.Length} 个密码");
                    }));
                }
            });
        }

        /// <summary>
        /// Persists the settings tab only. The values take effect the next time this form is
        /// constructed, because LoadDefaultSettings runs only in the constructor.
        /// </summary>
        private void SaveSettingsButton_Click(object sender, EventArgs e)
        {
            var config = AppConfig.Instance;
            config.SetInt("PasswordGenerator", "DefaultLength", (int)_defaultLengthNumericUpDown.Value);
            config.SetBool("PasswordGenerator", "IncludeUppercase", _defaultUppercaseCheckBox.Checked);
            config.SetBool("PasswordGenerator", "IncludeLowercase", _defaultLowercaseCheckBox.Checked);
            config.SetBool("PasswordGenerator", "IncludeNumbers", _defaultNumbersCheckBox.Checked);
            config.SetBool("PasswordGenerator", "IncludeSpecialChars", _defaultSpecialCharsCheckBox.Checked);
            // SaveConfiguration is called once after all five setters, so the five values are
            // saved together.
            config.SaveConfiguration();
            ShowStatus("设置已保存！");
        }

        /// <summary>
        /// Resets the controls only. Nothing is written to configuration until Save is clicked, and
        /// no status message is shown.
        /// </summary>
        private void ResetSettingsButton_Click(object sender, EventArgs e)
        {
            _defaultLengthNumericUpDown.Value = 12;
            _defaultUppercaseCheckBox.Checked = true;
            _defaultLowercaseCheckBox.Checked = true;
            _defaultNumbersCheckBox.Checked = true;
            _defaultSpecialCharsCheckBox.Checked = true;
        }

        private void AnalyzeStrengthButton_Click(object sender, EventArgs e)
        {
            // An empty list stops here before the tab switch, so the user stays on the generator
            // tab.
            if (_passwordListBox.Items.Count == 0)
            {
                ShowStatus("没有密码可分析！", false);
                return;
            }

            // 获取所有密码
            var allPasswords = _passwordListBox.Items.Cast<string>().ToArray();
            // Joining with newlines turns the list into the one-per-line format that
            // AnalyzeButton_Click splits apart again.
            var passwordText = string.Join(Environment.NewLine, allPasswords);

            // 切换到分析器标签页
            _mainTabControl.SelectedTab = _analyzerTabPage;

            // 将密码放入分析器并自动分析
            _analyzePasswordTextBox.Text = passwordText;
            // Reuses the analyzer tab's own handler with the text just filled in. Because the
            // analysis runs asynchronously, the results appear after this method returns.
            AnalyzeButton_Click(sender, e);

            // The final status message comes from the Invoke callback, which overwrites this one
            // once the analysis finishes.
            ShowStatus("已自动分析生成的密码强度！");
        }

        private void CopyResultButton_Click(object sender, EventArgs e)
        {
            // This checks only that the input box has text. The report is rebuilt from that text
            // on every call, whether or not Analyze was clicked.
            if (string.IsNullOrEmpty(_analyzePasswordTextBox.Text))
            {
                ShowStatus("没有分析结果可复制！", false);
                return;
            }

            // The report reruns AnalyzePassword for every line, synchronously on the UI thread,
            // separately from any earlier background analysis.
            var analysisResult = GenerateAnalysisReport();
            Clipboard.SetText(analysisResult);
            ShowStatus("分析结果已复制到剪贴板！");
        }

        private void ExportResultButton_Click(object sender, EventArgs e)
        {
            // Same input-only check as copy: the report is built fresh, so a text box that was
            // never analyzed can still be exported.
            if (string.IsNullOrEmpty(_analyzePasswordTextBox.Text))
            {
                ShowStatus("没有分析结果可导出！", false);
                return;
            }

            // The using block disposes the dialog once the user has chosen, whether or not a file
            // was picked.
            using (var saveDialog = new SaveFileDialog())
            {
                saveDialog.Filter = "文本文件 (*.txt)|*.txt|所有文件 (*.*)|*.*";
                // The timestamp in the default file name keeps successive exports from proposing
                // the same name.
                saveDialog.FileName = $"密码分析结果_{DateTime.Now:yyyyMMdd_HHmmss}.txt";
                saveDialog.Title = "导出密码分析结果";

                // Cancelling returns without writing anything and without a status message.
                if (saveDialog.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        var analysisResult = GenerateAnalysisReport();
                        // Encoding.UTF8 writes a byte order mark, so the Chinese text opens
                        // correctly in common Windows editors.
                        System.IO.File.WriteAllText(saveDialog.FileName, analysisResult, System.Text.Encoding.UTF8);
                        ShowStatus($"分析结果已导出到：{saveDialog.FileName}");
                    }
                    catch (Exception ex)
                    {
                        // Errors from building the report and from writing the file are both
                        // caught here and shown in red on the status label, not in a message box.
                        ShowStatus($"导出失败：{ex.Message}", false);
                    }
                }
            }
        }

        /// <summary>
        /// Copies all ten generator settings from the controls into the existing _currentOptions
        /// object. Any other fields set by the last template keep their template values.
        /// </summary>
        private void UpdateOptionsFromUI()
        {
            // The casts from decimal truncate; the boxes hold Length within 1–256 and Count within
            // 1–1000.
            _currentOptions.Length = (int)_lengthNumericUpDown.Value;
            _currentOptions.Count = (int)_countNumericUpDown.Value;
            _currentOptions.IncludeUppercase = _uppercaseCheckBox.Checked;
            _currentOptions.IncludeLowercase = _lowercaseCheckBox.Checked;
            _currentOptions.IncludeNumbers = _numbersCheckBox.Checked;
            _currentOptions.IncludeSpecialChars = _specialCharsCheckBox.Checked;
            _currentOptions.CustomChars = _customCharsTextBox.Text;
            _currentOptions.ExcludeSimilarChars = _excludeSimilarCheckBox.Checked;
            _currentOptions.ExcludeAmbiguousChars = _excludeAmbiguousCheckBox.Checked;
            _currentOptions.EnsureEachType = _ensureEachTypeCheckBox.Checked;
        }

        /// <summary>
        /// Mirrors UpdateOptionsFromUI except that Count is not written, so the count box keeps its
        /// value when a template is applied.
        /// </summary>
        private void UpdateUIFromOptions()
        {
            // NumericUpDown throws ArgumentOutOfRangeException for values outside
            // Minimum..Maximum. The template's Length must therefore stay within 1 to 256.
            _lengthNumericUpDown.Value = _currentOptions.Length;
            _uppercaseCheckBox.Checked = _currentOptions.IncludeUppercase;
            _lowercaseCheckBox.Checked = _currentOptions.IncludeLowercase;
            _numbersCheckBox.Checked = _currentOptions.IncludeNumbers;
            _specialCharsCheckBox.Checked = _currentOptions.IncludeSpecialChars;
            _customCharsTextBox.Text = _currentOptions.CustomChars;
            _excludeSimilarCheckBox.Checked = _currentOptions.ExcludeSimilarChars;
            _excludeAmbiguousCheckBox.Checked = _currentOptions.ExcludeAmbiguousChars;
            _ensureEachTypeCheckBox.Checked = _currentOptions.EnsureEachType;
        }

        /// <summary>
        /// Single-password view: every label and the suggestions list are refilled from one
        /// analysis, so nothing from a previous batch view remains.
        /// </summary>
        private void DisplayAnalysisResult(PasswordSecurityAnalysis analysis)
        {
            // GetStrengthText and GetStrengthColor map the same enum value, so the label text and
            // its color always agree.
            _strengthLabel.Text = $"强度: {GetStrengthText(analysis.Strength)}";
            _strengthLabel.ForeColor = GetStrengthColor(analysis.Strength);
            _strengthProgressBar.Value = analysis.StrengthScore;

            // F1 shows one decimal, so an entropy of 52.347 appears as 52.3 位.
            _entropyLabel.Text = $"熵值: {analysis.Entropy:F1} 位";
            // The single view shows the analyzer's own CrackTimeEstimate string unchanged, unlike
            // the batch view, which uses EstimateCrackTime.
            _crackTimeLabel.Text = $"破解时间: {analysis.CrackTimeEstimate}";

            // Cleared first so suggestions from the previous run do not accumulate.
            _suggestionsListBox.Items.Clear();
            foreach (var suggestion in analysis.SecuritySuggestions)
            {
                _suggestionsListBox.Items.Add(suggestion);
            }

            // CharacterStats supplies the five counts shown in the statistics group on the right.
            var stats = analysis.CharacterStats;
            _uppercaseCountLabel.Text = $"大写字母: {stats.UppercaseCount}";
            _lowercaseCountLabel.Text = $"小写字母: {stats.LowercaseCount}";
            _numberCountLabel.Text = $"数字: {stats.NumberCount}";
            _specialCharCountLabel.Text = $"特殊字符: {stats.SpecialCharCount}";
            _uniqueCharCountLabel.Text = $"唯一字符: {stats.UniqueCharCount}";
        }

        /// <summary>
        /// Any value outside the five known strengths shows "未知" rather than throwing.
        /// </summary>
        private string GetStrengthText(PasswordStrength strength)
        {
            switch (strength)
            {
                case PasswordStrength.VeryWeak: return "非常弱";
                case PasswordStrength.Weak: return "弱";
                case PasswordStrength.Medium: return "中等";
                case PasswordStrength.Strong: return "强";
                case PasswordStrength.VeryStrong: return "非常强";
                default: return "未知";
            }
        }

        /// <summary>
        /// Unknown strengths fall back to gray, matching the "未知" text.
        /// </summary>
        private Color GetStrengthColor(PasswordStrength strength)
        {
            switch (strength)
            {
                case PasswordStrength.VeryWeak: return Color.Red;
                case PasswordStrength.Weak: return Color.Orange;
                case PasswordStrength.Medium: return Color.Yellow;
                case PasswordStrength.Strong: return Color.LightGreen;
                case PasswordStrength.VeryStrong: return Color.Green;
                default: return Color.Gray;
            }
        }

        /// <summary>
        /// Creates the timer in a stopped state; it first starts when ShowStatus is called.
        /// </summary>
        private void InitializeStatusTimer()
        {
            _statusTimer = new Timer()
            {
                Interval = 2000 // 2秒后自动恢复状态
            };
            _statusTimer.Tick += StatusTimer_Tick;
        }

        /// <summary>
        /// Stopping and restarting the timer resets the 2 s countdown. The newest message therefore
        /// stays visible for a full 2 s, even after several quick calls.
        /// </summary>
        private void ShowStatus(string message, bool isSuccess = true)
        {
            _operationStatusLabel.Text = message;
            // isSuccess defaults to true, so only callers passing false show red text.
            _operationStatusLabel.ForeColor = isSuccess ? Color.Green : Color.Red;
            
            // 重置计时器
            _statusTimer.Stop();
            _statusTimer.Start();
        }

        private void StatusTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the tick fire once per ShowStatus call instead of repeating
            // every 2 s.
            _statusTimer.Stop();
            // Restores the same idle text and green color the label is created with.
            _operationStatusLabel.Text = "就绪";
            _operationStatusLabel.ForeColor = Color.Green;
        }

        /// <summary>
        /// analyses and passwords are parallel arrays of equal length, and the caller guarantees at
        /// least two entries.
        /// </summary>
        private void DisplayBatchAnalysisResult(PasswordSecurityAnalysis[] analyses, string[] passwords)
        {
            // 计算总体统计
            var avgScore = analyses.Average(a => a.StrengthScore);
            // Average over the analyses yields doubles; the score average is truncated to int only
            // where it meets DetermineStrength and the progress bar.
            var avgEntropy = analyses.Average(a => a.Entropy);
            // Counts analyses per strength, and only strengths that occur become keys. For
            // example, three Strong results and one Weak give Strong 3 and Weak 1.
            var strengthDistribution = analyses.GroupBy(a => a.Strength)
                                              .ToDictionary(g => g.Key, g => g.Count());

            // 显示平均强度
            var avgStrength = DetermineStrength((int)avgScore);
            // The band comes from the truncated average. Scores of 80 and 79 average 79.5, which
            // becomes 79 and shows Strong rather than VeryStrong.
            _strengthLabel.Text = $"平均强度: {GetStrengthText(avgStrength)} ({passwords.Length}个密码)";
            _strengthLabel.ForeColor = GetStrengthColor(avgStrength);
            // The progress bar gets the same truncated value, 79 in that example.
            _strengthProgressBar.Value = (int)avgScore;

            _entropyLabel.Text = $"平均熵值: {avgEntropy:F1} 位";
            // Applies EstimateCrackTime to the mean entropy. For example, entries of 62 and 70
            // bits average 66, which gives 几年.
            _crackTimeLabel.Text = $"平均破解时间: {EstimateCrackTime(avgEntropy)}";

            // 显示详细分析结果
            _suggestionsListBox.Items.Clear();
            // The suggestions list is reused for the batch summary; the empty string adds a blank
            // separator line before the distribution.
            _suggestionsListBox.Items.Add($"密码总数: {passwords.Length}");
            _suggestionsListBox.Items.Add($"平均强度分数: {avgScore:F1}/100");
            _suggestionsListBox.Items.Add($"平均熵值: {avgEntropy:F1} 位");
            _suggestionsListBox.Items.Add("");
            _suggestionsListBox.Items.Add("强度分布:");
            
            // Sorts by the enum's underlying value, descending. Only strengths that actually occur
            // get a line.
            foreach (var kvp in strengthDistribution.OrderByDescending(x => x.Key))
            {
                // The two-space indent places each distribution entry under its heading.
                _suggestionsListBox.Items.Add($"  {GetStrengthText(kvp.Key)}: {kvp.Value}个");
            }

            // 显示平均字符统计（保留小数）
            _uppercaseCountLabel.Text = $"平均大写字母: {analyses.Average(a => a.CharacterStats.UppercaseCount):F1}";
            _lowercaseCountLabel.Text = $"平均小写字母: {analyses.Average(a => a.CharacterStats.LowercaseCount):F1}";
            _numberCountLabel.Text = $"平均数字: {analyses.Average(a => a.CharacterStats.NumberCount):F1}";
            _specialCharCountLabel.Text = $"平均特殊字符: {analyses.Average(a => a.CharacterStats.SpecialCharCount):F1}";
            _uniqueCharCountLabel.Text = $"平均唯一字符: {analyses.Average(a => a.CharacterStats.UniqueCharCount):F1}";
        }

        /// <summary>
        /// The bands are 0–19 VeryWeak, 20–39 Weak, 40–59 Medium, 60–79 Strong and 80 or more
        /// VeryStrong. Scores above 100 also land in VeryStrong.
        /// </summary>
        private PasswordStrength DetermineStrength(int score)
        {
            // Strict less-than checks put a boundary score in the higher band, so 20 is Weak and
            // 60 is Strong. Negative scores fall into VeryWeak.
            if (score < 20) return PasswordStrength.VeryWeak;
            if (score < 40) return PasswordStrength.Weak;
            if (score < 60) return PasswordStrength.Medium;
            if (score < 80) return PasswordStrength.Strong;
            return PasswordStrength.VeryStrong;
        }

        /// <summary>
        /// Bands are 10 bits wide, from under 20 up to 80 or more. For example, an average entropy
        /// of 45.3 gives "几天". This is used only for batch averages; single results show the
        /// analyzer's own estimate.
        /// </summary>
        private string EstimateCrackTime(double entropy)
        {
            // 基于熵值估算破解时间
            if (entropy < 20) return "几秒钟";
            if (entropy < 30) return "几分钟";
            if (entropy < 40) return "几小时";
            // The upper bound of each band is exclusive, so exactly 50.0 skips this line and gives
            // 几个月.
            if (entropy < 50) return "几天";
            if (entropy < 60) return "几个月";
            if (entropy < 70) return "几年";
            if (entropy < 80) return "几十年";
            return "数百年";
        }

        /// <summary>
        /// The report re-runs the analysis from the input box rather than reusing what is on
        /// screen, so it reflects the current text.
        /// </summary>
        private string GenerateAnalysisReport()
        {
            // Built line by line with AppendLine, so each line ends with Environment.NewLine.
            var sb = new System.Text.StringBuilder();
            // Padding "=" to width 50 with '=' gives a rule of 50 equals signs.
            sb.AppendLine("=".PadRight(50, '='));
            sb.AppendLine("密码安全分析报告");
            sb.AppendLine("=".PadRight(50, '='));
            // The timestamp records when the report is built. For export, that is after the file
            // name was chosen, so the two times can differ.
            sb.AppendLine($"生成时间: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            sb.AppendLine();

            // Unlike the on-screen split, this also removes every space inside a line. For
            // example, "ab cd" is analyzed here as "abcd", so figures can differ from the
            // displayed ones for passwords containing spaces.
            var passwords = _analyzePasswordTextBox.Text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                                 .Select(p => p.Trim().Replace(" ", ""))
                                 .Where(p => !string.IsNullOrEmpty(p))
                                 .ToArray();

            // Reached when the box holds only whitespace and line breaks. The report then carries
            // the header and this note without ever calling Average.
            if (passwords.Length == 0)
            {
                sb.AppendLine("没有密码可分析");
                // Returning here skips the footer, so this short report has a header but no
                // closing rule.
                return sb.ToString();
            }

            // Uses the same one-versus-many rule as AnalyzeButton_Click, so a single line gives
            // per-password detail and several lines give averages.
            if (passwords.Length == 1)
            {
                // 单个密码分析
                var analysis = PasswordSecurityAnalyzer.AnalyzePassword(passwords[0]);
                // Prints the password itself, followed by the same figures DisplayAnalysisResult
                // shows plus the numeric score.
                sb.AppendLine($"密码:");
                sb.AppendLine($"{passwords[0].Replace(" ", "")}");
                sb.AppendLine();
                sb.AppendLine($"分析结果:");
                sb.AppendLine($"  强度等级: {GetStrengthText(analysis.Strength)}");
                sb.AppendLine($"  强度分数: {analysis.StrengthScore}/100");
                sb.AppendLine($"  熵值: {analysis.Entropy:F1} 位");
                sb.AppendLine($"  破解时间: {analysis.CrackTimeEstimate}");
                sb.AppendLine();
                sb.AppendLine($"字符统计:");
                sb.AppendLine($"  大写字母: {analysis.CharacterStats.UppercaseCount}");
                sb.AppendLine($"  小写字母: {analysis.CharacterStats.LowercaseCount}");
                sb.AppendLine($"  数字: {analysis.CharacterStats.NumberCount}");
                sb.AppendLine($"  特殊字符: {analysis.CharacterStats.SpecialCharCount}");
                sb.AppendLine($"  唯一字符: {analysis.CharacterStats.UniqueCharCount}");
                sb.AppendLine();
                sb.AppendLine($"安全建议:");
                // Suggestions are listed one per line, with an indent and a bullet, in the order
                // the analyzer returns them.
                foreach (var suggestion in analysis.SecuritySuggestions)
                {
                    sb.AppendLine($"  • {suggestion}");
                }
            }
            else
            {
                // 批量分析结果
                var analyses = passwords.Select(p => PasswordSecurityAnalyzer.AnalyzePassword(p)).ToArray();
                // The averages here stay as doubles and are printed with one decimal place, unlike
                // the truncated ints used on screen.
                var avgScore = analyses.Average(a => a.StrengthScore);
                var avgEntropy = analyses.Average(a => a.Entropy);
                var strengthDistribution = analyses.GroupBy(a => a.Strength)
                                                  .ToDictionary(g => g.Key, g => g.Count());

                sb.AppendLine($"批量分析结果 (共 {passwords.Length} 个密码):");
                sb.AppendLine();
                sb.AppendLine($"密码列表:");
                // Every password is listed in input order before the statistics, with spaces
                // already removed.
                for (int i = 0; i < passwords.Length; i++)
                {
                    sb.AppendLine($"{passwords[i].Replace(" ", "")}");
                }
                sb.AppendLine();
                sb.AppendLine($"统计结果:");
                // Uses the same truncation and score bands as the on-screen batch view, so the
                // reported average strength matches the label.
                sb.AppendLine($"  平均强度: {GetStrengthText(DetermineStrength((int)avgScore))}");
                // The score is printed without truncation, so averages of 80 and 79 print as
                // 79.5/100 while the level line above reads Strong.
                sb.AppendLine($"  平均强度分数: {avgScore:F1}/100");
                sb.AppendLine($"  平均熵值: {avgEntropy:F1} 位");
                sb.AppendLine($"  平均破解时间: {EstimateCrackTime(avgEntropy)}");
                sb.AppendLine();
                sb.AppendLine($"强度分布:");
                // Uses the same descending enum order as the on-screen distribution, so both list
                // the strengths in the same sequence.
                foreach (var kvp in strengthDistribution.OrderByDescending(x => x.Key))
                {
                    sb.AppendLine($"  {GetStrengthText(kvp.Key)}: {kvp.Value}个");
                }
                sb.AppendLine();
                sb.AppendLine($"平均字符统计:");
                sb.AppendLine($"  平均大写字母: {analyses.Average(a => a.CharacterStats.UppercaseCount):F1}");
                sb.AppendLine($"  平均小写字母: {analyses.Average(a => a.CharacterStats.LowercaseCount):F1}");
                sb.AppendLine($"  平均数字: {analyses.Average(a => a.CharacterStats.NumberCount):F1}");
                sb.AppendLine($"  平均特殊字符: {analyses.Average(a => a.CharacterStats.SpecialCharCount):F1}");
                sb.AppendLine($"  平均唯一字符: {analyses.Average(a => a.CharacterStats.UniqueCharCount):F1}");
            }

            // The footer mirrors the header and frames the body between 50-character rules.
            sb.AppendLine();
            sb.AppendLine("=".PadRight(50, '='));
            sb.AppendLine("报告结束");
            sb.AppendLine("=".PadRight(50, '='));

            return sb.ToString();
        }
        #endregion

        #region 资源清理
        /// <summary>
        /// The timer is stopped before disposal so no tick runs against disposed labels.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // disposing is true for an explicit Dispose call; on the finalizer path only the base
            // class runs.
            if (disposing)
            {
                // The null-conditional calls let disposal proceed even if the timer was never
                // created, for example when construction stopped before InitializeStatusTimer.
                _statusTimer?.Stop();
                _statusTimer?.Dispose();
                // This is a static call on the generator type, made when this form is disposed.
                PasswordGenerator.Dispose();
            }
            // The base class then disposes the form's remaining resources.
            base.Dispose(disposing);
        }
        #endregion
    }
}
