using System;

namespace _ixlato.Utils
{
    /// <summary>
    /// 版本号比较工具类
    /// </summary>
    public static class VersionComparer
    {
        /// <summary>
        /// 比较版本号
        /// </summary>
        /// <param name="version1">版本号1（例如：1.0.2）</param>
        /// <param name="version2">版本号2（例如：1.0.3）</param>
        /// <returns>-1表示version1&lt;version2，0表示相等，1表示version1&gt;version2</returns>
        public static int Compare(string version1, string version2)
        {
            // A null or blank version sorts below any non-blank one; two blank versions compare as
            // equal.
            if (string.IsNullOrWhiteSpace(version1) && string.IsNullOrWhiteSpace(version2))
                return 0;
            if (string.IsNullOrWhiteSpace(version1))
                return -1;
            if (string.IsNullOrWhiteSpace(version2))
                return 1;

            // 解析版本号
            int[] v1 = ParseVersion(version1);
            int[] v2 = ParseVersion(version2);

            // 比较主版本号
            if (v1[0] != v2[0])
                return v1[0].CompareTo(v2[0]);

            // 比较次版本号
            if (v1[1] != v2[1])
                return v1[1].CompareTo(v2[1]);

            // 比较修订版本号
            return v1[2].CompareTo(v2[2]);
        }

        /// <summary>
        /// 解析版本号
        /// </summary>
        private static int[] ParseVersion(string version)
        {
            string[] parts = version.Split('.');
            int[] result = new int[3];

            // Parts that are missing or not numeric stay 0, so "1.2" equals "1.2.0" and "1.x.5"
            // equals "1.0.5".
            for (int i = 0; i < Math.Min(parts.Length, 3); i++)
            {
                if (int.TryParse(parts[i].Trim(), out int value))
                {
                    // Leading zeros do not matter after parsing, so "1.02" equals "1.2".
                    result[i] = value;
                }
            }

            return result;
        }

        /// <summary>
        /// 检查version1是否大于version2
        /// </summary>
        public static bool IsGreaterThan(string version1, string version2)
        {
            return Compare(version1, version2) > 0;
        }

        /// <summary>
        /// 检查version1是否小于version2
        /// </summary>
        public static bool IsLessThan(string version1, string version2)
        {
            return Compare(version1, version2) < 0;
        }

        /// <summary>
        /// 检查version1是否等于version2
        /// </summary>
        public static bool IsEqual(string version1, string version2)
        {
            return Compare(version1, version2) == 0;
        }
    }
}
