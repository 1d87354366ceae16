namespace ellavio.Logic.Converter
{
    /// <summary>
    /// 资讯图片地址转图片(与聊天图片相同: 取第一张, 补全地址)
    /// </summary>
    class ImageUrlConverter : ChatImageConverter
    {
    }
}
