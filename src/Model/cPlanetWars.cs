using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace PWCore.Model
{
    /// <summary>
    /// The state of one match and its rules. The text form, shared with the map files, is one item
    /// a line: "P x y owner ships growth" for a planet (ids follow the order of the lines) and
    /// "F owner ships source destination totalTripLength turnsRemaining" for a fleet.
    /// </summary>
    public class cPlanetWars
    {
        #region Fields
        private List<cPlanet> m_Planets = new List<cPlanet>();
        private List<cFleet> m_Fleets = new List<cFleet>();
        #endregion

        #region Properties
        /// <summary>
        /// How many turns have been played (DoTimeStep calls).
        /// </summary>
        public int NumTurns { get; private set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Parses the text form. Blank lines are skipped; any other line that is not a planet or a
        /// fleet throws a FormatException.
        /// </summary>
        public cPlanetWars(string gameState)
        {
            foreach (string line in gameState.Split('\n'))
            {
                string[] tokens = line.Split(new char[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length == 0)
                    continue;
                if (tokens[0] == "P" && tokens.Length == 6)
                {
                    m_Planets.Add(new cPlanet(ParseDouble(tokens[1]), ParseDouble(tokens[2]),
                        ParseInt(tokens[3]), ParseInt(tokens[4]), ParseInt(tokens[5])));
                }
                else if (tokens[0] == "F" && tokens.Length == 7)
                {
                    m_Fleets.Add(new cFleet(ParseInt(tokens[1]), ParseInt(tokens[2]), ParseInt(tokens[3]),
                        ParseInt(tokens[4]), ParseInt(tokens[5]), ParseInt(tokens[6])));
                }
                else
                {
                    throw new FormatException("Not a planet or a fleet: " + line);
                }
            }
        }
        #endregion

        #region Methods
        public List<cPlanet> Planets()
        {
            return m_Planets;
        }

        public List<cFleet> Fleets()
        {
            return m_Fleets;
        }

        public cPlanet GetPlanet(int planetID)
        {
            return m_Planets[planetID];
        }

        /// <summary>
        /// The text form: the planets in id order, then the fleets.
        /// </summary>
        public string PWToString()
        {
            return PWToString(1);
        }

        /// <summary>
        /// The text form as the given player sees it, followed by a line "go", in ASCII. Owner ids
        /// playerID and 1 are swapped, so every player sees itself as player 1.
        /// </summary>
        public byte[] PWToBytes(int playerID)
        {
            return Encoding.ASCII.GetBytes(PWToString(playerID) + "go\n");
        }

        /// <summary>
        /// Carries out the player's orders, one "source destination numShips" line each. At the
        /// first invalid line the player is dropped and that line's index in orders.Split('\n') is
        /// returned; -1 means that every line was valid.
        /// </summary>
        public int IssueOrder(int playerID, string orders)
        {
            string[] lines = orders.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                string[] tokens = lines[i].Split(new char[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length == 0)
                    continue;
                int source, destination, numShips;
                if (tokens.Length != 3
                    || !int.TryParse(tokens[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out source)
                    || !int.TryParse(tokens[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out destination)
                    || !int.TryParse(tokens[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out numShips)
                    || source < 0 || source >= m_Planets.Count
                    || destination < 0 || destination >= m_Planets.Count
                    || m_Planets[source].Owner() != playerID
                    || numShips < 0 || numShips > m_Planets[source].NumShips())
                {
                    DropPlayer(playerID);
                    return i;
                }
                cPlanet src = m_Planets[source];
                src.NumShips(src.NumShips() - numShips);
                int distance = Distance(source, destination);
                m_Fleets.Add(new cFleet(playerID, numShips, source, destination, distance, distance));
            }
            return -1;
        }

        /// <summary>
        /// Plays one turn: owned planets grow, fleets come one turn closer, and the fleets that
        /// arrive fight at their destination.
        /// </summary>
        public void DoTimeStep()
        {
            foreach (cPlanet p in m_Planets)
            {
                if (p.Owner() > 0)
                    p.NumShips(p.NumShips() + p.GrowthRate());
            }
            foreach (cFleet f in m_Fleets)
                f.TimeStep();
            List<cFleet> arrived = m_Fleets.Where(f => f.TurnsRemaining() <= 0).ToList();
            foreach (IGrouping<int, cFleet> fleets in arrived.GroupBy(f => f.DestinationPlanet()))
                Fight(m_Planets[fleets.Key], fleets);
            m_Fleets.RemoveAll(f => f.TurnsRemaining() <= 0);
            NumTurns++;
        }

        /// <summary>
        /// -1 while two or more players own a planet or a fleet, the id of the only one left when
        /// just one does, and 0 when none does.
        /// </summary>
        public int Winner()
        {
            List<int> alive = m_Planets.Select(p => p.Owner()).Concat(m_Fleets.Select(f => f.Owner()))
                .Where(owner => owner > 0).Distinct().ToList();
            if (alive.Count == 0)
                return 0;
            return alive.Count == 1 ? alive[0] : -1;
        }

        public bool IsAlive(int playerID)
        {
            return m_Planets.Any(p => p.Owner() == playerID) || m_Fleets.Any(f => f.Owner() == playerID);
        }

        /// <summary>
        /// The player's planets turn neutral, keeping their ships, and its fleets are removed.
        /// </summary>
        public void DropPlayer(int playerID)
        {
            foreach (cPlanet p in m_Planets)
            {
                if (p.Owner() == playerID)
                    p.Owner(0);
            }
            m_Fleets.RemoveAll(f => f.Owner() == playerID);
        }

        /// <summary>
        /// The player's ships on its planets plus those in its fleets.
        /// </summary>
        public int TotalPower(int playerID)
        {
            return m_Planets.Where(p => p.Owner() == playerID).Sum(p => p.NumShips())
                + m_Fleets.Where(f => f.Owner() == playerID).Sum(f => f.NumShips());
        }

        /// <summary>
        /// Planets owned by a player id above the match's number of players turn neutral.
        /// </summary>
        public void UpdateNumPlayers(int numPlayers)
        {
            foreach (cPlanet p in m_Planets)
            {
                if (p.Owner() > numPlayers)
                    p.Owner(0);
            }
        }

        /// <summary>
        /// The planet's ships count for its owner and each fleet for its owner. The largest force
        /// takes the planet with what is left over the second largest; a tie between the two
        /// largest leaves the planet to its owner with 0 ships.
        /// </summary>
        private void Fight(cPlanet planet, IEnumerable<cFleet> fleets)
        {
            Dictionary<int, int> forces = new Dictionary<int, int>();
            forces[planet.Owner()] = planet.NumShips();
            foreach (cFleet f in fleets)
            {
                int ships;
                forces.TryGetValue(f.Owner(), out ships);
                forces[f.Owner()] = ships + f.NumShips();
            }
            List<KeyValuePair<int, int>> sorted = forces.OrderByDescending(kv => kv.Value).ToList();
            if (sorted.Count == 1)
            {
                planet.Owner(sorted[0].Key);
                planet.NumShips(sorted[0].Value);
            }
            else if (sorted[0].Value == sorted[1].Value)
            {
                planet.NumShips(0);
            }
            else
            {
                planet.Owner(sorted[0].Key);
                planet.NumShips(sorted[0].Value - sorted[1].Value);
            }
        }

        /// <summary>
        /// The distance between two planets, rounded up to whole turns.
        /// </summary>
        private int Distance(int source, int destination)
        {
            double dx = m_Planets[source].X() - m_Planets[destination].X();
            double dy = m_Planets[source].Y() - m_Planets[destination].Y();
            return (int)Math.Ceiling(Math.Sqrt(dx * dx + dy * dy));
        }

        private string PWToString(int playerID)
        {
            StringBuilder sb = new StringBuilder();
            foreach (cPlanet p in m_Planets)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, "P {0} {1} {2} {3} {4}\n",
                    p.X().ToString("R", CultureInfo.InvariantCulture), p.Y().ToString("R", CultureInfo.InvariantCulture),
                    SeenBy(playerID, p.Owner()), p.NumShips(), p.GrowthRate());
            }
            foreach (cFleet f in m_Fleets)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, "F {0} {1} {2} {3} {4} {5}\n",
                    SeenBy(playerID, f.Owner()), f.NumShips(), f.SourcePlanet(), f.DestinationPlanet(),
                    f.TotalTripLength(), f.TurnsRemaining());
            }
            return sb.ToString();
        }

        /// <summary>
        /// An owner id as the given player sees it: that player's id and 1 trade places.
        /// </summary>
        private static int SeenBy(int playerID, int owner)
        {
            if (owner == playerID)
                return 1;
            if (owner == 1)
                return playerID;
            return owner;
        }

        private static double ParseDouble(string s)
        {
            return double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static int ParseInt(string s)
        {
            return int.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
