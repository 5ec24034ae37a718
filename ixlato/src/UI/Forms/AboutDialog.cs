/*
 * Builds a fixed-size about box in code, filling the title and version labels from VersionHelper's
 * assembly values. Clicking the website link opens it through the shell.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using _ixlato.Utils;

namespace _ixlato.UI.Forms
{
    public class AboutDialog : Form
    {
        private Label _titleLabel;
        private Label _versionLabel;
        private LinkLabel _websiteLinkLabel;
        private Label _descriptionLabel;
        private Label _compatibilityLabel;
        private Button _okButton;

        private const string WEBSITE_URL = "https://www.tn.example";

        public AboutDialog()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            SuspendLayout();

            // 设置窗体属性
            Text = "关于";
            Size = new Size(400, 280);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            Font = new Font("微软雅黑", 9F);

            // 从程序集读取版本信息
            string assemblyTitle = VersionHelper.GetAssemblyTitle();
            string assemblyDescription = VersionHelper.GetAssemblyDescription();
            string assemblyVersion = VersionHelper.GetAssemblyVersion();

            // 标题标签
            _titleLabel = new Label
            {
                Location = new Point(20, 20),
                Size = new Size(360, 30),
                Text = assemblyTitle + " - " + assemblyDescription,
                Font = new Font("微软雅黑", 12F, FontStyle.Bold),
                TextAlign = ContentAlignment.MiddleCenter
            };
            Controls.Add(_titleLabel);

            // 版本标签
            _versionLabel = new Label
            {
                Location = new Point(20, 60),
                Size = new Size(360, 20),
                Text = "版本：" + assemblyVersion,
                Font = new Font("微软雅黑", 9F),
                TextAlign = ContentAlignment.MiddleCenter
            };
            Controls.Add(_versionLabel);

            // 官网链接
            _websiteLinkLabel = new LinkLabel
            {
                Location = new Point(20, 90),
                Size = new Size(360, 20),
                Text = "官网：www.tn.example",
                Font = new Font("微软雅黑", 9F),
                TextAlign = ContentAlignment.MiddleCenter,
                LinkColor = Color.Blue,
                ActiveLinkColor = Color.Red,
                VisitedLinkColor = Color.Blue,
                LinkBehavior = LinkBehavior.HoverUnderline,
                AutoSize = false
            };
            _websiteLinkLabel.Links.Add(3, 14, WEBSITE_URL); // 网址从第3个字符开始，长度14
            _websiteLinkLabel.LinkClicked += WebsiteLinkLabel_LinkClicked;
            Controls.Add(_websiteLinkLabel);

            // 描述标签
            _descriptionLabel = new Label
            {
                Location = new Point(20, 120),
                Size = new Size(360, 40),
                Text = "一个简单易用的Windows系统工具集合，\n提供便捷的系统管理和配置功能。",
                Font = new Font("微软雅黑", 9F),
                TextAlign = ContentAlignment.MiddleCenter
            };
            Controls.Add(_descriptionLabel);

            // 兼容性标签
            _compatibilityLabel = new Label
            {
                Location = new Point(20, 170),
                Size = new Size(360, 20),
                Text = "支持所有Windows版本",
                Font = new Font("微软雅黑", 9F),
                TextAlign = ContentAlignment.MiddleCenter,
                ForeColor = Color.Gray
            };
            Controls.Add(_compatibilityLabel);

            // 确定按钮
            _okButton = new Button
            {
                Location = new Point(160, 210),
                Size = new Size(80, 30),
                Text = "确定",
                Font = new Font("微软雅黑", 9F),
                UseVisualStyleBackColor = true,
                DialogResult = DialogResult.OK
            };
            _okButton.Click += (s, e) => Close();
            Controls.Add(_okButton);

            AcceptButton = _okButton;
            CancelButton = _okButton;

            ResumeLayout(false);
        }

        private void WebsiteLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // UseShellExecute hands the URL to the shell, which opens it in the default
                // browser.
                Process.Start(new ProcessStartInfo
                {
                    FileName = WEBSITE_URL,
                    UseShellExecute = true
                });
                // The link is marked visited only if Process.Start returns without throwing;
                // otherwise the catch shows an error box instead.
                _websiteLinkLabel.LinkVisited = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "打开网址失败：" + ex.Message, "错误", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
