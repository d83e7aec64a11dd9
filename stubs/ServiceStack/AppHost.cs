// Stand-in for the ServiceStack framework (host side): serves the request DTOs of service classes
// over HTTPS on ASP.NET Core's Kestrel. A request is matched by its DTO's [Route] paths and the
// service method named after the verb (Get, Put, Post, Delete, Patch or Any); the DTO is filled
// from the JSON body, then the query string, then the path variables. [Authenticate] asks for HTTP
// Basic sign-in (401), [RequiredPermission] for the signed-in user's permissions (403),
// [CompressResponse] gzips the answer when the caller accepts it. An exception is answered with a
// status code and a ResponseStatus body. The framework's sign-in service (/auth) is served beside them.
using System.IO.Compression;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ServiceStack.Auth;
using ServiceStack.Text;

namespace ServiceStack
{
    /// <summary>
    /// The constructor collects every public one-argument method named after a verb, plus the
    /// sign-in service, into operations. These are ordered so that routes with more literal
    /// segments are tried first. StartAsync must run before anything is served. Each request then
    /// goes to the first operation whose route fits it: sign-in, permission check, binding,
    /// invocation and the JSON answer follow in that order.
    /// </summary>
    public class AppHost : IAsyncDisposable
    {
        private static readonly string[] MethodVerbs = { "GET", "PUT", "POST", "DELETE", "PATCH", "ANY" };

        private readonly SingleUserAuthProvider authProvider;
        private readonly List<Operation> operations;
        private WebApplication app;

        public AppHost(SingleUserAuthProvider authProvider, params Type[] serviceTypes)
        {
            this.authProvider = authProvider;
            operations = (from serviceType in serviceTypes.Append(typeof(AuthenticateService))
                          from method in serviceType.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                          let verb = method.Name.ToUpperInvariant()
                          where MethodVerbs.Contains(verb) && method.GetParameters().Length == 1
                          from route in RouteTemplate.Of(method.GetParameters()[0].ParameterType)
                          where verb == "ANY" || route.AllowsVerb(verb)
                          select new Operation(verb, route, serviceType, method))
                .OrderByDescending(o => o.Route.Path.Split('/').Count(s => s.Length > 0 && !s.StartsWith('{')))
                .ToList();
        }

        /// <summary>The addresses served, once started (with the ports Kestrel chose for port 0).</summary>
        public IReadOnlyList<Uri> BaseUris { get; private set; }

