// Local stand-in for a MongoDB server: the filter matcher, updates and aggregation stages that the
// library's calls need. Filters: equality, $eq, $ne, $gt, $gte, $lt, $lte, $in, $and, $or and
// regular expressions. Updates: $set, $inc or a whole replacement. Stages: $geoNear, $match,
// $group ($sum), $sort, $skip, $limit and $project.
using System.Text.RegularExpressions;
using MongoDB.Bson;

namespace MongoServer
{
    public static class Query
    {
        private const double EarthRadiusMetres = 6378100;

        public static BsonValue Get(BsonDocument document, string path)
        {
            BsonValue value = document;
            foreach (string part in path.Split('.'))
            {
                if (value is not BsonDocument d || !d.TryGetValue(part, out value)) return null;
            }
            return value;
        }

        private static void Set(BsonDocument document, string path, BsonValue value)
        {
            string[] parts = path.Split('.');
            for (int i = 0; i < parts.Length - 1; i++)
            {
                if (!document.TryGetValue(parts[i], out var child) || child is not BsonDocument)
                {
                    document[parts[i]] = child = new BsonDocument();
                }
                document = child.AsBsonDocument;
            }
            document[parts[^1]] = value;
        }

        private static bool Comparable(BsonValue a, BsonValue b) => a != null && (a.IsNumeric && b.IsNumeric || a.BsonType == b.BsonType);

        private static bool Equal(BsonValue value, BsonValue expected)
        {
            if (expected is BsonRegularExpression regex) return value is BsonString s && regex.ToRegex().IsMatch(s.Value);
            if (value is BsonArray array && expected is not BsonArray) return array.Any(item => Equal(item, expected));
            return (value ?? BsonNull.Value).CompareTo(expected) == 0;
        }

        public static bool Matches(BsonDocument document, BsonDocument filter)
        {
            foreach (var element in filter)
            {
                bool matches = element.Name switch
                {
                    "$and" => element.Value.AsBsonArray.All(f => Matches(document, f.AsBsonDocument)),
                    "$or" => element.Value.AsBsonArray.Any(f => Matches(document, f.AsBsonDocument)),
                    _ => Condition(Get(document, element.Name), element.Value),
                };
                if (!matches) return false;
            }
            return true;
        }

        private static bool Condition(BsonValue value, BsonValue condition)
        {
            if (condition is not BsonDocument operators || operators.ElementCount == 0 || !operators.GetElement(0).Name.StartsWith('$'))
            {
                return Equal(value, condition);
            }
            foreach (var op in operators)
            {
                // Operators other than those listed, such as $exists, $nin or $elemMatch, throw
                // here and reach the client as BadValue, though the real server supports them.
                bool matches = op.Name switch
                {
                    "$eq" => Equal(value, op.Value),
                    "$ne" => !Equal(value, op.Value),
                    "$gt" => Comparable(value, op.Value) && value.CompareTo(op.Value) > 0,
                    "$gte" => Comparable(value, op.Value) && value.CompareTo(op.Value) >= 0,
                    "$lt" => Comparable(value, op.Value) && value.CompareTo(op.Value) < 0,
                    "$lte" => Comparable(value, op.Value) && value.CompareTo(op.Value) <= 0,
                    "$in" => op.Value.AsBsonArray.Any(item => Equal(value, item)),
                    "$regex" => value is BsonString s && Regex.IsMatch(s.Value, op.Value.ToString(), Options(operators.GetValue("$options", "").AsString)),
                    "$options" => true,
                    _ => throw new NotSupportedException($"unknown operator: {op.Name}"),
                };
                if (!matches) return false;
            }
            return true;
        }

        /// <summary>
        /// Only i, m and s are honoured; the x option, which the real server accepts, is ignored
        /// here.
        /// </summary>
        private static RegexOptions Options(string options)
            => (options.Contains('i') ? RegexOptions.IgnoreCase : 0) | (options.Contains('m') ? RegexOptions.Multiline : 0) | (options.Contains('s') ? RegexOptions.Singleline : 0);

