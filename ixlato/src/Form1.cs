using System;
using System.Drawing;
using System.Windows.Forms;
using _ixlato.Core.Configuration;
using _ixlato.Core.Interfaces;
using _ixlato.Core.Managers;
using _ixlato.UI.Controls;
using _ixlato.UI.Forms;
using _ixlato.Utils;

namespace _ixlato
{
    /// <summary>
    /// 主窗口：左侧工具分类树和搜索框，右侧工具详情面板
    /// </summary>
    public class Form1 : Form
    {
        private MenuStrip menuStrip1;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel statusLabel1;
        private SplitContainer splitContainer1;
        private TextBox searchTextBox1;
        private CategoryTreeView categoryTreeView1;
        private ToolDetailPanel toolDetailPanel1;
        private NotifyIcon notifyIcon1;

        // 从托盘菜单退出时不再最小化到托盘
        private bool _exiting;

        public Form1()
        {
            InitializeComponent();
            UserSettings.ApplyWindowSettings(this);
            menuStrip1.Visible = UserSettings.ShowMenuBar;
            statusStrip1.Visible = UserSettings.ShowStatusBar;

            // 分类树构建时恢复的选中项不会触发事件，这里按选中节点显示详情
            ShowNodeDetails(categoryTreeView1.SelectedNode);
        }

        /// <summary>
        /// Handlers below reference toolDetailPanel1 and categoryTreeView1 before or after
        /// assignment. They read the fields when raised, so this works as long as no event fires
        /// during construction.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();

            Name = "Form1";
            Text = $"{VersionHelper.GetAssemblyTitle()} - {VersionHelper.GetAssemblyDescription()}";
            Font = new Font("微软雅黑", 9F);
            StartPosition = FormStartPosition.CenterScreen;
            MinimumSize = new Size(800, 500);

            // 菜单
            menuStrip1 = new MenuStrip();
            var fileMenu = new ToolStripMenuItem("文件(&F)");
            fileMenu.DropDownItems.Add(new ToolStripMenuItem("软件设置(&S)...", null, (s, e) => ShowDialogForm(new SoftwareSettingsDialog())));
            fileMenu.DropDownItems.Add(new ToolStripSeparator());
            fileMenu.DropDownItems.Add(new ToolStripMenuItem("退出(&X)", null, (s, e) => ExitApplication()) { ShortcutKeys = Keys.Alt | Keys.F4 });
            var toolsMenu = new ToolStripMenuItem("工具(&T)");
            toolsMenu.DropDownItems.Add(new ToolStripMenuItem("收藏夹管理器(&M)...", null, (s, e) => ShowDialogForm(new FavoriteCollectionManagerForm())));
            toolsMenu.DropDownItems.Add(new ToolStripMenuItem("第三方软件管理(&P)...", null, (s, e) => ShowDialogForm(new ThirdPartyManagerForm())));
            toolsMenu.DropDownItems.Add(new ToolStripMenuItem("第三方软件更新管理(&U)...", null, (s, e) => ShowDialogForm(new ThirdPartyUpdateManagerForm())));
            var helpMenu = new ToolStripMenuItem("帮助(&H)");
            helpMenu.DropDownItems.Add(new ToolStripMenuItem("检查更新(&C)...", null, (s, e) => ShowDialogForm(new UpdateCheckDialog())));
            helpMenu.DropDownItems.Add(new ToolStripMenuItem("联系我们(&L)...", null, (s, e) => ShowDialogForm(new ContactUsDialog())));
            helpMenu.DropDownItems.Add(new ToolStripSeparator());
            helpMenu.DropDownItems.Add(new ToolStripMenuItem("关于(&A)...", null, (s, e) => ShowDialogForm(new AboutDialog())) { ShortcutKeys = Keys.F1 });
            menuStrip1.Items.AddRange(new ToolStripItem[] { fileMenu, toolsMenu, helpMenu });
            MainMenuStrip = menuStrip1;

            // 状态栏
            statusStrip1 = new StatusStrip();
            statusLabel1 = new ToolStripStatusLabel("就绪");
            statusStrip1.Items.Add(statusLabel1);

