/*
 * Maps a contact row in the SQLite chat_user table and works out the name to show, preferring a
 * nickname fetched through NewChatClient over the stored Name.
 */
using ellavio.Logic.Chat;

namespace ellavio.Model.DB
{
    [SQLite.Table("chat_user")]
    public class ChatUser
    {
        /// <summary>
        /// Caches the resolved display name; it is not stored and not cleared when Name or the
        /// nickname changes.
        /// </summary>
        private string _nickName;

        [SQLite.PrimaryKey, SQLite.Column("id")]
        public int Id { get; set; }

        [SQLite.Column("name")]
        public string Name { get; set; }

        [SQLite.Column("sex")]
        public int Sex { get; set; }

        [SQLite.Column("img"), SQLite.MaxLength(255)]
        public string Img { get; set; }

        [SQLite.Column("mobile"), SQLite.MaxLength(15)]
        public string Mobile { get; set; }

        [SQLite.Column("company"), SQLite.MaxLength(100)]
        public string Company { get; set; }
        
        [SQLite.Column("companyshort"),SQLite.MaxLength(100)]
        public string Companyshort { get; set; }

        [SQLite.Column("groupnames"),SQLite.MaxLength(200)]
        public string GroupNames { get; set; }

        public string GetNickOrName()
        {

            // A non-empty cached value returns at once, so NewChatClient is asked again only while
            // the result stays empty.
            if (!string.IsNullOrEmpty(this._nickName))
                return this._nickName;

            this._nickName = this.GetNickName();
            // Falls back to Name: with no nickname and Name "abc", "abc" is returned and cached.
            this._nickName = string.IsNullOrEmpty(this._nickName) ? this.Name : this._nickName;
            return this._nickName;
        }

        public string GetNickName()
        {
            // Queries NewChatClient with this Id every call, bypassing the cache.
            return NewChatClient.GetNickName(this.Id);
        }
    
    }
}
