/*
 * Holds name, value and title strings plus a boolean ischeck.
 */
namespace ellavio.Model.local
{
    /// <summary>
    /// 位置来源
    /// </summary>
     public class EasyUser
    {
        public string name { get; set; }

        public string value { get; set; }

        public string title { get; set; }

        public bool ischeck { get; set; }
    }
}
