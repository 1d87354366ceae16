/*
 * Downloads a URL to a local path, and saves an image file to the album. Download outcomes are
 * reported in a FileModel instead of by throwing. An existing file at the target path counts as
 * success without any request, so a path already used is not fetched again.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using System.Net;
using System.Net.Http;
using ellavio.Model.local;

namespace ellavio.Logic.Utility
{
    public class FileDownLoadUtility
    {
        /// <summary>
        /// Http实现下载
        /// </summary>
        public static async Task<FileModel> FileDownLoadAsync(string url, string filepath)
        {
            var model = new FileModel();
            if (File.Exists(filepath))  //存在文件
            {
                model.state = true;
                model.filePath = filepath;
                return model;
            }
            HttpClient cli = new HttpClient(new ModernHttpClient.NativeMessageHandler());
            try
            {
                var resp = await cli.GetAsync(url);
                // Only a 200 response is written to disk. Any other status returns state false
                // with a server-failure message. A thrown exception, such as a network error,
                // returns state false with the network message.
                if (resp.StatusCode == HttpStatusCode.OK)
                {
                    byte[] bytes = await resp.Content.ReadAsByteArrayAsync();
                    File.WriteAllBytes(filepath, bytes);
                    model.state = true;
                    model.filePath = filepath;
                    return model;
                }
                else
                {
                    model.state = false;
                    model.mess = "访问服务器失败";
                    return model;
                }

            }
            catch (Exception)
            {
                model.state = false;
                model.mess = "访问失败请检查网络";
                return model;
            }
        }

        /// <summary>
        /// 图片保存到相册
        /// </summary>
        public static async Task<bool> SaveImageToAlbumAsync(string filepath)
        {
            var model = new FileModel();
            try
            {
                // Runs synchronously despite the async signature; any exception from the save
                // becomes a false result.
                DS.DSHelper.FileHelper.SaveToAlbum(filepath);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
