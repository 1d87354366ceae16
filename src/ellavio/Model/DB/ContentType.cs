/*
 * Message content kinds: revoke is 0, and text, image, audio and video run from 1 to 4.
 */
namespace ellavio.Model.DB
{
    /// <summary>
    /// 消息内容类型(大于0的计入未读)
    /// </summary>
    public enum ContentType
    {
        Chat_Revoke = 0,
        Chat_Text = 1,
        Chat_Image = 2,
        Chat_Audio = 3,
        Chat_Video = 4
    }
}
