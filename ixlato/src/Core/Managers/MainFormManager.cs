/*
 * Finds the application's main window among the open WinForms forms, caches it for five seconds,
 * and minimizes or restores it. GetMainForm tries looser and looser matches and stores a hit
 * together with the time it was found, so calls in quick succession skip the search; ClearCache
 * forces the next call to search again. The minimize, restore and delayed-restore helpers all go
 * through GetMainForm, and they log failures instead of throwing.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

namespace _ixlato.Core.Managers
{
    /// <summary>
    /// 主界面管理器 - 负责获取和管理主界面引用
    /// </summary>
    public static class MainFormManager
    {
        /// <summary>
        /// The cached form and the time it was found. The cache is used only while the form is
        /// non-null, not disposed and younger than CacheExpiry.
        /// </summary>
        private static Form _cachedMainForm = null;
        private static DateTime _lastCacheTime = DateTime.MinValue;
        private static readonly TimeSpan CacheExpiry = TimeSpan.FromSeconds(5); // 缓存5秒
        
        /// <summary>
        /// 获取主界面实例
        /// </summary>
        /// <returns>主界面Form实例，如果未找到则返回null</returns>
        public static Form GetMainForm()
        {
            try
            {
                // 检查缓存是否有效
                if (_cachedMainForm != null && !_cachedMainForm.IsDisposed && 
                    DateTime.Now - _lastCacheTime < CacheExpiry)
                {
                    return _cachedMainForm;
                }
                
                // 重新查找主界面
                var mainForm = Application.OpenForms.Cast<Form>()
                    .FirstOrDefault(f => f.Name == "Form1");
                    
                // Each fallback runs only if the one before found nothing. The order is: form
                // Name, then a title containing either of two fragments, then the type name, then
                // the first open form.
                if (mainForm == null)
                {
                    mainForm = Application.OpenForms.Cast<Form>()
                        .FirstOrDefault(f => f.Text.Contains("calmetia") || f.Text.Contains("系统工具"));
                }
                
                if (mainForm == null)
                {
                    mainForm = Application.OpenForms.Cast<Form>()
                        .FirstOrDefault(f => f.GetType().Name == "Form1");
                }
                
                if (mainForm == null)
                {
                    // If any form is open this returns one, so the process-handle search below
                    // runs only when OpenForms is empty.
                    mainForm = Application.OpenForms.Cast<Form>().FirstOrDefault();
                }
                
                if (mainForm == null)
                {
                    // 尝试通过进程查找
                    mainForm = FindMainFormByProcess();
                }
                
                // A miss is not cached, so the next call searches again.
                if (mainForm != null)
                {
                    _cachedMainForm = mainForm;
                    _lastCacheTime = DateTime.Now;
                }
                
                return mainForm;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"获取主界面失败: {ex.Message}");
                return null;
            }
        }
        
        /// <summary>
        /// 通过进程查找主界面
        /// </summary>
        private static Form FindMainFormByProcess()
        {
            try
            {
                var currentProcess = Process.GetCurrentProcess();
                // When the process has no main window the handle is IntPtr.Zero, and null is
                // returned without scanning the forms.
                var mainWindowHandle = currentProcess.MainWindowHandle;
                
                if (mainWindowHandle != IntPtr.Zero)
                {
                    foreach (Form form in Application.OpenForms)
                    {
                        if (form.Handle == mainWindowHandle)
                        {
                            return form;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"通过进程查找主界面失败: {ex.Message}");
            }
            
            return null;
        }
        
        /// <summary>
        /// 清除主界面缓存
        /// </summary>
        public static void ClearCache()
        {
            _cachedMainForm = null;
            _lastCacheTime = DateTime.MinValue;
        }
        
        /// <summary>
        /// 最小化主界面（不隐藏，保持任务栏可见）
        /// </summary>
        /// <returns>是否成功最小化主界面</returns>
        public static bool MinimizeMainForm()
        {
            var mainForm = GetMainForm();
            if (mainForm != null && !mainForm.IsDisposed)
            {
                try
                {
                    // 确保窗口可见
                    if (!mainForm.Visible)
                    {
                        // A hidden form is shown in Normal state first, so the minimize below is
                        // applied to a visible window.
                        mainForm.Show();
                        mainForm.WindowState = FormWindowState.Normal;
                    }
                    
                    mainForm.WindowState = FormWindowState.Minimized;
                    return true;
                }
                catch (Exception ex)
                {
                    Debug.WriteLine($"最小化主界面失败: {ex.Message}");
                    return false;
                }
            }
            return false;
        }
        
        /// <summary>
        /// 恢复主界面显示状态
        /// </summary>
        /// <returns>是否成功恢复主界面</returns>
        public static bool RestoreMainForm()
        {
            var mainForm = GetMainForm();
            if (mainForm != null && !mainForm.IsDisposed)
            {
                try
                {
                    // The window is first made visible and un-minimized, then raised with
                    // BringToFront and given focus with Activate.
                    mainForm.Show();
                    mainForm.WindowState = FormWindowState.Normal;
                    mainForm.BringToFront();
                    mainForm.Activate();
                    return true;
                }
                catch (Exception ex)
                {
                    Debug.WriteLine($"恢复主界面失败: {ex.Message}");
                    return false;
                }
            }
            return false;
        }
        
        /// <summary>
        /// 延迟恢复主界面显示状态
        /// </summary>
        /// <param name="delayMs">延迟时间（毫秒）</param>
        public static void DelayedRestoreMainForm(int delayMs = 200)
        {
            // A WinForms Timer raises Tick through the message loop of the thread that created it,
            // so this has to be called on the UI thread, and the form is then handled there.
            var timer = new System.Windows.Forms.Timer();
            timer.Interval = delayMs;
            timer.Tick += (s, args) =>
            {
                // The timer is stopped and disposed at the start of its first tick, so the restore
                // runs only once.
                timer.Stop();
                timer.Dispose();
                
                try
                {
                    var mainForm = GetMainForm();
                    if (mainForm != null && !mainForm.IsDisposed)
                    {
                        mainForm.Show();
                        mainForm.WindowState = FormWindowState.Normal;
                        mainForm.BringToFront();
                        mainForm.Activate();
                        
                        // 强制刷新
                        if (!mainForm.Visible)
                        {
                            // Runs only if the form is still invisible after Show; it turns the
                            // taskbar entry and visibility back on directly.
                            mainForm.ShowInTaskbar = true;
                            mainForm.Visible = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine($"延迟恢复主界面失败: {ex.Message}");
                }
            };
            timer.Start();
        }
    }
}
