// Replaces Nancy 1.x, which no registry serves: modules with GET/POST routes, route parameters,
// JSON responses and model binding, hosted on the BCL's HttpListener. Only what the project uses.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Nancy
{
    public enum HttpStatusCode
    {
        OK = 200,
        Accepted = 202,
        NotFound = 404,
        UnprocessableEntity = 422,
        InternalServerError = 500
    }

    public class Response
    {
        public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.OK;
        public string ContentType { get; set; } = "text/html";
        public Action<Stream> Contents { get; set; } = s => { };

        internal static Response Text(string text, HttpStatusCode status) => new Response
        {
            StatusCode = status,
            Contents = s => s.Write(Encoding.UTF8.GetBytes(text))
        };
    }

    public class ResponseMaker
    {
        // public properties and fields, camelCase; non-finite floats allowed
        internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            IncludeFields = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals,
            // a property of its own type (a vector's normalized) would never end
            TypeInfoResolver = new DefaultJsonTypeInfoResolver
            {
                Modifiers = { info => { foreach (var p in new List<JsonPropertyInfo>(info.Properties)) if (p.PropertyType == info.Type) info.Properties.Remove(p); } }
            }
        };

        public Response AsJson(object model, HttpStatusCode statusCode = HttpStatusCode.OK) => new Response
        {
            StatusCode = statusCode,
            ContentType = "application/json",
            Contents = s => JsonSerializer.Serialize(s, model, model?.GetType() ?? typeof(object), Json)
        };

        public Response FromStream(Stream stream, string contentType) => new Response
        {
            ContentType = contentType,
            Contents = s => stream.CopyTo(s)
        };
    }

    public class Request
    {
        public dynamic Query { get; internal set; }
        internal string Body;
    }

    public class CapturedValues : DynamicObject
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        internal void Add(string name, object value) => values[name] = value;
        public dynamic this[string name] => new CapturedValue(values.TryGetValue(name, out var v) ? v : null);
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = this[binder.Name];
            return true;
        }
    }

    // a route or query value that converts to the type it is used as
    public class CapturedValue
    {
        readonly object value;
        public CapturedValue(object value) { this.value = value; }
        public static implicit operator int(CapturedValue v) => Convert.ToInt32(v.value, CultureInfo.InvariantCulture);
        public static implicit operator float(CapturedValue v) => Convert.ToSingle(v.value, CultureInfo.InvariantCulture);
        public static implicit operator decimal(CapturedValue v) => Convert.ToDecimal(v.value, CultureInfo.InvariantCulture);
        public static implicit operator string(CapturedValue v) => v.ToString();
        public override string ToString() => Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    class Route
    {
        internal readonly string Method;
        internal readonly Regex Pattern;
        internal readonly Func<object, CancellationToken, Task<object>> Action;
        readonly List<(string name, string constraint)> captures = new List<(string, string)>();

        // literal text and captures {name}, {name:int}, {name:decimal}, also inside one segment
        internal Route(string method, string path, Func<object, CancellationToken, Task<object>> action)
        {
            Method = method;
            Action = action;
            var regex = new StringBuilder("^");
            int at = 0;
            foreach (Match m in Regex.Matches(path, @"\{(\w+)(?::(\w+))?\}"))
            {
                regex.Append(Regex.Escape(path.Substring(at, m.Index - at)));
                // A constraint other than int or decimal, such as bool or guid, matches any
                // non-empty text without a slash here and the value stays a string, whereas Nancy
                // checks and converts those constraints too.
                string constraint = m.Groups[2].Value;
                regex.Append("(?<").Append(m.Groups[1].Value).Append('>')
                     .Append(constraint == "int" ? @"-?\d+" : constraint == "decimal" ? @"-?\d+(?:\.\d+)?" : "[^/]+?").Append(')');
                captures.Add((m.Groups[1].Value, constraint));
                at = m.Index + m.Length;
            }
            regex.Append(Regex.Escape(path.Substring(at))).Append("/?$");
            Pattern = new Regex(regex.ToString(), RegexOptions.IgnoreCase);
        }

        internal CapturedValues Match(string method, string path)
        {
            var m = Method == method ? Pattern.Match(path) : System.Text.RegularExpressions.Match.Empty;
            if (!m.Success) return null;
            var parameters = new CapturedValues();
            foreach (var (name, constraint) in captures)
            {
                string text = m.Groups[name].Value;
                if (constraint == "int")
                {
                    if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) return null;
                    parameters.Add(name, i);
                }
                else if (constraint == "decimal") parameters.Add(name, decimal.Parse(text, CultureInfo.InvariantCulture));
                else parameters.Add(name, text);
            }
            return parameters;
        }
    }

    public class RouteTable
    {
        readonly string method;
        readonly NancyModule module;
        internal RouteTable(string method, NancyModule module)
        {
            this.method = method;
            this.module = module;
        }

        public Func<dynamic, dynamic> this[string path]
        {
            set => module.routes.Add(new Route(method, module.modulePath + path, (p, t) => Task.FromResult<object>(value(p))));
        }

        public Func<dynamic, CancellationToken, Task<dynamic>> this[string path, bool runAsync]
        {
            set => module.routes.Add(new Route(method, module.modulePath + path, (p, t) => value(p, t)));
        }
    }

    public abstract class NancyModule
    {
        internal readonly List<Route> routes = new List<Route>();
        internal readonly string modulePath;

        protected NancyModule() : this("") { }
        protected NancyModule(string modulePath)
        {
            this.modulePath = modulePath;
            Get = new RouteTable("GET", this);
            Post = new RouteTable("POST", this);
        }

        public RouteTable Get { get; }
        public RouteTable Post { get; }
        public Request Request { get; set; }
        public ResponseMaker Response { get; } = new ResponseMaker();
    }

    public class DefaultNancyBootstrapper
    {
        protected virtual Bootstrapper.NancyInternalConfiguration InternalConfiguration => Bootstrapper.NancyInternalConfiguration.Default;
        protected virtual void ConfigureApplicationContainer(TinyIoc.TinyIoCContainer container) { }

        /// <summary>
        /// This only reads InternalConfiguration and passes a new, empty container to
        /// ConfigureApplicationContainer. Nancy's bootstrapper also builds its request pipeline and
        /// registers modules and services in that container.
        /// </summary>
        public void Initialise()
        {
            _ = InternalConfiguration;
            ConfigureApplicationContainer(new TinyIoc.TinyIoCContainer());
        }
    }
}

