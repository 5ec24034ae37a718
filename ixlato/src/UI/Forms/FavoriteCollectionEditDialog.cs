/*
 * Modal dialog that collects a name and an optional description for a favorites collection. The
 * constructor fills both boxes and picks a "new" or "edit" title depending on whether a name was
 * given. Typing in the name box enables OK only while the name holds non-blank text. The OK
 * handler re-checks the trimmed values before closing with DialogResult.OK, while Cancel closes
 * through its button's DialogResult. Callers read the trimmed values through the two properties
 * after ShowDialog returns.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace _ixlato.UI.Forms
{
    /// <summary>
    /// 收藏夹编辑对话框
    /// </summary>
    public class FavoriteCollectionEditDialog : Form
    {
        private TextBox _nameTextBox;
        private TextBox _descriptionTextBox;
        private Button _okButton;
        private Button _cancelButton;

        /// <summary>
        /// 收藏夹名称
        /// </summary>
        public string CollectionName
        {
            // Trims on read, so "  Work  " comes back as "Work"; both the OK checks and callers
            // see the trimmed value.
            get { return _nameTextBox.Text.Trim(); }
            // Null becomes an empty string, so the getter's Trim never meets null.
            set { _nameTextBox.Text = value ?? ""; }
        }

        /// <summary>
        /// 收藏夹描述
        /// </summary>
        public string CollectionDescription
        {
            get { return _descriptionTextBox.Text.Trim(); }
            set { _descriptionTextBox.Text = value ?? ""; }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public FavoriteCollectionEditDialog() : this("", "")
        {
            this.Text = "新建收藏夹";
        }

        /// <summary>
        /// 构造函数（带初始值）
        /// </summary>
        /// <param name="name">收藏夹名称</param>
        /// <param name="description">收藏夹描述</param>
        public FavoriteCollectionEditDialog(string name, string description)
        {
            // Controls must exist before the properties below write into them; setting the name
            // here can already raise TextChanged and enable OK.
            InitializeComponent();
            CollectionName = name;
            CollectionDescription = description;

            // The test uses the untrimmed argument, so any non-empty name, even all spaces, gives
            // the edit title.
            if (!string.IsNullOrEmpty(name))
            {
                this.Text = "编辑收藏夹";
            }
            else
            {
                this.Text = "新建收藏夹";
            }
        }

        /// <summary>
        /// 初始化组件
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();

            // 窗体设置
            this.Size = new Size(400, 250);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.Font = new Font("微软雅黑", 9F);

            // 名称标签
            var nameLabel = new Label
            {
                Location = new Point(15, 20),
                Size = new Size(80, 23),
                Text = "收藏夹名称：",
                TextAlign = ContentAlignment.MiddleLeft
            };
            this.Controls.Add(nameLabel);

            // 名称输入框
            this._nameTextBox = new TextBox
            {
                Location = new Point(100, 20),
                Size = new Size(270, 23),
                MaxLength = 50
            };
            this._nameTextBox.TextChanged += OnTextChanged;
            this.Controls.Add(this._nameTextBox);

            // 描述标签
            var descriptionLabel = new Label
            {
                Location = new Point(15, 60),
                Size = new Size(80, 23),
                Text = "描述：",
                TextAlign = ContentAlignment.TopLeft
            };
            this.Controls.Add(descriptionLabel);

            // 描述输入框
            this._descriptionTextBox = new TextBox
            {
                Location = new Point(100, 60),
                Size = new Size(270, 80),
                Multiline = true,
                ScrollBars = ScrollBars.Vertical,
                MaxLength = 200
            };
            this.Controls.Add(this._descriptionTextBox);

            // 确定按钮
            this._okButton = new Button
            {
                Location = new Point(210, 170),
                Size = new Size(80, 30),
                Text = "确定",
                UseVisualStyleBackColor = true,
                // No DialogResult here: OnOkButtonClick sets OK only after the input passes
                // validation.
                Enabled = false
            };
            this._okButton.Click += OnOkButtonClick;
            this.Controls.Add(this._okButton);

            // 取消按钮
            this._cancelButton = new Button
            {
                Location = new Point(300, 170),
                Size = new Size(80, 30),
                Text = "取消",
                UseVisualStyleBackColor = true,
                DialogResult = DialogResult.Cancel
            };
            this.Controls.Add(this._cancelButton);

            // 设置按钮属性
            this.AcceptButton = this._okButton;
            this.CancelButton = this._cancelButton;

            this.ResumeLayout(false);
        }

        /// <summary>
        /// 文本改变事件
        /// </summary>
        private void OnTextChanged(object sender, EventArgs e)
        {
            // 启用/禁用确定按钮
            this._okButton.Enabled = !string.IsNullOrEmpty(this._nameTextBox.Text) &&
                                   this._nameTextBox.Text.Trim().Length > 0;
        }

        /// <summary>
        /// 确定按钮点击事件
        /// </summary>
        private void OnOkButtonClick(object sender, EventArgs e)
        {
            // 验证输入
            string name = CollectionName;
            // Each failed check shows a warning, focuses the offending box and returns without
            // setting DialogResult, so the dialog stays open for correction.
            if (string.IsNullOrEmpty(name) || name.Trim().Length == 0)
            {
                MessageBox.Show(this, "请输入收藏夹名称。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                this._nameTextBox.Focus();
                return;
            }

            if (name.Length > 50)
            {
                MessageBox.Show(this, "收藏夹名称不能超过50个字符。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                this._nameTextBox.Focus();
                return;
            }

            string description = CollectionDescription;
            // Checked on the trimmed description, so surrounding spaces do not count toward the
            // 200 limit.
            if (description.Length > 200)
            {
                MessageBox.Show(this, "描述不能超过200个字符。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                this._descriptionTextBox.Focus();
                return;
            }

            // 验证通过，关闭对话框
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// 窗体显示完成后的处理
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // 聚焦到名称输入框
            this._nameTextBox.Focus();
            this._nameTextBox.SelectAll();
            // Re-runs the enable rule once the dialog is visible, so OK matches the initial name
            // even when setting it raised no TextChanged.
            OnTextChanged(this._nameTextBox, EventArgs.Empty);
        }
    }
}
