/*
 * Replaces a program's executable with a newly downloaded file and shows progress in a small
 * dialog. After the form loads, a background thread runs fixed steps in order: stop processes
 * named after the target file, download into a temp folder, copy the target to a .backup beside
 * it, overwrite the target, start it, then delete the download, the backup and the temp folder.
 * Every UI change from that thread goes through UpdateStatus or Invoke, which marshal it onto the
 * form's thread. A step that throws ends the sequence, reports the error, and moves the backup
 * over the target if the backup still exists.
 */
using System;
using System.IO;
using System.Net;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;

namespace _calmetia.Updater
{
    /// <summary>
    /// 自动更新窗体
    /// </summary>
    public class UpdateForm : Form
    {
        /// <summary>
        /// These hold the command-line values and are never reassigned.
        /// </summary>
        private string _downloadUrl;
        private string _targetExePath;
        private string _programName;
        /// <summary>
        /// DownloadUpdate sets this. It stays null until then, so OnFormClosing checks for empty
        /// before deleting.
        /// </summary>
        private string _downloadedFilePath;
        
        private Label _titleLabel;
        private Label _statusLabel;
        private ProgressBar _progressBar;
        private Label _progressLabel;
        private Button _cancelButton;

        public UpdateForm(string downloadUrl, string targetExePath, string programName)
        {
            _downloadUrl = downloadUrl;
            _targetExePath = targetExePath;
            _programName = programName;
            
            // InitializeComponent reads _programName for the title and heading, so the fields must
            // be assigned first.
            InitializeComponent();
            // 窗口句柄创建之后才开始，更新线程才能用Invoke更新界面
            this.Load += (s, e) => StartUpdate();
        }

        /// <summary>
        /// Builds the layout in code, with controls stacked at fixed pixel positions inside a
        /// 480x200 fixed dialog that stays on top.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            
            // 窗体设置
            this.Text = $"{_programName} - 更新器";
            this.Size = new Size(480, 200);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = true;
            this.TopMost = true;
            
            // 标题标签
            _titleLabel = new Label
            {
                Location = new Point(20, 20),
                Size = new Size(440, 25),
                Text = $"正在更新 {_programName}",
                Font = new Font("微软雅黑", 12F, FontStyle.Bold),
                TextAlign = ContentAlignment.MiddleCenter
            };
            this.Controls.Add(_titleLabel);
            
            // 状态标签
            _statusLabel = new Label
            {
                Location = new Point(20, 55),
                Size = new Size(440, 20),
                Text = "准备开始下载...",
                Font = new Font("微软雅黑", 9F),
                TextAlign = ContentAlignment.MiddleLeft
            };
            this.Controls.Add(_statusLabel);
            
            // 进度条
            _progressBar = new ProgressBar
            {
                Location = new Point(20, 85),
                Size = new Size(440, 20),
                Style = ProgressBarStyle.Continuous
            };
            this.Controls.Add(_progressBar);
            
            // 进度百分比标签
            _progressLabel = new Label
            {
                Location = new Point(20, 115),
                Size = new Size(440, 20),
                Text = "0%",
                Font = new Font("微软雅黑", 8F),
                TextAlign = ContentAlignment.MiddleCenter
            };
            this.Controls.Add(_progressLabel);
            
            // 取消按钮
            _cancelButton = new Button
            {
                Location = new Point(385, 140),
                Size = new Size(75, 25),
                Text = "取消",
                Font = new Font("微软雅黑", 9F),
                UseVisualStyleBackColor = true
            };
            _cancelButton.Click += CancelButton_Click;
            this.Controls.Add(_cancelButton);
            
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Blocking steps run off the UI thread so the form keeps repainting. Because it is a
        /// background thread, it does not keep the process alive after the message loop ends.
        /// </summary>
        private void StartUpdate()
        {
            var updateThread = new Thread(UpdateProcess);
            updateThread.IsBackground = true;
            updateThread.Start();
        }

