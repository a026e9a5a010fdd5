/*
 * Looks up a user's permission string for a menu, on a connection that opens as soon as the object
 * is constructed and is closed by Dispose.
 */
using MySqlConnector;
using System;
using System.Collections.Generic;

namespace ShareTable.DAO
{
    public class sysMenuBaseDAO : IDisposable
    {
        readonly MySqlConnection _conn = DB.Open();

        /// <summary>使用者在此選單的權限（user_power）；沒有時為空字串</summary>
        public string checkMenu(string menuID, short userSysNo)
        {
            // ExecuteScalar returns null when no row matches. Convert.ToString turns both that and
            // DBNull into an empty string, the blank value that basePage.Mod treats as no
            // permission.
            return Convert.ToString(DB.Command(_conn, "SELECT Power FROM user_power WHERE UserSysNo=@UserSysNo AND MenuID=@MenuID",
                new Dictionary<string, object> { { "@UserSysNo", userSysNo }, { "@MenuID", menuID } }).ExecuteScalar());
        }

        public void Dispose()
        {
            _conn.Dispose();
        }
    }
}
