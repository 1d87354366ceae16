/*
 * Result page bound to the data field of a CreateImageModel; all other behavior comes from the
 * Result base class.
 */
using ellavio.Model.Tool;

namespace ellavio.Pages.tool.material
{
    /// <summary>
    /// 材质书生成结果：图片保存到相册并可查看大图（即 Result 页，BindingContext 为图片地址）
    /// </summary>
    public class MaterialCreatePage : Result
    {
        public MaterialCreatePage(CreateImageModel model)
        {
            BindingContext = model.data;
        }
    }
}
