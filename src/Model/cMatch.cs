/*
 * Maps rows of the planetwar match table to cMatch objects and tracks each match's state in the
 * database. A match is inserted with its bot count, comma-separated bot list, map and log file.
 * getUnplayedMatch returns rows with no winner and inprogress '0', and it deletes any row whose
 * bot list disagrees with its count. updateInProgress stores the live log and turn,
 * updateStartTime stamps the start, and updateWinPlayer records the winner. Reads, deletes and
 * updates open and close the cMySQL connection around their query.
 */
using PWCore.IO;
using System;
using System.Collections.Generic;
using System.Text;

namespace PWCore.Model
{
    public class cMatch
    {
        /// <summary>
        /// Each cMatch, including every one built from a row, creates its own cMySQL from this
        /// initializer.
        /// </summary>
        public cMySQL mySql = new cMySQL();
        #region Properties
        private const String COLUMN_ID = "id";
        private const String COLUMN_NUM_BOT = "numbot";
        private const String COLUMN_BOT_LIST = "botlist";
        private const String COLUMN_BOT_WIN = "botwin";
        private const String COLUMN_MAP_ID = "mapid";
        private const String COLUMN_LOG_FILE = "logfile";
        private const String COLUMN_IN_PROGRESS = "inprogress";
        private const String COLUMN_LIVE_LOG = "livelog";
        private const String COLUMN_LIVE_TURN = "liveturn";
        private const String COLUMN_START_TIME = "starttime";

        /// <summary>
        /// getUnplayedMatch fills only id, numbot, botlist, mapid, logfile and inprogress; the
        /// other properties keep their defaults there.
        /// </summary>
        public int _matchID { get; set; }
        public int _numBots { get; set; }
        public String _botList { get; set; }
        public int _botWinID { get; set; }
        /// <summary>
        /// The map id is kept as text: it is read with GetString and inserted as a quoted, escaped
        /// string.
        /// </summary>
        public String _mapID { get; set; }
        public String _logPath { get; set; }
        /// <summary>
        /// Read as text; getUnplayedMatch matches the string '0', and updateInProgress writes 1 or
        /// 0.
        /// </summary>
        public String _inProgress { get; set; }
        public String _liveLog { get; set; }
        public String _liveTurn { get; set; }
        public DateTime _startTime { get; set; }
        #endregion
        #region Action Insert, Update, Delete, Select
        /// <summary>
        /// Null stays null, and concatenating it into a query yields '', so a null string is stored
        /// as empty text rather than SQL NULL.
        /// </summary>
        private static String escape(String value)
        {
            return value == null ? null : MySql.Data.MySqlClient.MySqlHelper.EscapeString(value);
        }

