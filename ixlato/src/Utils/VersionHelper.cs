using System;
using System.Reflection;

namespace _ixlato.Utils
{
    /// <summary>
    /// 版本号帮助类 - 统一管理应用程序版本号和版本信息
    /// </summary>
    public static class VersionHelper
    {
        /// <summary>
        /// 获取程序集版本号
        /// </summary>
        /// <returns>版本号字符串</returns>
        public static string GetAssemblyVersion()
        {
            // Every getter here catches any exception and returns a fixed fallback, so callers
            // never see a throw.
            try
            {
                // GetExecutingAssembly returns the assembly that contains this class, so every
                // value here describes that assembly's build metadata.
                Assembly assembly = Assembly.GetExecutingAssembly();
                Version version = assembly.GetName().Version;
                return version.ToString();
            }
            catch
            {
                return "1.0.0";
            }
        }

        /// <summary>
        /// 获取程序集文件版本号
        /// </summary>
        /// <returns>文件版本号</returns>
        public static string GetAssemblyFileVersion()
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                // With no matching attribute, the result is an empty array rather than null, so
                // checking Length is enough. The false argument skips inherited attributes.
                object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
                if (attributes.Length > 0)
                {
                    // The cast cannot fail because the array was filtered by this exact type; only
                    // the first element is read.
                    AssemblyFileVersionAttribute fileVersionAttribute = (AssemblyFileVersionAttribute)attributes[0];
                    return fileVersionAttribute.Version;
                }
                // When the attribute is absent, the value falls back to the assembly version
                // rather than the fixed string.
                return GetAssemblyVersion();
            }
            catch
            {
                return "1.0.0";
            }
        }

        /// <summary>
        /// 获取程序集信息版本号（完整版本号，类似1.0.0.1）
        /// </summary>
        /// <returns>信息版本号</returns>
        public static string GetAssemblyInformationalVersion()
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyInformationalVersionAttribute infoVersionAttribute = (AssemblyInformationalVersionAttribute)attributes[0];
                    // Like the file version, an empty informational version is returned as it is.
                    return infoVersionAttribute.InformationalVersion;
                }
                // Without the attribute, the result is the four-part assembly version, or "1.0.0"
                // if that lookup also fails.
                return GetAssemblyVersion();
            }
            catch
            {
                return "1.0.0";
            }
        }

        /// <summary>
        /// 获取程序集标题
        /// </summary>
        /// <returns>程序标题</returns>
        public static string GetAssemblyTitle()
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    // A title attribute that is present but empty also falls back to the default
                    // name.
                    if (!string.IsNullOrEmpty(titleAttribute.Title))
                    {
                        return titleAttribute.Title;
                    }
                }
                // Reached both when the attribute is missing and when its title is empty; the
                // catch below returns the same default.
                return "ixlato";
            }
            catch
            {
                return "ixlato";
            }
        }

        /// <summary>
        /// 获取程序集描述
        /// </summary>
        /// <returns>程序描述</returns>
        public static string GetAssemblyDescription()
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyDescriptionAttribute descriptionAttribute = (AssemblyDescriptionAttribute)attributes[0];
                    // The same empty check as the title applies: an empty description is treated
                    // as missing.
                    if (!string.IsNullOrEmpty(descriptionAttribute.Description))
                    {
                        return descriptionAttribute.Description;
                    }
                }
                return "系统导航工具";
            }
            catch
            {
                return "系统导航工具";
            }
        }

        /// <summary>
        /// 获取程序集公司信息
        /// </summary>
        /// <returns>公司信息</returns>
        public static string GetAssemblyCompany()
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyCompanyAttribute companyAttribute = (AssemblyCompanyAttribute)attributes[0];
                    // An empty company string is treated as missing, just like a missing
                    // attribute.
                    if (!string.IsNullOrEmpty(companyAttribute.Company))
                    {
                        return companyAttribute.Company;
                    }
                }
                return "calmetia - calmetia.example";
            }
            catch
            {
                return "calmetia - calmetia.example";
            }
        }

        /// <summary>
        /// 获取版权信息
        /// </summary>
        /// <returns>版权信息</returns>
        public static string GetAssemblyCopyright()
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyCopyrightAttribute copyrightAttribute = (AssemblyCopyrightAttribute)attributes[0];
                    if (!string.IsNullOrEmpty(copyrightAttribute.Copyright))
                    {
                        return copyrightAttribute.Copyright;
                    }
                }
                return "Copyright © 2024";
            }
            catch
            {
                return "Copyright © 2024";
            }
        }

        /// <summary>
        /// 获取完整的版本信息（用于关于对话框）
        /// </summary>
        /// <returns>格式化的版本信息字符串</returns>
        public static string GetFullVersionInfo()
        {
            try
            {
                string title = GetAssemblyTitle();
                // The about text uses the assembly version, not the file or informational version,
                // so changing only the file-version attribute leaves it unchanged.
                string version = GetAssemblyVersion();
                string author = GetAssemblyCompany();
                // The first line joins title and description with " - ". With both attributes
                // missing, it reads "ixlato - 系统导航工具".
                string description = GetAssemblyDescription();

                // Only the title, version, company and description come from the assembly; the
                // rest of the text is fixed.
                return $"{title} - {description}\n\n版本：{version}\n作者：{author}\n\n一个简单易用的Windows系统工具集合，\n提供便捷的系统管理和配置功能。\n\n支持所有Windows版本";
            }
            catch
            {
                // This text repeats the individual getters' own fallbacks.
                return "ixlato - 系统导航工具\n\n版本：1.0.0\n作者：calmetia - calmetia.example\n\n一个简单易用的Windows系统工具集合，\n提供便捷的系统管理和配置功能。\n\n支持所有Windows版本";
            }
        }
    }
}
