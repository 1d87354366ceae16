/*
 * Holds a name, a value and a visible flag, all set through the constructor and still writable
 * afterwards.
 */
namespace ellavio.Model.Local
{
    public class Sex
    {
        public Sex(string name,string value,bool visible)
        {
            this.name = name;
            this.value = value;
            this.visible = visible;
        }

        public string name { get; set; }

        public string value { get; set; }

        public bool visible { get; set; }
    }
}
