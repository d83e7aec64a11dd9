// Stand-in part (README, "Stand-ins"): the HTTPS service of a unit stand-in, on Kestrel with a
// self-signed certificate made at start (and, where asked, over plain HTTP on a port of its own).
// It answers request DTOs as the units' services do: a DTO is matched by the [Route] of its type
// (or /json/reply/{Name}, /x-protobuf/reply/{Name}), filled from the body (JSON or protobuf), the
// path and the query string, and its answer goes back in the format the client asks for. A
// refusal is a UnitError, sent as an HTTP error with a ResponseStatus.
using System.Collections;
using System.ComponentModel;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using ServiceStack;
using ServiceStack.Text;

namespace Units
{
    /// <summary>An HTTP error a handler answers with; 401 also asks for Basic credentials.</summary>
    public class UnitError : Exception
    {
        public UnitError(int status, string message = null) : base(message ?? ((HttpStatusCode)status).ToString())
        {
            Status = status;
        }

        public int Status { get; }
    }

    /// <summary>One request as a handler sees it: the Basic credentials and the HTTP context.</summary>
    public class UnitCall
    {
        public string UserName { get; init; }

        public string Password { get; init; }

        public HttpContext Http { get; init; }
    }

    public sealed class UnitWebHost : IAsyncDisposable
    {
        private const string Protobuf = "application/x-protobuf";
        private readonly List<(string Verb, Type Dto, RouteTemplate Route, Func<object, UnitCall, Task<object>> Handler)> routes = new();
        private readonly IPAddress address;
        private readonly int port;
        private readonly int? plainPort;
        private WebApplication app;

        /// <summary>HTTPS on port; with plainPort, the same routes over plain HTTP there too.</summary>
        public UnitWebHost(IPAddress address, int port, int? plainPort = null)
        {
            this.address = address;
            this.port = port;
            this.plainPort = plainPort;
        }

        /// <summary>Answers TRequest on its routes for the verb; the handler's result is the body.</summary>
        public void Map<TRequest>(string verb, Func<TRequest, UnitCall, object> handler) =>
            MapAsync<TRequest>(verb, (request, call) => Task.FromResult(handler(request, call)));

        public void MapAsync<TRequest>(string verb, Func<TRequest, UnitCall, Task<object>> handler)
        {
            var templates = RouteTemplate.Of(typeof(TRequest)).Where(r => r.AllowsVerb(verb))
                .Append(new RouteTemplate($"/json/reply/{typeof(TRequest).Name}", verb))
                .Append(new RouteTemplate($"/x-protobuf/reply/{typeof(TRequest).Name}", verb));
            foreach (var template in templates)
            {
                routes.Add((verb.ToUpperInvariant(), typeof(TRequest), template, (request, call) => handler((TRequest)request, call)));
            }
        }

        /// <summary>Answers a path that no DTO describes; the handler writes the response itself.</summary>
        public void MapRaw(string verb, string path, Func<Dictionary<string, string>, UnitCall, Task> handler) =>
            routes.Add((verb.ToUpperInvariant(), null, new RouteTemplate(path, verb), async (variables, call) =>
            {
                await handler((Dictionary<string, string>)variables, call);
                return null;
            }));

        public async Task StartAsync()
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.Services.AddSingleton<IHostLifetime, ProgramLifetime>();
            var certificate = CreateCertificate(address);
            builder.WebHost.ConfigureKestrel(options =>
            {
                options.Listen(address, port, listen => listen.UseHttps(certificate));
                if (plainPort is int plain)
                {
                    options.Listen(address, plain);
                }
            });
            app = builder.Build();
            app.Run(HandleAsync);
            await app.StartAsync();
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

