/*
 * Checks the game model on maps given inline in its text form, where a planet line is P, x, y,
 * owner, ships, growth and a fleet line is F, owner, ships, source, destination, trip length,
 * turns left. The tests cover parsing and printing, the view sent to each player, order checking,
 * turn steps, battles and the end of a match.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using PWCore.Model;
using Xunit;

namespace PWCore.Tests
{
    public class ModelTests
    {
        [Fact]
        public void Match_AsCGameDrivesIt_EndsWithTheWinnerOfTheOrders()
        {
            cPlanetWars pw = new cPlanetWars("P 0 0 1 50 1\nP 3 4 2 10 1\n");
            // IssueOrder returns -1 when every line of the orders is accepted.
            Assert.Equal(-1, pw.IssueOrder(1, "0 1 50\n"));
            Assert.Equal(-1, pw.IssueOrder(2, "1 0 4\n"));
            while (pw.Winner() == -1)
                pw.DoTimeStep();

            // Both trips take 5 turns; each planet grew by 5 before the fleets arrived.
            Assert.Equal(5, pw.NumTurns);
            Assert.Equal(1, pw.Winner());
            Assert.Equal(1, pw.GetPlanet(0).NumShips());
            // Planet 1 holds 10 - 4 + 5 = 11 when the 50 ships land, which leaves 39; planet 0
            // grows from 0 to 5 and keeps 1 after the 4 arrive.
            Assert.Equal(39, pw.GetPlanet(1).NumShips());
        }

        [Fact]
        public void TextForm_RoundTripsInAnyCulture_AndRejectsOtherLines()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // German culture writes 1.5 as "1,5", so the round trip shows that parsing and
                // printing ignore the thread's culture.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                string text = "P 1.5 2.25 1 30 5\nP 7 3 0 4 2\nF 1 12 0 1 6 3\n";
                cPlanetWars pw = new cPlanetWars("\n" + text + "\n");
                Assert.Equal(text, pw.PWToString());
                Assert.Equal(text, new cPlanetWars(pw.PWToString()).PWToString());
                Assert.Equal(2.25, pw.GetPlanet(0).Y());
            }
            finally
            {
                // Restored even when an assertion fails, since later code on this thread would
                // otherwise parse and print with it.
                Thread.CurrentThread.CurrentCulture = culture;
            }
            Assert.Throws<FormatException>(() => new cPlanetWars("P 1 2 1 30\n"));
            Assert.Throws<FormatException>(() => new cPlanetWars("X 1 2 1 30 5\n"));
        }

        [Fact]
        public void PWToBytes_SwapsThePlayerWithPlayerOne_AndEndsWithGo()
        {
            cPlanetWars pw = new cPlanetWars("P 0 0 1 5 1\nP 1 0 2 6 1\nP 2 0 0 7 1\nF 2 3 1 0 1 1\n");
            // Player 2 sees itself as player 1 and player 1 as player 2, in planets and fleets
            // alike; neutral stays 0.
            Assert.Equal("P 0 0 2 5 1\nP 1 0 1 6 1\nP 2 0 0 7 1\nF 1 3 1 0 1 1\ngo\n",
                Encoding.ASCII.GetString(pw.PWToBytes(2)));
            Assert.Equal(pw.PWToString() + "go\n", Encoding.ASCII.GetString(pw.PWToBytes(1)));
        }

        [Fact]
        public void IssueOrder_Valid_SendsAFleetForTheDistanceRoundedUp()
        {
            cPlanetWars pw = new cPlanetWars("P 0 0 1 20 1\nP 3 4.5 0 5 1\n");
            // The distance is the square root of 9 + 20.25, about 5.41, so the trip takes 6 turns;
            // the blank line is skipped, and the order of 0 ships still makes the second fleet.
            Assert.Equal(-1, pw.IssueOrder(1, "0 1 8\n\n0 1 0\n"));
            Assert.Equal(12, pw.GetPlanet(0).NumShips());
            cFleet fleet = pw.Fleets()[0];
            Assert.Equal(new[] { 1, 8, 0, 1, 6, 6 }, new[] { fleet.Owner(), fleet.NumShips(), fleet.SourcePlanet(),
                fleet.DestinationPlanet(), fleet.TotalTripLength(), fleet.TurnsRemaining() });
            Assert.Equal(2, pw.Fleets().Count);
        }

        [Theory]
        [InlineData("1 0 5")]       // not the player's planet
        [InlineData("0 1 21")]      // more ships than the planet holds
        [InlineData("0 1 -1")]      // fewer than 0 ships
        [InlineData("0 2 5")]       // no such planet
        [InlineData("0 1")]         // malformed
        [InlineData("0 one 5")]     // malformed
        public void IssueOrder_Invalid_DropsThePlayerAndReturnsTheLineIndex(string badLine)
        {
            cPlanetWars pw = new cPlanetWars("P 0 0 1 20 1\nP 3 4 2 5 1\n");
            // Line indexes count from 0 and include the blank line, so the bad line is 2.
            Assert.Equal(2, pw.IssueOrder(1, "0 1 1\n\n" + badLine + "\n0 1 1\n"));
            Assert.False(pw.IsAlive(1));
            Assert.Equal(0, pw.GetPlanet(0).Owner());
            // The first order took 1 ship, which stays gone even though dropping the player turns
            // the planet neutral and removes its fleet; the order after the bad line is never
            // applied.
            Assert.Equal(19, pw.GetPlanet(0).NumShips());
            Assert.Empty(pw.Fleets());
        }

        [Fact]
        public void DoTimeStep_GrowsOnlyOwnedPlanets_AndMovesFleets()
        {
            cPlanetWars pw = new cPlanetWars("P 0 0 1 10 3\nP 9 0 0 10 3\nP 0 9 2 10 2\nF 1 5 0 1 9 4\n");
            pw.DoTimeStep();
            // Owned planets add their growth, 10 + 3 and 10 + 2; the neutral one stays at 10.
            Assert.Equal(new[] { 13, 10, 12 }, pw.Planets().Select(p => p.NumShips()).ToArray());
            Assert.Equal(3, pw.Fleets()[0].TurnsRemaining());
            Assert.Equal(1, pw.NumTurns);
        }

        [Fact]
        public void Battle_LargestForceTakesThePlanet_ATieKeepsTheOwnerWithNoShips()
        {
            // Neutral 10, player 1 with 9 + 6, player 2 with 12: player 1 takes it with 15 - 12.
            cPlanetWars won = new cPlanetWars("P 0 0 0 10 1\nP 1 0 1 0 0\nP 2 0 2 0 0\n"
                + "F 1 9 1 0 3 1\nF 1 6 1 0 3 1\nF 2 12 2 0 3 1\n");
            won.DoTimeStep();
            Assert.Equal(1, won.GetPlanet(0).Owner());
            Assert.Equal(3, won.GetPlanet(0).NumShips());
            Assert.Empty(won.Fleets());

            cPlanetWars tie = new cPlanetWars("P 0 0 2 8 2\nP 1 0 1 0 0\nF 1 10 1 0 3 1\n");
            // The planet grows from 8 to 10 before the 10 ships land, and the tie leaves owner 2
            // with 0.
            tie.DoTimeStep();
            Assert.Equal(2, tie.GetPlanet(0).Owner());
            Assert.Equal(0, tie.GetPlanet(0).NumShips());

            cPlanetWars reinforced = new cPlanetWars("P 0 0 1 2 0\nP 1 0 1 0 0\nF 1 4 1 0 3 1\n");
            reinforced.DoTimeStep();
            Assert.Equal(1, reinforced.GetPlanet(0).Owner());
            // Ships arriving at their owner's planet are added to it: 2 + 4, with no growth.
            Assert.Equal(6, reinforced.GetPlanet(0).NumShips());
        }

        [Fact]
        public void Winner_IsMinusOneWhileTwoLive_ThenTheLastOne_OrZero()
        {
            cPlanetWars pw = new cPlanetWars("P 0 0 1 1 1\nP 1 0 0 1 1\nF 2 3 1 0 1 1\n");
            // Player 2 owns no planet, but its fleet keeps it in play.
            Assert.Equal(-1, pw.Winner());
            pw.DropPlayer(2);
            Assert.Equal(1, pw.Winner());
            pw.DropPlayer(1);
            Assert.Equal(0, pw.Winner());
        }

        [Fact]
        public void TotalPower_CountsShipsInFlight()
        {
            cPlanetWars pw = new cPlanetWars("P 0 0 1 10 1\nP 1 0 2 7 1\nF 1 4 0 1 1 1\nF 2 3 1 0 1 1\n");
            // Ships on planets plus ships in fleets: 10 + 4 for player 1, 7 + 3 for player 2.
            Assert.Equal(14, pw.TotalPower(1));
            Assert.Equal(10, pw.TotalPower(2));
        }

        [Fact]
        public void UpdateNumPlayers_TurnsPlanetsOfMissingPlayersNeutral()
        {
            cPlanetWars pw = new cPlanetWars("P 0 0 1 1 1\nP 1 0 2 1 1\nP 2 0 3 9 1\n");
            pw.UpdateNumPlayers(2);
            // With two players, player 3's planet becomes neutral and keeps its 9 ships.
            Assert.Equal(new[] { 1, 2, 0 }, pw.Planets().Select(p => p.Owner()).ToArray());
            Assert.Equal(9, pw.GetPlanet(2).NumShips());
        }

        [Fact]
        public void ShippedMaps_EachLoadWithOneHomePlanetPerPlayer()
        {
            // The maps are read from Map/ under the working directory, numbered 1 to 99.
            for (int n = 1; n <= 99; n++)
            {
                cPlanetWars pw = new cPlanetWars(File.ReadAllText("Map/map" + n + ".txt"));
                Assert.Single(pw.Planets(), p => p.Owner() == 1);
                Assert.Single(pw.Planets(), p => p.Owner() == 2);
            }
        }
    }
}
