/*
 * Wraps one external program, described by the ThirdPartySoftware passed in, as a tool whose name
 * and description come from that object. On execution it reads the configured mode. In DIY mode it
 * hands the software to the manager to open from a local path. Otherwise it checks for an existing
 * install and launches it, or asks the user, installs synchronously and then launches. Every path
 * ends in a ToolExecutionResult, and exceptions are converted rather than rethrown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using _ixlato.Core.Abstract;
using _ixlato.Core.Configuration;
using _ixlato.Core.Managers;
using _ixlato.Core.Models;
using _ixlato.UI.Forms;

namespace _ixlato.Tools.UtilityTools
{
    /// <summary>
    /// 第三方软件工具类
    /// </summary>
    public class ThirdPartyTool : BaseSystemTool
    {
        private readonly ThirdPartySoftware _software;
        
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="software">第三方软件信息</param>
        public ThirdPartyTool(ThirdPartySoftware software)
        {
            // A null argument throws here, so Name, Description and ExecuteInternal can
            // dereference the field without checks.
            _software = software ?? throw new ArgumentNullException(nameof(software));
        }
        
        /// <summary>
        /// 工具名称
        /// </summary>
        public override string Name => _software.Name;
        
        /// <summary>
        /// 工具描述
        /// </summary>
        public override string Description => _software.Description;
        
        /// <summary>
        /// 工具图标
        /// </summary>
        public override Image Icon => SystemIcons.Application.ToBitmap();

        /// <summary>
        /// 最低Windows版本要求
        /// </summary>
        public override Version MinimumWindowsVersion => new Version(5, 1); // Windows XP+
        
        /// <summary>
        /// 执行工具功能
        /// </summary>
        protected override ToolExecutionResult ExecuteInternal()
        {
            try
            {
                var toolManager = ThirdPartyToolManager.Instance;
                var config = AppConfig.Instance;
                
                // 获取配置模式（cloud 或 diy）
                string mode = config.GetString("ThirdPartyTools", "Mode", "Cloud");
                
                // The comparison is exact and case-sensitive. Only "Diy" takes this branch, while
                // the fallback "Cloud", "diy" or any other value falls through to the
                // install-and-launch path.
                if (mode == "Diy")
                {
                    // DIY模式 - 打开本地路径软件
                    return toolManager.OpenDiySoftware(_software);
                }
                
                // Cloud模式 - 检查是否已安装
                if (!toolManager.IsInstalled(_software.Id))
                {
                    // 未安装，提示下载并安装
                    var answer = MessageBox.Show(
                        $"软件 '{_software.Name}' 尚未安装。\n\n是否现在安装？",
                        "第三方软件",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question);
                    
                    // Declining returns a success result rather than a failure, so a cancelled
                    // install is not reported as an error.
                    if (answer == DialogResult.Yes)
                    {
                        // 显示进度提示
                        try
                        {
                            // This box is modal, so installation does not begin until the user
                            // dismisses it.
                            MessageBox.Show(
                                $"正在安装 '{_software.Name}'...\n\n请稍候，安装完成后会自动启动软件。",
                                "安装中",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Information);
                            
                            // 同步等待安装完成
                            var installTask = toolManager.InstallSoftwareAsync(_software);
                            // GetResult blocks the calling thread until installation finishes and
                            // rethrows a task exception unwrapped. The inner catch then logs it
                            // before returning a failure.
                            bool success = installTask.ConfigureAwait(false).GetAwaiter().GetResult();
                            
                            if (success)
                            {
                                // 安装完成后直接打开软件
                                var installedSw = toolManager.GetInstalledSoftware(_software.Id);
                                // The installed record is looked up again after installing. A null
                                // record or a false OpenSoftware result still returns success,
                                // with a message saying only the launch failed.
                                if (installedSw != null && toolManager.OpenSoftware(installedSw))
                                {
                                    return ToolExecutionResult.CreateSuccess($"已安装并启动软件: {_software.Name}");
                                }
                                else
                                {
                                    return ToolExecutionResult.CreateSuccess($"已安装软件: {_software.Name}，但启动失败");
                                }
                            }
                            else
                            {
                                return ToolExecutionResult.CreateFailure($"安装软件失败: {_software.Name}");
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.LogError($"安装软件失败: {_software.Name}", ex);
                            return ToolExecutionResult.CreateFailure($"安装软件时发生错误: {ex.Message}", ex);
                        }
                    }
                    else
                    {
                        // 用户选择不安装
                        return ToolExecutionResult.CreateSuccess("用户取消了安装");
                    }
                }
                else
                {
                    // 已安装，直接启动
                    var installedSoftware = toolManager.GetInstalledSoftware(_software.Id);
                    // A missing installed record and a failed launch both yield the same failure
                    // message.
                    if (installedSoftware != null && toolManager.OpenSoftware(installedSoftware))
                    {
                        return ToolExecutionResult.CreateSuccess($"已启动软件: {_software.Name}");
                    }
                    else
                    {
                        return ToolExecutionResult.CreateFailure($"启动软件失败: {_software.Name}");
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the install block, such as those from the manager, the
                // config read, the DIY open call or the install check.
                return ToolExecutionResult.CreateFailure($"执行失败：{ex.Message}", ex);
            }
        }
        
        /// <summary>
        /// 获取软件信息
        /// </summary>
        /// <returns>第三方软件信息</returns>
        public ThirdPartySoftware GetSoftware()
        {
            // Returns the same object given to the constructor, which is never null.
            return _software;
        }
    }
}
