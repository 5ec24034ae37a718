/*
 * Modal form for adding or editing a key binding: the user names it, captures a trigger key
 * combination, and then picks a text fill, a preset target shortcut, or a manually captured
 * target. Key capture runs through the form-level KeyDown handler, which sees keys before the
 * focused control because KeyPreview is on. Two flags say which capture is running, and four int
 * fields hold the captured key codes and modifier masks. The background colors of the trigger and
 * target labels double as state that ValidateInput reads. On OK the input is validated, a new
 * HotkeyBinding is built into the public property, and DialogResult.OK closes the dialog; the
 * binding passed in is only read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using _ixlato.Core.Configuration;
using _ixlato.Core.Managers;
using _ixlato.Core.Models;

namespace _ixlato.UI.Forms
{
    /// <summary>
    /// 快捷键编辑对话框
    /// </summary>
    public class HotkeyEditDialog : Form
    {
        #region 字段

        /// <summary>
        /// Modifier bits are combined with OR into one mask, using the same values as the Win32
        /// RegisterHotKey flags, so Ctrl+Shift is 2 | 4 = 6. OnFormKeyDown writes masks in this
        /// layout and GetKeyDisplayText reads them.
        /// </summary>
        private const int MOD_ALT = 1;
        private const int MOD_CONTROL = 2;
        private const int MOD_SHIFT = 4;
        private const int MOD_WIN = 8;
        /// <summary>
        /// Gray watermark text kept in the name box while it is empty; ValidateInput treats this
        /// exact text as no name at all.
        /// </summary>
        private const string NamePlaceholder = "请输入快捷键绑定的名称";

        /// <summary>
        /// Binding being edited, or null when adding. It is only read: to fill the controls, and to
        /// carry Id, IsEnabled and CreatedTime into the new result.
        /// </summary>
        private readonly HotkeyBinding _originalBinding;
        /// <summary>
        /// Bindings handed to the conflict check; never null, because the constructor replaces null
        /// with an empty list.
        /// </summary>
        private readonly List<HotkeyBinding> _existingBindings;
        private TextBox _nameTextBox;
        private Label _triggerKeyLabel;
        private Button _captureTriggerButton;
        private Label _targetKeyLabel;
        private Button _captureTargetButton;
        private ComboBox _presetTargetComboBox;
        private RadioButton _presetTargetRadioButton;
        private RadioButton _manualTargetRadioButton;
        private Button _okButton;
        private Button _cancelButton;
        private Label _statusLabel;
        private Label _conflictLabel;
        private CheckBox _forceUseCheckBox;
        private RadioButton _textBindingRadioButton;
        private TextBox _textContentTextBox;
        private Label _textContentLabel;
        /// <summary>
        /// At most one of these two flags is true at a time. While either is set, OnFormKeyDown
        /// swallows keys and stores the next non-modifier key.
        /// </summary>
        private bool _isCapturingTrigger = false;
        private bool _isCapturingTarget = false;
        /// <summary>
        /// Key codes are Keys values cast to int, and modifiers are masks of the MOD_ constants.
        /// The target pair is written by manual capture, by the preset combo box selection and by
        /// LoadData. CreateHotkeyBinding reads all four through the getters.
        /// </summary>
        private int _capturedTriggerKeyCode = 0;
        private int _capturedTriggerModifiers = 0;
        private int _capturedTargetKeyCode = 0;
        private int _capturedTargetModifiers = 0;
        /// <summary>
        /// Mode flags for the target: text binding, preset, or manual capture when both are false.
        /// The radio button handlers and LoadData keep them in step with the checked button, and
        /// ValidateInput and CreateHotkeyBinding branch on them.
        /// </summary>
        private bool _usePresetTarget = true;
        private bool _useTextBinding = false;

        #endregion

        #region 公共属性

        /// <summary>
        /// Result of the dialog: null until OK passes validation, then a freshly built object. Read
        /// it only after ShowDialog returns OK.
        /// </summary>
        public HotkeyBinding? HotkeyBinding { get; private set; }

        #endregion

        #region 构造函数

        public HotkeyEditDialog() : this(null, null)
        {
        }

        public HotkeyEditDialog(HotkeyBinding? binding) : this(binding, null)
        {
        }

        /// <summary>
        /// Both shorter constructors end here, with null for whatever they omit. _originalBinding
        /// must be assigned before InitializeComponent, which picks the window title from it. The
        /// controls must exist before LoadData writes into them.
        /// </summary>
        public HotkeyEditDialog(HotkeyBinding? binding, List<HotkeyBinding>? existingBindings)
        {
            _originalBinding = binding;
            _existingBindings = existingBindings ?? new List<HotkeyBinding>();
            InitializeComponent();
            LoadData();
        }

        #endregion

        #region UI初始化

        /// <summary>
        /// 初始化组件
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            
            // 窗体设置
            this.Text = _originalBinding == null ? "添加快捷键绑定" : "编辑快捷键绑定";
            this.Size = new Size(500, 500);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.KeyPreview = true;
            
            // 创建控件
            CreateControls();
            
            // 设置布局
            SetupLayout();
            
            // 设置事件
            SetupEvents();
            
            this.ResumeLayout(false);
        }

        /// <summary>
        /// 创建控件
        /// </summary>
        private void CreateControls()
        {
            // 名称
            var nameLabel = new Label 
            { 
                Text = "名称：", 
                Location = new Point(20, 20), 
                Size = new Size(60, 23) 
            };
            
            // Starts out holding the placeholder in gray. The Enter handler clears it, and the
            // Leave handler puts it back when the box holds nothing but whitespace.
            _nameTextBox = new TextBox
            {
                Location = new Point(90, 18),
                Size = new Size(350, 23),
                Text = NamePlaceholder
            };
            
            // 添加水印效果
            _nameTextBox.Enter += (s, e) =>
            {
                if (_nameTextBox.Text == NamePlaceholder)
                {
                    _nameTextBox.Text = "";
                    _nameTextBox.ForeColor = SystemColors.WindowText;
                }
            };
            
            _nameTextBox.Leave += (s, e) =>
            {
                // Whitespace-only text counts as empty here, matching the name check in
                // ValidateInput.
                if (string.IsNullOrEmpty(_nameTextBox.Text) || _nameTextBox.Text.Trim() == "")
                {
                    _nameTextBox.Text = NamePlaceholder;
                    _nameTextBox.ForeColor = SystemColors.GrayText;
                }
            };
            
            // 初始状态为灰色文字
            _nameTextBox.ForeColor = SystemColors.GrayText;

            // 触发键
            var triggerLabel = new Label 
            { 
                Text = "触发键：", 
                Location = new Point(20, 60), 
                Size = new Size(60, 23) 
            };
            
            // The BackColor of this label is the trigger's state. It is White until the first
            // capture, Yellow while capturing, LightGreen when set with no conflict or forced, and
            // LightCoral when the conflict check found one. ValidateInput accepts the trigger by
            // this color, not by the key fields.
            _triggerKeyLabel = new Label
            {
                Text = "点击按钮开始捕获",
                Location = new Point(90, 60),
                Size = new Size(200, 23),
                BorderStyle = BorderStyle.FixedSingle,
                BackColor = Color.White,
                TextAlign = ContentAlignment.MiddleLeft
            };
            
            _captureTriggerButton = new Button
            {
                Text = "捕获触发键",
                Location = new Point(300, 58),
                Size = new Size(100, 27)
            };

            // 绑定类型
            var bindingTypeLabel = new Label 
            { 
                Text = "绑定类型：", 
                Location = new Point(20, 100), 
                Size = new Size(60, 23) 
            };
            
            // The three radio buttons share the form as parent, so WinForms keeps only one
            // checked. Checking one raises CheckedChanged on it and on the button it unchecks, and
            // each handler acts only when its own button becomes checked.
            _textBindingRadioButton = new RadioButton
            {
                Text = "文本填充",
                Location = new Point(90, 100),
                Size = new Size(80, 23),
                Checked = false
            };
            
            _presetTargetRadioButton = new RadioButton
            {
                Text = "选择预设快捷键",
                Location = new Point(180, 100),
                Size = new Size(120, 23),
                Checked = true
            };
            
            _manualTargetRadioButton = new RadioButton
            {
                Text = "手动捕获",
                Location = new Point(310, 100),
                Size = new Size(80, 23),
                Checked = false
            };
            
            // 文本内容
            _textContentLabel = new Label
            {
                Text = "文本内容：",
                Location = new Point(20, 125),
                Size = new Size(60, 23),
                Visible = false
            };
            
            // The text box, the preset combo box and the target label sit at about the same spot.
            // Each mode handler shows only the one that belongs to its mode.
            _textContentTextBox = new TextBox
            {
                Location = new Point(90, 123),
                Size = new Size(350, 23),
                Multiline = false,
                Visible = false
            };
            
            // 预设快捷键下拉框
            _presetTargetComboBox = new ComboBox
            {
                Location = new Point(90, 125),
                Size = new Size(200, 23),
                DropDownStyle = ComboBoxStyle.DropDownList
            };
            
            // Uses the same color states as the trigger label. In manual mode ValidateInput
            // requires LightGreen, which is set only by FinishCapturingTarget or by LoadData for a
            // loaded manual target.
            _targetKeyLabel = new Label
            {
                Text = "点击按钮开始捕获",
                Location = new Point(90, 125),
                Size = new Size(200, 23),
                BorderStyle = BorderStyle.FixedSingle,
                BackColor = Color.White,
                TextAlign = ContentAlignment.MiddleLeft,
                Visible = false
            };
            
            _captureTargetButton = new Button
            {
                Text = "捕获目标键",
                Location = new Point(300, 123),
                Size = new Size(100, 27),
                Visible = false
            };

            // 状态
            _statusLabel = new Label 
            { 
                Text = "请填写快捷键绑定信息", 
                Location = new Point(20, 160), 
                Size = new Size(450, 23), 
                ForeColor = Color.Blue 
            };

            // 冲突标签
            _conflictLabel = new Label
            {
                Text = "",
                Location = new Point(20, 185),
                Size = new Size(450, 23),
                ForeColor = Color.Red,
                Font = new Font("Microsoft YaHei", 9, FontStyle.Bold),
                Visible = false
            };

            // 强制使用复选框
            _forceUseCheckBox = new CheckBox
            {
                Text = "强制使用此快捷键（忽略系统冲突）",
                Location = new Point(20, 210),
                Size = new Size(350, 23),
                Visible = false,
                ForeColor = Color.Orange,
                Font = new Font("Microsoft YaHei", 9, FontStyle.Regular)
            };

            // 使用说明
            var instructionLabel = new Label 
            { 
                Text = "使用说明：\n1. 输入快捷键绑定的名称\n2. 点击\"捕获触发键\"按钮，然后按下您想要作为触发器的按键组合\n3. 选择绑定类型：文本填充（输入文本）或按键映射（选择预设快捷键/手动捕获）\n4. 点击确定保存", 
                Location = new Point(20, 240), 
                Size = new Size(450, 80), 
                Font = new Font("Microsoft YaHei", 9), 
                ForeColor = Color.Gray 
            };

            // 按钮
            _okButton = new Button
            {
                Text = "确定",
                Location = new Point(300, 340),
                Size = new Size(80, 30)
            };

            // Only Cancel carries a DialogResult, so clicking it closes the modal dialog at once
            // and leaves HotkeyBinding null. OK has no DialogResult and closes only when
            // OnOkButtonClick sets one after validation.
            _cancelButton = new Button
            {
                Text = "取消",
                Location = new Point(390, 340),
                Size = new Size(80, 30),
                DialogResult = DialogResult.Cancel
            };

            // 添加控件到窗体
            this.Controls.Add(nameLabel);
            this.Controls.Add(_nameTextBox);
            this.Controls.Add(triggerLabel);
            this.Controls.Add(_triggerKeyLabel);
            this.Controls.Add(_captureTriggerButton);
            this.Controls.Add(bindingTypeLabel);
            this.Controls.Add(_textBindingRadioButton);
            this.Controls.Add(_presetTargetRadioButton);
            this.Controls.Add(_manualTargetRadioButton);
            this.Controls.Add(_textContentLabel);
            this.Controls.Add(_textContentTextBox);
            this.Controls.Add(_presetTargetComboBox);
            this.Controls.Add(_targetKeyLabel);
            this.Controls.Add(_captureTargetButton);
            this.Controls.Add(_statusLabel);
            this.Controls.Add(_conflictLabel);
            this.Controls.Add(_forceUseCheckBox);
            this.Controls.Add(instructionLabel);
            this.Controls.Add(_okButton);
            this.Controls.Add(_cancelButton);
        }

        /// <summary>
        /// 设置布局
        /// </summary>
        private void SetupLayout()
        {
            // 设置Tab键顺序
            _nameTextBox.TabIndex = 0;
            _captureTriggerButton.TabIndex = 1;
            _captureTargetButton.TabIndex = 2;
            _okButton.TabIndex = 3;
            _cancelButton.TabIndex = 4;
        }

        /// <summary>
        /// 设置事件
        /// </summary>
        private void SetupEvents()
        {
            // The force-use checkbox is not wired here. CheckTriggerKeyConflict attaches its
            // handler when a system-only conflict makes that option available.
            _captureTriggerButton.Click += OnCaptureTriggerButtonClick;
            _captureTargetButton.Click += OnCaptureTargetButtonClick;
            _textBindingRadioButton.CheckedChanged += OnTextBindingRadioButtonCheckedChanged;
            _presetTargetRadioButton.CheckedChanged += OnPresetTargetRadioButtonCheckedChanged;
            _manualTargetRadioButton.CheckedChanged += OnManualTargetRadioButtonCheckedChanged;
            _presetTargetComboBox.SelectedIndexChanged += OnPresetTargetComboBoxSelectedIndexChanged;
            _okButton.Click += OnOkButtonClick;
            // These handlers get keys pressed on any child control because InitializeComponent set
            // KeyPreview.
            this.KeyDown += OnFormKeyDown;
            this.KeyUp += OnFormKeyUp;
        }

        #endregion

        #region 事件处理

        private void OnCaptureTriggerButtonClick(object sender, EventArgs e)
        {
            StartCapturingTrigger();
        }

        private void OnCaptureTargetButtonClick(object sender, EventArgs e)
        {
            StartCapturingTarget();
        }

        private void OnOkButtonClick(object sender, EventArgs e)
        {
            // A failed validation leaves the dialog open and HotkeyBinding untouched. On success,
            // setting DialogResult closes the modal form.
            if (ValidateInput())
            {
                CreateHotkeyBinding();
                DialogResult = DialogResult.OK;
            }
        }

        private void OnFormKeyDown(object sender, KeyEventArgs e)
        {
            // Handled and SuppressKeyPress stop the key from also acting on the focused control,
            // such as typing into the name box. A press of Ctrl, Alt, Shift or Win alone stores
            // nothing, so capture waits for a non-modifier key. For example, holding Ctrl and
            // Shift and pressing K stores key code 75 with modifiers 2 | 4 = 6.
            if (_isCapturingTrigger || _isCapturingTarget)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                
                int modifiers = 0;
                if (e.Control) modifiers |= MOD_CONTROL;
                if (e.Alt) modifiers |= MOD_ALT;
                if (e.Shift) modifiers |= MOD_SHIFT;
                // KeyEventArgs has no Win flag, so a held Win key is read from the keyboard state.
                if (e.KeyCode == Keys.LWin || e.KeyCode == Keys.RWin) modifiers |= MOD_WIN;
                modifiers |= GlobalKeyboardHook.GetCurrentModifiers() & MOD_WIN;

                // Win键统一使用左Win键的键码
                int keyCode = (int)e.KeyCode;
                if (e.KeyCode == Keys.LWin || e.KeyCode == Keys.RWin)
                {
                    keyCode = (int)Keys.LWin;
                }

                // The flag decides which capture receives the key. The Finish method then clears
                // that flag, so only the first non-modifier key is stored.
                if (!IsModifierKey(e.KeyCode))
                {
                    if (_isCapturingTrigger)
                    {
                        _capturedTriggerKeyCode = keyCode;
                        _capturedTriggerModifiers = modifiers;
                        FinishCapturingTrigger();
                    }
                    else if (_isCapturingTarget)
                    {
                        _capturedTargetKeyCode = keyCode;
                        _capturedTargetModifiers = modifiers;
                        FinishCapturingTarget();
                    }
                }
            }
        }

        private void OnFormKeyUp(object sender, KeyEventArgs e)
        {
            // Key releases are swallowed too while capturing, so letting go of the combination
            // does not act on the focused control.
            if (_isCapturingTrigger || _isCapturingTarget)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        private void OnTextBindingRadioButtonCheckedChanged(object sender, EventArgs e)
        {
            if (_textBindingRadioButton.Checked)
            {
                // Switching mode never clears captured target codes or text, so switching back to
                // an earlier mode keeps what was entered there; the preset mode takes its target
                // from the combo box again.
                _useTextBinding = true;
                _usePresetTarget = false;
                _textContentLabel.Visible = true;
                _textContentTextBox.Visible = true;
                _presetTargetComboBox.Visible = false;
                _targetKeyLabel.Visible = false;
                _captureTargetButton.Visible = false;
                _statusLabel.Text = "请输入要填充的文本内容";
                _statusLabel.ForeColor = Color.Blue;
            }
        }

        private void OnPresetTargetRadioButtonCheckedChanged(object sender, EventArgs e)
        {
            if (_presetTargetRadioButton.Checked)
            {
                _usePresetTarget = true;
                _useTextBinding = false;
                _presetTargetComboBox.Visible = true;
                _textContentLabel.Visible = false;
                _textContentTextBox.Visible = false;
                _targetKeyLabel.Visible = false;
                _captureTargetButton.Visible = false;
                _statusLabel.Text = "请从下拉框中选择预设快捷键";
                _statusLabel.ForeColor = Color.Blue;
                // The target shown in the combo box becomes the target again, replacing a key
                // captured in manual mode meanwhile.
                OnPresetTargetComboBoxSelectedIndexChanged(_presetTargetComboBox, EventArgs.Empty);
            }
        }

        private void OnManualTargetRadioButtonCheckedChanged(object sender, EventArgs e)
        {
            // Leaves the _capturedTarget fields as they are, so a preset chosen earlier stays the
            // target until a key is captured. The target label keeps its last text and color, so
            // validation in this mode depends on an earlier manual capture or a loaded manual
            // target.
            if (_manualTargetRadioButton.Checked)
            {
                _usePresetTarget = false;
                _useTextBinding = false;
                _presetTargetComboBox.Visible = false;
                _textContentLabel.Visible = false;
                _textContentTextBox.Visible = false;
                _targetKeyLabel.Visible = true;
                _captureTargetButton.Visible = true;
                _statusLabel.Text = "请点击按钮手动捕获目标键";
                _statusLabel.ForeColor = Color.Blue;
            }
        }

        private void OnPresetTargetComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            // Runs on a user selection, when LoadData assigns SelectedItem, and when the preset
            // radio button is checked again. A null selection changes nothing, so the target
            // fields keep their earlier values.
            if (_presetTargetComboBox.SelectedItem is PresetHotkeys.PresetHotkeyItem selectedItem)
            {
                _capturedTargetKeyCode = selectedItem.KeyCode;
                _capturedTargetModifiers = selectedItem.Modifiers;
                _statusLabel.Text = $"已选择预设快捷键：{selectedItem.DisplayName} ({selectedItem.Description})";
                _statusLabel.ForeColor = Color.Green;
            }
        }

        private bool IsModifierKey(Keys keyCode)
        {
            // Covers the generic, left and right variants of Ctrl, Alt (Menu) and Shift, plus both
            // Win keys. OnFormKeyDown keeps waiting while only these are pressed, so none of them
            // can become the main captured key.
            return keyCode == Keys.ControlKey || keyCode == Keys.LControlKey || keyCode == Keys.RControlKey ||
                   keyCode == Keys.Menu || keyCode == Keys.LMenu || keyCode == Keys.RMenu ||
                   keyCode == Keys.ShiftKey || keyCode == Keys.LShiftKey || keyCode == Keys.RShiftKey ||
                   keyCode == Keys.LWin || keyCode == Keys.RWin;
        }

        #endregion

        #region 数据操作

        /// <summary>
        /// 加载现有数据
        /// </summary>
        private void LoadData()
        {
            // 初始化预设快捷键下拉框
            InitializePresetHotkeysComboBox();
            
            // The combo box was filled first so that a loaded preset target can be selected below.
            // When editing, the trigger label is painted LightGreen directly without running the
            // conflict check. The stored trigger therefore passes ValidateInput as it is unless it
            // is recaptured.
            if (_originalBinding != null)
            {
                _nameTextBox.Text = _originalBinding.Name;
                
                // 加载触发键
                _triggerKeyLabel.Text = _originalBinding.TriggerKeyDisplayText;
                _triggerKeyLabel.BackColor = Color.LightGreen;
                _capturedTriggerKeyCode = _originalBinding.TriggerKeyCode;
                _capturedTriggerModifiers = _originalBinding.Modifiers;
                
                // 保存目标键数据
                _capturedTargetKeyCode = _originalBinding.TargetKeyCode;
                // Target codes are copied even for a text binding, so switching to manual mode
                // later keeps them as the target.
                _capturedTargetModifiers = _originalBinding.TargetModifiers;
                
                // 加载强制使用设置
                _forceUseCheckBox.Checked = _originalBinding.ForceUse;
                
                // 检查绑定类型
                if (_originalBinding.IsTextBinding)
                {
                    // 文本绑定
                    _useTextBinding = true;
                    _usePresetTarget = false;
                    // Checking the text radio button raises its CheckedChanged, which already sets
                    // this visibility; the explicit settings below reach the same end state. The
                    // force-use checkbox assigned above raises nothing yet, because its handler is
                    // added only by CheckTriggerKeyConflict.
                    _textBindingRadioButton.Checked = true;
                    _presetTargetRadioButton.Checked = false;
                    _manualTargetRadioButton.Checked = false;
                    _textContentTextBox.Text = _originalBinding.TextContent ?? "";
                    _textContentLabel.Visible = true;
                    _textContentTextBox.Visible = true;
                    _presetTargetComboBox.Visible = false;
                    _targetKeyLabel.Visible = false;
                    _captureTargetButton.Visible = false;
                }
                else
                {
                    // 按键映射绑定
                    var presetItem = PresetHotkeys.FindPresetHotkey(_originalBinding.TargetKeyCode, _originalBinding.TargetModifiers);
                    if (presetItem != null)
                    {
                        // 是预设快捷键
                        _useTextBinding = false;
                        // The preset radio button is already checked from construction, so
                        // assigning true raises no CheckedChanged. That is why visibility is set
                        // by hand here.
                        _usePresetTarget = true;
                        _textBindingRadioButton.Checked = false;
                        _presetTargetRadioButton.Checked = true;
                        _manualTargetRadioButton.Checked = false;
                        // This assignment raises SelectedIndexChanged, which copies the preset's
                        // key code and modifiers into the target fields and puts the preset text
                        // in the status label. FindPresetHotkey returns a new object, so the equal
                        // entry of Items is selected.
                        _presetTargetComboBox.SelectedItem = _presetTargetComboBox.Items.Cast<PresetHotkeys.PresetHotkeyItem>()
                            .FirstOrDefault(p => p.KeyCode == presetItem.KeyCode && p.Modifiers == presetItem.Modifiers);
                        _presetTargetComboBox.Visible = true;
                        _textContentLabel.Visible = false;
                        _textContentTextBox.Visible = false;
                        _targetKeyLabel.Visible = false;
                        _captureTargetButton.Visible = false;
                    }
                    else
                    {
                        // 是手动捕获
                        _useTextBinding = false;
                        _usePresetTarget = false;
                        _textBindingRadioButton.Checked = false;
                        _presetTargetRadioButton.Checked = false;
                        // This raises the manual handler, which shows the capture controls and
                        // sets the status text. The next lines then put the stored target's text
                        // on the label and mark it LightGreen so ValidateInput accepts it.
                        _manualTargetRadioButton.Checked = true;
                        _targetKeyLabel.Text = _originalBinding.TargetKeyDisplayText;
                        _targetKeyLabel.BackColor = Color.LightGreen;
                        _targetKeyLabel.Visible = true;
                        _captureTargetButton.Visible = true;
                        _textContentLabel.Visible = false;
                        _textContentTextBox.Visible = false;
                        _presetTargetComboBox.Visible = false;
                    }
                }
            }
            else
            {
                // 新建绑定时的默认设置
                _usePresetTarget = true;
                // Construction already left the preset button checked. The combo box starts with
                // no selection, so the target stays 0 and ValidateInput blocks OK until a preset
                // is picked or another mode is chosen.
                _presetTargetRadioButton.Checked = true;
                _manualTargetRadioButton.Checked = false;
                _presetTargetComboBox.Visible = true;
                _targetKeyLabel.Visible = false;
                _captureTargetButton.Visible = false;
            }
        }

        /// <summary>
        /// 初始化预设快捷键下拉框
        /// </summary>
        private void InitializePresetHotkeysComboBox()
        {
            // The items are the preset objects themselves, added category by category in the order
            // GetAllCategories returns them. Clear keeps a repeated call from adding duplicates,
            // and DisplayMember makes the list show each item's DisplayName.
            _presetTargetComboBox.Items.Clear();
            
            var categories = PresetHotkeys.GetAllCategories();
            foreach (var category in categories)
            {
                var hotkeys = PresetHotkeys.GetPresetHotkeysByCategory(category);
                foreach (var hotkey in hotkeys)
                {
                    _presetTargetComboBox.Items.Add(hotkey);
                }
            }
            
            // 设置选项的显示和值
            _presetTargetComboBox.DisplayMember = "DisplayName";
            _presetTargetComboBox.ValueMember = "KeyCode";
        }

        /// <summary>
        /// 开始捕获触发键
        /// </summary>
        private void StartCapturingTrigger()
        {
            // Both capture buttons are disabled so a second capture can't start, and the flags are
            // set so that only the trigger is captured. The capture ends only in OnFormKeyDown
            // when a non-modifier key arrives. OK stays enabled, but a Yellow label fails
            // validation.
            _isCapturingTrigger = true;
            _isCapturingTarget = false;
            _captureTriggerButton.Text = "正在捕获...";
            _captureTriggerButton.Enabled = false;
            _captureTargetButton.Enabled = false;
            _triggerKeyLabel.Text = "请按下触发键组合...";
            _triggerKeyLabel.BackColor = Color.Yellow;
            _statusLabel.Text = "请按下您想要作为触发器的按键组合";
            _statusLabel.ForeColor = Color.Orange;
        }

        /// <summary>
        /// 完成捕获触发键
        /// </summary>
        private void FinishCapturingTrigger()
        {
            // Called from OnFormKeyDown once the key fields hold the new values; clearing the flag
            // ends the capture.
            _isCapturingTrigger = false;
            _captureTriggerButton.Text = "捕获触发键";
            _captureTriggerButton.Enabled = true;
            _captureTargetButton.Enabled = true;
            
            // 显示捕获的触发键
            _triggerKeyLabel.Text = GetKeyDisplayText(_capturedTriggerKeyCode, _capturedTriggerModifiers);
            // The label is painted LightGreen before the conflict check so that LightCoral from
            // the check, when it finds a conflict, is what remains. The status line below is set
            // whatever the outcome; conflicts are shown on _conflictLabel instead.
            _triggerKeyLabel.BackColor = Color.LightGreen;
            
            // 检查冲突
            CheckTriggerKeyConflict();
            
            _statusLabel.Text = "触发键已设置，请继续设置目标键";
            _statusLabel.ForeColor = Color.Blue;
        }

        /// <summary>
        /// 开始捕获目标键
        /// </summary>
        private void StartCapturingTarget()
        {
            // Mirror of StartCapturingTrigger for the target. It is reached only through the
            // target capture button, which is visible only in manual mode.
            _isCapturingTarget = true;
            _isCapturingTrigger = false;
            _captureTargetButton.Text = "正在捕获...";
            _captureTargetButton.Enabled = false;
            _captureTriggerButton.Enabled = false;
            _targetKeyLabel.Text = "请按下目标键组合...";
            _targetKeyLabel.BackColor = Color.Yellow;
            _statusLabel.Text = "请按下您想要模拟的按键组合";
            _statusLabel.ForeColor = Color.Orange;
        }

        /// <summary>
        /// 完成捕获目标键
        /// </summary>
        private void FinishCapturingTarget()
        {
            // Unlike the trigger, the captured target gets no conflict check. LightGreen on its
            // label is what lets a manual target pass ValidateInput.
            _isCapturingTarget = false;
            _captureTargetButton.Text = "捕获目标键";
            _captureTargetButton.Enabled = true;
            _captureTriggerButton.Enabled = true;
            
            // 显示捕获的目标键
            _targetKeyLabel.Text = GetKeyDisplayText(_capturedTargetKeyCode, _capturedTargetModifiers);
            _targetKeyLabel.BackColor = Color.LightGreen;
            
            _statusLabel.Text = "目标键已设置，请检查信息后点击确定";
            _statusLabel.ForeColor = Color.Green;
        }

        /// <summary>
        /// 获取按键显示文本
        /// </summary>
        /// <param name="keyCode">键码</param>
        /// <param name="modifiers">修饰键</param>
        /// <returns>显示文本</returns>
        private string GetKeyDisplayText(int keyCode, int modifiers)
        {
            // Modifiers are always listed as Ctrl, Alt, Shift, Win, whatever order they were
            // pressed in, and the single key name comes last. For example, mask 6 with key code 83
            // gives "Ctrl + Shift + S".
            var parts = new List<string>();
            
            if ((modifiers & MOD_CONTROL) != 0) parts.Add("Ctrl");
            if ((modifiers & MOD_ALT) != 0) parts.Add("Alt");
            if ((modifiers & MOD_SHIFT) != 0) parts.Add("Shift");
            if ((modifiers & MOD_WIN) != 0) parts.Add("Win");

            parts.Add(GetKeyName(keyCode));

            return string.Join(" + ", parts);
        }

        /// <summary>
        /// 获取键名
        /// </summary>
        private string GetKeyName(int keyCode)
        {
            // Named keys are matched first. In the fallbacks, A to Z and 0 to 9 map to their own
            // character because those Keys values equal the ASCII codes. Number pad keys become
            // NumN, so NumPad3 (99) gives Num3. Anything else becomes Key plus two hex digits, so
            // code 186 gives KeyBA.
            return keyCode switch
            {
                (int)Keys.Back => "Backspace",
                (int)Keys.Tab => "Tab",
                (int)Keys.Enter => "Enter",
                (int)Keys.ShiftKey => "Shift",
                (int)Keys.ControlKey => "Ctrl",
                (int)Keys.Menu => "Alt",
                (int)Keys.Pause => "Pause",
                (int)Keys.CapsLock => "Caps Lock",
                (int)Keys.Escape => "Esc",
                (int)Keys.Space => "Space",
                (int)Keys.PageUp => "Page Up",
                (int)Keys.PageDown => "Page Down",
                (int)Keys.End => "End",
                (int)Keys.Home => "Home",
                (int)Keys.Left => "Left",
                (int)Keys.Up => "Up",
                (int)Keys.Right => "Right",
                (int)Keys.Down => "Down",
                (int)Keys.Insert => "Insert",
                (int)Keys.Delete => "Delete",
                (int)Keys.LWin => "Win",
                (int)Keys.RWin => "Win",
                (int)Keys.Apps => "Menu",
                (int)Keys.F1 => "F1",
                (int)Keys.F2 => "F2",
                (int)Keys.F3 => "F3",
                (int)Keys.F4 => "F4",
                (int)Keys.F5 => "F5",
                (int)Keys.F6 => "F6",
                (int)Keys.F7 => "F7",
                (int)Keys.F8 => "F8",
                (int)Keys.F9 => "F9",
                (int)Keys.F10 => "F10",
                (int)Keys.F11 => "F11",
                (int)Keys.F12 => "F12",
                _ => keyCode >= (int)Keys.A && keyCode <= (int)Keys.Z ? ((char)keyCode).ToString() :
                     keyCode >= (int)Keys.D0 && keyCode <= (int)Keys.D9 ? ((char)keyCode).ToString() :
                     keyCode >= (int)Keys.NumPad0 && keyCode <= (int)Keys.NumPad9 ? $"Num{keyCode - (int)Keys.NumPad0}" :
                     $"Key{keyCode:X2}"
            };
        }

        /// <summary>
        /// 验证输入
        /// </summary>
        private bool ValidateInput()
        {
            // Checks run in this order and stop at the first failure, which shows a warning,
            // focuses the related control and returns false. A name that is empty, whitespace or
            // still the placeholder is rejected.
            if (string.IsNullOrEmpty(_nameTextBox.Text) || _nameTextBox.Text.Trim() == "" || _nameTextBox.Text == NamePlaceholder)
            {
                MessageBox.Show("请输入快捷键绑定的名称！", "输入错误", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                _nameTextBox.Focus();
                return false;
            }
            
            // The trigger passes on LightGreen, or on LightCoral with force-use checked. It fails
            // on White (never captured), on Yellow (capture in progress) and on LightCoral without
            // force. Checking force-use through its handler turns the label green anyway.
            if (_triggerKeyLabel.BackColor != Color.LightGreen && 
                !(_triggerKeyLabel.BackColor == Color.LightCoral && _forceUseCheckBox.Checked))
            {
                MessageBox.Show("请设置触发键！", "输入错误", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                _captureTriggerButton.Focus();
                return false;
            }
            
            // Only the active mode's input is checked. Text mode needs non-blank text. Preset mode
            // needs a selected item, because SelectedIndexChanged is what loaded the target
            // fields. Manual mode needs a LightGreen target label.
            if (_useTextBinding)
            {
                // 文本绑定验证
                if (string.IsNullOrEmpty(_textContentTextBox.Text) || _textContentTextBox.Text.Trim() == "")
                {
                    MessageBox.Show("请输入要填充的文本内容！", "输入错误", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    _textContentTextBox.Focus();
                    return false;
                }
            }
            else if (_usePresetTarget)
            {
                // 预设快捷键验证
                if (_presetTargetComboBox.SelectedItem == null)
                {
                    MessageBox.Show("请选择预设快捷键！", "输入错误", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    _presetTargetComboBox.Focus();
                    return false;
                }
            }
            else
            {
                // 手动捕获验证
                if (_targetKeyLabel.BackColor != Color.LightGreen)
                {
                    MessageBox.Show("请设置目标键！", "输入错误", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    _captureTargetButton.Focus();
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// 创建快捷键绑定
        /// </summary>
        private void CreateHotkeyBinding()
        {
            // Each of the four cases builds a new object instead of changing _originalBinding.
            // Editing keeps Id, IsEnabled and CreatedTime from the original and stamps
            // LastModifiedTime with local DateTime.Now. Adding leaves those fields to
            // HotkeyBinding's own defaults. Name and text are trimmed; a text binding gets no
            // target fields, and a key mapping gets no TextContent.
            if (_useTextBinding)
            {
                // 文本绑定
                if (_originalBinding == null)
                {
                    HotkeyBinding = new HotkeyBinding
                    {
                        Name = _nameTextBox.Text.Trim(),
                        TriggerKeyCode = GetTriggerKeyCode(),
                        Modifiers = GetTriggerModifiers(),
                        BindingType = HotkeyBinding.BindingTypes.TextBinding,
                        TextContent = _textContentTextBox.Text.Trim(),
                        ForceUse = _forceUseCheckBox.Checked
                    };
                }
                else
                {
                    HotkeyBinding = new HotkeyBinding
                    {
                        Id = _originalBinding.Id,
                        Name = _nameTextBox.Text.Trim(),
                        TriggerKeyCode = GetTriggerKeyCode(),
                        Modifiers = GetTriggerModifiers(),
                        BindingType = HotkeyBinding.BindingTypes.TextBinding,
                        TextContent = _textContentTextBox.Text.Trim(),
                        IsEnabled = _originalBinding.IsEnabled,
                        ForceUse = _forceUseCheckBox.Checked,
                        CreatedTime = _originalBinding.CreatedTime,
                        LastModifiedTime = DateTime.Now
                    };
                }
            }
            else
            {
                // 按键映射绑定
                if (_originalBinding == null)
                {
                    HotkeyBinding = new HotkeyBinding
                    {
                        Name = _nameTextBox.Text.Trim(),
                        TriggerKeyCode = GetTriggerKeyCode(),
                        Modifiers = GetTriggerModifiers(),
                        BindingType = HotkeyBinding.BindingTypes.KeyMapping,
                        TargetKeyCode = GetTargetKeyCode(),
                        TargetModifiers = GetTargetModifiers(),
                        ForceUse = _forceUseCheckBox.Checked
                    };
                }
                else
                {
                    HotkeyBinding = new HotkeyBinding
                    {
                        Id = _originalBinding.Id,
                        Name = _nameTextBox.Text.Trim(),
                        TriggerKeyCode = GetTriggerKeyCode(),
                        Modifiers = GetTriggerModifiers(),
                        BindingType = HotkeyBinding.BindingTypes.KeyMapping,
                        TargetKeyCode = GetTargetKeyCode(),
                        TargetModifiers = GetTargetModifiers(),
                        IsEnabled = _originalBinding.IsEnabled,
                        ForceUse = _forceUseCheckBox.Checked,
                        CreatedTime = _originalBinding.CreatedTime,
                        LastModifiedTime = DateTime.Now
                    };
                }
            }
        }

        /// <summary>
        /// 获取触发键码
        /// </summary>
        private int GetTriggerKeyCode()
        {
            // Trigger code as stored by OnFormKeyDown or LoadData. It is 0 if never set, but
            // ValidateInput rejects that case through the White label.
            return _capturedTriggerKeyCode;
        }

        /// <summary>
        /// 获取触发修饰键
        /// </summary>
        private int GetTriggerModifiers()
        {
            return _capturedTriggerModifiers;
        }

        /// <summary>
        /// 获取目标键码
        /// </summary>
        private int GetTargetKeyCode()
        {
            // In preset mode this holds the selected item's KeyCode, copied by
            // OnPresetTargetComboBoxSelectedIndexChanged.
            return _capturedTargetKeyCode;
        }

        /// <summary>
        /// 获取目标修饰键
        /// </summary>
        private int GetTargetModifiers()
        {
            return _capturedTargetModifiers;
        }

        private void OnForceUseCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            // This handler is attached only by CheckTriggerKeyConflict, for a system-only
            // conflict. Checking the box paints the trigger LightGreen so ValidateInput accepts
            // it. Unchecking paints it LightCoral and reruns the check, which redraws the label,
            // the message and the checkbox from a fresh result.
            if (_forceUseCheckBox.Checked)
            {
                _triggerKeyLabel.BackColor = Color.LightGreen;
                _conflictLabel.ForeColor = Color.Orange;
                _conflictLabel.Text = "⚠️ 已选择强制使用，将忽略系统冲突";
            }
            else
            {
                _triggerKeyLabel.BackColor = Color.LightCoral;
                _conflictLabel.ForeColor = Color.Red;
                // 重新检查冲突
                CheckTriggerKeyConflict();
            }
        }

        private void CheckTriggerKeyConflict()
        {
            // Asks HotkeyConflictDetector about the captured trigger, passing the binding being
            // edited and the list given to the constructor. It then rebuilds the conflict label,
            // the trigger color and the force-use option from the result. It is called after each
            // trigger capture and when force-use is unchecked.
            var conflictResult = HotkeyConflictDetector.CheckConflict(
                _capturedTriggerKeyCode, 
                _capturedTriggerModifiers, 
                _originalBinding, 
                _existingBindings);

            if (conflictResult.HasConflict)
            {
                var conflictMessages = new List<string>();
                bool hasSystemConflict = false;
                bool hasAppConflict = false;
                bool hasBindingConflict = false;

                // Each conflict adds one line of text and sets the flag for its type; conflicts of
                // any other type add nothing. For example, a system conflict plus an existing
                // binding gives two lines and disables force-use.
                foreach (var conflict in conflictResult.Conflicts)
                {
                    switch (conflict.Type)
                    {
                        case HotkeyConflictType.System:
                            conflictMessages.Add($"⚠️ 系统快捷键冲突：{conflict.Name} ({conflict.Description})");
                            hasSystemConflict = true;
                            break;
                        case HotkeyConflictType.ApplicationMenu:
                            conflictMessages.Add($"⚠️ 应用程序菜单冲突：{conflict.Name} ({conflict.Description})");
                            hasAppConflict = true;
                            break;
                        case HotkeyConflictType.ExistingBinding:
                            conflictMessages.Add($"⚠️ 已存在绑定：{conflict.Name}");
                            hasBindingConflict = true;
                            break;
                    }
                }

                _conflictLabel.Text = string.Join("\n", conflictMessages);
                _conflictLabel.Visible = true;
                _triggerKeyLabel.BackColor = Color.LightCoral;

                // 如果只有系统冲突，允许强制使用
                if (hasSystemConflict && !hasAppConflict && !hasBindingConflict)
                {
                    _forceUseCheckBox.Text = "强制使用此快捷键（忽略系统冲突）";
                    _forceUseCheckBox.Visible = true;
                    _forceUseCheckBox.Enabled = true;
                    // Unchecking means a recaptured trigger must be forced again. Removing the
                    // handler before adding it keeps exactly one subscription however often this
                    // branch runs.
                    _forceUseCheckBox.Checked = false; // 重置为未选中状态
                    
                    // 重新绑定事件处理程序
                    _forceUseCheckBox.CheckedChanged -= OnForceUseCheckBoxCheckedChanged;
                    _forceUseCheckBox.CheckedChanged += OnForceUseCheckBoxCheckedChanged;
                }
                // 如果有应用程序冲突或绑定冲突，不允许强制使用
                else if (hasAppConflict || hasBindingConflict)
                {
                    // An application menu or existing-binding conflict cannot be overridden. The
                    // box is shown disabled and unchecked, so the label stays LightCoral and
                    // ValidateInput rejects the trigger.
                    _forceUseCheckBox.Text = "无法强制使用（与应用程序功能冲突）";
                    _forceUseCheckBox.Visible = true;
                    _forceUseCheckBox.Enabled = false;
                    _forceUseCheckBox.Checked = false; // 确保未选中
                }
                else
                {
                    // Reached when conflicts were reported but none is of the three known types;
                    // the trigger still stays LightCoral.
                    _forceUseCheckBox.Visible = false;
                }
            }
            else
            {
                // With no conflict, the warnings are hidden and the trigger is marked as set.
                _conflictLabel.Visible = false;
                _forceUseCheckBox.Visible = false;
                _triggerKeyLabel.BackColor = Color.LightGreen;
            }
        }

        #endregion
    }
}