        /// <summary>
        /// Inserts the argument's values, not this object's. Numbers go in unquoted and strings
        /// escaped and quoted; other columns are left to the table. Returns true when at least one
        /// row was affected.
        /// </summary>
        public bool addNewMatch(cMatch match)
        {
            String insertQuery = "INSERT INTO `planetwar`.`match` (`numbot`, `botlist`, `botwin`, `mapid`, `logfile`) VALUES ("
                        + match._numBots + ", '" + escape(match._botList) + "', " + match._botWinID + ", '" + escape(match._mapID) + "', '" + escape(match._logPath) + "');";

            return mySql.ExecuteNonQuery(insertQuery) > 0;

        }
        /// <summary>
        /// Returns null when no row has this id. A match not played yet has NULL in botwin, read as
        /// 0, and may have NULL in livelog and liveturn, read as null; a NULL in any other column
        /// throws, and the reader and connection are closed all the same.
        /// </summary>
        public cMatch getMatchByID(int matchID)
        {
            // matchID is an int, so the query carries only digits or a minus sign; 7 gives `id`=7.
            String selectQuery = "SELECT * FROM `planetwar`.`match` where `id`=" + matchID + ";";
            cMatch result = null;

            mySql.OpenCon();
            MySql.Data.MySqlClient.MySqlDataReader dataReader = mySql.ExecuteReader(selectQuery);
            try
            {
                if (dataReader.HasRows)
                {
                    // Reads only the first row, so a duplicate id would return just one match.
                    dataReader.Read();
                    result = new cMatch();
                    result._matchID = dataReader.GetInt32(COLUMN_ID);
                    result._numBots = dataReader.GetInt32(COLUMN_NUM_BOT);
                    result._botList = dataReader.GetString(COLUMN_BOT_LIST);
                    result._botWinID = dataReader.IsDBNull(dataReader.GetOrdinal(COLUMN_BOT_WIN)) ? 0 : dataReader.GetInt32(COLUMN_BOT_WIN);
                    result._mapID = dataReader.GetString(COLUMN_MAP_ID);
                    result._logPath = dataReader.GetString(COLUMN_LOG_FILE);
                    result._inProgress = dataReader.GetString(COLUMN_IN_PROGRESS);
                    result._liveLog = dataReader.IsDBNull(dataReader.GetOrdinal(COLUMN_LIVE_LOG)) ? null : dataReader.GetString(COLUMN_LIVE_LOG);
                    result._liveTurn = dataReader.IsDBNull(dataReader.GetOrdinal(COLUMN_LIVE_TURN)) ? null : dataReader.GetString(COLUMN_LIVE_TURN);
                    result._startTime = dataReader.GetDateTime(COLUMN_START_TIME);
                }
            }
            finally
            {
                dataReader.Close();
                mySql.CloseCon();
            }
            return result;
        }

