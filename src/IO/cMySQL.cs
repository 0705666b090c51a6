/*
 * Wraps one MySqlConnection built from the application settings' connection string. Callers open
 * it, run raw SQL text through the Execute helpers, then close it. InsertReturnId reads
 * LAST_INSERT_ID() on the same connection, because MySQL keeps that value per connection, and
 * returns 0 when no row changed.
 */
using System;

using MySql.Data.MySqlClient;
using PWCore.Properties;

namespace PWCore.IO
{
    public class cMySQL
    {
        public MySqlConnection cn;
        public cMySQL()
        {
            cn = new MySqlConnection(Settings.Default.PlanetWarConnectionString);
        }

        public void OpenCon()
        {
            cn.Open();
        }

        public void CloseCon()
        {
            cn.Close();
        }

        /// <summary>
        /// The returned reader keeps the connection busy until it is closed.
        /// </summary>
        public MySqlDataReader ExecuteReader(string sql)
        {
            MySqlCommand command = new MySqlCommand(sql, cn);
            return command.ExecuteReader();

        }

        public int ExecuteNonQuery(string sql)
        {
            MySqlCommand command = new MySqlCommand(sql, cn);
            return command.ExecuteNonQuery();
        }
        public object ExecuteScalar(string sql)
        {
            MySqlCommand command = new MySqlCommand(sql, cn);
            return command.ExecuteScalar();
        }

        public int InsertReturnId(string sql)
        {
            MySqlCommand command = new MySqlCommand(sql, cn);
            int result = command.ExecuteNonQuery();
            if (result >= 1)
            {
                return GetLastInsertedId();
            }
            return 0;            
        }

        public int GetLastInsertedId()
        {
            MySqlCommand command = new MySqlCommand("SELECT LAST_INSERT_ID()", cn);
            object result = command.ExecuteScalar();
            return Convert.ToInt32(result);
        }

    }
}
