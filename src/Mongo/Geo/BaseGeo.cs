/*
 * Plain data shapes: a BSON-keyed record holding a GeoJSON-style point and a distance, and
 * center-plus-maximum-distance options.
 */
using QuasaRio.Aliyun.Mongo.DataAnnotations;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace QuasaRio.Aliyun.Mongo.Geo
{
    public class BaseGeo
    {
        [BsonId]
        public ObjectId Id { get; set; }

        public GEOCoordinates loc { get; set; }

        public double distance { get; set; }
    }

    public class GEOCoordinates
    {

        /// <summary>
        /// Defaults to Point, so callers only need to fill coordinates.
        /// </summary>
        public string type { get; set; } = "Point";

        public double[] coordinates { get; set; }
    }

    public class GeoOption
    {
        public double[] Center { get; set; }

        public int MaxDistance { get; set; }

    }
}
