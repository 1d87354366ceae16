/*
 * Holds a boolean state together with a mess text string.
 */
namespace ellavio.Model.Chat
{
    /// <summary>
    /// 链接状态
    /// </summary>
     public class ConnectModel
    {
         public bool state { get; set; }

         public string mess { get; set; }
    }
}
