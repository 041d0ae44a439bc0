// Part of the MongoDB server stand-in (MongoServer.cs): filters, sorts, projections, aggregation stages
// and expressions over in-memory BSON documents, with BSON's ordering from MongoDB.Bson.
using MongoDB.Bson;

namespace PaymentHost;

static class Query
{
    /// <summary>
    /// A dotted path that meets an array gives null here, while MongoDB steps into the array's
    /// elements, so "items.price" matches there when any element's price does.
    /// </summary>
    static BsonValue? Get(BsonDocument document, string path)
    {
        BsonValue? value = document;
        foreach (var name in path.Split('.'))
            value = value is BsonDocument d && d.TryGetValue(name, out var next) ? next : null;
        return value;
    }

    static int Compare(BsonValue? x, BsonValue? y) => (x ?? BsonNull.Value).CompareTo(y ?? BsonNull.Value);

    static bool Comparable(BsonValue? value, BsonValue bound) =>
        value is not null && (value.IsNumeric && bound.IsNumeric || value.BsonType == bound.BsonType);

    /// <summary>
    /// A condition on an array field is compared with the whole array in this stub, unlike MongoDB,
    /// which also matches when any one element meets it.
    /// </summary>
    public static bool Matches(BsonDocument document, BsonDocument filter) => filter.All(element => element.Name switch
    {
        "$and" => element.Value.AsBsonArray.All(f => Matches(document, f.AsBsonDocument)),
        "$or" => element.Value.AsBsonArray.Any(f => Matches(document, f.AsBsonDocument)),
        _ => MatchesCondition(Get(document, element.Name), element.Value)
    });

    static bool MatchesCondition(BsonValue? value, BsonValue condition)
    {
        if (condition is BsonRegularExpression regex) return value is BsonString s && regex.ToRegex().IsMatch(s.Value);
        if (condition is not BsonDocument operators || operators.ElementCount == 0 || !operators.GetElement(0).Name.StartsWith('$'))
            return Compare(value, condition) == 0 && (value is not null || condition.IsBsonNull);
        return operators.All(o => o.Name switch
        {
            "$eq" => MatchesCondition(value, o.Value),
            "$ne" => !MatchesCondition(value, o.Value),
            "$gt" => Comparable(value, o.Value) && Compare(value, o.Value) > 0,
            "$gte" => Comparable(value, o.Value) && Compare(value, o.Value) >= 0,
            "$lt" => Comparable(value, o.Value) && Compare(value, o.Value) < 0,
            "$lte" => Comparable(value, o.Value) && Compare(value, o.Value) <= 0,
            "$in" => o.Value.AsBsonArray.Any(v => MatchesCondition(value, v)),
            "$regex" => MatchesCondition(value, new BsonRegularExpression(o.Value.AsString, operators.GetValue("$options", "").AsString)),
            "$options" => true,
            _ => throw new NotSupportedException($"Query operator {o.Name} is not supported.")
        });
    }

    public static IEnumerable<BsonDocument> Sort(IEnumerable<BsonDocument> documents, BsonDocument sort) =>
        documents.Order(Comparer<BsonDocument>.Create((x, y) => sort
            .Select(key => Compare(Get(x, key.Name), Get(y, key.Name)) * (key.Value.ToInt32() < 0 ? -1 : 1))
            .FirstOrDefault(result => result != 0)));

    // Fields set to 1 are kept (with _id unless it is set to 0), fields set to 0 are dropped, and any
    // other value is an expression computed from the document.
    public static BsonDocument Project(BsonDocument document, BsonDocument projection)
    {
        // MongoDB rejects a projection that mixes inclusions and exclusions other than _id; this
        // stub accepts the mix, treats it as an inclusion and removes the fields set to 0.
        var excluding = projection.All(p => p.Value.IsNumeric && p.Value.ToInt32() == 0 || p.Value.IsBoolean && !p.Value.AsBoolean);
        var result = excluding ? document.DeepClone().AsBsonDocument : new BsonDocument();
        if (!excluding && !projection.Contains("_id") && document.TryGetValue("_id", out var id)) result["_id"] = id;
        foreach (var field in projection)
        {
            var flag = field.Value.IsNumeric || field.Value.IsBoolean ? field.Value.ToBoolean() : (bool?)null;
            if (flag == false) result.Remove(field.Name);
            else if (flag == true) { if (Get(document, field.Name) is { } value) result[field.Name] = value; }
            else result[field.Name] = Evaluate(field.Value, document);
        }
        return result;
    }

