using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace _ixlato.Core.Models
{
    /// <summary>
    /// 密码生成器（使用加密随机数）
    /// </summary>
    public static class PasswordGenerator
    {
        private static RandomNumberGenerator _random;

        /// <summary>
        /// Created on first use, and created again after Dispose clears it.
        /// </summary>
        private static RandomNumberGenerator Random => _random ?? (_random = RandomNumberGenerator.Create());

        /// <summary>
        /// 按模板创建生成选项
        /// </summary>
        public static PasswordGenerationOptions ApplyTemplate(PasswordTemplate template, int length)
        {
            var options = new PasswordGenerationOptions { Length = length, Template = template };
            // Templates only switch flags off; any template not listed, and any flag not touched,
            // keeps the option defaults. Pin is treated exactly like Numeric.
            switch (template)
            {
                case PasswordTemplate.Numeric:
                case PasswordTemplate.Pin:
                    options.IncludeUppercase = false;
                    options.IncludeLowercase = false;
                    options.IncludeSpecialChars = false;
                    break;
                case PasswordTemplate.Alphabetic:
                    options.IncludeNumbers = false;
                    options.IncludeSpecialChars = false;
                    break;
                case PasswordTemplate.Alphanumeric:
                    options.IncludeSpecialChars = false;
                    break;
                case PasswordTemplate.Passphrase:
                    options.IncludeUppercase = false;
                    options.IncludeNumbers = false;
                    options.IncludeSpecialChars = false;
                    break;
            }
            return options;
        }

        /// <summary>
        /// 生成 options.Count 个长度为 options.Length 的密码
        /// </summary>
        public static List<string> GeneratePasswords(PasswordGenerationOptions options)
        {
            string chars = options.GetCharacterSet();
            // Throws before any loop, so an empty selection never reaches NextIndex with max 0.
            if (string.IsNullOrEmpty(chars))
                throw new InvalidOperationException("可用字符为空，请至少选择一种字符类型");

            // 每种选中的字符类型各自的字符（排除规则相同），用于保证每种类型至少出现一次
            var groups = new List<string>();
            if (options.EnsureEachType)
            {
                // Each probe enables a single type and copies the exclusion flags, so the required
                // characters obey the same exclusions. Unselected types give an empty set and are
                // skipped.
                foreach (var single in new[]
                {
                    new PasswordGenerationOptions { IncludeLowercase = false, IncludeNumbers = false, IncludeSpecialChars = false, IncludeUppercase = options.IncludeUppercase },
                    new PasswordGenerationOptions { IncludeUppercase = false, IncludeNumbers = false, IncludeSpecialChars = false, IncludeLowercase = options.IncludeLowercase },
                    new PasswordGenerationOptions { IncludeUppercase = false, IncludeLowercase = false, IncludeSpecialChars = false, IncludeNumbers = options.IncludeNumbers },
                    new PasswordGenerationOptions { IncludeUppercase = false, IncludeLowercase = false, IncludeNumbers = false, IncludeSpecialChars = options.IncludeSpecialChars },
                })
                {
                    single.ExcludeSimilarChars = options.ExcludeSimilarChars;
                    single.ExcludeAmbiguousChars = options.ExcludeAmbiguousChars;
                    string set = single.GetCharacterSet();
                    if (set.Length > 0)
                        groups.Add(set);
                }
            }

            var passwords = new List<string>();
            for (int n = 0; n < options.Count; n++)
            {
                var password = new List<char>();
                // When Length is smaller than the number of groups, only the first types (upper,
                // lower, digits, special, in that order) are guaranteed. For example, length 2
                // with all four types guarantees only upper and lower. Length 0 gives "".
                foreach (var set in groups.Take(options.Length))
                    password.Add(set[NextIndex(set.Length)]);
                while (password.Count < options.Length)
                    password.Add(chars[NextIndex(chars.Length)]);

                // 打乱顺序，使必选字符不总在开头
                for (int i = password.Count - 1; i > 0; i--)
                {
                    int j = NextIndex(i + 1);
                    (password[i], password[j]) = (password[j], password[i]);
                }
                passwords.Add(new string(password.ToArray()));
            }
            return passwords;
        }

        /// <summary>
        /// 释放随机数生成器（之后再次生成时重新创建）
        /// </summary>
        public static void Dispose()
        {
            // Cleared so the Random property builds a new generator next time instead of using a
            // disposed one.
            _random?.Dispose();
            _random = null;
        }

        /// <summary>
        /// 0 到 max-1 之间均匀分布的随机数
        /// </summary>
        private static int NextIndex(int max)
        {
            var bytes = new byte[4];
            // Rejection sampling. Limit is the largest multiple of max not above uint.MaxValue,
            // and values at or above it are redrawn so the modulo is unbiased. For max 10, limit
            // is 4294967290, and the 6 values from there up are rejected. max must be greater than
            // 0.
            uint limit = uint.MaxValue - uint.MaxValue % (uint)max;
            uint value;
            do
            {
                Random.GetBytes(bytes);
                value = BitConverter.ToUInt32(bytes, 0);
            } while (value >= limit);
            return (int)(value % (uint)max);
        }
    }
}