namespace Nancy.Bootstrapper
{
    public class NancyInternalConfiguration
    {
        public static NancyInternalConfiguration Default => new NancyInternalConfiguration();
    }
}

namespace Nancy.TinyIoc
{
    /// <summary>
    /// This has no members here, while Nancy's TinyIoC container can register and resolve types, so
    /// code calling those methods will not build against this stub.
    /// </summary>
    public sealed class TinyIoCContainer { }
}

namespace Nancy.ModelBinding
{
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;

    public static class ModuleExtensions
    {
        // the JSON body into T by member name, ignoring case: public properties and fields, readonly ones too
        public static T Bind<T>(this NancyModule module) =>
            (T)Bind(JsonDocument.Parse(module.Request.Body).RootElement, typeof(T));

        static object Bind(JsonElement json, Type type)
        {
            if (type == typeof(string)) return json.ValueKind == JsonValueKind.Null ? null : json.ToString();
            if (type.IsPrimitive || type == typeof(decimal))
                return Convert.ChangeType(json.ValueKind == JsonValueKind.String ? json.GetString() : json.GetRawText(), type, CultureInfo.InvariantCulture);
            if (type.IsArray)
            {
                var array = Array.CreateInstance(type.GetElementType(), json.GetArrayLength());
                int i = 0;
                foreach (var item in json.EnumerateArray()) array.SetValue(Bind(item, type.GetElementType()), i++);
                return array;
            }
            object result = type.IsValueType ? Activator.CreateInstance(type) : RuntimeHelpers.GetUninitializedObject(type);
            var members = type.GetMembers(BindingFlags.Public | BindingFlags.Instance);
            foreach (var property in json.EnumerateObject())
            {
                var member = members.FirstOrDefault(m => string.Equals(m.Name, property.Name, StringComparison.OrdinalIgnoreCase)
                    && (m is FieldInfo || m is PropertyInfo p && p.CanWrite));
                if (member is FieldInfo f) f.SetValue(result, Bind(property.Value, f.FieldType));
                else if (member is PropertyInfo p) p.SetValue(result, Bind(property.Value, p.PropertyType));
            }
            return result;
        }
    }
}