    public static IEnumerable<BsonDocument> Stage(IEnumerable<BsonDocument> input, BsonDocument stage)
    {
        var argument = stage[0];
        return stage.GetElement(0).Name switch
        {
            "$match" => input.Where(d => Matches(d, argument.AsBsonDocument)).ToList(),
            "$group" => Group(input, argument.AsBsonDocument),
            "$project" => input.Select(d => Project(d, argument.AsBsonDocument)).ToList(),
            "$sort" => Sort(input, argument.AsBsonDocument).ToList(),
            "$skip" => input.Skip(argument.ToInt32()).ToList(),
            "$limit" => input.Take(argument.ToInt32()).ToList(),
            var name => throw new NotSupportedException($"Aggregation stage {name} is not supported.")
        };
    }

    static List<BsonDocument> Group(IEnumerable<BsonDocument> input, BsonDocument group) =>
        input.GroupBy(d => Evaluate(group["_id"], d)).Select(members =>
        {
            var result = new BsonDocument("_id", members.Key);
            foreach (var field in group.Skip(1))
            {
                var accumulator = field.Value.AsBsonDocument.GetElement(0);
                var values = members.Select(d => Evaluate(accumulator.Value, d)).ToList();
                result[field.Name] = accumulator.Name switch
                {
                    "$sum" => Sum(values),
                    "$first" => values.FirstOrDefault() ?? BsonNull.Value,
                    _ => throw new NotSupportedException($"Accumulator {accumulator.Name} is not supported.")
                };
            }
            return result;
        }).ToList();

    // Sums the numbers among the values, in the widest numeric type among them.
    static BsonValue Sum(List<BsonValue> values)
    {
        var numbers = values.Where(v => v.IsNumeric).ToList();
        if (numbers.Any(v => v.IsDecimal128)) return new BsonDecimal128(numbers.Sum(v => v.ToDecimal()));
        if (numbers.Any(v => v.IsDouble)) return new BsonDouble(numbers.Sum(v => v.ToDouble()));
        var total = numbers.Sum(v => v.ToInt64());
        return numbers.Any(v => v.IsInt64) || total is > int.MaxValue or < int.MinValue ? new BsonInt64(total) : new BsonInt32((int)total);
    }

    static BsonValue Evaluate(BsonValue expression, BsonDocument document)
    {
        if (expression is BsonString { Value: var path } && path.StartsWith('$')) return Get(document, path[1..]) ?? BsonNull.Value;
        if (expression is not BsonDocument d) return expression;
        if (d.ElementCount == 1 && d.GetElement(0).Name.StartsWith('$'))
        {
            var argument = d[0];
            return d.GetElement(0).Name switch
            {
                "$literal" => argument,
                "$toLong" => new BsonInt64(Evaluate(argument, document).ToInt64()),
                "$dateFromParts" => new BsonDateTime(new DateTime(Part("year", 1), Part("month", 1), Part("day", 1),
                    Part("hour", 0), Part("minute", 0), Part("second", 0), DateTimeKind.Utc)),
                var name => throw new NotSupportedException($"Expression {name} is not supported.")
            };

            // Only year through second are read, so millisecond and timezone are ignored, and a
            // part out of range makes DateTime throw, whereas MongoDB applies the timezone and
            // carries an overflowing part into the next unit.
            int Part(string name, int missing) => argument.AsBsonDocument.TryGetValue(name, out var part) ? Evaluate(part, document).ToInt32() : missing;
        }
        return new BsonDocument(d.Select(e => new BsonElement(e.Name, Evaluate(e.Value, document))));
    }
}