        public static IEnumerable<BsonDocument> Sort(IEnumerable<BsonDocument> documents, BsonDocument sort)
        {
            var list = documents.ToList();
            list.Sort((a, b) =>
            {
                foreach (var key in sort)
                {
                    int order = (Get(a, key.Name) ?? BsonNull.Value).CompareTo(Get(b, key.Name) ?? BsonNull.Value);
                    if (order != 0) return key.Value.ToInt32() < 0 ? -order : order;
                }
                return 0;
            });
            return list;
        }

        /// <summary>
        /// Applies $set and $inc, or replaces the whole document but for its _id.
        /// </summary>
        public static BsonDocument Apply(BsonDocument document, BsonDocument update)
        {
            if (update.ElementCount == 0 || !update.GetElement(0).Name.StartsWith('$'))
            {
                var replacement = update.DeepClone().AsBsonDocument;
                if (document.Contains("_id")) replacement.Set("_id", document["_id"]);
                return replacement;
            }
            foreach (var op in update)
            {
                foreach (var field in op.Value.AsBsonDocument)
                {
                    switch (op.Name)
                    {
                        case "$set":
                            Set(document, field.Name, field.Value);
                            break;
                        case "$inc":
                            Set(document, field.Name, Add(Get(document, field.Name) ?? 0, field.Value));
                            break;
                        // Update operators other than $set and $inc, such as $unset or $push,
                        // throw here, though the real server supports them.
                        default:
                            throw new NotSupportedException($"unknown update operator: {op.Name}");
                    }
                }
            }
            return document;
        }

        private static BsonValue Add(BsonValue a, BsonValue b)
        {
            if (a.IsDouble || b.IsDouble) return a.ToDouble() + b.ToDouble();
            if (a.IsInt64 || b.IsInt64) return a.ToInt64() + b.ToInt64();
            return a.ToInt32() + b.ToInt32();
        }

        /// <summary>
        /// A field path written "$name" gives that field's value; anything else is a constant.
        /// </summary>
        private static BsonValue Evaluate(BsonDocument document, BsonValue expression)
            => expression is BsonString s && s.Value.StartsWith('$') ? Get(document, s.Value[1..]) ?? BsonNull.Value : expression;

        public static List<BsonDocument> Aggregate(IEnumerable<BsonDocument> documents, BsonArray pipeline)
        {
            var current = documents.Select(d => d.DeepClone().AsBsonDocument);
            foreach (BsonDocument stage in pipeline)
            {
                var spec = stage[0];
                // Stages other than these, such as $lookup or $unwind, throw here, though the real
                // server supports them.
                current = stage.GetElement(0).Name switch
                {
                    "$geoNear" => GeoNear(current, spec.AsBsonDocument),
                    "$match" => current.Where(d => Matches(d, spec.AsBsonDocument)),
                    "$group" => Group(current, spec.AsBsonDocument),
                    "$sort" => Sort(current, spec.AsBsonDocument),
                    "$skip" => current.Skip(spec.ToInt32()),
                    "$limit" => current.Take(spec.ToInt32()),
                    "$project" => current.Select(d => Project(d, spec.AsBsonDocument)),
                    _ => throw new NotSupportedException($"unknown stage: {stage.GetElement(0).Name}"),
                };
                current = current.ToList();
            }
            return current.ToList();
        }

        private static IEnumerable<BsonDocument> Group(IEnumerable<BsonDocument> documents, BsonDocument spec)
        {
            var groups = new List<BsonDocument>();
            foreach (var document in documents)
            {
                var id = Evaluate(document, spec["_id"]);
                var group = groups.FirstOrDefault(g => g["_id"].Equals(id));
                if (group == null)
                {
                    groups.Add(group = new BsonDocument("_id", id));
                    foreach (var field in spec.Where(f => f.Name != "_id")) group[field.Name] = 0;
                }
                foreach (var field in spec.Where(f => f.Name != "_id"))
                {
                    var accumulator = field.Value.AsBsonDocument.GetElement(0);
                    // Only $sum is accepted, where the real server also offers accumulators such
                    // as $avg, $min, $max and $push.
                    if (accumulator.Name != "$sum") throw new NotSupportedException($"unknown accumulator: {accumulator.Name}");
                    var value = Evaluate(document, accumulator.Value);
                    if (value.IsNumeric) group[field.Name] = Add(group[field.Name], value);
                }
            }
            return groups;
        }

