using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;
using _ixlato.Core.Models;

namespace _ixlato.Core.Managers
{
    /// <summary>
    /// 下载管理器：下载软件包并解压到安装目录
    /// </summary>
    public class DownloadManager
    {
        private static readonly HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromMinutes(10) };

        /// <summary>
        /// 下载进度（0-100）
        /// </summary>
        public event EventHandler<DownloadProgressEventArgs> DownloadProgressChanged;

        /// <summary>
        /// 下载压缩包并解压到目标目录。失败时抛出异常，不留下目标目录。
        /// 全程不回到调用方的同步上下文，调用方可以同步等待。
        /// </summary>
        public async Task DownloadAndExtractAsync(string url, string destinationDirectory)
        {
            string tempFile = Path.GetTempFileName();
            try
            {
                using (var response = await _httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    long total = response.Content.Headers.ContentLength ?? -1;
                    using (var input = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    using (var output = File.Create(tempFile))
                    {
                        var buffer = new byte[81920];
                        long received = 0;
                        int read, lastPercent = -1;
                        while ((read = await input.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                        {
                            output.Write(buffer, 0, read);
                            received += read;
                            var args = new DownloadProgressEventArgs(received, total);
                            if (args.ProgressPercentage != lastPercent)
                            {
                                lastPercent = args.ProgressPercentage;
                                DownloadProgressChanged?.Invoke(this, args);
                            }
                        }
                    }
                }

                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(destinationDirectory)));
                    ZipFile.ExtractToDirectory(tempFile, destinationDirectory);
                }
                catch
                {
                    // 解压失败时删除不完整的目录，否则会被当作已安装
                    DeleteDirectory(destinationDirectory);
                    throw;
                }
            }
            finally
            {
                File.Delete(tempFile);
            }
        }

        /// <summary>
        /// 删除目录及其内容（目录不存在时什么也不做）
        /// </summary>
        public static void DeleteDirectory(string path)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }
    }
}
