/*
 * Pairs smailImage and bigImage strings with integer mid and position values.
 */
namespace ellavio.Model.Local
{
    public class ImageModel
    {
        public string smailImage { get; set; }

        public string bigImage { get; set; }

        public int mid { get; set; }

        public int position { get; set; }
    }
}
