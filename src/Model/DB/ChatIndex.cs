/*
 * Maps a chat list entry in the SQLite chat_index table, keyed by a string built from Id and Type,
 * so one Id can have a row per ChatIndexType. SendTime is stored as integer Unix time and read as
 * a DateTime through TimeUtility.
 */
using System;
using ellavio.Logic.Utility;

namespace ellavio.Model.DB
{
    [SQLite.Table("chat_index")]
    public class ChatIndex
    {
        /// <summary>
        /// Caches the composite key once it has been built.
        /// </summary>
        private string _pk;
        [SQLite.PrimaryKey, SQLite.Column("pk")]
        public string PK
        {
            get
            {
                // Built on first read, e.g. Id 42 with Type value 1 gives "42_1"; after that it
                // never changes, so set Id and Type before reading PK.
                if (string.IsNullOrEmpty(this._pk))
                    this._pk = string.Format("{0}_{1}", this.Id, (int)this.Type);

                return this._pk;
            }
            // Assigned values are discarded, so a key loaded from a row is ignored and rebuilt
            // from Id and Type.
            set { }
        }

        [SQLite.Indexed, SQLite.Column("id")]
        public int Id { get; set; }

        [SQLite.Indexed, SQLite.Column("type")]
        public ChatIndexType Type { get; set; }

        [SQLite.MaxLength(255), SQLite.Column("name")]
        public string Name { get; set; }

        [SQLite.Column("content"), SQLite.MaxLength(100)]
        public string Content { get; set; }

        [SQLite.MaxLength(255), SQLite.Column("img")]
        public string Img { get; set; }

        [SQLite.Column("sex")]
        public int Sex { get; set; }

        [SQLite.Column("lastid")]
        public int LastId { get; set; }

        [SQLite.Column("number")]
        public int Number { get; set; }

        [SQLite.Indexed, SQLite.Column("sendTime")]
        public int SendTime { get; set; }

        [SQLite.Ignore]
        public DateTime SendDateTime { get { return TimeUtility.FromUnixTime(this.SendTime); } }

        /// <summary>
        /// Ignore keeps this value out of the table.
        /// </summary>
        [SQLite.Ignore]
        public string IsSelectImg { get; set; }
    }
}
