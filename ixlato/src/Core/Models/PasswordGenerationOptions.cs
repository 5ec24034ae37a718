/*
 * Holds the settings for generating passwords and turns them into a pool of characters, plus plain
 * result classes for a password strength analysis. IsValid checks length, count and that at least
 * one character source is chosen. GetCharacterSet joins the chosen classes and custom characters,
 * then strips the excluded ones. The analysis classes start with empty statistics and an empty
 * suggestion list rather than null.
 */
namespace _ixlato.Core.Models
{
    /// <summary>
    /// 密码生成选项模型
    /// </summary>
    public class PasswordGenerationOptions
    {
        /// <summary>
        /// 密码长度
        /// </summary>
        public int Length { get; set; } = 12;
        
        /// <summary>
        /// 生成数量
        /// </summary>
        public int Count { get; set; } = 1;
        
        /// <summary>
        /// 包含大写字母
        /// </summary>
        public bool IncludeUppercase { get; set; } = true;
        
        /// <summary>
        /// 包含小写字母
        /// </summary>
        public bool IncludeLowercase { get; set; } = true;
        
        /// <summary>
        /// 包含数字
        /// </summary>
        public bool IncludeNumbers { get; set; } = true;
        
        /// <summary>
        /// 包含特殊字符
        /// </summary>
        public bool IncludeSpecialChars { get; set; } = true;
        
        /// <summary>
        /// 自定义字符集
        /// </summary>
        public string CustomChars { get; set; } = string.Empty;
        
        /// <summary>
        /// 排除相似字符（如0和O，1和l）
        /// </summary>
        public bool ExcludeSimilarChars { get; set; } = false;
        
        /// <summary>
        /// 排除容易混淆的字符（如{}[]()）
        /// </summary>
        public bool ExcludeAmbiguousChars { get; set; } = false;
        
        /// <summary>
        /// 确保每种选中的字符类型都至少出现一次
        /// </summary>
        public bool EnsureEachType { get; set; } = true;
        
        /// <summary>
        /// 密码模板类型
        /// </summary>
        public PasswordTemplate Template { get; set; } = PasswordTemplate.Custom;
        
        /// <summary>
        /// 验证选项是否有效
        /// </summary>
        public bool IsValid()
        {
            // Accepted ranges are 1 to 256 characters and 1 to 1000 passwords; the defaults of 12
            // and 1 fall inside them.
            if (Length < 1 || Length > 256)
                return false;
            if (Count < 1 || Count > 1000)
                return false;
            // This checks only that some source is selected, not the pool left after exclusions.
            // For example, CustomChars "0O" alone with ExcludeSimilarChars passes here, yet
            // GetCharacterSet returns an empty string.
            if (!IncludeUppercase && !IncludeLowercase && !IncludeNumbers && !IncludeSpecialChars && string.IsNullOrEmpty(CustomChars))
                return false;
            return true;
        }
        
        /// <summary>
        /// 获取字符集字符串
        /// </summary>
        public string GetCharacterSet()
        {
            // Classes are appended in a fixed order: uppercase, lowercase, digits, specials, then
            // custom characters.
            var chars = string.Empty;
            
            if (IncludeUppercase)
                chars += "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            if (IncludeLowercase)
                chars += "abcdefghijklmnopqrstuvwxyz";
            if (IncludeNumbers)
                chars += "0123456789";
            if (IncludeSpecialChars)
                chars += "!@#$%^&*()_+-=[]{}|;:,.<>?";
            
            // Custom characters are appended as given, so a character already supplied by a
            // selected class appears twice in the result.
            if (!string.IsNullOrEmpty(CustomChars))
                chars += CustomChars;
            
            // Exclusions run after all sources are joined, so they also remove matching custom
            // characters. With every class selected, the digits shrink to 234679 and O, I, S, B,
            // o, l and s are dropped.
            if (ExcludeSimilarChars)
            {
                // 排除相似字符
                chars = chars.Replace("0", "").Replace("O", "").Replace("o", "");
                chars = chars.Replace("1", "").Replace("l", "").Replace("I", "");
                chars = chars.Replace("5", "").Replace("S", "").Replace("s", "");
                chars = chars.Replace("8", "").Replace("B", "");
            }
            
            // Of the built-in specials this removes ( ) [ ] { } | < >, leaving 17 of 26.
            // Backslash, slash, backtick and tilde can only come from CustomChars.
            if (ExcludeAmbiguousChars)
            {
                // 排除容易混淆的字符
                chars = chars.Replace("{", "").Replace("}", "").Replace("[", "").Replace("]", "").Replace("(", "").Replace(")", "");
                chars = chars.Replace("<", "").Replace(">", "").Replace("|", "").Replace("\\", "");
                chars = chars.Replace("/", "").Replace("`", "").Replace("~", "");
            }
            
            return chars;
        }
    }

    /// <summary>
    /// 密码安全分析结果
    /// </summary>
    public class PasswordSecurityAnalysis
    {
        /// <summary>
        /// 密码强度
        /// </summary>
        public PasswordStrength Strength { get; set; }
        
        /// <summary>
        /// 强度分数（0-100）
        /// </summary>
        public int StrengthScore { get; set; }
        
        /// <summary>
        /// 熵值（位）
        /// </summary>
        public double Entropy { get; set; }
        
        /// <summary>
        /// 破解时间估算
        /// </summary>
        public string CrackTimeEstimate { get; set; }
        
        /// <summary>
        /// 是否包含常见模式
        /// </summary>
        public bool ContainsCommonPatterns { get; set; }
        
        /// <summary>
        /// 重复字符数量
        /// </summary>
        public int RepeatedCharCount { get; set; }
        
        /// <summary>
        /// 连续字符数量
        /// </summary>
        public int SequentialCharCount { get; set; }
        
        /// <summary>
        /// 键盘模式数量
        /// </summary>
        public int KeyboardPatternCount { get; set; }
        
        /// <summary>
        /// 字符类型统计
        /// </summary>
        public CharacterTypeStats CharacterStats { get; set; } = new CharacterTypeStats();
        
        /// <summary>
        /// 安全建议
        /// </summary>
        public System.Collections.Generic.List<string> SecuritySuggestions { get; set; } = new System.Collections.Generic.List<string>();
    }

    /// <summary>
    /// 字符类型统计
    /// </summary>
    public class CharacterTypeStats
    {
        /// <summary>
        /// 大写字母数量
        /// </summary>
        public int UppercaseCount { get; set; }
        
        /// <summary>
        /// 小写字母数量
        /// </summary>
        public int LowercaseCount { get; set; }
        
        /// <summary>
        /// 数字数量
        /// </summary>
        public int NumberCount { get; set; }
        
        /// <summary>
        /// 特殊字符数量
        /// </summary>
        public int SpecialCharCount { get; set; }
        
        /// <summary>
        /// 总字符数量
        /// </summary>
        public int TotalCount { get; set; }
        
        /// <summary>
        /// 唯一字符数量
        /// </summary>
        public int UniqueCharCount { get; set; }
    }
}
