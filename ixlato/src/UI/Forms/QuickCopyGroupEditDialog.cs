/*
 * Lets the user create or edit a quick copy group: its name, its description, an optional paste
 * hotkey and which existing quick copy items belong to it. The constructor builds fixed-position
 * controls and wires their events. It then fills them from the manager's items and, in edit mode,
 * from the passed group. Clicking Capture puts the form into a capture state; form-level key
 * preview then stores the next non-modifier key press as a key code plus a modifier bitmask. OK
 * checks the name and warns about hotkey clashes with enabled items and groups. It then writes the
 * values into a group object, updates each affected item's GroupId through the manager, and
 * exposes the group in QuickCopyGroup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using _ixlato.Core.Models;
using _ixlato.Core.Managers;

namespace _ixlato.UI.Forms
{
    /// <summary>
    /// 快捷复制分组编辑对话框
    /// </summary>
    public class QuickCopyGroupEditDialog : Form
    {
        /// <summary>
        /// Null when adding a group; the null-forgiving assignment in the constructor only silences
        /// nullability checks, and every use of the field tests for null. It supplies the initial
        /// values and the Id to look up again on save.
        /// </summary>
        private readonly QuickCopyGroup _originalGroup;
        private readonly QuickCopyManager _manager;
        
        // 按键捕获相关
        private bool _isCapturingPasteKey = false;
        /// <summary>
        /// Key code of the pending paste hotkey, where 0 means none; it changes only through
        /// loading, capture or Clear, and is copied into the group on OK.
        /// </summary>
        private int _capturedPasteKeyCode = 0;
        /// <summary>
        /// Modifier bitmask that goes with the pending key: Alt 1, Control 2, Shift 4, Win 8, as
        /// built in OnFormKeyDown.
        /// </summary>
        private int _capturedPasteModifiers = 0;
        
        private TextBox _nameTextBox = null!;
        private TextBox _descriptionTextBox = null!;
        private Label _pasteKeyLabel = null!;
        private Button _capturePasteKeyButton = null!;
        private Button _clearPasteKeyButton = null!;
        private CheckedListBox _itemsCheckedListBox = null!;
        private Button _okButton = null!;
        private Button _cancelButton = null!;
        private Label _statusLabel = null!;

        /// <summary>
        /// Set only after a successful OK; until then it holds null despite its non-null
        /// annotation, so read it only when the dialog returned OK.
        /// </summary>
        public QuickCopyGroup QuickCopyGroup { get; private set; } = null!;

        /// <summary>
        /// Order matters: InitializeComponent reads _originalGroup for the title, and LoadData
        /// writes into controls that InitializeComponent creates.
        /// </summary>
        public QuickCopyGroupEditDialog(QuickCopyGroup? group, QuickCopyManager manager)
        {
            _originalGroup = group!;
            _manager = manager;
            InitializeComponent();
            LoadData();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            
            // 基本属性设置
            Text = _originalGroup == null ? "添加分组" : "编辑分组";
            Size = new System.Drawing.Size(500, 500);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            KeyPreview = true;
            
            // 控件创建和设置
            CreateControls();
            SetupEvents();
            
            this.ResumeLayout(false);
        }

        private void CreateControls()
        {
            // Running vertical offset, giving 20 for the name row, 55 for the description, 125 for
            // the hotkey, 165 for the list caption, 190 for the list, 350 for the status and 385
            // for the buttons. The last row therefore ends at 415, inside the 500-pixel-high form.
            int yPos = 20;
            
            // 名称
            var nameLabel = new Label { Text = "名称：", Location = new System.Drawing.Point(20, yPos), Size = new System.Drawing.Size(80, 23) };
            _nameTextBox = new TextBox { Location = new System.Drawing.Point(110, yPos - 2), Size = new System.Drawing.Size(350, 23) };
            yPos += 35;
            
            // 描述
            var descLabel = new Label { Text = "描述：", Location = new System.Drawing.Point(20, yPos), Size = new System.Drawing.Size(80, 23) };
            _descriptionTextBox = new TextBox { Location = new System.Drawing.Point(110, yPos - 2), Size = new System.Drawing.Size(350, 60), Multiline = true, ScrollBars = ScrollBars.Vertical };
            yPos += 70;
            
            // 粘贴快捷键
            var pasteKeyLabel = new Label { Text = "粘贴快捷键：", Location = new System.Drawing.Point(20, yPos), Size = new System.Drawing.Size(80, 23) };
            _pasteKeyLabel = new Label 
            { 
                Text = "点击按钮开始捕获", 
                Location = new System.Drawing.Point(110, yPos), 
                Size = new System.Drawing.Size(180, 23), 
                BorderStyle = BorderStyle.FixedSingle,
                BackColor = System.Drawing.Color.White,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft
            };
            _capturePasteKeyButton = new Button { Text = "捕获", Location = new System.Drawing.Point(370, yPos - 2), Size = new System.Drawing.Size(90, 27) };
            var clearPasteKeyButton = new Button { Text = "清除", Location = new System.Drawing.Point(300, yPos - 2), Size = new System.Drawing.Size(60, 27) };
            // The Clear button is placed left of Capture (x 300 vs 370); the key label ends at
            // x 290, so the label added before it does not cover it.
            _clearPasteKeyButton = clearPasteKeyButton;
            yPos += 40;
            
            // 包含的项目
            var itemsLabel = new Label { Text = "包含的快捷复制项：", Location = new System.Drawing.Point(20, yPos), Size = new System.Drawing.Size(150, 23) };
            yPos += 25;
            // CheckOnClick makes a single click toggle the box instead of first selecting the row.
            _itemsCheckedListBox = new CheckedListBox { Location = new System.Drawing.Point(20, yPos), Size = new System.Drawing.Size(440, 150), CheckOnClick = true };
            yPos += 160;
            
            // 状态标签
            _statusLabel = new Label { Text = "请填写分组信息", Location = new System.Drawing.Point(20, yPos), Size = new System.Drawing.Size(450, 23), ForeColor = System.Drawing.Color.Blue };
            yPos += 35;
            
            // 按钮
            _okButton = new Button { Text = "确定", Location = new System.Drawing.Point(300, yPos), Size = new System.Drawing.Size(80, 30) };
            // DialogResult on the button makes a click close the dialog as Cancel without any
            // handler, leaving QuickCopyGroup unset and the manager's items untouched.
            _cancelButton = new Button { Text = "取消", Location = new System.Drawing.Point(390, yPos), Size = new System.Drawing.Size(80, 30), DialogResult = DialogResult.Cancel };
            
            // 添加控件到窗体
            Controls.AddRange(new Control[] {
                nameLabel, _nameTextBox,
                descLabel, _descriptionTextBox,
                pasteKeyLabel, _pasteKeyLabel, _clearPasteKeyButton, _capturePasteKeyButton,
                itemsLabel, _itemsCheckedListBox,
                _statusLabel,
                _okButton, _cancelButton
            });
        }

        private void SetupEvents()
        {
            _capturePasteKeyButton.Click += OnCapturePasteKeyButtonClick;
            _clearPasteKeyButton.Click += OnClearPasteKeyButtonClick;
            _okButton.Click += OnOkButtonClick;
            
            // 键盘事件
            KeyDown += OnFormKeyDown;
            // KeyUp is hooked only to swallow key releases while capturing; KeyPreview, set in
            // InitializeComponent, lets these form handlers see keys before the focused control
            // does.
            KeyUp += OnFormKeyUp;
        }

        private void LoadData()
        {
            // Items are added as QuickCopyItem objects, so DisplayMember makes each row show the
            // item's Name, and CreateQuickCopyGroup casts the checked rows back to those objects.
            _itemsCheckedListBox.DisplayMember = "Name";
            _itemsCheckedListBox.ValueMember = "Id";
            
            // 加载所有快捷复制项
            foreach (var item in _manager.Items.OrderBy(i => i.Name))
            {
                _itemsCheckedListBox.Items.Add(item, false);
            }
            
            // Fields are prefilled only in edit mode; in add mode the key label keeps its initial
            // prompt and both captured values stay 0.
            if (_originalGroup != null)
            {
                _nameTextBox.Text = _originalGroup.Name;
                _descriptionTextBox.Text = _originalGroup.Description ?? "";
                _pasteKeyLabel.Text = _originalGroup.PasteKeyDisplayText;
                // Green marks a set key and white marks no key, the same colouring
                // FinishCapturingPasteKey uses.
                _pasteKeyLabel.BackColor = _originalGroup.PasteKeyCode != 0 ? System.Drawing.Color.LightGreen : System.Drawing.Color.White;
                _capturedPasteKeyCode = _originalGroup.PasteKeyCode;
                _capturedPasteModifiers = _originalGroup.PasteModifiers;
                
                // 勾选已在分组中的项
                for (int i = 0; i < _itemsCheckedListBox.Items.Count; i++)
                {
                    if (_itemsCheckedListBox.Items[i] is QuickCopyItem item)
                    {
                        // An Id in the group with no matching manager item has no row to check; OK
                        // rebuilds ItemIds from checked rows only, so such an Id is dropped on
                        // save.
                        if (_originalGroup.ItemIds.Contains(item.Id))
                        {
                            _itemsCheckedListBox.SetItemChecked(i, true);
                        }
                    }
                }
            }
        }

        // 按键事件处理
        private void OnClearPasteKeyButtonClick(object? sender, EventArgs e)
        {
            // 清除快捷键
            _capturedPasteKeyCode = 0;
            _capturedPasteModifiers = 0;
            _pasteKeyLabel.Text = "未设置";
            _pasteKeyLabel.BackColor = System.Drawing.Color.White;
            _statusLabel.Text = "粘贴快捷键已清除";
            _statusLabel.ForeColor = System.Drawing.Color.Blue;
        }

        private void OnCapturePasteKeyButtonClick(object? sender, EventArgs e)
        {
            StartCapturingPasteKey();
        }

        /// <summary>
        /// Only flips the flag and the visual cues; the key itself is taken in OnFormKeyDown.
        /// </summary>
        private void StartCapturingPasteKey()
        {
            _isCapturingPasteKey = true;
            _capturePasteKeyButton.Text = "按键盘...";
            _capturePasteKeyButton.BackColor = System.Drawing.Color.LightYellow;
            _pasteKeyLabel.Text = "等待按键...";
            _pasteKeyLabel.BackColor = System.Drawing.Color.LightYellow;
            _statusLabel.Text = "请按下要作为粘贴快捷键的按键组合";
            _statusLabel.ForeColor = System.Drawing.Color.Orange;
        }

        private void FinishCapturingPasteKey()
        {
            // Resetting the flag stops OnFormKeyDown from overwriting the stored key on later key
            // presses.
            _isCapturingPasteKey = false;
            _capturePasteKeyButton.Text = "捕获";
            _capturePasteKeyButton.BackColor = System.Drawing.SystemColors.Control;
            _pasteKeyLabel.Text = GetKeyDisplayText(_capturedPasteKeyCode, _capturedPasteModifiers);
            _pasteKeyLabel.BackColor = _capturedPasteKeyCode != 0 ? System.Drawing.Color.LightGreen : System.Drawing.Color.White;
            _statusLabel.Text = "粘贴快捷键已设置";
            _statusLabel.ForeColor = System.Drawing.Color.Green;
        }

        private void OnFormKeyDown(object? sender, KeyEventArgs e)
        {
            if (_isCapturingPasteKey)
            {
                // While capturing, every key is consumed so it does not reach the focused control
                // as typed input.
                e.Handled = true;
                e.SuppressKeyPress = true;
                
                // 构建修饰键
                int modifiers = 0;
                // Example: Ctrl+Shift+V gives modifiers 2 | 4 = 6 and keyCode 86 (Keys.V).
                // Pressing Ctrl alone reports ControlKey, which is a modifier key, so capture
                // keeps waiting.
                if (e.Control) modifiers |= 2; // MOD_CONTROL
                if (e.Alt) modifiers |= 1;     // MOD_ALT
                if (e.Shift) modifiers |= 4;   // MOD_SHIFT
                // KeyEventArgs has no Win modifier property, so a Win key held with another key is
                // read from the keyboard state.
                if (e.KeyCode == Keys.LWin || e.KeyCode == Keys.RWin) modifiers |= 8; // MOD_WIN
                // Only bit 8 of the helper's result is kept, so Control, Alt and Shift come from
                // the event alone.
                modifiers |= GlobalKeyboardHook.GetCurrentModifiers() & 8;
                
                // 获取按键码
                int keyCode = (int)e.KeyCode;
                
                // 处理 Windows 键的特殊映射
                if (e.KeyCode == Keys.LWin || e.KeyCode == Keys.RWin)
                {
                    keyCode = (int)Keys.LWin;
                }
                
                // 忽略单独的修饰键
                if (!IsModifierKey(e.KeyCode))
                {
                    // Reached only for a non-modifier key, which ends capture; a lone modifier
                    // press leaves the earlier values untouched and the capture state active.
                    _capturedPasteKeyCode = keyCode;
                    _capturedPasteModifiers = modifiers;
                    FinishCapturingPasteKey();
                }
            }
        }

        private void OnFormKeyUp(object? sender, KeyEventArgs e)
        {
            if (_isCapturingPasteKey)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// Lists both the generic and the left/right variants, since KeyCode reports ControlKey,
        /// ShiftKey and Menu (Alt) for a plain press of those keys.
        /// </summary>
        private bool IsModifierKey(Keys keyCode)
        {
            return keyCode == Keys.ControlKey ||
                   keyCode == Keys.LControlKey || keyCode == Keys.RControlKey ||
                   keyCode == Keys.Menu ||
                   keyCode == Keys.LMenu || keyCode == Keys.RMenu ||
                   keyCode == Keys.ShiftKey ||
                   keyCode == Keys.LShiftKey || keyCode == Keys.RShiftKey ||
                   keyCode == Keys.LWin || keyCode == Keys.RWin;
        }

        private string GetKeyDisplayText(int keyCode, int modifiers)
        {
            return _ixlato.Utils.HotkeyDisplayHelper.GetKeyDisplayText(keyCode, modifiers);
        }

        private void OnOkButtonClick(object? sender, EventArgs e)
        {
            // ValidateInput may show message boxes; the group and items are changed only when it
            // passes.
            if (ValidateInput())
            {
                CreateQuickCopyGroup();
                // DialogResult.OK closes the form. The button carries no DialogResult, so a
                // refused OK leaves the dialog open with its input.
                DialogResult = DialogResult.OK;
            }
            else
            {
                DialogResult = DialogResult.None;
            }
        }

        private bool ValidateInput()
        {
            // Whitespace-only names are refused; the name that is saved is trimmed in
            // CreateQuickCopyGroup.
            if (string.IsNullOrWhiteSpace(_nameTextBox.Text))
            {
                MessageBox.Show(this, "请输入名称", "验证失败", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            
            // 检查快捷键冲突（排除当前编辑的分组）
            var conflicts = CheckKeyConflicts();
            if (!string.IsNullOrEmpty(conflicts))
            {
                // Conflicts are only warnings: Yes saves with the clashing key, and No returns to
                // the dialog with the input kept.
                var result = MessageBox.Show(this, 
                    $"检测到快捷键冲突：\n\n{conflicts}\n\n是否仍要继续保存？", 
                    "快捷键冲突", 
                    MessageBoxButtons.YesNo, 
                    MessageBoxIcon.Warning);
                
                if (result == DialogResult.No)
                {
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// 检查快捷键冲突
        /// </summary>
        private string? CheckKeyConflicts()
        {
            var conflicts = new List<string>();
            // Excluding the edited group's own Id stops its saved key from counting as a clash
            // with itself.
            var excludeId = _originalGroup?.Id;
            
            // 检查粘贴快捷键冲突
            if (_capturedPasteKeyCode != 0)
            {
                // 检查与快捷复制项的冲突
                var itemConflict = _manager.Items.FirstOrDefault(i => 
                    i.IsEnabled && 
                    ((i.CopyKeyCode == _capturedPasteKeyCode && i.CopyModifiers == _capturedPasteModifiers) ||
                     (i.PasteKeyCode == _capturedPasteKeyCode && i.PasteModifiers == _capturedPasteModifiers)));
                // Only the first matching enabled item is reported, and it is compared on both its
                // copy key and its paste key. Disabled items and groups never conflict, and an
                // unset key (0) skips both checks.
                if (itemConflict != null)
                {
                    conflicts.Add($"粘贴快捷键与快捷复制项 '{itemConflict.Name}' 冲突");
                }
                
                // 检查与其他分组的冲突（排除当前编辑的分组）
                var groupConflict = _manager.Groups.FirstOrDefault(g => 
                    g.Id != excludeId &&
                    g.IsEnabled && 
                    g.PasteKeyCode == _capturedPasteKeyCode && 
                    g.PasteModifiers == _capturedPasteModifiers);
                if (groupConflict != null)
                {
                    conflicts.Add($"粘贴快捷键与分组 '{groupConflict.Name}' 冲突");
                }
            }
            
            if (conflicts.Count > 0)
            {
                // At most two lines result, one for an item clash and one for a group clash; null
                // means no conflict, which ValidateInput tests with IsNullOrEmpty.
                return string.Join("\n", conflicts);
            }
            
            return null;
        }

        private void CreateQuickCopyGroup()
        {
            // 如果是编辑现有分组，直接修改；如果是新建，创建新的
            QuickCopyGroup group;
            if (_originalGroup == null)
            {
                group = new QuickCopyGroup();
            }
            else
            {
                // 重新获取最新的分组对象
                group = _manager.GetGroup(_originalGroup.Id) ?? new QuickCopyGroup();
            }
            
            group.Name = _nameTextBox.Text.Trim();
            group.Description = _descriptionTextBox.Text.Trim();
            group.PasteKeyCode = _capturedPasteKeyCode;
            group.PasteModifiers = _capturedPasteModifiers;
            
            // 获取之前的所有项目ID（编辑模式下，用于清理不再包含的项）
            var oldItemIds = new List<string>(group.ItemIds);
            
            // 清空现有项目ID
            group.ItemIds.Clear();
            
            // 获取所有勾选的项
            var checkedItems = _itemsCheckedListBox.CheckedItems.Cast<QuickCopyItem>().ToList();
            
            // 处理所有勾选的项
            foreach (var item in checkedItems)
            {
                // Each checked item is pointed at this group and written back through UpdateItem,
                // so an item taken from another group gets this group's Id; this method does not
                // change that other group's ItemIds.
                group.ItemIds.Add(item.Id);
                // 更新项目的GroupId，确保分组引用正确
                item.GroupId = group.Id;
                _manager.UpdateItem(item);
            }
            
            // 清理：如果某个项目之前在这个分组中，但现在没被选中，清除其GroupId
            foreach (var oldItemId in oldItemIds)
            {
                if (!group.ItemIds.Contains(oldItemId))
                {
                    var item = _manager.GetItem(oldItemId);
                    // The GroupId check keeps an item that was unchecked here but already points
                    // to another group from losing that link.
                    if (item != null && item.GroupId == group.Id)
                    {
                        item.GroupId = null;
                        _manager.UpdateItem(item);
                    }
                }
            }
            
            // This method does not pass the group itself to the manager; the caller receives it
            // through QuickCopyGroup after OK.
            QuickCopyGroup = group;
        }
    }
}
