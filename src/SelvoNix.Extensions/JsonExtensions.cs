/*
 * Looks up a value in a JSON document by a dotted path with bracketed array indexes, then converts
 * it to a requested type. GetValue passes the document root to TrySelectElement. That method
 * strips a leading "$" and splits the path into segments, which TrySelectElementInternal walks
 * recursively. A "[*]" wildcard tries each array item in order and keeps the first one where the
 * rest of the path resolves. If the path does not resolve, or a conversion fails, the result is
 * default.
 */
using System;
using System.Globalization;
using System.Text.Json;

namespace SelvoNix.Extensions.Json
{
    internal static class JsonPathExtensions
    {
        public static bool TrySelectElement(this JsonElement element, string? path, out JsonElement result)
        {
            result = element;

            if (string.IsNullOrWhiteSpace(path))
                return false;

            // "$" alone becomes an empty path, which yields no segments, so the root element
            // itself is returned as a match.
            if (path.StartsWith("$"))
            {
                path = path.TrimStart('$');
                if (path.StartsWith("."))
                    path = path.Substring(1);
            }

            // Splitting on every dot means a key that contains a dot cannot be addressed. For
            // example, "$.items[0].name" gives ["items[0]", "name"].
            var segments = path.Split('.', StringSplitOptions.RemoveEmptyEntries);
            return TrySelectElementInternal(element, segments, 0, out result);
        }

        private static bool TrySelectElementInternal(JsonElement current, string[] segments, int segIndex, out JsonElement result)
        {
            result = current;
            // Once every segment is consumed, the current element is the match.
            if (segIndex >= segments.Length) return true;

            var segment = segments[segIndex];

            var bracketPos = 0;
            // A segment that starts with "[" applies its indexes to the current element directly.
            // Otherwise the text before the first "[" is a property key, matched with
            // TryGetProperty, which is case-sensitive.
            if (segment.Length <= 0 || segment[0] != '[')
            {
                var bracketStart = segment.IndexOf('[');
                var key = bracketStart == -1 ? segment : segment[..bracketStart];
                if (current.ValueKind != JsonValueKind.Object || !current.TryGetProperty(key, out current))
                    return false;

                bracketPos = bracketStart == -1 ? segment.Length : bracketStart;
            }

            while (bracketPos < segment.Length && segment[bracketPos] == '[')
            {
                var endBracket = segment.IndexOf(']', bracketPos + 1);
                if (endBracket == -1) return false;

                var indexStr = segment.Substring(bracketPos + 1, endBracket - bracketPos - 1);

                if (indexStr == "*")
                {
                    if (current.ValueKind != JsonValueKind.Array) return false;

                    // The remaining segments are cloned so the caller's array stays unchanged. For
                    // "a[*][1]", each item continues with "[1]" at the same segment; with nothing
                    // after "]", the walk moves to the next segment.
                    var rest = (string[])segments.Clone();
                    rest[segIndex] = segment[(endBracket + 1)..];
                    var next = endBracket + 1 < segment.Length && segment[endBracket + 1] == '[' ? segIndex : segIndex + 1;
                    var count = current.GetArrayLength();
                    for (var i = 0; i < count; i++)
                    {
                        // For "items[*].id" over [{}, {"id":3}], the first item fails and the
                        // second yields 3.
                        if (TrySelectElementInternal(current[i], rest, next, out result))
                            return true;
                    }
                    return false;
                }
                else
                {
                    if (current.ValueKind != JsonValueKind.Array ||
                        !int.TryParse(indexStr, out var index))
                        return false;

                    var count = current.GetArrayLength();
                    // Negative indexes and indexes past the end fail instead of throwing.
                    if (index < 0 || index >= count) return false;

                    current = current[index];
                    bracketPos = endBracket + 1;
                }
            }

            // Bracketed indexes are done, so the walk moves on to the next dotted segment.
            return TrySelectElementInternal(current, segments, segIndex + 1, out result);
        }
    }

    public static class JsonValueExtensions
    {
        /// <summary>
        /// One shared options instance is reused across all deserialization calls.
        /// </summary>
        private static readonly JsonSerializerOptions CaseInsensitiveOptions = new()
        {
            PropertyNameCaseInsensitive = true
        };

        public static T? GetValue<T>(this JsonDocument doc, string path, string?[]? dateFormats = null, DateTimeStyles dateTimeStyles = DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal)
        {
            if (!doc.RootElement.TrySelectElement(path, out var element))
                return default;

            if (typeof(T) == typeof(string))
            {
                // A non-string element comes back as its raw JSON. For example, the number 42
                // gives "42".
                return element.ValueKind == JsonValueKind.String
                    ? (T)(object)element.GetString()!
                    : (T)(object)element.GetRawText();
            }

            if (typeof(T) == typeof(int))
            {
                if (element.ValueKind == JsonValueKind.Number && element.TryGetInt32(out var i))
                    return (T)(object)i;
            }
            else if (typeof(T) == typeof(long))
            {
                if (element.ValueKind == JsonValueKind.Number && element.TryGetInt64(out var l))
                    return (T)(object)l;
            }
            else if (typeof(T) == typeof(bool) || typeof(T) == typeof(bool?))
            {
                if (element.ValueKind is JsonValueKind.True or JsonValueKind.False)
                    return (T)(object)element.GetBoolean();
            }
            else if (typeof(T) == typeof(DateTime) || typeof(T) == typeof(DateTime?))
            {
                if (element.ValueKind == JsonValueKind.String)
                {
                    var str = element.GetString()!;

                    // Exact formats are tried first, then a general invariant-culture parse. The
                    // default styles treat strings without a zone as UTC.
                    if (dateFormats is { Length: > 0 } && DateTime.TryParseExact(str, dateFormats, CultureInfo.InvariantCulture, dateTimeStyles, out var dtFormat))
                        return (T)(object)dtFormat;

                    if (DateTime.TryParse(str, CultureInfo.InvariantCulture, dateTimeStyles, out var dtFallback))
                        return (T)(object)dtFallback;
                }

                // DateTime types never reach the deserializer fallback.
                return default;
            }

            try
            {
                // Other types, including int?, are deserialized from the element's raw text, and
                // any exception becomes default.
                return JsonSerializer.Deserialize<T>(element.GetRawText(), CaseInsensitiveOptions);
            }
            catch
            {
                return default;
            }
        }
    }
}