        private static BsonDocument Project(BsonDocument document, BsonDocument spec)
        {
            bool including = spec.Any(f => f.Name != "_id" && !(f.Value.IsNumeric && f.Value.ToDouble() == 0 || f.Value.IsBoolean && !f.Value.AsBoolean));
            if (!including)
            {
                var kept = document.DeepClone().AsBsonDocument;
                foreach (var field in spec) kept.Remove(field.Name);
                return kept;
            }
            var projected = new BsonDocument();
            if (!spec.Contains("_id") && document.Contains("_id")) projected["_id"] = document["_id"];
            foreach (var field in spec)
            {
                if (field.Value.IsNumeric && field.Value.ToDouble() == 0 || field.Value.IsBoolean && !field.Value.AsBoolean) continue;
                var value = field.Value.IsNumeric || field.Value.IsBoolean ? Get(document, field.Name) : Evaluate(document, field.Value);
                if (value != null) Set(projected, field.Name, value);
            }
            return projected;
        }

        /// <summary>
        /// Nearest first, with the great-circle distance in metres to the document's GeoJSON Point
        /// (the key field, or else the first field holding a Point) put in distanceField. Fields of
        /// the stage that are not $geoNear options filter the documents like query does.
        /// </summary>
        private static IEnumerable<BsonDocument> GeoNear(IEnumerable<BsonDocument> documents, BsonDocument spec)
        {
            // No geospatial index is needed here, though the real server's $geoNear fails without
            // one; distances are always great-circle metres, even for legacy coordinate pairs, for
            // which the real server gives radians or planar units.
            string[] options = { "near", "distanceField", "maxDistance", "minDistance", "spherical", "query", "key", "includeLocs", "distanceMultiplier" };
            var filter = spec.GetValue("query", new BsonDocument()).AsBsonDocument.DeepClone().AsBsonDocument;
            foreach (var extra in spec.Where(f => !options.Contains(f.Name))) filter.Add(extra);
            var near = Coordinates(spec["near"]);
            double max = spec.Contains("maxDistance") ? spec["maxDistance"].ToDouble() : double.MaxValue;
            double min = spec.Contains("minDistance") ? spec["minDistance"].ToDouble() : 0;
            var results = new List<(double, BsonDocument)>();
            foreach (var document in documents.Where(d => Matches(d, filter)))
            {
                var point = spec.Contains("key") ? Get(document, spec["key"].AsString) : document.Values.FirstOrDefault(IsPoint);
                if (point == null || !IsPoint(point) && point is not BsonArray) continue;
                double distance = Distance(near, Coordinates(point)) * spec.GetValue("distanceMultiplier", 1).ToDouble();
                if (distance > max || distance < min) continue;
                Set(document, spec["distanceField"].AsString, distance);
                results.Add((distance, document));
            }
            return results.OrderBy(r => r.Item1).Select(r => r.Item2);
        }

        private static bool IsPoint(BsonValue value) => value is BsonDocument d && d.GetValue("type", "").ToString() == "Point" && d.Contains("coordinates");

        private static (double Lng, double Lat) Coordinates(BsonValue point)
        {
            var pair = point is BsonDocument d ? d["coordinates"].AsBsonArray : point.AsBsonArray;
            return (pair[0].ToDouble(), pair[1].ToDouble());
        }

        private static double Distance((double Lng, double Lat) a, (double Lng, double Lat) b)
        {
            double Radians(double degrees) => degrees * Math.PI / 180;
            double dLat = Radians(b.Lat - a.Lat), dLng = Radians(b.Lng - a.Lng);
            double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(Radians(a.Lat)) * Math.Cos(Radians(b.Lat)) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            return 2 * EarthRadiusMetres * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }
    }
}
