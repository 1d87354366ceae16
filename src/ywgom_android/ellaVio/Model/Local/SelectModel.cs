/*
 * Holds four strings, name, tname, idlist and title, with no behaviour.
 */
namespace ellavio.Model.Local
{
    public class SelectModel
    {
        public string name { get; set; }

        public string tname { get; set; }

        public string idlist { get; set; }

        public string title { get; set; }
       
    }
}
