// Stand-in for the ServiceStack framework: the marker that ties a request DTO to its response type.
namespace ServiceStack
{
    public interface IReturn
    {
    }

    public interface IReturn<T> : IReturn
    {
    }
}