        /// <summary>
        /// Runs every step synchronously. The progress values are fixed checkpoints (0, 10, 70, 80,
        /// 90, 95, 100), and the waiting and download steps report values in between.
        /// </summary>
        private void UpdateProcess()
        {
            try
            {
                // 1. 首先等待主程序退出
                UpdateStatus("正在终止主程序进程...", 0);
                if (!WaitForProcessToExit())
                {
                    throw new Exception("无法终止主程序进程，请手动关闭后重试");
                }

                // 2. 下载更新文件
                UpdateStatus("正在下载更新文件...", 10);
                DownloadUpdate();
                
                // 3. 备份当前版本
                UpdateStatus("备份当前版本...", 70);
                BackupCurrentVersion();
                
                // 4. 安装新版本
                UpdateStatus("安装新版本...", 80);
                InstallNewVersion();
                
                // 5. 重启主程序（备份要留到新版本启动之后，启动失败时才能恢复）
                UpdateStatus("启动新版本...", 90);
                RestartProgram();
                
                // 6. 清理临时文件
                UpdateStatus("清理临时文件...", 95);
                CleanupTempFiles();
                
                UpdateStatus("更新完成！", 100);
                // The pause keeps the completion message on screen before the form closes.
                Thread.Sleep(2000);
                
                // 关闭更新器
                this.Invoke(new Action(() => this.Close()));
            }
            catch (Exception ex)
            {
                // Error handling is marshalled to the UI thread, so RestoreBackup and Close run
                // only after the user dismisses the message box.
                this.Invoke(new Action(() =>
                {
                    string errorMessage = $"更新失败：\n\n{ex.Message}";
                    
                    // 如果是网络错误，提供重试建议
                    if (ex is WebException webEx)
                    {
                        // Only these three statuses add a hint. Any other WebException, including
                        // an HTTP error status thrown by GetResponse, gets just the generic text.
                        if (webEx.Status == WebExceptionStatus.Timeout)
                        {
                            errorMessage += "\n\n建议：请检查网络连接或稍后重试";
                        }
                        else if (webEx.Status == WebExceptionStatus.ConnectFailure)
                        {
                            errorMessage += "\n\n建议：请检查网络连接和防火墙设置";
                        }
                        else if (webEx.Status == WebExceptionStatus.NameResolutionFailure)
                        {
                            errorMessage += "\n\n建议：请检查DNS设置或网络连接";
                        }
                    }
                    
                    errorMessage += "\n\n程序将尝试恢复到原版本。";
                    
                    MessageBox.Show(errorMessage, "更新失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    
                    // 尝试恢复备份
                    RestoreBackup();
                    this.Close();
                }));
            }
        }

        private void DownloadUpdate()
        {
            // CleanupTempFiles deletes this whole folder later, so the folder name must match
            // there.
            string tempDir = Path.Combine(Path.GetTempPath(), "calmetia_update");
            if (!Directory.Exists(tempDir))
            {
                Directory.CreateDirectory(tempDir);
            }

            // 文件名取自地址的路径部分，查询字符串不算
            string fileName = Path.GetFileName(new Uri(_downloadUrl).AbsolutePath);
            // A last path segment without a dot falls back to a fixed name. For example,
            // ".../files/app.exe?x=1" keeps "app.exe", while ".../download" or a URL ending in a
            // slash becomes "calmetia_update.exe".
            if (string.IsNullOrEmpty(fileName) || !fileName.Contains("."))
            {
                fileName = "calmetia_update.exe";
            }

            _downloadedFilePath = Path.Combine(tempDir, fileName);

            // 如果文件已存在，先删除
            if (File.Exists(_downloadedFilePath))
            {
                // The stale file is removed before FileMode.Create writes the new bytes.
                File.Delete(_downloadedFilePath);
            }

            // 创建HTTP请求，设置超时
            var request = (HttpWebRequest)WebRequest.Create(_downloadUrl);
            request.Method = "GET";
            // Timeout covers getting the response, and ReadWriteTimeout covers each stream read. A
            // stalled transfer therefore throws a WebException with Timeout status.
            request.Timeout = 30000; // 30秒超时
            request.ReadWriteTimeout = 30000; // 读写超时30秒
            request.UserAgent = "calmetia-updater/1.0";
            request.Accept = "*/*";
            request.KeepAlive = true;
            
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                // A 2xx status other than 200, such as 206, is treated as an error here.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception($"服务器响应错误：HTTP {(int)response.StatusCode} {response.StatusDescription}");
                }
                
                // ContentLength is -1 when the server sends no length. In that case the loop still
                // writes every byte but reports no progress.
                var totalBytes = response.ContentLength;
                
                using (var responseStream = response.GetResponseStream())
                using (var fileStream = new FileStream(_downloadedFilePath, FileMode.Create, FileAccess.Write))
                {
                    byte[] buffer = new byte[8192];
                    long totalBytesRead = 0;
                    int bytesRead;

                    while ((bytesRead = responseStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        fileStream.Write(buffer, 0, bytesRead);
                        totalBytesRead += bytesRead;
                        
                        if (totalBytes > 0)
                        {
                            // For example, 3,000,000 of 4,000,000 bytes gives percentage 75, and
                            // the bar shows 10 + 75*60/100 = 55. This maps the download onto the
                            // 10-70 band.
                            int percentage = (int)((totalBytesRead * 100) / totalBytes);
                            int progressPercentage = 10 + (percentage * 60 / 100); // 10% - 70%
                            UpdateStatus($"正在下载更新文件... {percentage}%", progressPercentage);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies rather than moves, so the target stays in place until InstallNewVersion replaces
        /// it. If the target does not exist, no backup is made, and RestoreBackup later has nothing
        /// to restore.
        /// </summary>
        private void BackupCurrentVersion()
        {
            if (File.Exists(_targetExePath))
            {
                string backupPath = _targetExePath + ".backup";
                if (File.Exists(backupPath))
                {
                    // File.Copy without the overwrite flag throws when the destination exists, so
                    // an older backup is removed first.
                    File.Delete(backupPath);
                }
                File.Copy(_targetExePath, backupPath);
            }
        }

        private void InstallNewVersion()
        {
            if (!File.Exists(_downloadedFilePath))
            {
                throw new Exception("下载的更新文件不存在");
            }

            // 直接复制文件，覆盖原文件
            if (File.Exists(_targetExePath))
            {
                // The target is deleted before the copy. If the copy then fails, the target stays
                // missing until RestoreBackup moves the backup back.
                File.Delete(_targetExePath);
            }
            
            File.Copy(_downloadedFilePath, _targetExePath);
        }

        /// <summary>
        /// 等待主程序退出 - 必须确保进程完全终止才能安全更新
        /// </summary>
        /// <returns>是否成功终止进程</returns>
        private bool WaitForProcessToExit()
        {
            try
            {
                // GetProcessesByName takes the name without an extension, so "C:\Apps\Tool.exe"
                // matches processes named "Tool".
                string exeName = Path.GetFileNameWithoutExtension(_targetExePath);
                int maxWaitTimeMs = 15000; // 最大等待15秒
                int checkInterval = 500; // 每500毫秒检查一次
                int totalWaitTime = 0;

                // The loop counter advances only 500 ms per pass. The 2 s and 1 s waits on each
                // process make the real time longer than 15 s.
                while (totalWaitTime < maxWaitTimeMs)
                {
                    Process[] runningProcesses = Process.GetProcessesByName(exeName);
                    
                    if (runningProcesses.Length == 0)
                    {
                        // 已经没有目标进程运行了
                        // 额外等待1秒确保文件句柄完全释放
                        Thread.Sleep(1000);
                        return true;
                    }

                    // 如果进程还在运行，尝试温和地关闭
                    foreach (Process process in runningProcesses)
                    {
                        try
                        {
                            // Each process is first asked to close its main window and given 2 s.
                            // It is then killed and given 1 s more.
                            if (!process.HasExited)
                            {
                                // 尝试关闭主窗口（温和方式）
                                process.CloseMainWindow();
                                
                                // 等待2秒看进程是否自行退出
                                if (!process.WaitForExit(2000))
                                {
                                    // 如果仍未退出，强制终止
                                    if (!process.HasExited)
                                    {
                                        process.Kill();
                                        process.WaitForExit(1000); // 等待进程终止
                                    }
                                }
                            }
                        }
                        catch
                        {
                            // 忽略操作失败，继续检查下一个进程
                        }
                        finally
                        {
                            // Every Process object returned by GetProcessesByName is disposed,
                            // including ones whose close or kill threw.
                            process.Dispose();
                        }
                    }

                    Thread.Sleep(checkInterval);
                    totalWaitTime += checkInterval;

                    // 更新状态提示
                    int progressPercent =  Math.Min(9, (totalWaitTime * 9) / maxWaitTimeMs);
                    UpdateStatus($"等待主程序退出... ({totalWaitTime / 1000}秒)", progressPercent);
                }

                // 最后检查：如果进程仍然存在，强制终止
                Process[] finalCheck = Process.GetProcessesByName(exeName);
                if (finalCheck.Length > 0)
                {
                    foreach (Process process in finalCheck)
                    {
                        try
                        {
                            if (!process.HasExited)
                            {
                                process.Kill();
                                process.WaitForExit(1000);
                            }
                        }
                        catch { }
                        finally
                        {
                            process.Dispose();
                        }
                    }
                    
                    // 额外等待确保进程完全终止
                    Thread.Sleep(1000);
                }

                return true;
            }
            catch (Exception ex)
            {
                // Only the inner message is kept, and UpdateProcess shows it in its error box.
                throw new Exception($"终止进程时发生错误: {ex.Message}");
            }
        }

        /// <summary>
        /// Runs after the new version has started. Every failure is swallowed, so a locked file
        /// cannot turn a finished update into a reported failure.
        /// </summary>
        private void CleanupTempFiles()
        {
            try
            {
                // 删除下载的临时文件
                if (File.Exists(_downloadedFilePath))
                {
                    TryDeleteFile(_downloadedFilePath, 3);
                }
                
                // 删除备份文件
                string backupPath = _targetExePath + ".backup";
                if (File.Exists(backupPath))
                {
                    TryDeleteFile(backupPath, 3);
                }
                
                // 删除临时目录
                string tempDir = Path.Combine(Path.GetTempPath(), "calmetia_update");
                if (Directory.Exists(tempDir))
                {
                    try
                    {
                        // The recursive delete also removes anything else inside the folder.
                        Directory.Delete(tempDir, true);
                    }
                    catch
                    {
                        // 忽略删除目录失败
                    }
                }
            }
            catch
            {
                // 忽略清理失败，不影响更新结果
            }
        }
        
        /// <summary>
        /// Returns true once the file is deleted or does not exist. Each failed try sleeps 500 ms
        /// except the last, so three tries sleep about 1 s before returning false.
        /// </summary>
        private bool TryDeleteFile(string filePath, int maxRetries)
        {
            for (int i = 0; i < maxRetries; i++)
            {
                try
                {
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                        return true;
                    }
                    return true; // 文件不存在，认为已删除
                }
                catch
                {
                    if (i < maxRetries - 1)
                    {
                        Thread.Sleep(500); // 等待500ms后重试
                    }
                }
            }
            return false;
        }

        private void RestartProgram()
        {
            try
            {
                Process.Start(_targetExePath);
            }
            catch (Exception ex)
            {
                // The launch error's message is rethrown so UpdateProcess reports it and restores
                // the backup.
                throw new Exception($"启动新版本失败：{ex.Message}");
            }
        }

        /// <summary>
        /// Moves rather than copies, so the .backup file is gone after a successful restore. If no
        /// backup exists, the target is left as it is, and every error is swallowed.
        /// </summary>
        private void RestoreBackup()
        {
            try
            {
                string backupPath = _targetExePath + ".backup";
                if (File.Exists(backupPath))
                {
                    if (File.Exists(_targetExePath))
                    {
                        File.Delete(_targetExePath);
                    }
                    File.Move(backupPath, _targetExePath);
                }
            }
            catch
            {
                // 忽略恢复备份失败
            }
        }

        /// <summary>
        /// On the worker thread, this re-invokes itself synchronously on the UI thread, so the
        /// worker waits until the controls are updated. The bar is capped at 100 because
        /// ProgressBar throws above its default Maximum, while the label shows the uncapped number.
        /// </summary>
        private void UpdateStatus(string status, int progress)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action<string, int>(UpdateStatus), status, progress);
                return;
            }

            _statusLabel.Text = status;
            _progressBar.Value = Math.Min(progress, 100);
            _progressLabel.Text = $"{progress}%";
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("确定要取消更新吗？", "确认", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // Closing ends Application.Run in Main. The update thread receives no signal and,
                // as a background thread, ends with the process.
                this.Close();
            }
        }

        /// <summary>
        /// Runs on every close, whether after success, failure or cancel. The path is null if the
        /// form closes before DownloadUpdate sets it.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            try
            {
                // 清理下载的临时文件
                if (!string.IsNullOrEmpty(_downloadedFilePath) && File.Exists(_downloadedFilePath))
                {
                    File.Delete(_downloadedFilePath);
                }
            }
            catch
            {
                // 忽略清理失败
            }
            
            base.OnFormClosing(e);
        }
    }
}
