/*
 * Encrypts and decrypts configuration text with AES in CBC mode with PKCS7 padding, storing the
 * ciphertext as Base64 so it fits in a text file. Every call uses the same key, hashed once from a
 * fixed string, and the same IV, so Decrypt reverses any Encrypt output without either being
 * stored beside the data. EncryptFile and DecryptFile wrap the string methods with UTF-8 file I/O.
 * IsEncryptedFile tests a file by attempting a full decrypt.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace _ixlato.Core.Managers
{
    /// <summary>
    /// 配置文件加密管理器
    /// </summary>
    public static class ConfigEncryption
    {
        // 加密密钥（固定密钥，用于加密配置文件）
        private static readonly byte[] Key = GetKeyBytes("CONFIG_KEY_PLACEHOLDER");
        
        // 初始化向量（16字节）
        private static readonly byte[] IV = Encoding.UTF8.GetBytes("1234567890123456");
        
        /// <summary>
        /// 获取密钥字节（确保长度为32字节）
        /// </summary>
        private static byte[] GetKeyBytes(string password)
        {
            // SHA-256 always yields 32 bytes, which fixes the AES key at 256 bits whatever the
            // length of the input string.
            using (var sha256 = SHA256.Create())
            {
                return sha256.ComputeHash(Encoding.UTF8.GetBytes(password));
            }
        }
        
        /// <summary>
        /// 加密字符串
        /// </summary>
        public static string Encrypt(string plainText)
        {
            // Null and empty input come back unchanged rather than encrypted, so an empty config
            // stays empty on disk and Decrypt passes it straight back.
            if (string.IsNullOrEmpty(plainText))
                return plainText;
            
            try
            {
                using (var aes = Aes.Create())
                {
                    aes.Key = Key;
                    aes.IV = IV;
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    
                    using (var encryptor = aes.CreateEncryptor())
                    using (var ms = new MemoryStream())
                    {
                        using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                        using (var sw = new StreamWriter(cs, Encoding.UTF8))
                            {
                                sw.Write(plainText);
                            }
                        
                        // ToArray is read only after the writer and CryptoStream are disposed,
                        // because disposing flushes the final padded block; a MemoryStream still
                        // allows ToArray once closed. Reading it inside the using blocks would
                        // drop the last block.
                        return Convert.ToBase64String(ms.ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("加密配置失败", ex);
                // The error is logged here and kept as the inner exception of the one thrown to
                // callers.
                throw new Exception("加密配置失败", ex);
            }
        }
        
        /// <summary>
        /// 解密字符串
        /// </summary>
        public static string Decrypt(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
                return cipherText;
            
            try
            {
                // Text that is not Base64 throws FormatException here. Data that decodes but was
                // not produced with this key and IV typically fails padding removal during
                // ReadToEnd below. Both cases end in the catch.
                var cipherBytes = Convert.FromBase64String(cipherText);
                
                using (var aes = Aes.Create())
                {
                    aes.Key = Key;
                    aes.IV = IV;
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    
                    using (var decryptor = aes.CreateDecryptor())
                    using (var ms = new MemoryStream(cipherBytes))
                    {
                        using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                        using (var sr = new StreamReader(cs, Encoding.UTF8))
                        {
                            return sr.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("解密配置失败", ex);
                throw new Exception("解密配置失败", ex);
            }
        }
        
        /// <summary>
        /// 加密文件内容
        /// </summary>
        public static void EncryptFile(string filePath, string plainText)
        {
            try
            {
                var encryptedText = Encrypt(plainText);
                File.WriteAllText(filePath, encryptedText, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                LogManager.LogError($"加密文件失败: {filePath}", ex);
                // Bare throw keeps the original stack; by this point the error has been logged in
                // Encrypt and is logged again here.
                throw;
            }
        }
        
        /// <summary>
        /// 解密文件内容
        /// </summary>
        public static string DecryptFile(string filePath)
        {
            try
            {
                if (!File.Exists(filePath))
                {
                    // A missing file gives null rather than an exception, so callers must handle
                    // null apart from an empty string.
                    return null;
                }
                
                var encryptedText = File.ReadAllText(filePath, Encoding.UTF8);
                return Decrypt(encryptedText);
            }
            catch (Exception ex)
            {
                LogManager.LogError($"解密文件失败: {filePath}", ex);
                throw;
            }
        }
        
        /// <summary>
        /// 检查文件是否已加密
        /// </summary>
        public static bool IsEncryptedFile(string filePath)
        {
            try
            {
                if (!File.Exists(filePath))
                    return false;
                
                var content = File.ReadAllText(filePath, Encoding.UTF8);
                
                // 尝试解密，如果能解密成功，说明是加密文件
                Decrypt(content);
                // Reaching here only means Decrypt did not throw; an empty file also lands here,
                // because Decrypt returns empty input without checking it.
                return true;
            }
            catch
            {
                // Any failure, including a read error, counts as not encrypted; a failed decrypt
                // has already logged an error inside Decrypt.
                return false;
            }
        }
    }
}
