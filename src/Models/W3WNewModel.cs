/*
 * Nested classes make up one response shape with W3WNewModel at the root: bounds made of northeast
 * and southwest corners, a geometry point, a crs with properties, text fields and a Status.
 * Northeast, Southwest and Geometry each hold lat and lng as doubles, but they are separate types,
 * so moving a point between them means copying field by field.
 */
namespace PrisaNex.Model
{
    public class Bounds
    {
        public Northeast northeast { get; set; }
        public Southwest southwest { get; set; }
    }

    public class Crs
    {
        public Properties properties { get; set; }
        public string type { get; set; }
    }

    public class Geometry
    {
        public double lat { get; set; }
        public double lng { get; set; }
    }

    public class Northeast
    {
        public double lat { get; set; }
        public double lng { get; set; }
    }

    public class Properties
    {
        public string href { get; set; }
        public string type { get; set; }
    }

    public class W3WNewModel
    {
        public Bounds bounds { get; set; }
        public Crs crs { get; set; }
        public Geometry geometry { get; set; }
        public string language { get; set; }
        public string map { get; set; }
        public Status status { get; set; }
        public string thanks { get; set; }
        public string words { get; set; }
    }

    public class Southwest
    {
        public double lat { get; set; }
        public double lng { get; set; }
    }

    /// <summary>
    /// Pairs a numeric status code with a reason text.
    /// </summary>
    public class Status
    {
        public string reason { get; set; }
        public int status { get; set; }
    }
}
