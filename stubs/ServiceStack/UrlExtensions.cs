// Stand-in for the ServiceStack framework (client side): the relative URL of a request DTO, from
// the [Route] of its type that answers the verb and whose path variables all have values; other
// properties with a value go into the query string for the verbs without a body (GET, DELETE).
// A DTO without such a route goes to /json/reply/{TypeName}.
using System.Collections;
using System.Globalization;
using System.Reflection;
using ServiceStack.Text;

namespace ServiceStack
{
    public static class UrlExtensions
    {
        public static string ToUrl(this IReturn requestDto, string httpMethod, string formatFallbackToPredefinedRoute = "json")
        {
            var type = requestDto.GetType();
            var values = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .Select(p => (p.Name, Value: FormatValue(p.GetValue(requestDto))))
                .Where(p => p.Value != null)
                .ToDictionary(p => p.Name, p => p.Value, StringComparer.OrdinalIgnoreCase);

            // The route that answers the verb with the most path variables filled wins.
            var route = RouteTemplate.Of(type)
                .Where(r => r.AllowsVerb(httpMethod))
                .Select(r => (Template: r, Path: r.Fill(name => values.TryGetValue(name, out var value) ? value : null)))
                .Where(r => r.Path != null)
                .OrderByDescending(r => r.Template.VariableNames.Count())
                .FirstOrDefault();
            string path = route.Path ?? $"/{formatFallbackToPredefinedRoute}/reply/{type.Name}";
            if (!HasBody(httpMethod))
            {
                var inPath = route.Template?.VariableNames.ToHashSet(StringComparer.OrdinalIgnoreCase) ?? new HashSet<string>();
                var query = values.Where(v => !inPath.Contains(v.Key))
                    .Select(v => Uri.EscapeDataString(v.Key) + "=" + Uri.EscapeDataString(v.Value)).ToList();
                if (query.Count > 0)
                {
                    path += "?" + string.Join("&", query);
                }
            }
            return path;
        }

        /// <summary>POST, PUT and PATCH carry the DTO as their body.</summary>
        public static bool HasBody(string httpMethod) =>
            !string.Equals(httpMethod, HttpMethods.Get, StringComparison.OrdinalIgnoreCase)
            && !string.Equals(httpMethod, HttpMethods.Delete, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// A value as text: null for none and for a value type's default; lists comma-separated;
        /// dictionaries and objects as JSON.
        /// </summary>
        private static string FormatValue(object value)
        {
            if (value == null || (value.GetType().IsValueType && value.Equals(Activator.CreateInstance(value.GetType()))))
            {
                return null;
            }
            switch (value)
            {
                case string text:
                    return text;
                case Enum:
                    return value.ToString();
                case bool flag:
                    return flag ? "true" : "false";
                case DateTime time:
                    return time.ToString("o", CultureInfo.InvariantCulture);
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                case IDictionary:
                    return JsonSerializer.SerializeToString(value, value.GetType());
                case IEnumerable items:
                    return string.Join(",", items.Cast<object>().Select(FormatValue));
                default:
                    return JsonSerializer.SerializeToString(value, value.GetType());
            }
        }
    }
}
