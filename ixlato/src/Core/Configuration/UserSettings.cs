/*
 * Presents the settings stored by AppConfig as typed static properties. Each getter reads the
 * current XML value with a built-in default, and each setter changes the in-memory document.
 * Nothing is written to disk until Save, which SaveWindowSettings calls after recording the form's
 * state. ApplyWindowSettings and SaveWindowSettings work as a pair over a form's lifetime: the
 * first restores size, state and position from the stored values, and the second records them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace _ixlato.Core.Configuration
{
    /// <summary>
    /// 用户设置管理（向后兼容的包装类）
    /// </summary>
    public static class UserSettings
    {
        /// <summary>
        /// Reading this field during static initialisation creates AppConfig on the first use of
        /// UserSettings, which loads or creates the configuration file.
        /// </summary>
        private static readonly AppConfig _config = AppConfig.Instance;
        
        // 窗口设置
        public static int WindowWidth
        {
            // The defaults passed to the getters match the values CreateDefaultConfiguration
            // writes, so the result is the same whether the entry is missing or was just created.
            get => _config.GetInt("AppSettings", "WindowWidth", 1200);
            set => _config.SetInt("AppSettings", "WindowWidth", value);
        }

        public static int WindowHeight
        {
            get => _config.GetInt("AppSettings", "WindowHeight", 700);
            set => _config.SetInt("AppSettings", "WindowHeight", value);
        }
        
        public static FormWindowState WindowState
        {
            get 
            {
                string state = _config.GetString("AppSettings", "WindowState", "Normal");
                try
                {
                    // Enum.Parse accepts names such as "Maximized" and also numeric text such as
                    // "2"; any other text throws, and the getter falls back to Normal.
                    return (FormWindowState)Enum.Parse(typeof(FormWindowState), state);
                }
                catch
                {
                    return FormWindowState.Normal;
                }
            }
            set => _config.SetString("AppSettings", "WindowState", value.ToString());
        }
        
        public static int SplitterDistance
        {
            get => _config.GetInt("AppSettings", "SplitterDistance", 280);
            set => _config.SetInt("AppSettings", "SplitterDistance", value);
        }
        
        public static bool RememberWindowPosition
        {
            get => _config.GetBool("AppSettings", "RememberWindowPosition", true);
            set => _config.SetBool("AppSettings", "RememberWindowPosition", value);
        }

        public static int WindowLocationX
        {
            // -1 marks a position that was never saved. The defaults have no WindowLocationX or
            // WindowLocationY entry, so reads return -1 until SaveWindowSettings stores one.
            get => _config.GetInt("AppSettings", "WindowLocationX", -1);
            set => _config.SetInt("AppSettings", "WindowLocationX", value);
        }

        public static int WindowLocationY
        {
            get => _config.GetInt("AppSettings", "WindowLocationY", -1);
            set => _config.SetInt("AppSettings", "WindowLocationY", value);
        }
        
        // 功能设置
        public static bool ShowToolTips
        {
            get => _config.GetBool("AppSettings", "ShowToolTips", true);
            set => _config.SetBool("AppSettings", "ShowToolTips", value);
        }
        
        public static bool AutoRefreshTools
        {
            get => _config.GetBool("AppSettings", "AutoRefreshTools", false);
            set => _config.SetBool("AppSettings", "AutoRefreshTools", value);
        }
        
        public static bool ConfirmBeforeExecute
        {
            get => _config.GetBool("AppSettings", "ConfirmBeforeExecute", false);
            set => _config.SetBool("AppSettings", "ConfirmBeforeExecute", value);
        }
        
        public static bool CheckUpdateOnStartup
        {
            get => _config.GetBool("AppSettings", "CheckUpdateOnStartup", true);
            set => _config.SetBool("AppSettings", "CheckUpdateOnStartup", value);
        }

        // UI设置
        public static string Theme
        {
            get => _config.GetString("UISettings", "Theme", "Default");
            set => _config.SetString("UISettings", "Theme", value);
        }
        
        public static float FontSize
        {
            get 
            {
                string value = _config.GetString("UISettings", "FontSize", "9");
                // A stored value that is empty or not a number yields 9.
                return float.TryParse(value, out float result) ? result : 9f;
            }
            set => _config.SetString("UISettings", "FontSize", value.ToString());
        }
        
        public static bool ShowStatusBar
        {
            get => _config.GetBool("UISettings", "ShowStatusBar", true);
            set => _config.SetBool("UISettings", "ShowStatusBar", value);
        }
        
        public static bool ShowMenuBar
        {
            get => _config.GetBool("UISettings", "ShowMenuBar", true);
            set => _config.SetBool("UISettings", "ShowMenuBar", value);
        }
        
        /// <summary>
        /// 保存设置
        /// </summary>
        public static void Save()
        {
            // Writes the whole AppConfig document, so pending changes made through AppConfig
            // directly are saved as well.
            _config.SaveConfiguration();
        }
        
        /// <summary>
        /// 应用窗口设置
        /// </summary>
        public static void ApplyWindowSettings(Form form)
        {
            if (form == null) return;
            
            // 设置窗口大小
            form.Size = new Size(WindowWidth, WindowHeight);
            
            // 设置窗口状态
            form.WindowState = WindowState;
            
            // 设置窗口位置
            if (RememberWindowPosition && WindowLocationX >= 0 && WindowLocationY >= 0)
            {
                // WinForms honours Location only when StartPosition is Manual; otherwise it picks
                // the position itself when the form is shown. Any negative coordinate, including
                // the -1 default, leaves the form's own start position in place.
                form.StartPosition = FormStartPosition.Manual;
                form.Location = new Point(WindowLocationX, WindowLocationY);
            }
        }
        
        /// <summary>
        /// 保存窗口设置
        /// </summary>
        public static void SaveWindowSettings(Form form)
        {
            if (form == null) return;
            
            // Size and location are recorded only in the Normal state, because a maximized or
            // minimized form reports bounds that are not the ones to restore. In those states the
            // previously stored size and position are kept.
            if (form.WindowState == FormWindowState.Normal)
            {
                WindowWidth = form.Size.Width;
                WindowHeight = form.Size.Height;
                
                if (RememberWindowPosition)
                {
                    WindowLocationX = form.Location.X;
                    WindowLocationY = form.Location.Y;
                }
            }
            
            // A minimized window is saved as Normal, so the next start never opens minimized.
            WindowState = form.WindowState == FormWindowState.Minimized ? FormWindowState.Normal : form.WindowState;
            // Persists everything at once; without this call the values set above stay only in
            // memory.
            Save();
        }
    }
}
