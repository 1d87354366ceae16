namespace ellavio.Model.Tool
{
    /// <summary>
    /// 理重返回
    /// </summary>
    public class LizhongValsLoad : BaseListResult<LizhongVals>
    {
    }
}
