/*
 * Plain container for a coordinate pair and the province and city resolved for it.
 */
namespace ellavio.Model
{
    /// <summary>
    /// 定位及逆地址信息
    /// </summary>
    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Province { get; set; }
        public string City { get; set; }
    }
}
