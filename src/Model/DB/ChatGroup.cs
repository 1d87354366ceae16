/*
 * Maps a row of the SQLite chat_froup table, keyed by Id, holding a group's name, image, number
 * and IsPush value.
 */
namespace ellavio.Model.DB
{
    [SQLite.Table("chat_froup")]
    public class ChatGroup
    {
        /// <summary>
        /// Id is supplied by the caller, not auto-incremented.
        /// </summary>
        [SQLite.PrimaryKey,  SQLite.Column("id")]
        public int Id { get; set; }

        [SQLite.Column("name"), SQLite.MaxLength(255)]
        public string Name { get; set; }

        [SQLite.Column("img"), SQLite.MaxLength(255)]
        public string Img { get; set; }

        [SQLite.Column("number")]
        public int Number { get; set; }

        [SQLite.Column("ispush")]
        public int IsPush { get; set; }
    }
}
