/*
 * Maps a row of the SQLite chat_message table, storing the sender's ChatUser as a JSON string in
 * UserInfo and rebuilding the object on demand. SendTime holds integer Unix time, and properties
 * marked Ignore are computed or transient and never stored.
 */
using System;
using ellavio.Logic.Utility;
using Newtonsoft.Json;
using ellavio.Model.Server;

namespace ellavio.Model.DB
{
    [SQLite.Table("chat_message")]
    public class ChatMessage
    {
        /// <summary>
        /// Holds the ChatUser parsed from UserInfo after first access; once set, later changes to
        /// UserInfo are not reflected.
        /// </summary>
        private ChatUser _cu;

        [SQLite.PrimaryKey, SQLite.Column("id")]
        public int Id { get; set; }

        [SQLite.Indexed, SQLite.Column("source")]
        public int Source { get; set; }

        [SQLite.Indexed, SQLite.Column("target")]
        public int Target { get; set; }

        [SQLite.Indexed, SQLite.Column("messageType")]
        public ChatMessageType MessageType { get; set; }

        [SQLite.Column("content")]
        public string Content { get; set; }

        [SQLite.Column("contentType")]
        public ContentType ContentType { get; set; }

        [SQLite.Indexed, SQLite.Column("sendTime")]
        public int SendTime { get; set; }

        [SQLite.Ignore]
        public DateTime SendDateTime { get { return TimeUtility.FromUnixTime(this.SendTime); } }

        /// <summary>
        /// MaxLength 300 bounds the serialized user JSON.
        /// </summary>
        [SQLite.MaxLength(300), SQLite.Column("userInfo")]
        public string UserInfo { get; set; }

        [SQLite.Ignore]
        public ChatUser User
        {
            get
            {
                // Returns the cached user if any, null when UserInfo is null or empty, otherwise
                // parses the JSON with Json.NET and caches the result.
                if (this._cu != null)
                    return this._cu;
                else if (string.IsNullOrEmpty(this.UserInfo))
                    return null;
                else
                    return this._cu = JsonConvert.DeserializeObject<ChatUser>(this.UserInfo);
            }
        }

        [SQLite.MaxLength(300), SQLite.Column("groupInfo")]
        public string GroupInfo { get; set; }

        [SQLite.Ignore]
        public int MessageCount { get; set; }
    }
}
