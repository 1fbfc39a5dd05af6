// Stand-in for the Facebook SDK (Facebook.Unity): the login result the EPS Facebook wrapper hands its callers.
namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
    }
}
