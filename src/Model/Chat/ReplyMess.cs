/*
 * Carries a reply's integer State and Code, its Content and Time strings, and an integer Mid.
 */
namespace ellavio.Model.Chat
{
    /// <summary>
    /// WHOIS回复返回数据结构
    /// </summary>
     public class ReplyMess
    {
         public int State { get; set; }

         public int Code { get; set; }

         public string Content { get; set; }

         public string Time { get; set; }

         public int Mid { get; set; }
    }
}
