/*
 * Lets the user name a quick-copy entry, record a copy shortcut and a paste shortcut by pressing
 * keys, and pick a group, then returns a QuickCopyItem built from those inputs. The constructor
 * builds the controls, wires the handlers, then fills them from the item being edited. That item's
 * shortcuts are preloaded into the _captured* fields, which are the only store of key codes and
 * modifier masks. A Capture button arms a flag, and the next non-modifier key pressed anywhere on
 * the form is stored with its modifier mask. OK runs validation, which asks for confirmation when
 * a shortcut matches an enabled item or group in the manager, and only then builds the item and
 * closes with OK; no manager method is called to add or save it.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using _ixlato.Core.Models;
using _ixlato.Core.Managers;
using _ixlato.Utils;

namespace _ixlato.UI.Forms {
    /// <summary>
    /// 快捷复制项编辑对话框
    /// </summary>
    public class QuickCopyItemEditDialog : Form {
        /// <summary>
        /// Null means add mode. It picks the window title, decides whether fields are prefilled,
        /// supplies the Id skipped in conflict checks and the Id used to fetch the stored item on
        /// save.
        /// </summary>
        private readonly QuickCopyItem _originalItem;
        /// <summary>
        /// Source of the group list, group lookup by Id, the items and groups scanned for shortcut
        /// conflicts, and the existing item looked up on save.
        /// </summary>
        private readonly QuickCopyManager _manager;

        // UI控件
        private TextBox _nameTextBox;
        private Label _copyKeyLabel;
        private Button _captureCopyKeyButton;
        private Button _clearCopyKeyButton;
        private Label _pasteKeyLabel;
        private Button _capturePasteKeyButton;
        private Button _clearPasteKeyButton;
        private ComboBox _groupComboBox;
        private Button _okButton;
        private Button _cancelButton;
        private Label _statusLabel;

        /// <summary>
        /// Set only by CreateQuickCopyItem after validation passes, so it stays null when the
        /// dialog is cancelled or closed another way.
        /// </summary>
        public QuickCopyItem QuickCopyItem { get; private set; }

        /// <summary>
        /// Set by StartCapturing* and cleared by FinishCapturing*; while either is true the form's
        /// key events are swallowed. Both can be true at once if the second Capture button is
        /// clicked before a key is pressed.
        /// </summary>
        private bool _isCapturingCopyKey = false;
        private bool _isCapturingPasteKey = false;
        /// <summary>
        /// A key code of 0 means no shortcut. Modifier masks combine the Alt, Control, Shift and
        /// Win bits built in OnFormKeyDown, e.g. Ctrl+Shift is 0x0006.
        /// </summary>
        private int _capturedCopyKeyCode = 0;
        private int _capturedCopyModifiers = 0;
        private int _capturedPasteKeyCode = 0;
        private int _capturedPasteModifiers = 0;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="item">要编辑的快捷复制项，null表示新建</param>
        /// <param name="manager">快捷复制管理器</param>
        public QuickCopyItemEditDialog(QuickCopyItem item, QuickCopyManager manager) {
            _originalItem = item;
            _manager = manager;
            // LoadData writes into controls that InitializeComponent creates, so this order is
            // required; _originalItem must already be assigned because InitializeComponent reads
            // it for the title.
            InitializeComponent();
            LoadData();
        }

        /// <summary>
        /// 初始化组件
        /// </summary>
        private void InitializeComponent() {
            this.SuspendLayout();
            this.Text = _originalItem == null ? "添加快捷复制项" : "编辑快捷复制项";
            this.Size = new System.Drawing.Size(500, 350);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.KeyPreview = true;

            // 创建控件
            this.CreateControls();

            // 设置事件
            this.SetupEvents();

            this.ResumeLayout(false);
        }

        /// <summary>
        /// 创建控件
        /// </summary>
        private void CreateControls() {
            // y is the top of the current row. With 35-pixel steps the name, copy key, paste key
            // and group rows sit at 20, 55, 90 and 125, the status line at 175 after a 50-pixel
            // gap, and the OK/Cancel row at 210.
            int y = 20;

            // 名称标签和输入框
            var nameLabel = new Label() {
                Text = "名称：",
                Location = new System.Drawing.Point(20, y),
                Size = new System.Drawing.Size(80, 23)
            };

            // Input boxes and buttons sit two pixels above their row's y so they line up with the
            // 23-pixel labels beside them.
            _nameTextBox = new TextBox() {
                Location = new System.Drawing.Point(110, y - 2),
                Size = new System.Drawing.Size(350, 23)
            };
            y += 35;

            // 复制快捷键标签和显示
            var copyKeyLabel = new Label() {
                Text = "复制快捷键：",
                Location = new System.Drawing.Point(20, y),
                Size = new System.Drawing.Size(80, 23)
            };

            // These labels only display the shortcut; the real values live in the _captured*
            // fields. They end before the Clear buttons at x 300 so they never cover them.
            _copyKeyLabel = new Label() {
                Text = "点击按钮开始捕获",
                Location = new System.Drawing.Point(110, y),
                Size = new System.Drawing.Size(180, 23),
                BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle,
                BackColor = System.Drawing.Color.White,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft
            };

            // Capture sits at x 370 to 460, right of Clear at 300 to 360; both Click handlers are
            // attached in SetupEvents.
            _captureCopyKeyButton = new Button() {
                Text = "捕获",
                Location = new System.Drawing.Point(370, y - 2),
                Size = new System.Drawing.Size(90, 27)
            };

            _clearCopyKeyButton = new Button() {
                Text = "清除",
                Location = new System.Drawing.Point(300, y - 2),
                Size = new System.Drawing.Size(60, 27)
            };

            y += 35;

            // 粘贴快捷键标签和显示
            var pasteKeyLabel = new Label() {
                Text = "粘贴快捷键：",
                Location = new System.Drawing.Point(20, y),
                Size = new System.Drawing.Size(80, 23)
            };

            _pasteKeyLabel = new Label() {
                Text = "点击按钮开始捕获",
                Location = new System.Drawing.Point(110, y),
                Size = new System.Drawing.Size(180, 23),
                BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle,
                BackColor = System.Drawing.Color.White,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft
            };

            _capturePasteKeyButton = new Button() {
                Text = "捕获",
                Location = new System.Drawing.Point(370, y - 2),
                Size = new System.Drawing.Size(90, 27)
            };

            _clearPasteKeyButton = new Button() {
                Text = "清除",
                Location = new System.Drawing.Point(300, y - 2),
                Size = new System.Drawing.Size(60, 27)
            };

            y += 35;

            // 分组选择
            var groupLabel = new Label() {
                Text = "所属分组：",
                Location = new System.Drawing.Point(20, y),
                Size = new System.Drawing.Size(80, 23)
            };

            // DropDownList allows picking only existing entries. DisplayMember shows each group's
            // Name, while the leading "none" entry is a plain string and shows as itself.
            _groupComboBox = new ComboBox() {
                Location = new System.Drawing.Point(110, y - 2),
                Size = new System.Drawing.Size(350, 23),
                DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList,
                DisplayMember = "Name"
            };
            y += 50;

            // 状态标签
            _statusLabel = new Label() {
                Text = "请填写快捷复制项信息",
                Location = new System.Drawing.Point(20, y),
                Size = new System.Drawing.Size(450, 23),
                ForeColor = System.Drawing.Color.Blue
            };
            y += 35;

            // 按钮
            _okButton = new Button() {
                Text = "确定",
                Location = new System.Drawing.Point(300, y),
                Size = new System.Drawing.Size(80, 30)
            };

            // The preset DialogResult makes Cancel close the dialog without a handler. OK has
            // none, so it closes only when OnOkButtonClick sets DialogResult after validation.
            _cancelButton = new Button() {
                Text = "取消",
                Location = new System.Drawing.Point(390, y),
                Size = new System.Drawing.Size(80, 30),
                DialogResult = System.Windows.Forms.DialogResult.Cancel
            };

            // 添加控件到窗体
            this.Controls.AddRange(new Control[] {
                nameLabel, _nameTextBox,
                copyKeyLabel, _copyKeyLabel, _clearCopyKeyButton, _captureCopyKeyButton,
                pasteKeyLabel, _pasteKeyLabel, _clearPasteKeyButton, _capturePasteKeyButton,
                groupLabel, _groupComboBox,
                _statusLabel,
                _okButton, _cancelButton
            });
        }

        /// <summary>
        /// 设置事件
        /// </summary>
        private void SetupEvents() {
            _captureCopyKeyButton.Click += OnCaptureCopyKeyButtonClick;
            _capturePasteKeyButton.Click += OnCapturePasteKeyButtonClick;
            _clearCopyKeyButton.Click += OnClearCopyKeyButtonClick;
            _clearPasteKeyButton.Click += OnClearPasteKeyButtonClick;
            _okButton.Click += OnOkButtonClick;
            // KeyPreview, set in InitializeComponent, lets these form-level handlers see keys
            // before the focused child control, so capture works wherever focus is.
            this.KeyDown += OnFormKeyDown;
            this.KeyUp += OnFormKeyUp;
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        private void LoadData() {
            // 加载分组列表
            _groupComboBox.Items.Add("（无）");
            // Index 0 is the "none" string and every later index is a QuickCopyGroup sorted by
            // name; CreateQuickCopyItem treats index 0 as no group.
            foreach (var group in _manager.Groups.OrderBy(g => g.Name)) {
                _groupComboBox.Items.Add(group);
            }

            // 加载原始项数据
            if (_originalItem != null) {
                _nameTextBox.Text = _originalItem.Name;

                // 显示快捷键
                _copyKeyLabel.Text = _originalItem.CopyKeyDisplayText;
                // Green marks an assigned shortcut, white an unset one (key code 0); the
                // finish-capture methods use the same colours.
                _copyKeyLabel.BackColor = _originalItem.CopyKeyCode != 0 ? System.Drawing.Color.LightGreen : System.Drawing.Color.White;

                _pasteKeyLabel.Text = _originalItem.PasteKeyDisplayText;
                _pasteKeyLabel.BackColor = _originalItem.PasteKeyCode != 0 ? System.Drawing.Color.LightGreen : System.Drawing.Color.White;

                // 保存捕获的快捷键
                _capturedCopyKeyCode = _originalItem.CopyKeyCode;
                _capturedCopyModifiers = _originalItem.CopyModifiers;
                _capturedPasteKeyCode = _originalItem.PasteKeyCode;
                _capturedPasteModifiers = _originalItem.PasteModifiers;

                // 选择分组
                if (!string.IsNullOrEmpty(_originalItem.GroupId)) {
                    // The combo holds the objects from _manager.Groups, so the match is by Id
                    // rather than by reference. If the group is not found, SelectedIndex stays -1,
                    // and on save the item's GroupId becomes null because -1 fails the index check
                    // there.
                    var group = _manager.GetGroup(_originalItem.GroupId);
                    if (group != null) {
                        for (int i = 0; i < _groupComboBox.Items.Count; i++) {
                            if (_groupComboBox.Items[i] is QuickCopyGroup g && g.Id == group.Id) {
                                _groupComboBox.SelectedIndex = i;
                                break;
                            }
                        }
                    }
                } else {
                    _groupComboBox.SelectedIndex = 0; // 无
                }
            } else {
                _groupComboBox.SelectedIndex = 0; // 默认选择"无"
            }
        }

        /// <summary>
        /// 清除复制快捷键按钮点击事件
        /// </summary>
        private void OnClearCopyKeyButtonClick(object sender, EventArgs e) {
            // Zero is the unset marker: CheckKeyConflicts skips a zero key, and the saved item
            // receives 0 for code and modifiers.
            _capturedCopyKeyCode = 0;
            _capturedCopyModifiers = 0;
            _copyKeyLabel.Text = "未设置";
            _copyKeyLabel.BackColor = System.Drawing.Color.White;
            _statusLabel.Text = "复制快捷键已清除";
            _statusLabel.ForeColor = System.Drawing.Color.Blue;
        }

        /// <summary>
        /// 清除粘贴快捷键按钮点击事件
        /// </summary>
        private void OnClearPasteKeyButtonClick(object sender, EventArgs e) {
            _capturedPasteKeyCode = 0;
            _capturedPasteModifiers = 0;
            _pasteKeyLabel.Text = "未设置";
            _pasteKeyLabel.BackColor = System.Drawing.Color.White;
            _statusLabel.Text = "粘贴快捷键已清除";
            _statusLabel.ForeColor = System.Drawing.Color.Blue;
        }

        /// <summary>
        /// 捕获复制快捷键按钮点击事件
        /// </summary>
        private void OnCaptureCopyKeyButtonClick(object sender, EventArgs e) {
            // Only arms capture; the key itself arrives through OnFormKeyDown.
            StartCapturingCopyKey();
        }

        /// <summary>
        /// 捕获粘贴快捷键按钮点击事件
        /// </summary>
        private void OnCapturePasteKeyButtonClick(object sender, EventArgs e) {
            StartCapturingPasteKey();
        }

        /// <summary>
        /// 开始捕获复制快捷键
        /// </summary>
        private void StartCapturingCopyKey() {
            // If paste capture is already pending it stays armed, so both flags are set and the
            // next key goes to the copy slot first.
            _isCapturingCopyKey = true;
            _captureCopyKeyButton.Text = "按键盘...";
            _captureCopyKeyButton.BackColor = System.Drawing.Color.LightYellow;
            _copyKeyLabel.Text = "等待按键...";
            _copyKeyLabel.BackColor = System.Drawing.Color.LightYellow;
            _statusLabel.Text = "请按下要作为复制快捷键的按键组合";
            _statusLabel.ForeColor = System.Drawing.Color.Orange;
        }

        /// <summary>
        /// 开始捕获粘贴快捷键
        /// </summary>
        private void StartCapturingPasteKey() {
            _isCapturingPasteKey = true;
            _capturePasteKeyButton.Text = "按键盘...";
            _capturePasteKeyButton.BackColor = System.Drawing.Color.LightYellow;
            _pasteKeyLabel.Text = "等待按键...";
            _pasteKeyLabel.BackColor = System.Drawing.Color.LightYellow;
            _statusLabel.Text = "请按下要作为粘贴快捷键的按键组合";
            _statusLabel.ForeColor = System.Drawing.Color.Orange;
        }

        /// <summary>
        /// 完成捕获复制快捷键
        /// </summary>
        private void FinishCapturingCopyKey() {
            _isCapturingCopyKey = false;
            _captureCopyKeyButton.Text = "捕获";
            _captureCopyKeyButton.BackColor = System.Drawing.SystemColors.Control;

            // HotkeyDisplayHelper formats the same code and mask pair that is stored, so the label
            // shows what will be saved.
            _copyKeyLabel.Text = GetKeyDisplayText(_capturedCopyKeyCode, _capturedCopyModifiers);
            _copyKeyLabel.BackColor = _capturedCopyKeyCode != 0 ? System.Drawing.Color.LightGreen : System.Drawing.Color.White;

            // The longer status message is shown only when a non-zero key code was stored.
            if (_capturedCopyKeyCode != 0) {
                _statusLabel.Text = "复制快捷键已设置，选中文本后按下快捷键会自动复制并保存";
            } else {
                _statusLabel.Text = "复制快捷键已设置";
            }

            _statusLabel.ForeColor = System.Drawing.Color.Green;
        }

        /// <summary>
        /// 完成捕获粘贴快捷键
        /// </summary>
        private void FinishCapturingPasteKey() {
            _isCapturingPasteKey = false;
            _capturePasteKeyButton.Text = "捕获";
            _capturePasteKeyButton.BackColor = System.Drawing.SystemColors.Control;

            // Only the paste flag is cleared here, so a copy capture armed at the same time stays
            // armed.
            _pasteKeyLabel.Text = GetKeyDisplayText(_capturedPasteKeyCode, _capturedPasteModifiers);
            _pasteKeyLabel.BackColor = _capturedPasteKeyCode != 0 ? System.Drawing.Color.LightGreen : System.Drawing.Color.White;
            _statusLabel.Text = "粘贴快捷键已设置";
            _statusLabel.ForeColor = System.Drawing.Color.Green;
        }

        /// <summary>
        /// 窗体按键按下事件
        /// </summary>
        private void OnFormKeyDown(object sender, KeyEventArgs e) {
            if (_isCapturingCopyKey || _isCapturingPasteKey) {
                // Swallowing the press keeps it from typing into the name box or triggering the
                // focused button while a shortcut is being recorded.
                e.Handled = true;
                e.SuppressKeyPress = true;

                // 组合修饰键
                int modifiers = 0;
                // Example: holding Ctrl and pressing C gives modifiers 0x0002 and keyCode 67, the
                // value of Keys.C.
                if (e.Control) modifiers |= 0x0002; // MOD_CONTROL
                if (e.Alt) modifiers |= 0x0001;     // MOD_ALT
                if (e.Shift) modifiers |= 0x0004;   // MOD_SHIFT
                // The Windows key is not exposed as a KeyEventArgs flag, so a held Win key is read
                // from the keyboard state.
                if (e.KeyCode == Keys.LWin || e.KeyCode == Keys.RWin) modifiers |= 0x0008; // MOD_WIN
                // Only the Win bit is taken from the keyboard state; Control, Alt and Shift come
                // from the event flags alone. Holding Win and pressing A yields modifiers 0x0008
                // with keyCode 65.
                modifiers |= GlobalKeyboardHook.GetCurrentModifiers() & 0x0008;

                // 处理按键码
                int keyCode = (int)e.KeyCode;
                // 如果是Windows键，统一使用左WIN键码
                if (e.KeyCode == Keys.LWin || e.KeyCode == Keys.RWin) {
                    keyCode = (int)Keys.LWin;
                }

                // 如果只按了修饰键，继续等待其他按键（不允许只捕获修饰键作为快捷键）
                if (!IsModifierKey(e.KeyCode)) {
                    // Pressing Ctrl alone arrives as Keys.ControlKey, is treated as a modifier and
                    // leaves capture armed; the following C completes it. When both captures are
                    // armed the copy slot wins, and the paste flag stays set for the next key.
                    if (_isCapturingCopyKey) {
                        _capturedCopyKeyCode = keyCode;
                        _capturedCopyModifiers = modifiers;
                        FinishCapturingCopyKey();
                    } else if (_isCapturingPasteKey) {
                        _capturedPasteKeyCode = keyCode;
                        _capturedPasteModifiers = modifiers;
                        FinishCapturingPasteKey();
                    }
                }
            }
        }

        /// <summary>
        /// 窗体按键释放事件
        /// </summary>
        private void OnFormKeyUp(object sender, KeyEventArgs e) {
            // The release is swallowed too, so keys used to record a shortcut do not reach the
            // focused control when they come up.
            if (_isCapturingCopyKey || _isCapturingPasteKey) {
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// 检查是否是修饰键
        /// </summary>
        private bool IsModifierKey(Keys keyCode) {
            // Both Win keys count as modifiers, so pressing Win by itself never completes a
            // capture.
            return keyCode == Keys.ControlKey ||
                   keyCode == Keys.LControlKey ||
                   keyCode == Keys.RControlKey ||
                   keyCode == Keys.Menu ||
                   keyCode == Keys.LMenu ||
                   keyCode == Keys.RMenu ||
                   keyCode == Keys.ShiftKey ||
                   keyCode == Keys.LShiftKey ||
                   keyCode == Keys.RShiftKey ||
                   keyCode == Keys.LWin ||
                   keyCode == Keys.RWin;
        }

        /// <summary>
        /// 获取按键显示文本
        /// </summary>
        private string GetKeyDisplayText(int keyCode, int modifiers) {
            return HotkeyDisplayHelper.GetKeyDisplayText(keyCode, modifiers);
        }

        /// <summary>
        /// 确定按钮点击事件
        /// </summary>
        private void OnOkButtonClick(object sender, EventArgs e) {
            // If validation fails, DialogResult is left unset, so the dialog stays open.
            if (ValidateInput()) {
                // The item is built before DialogResult is set, because setting DialogResult on a
                // modal form closes it and the caller then reads QuickCopyItem.
                CreateQuickCopyItem();
                DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// 验证输入
        /// </summary>
        private bool ValidateInput() {
            // 检查名称
            if (string.IsNullOrWhiteSpace(_nameTextBox.Text)) {
                // Names made only of spaces are rejected; valid names are trimmed when the item is
                // built.
                MessageBox.Show(this, "请输入名称", "验证失败", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // 检查快捷键冲突
            string conflictInfo = CheckKeyConflicts();
            // A conflict is a warning, not a block: answering Yes saves anyway, and only No keeps
            // the dialog open.
            if (!string.IsNullOrEmpty(conflictInfo)) {
                var result = MessageBox.Show(this, 
                    $"检测到快捷键冲突：\n\n{conflictInfo}\n\n是否仍要继续保存？", 
                    "快捷键冲突", 
                    MessageBoxButtons.YesNo, 
                    MessageBoxIcon.Warning);
                if (result == DialogResult.No) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 检查快捷键冲突
        /// </summary>
        /// <returns>冲突信息，null表示无冲突</returns>
        private string CheckKeyConflicts() {
            // For a new item excludeId is null, so the Id comparison below excludes nothing. For
            // an edit it keeps the item from conflicting with its own stored shortcuts.
            var conflicts = new System.Collections.Generic.List<string>();
            string excludeId = _originalItem?.Id;

            // 检查复制快捷键冲突
            if (_capturedCopyKeyCode != 0) {
                // 检查是否与其他快捷复制项冲突
                var conflictingItem = _manager.Items.FirstOrDefault(i => 
                    i.Id != excludeId && 
                    i.IsEnabled && 
                    ((i.CopyKeyCode == _capturedCopyKeyCode && i.CopyModifiers == _capturedCopyModifiers) ||
                     (i.PasteKeyCode == _capturedCopyKeyCode && i.PasteModifiers == _capturedCopyModifiers)));
                
                // A match needs both code and modifiers to be equal, so Ctrl+1 (mask 0x0002) does
                // not clash with Ctrl+Shift+1 (mask 0x0006). The copy key is compared with both
                // the copy and paste keys of other enabled items, and only the first match is
                // reported.
                if (conflictingItem != null) {
                    conflicts.Add($"复制快捷键与快捷复制项 '{conflictingItem.Name}' 冲突");
                }

                // 检查是否与分组的快捷键冲突
                var conflictingGroup = _manager.Groups.FirstOrDefault(g => 
                    g.IsEnabled && 
                    g.PasteKeyCode == _capturedCopyKeyCode && 
                    g.PasteModifiers == _capturedCopyModifiers);
                
                // Groups are compared only by their paste key, and disabled groups are ignored.
                if (conflictingGroup != null) {
                    conflicts.Add($"复制快捷键与分组 '{conflictingGroup.Name}' 冲突");
                }
            }

            // 检查粘贴快捷键冲突
            if (_capturedPasteKeyCode != 0) {
                var conflictingItem = _manager.Items.FirstOrDefault(i => 
                    i.Id != excludeId && 
                    i.IsEnabled && 
                    ((i.CopyKeyCode == _capturedPasteKeyCode && i.CopyModifiers == _capturedPasteModifiers) ||
                     (i.PasteKeyCode == _capturedPasteKeyCode && i.PasteModifiers == _capturedPasteModifiers)));
                
                // The paste key gets the same two-way comparison against other enabled items as
                // the copy key.
                if (conflictingItem != null) {
                    conflicts.Add($"粘贴快捷键与快捷复制项 '{conflictingItem.Name}' 冲突");
                }

                var conflictingGroup = _manager.Groups.FirstOrDefault(g => 
                    g.Id != excludeId && 
                    g.IsEnabled && 
                    g.PasteKeyCode == _capturedPasteKeyCode && 
                    g.PasteModifiers == _capturedPasteModifiers);
                
                if (conflictingGroup != null) {
                    conflicts.Add($"粘贴快捷键与分组 '{conflictingGroup.Name}' 冲突");
                }
            }

            // Each conflict goes on its own line of the warning text; null means no conflict,
            // which ValidateInput treats the same as an empty string.
            return conflicts.Count > 0 ? string.Join("\n", conflicts) : null;
        }

        /// <summary>
        /// 创建快捷复制项
        /// </summary>
        private void CreateQuickCopyItem() {
            // 如果是编辑现有项，从管理器中获取原始对象
            QuickCopyItem item;
            if (_originalItem == null) {
                item = new QuickCopyItem();
            } else {
                // When editing, properties are set on the object GetItem returns for the original
                // Id, not on _originalItem. If the manager returns nothing, a fresh item is filled
                // instead.
                item = _manager.GetItem(_originalItem.Id);
                if (item == null) item = new QuickCopyItem();
            }

            // Surrounding spaces are removed, so "  notes " is stored as "notes".
            item.Name = _nameTextBox.Text.Trim();
            // A new item starts empty; an edited item keeps the content captured by its copy key.
            if (_originalItem == null) item.Content = ""; // 默认空内容
            // Every item saved here gets content type "Text", whatever it held before.
            item.ContentType = "Text";
            // Zero values from Clear or a never-set shortcut are written as they are, meaning that
            // action has no shortcut.
            item.CopyKeyCode = _capturedCopyKeyCode;
            item.CopyModifiers = _capturedCopyModifiers;
            item.PasteKeyCode = _capturedPasteKeyCode;
            item.PasteModifiers = _capturedPasteModifiers;

            // 设置分组
            if (_groupComboBox.SelectedIndex > 0 && _groupComboBox.SelectedItem is QuickCopyGroup) {
                // Index 0 (the "none" entry) and -1 (no selection) both fall to the else branch
                // and store a null GroupId.
                var group = (QuickCopyGroup)_groupComboBox.SelectedItem;
                item.GroupId = group.Id;
            } else {
                item.GroupId = null;
            }

            // Published only after every field is filled, just before OnOkButtonClick sets
            // DialogResult.
            QuickCopyItem = item;
        }
    }
}