        private async Task HandleAsync(HttpContext http)
        {
            var protobuf = (http.Request.Headers.Accept.ToString() + http.Request.ContentType).Contains(Protobuf, StringComparison.OrdinalIgnoreCase);
            var call = CallOf(http);
            foreach (var route in routes.Where(r => r.Verb == http.Request.Method))
            {
                if (!route.Route.TryMatch(http.Request.Path.Value ?? "/", out var variables))
                {
                    continue;
                }
                try
                {
                    if (route.Dto == null)
                    {
                        await route.Handler(variables, call);
                        return;
                    }
                    var request = await ReadRequestAsync(http, route.Dto, variables, protobuf);
                    var response = await route.Handler(request, call);
                    await WriteAsync(http, 200, response, ResponseTypeOf(route.Dto), protobuf);
                }
                catch (UnitError e)
                {
                    if (e.Status == 401)
                    {
                        http.Response.Headers.WWWAuthenticate = "Basic realm=\"unit\"";
                    }
                    var error = new ServiceClientBase.ErrorResponse { ResponseStatus = new ResponseStatus { ErrorCode = ((HttpStatusCode)e.Status).ToString(), Message = e.Message } };
                    await WriteAsync(http, e.Status, error, error.GetType(), protobuf);
                }
                return;
            }
            http.Response.StatusCode = 404;
        }

        private static UnitCall CallOf(HttpContext http)
        {
            var authorization = http.Request.Headers.Authorization.ToString();
            if (!authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return new UnitCall { Http = http };
            }
            var pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim()));
            var colon = pair.IndexOf(':');
            return new UnitCall { Http = http, UserName = colon < 0 ? pair : pair[..colon], Password = colon < 0 ? null : pair[(colon + 1)..] };
        }

        private static async Task<object> ReadRequestAsync(HttpContext http, Type type, Dictionary<string, string> variables, bool protobuf)
        {
            object request = null;
            if (http.Request.ContentLength > 0 || http.Request.Headers.TransferEncoding.Count > 0)
            {
                var body = new MemoryStream();
                await http.Request.Body.CopyToAsync(body);
                body.Position = 0;
                request = protobuf ? ProtoBuf.Serializer.NonGeneric.Deserialize(type, body) : JsonSerializer.DeserializeFromStream(type, body);
            }
            request ??= Activator.CreateInstance(type, nonPublic: true);
            var values = http.Request.Query.ToDictionary(q => q.Key, q => q.Value.ToString(), StringComparer.OrdinalIgnoreCase);
            foreach (var variable in variables)
            {
                values[variable.Key] = variable.Value;
            }
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite))
            {
                if (values.TryGetValue(property.Name, out var text))
                {
                    property.SetValue(request, Parse(text, property.PropertyType));
                }
            }
            return request;
        }

        /// <summary>A query or path value: lists comma-separated, objects as JSON, others as text.</summary>
        private static object Parse(string text, Type type)
        {
            var element = type.IsGenericType && typeof(IList).IsAssignableFrom(type) ? type.GetGenericArguments()[0] : null;
            if (element != null)
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in text.Split(',', StringSplitOptions.RemoveEmptyEntries))
                {
                    list.Add(Parse(item, element));
                }
                return list;
            }
            var converter = TypeDescriptor.GetConverter(type);
            return converter.CanConvertFrom(typeof(string)) ? converter.ConvertFromInvariantString(text) : JsonSerializer.DeserializeFromString(text, type);
        }

        private static Type ResponseTypeOf(Type requestType) =>
            requestType.GetInterfaces().First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IReturn<>)).GetGenericArguments()[0];

        private static async Task WriteAsync(HttpContext http, int status, object body, Type type, bool protobuf)
        {
            http.Response.StatusCode = status;
            if (body == null)
            {
                return;
            }
            var buffer = new MemoryStream();
            if (protobuf)
            {
                http.Response.ContentType = Protobuf;
                ProtoBuf.Meta.RuntimeTypeModel.Default.Serialize(buffer, body);
            }
            else
            {
                http.Response.ContentType = "application/json";
                JsonSerializer.SerializeToStream(body, type, buffer);
            }
            http.Response.ContentLength = buffer.Length;
            await http.Response.Body.WriteAsync(buffer.ToArray());
        }

        /// <summary>The program (or test) that holds the unit stops it; the host takes no signals.</summary>
        internal sealed class ProgramLifetime : IHostLifetime
        {
            public Task WaitForStartAsync(CancellationToken cancellationToken) => Task.CompletedTask;

            public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        }

        /// <summary>A self-signed certificate (subject = issuer) for the unit's address.</summary>
        internal static X509Certificate2 CreateCertificate(IPAddress address)
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest($"CN={address}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddIpAddress(address);
            request.CertificateExtensions.Add(names.Build());
            using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
        }
    }
}