        /// <summary>
        /// Returns an empty list when the table has no rows. NULL columns are read as in
        /// getMatchByID.
        /// </summary>
        public List<cMatch> getAllMatch()
        {
            String selectQuery = "SELECT * FROM `planetwar`.`match` ;";
            List<cMatch> results = new List<cMatch>();
            cMatch result = null;

            mySql.OpenCon();
            MySql.Data.MySqlClient.MySqlDataReader dataReader = mySql.ExecuteReader(selectQuery);
            try
            {
                if (dataReader.HasRows)
                {
                    // If any row throws while it is read, the whole call throws and the rows
                    // already built are dropped.
                    while (dataReader.Read())
                    {
                        result = new cMatch();
                        result._matchID = dataReader.GetInt32(COLUMN_ID);
                        result._numBots = dataReader.GetInt32(COLUMN_NUM_BOT);
                        result._botList = dataReader.GetString(COLUMN_BOT_LIST);
                        result._botWinID = dataReader.IsDBNull(dataReader.GetOrdinal(COLUMN_BOT_WIN)) ? 0 : dataReader.GetInt32(COLUMN_BOT_WIN);
                        result._mapID = dataReader.GetString(COLUMN_MAP_ID);
                        result._logPath = dataReader.GetString(COLUMN_LOG_FILE);
                        result._inProgress = dataReader.GetString(COLUMN_IN_PROGRESS);
                        result._liveLog = dataReader.IsDBNull(dataReader.GetOrdinal(COLUMN_LIVE_LOG)) ? null : dataReader.GetString(COLUMN_LIVE_LOG);
                        result._liveTurn = dataReader.IsDBNull(dataReader.GetOrdinal(COLUMN_LIVE_TURN)) ? null : dataReader.GetString(COLUMN_LIVE_TURN);
                        result._startTime = dataReader.GetDateTime(COLUMN_START_TIME);
                        results.Add(result);
                    }
                }
            }
            finally
            {
                dataReader.Close();
                mySql.CloseCon();
            }
            return results;
        }
        public List<cMatch> getUnplayedMatch()
        {
            // A row leaves this set once updateWinPlayer sets botwin or updateInProgress writes
            // inprogress 1.
            String selectQuery = "SELECT * FROM `planetwar`.`match` where `botwin` is null and `inprogress`='0';";
            List<cMatch> results = new List<cMatch>();
            cMatch result = null;

            mySql.OpenCon();
            MySql.Data.MySqlClient.MySqlDataReader dataReader = mySql.ExecuteReader(selectQuery);
            if (dataReader.HasRows)
            {
                while (dataReader.Read())
                {
                    // A row whose read throws, for example on a NULL in one of these columns, is
                    // left out, and the loop moves on to the next row.
                    try
                    {
                        result = new cMatch();
                        result._matchID = dataReader.GetInt32(COLUMN_ID);
                        result._numBots = dataReader.GetInt32(COLUMN_NUM_BOT);
                        result._botList = dataReader.GetString(COLUMN_BOT_LIST);
                        result._mapID = dataReader.GetString(COLUMN_MAP_ID);
                        result._logPath = dataReader.GetString(COLUMN_LOG_FILE);
                        result._inProgress = dataReader.GetString(COLUMN_IN_PROGRESS);
                        results.Add(result);

                    }
                    catch (Exception ex)
                    {

                    }
                }
            }
            dataReader.Close();
            mySql.CloseCon();
            // Runs after the reader and connection are closed; each deleteMatchByID call opens and
            // closes a connection of its own.
            for (int i = 0; i < results.Count; i++)
            {
                int numBotFound = 0;
                // Counts bot-list entries other than "0" after trimming. "3, 0,5" gives 2, so the
                // row stays when numbot is 2 and is deleted when it is 3. An empty entry also
                // counts, so "3,,5" gives 3.
                foreach (String item in results[i]._botList.Split(','))
                {
                    if (!item.Trim().Equals("0"))
                    {
                        numBotFound++;
                    }
                }
                if (numBotFound != results[i]._numBots)
                {
                    // Removes the row from both the database and the list; i-- revisits the index
                    // that the next entry has shifted into.
                    deleteMatchByID(results[i]._matchID);
                    results.RemoveAt(i);
                    i--;
                }
            }
            return results;
        }
        public void deleteMatchByID(int id)
        {
            // Deletes the rows that carry this id; when none match, nothing is removed and no
            // error is raised.
            String deleteQuery = "DELETE FROM `planetwar`.`match` WHERE `id`='" + id + "'";
            mySql.OpenCon();
            mySql.ExecuteNonQuery(deleteQuery);
            mySql.CloseCon();
        }

        /// <summary>
        /// Uses only match._matchID. Setting botwin takes the row out of getUnplayedMatch, whose
        /// filter needs botwin IS NULL.
        /// </summary>
        public void updateWinPlayer(cMatch match, int playerWin)
        {
            String updateQuery = "UPDATE `planetwar`.`match` SET `botwin`=" + playerWin + " WHERE `id`=" + match._matchID;
            mySql.OpenCon();
            mySql.ExecuteNonQuery(updateQuery);
            mySql.CloseCon();
        }
        public void updateInProgress(cMatch match, bool inProgress, String liveLog, int liveturn)
        {
            // With true, log L and turn 12 this writes inprogress=1, the escaped text of L and
            // liveturn '12'. A null liveLog is stored as empty text.
            String updateQuery = "UPDATE `planetwar`.`match` SET `inprogress`=" + (inProgress ? 1 : 0) + ", `livelog`='" + escape(liveLog) + "', `liveturn`='" + liveturn + "' WHERE `id`=" + match._matchID;
            mySql.OpenCon();
            mySql.ExecuteNonQuery(updateQuery);
            mySql.CloseCon();
        }
        public void updateStartTime(cMatch match)
        {
            // NOW() takes its time from the database server's clock, not from this process.
            String updateQuery = "UPDATE `planetwar`.`match` SET `starttime`=NOW() WHERE `id`=" + match._matchID;
            mySql.OpenCon();
            mySql.ExecuteNonQuery(updateQuery);
            mySql.CloseCon();
        }
        #endregion
    }
}
