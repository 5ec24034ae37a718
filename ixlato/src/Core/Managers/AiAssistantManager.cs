/*
 * Builds one process-wide AI assistant configuration in code on first request and answers queries
 * about it. GetConfig lazily creates it under a lock via CreateHardcodedConfig, which passes each
 * model string through Encrypt and then Decrypt. Both XOR UTF-8 bytes with a key that GetKey
 * assembles from three byte arrays plus two bytes of the machine name's hash. GetModelsByType and
 * ValidateConfig both read that shared instance, so either one creates it if nothing has yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using _ixlato.Core.Models;

namespace _ixlato.Core.Managers
{
    /// <summary>
    /// AI助手管理器
    /// </summary>
    public class AiAssistantManager
    {
        /// <summary>
        /// Null until the first GetConfig call; after that it is the one instance every caller
        /// receives and shares.
        /// </summary>
        private static AiAssistantConfig _config;
        private static readonly object _lockObject = new object();

        /// <summary>
        /// 加密密钥组件（不同位置存储，增加破解难度）
        /// </summary>
        private static readonly byte[] _k1 = { 0x00, 0x00, 0x00 };
        private static readonly byte[] _k2 = { 0x00, 0x00, 0x00, 0x00 };
        private static readonly byte[] _k3 = { 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// 获取配置（使用硬编码配置，不依赖XML文件）
        /// </summary>
        public static AiAssistantConfig GetConfig()
        {
            // The lock ensures that concurrent first calls build the config only once.
            lock (_lockObject)
            {
                if (_config == null)
                {
                    _config = CreateHardcodedConfig();
                }
                return _config;
            }
        }

        /// <summary>
        /// 创建硬编码配置（不依赖XML文件，不可被覆盖）
        /// </summary>
        private static AiAssistantConfig CreateHardcodedConfig()
        {
            // IsEnabled below tests the raw key string, not the decrypted ApiKey, so
            // ValidateConfig checks the decrypted value separately.
            var config = new AiAssistantConfig();

            // API配置（加密后再解密使用）
            string encryptedKey = "YOUR_API_KEY";
            string encryptedModel = "grok-4.1-all";
            // Used only when the AiApiBaseUrl setting is null or empty, because the is-string
            // pattern fails on null.
            string encryptedBaseUrl = "https://geekai.co/api/v1";

            // Grok 4.1 模型配置
            config.ModelConfigs.Add(new AiModelConfig
            {
                DisplayName = "Grok 4.1",
                ModelType = AiModelType.Chat,
                // AppSettings/AiApiBaseUrl不为空时使用它（例如指向本机的接口）
                ApiBaseUrl = Configuration.AppConfig.Instance.GetString("AppSettings", "AiApiBaseUrl", "") is string baseUrl && baseUrl.Length > 0
                    ? baseUrl : Decrypt(Encrypt(encryptedBaseUrl)),
                ApiKey = Decrypt(Encrypt(encryptedKey)),
                ModelName = Decrypt(Encrypt(encryptedModel)),
                MaxTokens = 2048,
                Temperature = 0.7,
                IsEnabled = !string.IsNullOrWhiteSpace(encryptedKey)
            });

            return config;
        }

        /// <summary>
        /// 动态加密
        /// </summary>
        private static string Encrypt(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            try
            {
                byte[] key = GetKey();
                byte[] inputBytes = Encoding.UTF8.GetBytes(input);
                byte[] encrypted = new byte[inputBytes.Length];

                for (int i = 0; i < inputBytes.Length; i++)
                {
                    // The key is 13 bytes (3 + 4 + 4 from the arrays plus 2 hash bytes), so input
                    // byte 14 reuses key[1].
                    encrypted[i] = (byte)(inputBytes[i] ^ key[i % key.Length]);
                }

                // Base64 turns the XORed bytes, which may not be valid UTF-8, into text.
                return Convert.ToBase64String(encrypted);
            }
            catch
            {
                // On any exception the plaintext is returned unchanged.
                return input;
            }
        }

        /// <summary>
        /// 动态解密
        /// </summary>
        private static string Decrypt(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            try
            {
                byte[] key = GetKey();
                // Non-Base64 input throws here, and the catch then returns the input as it is.
                byte[] inputBytes = Convert.FromBase64String(input);
                byte[] decrypted = new byte[inputBytes.Length];

                for (int i = 0; i < inputBytes.Length; i++)
                {
                    // XOR is its own inverse, so with the key Encrypt used this restores the
                    // original bytes.
                    decrypted[i] = (byte)(inputBytes[i] ^ key[i % key.Length]);
                }

                return Encoding.UTF8.GetString(decrypted);
            }
            catch
            {
                return input;
            }
        }

        /// <summary>
        /// 动态组合密钥（从多个位置拼接，增加破解难度）
        /// </summary>
        private static byte[] GetKey()
        {
            List<byte> keyBytes = new List<byte>();
            
            // 从不同位置组装密钥
            keyBytes.AddRange(_k1);
            keyBytes.AddRange(_k2);
            keyBytes.AddRange(_k3);
            
            // 添加一些动态数据增加复杂度
            int hash = Environment.MachineName.GetHashCode();
            // Example: a hash of 0x12345678 appends 0x78 and then 0x56. Only the low two bytes are
            // used.
            keyBytes.Add((byte)(hash & 0xFF));
            keyBytes.Add((byte)((hash >> 8) & 0xFF));
            
            return keyBytes.ToArray();
        }

        /// <summary>
        /// 根据模型类型获取可用模型列表
        /// </summary>
        public static List<AiModelConfig> GetModelsByType(AiModelType modelType)
        {
            // 使用硬编码配置
            var config = GetConfig();
            // Disabled entries are filtered out. The list is new on each call, but its entries are
            // the shared config objects.
            return config.ModelConfigs.Where(c => c.ModelType == modelType && c.IsEnabled).ToList();
        }

        /// <summary>
        /// 验证配置是否完整
        /// </summary>
        public static bool ValidateConfig()
        {
            // 使用硬编码配置
            var config = GetConfig();
            // True if at least one enabled model has a non-blank decrypted key and model name. An
            // empty model list gives false.
            return config.ModelConfigs.Any(c => 
                c.IsEnabled && 
                !string.IsNullOrWhiteSpace(c.ApiKey) && 
                !string.IsNullOrWhiteSpace(c.ModelName));
        }
    }
}
