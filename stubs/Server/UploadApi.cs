// Replacement for the app's servers (stubs/Server): uploads and the files they are served back as.
using System.Text.RegularExpressions;

namespace EllavioServer;

// http://api.example/v1/image/ImgUpload/ (headers tokenid, uid, ziname): the app's file upload (chat images
// and voice, post images, avatars). The part named "file" is kept under <datadir>/files and served back by
// its URL (Images.File). data: "small,big" for a picture (one stored file, both URLs), else the file's URL.
public static class UploadApi
{
    static readonly string[] Pictures = { ".jpg", ".jpeg", ".png", ".gif", ".bmp" };

    public static void Register() => Router.AddRaw(Router.Image, "image/ImgUpload", ImgUpload);

    static async Task ImgUpload(Call c)
    {
        User u;
        lock (c.Store.Sync) u = c.Caller();
        if (u == null)
        {
            await R.Write(c.Http, R.Fail(R.NotLoggedIn));
            return;
        }
        var file = c.Http.Request.HasFormContentType ? (await c.Http.Request.ReadFormAsync()).Files.GetFile("file") : null;
        if (file == null || file.Length == 0)
        {
            await R.Write(c.Http, R.Fail("文件上传失败"));
            return;
        }
        var ext = Path.GetExtension(file.FileName).ToLowerInvariant();
        var name = Regex.Replace(c.Header("ziname"), "[^A-Za-z0-9_]", "") + "_" + u.Id + "_" + Guid.NewGuid().ToString("N")[..12] + ext;
        var dir = Path.Combine(c.Store.DataDir, "files");
        Directory.CreateDirectory(dir);
        await using (var fs = File.Create(Path.Combine(dir, name))) await file.CopyToAsync(fs);
        var url = Images.Url(name);
        var data = Pictures.Contains(ext) ? url + "," + url : url;
        MyApi.Avatar(c, u, data);
        await R.Write(c.Http, R.Ok(data));
    }
}
