// Stand-in for the ServiceStack framework (not served by any registry here): the request DTO and
// service attributes that the tree uses, with the members it sets.
namespace ServiceStack
{
    /// <summary>A REST path (with an optional comma-separated list of verbs) that a request DTO answers.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RouteAttribute : Attribute
    {
        public RouteAttribute(string path) : this(path, null) { }

        public RouteAttribute(string path, string verbs)
        {
            Path = path;
            Verbs = verbs;
        }

        public string Path { get; set; }

        public string Verbs { get; set; }

        public string Summary { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public class ApiAttribute : Attribute
    {
        public ApiAttribute() { }

        public ApiAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class, AllowMultiple = true)]
    public class ApiMemberAttribute : Attribute
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsRequired { get; set; }

        public bool AllowMultiple { get; set; }

        public string ParameterType { get; set; }

        public string DataType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class, AllowMultiple = true)]
    public class ApiAllowableValuesAttribute : Attribute
    {
        public ApiAllowableValuesAttribute(string name, Type enumType)
        {
            Name = name;
            Values = enumType.IsEnum ? Enum.GetNames(enumType) : null;
        }

        public string Name { get; set; }

        public string[] Values { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TagAttribute : Attribute
    {
        public TagAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }

    /// <summary>The service (or method) needs a signed-in session.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
    public class AuthenticateAttribute : Attribute
    {
    }

    /// <summary>The signed-in user must hold each named permission.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = true)]
    public class RequiredPermissionAttribute : Attribute
    {
        public RequiredPermissionAttribute(params string[] permissions)
        {
            RequiredPermissions = permissions.ToList();
        }

        public List<string> RequiredPermissions { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
    public class CompressResponseAttribute : Attribute
    {
    }
}
