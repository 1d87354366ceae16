using System;
using System.Threading.Tasks;
using ellavio.Model.local;
using System.IO;
using System.Net.Http;
using Newtonsoft.Json.Linq;
#if __ANDROID__
using Xamarin.Android.Net;
#endif
using ModernHttpClient;


namespace ellavio.Logic.Utility
{
    public class FileUpLoadUtility
    {
        /// <summary>
        /// 文件物理路径上传
        /// </summary>
        public async static Task<FileModel> FileUpLoad(string path,string name)
        {
            FileStream fStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            byte[] bytes = new byte[fStream.Length];
            fStream.Read(bytes, 0, bytes.Length);
            fStream.Close();
            if (bytes.Length > 1000000)  //大于1MB进行压缩
            {
                bytes = await ImageUtility.ResizeImage(bytes, 480, 800);
            }
            MemoryStream ms = new MemoryStream(bytes);
            string filename = path.Substring(path.LastIndexOf('/') + 1);
            return await StreamFileUpLoadAsync(ms, name, filename);
        }

        public async static Task<FileModel> StreamFileUpLoadAsync(Stream stream,string name, string filename)
        {
            FileModel model = new FileModel();
            try
            {
                HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler()) { Timeout = new TimeSpan(0, 0, 5) };
                client.DefaultRequestHeaders.Add("tokenid", ChatCache.user.tokenid);
                client.DefaultRequestHeaders.Add("uid", ChatCache.user.id.ToString());
                client.DefaultRequestHeaders.Add("ziname", name);
                StreamContent content = new StreamContent(stream);
                MultipartFormDataContent multiContent = new MultipartFormDataContent();
                content.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("form-data")
                {
                    FileName = filename,
                    Name = "file"
                };
                content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
                multiContent.Add(content);
                HttpResponseMessage response = await client.PostAsync("http://api.example/v1/image/ImgUpload/", multiContent);

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string html = await response.Content.ReadAsStringAsync();
                    if (string.IsNullOrEmpty(html))
                    {
                        model.state = false;
                        model.mess = "文件上传失败";
                        stream.Close();
                        return model;
                    }
                    JObject o = JObject.Parse(html);
                    model.state = o["status"].Value<int>() == 1 ? true : false;
                    if (model.state)
                    {
                        model.filePath = o["data"].Value<string>();
                    }
                    else
                    {
                        model.mess = o["error"].Value<string>();
                    }
                    stream.Close();  
                    return model;
                }
                else
                {
                    stream.Close();
                    model.state = false;
                    model.mess = "访问服务器失败";
                    return model;
                }

            }
            catch (Exception)
            {
                stream.Close();
                model.state = false;
                model.mess = "网络连接出错";
                return model;
            }
        }
    }
}