            // 左侧：搜索框和分类树；右侧：工具详情
            splitContainer1 = new SplitContainer { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel1 };
            searchTextBox1 = new TextBox { Dock = DockStyle.Top };
            searchTextBox1.TextChanged += (s, e) => categoryTreeView1.SearchTools(searchTextBox1.Text);
            var searchLabel = new Label { Text = "搜索工具：", Dock = DockStyle.Top, Height = 22, TextAlign = ContentAlignment.MiddleLeft };
            categoryTreeView1 = new CategoryTreeView { Dock = DockStyle.Fill };
            categoryTreeView1.ToolSelected += (s, e) => toolDetailPanel1.ShowToolDetails(e.Tool);
            categoryTreeView1.CategorySelected += (s, e) => toolDetailPanel1.ShowCategoryDetails(e.Category);
            categoryTreeView1.AfterSelect += (s, e) =>
            {
                // 树重建后恢复的选中项（非鼠标或键盘选择）
                if (e.Action == TreeViewAction.Unknown)
                    ShowNodeDetails(e.Node);
            };
            splitContainer1.Panel1.Controls.Add(categoryTreeView1);
            splitContainer1.Panel1.Controls.Add(searchTextBox1);
            splitContainer1.Panel1.Controls.Add(searchLabel);

            toolDetailPanel1 = new ToolDetailPanel();
            toolDetailPanel1.ToolExecuted += (s, e) =>
                statusLabel1.Text = $"{e.Tool.Name}：{e.Result.Message}";
            splitContainer1.Panel2.Controls.Add(toolDetailPanel1);

            Controls.Add(splitContainer1);
            Controls.Add(statusStrip1);
            Controls.Add(menuStrip1);

            // 托盘图标
            var trayMenu = new ContextMenuStrip();
            trayMenu.Items.Add("显示主窗口", null, (s, e) => RestoreFromTray());
            trayMenu.Items.Add("退出", null, (s, e) => ExitApplication());
            notifyIcon1 = new NotifyIcon { Icon = SystemIcons.Application, Text = "ixlato系统工具", ContextMenuStrip = trayMenu };
            notifyIcon1.DoubleClick += (s, e) => RestoreFromTray();

            ResumeLayout(false);
            PerformLayout();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Keeps the left pane at least 150 pixels even when the saved value is smaller.
            splitContainer1.SplitterDistance = Math.Max(150, UserSettings.SplitterDistance);
        }

        private void ShowNodeDetails(TreeNode node)
        {
            if (node?.Tag is ISystemTool tool)
                toolDetailPanel1.ShowToolDetails(tool);
            else if (node?.Tag is ICategory category)
                toolDetailPanel1.ShowCategoryDetails(category);
        }

        private void ShowDialogForm(Form form)
        {
            // Each menu click builds a new dialog, which is disposed once it closes.
            using (form)
            {
                form.ShowDialog(this);
            }
        }

        private void RestoreFromTray()
        {
            Show();
            if (WindowState == FormWindowState.Minimized)
                WindowState = FormWindowState.Normal;
            Activate();
            // The tray icon is shown only while the window is hidden.
            notifyIcon1.Visible = false;
        }

        private void ExitApplication()
        {
            _exiting = true;
            Close();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // 用户点击关闭按钮且设置了最小化到托盘时，隐藏到托盘（程序退出时不拦截）
            if (e.CloseReason == CloseReason.UserClosing && !_exiting &&
                AppConfig.Instance.GetBool("AppSettings", "CloseToTray", true))
            {
                // Window and splitter settings are not saved on hide, only on a real close below.
                e.Cancel = true;
                Hide();
                notifyIcon1.Visible = true;
                notifyIcon1.ShowBalloonTip(3000, "ixlato", "程序已最小化到托盘，双击图标恢复窗口", ToolTipIcon.Info);
                return;
            }

            UserSettings.SplitterDistance = splitContainer1.SplitterDistance;
            UserSettings.SaveWindowSettings(this);
            base.OnFormClosing(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            notifyIcon1.Visible = false;
            // Disposing removes the icon from the tray, so it does not linger after exit.
            notifyIcon1.Dispose();
            base.OnFormClosed(e);
        }
    }
}
