// Stand-in for the slf4net package, which NuGet does not serve: only what PathTrimmingTextBlock calls.
namespace slf4net
{
    /// <summary>
    /// A logger named after the type it was made for.
    /// </summary>
    public interface ILogger
    {
    }
}
