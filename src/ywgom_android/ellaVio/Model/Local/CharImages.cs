/*
 * Groups a list of ImageModel entries with an index, a page string, a type, a uid and an ischat
 * flag.
 */
using System.Collections.Generic;

namespace ellavio.Model.Local
{
    public class CharImages
    {
        public int index { get; set; }

        public List<ImageModel> imagelist { get; set; }

        public string page { get; set; }

        public int type { get; set; }

        public int uid { get; set; }

        public bool ischat { get; set; }
    }
}
