/*
 * Tests for the account, bot, map and match record classes and for cMySQL, run against a live
 * MySQL database. Each test inserts through a class's add method or through raw SQL, takes the new
 * id with GetLastInsertedId, then reads the row back through the class's getters and compares
 * fields. Inserts are wrapped in mySql.OpenCon and CloseCon, while the getters are called with no
 * connection opened by the test.
 */
using System;
using System.Linq;
using MySql.Data.MySqlClient;
using PWCore.IO;
using PWCore.Model;
using Xunit;

namespace PWCore.Tests
{
    /// <summary>
    /// The Model classes against the server that PlanetWarConnectionString names; each test adds
    /// rows of its own.
    /// </summary>
    public class DatabaseTests
    {
        /// <summary>
        /// Twelve hex digits of a new GUID. xUnit builds a new instance for each test, so each test
        /// gets its own value and can pick out its rows from those left by other runs.
        /// </summary>
        private readonly string m_Unique = Guid.NewGuid().ToString("N").Substring(0, 12);

        [Fact]
        public void Accounts_AreAddedAndReadBack()
        {
            cAccount accounts = new cAccount();
            accounts.mySql.OpenCon();
            // The apostrophe in the username checks that a quote is stored and read back
            // unchanged.
            Assert.True(accounts.addNewAccount(new cAccount { _username = "it's " + m_Unique, _name = "Ann" }));
            int id = accounts.mySql.GetLastInsertedId();
            accounts.mySql.CloseCon();

            cAccount account = accounts.getAccByID(id);
            Assert.Equal("it's " + m_Unique, account._username);
            Assert.Equal("Ann", account._name);
            Assert.Contains(accounts.getAllAcc(), a => a._userID == id && a._username == account._username);
            // No row has id -1, and the lookup is expected to return null rather than throw.
            Assert.Null(accounts.getAccByID(-1));
        }

        [Fact]
        public void Bots_AreAddedAndReadBack_AlsoByAccount()
        {
            // A random user id, so getBotByUID is expected to find just the two bots added below.
            int account = new Random().Next(1000000, int.MaxValue);
            cBot bots = new cBot();
            bots.mySql.OpenCon();
            Assert.True(bots.addNewBot(new cBot { _botName = m_Unique, _userID = account, _isDefault = true, _botPath = "bots/" + m_Unique }));
            int id = bots.mySql.GetLastInsertedId();
            Assert.True(bots.addNewBot(new cBot { _botName = m_Unique + "b", _userID = account, _isDefault = false, _botPath = "" }));
            bots.mySql.CloseCon();

            cBot bot = bots.getBotByID(id);
            Assert.Equal(new object[] { m_Unique, account, true, "bots/" + m_Unique },
                new object[] { bot._botName, bot._userID, bot._isDefault, bot._botPath });
            // The bots must come back in insertion order, the default one first, or the sequence
            // comparison fails.
            Assert.Equal(new[] { true, false }, bots.getBotByUID(account).Select(b => b._isDefault));
            Assert.Contains(bots.getAllBot(), b => b._botID == id);
        }

        [Fact]
        public void Maps_AreAddedAndReadBack()
        {
            cMap maps = new cMap();
            maps.mySql.OpenCon();
            Assert.True(maps.addNewMap(new cMap { _mapName = m_Unique, _mapPath = "Map/map7.txt" }));
            int id = maps.mySql.GetLastInsertedId();
            maps.mySql.CloseCon();

            cMap map = maps.getMapByID(id);
            Assert.Equal(m_Unique, map._mapName);
            Assert.Equal("Map/map7.txt", map._mapPath);
            Assert.Contains(maps.getAllMap(), m => m._mapID == id);
        }

