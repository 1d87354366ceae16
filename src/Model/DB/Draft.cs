/*
 * Maps a saved draft in the SQLite Draft table, looked up through the indexed id, type and myuid
 * columns.
 */
namespace ellavio.Model.DB
{
    /// <summary>
    /// 消息草稿   type:0 临时聊天 1：单聊 2：群聊
    /// id:草稿对象ID
    /// </summary>
    [SQLite.Table("Draft")]
    public class Draft
    {
        [SQLite.Indexed]
        public int id { get; set; }

        [SQLite.Indexed]
        public int type { get; set; }

        /// <summary>
        /// Draft text is capped at 4000 characters.
        /// </summary>
        [SQLite.MaxLength(4000)]
        public string content { get; set; }

        [SQLite.Indexed]
        public int myuid { get; set; }
    }
}
