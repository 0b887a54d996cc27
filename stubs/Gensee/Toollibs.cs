/*
 * Plain stand-in for the Com.Gensee.Toollibs library, which can't be had here. The course library
 * imports its namespace and calls none of its members, so it holds only that namespace.
 */
namespace Com.Gensee.Toollibs
{
    /// <summary>Names the library's namespace, which the course library imports.</summary>
    public static class ToollibsLibrary
    {
    }
}
