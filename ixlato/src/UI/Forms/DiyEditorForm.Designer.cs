namespace _ixlato.UI.Forms
{
    partial class DiyEditorForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this._categoryListView = new System.Windows.Forms.ListView();
            this._softwareListView = new System.Windows.Forms.ListView();
            this._addCategoryButton = new System.Windows.Forms.Button();
            this._editCategoryButton = new System.Windows.Forms.Button();
            this._deleteCategoryButton = new System.Windows.Forms.Button();
            this._addSoftwareButton = new System.Windows.Forms.Button();
            this._editSoftwareButton = new System.Windows.Forms.Button();
            this._deleteSoftwareButton = new System.Windows.Forms.Button();
            this._saveButton = new System.Windows.Forms.Button();
            this._closeButton = new System.Windows.Forms.Button();
            this._statusLabel = new System.Windows.Forms.Label();
            this.categoryLabel = new System.Windows.Forms.Label();
            this.softwareLabel = new System.Windows.Forms.Label();
            this._categoryEditGroupBox = new System.Windows.Forms.GroupBox();
            this.categoryIdLabel = new System.Windows.Forms.Label();
            this._categoryIdTextBox = new System.Windows.Forms.TextBox();
            this.categoryNameLabel = new System.Windows.Forms.Label();
            this._categoryNameTextBox = new System.Windows.Forms.TextBox();
            this.categoryDescLabel = new System.Windows.Forms.Label();
            this._categoryDescriptionTextBox = new System.Windows.Forms.TextBox();
            this.categoryFileLabel = new System.Windows.Forms.Label();
            this._categoryFileTextBox = new System.Windows.Forms.TextBox();
            this.categoryFileHint = new System.Windows.Forms.Label();
            this.categorySaveButton = new System.Windows.Forms.Button();
            this.categoryCancelButton = new System.Windows.Forms.Button();
            this._softwareEditGroupBox = new System.Windows.Forms.GroupBox();
            this.softwareIdLabel = new System.Windows.Forms.Label();
            this._softwareIdTextBox = new System.Windows.Forms.TextBox();
            this.softwareNameLabel = new System.Windows.Forms.Label();
            this._softwareNameTextBox = new System.Windows.Forms.TextBox();
            this.softwareDescLabel = new System.Windows.Forms.Label();
            this._softwareDescriptionTextBox = new System.Windows.Forms.TextBox();
            this.softwareExeLabel = new System.Windows.Forms.Label();
            this._softwareExecutablePathTextBox = new System.Windows.Forms.TextBox();
            this.softwareBrowseButton = new System.Windows.Forms.Button();
            this.softwareSaveButton = new System.Windows.Forms.Button();
            this.softwareCancelButton = new System.Windows.Forms.Button();
            this.softwareExeFileDialog = new System.Windows.Forms.OpenFileDialog();
            this._categoryEditGroupBox.SuspendLayout();
            this._softwareEditGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // _categoryListView
            // 
            this._categoryListView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this._categoryListView.FullRowSelect = true;
            this._categoryListView.GridLines = true;
            this._categoryListView.HideSelection = false;
            this._categoryListView.Location = new System.Drawing.Point(12, 35);
            this._categoryListView.MultiSelect = false;
            this._categoryListView.Name = "_categoryListView";
            this._categoryListView.Size = new System.Drawing.Size(300, 280);
            this._categoryListView.TabIndex = 1;
            this._categoryListView.UseCompatibleStateImageBehavior = false;
            this._categoryListView.View = System.Windows.Forms.View.Details;
            this._categoryListView.SelectedIndexChanged += new System.EventHandler(this.OnCategorySelectionChanged);
            this._categoryListView.DoubleClick += new System.EventHandler(this._categoryListView_DoubleClick);
            // 
            // _softwareListView
            // 
            this._softwareListView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._softwareListView.FullRowSelect = true;
            this._softwareListView.GridLines = true;
            this._softwareListView.HideSelection = false;
            this._softwareListView.Location = new System.Drawing.Point(330, 35);
            this._softwareListView.MultiSelect = false;
            this._softwareListView.Name = "_softwareListView";
            this._softwareListView.Size = new System.Drawing.Size(650, 280);
            this._softwareListView.TabIndex = 7;
            this._softwareListView.UseCompatibleStateImageBehavior = false;
            this._softwareListView.View = System.Windows.Forms.View.Details;
            this._softwareListView.SelectedIndexChanged += new System.EventHandler(this.OnSoftwareSelectionChanged);
            this._softwareListView.DoubleClick += new System.EventHandler(this._softwareListView_DoubleClick);
            // 
            // _addCategoryButton
            // 
            this._addCategoryButton.Location = new System.Drawing.Point(12, 325);
            this._addCategoryButton.Name = "_addCategoryButton";
            this._addCategoryButton.Size = new System.Drawing.Size(90, 30);
            this._addCategoryButton.TabIndex = 2;
            this._addCategoryButton.Text = "添加分类";
            this._addCategoryButton.UseVisualStyleBackColor = true;
            this._addCategoryButton.Click += new System.EventHandler(this._addCategoryButton_Click);
            // 
            // _editCategoryButton
            // 
            this._editCategoryButton.Enabled = false;
            this._editCategoryButton.Location = new System.Drawing.Point(108, 325);
            this._editCategoryButton.Name = "_editCategoryButton";
            this._editCategoryButton.Size = new System.Drawing.Size(90, 30);
            this._editCategoryButton.TabIndex = 3;
            this._editCategoryButton.Text = "编辑分类";
            this._editCategoryButton.UseVisualStyleBackColor = true;
            this._editCategoryButton.Click += new System.EventHandler(this._editCategoryButton_Click);
            // 
            // _deleteCategoryButton
            // 
            this._deleteCategoryButton.Enabled = false;
            this._deleteCategoryButton.Location = new System.Drawing.Point(204, 325);
            this._deleteCategoryButton.Name = "_deleteCategoryButton";
            this._deleteCategoryButton.Size = new System.Drawing.Size(90, 30);
            this._deleteCategoryButton.TabIndex = 4;
            this._deleteCategoryButton.Text = "删除分类";
            this._deleteCategoryButton.UseVisualStyleBackColor = true;
            this._deleteCategoryButton.Click += new System.EventHandler(this._deleteCategoryButton_Click);
            // 
            // _addSoftwareButton
            // 
            this._addSoftwareButton.Enabled = false;
            this._addSoftwareButton.Location = new System.Drawing.Point(330, 325);
            this._addSoftwareButton.Name = "_addSoftwareButton";
            this._addSoftwareButton.Size = new System.Drawing.Size(90, 30);
            this._addSoftwareButton.TabIndex = 8;
            this._addSoftwareButton.Text = "添加软件";
            this._addSoftwareButton.UseVisualStyleBackColor = true;
            this._addSoftwareButton.Click += new System.EventHandler(this._addSoftwareButton_Click);
            // 
            // _editSoftwareButton
            // 
            this._editSoftwareButton.Enabled = false;
            this._editSoftwareButton.Location = new System.Drawing.Point(426, 325);
            this._editSoftwareButton.Name = "_editSoftwareButton";
            this._editSoftwareButton.Size = new System.Drawing.Size(90, 30);
            this._editSoftwareButton.TabIndex = 9;
            this._editSoftwareButton.Text = "编辑软件";
            this._editSoftwareButton.UseVisualStyleBackColor = true;
            this._editSoftwareButton.Click += new System.EventHandler(this._editSoftwareButton_Click);
            // 
            // _deleteSoftwareButton
            // 
            this._deleteSoftwareButton.Enabled = false;
            this._deleteSoftwareButton.Location = new System.Drawing.Point(522, 325);
            this._deleteSoftwareButton.Name = "_deleteSoftwareButton";
            this._deleteSoftwareButton.Size = new System.Drawing.Size(90, 30);
            this._deleteSoftwareButton.TabIndex = 10;
            this._deleteSoftwareButton.Text = "删除软件";
            this._deleteSoftwareButton.UseVisualStyleBackColor = true;
            this._deleteSoftwareButton.Click += new System.EventHandler(this._deleteSoftwareButton_Click);
            // 
            // _saveButton
            // 
            this._saveButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._saveButton.BackColor = System.Drawing.Color.LightGreen;
            this._saveButton.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this._saveButton.Location = new System.Drawing.Point(330, 555);
            this._saveButton.Name = "_saveButton";
            this._saveButton.Size = new System.Drawing.Size(120, 35);
            this._saveButton.TabIndex = 12;
            this._saveButton.Text = "保存所有";
            this._saveButton.UseVisualStyleBackColor = false;
            this._saveButton.Click += new System.EventHandler(this._saveButton_Click);
            // 
            // _closeButton
            // 
            this._closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._closeButton.Location = new System.Drawing.Point(890, 555);
            this._closeButton.Name = "_closeButton";
            this._closeButton.Size = new System.Drawing.Size(90, 35);
            this._closeButton.TabIndex = 14;
            this._closeButton.Text = "关闭";
            this._closeButton.UseVisualStyleBackColor = true;
            this._closeButton.Click += new System.EventHandler(this._closeButton_Click);
            // 
            // _statusLabel
            // 
            this._statusLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._statusLabel.AutoSize = true;
            this._statusLabel.Location = new System.Drawing.Point(460, 562);
            this._statusLabel.Name = "_statusLabel";
            this._statusLabel.Size = new System.Drawing.Size(32, 17);
            this._statusLabel.TabIndex = 13;
            this._statusLabel.Text = "就绪";
            // 
            // categoryLabel
            // 
            this.categoryLabel.AutoSize = true;
            this.categoryLabel.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.categoryLabel.Location = new System.Drawing.Point(12, 12);
            this.categoryLabel.Name = "categoryLabel";
            this.categoryLabel.Size = new System.Drawing.Size(56, 17);
            this.categoryLabel.TabIndex = 0;
            this.categoryLabel.Text = "分类列表";
            // 
            // softwareLabel
            // 
            this.softwareLabel.AutoSize = true;
            this.softwareLabel.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.softwareLabel.Location = new System.Drawing.Point(330, 12);
            this.softwareLabel.Name = "softwareLabel";
            this.softwareLabel.Size = new System.Drawing.Size(128, 17);
            this.softwareLabel.TabIndex = 6;
            this.softwareLabel.Text = "软件列表（当前分类）";
            // 
            // _categoryEditGroupBox
            // 
            this._categoryEditGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this._categoryEditGroupBox.Controls.Add(this.categoryIdLabel);
            this._categoryEditGroupBox.Controls.Add(this._categoryIdTextBox);
            this._categoryEditGroupBox.Controls.Add(this.categoryNameLabel);
            this._categoryEditGroupBox.Controls.Add(this._categoryNameTextBox);
            this._categoryEditGroupBox.Controls.Add(this.categoryDescLabel);
            this._categoryEditGroupBox.Controls.Add(this._categoryDescriptionTextBox);
            this._categoryEditGroupBox.Controls.Add(this.categoryFileLabel);
            this._categoryEditGroupBox.Controls.Add(this._categoryFileTextBox);
            this._categoryEditGroupBox.Controls.Add(this.categoryFileHint);
            this._categoryEditGroupBox.Controls.Add(this.categorySaveButton);
            this._categoryEditGroupBox.Controls.Add(this.categoryCancelButton);
            this._categoryEditGroupBox.Location = new System.Drawing.Point(12, 365);
            this._categoryEditGroupBox.Name = "_categoryEditGroupBox";
            this._categoryEditGroupBox.Size = new System.Drawing.Size(300, 225);
            this._categoryEditGroupBox.TabIndex = 5;
            this._categoryEditGroupBox.TabStop = false;
            this._categoryEditGroupBox.Text = "分类编辑";
            // 
            // categoryIdLabel
            // 
            this.categoryIdLabel.AutoSize = true;
            this.categoryIdLabel.Location = new System.Drawing.Point(10, 25);
            this.categoryIdLabel.Name = "categoryIdLabel";
            this.categoryIdLabel.Size = new System.Drawing.Size(57, 17);
            this.categoryIdLabel.TabIndex = 0;
            this.categoryIdLabel.Text = "分类ID：";
            // 
            // _categoryIdTextBox
            // 
            this._categoryIdTextBox.Location = new System.Drawing.Point(90, 23);
            this._categoryIdTextBox.Name = "_categoryIdTextBox";
            this._categoryIdTextBox.Size = new System.Drawing.Size(200, 23);
            this._categoryIdTextBox.TabIndex = 1;
            // 
            // categoryNameLabel
            // 
            this.categoryNameLabel.AutoSize = true;
            this.categoryNameLabel.Location = new System.Drawing.Point(10, 55);
            this.categoryNameLabel.Name = "categoryNameLabel";
            this.categoryNameLabel.Size = new System.Drawing.Size(68, 17);
            this.categoryNameLabel.TabIndex = 2;
            this.categoryNameLabel.Text = "分类名称：";
            // 
            // _categoryNameTextBox
            // 
            this._categoryNameTextBox.Location = new System.Drawing.Point(90, 53);
            this._categoryNameTextBox.Name = "_categoryNameTextBox";
            this._categoryNameTextBox.Size = new System.Drawing.Size(200, 23);
            this._categoryNameTextBox.TabIndex = 3;
            // 
            // categoryDescLabel
            // 
            this.categoryDescLabel.AutoSize = true;
            this.categoryDescLabel.Location = new System.Drawing.Point(10, 85);
            this.categoryDescLabel.Name = "categoryDescLabel";
            this.categoryDescLabel.Size = new System.Drawing.Size(44, 17);
            this.categoryDescLabel.TabIndex = 4;
            this.categoryDescLabel.Text = "描述：";
            // 
            // _categoryDescriptionTextBox
            // 
            this._categoryDescriptionTextBox.Location = new System.Drawing.Point(90, 83);
            this._categoryDescriptionTextBox.Multiline = true;
            this._categoryDescriptionTextBox.Name = "_categoryDescriptionTextBox";
            this._categoryDescriptionTextBox.Size = new System.Drawing.Size(200, 50);
            this._categoryDescriptionTextBox.TabIndex = 5;
            // 
            // categoryFileLabel
            // 
            this.categoryFileLabel.AutoSize = true;
            this.categoryFileLabel.Location = new System.Drawing.Point(10, 140);
            this.categoryFileLabel.Name = "categoryFileLabel";
            this.categoryFileLabel.Size = new System.Drawing.Size(68, 17);
            this.categoryFileLabel.TabIndex = 6;
            this.categoryFileLabel.Text = "列表文件：";
            // 
            // _categoryFileTextBox
            // 
            this._categoryFileTextBox.Location = new System.Drawing.Point(90, 138);
            this._categoryFileTextBox.Name = "_categoryFileTextBox";
            this._categoryFileTextBox.Size = new System.Drawing.Size(200, 23);
            this._categoryFileTextBox.TabIndex = 7;
            // 
            // categoryFileHint
            // 
            this.categoryFileHint.AutoSize = true;
            this.categoryFileHint.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.categoryFileHint.ForeColor = System.Drawing.Color.Gray;
            this.categoryFileHint.Location = new System.Drawing.Point(115, 169);
            this.categoryFileHint.Name = "categoryFileHint";
            this.categoryFileHint.Size = new System.Drawing.Size(174, 17);
            this.categoryFileHint.TabIndex = 8;
            this.categoryFileHint.Text = "文件名（如：dev-tools.json）";
            // 
            // categorySaveButton
            // 
            this.categorySaveButton.Location = new System.Drawing.Point(13, 189);
            this.categorySaveButton.Name = "categorySaveButton";
            this.categorySaveButton.Size = new System.Drawing.Size(135, 30);
            this.categorySaveButton.TabIndex = 9;
            this.categorySaveButton.Text = "保存分类";
            this.categorySaveButton.UseVisualStyleBackColor = true;
            this.categorySaveButton.Click += new System.EventHandler(this.categorySaveButton_Click);
            // 
            // categoryCancelButton
            // 
            this.categoryCancelButton.Location = new System.Drawing.Point(154, 189);
            this.categoryCancelButton.Name = "categoryCancelButton";
            this.categoryCancelButton.Size = new System.Drawing.Size(135, 30);
            this.categoryCancelButton.TabIndex = 10;
            this.categoryCancelButton.Text = "取消";
            this.categoryCancelButton.UseVisualStyleBackColor = true;
            this.categoryCancelButton.Click += new System.EventHandler(this.categoryCancelButton_Click);
            // 
            // _softwareEditGroupBox
            // 
            this._softwareEditGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._softwareEditGroupBox.Controls.Add(this.softwareIdLabel);
            this._softwareEditGroupBox.Controls.Add(this._softwareIdTextBox);
            this._softwareEditGroupBox.Controls.Add(this.softwareNameLabel);
            this._softwareEditGroupBox.Controls.Add(this._softwareNameTextBox);
            this._softwareEditGroupBox.Controls.Add(this.softwareDescLabel);
            this._softwareEditGroupBox.Controls.Add(this._softwareDescriptionTextBox);
            this._softwareEditGroupBox.Controls.Add(this.softwareExeLabel);
            this._softwareEditGroupBox.Controls.Add(this._softwareExecutablePathTextBox);
            this._softwareEditGroupBox.Controls.Add(this.softwareBrowseButton);
            this._softwareEditGroupBox.Controls.Add(this.softwareSaveButton);
            this._softwareEditGroupBox.Controls.Add(this.softwareCancelButton);
            this._softwareEditGroupBox.Location = new System.Drawing.Point(330, 365);
            this._softwareEditGroupBox.Name = "_softwareEditGroupBox";
            this._softwareEditGroupBox.Size = new System.Drawing.Size(650, 180);
            this._softwareEditGroupBox.TabIndex = 11;
            this._softwareEditGroupBox.TabStop = false;
            this._softwareEditGroupBox.Text = "软件编辑";
            // 
            // softwareIdLabel
            // 
            this.softwareIdLabel.AutoSize = true;
            this.softwareIdLabel.Location = new System.Drawing.Point(10, 25);
            this.softwareIdLabel.Name = "softwareIdLabel";
            this.softwareIdLabel.Size = new System.Drawing.Size(57, 17);
            this.softwareIdLabel.TabIndex = 0;
            this.softwareIdLabel.Text = "软件ID：";
            // 
            // _softwareIdTextBox
            // 
            this._softwareIdTextBox.Location = new System.Drawing.Point(90, 23);
            this._softwareIdTextBox.Name = "_softwareIdTextBox";
            this._softwareIdTextBox.Size = new System.Drawing.Size(200, 23);
            this._softwareIdTextBox.TabIndex = 1;
            // 
            // softwareNameLabel
            // 
            this.softwareNameLabel.AutoSize = true;
            this.softwareNameLabel.Location = new System.Drawing.Point(300, 25);
            this.softwareNameLabel.Name = "softwareNameLabel";
            this.softwareNameLabel.Size = new System.Drawing.Size(68, 17);
            this.softwareNameLabel.TabIndex = 2;
            this.softwareNameLabel.Text = "软件名称：";
            // 
            // _softwareNameTextBox
            // 
            this._softwareNameTextBox.Location = new System.Drawing.Point(380, 23);
            this._softwareNameTextBox.Name = "_softwareNameTextBox";
            this._softwareNameTextBox.Size = new System.Drawing.Size(250, 23);
            this._softwareNameTextBox.TabIndex = 3;
            // 
            // softwareDescLabel
            // 
            this.softwareDescLabel.AutoSize = true;
            this.softwareDescLabel.Location = new System.Drawing.Point(10, 55);
            this.softwareDescLabel.Name = "softwareDescLabel";
            this.softwareDescLabel.Size = new System.Drawing.Size(44, 17);
            this.softwareDescLabel.TabIndex = 4;
            this.softwareDescLabel.Text = "描述：";
            // 
            // _softwareDescriptionTextBox
            // 
            this._softwareDescriptionTextBox.Location = new System.Drawing.Point(90, 53);
            this._softwareDescriptionTextBox.Multiline = true;
            this._softwareDescriptionTextBox.Name = "_softwareDescriptionTextBox";
            this._softwareDescriptionTextBox.Size = new System.Drawing.Size(540, 50);
            this._softwareDescriptionTextBox.TabIndex = 5;
            // 
            // softwareExeLabel
            // 
            this.softwareExeLabel.AutoSize = true;
            this.softwareExeLabel.Location = new System.Drawing.Point(10, 110);
            this.softwareExeLabel.Name = "softwareExeLabel";
            this.softwareExeLabel.Size = new System.Drawing.Size(104, 17);
            this.softwareExeLabel.TabIndex = 6;
            this.softwareExeLabel.Text = "可执行文件路径：";
            // 
            // _softwareExecutablePathTextBox
            // 
            this._softwareExecutablePathTextBox.AllowDrop = true;
            this._softwareExecutablePathTextBox.Location = new System.Drawing.Point(120, 108);
            this._softwareExecutablePathTextBox.Name = "_softwareExecutablePathTextBox";
            this._softwareExecutablePathTextBox.Size = new System.Drawing.Size(450, 23);
            this._softwareExecutablePathTextBox.TabIndex = 7;
            this._softwareExecutablePathTextBox.DragDrop += new System.Windows.Forms.DragEventHandler(this._softwareExecutablePathTextBox_DragDrop);
            this._softwareExecutablePathTextBox.DragEnter += new System.Windows.Forms.DragEventHandler(this._softwareExecutablePathTextBox_DragEnter);
            // 
            // softwareBrowseButton
            // 
            this.softwareBrowseButton.Location = new System.Drawing.Point(580, 107);
            this.softwareBrowseButton.Name = "softwareBrowseButton";
            this.softwareBrowseButton.Size = new System.Drawing.Size(50, 25);
            this.softwareBrowseButton.TabIndex = 8;
            this.softwareBrowseButton.Text = "浏览";
            this.softwareBrowseButton.UseVisualStyleBackColor = true;
            this.softwareBrowseButton.Click += new System.EventHandler(this.softwareBrowseButton_Click);
            // 
            // softwareSaveButton
            // 
            this.softwareSaveButton.Location = new System.Drawing.Point(10, 140);
            this.softwareSaveButton.Name = "softwareSaveButton";
            this.softwareSaveButton.Size = new System.Drawing.Size(135, 30);
            this.softwareSaveButton.TabIndex = 9;
            this.softwareSaveButton.Text = "保存软件";
            this.softwareSaveButton.UseVisualStyleBackColor = true;
            this.softwareSaveButton.Click += new System.EventHandler(this.softwareSaveButton_Click);
            // 
            // softwareCancelButton
            // 
            this.softwareCancelButton.Location = new System.Drawing.Point(155, 140);
            this.softwareCancelButton.Name = "softwareCancelButton";
            this.softwareCancelButton.Size = new System.Drawing.Size(135, 30);
            this.softwareCancelButton.TabIndex = 10;
            this.softwareCancelButton.Text = "取消";
            this.softwareCancelButton.UseVisualStyleBackColor = true;
            this.softwareCancelButton.Click += new System.EventHandler(this.softwareCancelButton_Click);
            // 
            // softwareExeFileDialog
            // 
            this.softwareExeFileDialog.Filter = "可执行文件 (*.exe)|*.exe|所有文件 (*.*)|*.*";
            this.softwareExeFileDialog.Title = "选择可执行文件";
            // 
            // DiyEditorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1000, 750);
            this.Controls.Add(this._closeButton);
            this.Controls.Add(this._statusLabel);
            this.Controls.Add(this._saveButton);
            this.Controls.Add(this._softwareEditGroupBox);
            this.Controls.Add(this._deleteSoftwareButton);
            this.Controls.Add(this._editSoftwareButton);
            this.Controls.Add(this._addSoftwareButton);
            this.Controls.Add(this._softwareListView);
            this.Controls.Add(this.softwareLabel);
            this.Controls.Add(this._categoryEditGroupBox);
            this.Controls.Add(this._deleteCategoryButton);
            this.Controls.Add(this._editCategoryButton);
            this.Controls.Add(this._addCategoryButton);
            this.Controls.Add(this._categoryListView);
            this.Controls.Add(this.categoryLabel);
            this.Font = new System.Drawing.Font("微软雅黑", 9F);
            this.MinimumSize = new System.Drawing.Size(900, 650);
            this.Name = "DiyEditorForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "DIY模式编辑器";
            this._categoryEditGroupBox.ResumeLayout(false);
            this._categoryEditGroupBox.PerformLayout();
            this._softwareEditGroupBox.ResumeLayout(false);
            this._softwareEditGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ListView _categoryListView;
        private System.Windows.Forms.ListView _softwareListView;
        private System.Windows.Forms.Button _addCategoryButton;
        private System.Windows.Forms.Button _editCategoryButton;
        private System.Windows.Forms.Button _deleteCategoryButton;
        private System.Windows.Forms.Button _addSoftwareButton;
        private System.Windows.Forms.Button _editSoftwareButton;
        private System.Windows.Forms.Button _deleteSoftwareButton;
        private System.Windows.Forms.Button _saveButton;
        private System.Windows.Forms.Button _closeButton;
        private System.Windows.Forms.Label _statusLabel;
        private System.Windows.Forms.Label categoryLabel;
        private System.Windows.Forms.Label softwareLabel;
        private System.Windows.Forms.GroupBox _categoryEditGroupBox;
        private System.Windows.Forms.Label categoryIdLabel;
        private System.Windows.Forms.TextBox _categoryIdTextBox;
        private System.Windows.Forms.Label categoryNameLabel;
        private System.Windows.Forms.TextBox _categoryNameTextBox;
        private System.Windows.Forms.Label categoryDescLabel;
        private System.Windows.Forms.TextBox _categoryDescriptionTextBox;
        private System.Windows.Forms.Label categoryFileLabel;
        private System.Windows.Forms.TextBox _categoryFileTextBox;
        private System.Windows.Forms.Label categoryFileHint;
        private System.Windows.Forms.Button categorySaveButton;
        private System.Windows.Forms.Button categoryCancelButton;
        private System.Windows.Forms.GroupBox _softwareEditGroupBox;
        private System.Windows.Forms.Label softwareIdLabel;
        private System.Windows.Forms.TextBox _softwareIdTextBox;
        private System.Windows.Forms.Label softwareNameLabel;
        private System.Windows.Forms.TextBox _softwareNameTextBox;
        private System.Windows.Forms.Label softwareDescLabel;
        private System.Windows.Forms.TextBox _softwareDescriptionTextBox;
        private System.Windows.Forms.Label softwareExeLabel;
        private System.Windows.Forms.TextBox _softwareExecutablePathTextBox;
        private System.Windows.Forms.Button softwareBrowseButton;
        private System.Windows.Forms.Button softwareSaveButton;
        private System.Windows.Forms.Button softwareCancelButton;
        private System.Windows.Forms.OpenFileDialog softwareExeFileDialog;
    }
}
