/*
 * Scores a password from 0 to 100, maps the score to a strength level, estimates crack time from
 * entropy, and builds a list of suggestions. AnalyzePassword is the only public entry point. It
 * fills one PasswordSecurityAnalysis object by calling private helpers in a fixed order, because
 * scoring reads the character counts, pattern counts and common-pattern flag that earlier steps
 * write. Entropy and crack time depend only on the length and on which character classes appear,
 * while the score adds and subtracts fixed bonuses and penalties. The only shared state is two
 * static read-only tables: a case-insensitive set of common passwords and a list of lowercase
 * keyboard runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace _ixlato.Core.Models
{
    /// <summary>
    /// 密码安全性分析器
    /// </summary>
    public static class PasswordSecurityAnalyzer
    {
        // 常见弱密码列表
        private static readonly HashSet<string> CommonWeakPasswords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "password", "123456", "123456789", "qwerty", "abc123", "password123",
            "admin", "letmein", "welcome", "monkey", "1234567890", "password1",
            "qwerty123", "dragon", "master", "hello", "freedom", "whatever",
            "qazwsx", "trustno1", "654321", "jordan23", "harley", "password1",
            "1234", "robert", "matthew", "jordan", "asshole", "daniel",
            "andrew", "charles", "michael", "jennifer", "joshua", "superman",
            "qwertyuiop", "asdfghjkl", "zxcvbnm", "1q2w3e4r", "1qaz2wsx"
        };

        // 键盘模式列表
        private static readonly string[] KeyboardPatterns = new[]
        {
            "qwerty", "asdfgh", "zxcvbn", "qwertyuiop", "asdfghjkl", "zxcvbnm",
            "123456", "654321", "qazwsx", "wsxedc", "rfvtgb", "yhnujm",
            "qwertyuiopasdfghjklzxcvbnm", "abcdefghijklmnopqrstuvwxyz"
        };

        /// <summary>
        /// 分析密码安全性
        /// </summary>
        public static PasswordSecurityAnalysis AnalyzePassword(string password)
        {
            // Null and empty inputs return here before any helper runs, so the helpers can assume
            // at least one character.
            if (string.IsNullOrEmpty(password))
            {
                return new PasswordSecurityAnalysis
                {
                    Strength = PasswordStrength.VeryWeak,
                    StrengthScore = 0,
                    Entropy = 0,
                    CrackTimeEstimate = "立即",
                    SecuritySuggestions = new List<string> { "密码不能为空" }
                };
            }

            // The helpers call Add on SecuritySuggestions and write into CharacterStats, so both
            // must already exist on a freshly constructed analysis object.
            var analysis = new PasswordSecurityAnalysis();

            // 分析字符类型
            AnalyzeCharacterTypes(password, analysis);

            // 计算信息熵
            analysis.Entropy = CalculateEntropy(password);

            // 检查常见模式
            CheckCommonPatterns(password, analysis);

            // 计算强度分数
            analysis.StrengthScore = CalculateStrengthScore(password, analysis);

            // 确定强度等级
            analysis.Strength = DetermineStrength(analysis.StrengthScore);

            // 估算破解时间
            analysis.CrackTimeEstimate = EstimateCrackTime(analysis.Entropy);

            // 生成安全建议
            GenerateSecuritySuggestions(password, analysis);

            return analysis;
        }

        /// <summary>
        /// 分析字符类型
        /// </summary>
        private static void AnalyzeCharacterTypes(string password, PasswordSecurityAnalysis analysis)
        {
            // Each character falls into exactly one bucket, so the four counts always add up to
            // TotalCount.
            var stats = analysis.CharacterStats;
            stats.TotalCount = password.Length;
            // Distinct compares exact char values, so 'A' and 'a' count as two unique characters.
            stats.UniqueCharCount = password.Distinct().Count();

            foreach (char c in password)
            {
                if (char.IsUpper(c))
                    stats.UppercaseCount++;
                else if (char.IsLower(c))
                    stats.LowercaseCount++;
                else if (char.IsDigit(c))
                    stats.NumberCount++;
                else
                    stats.SpecialCharCount++;
            }

            // 检查重复字符
            var charGroups = password.GroupBy(c => c);
            // Counts distinct characters that occur more than once, not total repeats. For
            // example, "aabbb" gives 2.
            analysis.RepeatedCharCount = charGroups.Count(g => g.Count() > 1);

            // 检查连续字符
            analysis.SequentialCharCount = CountSequentialChars(password);

            // 检查键盘模式
            analysis.KeyboardPatternCount = CountKeyboardPatterns(password);
        }

        /// <summary>
        /// 计算信息熵
        /// </summary>
        private static double CalculateEntropy(string password)
        {
            // 字符集大小估算
            int charsetSize = 0;
            
            bool hasLower = password.Any(char.IsLower);
            bool hasUpper = password.Any(char.IsUpper);
            bool hasDigit = password.Any(char.IsDigit);
            // As in the counting loop, anything that is not upper, lower or a digit (CJK letters
            // included) counts as special, so the charset is never 0 for a non-empty password.
            bool hasSpecial = password.Any(c => !char.IsUpper(c) && !char.IsLower(c) && !char.IsDigit(c));

            // Example: "Abc123!" has all four classes, so the charset is 26+26+10+32 = 94, and 7 ×
            // log2(94) ≈ 45.9 bits, which EstimateCrackTime maps to "几天".
            if (hasLower) charsetSize += 26;
            if (hasUpper) charsetSize += 26;
            if (hasDigit) charsetSize += 10;
            if (hasSpecial) charsetSize += 32; // 估算特殊字符数量

            // 信息熵公式 Entropy = log2(字符集大小^密码长度) = 密码长度 × log2(字符集大小)，长密码也不会溢出
            return password.Length * Math.Log(charsetSize, 2);
        }

        /// <summary>
        /// 检查常见模式
        /// </summary>
        private static void CheckCommonPatterns(string password, PasswordSecurityAnalysis analysis)
        {
            // 检查是否为常见弱密码
            if (CommonWeakPasswords.Contains(password))
            {
                // The common-password set ignores case, so "PASSWORD" also matches here.
                analysis.ContainsCommonPatterns = true;
                analysis.SecuritySuggestions.Add("密码过于常见，请使用更复杂的密码");
            }

            // 检查是否为简单模式
            if (IsSimplePattern(password))
            {
                // A password can match both checks and then gets both suggestions, but the score
                // penalty is applied only once because it reads this single flag.
                analysis.ContainsCommonPatterns = true;
                analysis.SecuritySuggestions.Add("密码包含简单模式，建议增加复杂性");
            }
        }

        /// <summary>
        /// 计算强度分数
        /// </summary>
        private static int CalculateStrengthScore(string password, PasswordSecurityAnalysis analysis)
        {
            // Worked example "Abc123!": the four classes give 40, 7 unique characters ≥ 5.6 gives
            // +15, and no repeats gives +10, for 65. The sequence "123" blocks the no-sequence
            // bonus, and the length penalty of −30 leaves 35, which is Weak.
            int score = 0;
            var stats = analysis.CharacterStats;

            // 长度评分
            if (password.Length >= 8) score += 5;
            // Length bonuses stack, so 16 or more characters earn 5+10+10 = 25.
            if (password.Length >= 12) score += 10;
            if (password.Length >= 16) score += 10;

            // 字符类型评分
            if (stats.UppercaseCount > 0) score += 10;
            if (stats.LowercaseCount > 0) score += 10;
            if (stats.NumberCount > 0) score += 10;
            if (stats.SpecialCharCount > 0) score += 10;

            // 多样性评分
            if (stats.UniqueCharCount >= password.Length * 0.8) score += 15;

            // 安全性扣分
            if (analysis.RepeatedCharCount == 0) score += 10;  // 没有重复字符
            if (analysis.SequentialCharCount == 0) score += 10; // 没有连续字符
            if (analysis.ContainsCommonPatterns) score -= 20;   // 包含常见模式
            if (analysis.KeyboardPatternCount > 0) score -= 15; // 包含键盘模式

            // 最小长度要求
            if (password.Length < 8) score -= 30;  // 短密码直接低分

            // The largest possible raw total is exactly 100 and the smallest is −65. The clamp
            // only matters at the low end, where it lifts negative scores to 0.
            return Math.Max(0, Math.Min(100, score));
        }

        /// <summary>
        /// 确定强度等级
        /// </summary>
        private static PasswordStrength DetermineStrength(int score)
        {
            // Bands are 20 points wide, with the lower bound included: 20 is Weak, 40 is Medium,
            // 60 is Strong and 80 is VeryStrong.
            if (score < 20) return PasswordStrength.VeryWeak;
            if (score < 40) return PasswordStrength.Weak;
            if (score < 60) return PasswordStrength.Medium;
            if (score < 80) return PasswordStrength.Strong;
            return PasswordStrength.VeryStrong;
        }

        /// <summary>
        /// 估算破解时间
        /// </summary>
        private static string EstimateCrackTime(double entropy)
        {
            // 基于熵值估算破解时间
            if (entropy < 20) return "几秒钟";
            // Thresholds step every 10 bits of entropy. Anything at 80 bits or above falls through
            // to the last label.
            if (entropy < 30) return "几分钟";
            if (entropy < 40) return "几小时";
            if (entropy < 50) return "几天";
            if (entropy < 60) return "几个月";
            if (entropy < 70) return "几年";
            if (entropy < 80) return "几十年";
            return "数百年";                        // 极高熵值
        }

        /// <summary>
        /// 生成安全建议
        /// </summary>
        private static void GenerateSecuritySuggestions(string password, PasswordSecurityAnalysis analysis)
        {
            // This list may already hold suggestions from CheckCommonPatterns, so the "good"
            // message at the end appears only when neither step added anything.
            var suggestions = analysis.SecuritySuggestions;
            var stats = analysis.CharacterStats;

            // 长度建议
            if (password.Length < 8)
                suggestions.Add("建议密码长度至少8位");
            else if (password.Length < 12)
                suggestions.Add("建议密码长度至少12位以提高安全性");

            // 字符类型建议
            if (stats.UppercaseCount == 0)
                suggestions.Add("建议包含大写字母");
            // These checks are independent, so a password with a single class can get three of
            // these suggestions.
            if (stats.LowercaseCount == 0)
                suggestions.Add("建议包含小写字母");
            if (stats.NumberCount == 0)
                suggestions.Add("建议包含数字");
            if (stats.SpecialCharCount == 0)
                suggestions.Add("建议包含特殊字符");

            // 模式建议
            if (analysis.RepeatedCharCount > 0)
                suggestions.Add("避免使用重复字符");
            if (analysis.SequentialCharCount > 0)
                suggestions.Add("避免使用连续字符");
            if (analysis.KeyboardPatternCount > 0)
                suggestions.Add("避免使用键盘模式");

            // 多样性建议
            if (stats.UniqueCharCount < password.Length * 0.6)
                suggestions.Add("增加字符多样性");

            // 如果没有建议，说明密码很好
            if (suggestions.Count == 0)
                suggestions.Add("密码安全性良好");
        }

        /// <summary>
        /// 检查简单模式
        /// </summary>
        private static bool IsSimplePattern(string password)
        {
            // 检查是否全是数字或全是字母
            if (password.All(char.IsDigit) || password.All(char.IsLetter))
                return true;

            // 检查是否是重复模式
            if (password.Length > 2)
            {
                // The first two characters are repeated Length/2 times and compared as a prefix.
                // For example, "abab9" builds "abab" from 2 copies and matches, while "ab12"
                // builds "abab" and does not.
                var pattern = password.Substring(0, 2);
                var repeated = string.Join("", Enumerable.Repeat(pattern, password.Length / 2));
                if (password.StartsWith(repeated))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// 统计连续字符数量
        /// </summary>
        private static int CountSequentialChars(string password)
        {
            int count = 0;
            // Slides a three-character window over the string, so inputs shorter than 3 give 0.
            // Windows overlap: "1234" counts both "123" and "234", giving 2.
            for (int i = 0; i < password.Length - 2; i++)
            {
                if (IsSequential(password[i], password[i + 1], password[i + 2]))
                    count++;
            }
            return count;
        }

        /// <summary>
        /// 检查三个字符是否连续
        /// </summary>
        private static bool IsSequential(char a, char b, char c)
        {
            // Compares raw char codes, so both ascending runs like "xyz" and descending runs like
            // "321" count.
            return (b == a + 1 && c == b + 1) || (b == a - 1 && c == b - 1);
        }

        /// <summary>
        /// 统计键盘模式数量
        /// </summary>
        private static int CountKeyboardPatterns(string password)
        {
            int count = 0;
            // The lowercased copy matches the all-lowercase pattern table. Each pattern counts at
            // most once, but nested patterns add up: "qwertyuiop" matches both "qwerty" and
            // "qwertyuiop" for a count of 2.
            string lowerPassword = password.ToLower();

            foreach (var pattern in KeyboardPatterns)
            {
                if (lowerPassword.Contains(pattern))
                    count++;
            }

            return count;
        }
    }
}
