/*
 * Send outcomes whose explicit values match the numeric Code the server returns. Because the
 * numbers are written out, reordering or adding members doesn't change how an existing code maps.
 * 1 means success and 0 means a general failure.
 */
namespace ellavio.Logic.Chat
{
    /// <summary>
    /// 发送结果(服务器返回的Code)
    /// </summary>
    public enum SendResult
    {
        SendFail = 0,
        SendSuccess = 1,
        NetworkUnavailable = 2,
        LoginOut = 3,
        NotLogin = 4,
        GroupGAGUser = 5,
        FriendsDontReceiveYourMessages = 6,
        UpperLimit = 7,
        UserDisable = 8,
        UserNotInGroup = 9,
        GroupNotFound = 10,
        UserRemoved = 11
    }
}
