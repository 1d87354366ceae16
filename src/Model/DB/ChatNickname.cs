/*
 * Maps a SQLite chat_nickname row holding one custom nickname per target user id.
 */
namespace ellavio.Model.DB
{
    [SQLite.Table("chat_nickname")]
    public class ChatNickname
    {
        [SQLite.PrimaryKey, SQLite.Column("targetUid")]
        public int TargetUid { get; set; }

        [SQLite.Column("nickName"), SQLite.MaxLength(255)]
        public string NickName { get; set; }
    }
}