namespace Nancy.Hosting.Self
{
    using System.Linq;
    using System.Net;
    using HttpStatusCode = Nancy.HttpStatusCode;

    // serves every NancyModule of the loaded assemblies, after the bootstrapper is configured
    public class NancyHost : IDisposable
    {
        readonly Uri[] baseUris;
        HttpListener listener;
        Type[] modules;

        public NancyHost(params Uri[] baseUris) { this.baseUris = baseUris; }

        static IEnumerable<Type> LoadedTypes() => AppDomain.CurrentDomain.GetAssemblies().SelectMany(a =>
        {
            try { return a.GetTypes(); }
            catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }).Where(t => !t.IsAbstract);

        public void Start()
        {
            var bootstrapper = LoadedTypes().FirstOrDefault(t => t.IsSubclassOf(typeof(DefaultNancyBootstrapper))) ?? typeof(DefaultNancyBootstrapper);
            ((DefaultNancyBootstrapper)Activator.CreateInstance(bootstrapper)).Initialise();
            modules = LoadedTypes().Where(t => t.IsSubclassOf(typeof(NancyModule))).ToArray();
            listener = new HttpListener();
            foreach (var uri in baseUris) listener.Prefixes.Add(uri.ToString().TrimEnd('/') + "/");
            listener.Start();
            Task.Run(Listen);
        }

        public void Stop()
        {
            if (listener == null) return;
            listener.Stop();
            listener.Close();
            listener = null;
        }

        public void Dispose() => Stop();

        async Task Listen()
        {
            var l = listener;
            while (l.IsListening)
            {
                HttpListenerContext context;
                try { context = await l.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Handle(context));
            }
        }

        async Task Handle(HttpListenerContext context)
        {
            Response response;
            try
            {
                response = await Dispatch(context.Request);
            }
            catch (Exception e)
            {
                response = Response.Text(e.Message, HttpStatusCode.InternalServerError);
            }
            try
            {
                context.Response.StatusCode = (int)response.StatusCode;
                context.Response.ContentType = response.ContentType;
                response.Contents(context.Response.OutputStream);
            }
            finally { context.Response.Close(); }
        }

        async Task<Response> Dispatch(HttpListenerRequest http)
        {
            string path = Uri.UnescapeDataString(http.Url.AbsolutePath), body;
            using (var reader = new StreamReader(http.InputStream)) body = reader.ReadToEnd();
            var query = new CapturedValues();
            foreach (string key in http.QueryString.AllKeys.Where(k => k != null)) query.Add(key, http.QueryString[key]);
            // The first matching route wins, in the order the module types are found and their
            // routes were added. Nancy instead scores every matching route and picks the most
            // specific one.
            foreach (var type in modules)
            {
                var module = (NancyModule)Activator.CreateInstance(type);
                foreach (var route in module.routes)
                {
                    var parameters = route.Match(http.HttpMethod, path);
                    if (parameters == null) continue;
                    module.Request = new Request { Query = query, Body = body };
                    object result = await route.Action(parameters, CancellationToken.None);
                    return result as Response
                        ?? (result is string text ? Response.Text(text, HttpStatusCode.OK) : module.Response.AsJson(result));
                }
            }
            return Response.Text("Not found", HttpStatusCode.NotFound);
        }
    }
}
