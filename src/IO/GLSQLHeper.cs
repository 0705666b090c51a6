/*
 * Declares an empty internal class in PWCore.IO with no members or behavior.
 */
namespace PWCore.IO
{
    class GLSQLHeper
    {
    }
}
