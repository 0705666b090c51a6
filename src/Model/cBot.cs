/*
 * Serves as one row of the Bot table, with id, name, owning account id, default flag and path, and
 * also as that table's data access through its own cMySQL. The three readers open the connection,
 * run a SELECT, copy each row by column name into a new cBot, and close the reader and connection
 * in a finally block. addNewBot binds its values as command parameters but neither opens nor
 * closes the connection. So the caller must have opened mySql first.
 */
using System.Collections.Generic;
using System.Text;
using PWCore.IO;

namespace PWCore.Model
{
    public class cBot
    {
        /// <summary>
        /// Every cBot, including each one built per row, creates its own cMySQL and connection
        /// object.
        /// </summary>
        public cMySQL mySql = new cMySQL();
        public int _botID { get; set; }
        public string _botName { get; set; }
        public int _userID { get; set; }
        public bool _isDefault { get; set; }
        public string _botPath { get; set; }

        /// <summary>
        /// Column names used for the reader's by-name lookups.
        /// </summary>
        const string COLUMN_ID = "id";
        const string COLUMN_BOT_NAME = "botname";
        const string COLUMN_USER_ID = "idAccount";
        const string COLUMN_IS_DEFAULT = "isdefault";
        const string COLUMN_BOT_PATH = "botpath";

        /// <summary>
        /// Returns true when at least one row was inserted. The new id is not read back into
        /// _botID.
        /// </summary>
        public bool addNewBot(cBot bot)
        {
            string sql = "INSERT INTO `planetwar`.`Bot` (`botname`, `idaccount`, `isdefault`, `botpath`) " +
                        "VALUES (@botname, @idaccount, @isdefault, @botpath);";
            MySql.Data.MySqlClient.MySqlCommand command = new MySql.Data.MySqlClient.MySqlCommand(sql, mySql.cn);
            command.Parameters.AddWithValue("@botname", bot._botName);
            command.Parameters.AddWithValue("@idaccount", bot._userID);
            command.Parameters.AddWithValue("@isdefault", bot._isDefault);
            command.Parameters.AddWithValue("@botpath", bot._botPath);
            return (command.ExecuteNonQuery() > 0);
        }

        /// <summary>
        /// Returns null when no row matches. If several rows match, only the first is read.
        /// </summary>
        public cBot getBotByID(int botID)
        {
            string sql = "SELECT * FROM `planetwar`.`Bot` where `id`=" + botID + ";";
            cBot bot = null;
            mySql.OpenCon();
            MySql.Data.MySqlClient.MySqlDataReader reader = mySql.ExecuteReader(sql);
            try
            {
                if (reader.HasRows)
                {
                    reader.Read();
                    bot = new cBot();
                    bot._botID = reader.GetInt32(COLUMN_ID);
                    bot._botName = reader.GetString(COLUMN_BOT_NAME);
                    bot._userID = reader.GetInt32(COLUMN_USER_ID);
                    bot._isDefault = reader.GetBoolean(COLUMN_IS_DEFAULT);
                    bot._botPath = reader.GetString(COLUMN_BOT_PATH);

                }
            }
            finally
            {
                // The reader has to be closed before CloseCon, because the connection allows only
                // one open reader at a time. Both are closed also when a getter throws, as it does
                // on a NULL column, so that this instance can run its next query.
                reader.Close();
                mySql.CloseCon();
            }
            return bot;
        }

        /// <summary>
        /// Returns an empty list, never null, when the account has no bots.
        /// </summary>
        public List<cBot> getBotByUID(int uid)
        {
            string sql = "SELECT * FROM `planetwar`.`Bot` where `idaccount`=" + uid + ";";
            List<cBot> botList = new List<cBot>();
            cBot bot = null;
            mySql.OpenCon();
            MySql.Data.MySqlClient.MySqlDataReader reader = mySql.ExecuteReader(sql);
            try
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        bot = new cBot();
                        bot._botID = reader.GetInt32(COLUMN_ID);
                        bot._botName = reader.GetString(COLUMN_BOT_NAME);
                        bot._userID = reader.GetInt32(COLUMN_USER_ID);
                        bot._isDefault = reader.GetBoolean(COLUMN_IS_DEFAULT);
                        bot._botPath = reader.GetString(COLUMN_BOT_PATH);

                        botList.Add(bot);
                    }
                }
            }
            finally
            {
                reader.Close();
                mySql.CloseCon();
            }
            return botList;
        }

        /// <summary>
        /// Uses the same mapping with no filter. A row that fails to map ends the call with the
        /// exception, so no partial list is returned.
        /// </summary>
        public List<cBot> getAllBot()
        {
            string sql = "SELECT * FROM `planetwar`.`Bot`;";
            List<cBot> botList = new List<cBot>();
            cBot bot = null;
            mySql.OpenCon();
            MySql.Data.MySqlClient.MySqlDataReader reader = mySql.ExecuteReader(sql);
            try
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        bot = new cBot();
                        bot._botID = reader.GetInt32(COLUMN_ID);
                        bot._botName = reader.GetString(COLUMN_BOT_NAME);
                        bot._userID = reader.GetInt32(COLUMN_USER_ID);
                        bot._isDefault = reader.GetBoolean(COLUMN_IS_DEFAULT);
                        bot._botPath = reader.GetString(COLUMN_BOT_PATH);

                        botList.Add(bot);
                    }
                }
            }
            finally
            {
                reader.Close();
                mySql.CloseCon();
            }
            return botList;
        }
    }
}