        [Fact]
        public void Matches_AreAddedWithTheTableDefaults_AndReadBack()
        {
            cMatch matches = new cMatch();
            matches.mySql.OpenCon();
            Assert.True(matches.addNewMatch(new cMatch { _numBots = 2, _botList = "3, 7", _botWinID = 3, _mapID = "7", _logPath = m_Unique }));
            int id = matches.mySql.GetLastInsertedId();
            matches.mySql.CloseCon();

            cMatch match = matches.getMatchByID(id);
            // _inProgress, _liveLog and _liveTurn were never set on the inserted object, so "0",
            // "" and "0" are what the table supplies.
            Assert.Equal(new object[] { 2, "3, 7", 3, "7", m_Unique, "0", "", "0" }, new object[] { match._numBots,
                match._botList, match._botWinID, match._mapID, match._logPath, match._inProgress, match._liveLog, match._liveTurn });
            Assert.Contains(matches.getAllMatch(), m => m._matchID == id);
        }

        [Fact]
        public void UnplayedMatches_AreReturned_AndThoseWithAWrongBotListDeleted()
        {
            cMatch matches = new cMatch();
            // Both rows share the same three-item bot list and differ only in numbot, 2 against 3.
            int kept = Insert(matches, 2, "3, 0, 7");
            int wrong = Insert(matches, 3, "3, 0, 7");
            Assert.Contains(matches.getAllMatch(), m => m._matchID == kept && m._botWinID == 0);

            // getUnplayedMatch is expected to return the 2-bot row and to delete the 3-bot row as
            // it runs, which the next assert checks.
            Assert.Contains(matches.getUnplayedMatch(), m => m._matchID == kept && m._botList == "3, 0, 7");
            Assert.Null(matches.getMatchByID(wrong));

            cMatch match = new cMatch { _matchID = kept };
            // Marking the match in progress, with a live log and turn 12, takes it out of what
            // getUnplayedMatch returns.
            matches.updateInProgress(match, true, "P 1 2 1 3 4\ngo\n", 12);
            Assert.DoesNotContain(matches.getUnplayedMatch(), m => m._matchID == kept);
            matches.updateWinPlayer(match, 7);
            matches.updateStartTime(match);
            cMatch played = matches.getMatchByID(kept);
            Assert.Equal(new object[] { 7, "1", "P 1 2 1 3 4\ngo\n", "12" },
                new object[] { played._botWinID, played._inProgress, played._liveLog, played._liveTurn });
            // The row was inserted with a 2000-01-01 start time, so a later year shows that
            // updateStartTime wrote a new one.
            Assert.True(played._startTime.Year > 2000);
        }

        [Fact]
        public void InsertReturnId_ReturnsTheNewRowsId()
        {
            cMySQL sql = new cMySQL();
            sql.OpenCon();
            int id = sql.InsertReturnId("INSERT INTO `planetwar`.`Map` (`mapname`, `mappath`) VALUES ('scalar', 'scalar.txt');");
            // The returned id is compared with the largest id in Map, which matches only if no
            // other Map insert lands between the two statements.
            Assert.Equal(id, Convert.ToInt32(sql.ExecuteScalar("SELECT MAX(`id`) FROM `planetwar`.`Map`;")));
            // A 'scalar' row is added on every run, so the update matches at least the row just
            // inserted.
            Assert.True(sql.ExecuteNonQuery("UPDATE `planetwar`.`Map` SET `mappath` = 'scalar.txt' WHERE `mapname` = 'scalar';") >= 1);
            sql.CloseCon();
        }

        /// <summary>
        /// An unplayed match row: no winner, not in progress, started long ago.
        /// </summary>
        private static int Insert(cMatch matches, int numBots, string botList)
        {
            matches.mySql.OpenCon();
            // The command runs on matches.mySql.cn, so OpenCon must come first; numBots and
            // botList go in as parameters, not as SQL text.
            MySqlCommand command = new MySqlCommand("INSERT INTO `planetwar`.`match` (`numbot`, `botlist`, `mapid`, `logfile`, `starttime`)"
                + " VALUES (@numbot, @botlist, '1', '', '2000-01-01');", matches.mySql.cn);
            command.Parameters.AddWithValue("@numbot", numBots);
            command.Parameters.AddWithValue("@botlist", botList);
            command.ExecuteNonQuery();
            int id = matches.mySql.GetLastInsertedId();
            matches.mySql.CloseCon();
            return id;
        }
    }
}
