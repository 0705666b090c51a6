/*
 * Declares the Util class, which has no members.
 */
namespace PWCore.IO
{
    #region using

    using System.Net.Mail;

    #endregion

    class Util
    {
    }
}
