using System;
using System.Collections.Generic;
using System.Management;
using System.Text;
using _ixlato.Core.Managers;

namespace _ixlato.Utils
{
    /// <summary>
    /// 硬件信息帮助类
    /// </summary>
    public static class HardwareInfoHelper
    {
        /// <summary>
        /// 获取系统开机时长
        /// </summary>
        public static TimeSpan GetSystemUptime()
        {
            // Any exception from the WMI query, including a missing LastBootUpTime, falls through
            // to the performance-counter path; only when both fail does the caller see
            // TimeSpan.Zero.
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        // LastBootUpTime is a CIM datetime string; the converter turns it into a
                        // local DateTime, so subtracting it from DateTime.Now gives elapsed time
                        // in local terms.
                        DateTime bootTime = ManagementDateTimeConverter.ToDateTime(obj["LastBootUpTime"].ToString());
                        // Only the first Win32_OperatingSystem instance is used; the return leaves
                        // the loop and disposes the searcher.
                        return DateTime.Now - bootTime;
                    }
                }
            }
            catch
            {
                // 如果WMI方法失败，使用性能计数器
                try
                {
                    using (var uptime = new System.Diagnostics.PerformanceCounter("System", "System Up Time"))
                    {
                        // A performance counter's first NextValue can return zero, so the first
                        // sample is read and thrown away and the second one is used.
                        uptime.NextValue();
                        // The counter reports seconds, so 90061 seconds becomes 1 day, 1 hour, 1
                        // minute and 1 second.
                        return TimeSpan.FromSeconds(uptime.NextValue());
                    }
                }
                catch
                {
                    return TimeSpan.Zero;
                }
            }
            // Reached when the WMI query succeeds but returns no instances; callers treat Zero as
            // "unavailable".
            return TimeSpan.Zero;
        }

        /// <summary>
        /// 获取格式化的开机时长字符串
        /// </summary>
        public static string GetSystemUptimeString()
        {
            TimeSpan uptime = GetSystemUptime();
            // Zero is the failure sentinel from GetSystemUptime, so a real uptime of exactly zero
            // would also show as unavailable.
            if (uptime == TimeSpan.Zero)
                return "无法获取";

            // TotalDays is truncated rather than taking Days so that every whole day is counted;
            // Hours, Minutes and Seconds are the remainders below one day.
            int days = (int)uptime.TotalDays;
            int hours = uptime.Hours;
            int minutes = uptime.Minutes;
            int seconds = uptime.Seconds;

            StringBuilder sb = new StringBuilder();
            if (days > 0)
                sb.Append($"{days}天 ");
            if (hours > 0)
                sb.Append($"{hours}小时 ");
            if (minutes > 0)
                sb.Append($"{minutes}分钟 ");
            // Seconds are always shown when nothing else was appended, so an uptime under one
            // second gives "0秒" instead of an empty string.
            if (seconds > 0 || sb.Length == 0)
                sb.Append($"{seconds}秒");

            // Every part but the seconds ends in a space, and Trim removes the trailing one when
            // the seconds are left out, e.g. "2天 3小时".
            return sb.ToString().Trim();
        }

        /// <summary>
        /// 获取CPU信息
        /// </summary>
        public static Dictionary<string, string> GetCpuInfo()
        {
            // On failure the dictionary holds only the "错误" key, so callers cannot tell a partial
            // result from an error by its count alone.
            var info = new Dictionary<string, string>();
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Processor"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        info["名称"] = obj["Name"]?.ToString() ?? "未知";
                        info["制造商"] = obj["Manufacturer"]?.ToString() ?? "未知";
                        info["架构"] = obj["Architecture"]?.ToString() ?? "未知";
                        info["核心数"] = obj["NumberOfCores"]?.ToString() ?? "未知";
                        info["逻辑处理器数"] = obj["NumberOfLogicalProcessors"]?.ToString() ?? "未知";
                        // There is no "未知" fallback here: a null clock speed concatenates to "
                        // MHz" with no number.
                        info["最大时钟频率"] = obj["MaxClockSpeed"]?.ToString() + " MHz";
                        info["当前时钟频率"] = obj["CurrentClockSpeed"]?.ToString() + " MHz";
                        info["处理器ID"] = obj["ProcessorId"]?.ToString() ?? "未知";
                        info["序列号"] = obj["SerialNumber"]?.ToString() ?? "未知";
                        // Only the first processor is reported; on a machine with several sockets
                        // the others are ignored.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                info["错误"] = "获取CPU信息失败: " + ex.Message;
            }
            return info;
        }

        /// <summary>
        /// 获取内存信息
        /// </summary>
        public static Dictionary<string, string> GetMemoryInfo()
        {
            var info = new Dictionary<string, string>();
            try
            {
                // 物理内存
                long totalPhysical = 0;
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        // Convert.ToInt64 of a null property gives 0, which sends the usage
                        // percentage down the zero-total branch.
                        totalPhysical = Convert.ToInt64(obj["TotalPhysicalMemory"]);
                        break;
                    }
                }

                long availablePhysical = 0;
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        // FreePhysicalMemory is reported in kilobytes while TotalPhysicalMemory is
                        // in bytes, so the value is scaled by 1024 before the two are subtracted.
                        availablePhysical = Convert.ToInt64(obj["FreePhysicalMemory"]) * 1024; // KB转换为字节
                        break;
                    }
                }

                long usedPhysical = totalPhysical - availablePhysical;
                // The division is guarded so that a zero total gives 0% instead of NaN;
                // multiplying by 100.0 first forces floating-point division, e.g. 6 GB used of 8
                // GB gives 75.00%.
                double physicalUsagePercent = totalPhysical > 0 ? (usedPhysical * 100.0 / totalPhysical) : 0;

                info["总物理内存"] = FormatBytes(totalPhysical);
                info["已用物理内存"] = FormatBytes(usedPhysical);
                info["可用物理内存"] = FormatBytes(availablePhysical);
                info["物理内存使用率"] = $"{physicalUsagePercent:F2}%";

                // 虚拟内存
                long totalVirtual = 0;
                long availableVirtual = 0;
                // The same class is queried a second time, so physical and virtual figures come
                // from separate snapshots and may not agree exactly.
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        // Both virtual-memory properties are in kilobytes, like
                        // FreePhysicalMemory.
                        totalVirtual = Convert.ToInt64(obj["TotalVirtualMemorySize"]) * 1024;
                        availableVirtual = Convert.ToInt64(obj["FreeVirtualMemory"]) * 1024;
                        break;
                    }
                }

                long usedVirtual = totalVirtual - availableVirtual;
                double virtualUsagePercent = totalVirtual > 0 ? (usedVirtual * 100.0 / totalVirtual) : 0;

                info["总虚拟内存"] = FormatBytes(totalVirtual);
                info["已用虚拟内存"] = FormatBytes(usedVirtual);
                info["可用虚拟内存"] = FormatBytes(availableVirtual);
                info["虚拟内存使用率"] = $"{virtualUsagePercent:F2}%";

                // 内存条信息
                var memoryModules = new List<string>();
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMemory"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        // Capacity is in bytes. formFactor is read but not included in the summary
                        // line.
                        long capacity = Convert.ToInt64(obj["Capacity"]);
                        string speed = obj["Speed"]?.ToString() ?? "未知";
                        string manufacturer = obj["Manufacturer"]?.ToString() ?? "未知";
                        string partNumber = obj["PartNumber"]?.ToString() ?? "未知";
                        string formFactor = obj["FormFactor"]?.ToString() ?? "未知";
                        memoryModules.Add($"{FormatBytes(capacity)} - {manufacturer} - {speed}MHz - {partNumber}");
                    }
                }
                // Both module keys are left out entirely when WMI lists no memory modules.
                if (memoryModules.Count > 0)
                {
                    info["内存条数量"] = memoryModules.Count.ToString();
                    // The module lines are joined with newlines, so a display must allow
                    // multi-line values.
                    info["内存条详情"] = string.Join("\n", memoryModules);
                }
            }
            catch (Exception ex)
            {
                info["错误"] = "获取内存信息失败: " + ex.Message;
            }
            return info;
        }

        /// <summary>
        /// 获取硬盘信息
        /// </summary>
        public static List<Dictionary<string, string>> GetDiskInfo()
        {
            var disks = new List<Dictionary<string, string>>();
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        var diskInfo = new Dictionary<string, string>();
                        diskInfo["型号"] = obj["Model"]?.ToString() ?? "未知";
                        diskInfo["制造商"] = obj["Manufacturer"]?.ToString() ?? "未知";
                        diskInfo["接口类型"] = obj["InterfaceType"]?.ToString() ?? "未知";
                        diskInfo["媒体类型"] = obj["MediaType"]?.ToString() ?? "未知";
                        // A null Size turns into 0 and then displays as "0 B" through FormatBytes.
                        diskInfo["容量"] = FormatBytes(Convert.ToInt64(obj["Size"] ?? 0));
                        diskInfo["序列号"] = obj["SerialNumber"]?.ToString() ?? "未知";
                        diskInfo["固件版本"] = obj["FirmwareRevision"]?.ToString() ?? "未知";
                        diskInfo["分区数"] = obj["Partitions"]?.ToString() ?? "未知";
                        diskInfo["设备ID"] = obj["DeviceID"]?.ToString() ?? "未知";
                        disks.Add(diskInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                var errorInfo = new Dictionary<string, string>();
                errorInfo["错误"] = "获取硬盘信息失败: " + ex.Message;
                // An error is returned as one extra dictionary in the list; any disks added before
                // the failure stay in front of it.
                disks.Add(errorInfo);
            }
            return disks;
        }

        /// <summary>
        /// 获取分区信息
        /// </summary>
        public static List<Dictionary<string, string>> GetPartitionInfo()
        {
            var partitions = new List<Dictionary<string, string>>();
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDisk"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        var partInfo = new Dictionary<string, string>();
                        partInfo["驱动器"] = obj["DeviceID"]?.ToString() ?? "未知";
                        partInfo["卷标"] = obj["VolumeName"]?.ToString() ?? "无";
                        partInfo["文件系统"] = obj["FileSystem"]?.ToString() ?? "未知";
                        partInfo["总容量"] = FormatBytes(Convert.ToInt64(obj["Size"] ?? 0));
                        partInfo["可用空间"] = FormatBytes(Convert.ToInt64(obj["FreeSpace"] ?? 0));
                        
                        // Size and FreeSpace are read again here rather than reusing the formatted
                        // strings; drives with no media report null and count as 0.
                        long totalSize = Convert.ToInt64(obj["Size"] ?? 0);
                        long freeSpace = Convert.ToInt64(obj["FreeSpace"] ?? 0);
                        long usedSpace = totalSize - freeSpace;
                        // A zero total gives 0% usage, which avoids dividing by zero for empty
                        // drives.
                        double usagePercent = totalSize > 0 ? (usedSpace * 100.0 / totalSize) : 0;
                        
                        partInfo["已用空间"] = FormatBytes(usedSpace);
                        partInfo["使用率"] = $"{usagePercent:F2}%";
                        partInfo["描述"] = obj["Description"]?.ToString() ?? "未知";
                        partitions.Add(partInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                var errorInfo = new Dictionary<string, string>();
                errorInfo["错误"] = "获取分区信息失败: " + ex.Message;
                partitions.Add(errorInfo);
            }
            return partitions;
        }

        /// <summary>
        /// 获取显卡信息
        /// </summary>
        public static List<Dictionary<string, string>> GetGraphicsCardInfo()
        {
            var cards = new List<Dictionary<string, string>>();
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_VideoController"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        var cardInfo = new Dictionary<string, string>();
                        cardInfo["名称"] = obj["Name"]?.ToString() ?? "未知";
                        // AdapterRAM is in bytes; null becomes "0 B".
                        cardInfo["适配器RAM"] = FormatBytes(Convert.ToInt64(obj["AdapterRAM"] ?? 0));
                        cardInfo["驱动程序版本"] = obj["DriverVersion"]?.ToString() ?? "未知";
                        cardInfo["驱动程序日期"] = obj["DriverDate"]?.ToString() ?? "未知";
                        cardInfo["视频模式"] = obj["VideoModeDescription"]?.ToString() ?? "未知";
                        // Missing resolution values interpolate as empty strings, leaving " x ".
                        cardInfo["当前分辨率"] = $"{obj["CurrentHorizontalResolution"]} x {obj["CurrentVerticalResolution"]}";
                        // A null refresh rate gives just " Hz", with no "未知" fallback.
                        cardInfo["刷新率"] = obj["CurrentRefreshRate"]?.ToString() + " Hz";
                        cardInfo["颜色深度"] = obj["CurrentNumberOfColors"]?.ToString() ?? "未知";
                        cardInfo["PNP设备ID"] = obj["PNPDeviceID"]?.ToString() ?? "未知";
                        cardInfo["状态"] = obj["Status"]?.ToString() ?? "未知";
                        cards.Add(cardInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                var errorInfo = new Dictionary<string, string>();
                errorInfo["错误"] = "获取显卡信息失败: " + ex.Message;
                cards.Add(errorInfo);
            }
            return cards;
        }

        /// <summary>
        /// 获取主板信息
        /// </summary>
        public static Dictionary<string, string> GetMotherboardInfo()
        {
            var info = new Dictionary<string, string>();
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        info["制造商"] = obj["Manufacturer"]?.ToString() ?? "未知";
                        info["型号"] = obj["Product"]?.ToString() ?? "未知";
                        info["版本"] = obj["Version"]?.ToString() ?? "未知";
                        info["序列号"] = obj["SerialNumber"]?.ToString() ?? "未知";
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                info["错误"] = "获取主板信息失败: " + ex.Message;
            }
            return info;
        }

        /// <summary>
        /// 获取BIOS信息
        /// </summary>
        public static Dictionary<string, string> GetBiosInfo()
        {
            var info = new Dictionary<string, string>();
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BIOS"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        info["制造商"] = obj["Manufacturer"]?.ToString() ?? "未知";
                        info["版本"] = obj["Version"]?.ToString() ?? "未知";
                        info["发布日期"] = obj["ReleaseDate"]?.ToString() ?? "未知";
                        info["序列号"] = obj["SerialNumber"]?.ToString() ?? "未知";
                        info["SMBIOS版本"] = obj["SMBIOSBIOSVersion"]?.ToString() ?? "未知";
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                info["错误"] = "获取BIOS信息失败: " + ex.Message;
            }
            return info;
        }

        /// <summary>
        /// 获取网络适配器信息
        /// </summary>
        public static List<Dictionary<string, string>> GetNetworkAdapterInfo()
        {
            var adapters = new List<Dictionary<string, string>>();
            try
            {
                // Only adapters with NetEnabled set are listed, so disconnected and disabled
                // adapters are left out.
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapter WHERE NetEnabled=True"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        var adapterInfo = new Dictionary<string, string>();
                        adapterInfo["名称"] = obj["Name"]?.ToString() ?? "未知";
                        adapterInfo["制造商"] = obj["Manufacturer"]?.ToString() ?? "未知";
                        adapterInfo["MAC地址"] = obj["MACAddress"]?.ToString() ?? "未知";
                        adapterInfo["适配器类型"] = obj["AdapterType"]?.ToString() ?? "未知";
                        adapterInfo["速度"] = obj["Speed"]?.ToString() ?? "未知";
                        adapterInfo["状态"] = obj["Status"]?.ToString() ?? "未知";
                        adapters.Add(adapterInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                var errorInfo = new Dictionary<string, string>();
                errorInfo["错误"] = "获取网络适配器信息失败: " + ex.Message;
                adapters.Add(errorInfo);
            }
            return adapters;
        }

        /// <summary>
        /// 获取声卡信息
        /// </summary>
        public static List<Dictionary<string, string>> GetSoundCardInfo()
        {
            var cards = new List<Dictionary<string, string>>();
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_SoundDevice"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        var cardInfo = new Dictionary<string, string>();
                        cardInfo["名称"] = obj["Name"]?.ToString() ?? "未知";
                        cardInfo["制造商"] = obj["Manufacturer"]?.ToString() ?? "未知";
                        cardInfo["状态"] = obj["Status"]?.ToString() ?? "未知";
                        cardInfo["PNP设备ID"] = obj["PNPDeviceID"]?.ToString() ?? "未知";
                        cards.Add(cardInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                var errorInfo = new Dictionary<string, string>();
                errorInfo["错误"] = "获取声卡信息失败: " + ex.Message;
                cards.Add(errorInfo);
            }
            return cards;
        }

        /// <summary>
        /// 获取USB设备信息
        /// </summary>
        public static List<Dictionary<string, string>> GetUsbDeviceInfo()
        {
            var devices = new List<Dictionary<string, string>>();
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_USBControllerDevice"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        // Dependent holds a WMI object path, not a bare PnP device ID; the
                        // lookup below needs the DeviceID key inside it.
                        string deviceID = obj["Dependent"]?.ToString() ?? "";
                        var idMatch = System.Text.RegularExpressions.Regex.Match(deviceID, "DeviceID=\"(.*)\"");
                        if (idMatch.Success)
                            deviceID = idMatch.Groups[1].Value.Replace("\\\\", "\\");
                        if (string.IsNullOrEmpty(deviceID))
                            continue;

                        var deviceInfo = new Dictionary<string, string>();
                        deviceInfo["设备ID"] = deviceID;

                        // 尝试获取设备详细信息
                        try
                        {
                            // Backslashes and single quotes are escaped so the ID can be embedded
                            // in the WQL string literal; backslashes must be doubled first, or the
                            // backslash added before a quote would itself be doubled.
                            using (var devSearcher = new ManagementObjectSearcher($"SELECT * FROM Win32_PnPEntity WHERE DeviceID='{deviceID.Replace("\\", "\\\\").Replace("'", "\\'")}'"))
                            {
                                foreach (ManagementObject devObj in devSearcher.Get())
                                {
                                    deviceInfo["名称"] = devObj["Name"]?.ToString() ?? "未知";
                                    deviceInfo["制造商"] = devObj["Manufacturer"]?.ToString() ?? "未知";
                                    deviceInfo["状态"] = devObj["Status"]?.ToString() ?? "未知";
                                    break;
                                }
                            }
                        }
                        catch
                        {
                            // If the lookup throws, the entry is still added with a placeholder
                            // name; if it simply matches nothing, the entry has only its ID.
                            deviceInfo["名称"] = "未知";
                        }

                        devices.Add(deviceInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                var errorInfo = new Dictionary<string, string>();
                errorInfo["错误"] = "获取USB设备信息失败: " + ex.Message;
                devices.Add(errorInfo);
            }
            return devices;
        }

        /// <summary>
        /// 格式化字节数
        /// </summary>
        private static string FormatBytes(long bytes)
        {
            // Zero and negative values both display as "0 B"; negatives can come from a
            // used-minus-free subtraction.
            if (bytes <= 0)
                return "0 B";

            string[] sizes = { "B", "KB", "MB", "GB", "TB" };
            double len = bytes;
            int order = 0;
            // The loop stops at TB, so larger values stay in TB, e.g. 1536 gives "1.50 KB" and 5
            // PB gives "5120.00 TB".
            while (len >= 1024 && order < sizes.Length - 1)
            {
                order++;
                len = len / 1024;
            }
            return $"{len:F2} {sizes[order]}";
        }
    }
}
