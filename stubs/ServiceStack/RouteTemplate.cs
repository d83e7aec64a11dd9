// Stand-in for the ServiceStack framework: a request DTO's [Route] path as a template. The host
// matches request paths against it (path variables out); a client fills it from a DTO's values.
using System.Reflection;

namespace ServiceStack
{
    public class RouteTemplate
    {
        private readonly string[] segments;

        public RouteTemplate(string path, string verbs)
        {
            Path = path;
            Verbs = string.IsNullOrWhiteSpace(verbs)
                ? Array.Empty<string>()
                : verbs.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(v => v.ToUpperInvariant()).ToArray();
            segments = path.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>The template, e.g. <c>/api/usb/{Id}/eject</c>.</summary>
        public string Path { get; }

        /// <summary>The verbs, upper case; empty when the route answers any verb.</summary>
        public string[] Verbs { get; }

        /// <summary>The names of the path variables, in order (<c>{FileName*}</c> gives FileName).</summary>
        public IEnumerable<string> VariableNames => segments.Where(IsVariable).Select(VariableName);

        /// <summary>The routes of a request DTO type, in declaration order.</summary>
        public static IReadOnlyList<RouteTemplate> Of(Type requestType) =>
            requestType.GetCustomAttributes<RouteAttribute>(true).Select(r => new RouteTemplate(r.Path, r.Verbs)).ToList();

        public bool AllowsVerb(string verb) => Verbs.Length == 0 || Verbs.Contains(verb.ToUpperInvariant());

        /// <summary>
        /// Matches a request path (no query string). Literal segments compare case-insensitively;
        /// a last variable written <c>{Name*}</c> takes the rest of the path. The variables' values
        /// come back unescaped.
        /// </summary>
        public bool TryMatch(string requestPath, out Dictionary<string, string> variables)
        {
            variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var parts = requestPath.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < segments.Length; i++)
            {
                var segment = segments[i];
                if (IsVariable(segment) && segment.EndsWith("*}", StringComparison.Ordinal))
                {
                    variables[VariableName(segment)] = Uri.UnescapeDataString(string.Join("/", parts.Skip(i)));
                    return true;
                }
                if (i >= parts.Length)
                {
                    return false;
                }
                if (IsVariable(segment))
                {
                    variables[VariableName(segment)] = Uri.UnescapeDataString(parts[i]);
                }
                else if (!string.Equals(segment, parts[i], StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            return parts.Length == segments.Length;
        }

        /// <summary>
        /// The path with each variable replaced by its value (escaped); null when a variable has
        /// no value.
        /// </summary>
        public string Fill(Func<string, string> valueOf)
        {
            var parts = new List<string>();
            foreach (var segment in segments)
            {
                if (!IsVariable(segment))
                {
                    parts.Add(segment);
                    continue;
                }
                var value = valueOf(VariableName(segment));
                if (value == null)
                {
                    return null;
                }
                parts.Add(segment.EndsWith("*}", StringComparison.Ordinal)
                    ? string.Join("/", value.Split('/').Select(Uri.EscapeDataString))
                    : Uri.EscapeDataString(value));
            }
            return "/" + string.Join("/", parts);
        }

        private static bool IsVariable(string segment) => segment.StartsWith('{') && segment.EndsWith('}');

        private static string VariableName(string segment) => segment.Trim('{', '}', '*');
    }
}
