/*
 * Saves each reported error as one row through xData.SaveTyped with the pal_ prefix, unless record
 * is false. The user's name, surname and email go in the row, or an empty name when user isn't an
 * oUser.
 */
using System;
using framework_business;

namespace framework_library
{
    public static class exception
    {
        /// <summary>Records where an error happened, its message, the signed-in user and the time.</summary>
        public static void HandleException(string source, string method, string message, object user, bool record = true)
        {
            if (!record) return;
            oUser u = user as oUser;
            oExceptions row = new oExceptions();
            row.source = source;
            row.method = method;
            row.Exception = message;
            row.userName = u == null ? "" : (u.name + " " + u.surname + " <" + u.email + ">").Trim();
            row.dateCreated = DateTime.Now;
            xData.SaveTyped("recId", typeof(oExceptions), row, "pal_", false);
        }
    }
}
