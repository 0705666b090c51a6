/*
 * Maps rows of the Account table in the planetwar schema to cAccount objects through a cMySQL
 * helper. Each instance holds both account fields and its own cMySQL object, so the read methods
 * build fresh cAccount instances for results. Reads open the connection, run a reader, copy
 * columns by name, then close the reader before the connection.
 */
namespace PWCore.Model
{
    #region using

    using System.Collections.Generic;
    using System.Text;
    using System.Data;
    using PWCore.IO;
    using MySql.Data.MySqlClient;

    #endregion

    public class cAccount
    {
        /// <summary>
        /// Column names used by the readers; they must match the columns returned by SELECT *.
        /// </summary>
        private const string COLUMN_ID = "id";
        private const string COLUMN_USERNAME = "username";
        private const string COLUMN_NAME = "name";

        public int _userID { get; set; }
        public string _username { get; set; }
        public string _name { get; set; }

        public cMySQL mySql = new cMySQL();

        public bool addNewAccount(cAccount acc)
        {
            // Null username or name is stored as an empty string; both values are escaped before
            // concatenation.
            string SQL_STATEMENT = "INSERT INTO `planetwar`.`Account` (`userName`, `name`)" +
                " VALUES ('" + MySqlHelper.EscapeString(acc._username ?? string.Empty) + "', '" + MySqlHelper.EscapeString(acc._name ?? string.Empty) + "');";

            // Reports success when the returned count is above zero.
            return mySql.ExecuteNonQuery(SQL_STATEMENT) > 0;
        }

        public cAccount getAccByID(int accID)
        {
            string SQL_STATEMENT = "SELECT * FROM `planetwar`.`Account` where `id`=" + accID + ";";

            cAccount acc = null;

            mySql.OpenCon();
            MySqlDataReader dr = mySql.ExecuteReader(SQL_STATEMENT);
            // Returns null when no row matches; only the first row is copied.
            if (dr.HasRows)
            {
                dr.Read();
                acc = new cAccount();
                acc._userID = dr.GetInt32(COLUMN_ID);
                acc._username = dr.GetString(COLUMN_USERNAME);
                acc._name = dr.GetString(COLUMN_NAME);
            }
            dr.Close();
            mySql.CloseCon();

            return acc;
        }

        public List<cAccount> getAllAcc()
        {
            string SQL_STATEMENT = "SELECT * FROM `planetwar`.`Account`;";
            List<cAccount> accList = new List<cAccount>();

            cAccount acc = null;

            mySql.OpenCon();
            MySqlDataReader dr = mySql.ExecuteReader(SQL_STATEMENT);
            if (dr.HasRows)
            {
                // Returns an empty list, not null, when the table has no rows.
                while (dr.Read())
                {
                    acc = new cAccount();
                    acc._userID = dr.GetInt32(COLUMN_ID);
                    acc._username = dr.GetString(COLUMN_USERNAME);
                    acc._name = dr.GetString(COLUMN_NAME);

                    accList.Add(acc);
                }
            }
            dr.Close();
            mySql.CloseCon();

            return accList;
        }
    }
}
