/*
 * Declares an empty internal class with no members.
 */
namespace EMUtils
{
    class CommonEnum
    {
    }
}