        public async Task StartAsync(IEnumerable<IPEndPoint> endPoints, X509Certificate2 certificate)
        {
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { Args = Array.Empty<string>(), ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(options =>
            {
                foreach (var endPoint in endPoints)
                {
                    options.Listen(endPoint, listen => listen.UseHttps(certificate));
                }
            });
            app = builder.Build();
            app.Run(HandleAsync);
            await app.StartAsync();
            BaseUris = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.Select(a => new Uri(a)).ToList();
        }

        public async ValueTask DisposeAsync()
        {
            if (app != null)
            {
                await app.StopAsync();
                await app.DisposeAsync();
                app = null;
            }
        }

        private async Task HandleAsync(HttpContext context)
        {
            var verb = context.Request.Method.ToUpperInvariant();
            Operation operation = null;
            Dictionary<string, string> variables = null;
            bool pathKnown = false;
            foreach (var candidate in operations)
            {
                if (candidate.Route.TryMatch(context.Request.Path.Value ?? "/", out var candidateVariables))
                {
                    pathKnown = true;
                    if (candidate.Verb == verb || candidate.Verb == "ANY")
                    {
                        (operation, variables) = (candidate, candidateVariables);
                        break;
                    }
                }
            }
            if (operation == null)
            {
                await WriteErrorAsync(context, pathKnown ? 405 : 404, pathKnown ? "MethodNotAllowed" : "NotFound", $"{verb} {context.Request.Path}");
                return;
            }

            var session = SignIn(context.Request.Headers.Authorization.ToString());
            if (operation.Authenticate && session == null)
            {
                context.Response.Headers.WWWAuthenticate = "Basic realm=\"/auth/basic\"";
                await WriteErrorAsync(context, 401, "Unauthorized", "Not signed in");
                return;
            }
            var missing = operation.Permissions.Where(p => session?.Permissions.Contains(p) != true).ToList();
            if (missing.Count > 0)
            {
                await WriteErrorAsync(context, 403, "Forbidden", "Missing permission: " + string.Join(", ", missing));
                return;
            }

            object request;
            try
            {
                var body = await new StreamReader(context.Request.Body).ReadToEndAsync();
                request = string.IsNullOrWhiteSpace(body)
                    ? Activator.CreateInstance(operation.RequestType)
                    : JsonSerializer.DeserializeFromString(body, operation.RequestType);
                foreach (var (name, value) in context.Request.Query.Select(q => (q.Key, q.Value.ToString())).Concat(variables.Select(v => (v.Key, v.Value))))
                {
                    SetProperty(request, name, value);
                }
            }
            catch (Exception e)
            {
                await WriteErrorAsync(context, 400, "RequestBindingException", e.Message);
                return;
            }

            var service = (Service)Activator.CreateInstance(operation.ServiceType);
            service.Request = new HttpRequestInfo(context.Connection.RemoteIpAddress?.ToString());
            service.Session = session;
            object response;
            try
            {
                response = operation.Method.Invoke(service, new[] { request });
            }
            catch (TargetInvocationException e)
            {
                var error = e.InnerException ?? e;
                // Only ArgumentException becomes 400 here and every other exception becomes 500.
                // ServiceStack's own mapping also turns UnauthorizedAccessException into 403 and
                // NotImplementedException into 405.
                await WriteErrorAsync(context, error is ArgumentException ? 400 : 500, error.GetType().Name, error.Message);
                return;
            }
            if (response == null)
            {
                context.Response.StatusCode = 204;
                return;
            }
            var bytes = Encoding.UTF8.GetBytes(JsonSerializer.SerializeToString(response, response.GetType()));
            context.Response.ContentType = "application/json; charset=utf-8";
            // Only gzip is offered in this stub, whereas ServiceStack's response compression also
            // negotiates deflate.
            if (operation.Compress && context.Request.Headers.AcceptEncoding.ToString().Contains("gzip", StringComparison.OrdinalIgnoreCase))
            {
                context.Response.Headers.ContentEncoding = "gzip";
                using var buffer = new MemoryStream();
                using (var gzip = new GZipStream(buffer, CompressionLevel.Fastest, true))
                {
                    gzip.Write(bytes);
                }
                bytes = buffer.ToArray();
            }
            await context.Response.Body.WriteAsync(bytes);
        }

        /// <summary>The session of the user an HTTP Basic header signs in, or null.</summary>
        private AuthUserSession SignIn(string authorization)
        {
            if (authProvider == null || !authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            string credentials;
            try
            {
                credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim()));
            }
            catch (FormatException)
            {
                return null;
            }
            int colon = credentials.IndexOf(':');
            return colon < 0 ? null : authProvider.Authenticate(credentials.Substring(0, colon), credentials.Substring(colon + 1));
        }

        private static void SetProperty(object request, string name, string value)
        {
            var property = request.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null || !property.CanWrite)
            {
                return;
            }
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            object converted = type == typeof(string) ? value
                : type.IsEnum ? Enum.Parse(type, value, true)
                : type == typeof(bool) ? bool.Parse(value)
                : TypeSerializer.DeserializeFromString(value, type);
            property.SetValue(request, converted);
        }

        private static async Task WriteErrorAsync(HttpContext context, int statusCode, string errorCode, string message)
        {
            context.Response.StatusCode = statusCode;
            context.Response.ContentType = "application/json; charset=utf-8";
            var body = new Dictionary<string, ResponseStatus> { ["ResponseStatus"] = new ResponseStatus { ErrorCode = errorCode, Message = message } };
            await context.Response.WriteAsync(JsonSerializer.SerializeToString(body));
        }

        private sealed class Operation
        {
            public Operation(string verb, RouteTemplate route, Type serviceType, MethodInfo method)
            {
                Verb = verb;
                Route = route;
                ServiceType = serviceType;
                Method = method;
                RequestType = method.GetParameters()[0].ParameterType;
                Authenticate = method.GetCustomAttribute<AuthenticateAttribute>() != null || serviceType.GetCustomAttribute<AuthenticateAttribute>() != null;
                Permissions = method.GetCustomAttributes<RequiredPermissionAttribute>().Concat(serviceType.GetCustomAttributes<RequiredPermissionAttribute>())
                    .SelectMany(a => a.RequiredPermissions).Distinct().ToList();
                Compress = method.GetCustomAttribute<CompressResponseAttribute>() != null || serviceType.GetCustomAttribute<CompressResponseAttribute>() != null;
            }

            public string Verb { get; }
            public RouteTemplate Route { get; }
            public Type ServiceType { get; }
            public MethodInfo Method { get; }
            public Type RequestType { get; }
            public bool Authenticate { get; }
            public List<string> Permissions { get; }
            public bool Compress { get; }
        }

        private sealed class HttpRequestInfo : IRequest
        {
            public HttpRequestInfo(string remoteIp)
            {
                RemoteIp = remoteIp;
            }

            public string RemoteIp { get; }
        }
    }
}
