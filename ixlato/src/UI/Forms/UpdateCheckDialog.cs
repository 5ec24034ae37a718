/*
 * Checks for a newer version as soon as the dialog loads, and can hand off to an external updater
 * that ends the program. Clicking Check, or loading the form, runs
 * UpdateManager.Instance.CheckForUpdates on _checkWorker. The result or the exception comes back
 * through e.Result, and the completed handler fills the labels and enables Download only when an
 * update with a URL exists. Download asks for confirmation and then runs StartUpdater with that
 * URL on _downloadWorker. If that returns true, the dialog closes and the whole application exits.
 * While _isDownloading is set, closing the window asks for confirmation first, and any closing
 * that goes ahead requests cancellation of both workers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using _ixlato.Core.Managers;
using _ixlato.Core.Models;

namespace _ixlato.UI.Forms
{
    /// <summary>
    /// 更新检查对话框
    /// </summary>
    public class UpdateCheckDialog : Form
    {
        #region 私有字段

        /// <summary>
        /// Written on the check worker's thread in CheckWorker_DoWork; DownloadButton_Click later
        /// reads HasUpdate and DownloadUrl from it.
        /// </summary>
        private UpdateInfo _updateInfo;
        private System.ComponentModel.BackgroundWorker _checkWorker;
        private System.ComponentModel.BackgroundWorker _downloadWorker;
        private Label _statusLabel;
        private Label _currentVersionLabel;
        private Label _latestVersionLabel;
        private Label _fileSizeLabel;
        private TextBox _releaseNotesTextBox;
        private ProgressBar _progressBar;
        private Button _checkButton;
        private Button _downloadButton;
        private Button _closeButton;
        /// <summary>
        /// True from a confirmed download until its completed handler runs; OnFormClosing uses it
        /// to ask before closing.
        /// </summary>
        private bool _isDownloading = false;

        #endregion

        #region 构造函数

        /// <summary>
        /// 初始化更新检查对话框
        /// </summary>
        public UpdateCheckDialog()
        {
            InitializeComponent();
            InitializeWorkers();
        }

        #endregion

        #region 私有方法

        /// <summary>
        /// 初始化组件
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();

            // 设置窗体属性
            this.Text = "检查更新";
            this.Size = new Size(500, 400);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;

            // 状态标签
            _statusLabel = new Label()
            {
                Location = new Point(20, 20),
                Size = new Size(450, 20),
                Text = "准备检查更新...",
                Font = new Font("微软雅黑", 9F, FontStyle.Regular)
            };
            this.Controls.Add(_statusLabel);

            // 当前版本标签
            _currentVersionLabel = new Label()
            {
                Location = new Point(20, 50),
                Size = new Size(200, 20),
                Text = "当前版本：" + UpdateManager.Instance.GetCurrentVersion().ToString(),
                Font = new Font("微软雅黑", 9F, FontStyle.Regular)
            };
            this.Controls.Add(_currentVersionLabel);

            // 最新版本标签
            _latestVersionLabel = new Label()
            {
                Location = new Point(240, 50),
                Size = new Size(200, 20),
                Text = "最新版本：检查中...",
                Font = new Font("微软雅黑", 9F, FontStyle.Regular)
            };
            this.Controls.Add(_latestVersionLabel);

            // 文件大小标签
            _fileSizeLabel = new Label()
            {
                Location = new Point(20, 80),
                Size = new Size(200, 20),
                Text = "",
                Font = new Font("微软雅黑", 9F, FontStyle.Regular)
            };
            this.Controls.Add(_fileSizeLabel);

            // 版本说明标签
            var releaseNotesLabel = new Label()
            {
                Location = new Point(20, 110),
                Size = new Size(100, 20),
                Text = "版本说明：",
                Font = new Font("微软雅黑", 9F, FontStyle.Regular)
            };
            this.Controls.Add(releaseNotesLabel);

            // 版本说明文本框
            _releaseNotesTextBox = new TextBox()
            {
                Location = new Point(20, 135),
                Size = new Size(450, 150),
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Vertical,
                Text = "",
                Font = new Font("微软雅黑", 9F, FontStyle.Regular)
            };
            this.Controls.Add(_releaseNotesTextBox);

            // 进度条
            _progressBar = new ProgressBar()
            {
                Location = new Point(20, 295),
                Size = new Size(450, 20),
                Visible = false
            };
            this.Controls.Add(_progressBar);

            // 检查按钮
            _checkButton = new Button()
            {
                Location = new Point(20, 325),
                Size = new Size(100, 30),
                Text = "检查更新",
                Font = new Font("微软雅黑", 9F, FontStyle.Regular),
                UseVisualStyleBackColor = true
            };
            _checkButton.Click += CheckButton_Click;
            this.Controls.Add(_checkButton);

            // 下载按钮
            _downloadButton = new Button()
            {
                Location = new Point(130, 325),
                Size = new Size(100, 30),
                Text = "立即更新",
                Font = new Font("微软雅黑", 9F, FontStyle.Regular),
                UseVisualStyleBackColor = true,
                Enabled = false
            };
            _downloadButton.Click += DownloadButton_Click;
            this.Controls.Add(_downloadButton);

            // 关闭按钮
            _closeButton = new Button()
            {
                Location = new Point(370, 325),
                Size = new Size(100, 30),
                Text = "关闭",
                Font = new Font("微软雅黑", 9F, FontStyle.Regular),
                UseVisualStyleBackColor = true,
                DialogResult = DialogResult.Cancel
            };
            _closeButton.Click += (s, e) => Close();
            this.Controls.Add(_closeButton);

            // 设置默认按钮
            this.CancelButton = _closeButton;

            this.ResumeLayout(false);
        }

        /// <summary>
        /// 初始化工作线程
        /// </summary>
        private void InitializeWorkers()
        {
            // 检查更新工作线程
            _checkWorker = new System.ComponentModel.BackgroundWorker();
            _checkWorker.WorkerSupportsCancellation = true;
            _checkWorker.DoWork += CheckWorker_DoWork;
            _checkWorker.RunWorkerCompleted += CheckWorker_RunWorkerCompleted;

            // 下载更新工作线程
            _downloadWorker = new System.ComponentModel.BackgroundWorker();
            _downloadWorker.WorkerReportsProgress = true;
            _downloadWorker.WorkerSupportsCancellation = true;
            _downloadWorker.DoWork += DownloadWorker_DoWork;
            _downloadWorker.ProgressChanged += DownloadWorker_ProgressChanged;
            _downloadWorker.RunWorkerCompleted += DownloadWorker_RunWorkerCompleted;
        }

        /// <summary>
        /// 处理检查更新按钮点击事件
        /// </summary>
        private void CheckButton_Click(object sender, EventArgs e)
        {
            // RunWorkerAsync throws if the worker is still busy, so a repeated click during a
            // check is ignored.
            if (_checkWorker.IsBusy) return;

            _statusLabel.Text = "正在检查更新...";
            _latestVersionLabel.Text = "最新版本：检查中...";
            _fileSizeLabel.Text = "";
            _releaseNotesTextBox.Text = "";
            _checkButton.Enabled = false;
            // Download stays off until a completed check finds an update with a download URL.
            _downloadButton.Enabled = false;

            _checkWorker.RunWorkerAsync();
        }

        /// <summary>
        /// 处理下载更新按钮点击事件
        /// </summary>
        private void DownloadButton_Click(object sender, EventArgs e)
        {
            // Download needs a finished check that reported an update, and no updater launch
            // already running.
            if (_downloadWorker.IsBusy || _updateInfo == null || !_updateInfo.HasUpdate) return;

            // 二次确认
            DialogResult result = MessageBox.Show(
                "确定要下载并安装更新吗？\n\n程序将在更新完成后自动重启。",
                "确认更新",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);

            if (result == DialogResult.Yes)
            {
                _isDownloading = true;
                _statusLabel.Text = "正在启动更新器...";
                _progressBar.Value = 0;
                _progressBar.Visible = true;
                _checkButton.Enabled = false;
                _downloadButton.Enabled = false;

                // The URL goes in as the worker argument, and DownloadWorker_DoWork reads it back
                // from e.Argument.
                _downloadWorker.RunWorkerAsync(_updateInfo.DownloadUrl);
            }
        }

        /// <summary>
        /// 检查更新工作线程执行事件
        /// </summary>
        private void CheckWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                // Exceptions are caught and returned as the result, so the completed handler can
                // tell failure from success by the result's type.
                _updateInfo = UpdateManager.Instance.CheckForUpdates();
                e.Result = _updateInfo;
            }
            catch (Exception ex)
            {
                e.Result = ex;
            }
        }

        /// <summary>
        /// 检查更新工作线程完成事件
        /// </summary>
        private void CheckWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            _checkButton.Enabled = true;

            // If the result is neither an exception nor an UpdateInfo (for example, a null
            // return), neither branch runs; only the Check button comes back and the status text
            // stays as it was.
            if (e.Result is Exception ex)
            {
                _statusLabel.Text = "检查更新失败：" + ex.Message;
                _latestVersionLabel.Text = "最新版本：检查失败";
                _latestVersionLabel.ForeColor = SystemColors.ControlText;
            }
            else if (e.Result is UpdateInfo updateInfo)
            {
                if (updateInfo.HasUpdate)
                {
                    _statusLabel.Text = "发现新版本！";
                    _latestVersionLabel.Text = "最新版本：" + updateInfo.LatestVersion.ToString();
                    // Each outcome sets its own colour, so a later failed check does not stay green.
                    _latestVersionLabel.ForeColor = Color.Green;

                    // A size of zero or less leaves the label empty, as CheckButton_Click cleared
                    // it.
                    if (updateInfo.FileSize > 0)
                    {
                        _fileSizeLabel.Text = "文件大小：" +
                            UpdateManager.Instance.FormatFileSize(updateInfo.FileSize);
                    }

                    if (!string.IsNullOrEmpty(updateInfo.ReleaseNotes))
                    {
                        _releaseNotesTextBox.Text = updateInfo.ReleaseNotes;
                    }

                    // An update without a download URL is shown, but it cannot be started from
                    // here.
                    _downloadButton.Enabled = !string.IsNullOrEmpty(updateInfo.DownloadUrl);
                }
                else
                {
                    _statusLabel.Text = "当前已是最新版本";
                    // With no update, the latest version shown is the current version reported by
                    // the check.
                    _latestVersionLabel.Text = "最新版本：" + updateInfo.CurrentVersion.ToString();
                    _latestVersionLabel.ForeColor = Color.Blue;
                    _releaseNotesTextBox.Text = "您当前使用的已是最新版本，无需更新。";
                }
            }
        }

        /// <summary>
        /// 下载更新工作线程执行事件
        /// </summary>
        private void DownloadWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                string downloadUrl = e.Argument as string;
                // 用户已确认取消更新时不再启动更新器
                if (_downloadWorker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                // The call blocks on the worker thread, so the dialog stays responsive; true means
                // the updater started.
                bool success = UpdateManager.Instance.StartUpdater(downloadUrl);
                e.Result = success;
            }
            catch (Exception ex)
            {
                e.Result = ex;
            }
        }

        /// <summary>
        /// 下载更新工作线程进度改变事件
        /// </summary>
        private void DownloadWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            _progressBar.Value = e.ProgressPercentage;
            _statusLabel.Text = "正在启动更新器...";
        }

        /// <summary>
        /// 下载更新工作线程完成事件
        /// </summary>
        private void DownloadWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            _isDownloading = false;
            _progressBar.Visible = false;
            _checkButton.Enabled = true;
            // Both buttons come back after every outcome, including cancel and failure, so the
            // user can retry.
            _downloadButton.Enabled = true;

            // 取消的更新没有结果，也不退出程序
            if (e.Cancelled)
            {
                // Returning here also keeps e.Result unread, since BackgroundWorker throws when
                // Result is read after a cancelled run.
                _statusLabel.Text = "已取消更新";
                return;
            }

            if (e.Result is Exception ex)
            {
                _statusLabel.Text = "启动更新器失败：" + ex.Message;
                MessageBox.Show("启动更新器失败：\n\n" + ex.Message, "更新失败",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else if (e.Result is bool success)
            {
                if (success)
                {
                    // _isDownloading is already false at this point, so the Close below passes
                    // OnFormClosing without the confirmation prompt.
                    _statusLabel.Text = "更新器已启动，程序即将关闭...";

                    // 关闭当前窗口，让更新器接管
                    DialogResult = DialogResult.OK;
                    // Closing the dialog alone would leave the main program running beside the
                    // updater, so the application is ended as well.
                    Close();

                    // 退出主程序
                    Application.Exit();
                }
                else
                {
                    _statusLabel.Text = "启动更新器失败";
                    MessageBox.Show("启动更新器失败", "错误",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        #endregion

        #region 重写方法

        /// <summary>
        /// 处理对话框加载事件
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Starts a check as soon as the dialog loads; the handler does not use its sender or
            // arguments, so nulls are passed.
            CheckButton_Click(null, null);
        }

        /// <summary>
        /// 处理对话框关闭事件
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // 如果正在下载，提示用户确认
            if (_isDownloading)
            {
                DialogResult result = MessageBox.Show(
                    "正在启动更新器，确定要取消更新并关闭窗口吗？",
                    "确认关闭",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question);

                // Answering No keeps the window open and the launch running; Yes falls through to
                // cancel the workers and close.
                if (result == DialogResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // 取消工作线程
            if (_checkWorker.IsBusy)
            {
                // CancelAsync only sets a flag; the check's DoWork never reads it, so the running
                // call still finishes and its completed handler may run after closing.
                _checkWorker.CancelAsync();
            }

            if (_downloadWorker.IsBusy)
            {
                // DoWork reads this flag before it starts the updater
                _downloadWorker.CancelAsync();
            }

            // Runs last, so the base handler and any FormClosing subscribers see e.Cancel only
            // after the confirmation above.
            base.OnFormClosing(e);
        }

        #endregion

        #region Cleanup

        /// <summary>
        /// 清理资源
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The workers are released only on an explicit Dispose, not on the finalizer path.
            if (disposing)
            {
                if (_checkWorker != null)
                {
                    _checkWorker.Dispose();
                }

                if (_downloadWorker != null)
                {
                    _downloadWorker.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
