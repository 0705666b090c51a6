/*
 * Maps rows of the planetwar Map table to cMap objects. Each object holds one row's id, path and
 * name, and it also serves as the gateway that inserts a given map or reads one or all rows back.
 * Reads open the cMySQL connection, walk a data reader by column name, then close the reader and
 * the connection.
 */
using PWCore.IO;
using System;
using System.Collections.Generic;
using System.Text;

namespace PWCore.Model
{
    public class cMap
    {
        /// <summary>
        /// Every cMap, including each one built from a row, creates its own cMySQL from this
        /// initializer.
        /// </summary>
        public cMySQL mySql = new cMySQL();
        #region Properties
        private const String COLUMN_ID = "id";
        private const String COLUMN_PATH = "mappath";
        private const String COLUMN_NAME = "mapname";

        public int _mapID { get; set; }
        public String _mapPath { get; set; }
        public String _mapName { get; set; }
        #endregion
        #region Action Insert, Update, Delete, Select
        /// <summary>
        /// Null stays null, and concatenating null into the query yields '', so a null name or path
        /// is stored as an empty string.
        /// </summary>
        private static String escape(String value)
        {
            return value == null ? null : MySql.Data.MySqlClient.MySqlHelper.EscapeString(value);
        }

        /// <summary>
        /// Inserts the argument's name and path, not this object's, and leaves the id to the table.
        /// Returns true when at least one row was affected.
        /// </summary>
        public bool addNewMap(cMap map)
        {
            String insertQuery = "INSERT INTO `planetwar`.`Map` (`mapname`, `mappath`) VALUES ('" + escape(map._mapName) + "', '" + escape(map._mapPath) + "');";

            return mySql.ExecuteNonQuery(insertQuery) > 0;

        }
        public cMap getMapByID(int mapID)
        {
            // mapID is an int, so only digits or a minus sign reach the query; 5 gives `id`=5.
            String selectQuery = "SELECT * FROM `planetwar`.`Map` where `id`=" + mapID + ";";
            cMap result = null;

            mySql.OpenCon();
            MySql.Data.MySqlClient.MySqlDataReader dataReader = mySql.ExecuteReader(selectQuery);
            if (dataReader.HasRows)
            {
                // Reads only the first row; returns null when no row matches.
                dataReader.Read();
                result = new cMap();
                result._mapID = dataReader.GetInt32(COLUMN_ID);
                result._mapPath = dataReader.GetString(COLUMN_PATH);
                result._mapName = dataReader.GetString(COLUMN_NAME);
            }
            dataReader.Close();
            mySql.CloseCon();
            return result;
        }

        public List<cMap> getAllMap()
        {
            String selectQuery = "SELECT * FROM `planetwar`.`Map` ;";
            List<cMap> results = new List<cMap>();
            cMap result = null;

            mySql.OpenCon();
            MySql.Data.MySqlClient.MySqlDataReader dataReader = mySql.ExecuteReader(selectQuery);
            if (dataReader.HasRows)
            {
                // Builds a new cMap for each row; an empty table yields an empty list, never null.
                while (dataReader.Read())
                {
                    result = new cMap();
                    result._mapID = dataReader.GetInt32(COLUMN_ID);
                    result._mapPath = dataReader.GetString(COLUMN_PATH);
                    result._mapName = dataReader.GetString(COLUMN_NAME);
                    results.Add(result);
                }
            }
            dataReader.Close();
            mySql.CloseCon();
            return results;
        }
        #endregion
    }
}
