/*
 * Opens the cUniverse window and pumps its messages to check the toolbar, the speed and interval
 * settings and starting a server. It then draws an inline three-planet map with
 * SpinningTriangleControl and compares screen pixels with the shipped images. GAME_INTERVAL is set
 * back to 1 after the tests that change it.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using PWCore.IO;
using PWCore.Model;
using PWCore.View;
using Xunit;

namespace PWCore.Tests
{
    /// <summary>
    /// The window and the view, shown under Xvfb.
    /// </summary>
    public class ViewTests
    {
        [Fact]
        public void Open_ShowsTheToolbarAndTheLogWindow()
        {
            using (cUniverse universe = Open())
            {
                Assert.Equal("Universe", universe.Text);
                // Separators are left out; the boxes show the defaults: 2 players, 100 turns,
                // interval 1 and map -1.
                Assert.Equal(new[] { "Num players", "2", "Turn Limit", "100", "Interval", "1", "Map", "-1",
                    "Increase Speed", "Decrease Speed", "Start Server", "Exit" },
                    Toolbar(universe).Items.Cast<ToolStripItem>().Where(i => !(i is ToolStripSeparator)).Select(i => i.Text));
                Assert.False(Item(universe, "txtNumPlayers").Enabled);
                Assert.True(universe.logForm.Visible);
                // Disposed here because the using block disposes only universe.
                universe.logForm.Dispose();
            }
        }

        [Fact]
        public void StartServer_LocksTheInputs_ListensOn8080_AndShowsTheLog()
        {
            using (cUniverse universe = Open())
            {
                // A map that is not a number starts nothing and leaves the inputs open.
                Item(universe, "txtMapid").Text = "three";
                Item(universe, "btnStart").PerformClick();
                Assert.True(Item(universe, "txtMapid").Enabled);
                Assert.Null(universe.myGame);

                Item(universe, "txtTurnLimit").Text = "7";
                Item(universe, "txtMapid").Text = "3";
                Item(universe, "btnStart").PerformClick();
                try
                {
                    // The start button and the three inputs that set up the match are all disabled
                    // while it runs.
                    Assert.All(new[] { "btnStart", "txtGameInterval", "txtTurnLimit", "txtMapid" },
                        name => Assert.False(Item(universe, name).Enabled));
                    Assert.Equal(3, universe.myGame.mapID);
                    // A plain TCP client that never registers is enough to produce the connection
                    // line awaited below.
                    using (TcpClient bot = new TcpClient("localhost", IServerDef.PORT_NUMBER))
                    {
                        Assert.True(SpinWait.SpinUntil(() =>
                        {
                            // Messages are pumped on each poll so the window keeps handling events
                            // during the wait.
                            Application.DoEvents();
                            return universe.logForm.txtLog.Text.Contains("#Client index: 0 is connected");
                        }, 10000));
                    }
                    Assert.Equal(7, universe.myGame.maxTurns);
                }
                finally
                {
                    universe.CloseUniverse();
                    universe.myGame.getMyLog().Dispose();
                }
            }
        }

        [Fact]
        public void SpeedButtons_MoveFpsWithinItsBounds_AndTheRedrawPeriodFollows()
        {
            using (cUniverse universe = Open())
            {
                // The redraw timer is private, so it is read by reflection.
                System.Windows.Forms.Timer timer = (System.Windows.Forms.Timer)typeof(cUniverse)
                    .GetField("updateTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(universe);
                try
                {
                    Item(universe, "btnAddSpd").PerformClick();
                    Assert.Equal(2, IServerDef.FPS);
                    // With an interval of 1, the period halves as FPS doubles: 100 ms at FPS 1, 50
                    // ms at FPS 2.
                    Assert.Equal(50, timer.Interval);
                    Item(universe, "btnDecSpd").PerformClick();
                    Item(universe, "btnDecSpd").PerformClick();
                    Assert.Equal(1, IServerDef.FPS);
                    Assert.Equal(100, timer.Interval);

                    // An interval of 0 gives the shortest period that the timer takes.
                    Item(universe, "txtGameInterval").Text = "0";
                    Item(universe, "btnDecSpd").PerformClick();
                    Assert.Equal(1, timer.Interval);
                }
                finally
                {
                    // GAME_INTERVAL is static, and other tests expect it to be 1.
                    IServerDef.GAME_INTERVAL = 1;
                    universe.logForm.Dispose();
                }
            }
        }

        [Fact]
        public void IntervalBox_SetsTheGameIntervalFromIntegersOnly()
        {
            using (cUniverse universe = Open())
            {
                try
                {
                    Item(universe, "txtGameInterval").Text = "3";
                    Assert.Equal(3, IServerDef.GAME_INTERVAL);
                    Item(universe, "txtGameInterval").Text = "fast";
                    // Text that does not parse as an integer leaves the last value in place.
                    Assert.Equal(3, IServerDef.GAME_INTERVAL);
                }
                finally
                {
                    IServerDef.GAME_INTERVAL = 1;
                    universe.logForm.Dispose();
                }
            }
        }

        [Fact]
        public void Exit_ClosesTheWindow()
        {
            // This window is not in a using block, since Exit already disposes it.
            cUniverse universe = Open();
            Item(universe, "btnExit").PerformClick();
            Assert.True(universe.IsDisposed);
            universe.logForm.Dispose();
        }

        [Fact]
        public void DrawingControl_PaintsEachPlanetInItsOwnersImage()
        {
            using (Form form = new Form())
            using (View view = new View())
            {
                // The form is placed at a fixed spot so that the screen pixels read below belong
                // to this control.
                form.StartPosition = FormStartPosition.Manual;
                form.Location = new Point(0, 0);
                form.ClientSize = new Size(600, 600);
                SpinningTriangleControl control = new SpinningTriangleControl();
                control.Dock = DockStyle.Fill;
                form.Controls.Add(control);
                form.Show();
                Pump();

                // control.Services supplies the graphics device that the textures are loaded for.
                ContentManager content = new ContentManager(control.Services, AppDomain.CurrentDomain.BaseDirectory + "\\Resources\\");
                control.SetBackground(content.Load<Texture2D>("universe"));
                foreach (string image in new[] { "planetneutral", "planetred", "planetgreen" })
                    control.AddPlanetImg(content.Load<Texture2D>(image));
                control.SetSpriteFont(content.Load<SpriteFont>("arial"));
                view.s_planetWar = new cPlanetWars("P 5 5 1 10 2\nP 15 15 2 10 2\nP 5 15 0 10 2\n");
                control.SetGame(view);
                // Refresh forces a paint, and Pump lets it reach the screen before pixels are
                // read.
                control.Refresh();
                Pump();

                // TranslateX/Y put (5, 5) at (170, 190); the image is 40 pixels square there.
                Assert.Equal(Resource("planetred"), Screen(control, 180, 200));
                // Samples sit 10 pixels inside each image; (480, 500) lies 300 pixels beyond (180,
                // 200), which matches 10 map units at 30 pixels each.
                Assert.Equal(Resource("planetgreen"), Screen(control, 480, 500));
                Assert.Equal(Resource("planetneutral"), Screen(control, 180, 500));
                // This point lies away from all three planets, so only the background shows.
                Assert.Equal(Resource("universe"), Screen(control, 320, 60));
            }
        }

        /// <summary>
        /// A game that is never started, for the view to draw.
        /// </summary>
        private class View : cGame, IDisposable
        {
            /// <summary>
            /// Builds a cGame on the loopback address with port 0 but never starts it; the control
            /// only reads its s_planetWar.
            /// </summary>
            public View() : base(IPAddress.Loopback, 0)
            {
            }

            public void Dispose()
            {
                getMyLog().Dispose();
            }
        }

        private static cUniverse Open()
        {
            cUniverse universe = new cUniverse();
            universe.Show();
            Pump();
            return universe;
        }

        private static ToolStrip Toolbar(cUniverse universe)
        {
            return universe.Controls.OfType<ToolStrip>().Single();
        }

        private static ToolStripItem Item(cUniverse universe, string name)
        {
            return Toolbar(universe).Items[name];
        }

        private static void Pump()
        {
            // 20 rounds of 25 ms pump messages for about half a second.
            for (int i = 0; i < 20; i++)
            {
                Application.DoEvents();
                Thread.Sleep(25);
            }
        }

        private static int Resource(string image)
        {
            // The first pixel of the shipped PNG is the color that a screen sample is expected to
            // match.
            using (Bitmap bitmap = new Bitmap(AppDomain.CurrentDomain.BaseDirectory + "/Resources/" + image + ".png"))
                return bitmap.GetPixel(0, 0).ToArgb();
        }

        private static int Screen(Control control, int x, int y)
        {
            using (Bitmap pixel = new Bitmap(1, 1))
            {
                using (Graphics g = Graphics.FromImage(pixel))
                    g.CopyFromScreen(control.PointToScreen(new Point(x, y)), Point.Empty, new Size(1, 1));
                return pixel.GetPixel(0, 0).ToArgb();
            }
        }
    }
}
