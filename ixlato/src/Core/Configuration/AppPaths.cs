/*
 * Builds every file and folder location the application uses from the directory the running
 * application was loaded from. Settings and data files sit under a Data folder, and user-defined
 * lists sit under Data/DIY. Every path is recomputed on each access through Path.Combine. Nothing
 * here opens or writes files; the Ensure methods only create folders so that later writes have
 * somewhere to go.
 */
using System;
using System.IO;

namespace _ixlato.Core.Configuration
{
    /// <summary>
    /// 应用程序路径配置
    /// </summary>
    public static class AppPaths
    {
        /// <summary>
        /// 应用程序基础目录
        /// </summary>
        public static string BaseDirectory => AppDomain.CurrentDomain.BaseDirectory;
        
        /// <summary>
        /// 数据目录
        /// </summary>
        public static string DataDirectory => Path.Combine(BaseDirectory, "Data");
        
        /// <summary>
        /// 快捷键绑定配置文件
        /// </summary>
        public static string HotkeyBindingsFile => Path.Combine(DataDirectory, "HotkeyBindings.xml");
        
        /// <summary>
        /// 快捷键设置配置文件
        /// </summary>
        public static string HotkeySettingsFile => Path.Combine(DataDirectory, "HotkeySettings.xml");
        
        /// <summary>
        /// 开机启动任务配置文件
        /// </summary>
        public static string AutorunTasksFile => Path.Combine(DataDirectory, "AutorunTasks.xml");
        
        /// <summary>
        /// 收藏集合配置文件
        /// </summary>
        public static string FavoriteCollectionsFile => Path.Combine(DataDirectory, "favorite-collections.xml");
        
        /// <summary>
        /// 应用程序统一配置文件
        /// </summary>
        public static string AppConfigFile => Path.Combine(DataDirectory, "AppConfig.xml");
        
        /// <summary>
        /// 日志文件
        /// </summary>
        public static string LogFile => Path.Combine(DataDirectory, "ixlato.log");
        
        /// <summary>
        /// 工具目录
        /// </summary>
        public static string ToolsDirectory => Path.Combine(BaseDirectory, "tool");
        
        /// <summary>
        /// DIY目录
        /// </summary>
        public static string DiyDirectory => Path.Combine(DataDirectory, "DIY");
        
        /// <summary>
        /// DIY分类配置文件
        /// </summary>
        public static string DiyCategoriesFile => Path.Combine(DiyDirectory, "categories.json");
        
        /// <summary>
        /// 获取DIY软件列表文件
        /// </summary>
        public static string GetDiySoftwareListFile(string categoryId)
        {
            // For categoryId "office" this returns BaseDirectory\Data\DIY\office.json; the id is
            // used as the file name exactly as given.
            return Path.Combine(DiyDirectory, $"{categoryId}.json");
        }
        
        /// <summary>
        /// 确保目录存在
        /// </summary>
        public static void EnsureDataDirectoryExists()
        {
            // Creates the Data folder that holds AppConfig.xml, the log and the other XML files;
            // writes to those paths cannot succeed until it exists.
            if (!Directory.Exists(DataDirectory))
            {
                Directory.CreateDirectory(DataDirectory);
            }
        }
        
        /// <summary>
        /// 确保工具目录存在
        /// </summary>
        public static void EnsureToolsDirectoryExists()
        {
            // ToolsDirectory sits beside Data under the base folder, not inside it.
            if (!Directory.Exists(ToolsDirectory))
            {
                Directory.CreateDirectory(ToolsDirectory);
            }
        }
        
        /// <summary>
        /// 确保DIY目录存在
        /// </summary>
        public static void EnsureDiyDirectoryExists()
        {
            // Directory.CreateDirectory also builds missing parent folders, so this creates Data
            // as well when neither folder exists yet.
            if (!Directory.Exists(DiyDirectory))
            {
                Directory.CreateDirectory(DiyDirectory);
            }
        }
    }
}
