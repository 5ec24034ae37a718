// 替身：WMI 各类的数据，从本机读取。
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

namespace System.Management
{
    internal static class LocalMachine
    {
        private static Dictionary<string, object> Row(params object[] pairs)
        {
            var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < pairs.Length; i += 2)
                if (pairs[i + 1] != null)
                    row[(string)pairs[i]] = pairs[i + 1];
            return row;
        }

        private static string Read(string path) => File.Exists(path) ? File.ReadAllText(path).Trim() : null;

        /// <summary>/proc/meminfo 中的值（KB）</summary>
        private static long MemInfo(string key)
        {
            var line = File.ReadAllLines("/proc/meminfo").FirstOrDefault(l => l.StartsWith(key + ":"));
            return line == null ? 0 : long.Parse(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]);
        }

        /// <summary>/proc/cpuinfo 中各处理器的字段</summary>
        private static List<Dictionary<string, string>> CpuInfo()
        {
            var cpus = new List<Dictionary<string, string>>();
            foreach (var block in File.ReadAllText("/proc/cpuinfo").Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                var fields = new Dictionary<string, string>();
                foreach (var line in block.Split('\n').Where(l => l.Contains(':')))
                    fields[line.Substring(0, line.IndexOf(':')).Trim()] = line.Substring(line.IndexOf(':') + 1).Trim();
                if (fields.ContainsKey("processor"))
                    cpus.Add(fields);
            }
            return cpus;
        }

        public static IEnumerable<Dictionary<string, object>> Query(string className)
        {
            switch (className.ToLowerInvariant())
            {
                case "win32_operatingsystem":
                    double uptime = double.Parse(Read("/proc/uptime").Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture);
                    // Only these four properties are set, so any other property, such as Caption,
                    // reads null in this stub, where WMI fills it.
                    return new[] { Row(
                        "LastBootUpTime", ManagementDateTimeConverter.ToDmtfDateTime(DateTime.Now.AddSeconds(-uptime)),
                        "FreePhysicalMemory", (ulong)MemInfo("MemAvailable"),
                        "TotalVirtualMemorySize", (ulong)(MemInfo("MemTotal") + MemInfo("SwapTotal")),
                        "FreeVirtualMemory", (ulong)(MemInfo("MemAvailable") + MemInfo("SwapFree"))) };

                case "win32_computersystem":
                    return new[] { Row("TotalPhysicalMemory", (ulong)MemInfo("MemTotal") * 1024) };

                case "win32_processor":
                    var cpus = CpuInfo();
                    var first = cpus.FirstOrDefault() ?? new Dictionary<string, string>();
                    string Field(string key) => first.TryGetValue(key, out var v) ? v : null;
                    string maxKhz = Read("/sys/devices/system/cpu/cpu0/cpufreq/cpuinfo_max_freq");
                    string currentMhz = Field("cpu MHz")?.Split('.')[0];
                    int cores = cpus.Select(c => c.TryGetValue("physical id", out var p) && c.TryGetValue("core id", out var id) ? p + "/" + id : c["processor"]).Distinct().Count();
                    // In this stub CurrentClockSpeed is a string, and so is MaxClockSpeed when the
                    // cpufreq file is absent, where WMI gives a uint. Architecture is 9 for any
                    // 64-bit system, where WMI reports ARM64 as 12.
                    return new[] { Row(
                        "Name", Field("model name") ?? Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? "ARM",
                        "Manufacturer", Field("vendor_id") ?? Field("CPU implementer"),
                        "Architecture", (ushort)(Environment.Is64BitOperatingSystem ? 9 : 0),
                        "NumberOfCores", (uint)cores,
                        "NumberOfLogicalProcessors", (uint)cpus.Count,
                        "MaxClockSpeed", maxKhz != null ? (object)(uint)(long.Parse(maxKhz) / 1000) : currentMhz,
                        "CurrentClockSpeed", currentMhz,
                        "ProcessorId", Field("cpuid level") ?? Field("CPU part")) };

                case "win32_physicalmemory":
                    // 内存条信息（SMBIOS）在这里读不到
                    return Enumerable.Empty<Dictionary<string, object>>();

                case "win32_diskdrive":
                    return Directory.GetDirectories("/sys/block")
                        .Where(d => !Regex.IsMatch(Path.GetFileName(d), "^(loop|ram|zram|sr)"))
                        .Select(d => Row(
                            "Model", Read(d + "/device/model") ?? Path.GetFileName(d),
                            "Manufacturer", Read(d + "/device/vendor"),
                            "InterfaceType", Path.GetFileName(d).StartsWith("nvme") ? "NVMe" : "SCSI",
                            "MediaType", Read(d + "/removable") == "1" ? "Removable Media" : "Fixed hard disk media",
                            "Size", (ulong)(long.Parse(Read(d + "/size")) * 512),
                            "SerialNumber", Read(d + "/device/serial"),
                            "FirmwareRevision", Read(d + "/device/rev") ?? Read(d + "/device/firmware_rev"),
                            "Partitions", (uint)Directory.GetDirectories(d, Path.GetFileName(d) + "*").Length,
                            "DeviceID", "/dev/" + Path.GetFileName(d)));

                case "win32_logicaldisk":
                    // DeviceID is the drive root such as "C:\" here, where WMI gives "C:" without
                    // the backslash.
                    return DriveInfo.GetDrives()
                        .Where(d => d.IsReady && d.DriveType == DriveType.Fixed)
                        .Select(d => Row(
                            "DeviceID", d.Name,
                            "VolumeName", d.VolumeLabel,
                            "FileSystem", d.DriveFormat,
                            "Size", (ulong)d.TotalSize,
                            "FreeSpace", (ulong)d.AvailableFreeSpace,
                            "Description", "本地固定磁盘"));

                case "win32_videocontroller":
                    return !Directory.Exists("/sys/class/drm") ? Enumerable.Empty<Dictionary<string, object>>() : Directory.GetDirectories("/sys/class/drm", "card?").Select(d => Row(
                        "Name", Read(d + "/device/uevent")?.Split('\n').FirstOrDefault(l => l.StartsWith("DRIVER="))?.Substring(7) ?? Path.GetFileName(d),
                        "PNPDeviceID", Read(d + "/device/uevent")?.Split('\n').FirstOrDefault(l => l.StartsWith("PCI_ID="))?.Substring(7),
                        "Status", "OK"));

                case "win32_baseboard":
                    return new[] { Row(
                        "Manufacturer", Read("/sys/class/dmi/id/board_vendor"),
                        "Product", Read("/sys/class/dmi/id/board_name"),
                        "Version", Read("/sys/class/dmi/id/board_version"),
                        "SerialNumber", Read("/sys/class/dmi/id/board_serial")) };

                case "win32_bios":
                    return new[] { Row(
                        "Manufacturer", Read("/sys/class/dmi/id/bios_vendor"),
                        "Version", Read("/sys/class/dmi/id/bios_version"),
                        "ReleaseDate", Read("/sys/class/dmi/id/bios_date"),
                        "SerialNumber", Read("/sys/class/dmi/id/product_serial"),
                        "SMBIOSBIOSVersion", Read("/sys/class/dmi/id/bios_version")) };

                case "win32_networkadapter":
                    return NetworkInterface.GetAllNetworkInterfaces().Select(n => Row(
                        "Name", n.Name,
                        "MACAddress", string.Join(":", n.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2"))),
                        "AdapterType", n.NetworkInterfaceType.ToString(),
                        "Speed", (ulong)Math.Max(0, n.Speed),
                        "Status", n.OperationalStatus.ToString(),
                        "NetEnabled", n.OperationalStatus == OperationalStatus.Up));

                case "win32_sounddevice":
                    return (Read("/proc/asound/cards") ?? "").Split('\n')
                        .Select(l => Regex.Match(l, @"^\s*(\d+)\s+\[.*\]:\s*(.+)$")).Where(m => m.Success)
                        .Select(m => Row("Name", m.Groups[2].Value, "Status", "OK", "PNPDeviceID", "SOUND\\" + m.Groups[1].Value));

                case "win32_usbcontrollerdevice":
                    return UsbDevices().Select(u => Row("Dependent", $"\\\\{Environment.MachineName}\\root\\cimv2:Win32_PnPEntity.DeviceID=\"{u["DeviceID"].ToString().Replace("\\", "\\\\")}\""));

                case "win32_pnpentity":
                    return UsbDevices();

                case "win32_service":
                    string table = Environment.GetEnvironmentVariable("WINSTUB_SERVICES");
                    return table == null || !File.Exists(table) ? Enumerable.Empty<Dictionary<string, object>>()
                        : File.ReadAllLines(table).Select(l => l.Split('\t')).Where(f => f.Length >= 5)
                            .Select(f => Row("Name", f[0], "DisplayName", f[1], "Description", f[4]));

                default:
                    throw new ManagementException("无效的类: " + className);
            }
        }

        private static IEnumerable<Dictionary<string, object>> UsbDevices()
        {
            const string root = "/sys/bus/usb/devices";
            if (!Directory.Exists(root))
                return Enumerable.Empty<Dictionary<string, object>>();
            return Directory.GetDirectories(root).Where(d => File.Exists(d + "/idVendor")).Select(d => Row(
                "DeviceID", $"USB\\VID_{Read(d + "/idVendor").ToUpperInvariant()}&PID_{Read(d + "/idProduct").ToUpperInvariant()}\\{Path.GetFileName(d)}",
                "Name", Read(d + "/product") ?? "USB 设备",
                "Manufacturer", Read(d + "/manufacturer"),
                "Status", "OK"));
        }
    }
}
