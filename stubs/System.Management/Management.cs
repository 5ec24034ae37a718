// 替身：代替 Windows 的 WMI（System.Management）。只实现程序调用的成员：
// ManagementObjectSearcher 解析 "SELECT ... FROM 类 [WHERE 属性=值]"，按类从本机读取数据
// （/proc、/sys、DriveInfo、NetworkInterface），Win32_Service 来自服务替身的表（$WINSTUB_SERVICES）。
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObject
    {
        private readonly Dictionary<string, object> _properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            _properties = properties;
        }

        /// <summary>
        /// An unknown property name gives null here, where System.Management throws
        /// ManagementException.
        /// </summary>
        public object this[string propertyName] => _properties.TryGetValue(propertyName, out var value) ? value : null;
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator GetEnumerator() => _objects.GetEnumerator();

        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string _query;

        public ManagementObjectSearcher(string queryString)
        {
            _query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            // Only one WHERE name = value test is understood. AND, LIKE or any further clause ends
            // up inside the value.
            var match = Regex.Match(_query, @"FROM\s+(\w+)(?:\s+WHERE\s+(\w+)\s*=\s*(.+))?$", RegexOptions.IgnoreCase);
            if (!match.Success)
                throw new ManagementException("无效的查询: " + _query);

            IEnumerable<Dictionary<string, object>> rows = LocalMachine.Query(match.Groups[1].Value);
            if (match.Groups[2].Success)
            {
                string property = match.Groups[2].Value;
                string value = match.Groups[3].Value.Trim();
                if (value.StartsWith("'"))
                    value = value.Substring(1, value.Length - 2).Replace("\\\\", "\\").Replace("\\'", "'").Replace("''", "'");
                rows = rows.Where(row => row.TryGetValue(property, out var v) && string.Equals(Convert.ToString(v, CultureInfo.InvariantCulture), value, StringComparison.OrdinalIgnoreCase));
            }
            return new ManagementObjectCollection(rows.Select(row => new ManagementObject(row)).ToList());
        }

        public void Dispose()
        {
        }
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public static class ManagementDateTimeConverter
    {
        /// <summary>DMTF 时间 yyyyMMddHHmmss.ffffff+UUU（UUU 为与 UTC 相差的分钟数）</summary>
        public static DateTime ToDateTime(string dmtfDate)
        {
            var local = DateTime.ParseExact(dmtfDate.Substring(0, 21), "yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture);
            int offsetMinutes = int.Parse(dmtfDate.Substring(21), CultureInfo.InvariantCulture);
            return DateTime.SpecifyKind(local.AddMinutes(-offsetMinutes), DateTimeKind.Utc).ToLocalTime();
        }

        internal static string ToDmtfDateTime(DateTime time)
        {
            int offset = (int)TimeZoneInfo.Local.GetUtcOffset(time).TotalMinutes;
            return time.ToString("yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture) + (offset >= 0 ? "+" : "-") + Math.Abs(offset).ToString("000");
        }
    }
}
