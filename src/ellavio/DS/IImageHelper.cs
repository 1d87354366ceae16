/*
 * The contract for picking one image as a readable stream. ImageHelperService completes with null
 * when no usable file is picked.
 */
using System.IO;
using System.Threading.Tasks;

namespace ellavio.DS
{
    /// <summary>
    /// 从相册选取图片
    /// </summary>
    public interface IImageHelper
    {
        Task<Stream> GetImageStreamAsync();
    }
}
