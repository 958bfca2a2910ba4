/*
 * Names the two feed formats, RSS and Atom.
 */
namespace MvcLiteBlog.Helpers
{
    internal enum FeedType
    {
        RSS,
        ATOM
    }
}
