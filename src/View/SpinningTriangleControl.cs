/*
 * Draws a running planet-wars game with XNA inside a control. The host supplies the game, a
 * background, per-owner textures and a font, and then each Draw call paints the background,
 * planets, fleets and power totals. When the live game's turn count changes, PaintPW rebuilds a
 * local cPlanetWars from the game's string form and restarts a frame countdown. GenFleetPos uses
 * that countdown to slide each fleet from its position this turn toward the next. ServiceContainer
 * is a small type-keyed lookup.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PWCore.IO;
using PWCore.Model;

namespace PWCore.View
{
    /// <summary>
    /// Displaying the game state on the screen
    /// </summary>
    class SpinningTriangleControl : GraphicsDeviceControl
    {
        Stopwatch timer;
        SpriteBatch spriteBatch;
        Texture2D backgroundImg;
        SpriteFont font;
        int screenWidth;
        int screenHeight;
        PWCore.IO.cGame myGame;
        cPlanetWars _planetwar;

        /// <summary>
        /// Index n holds the texture for owner n, in the order AddPlanetImg was called, so one
        /// texture per owner id, from 0 up, must be added before a game is drawn.
        /// </summary>
        List<Texture2D> planetList;
        /// <summary>
        /// Text colour per owner id: 0 is White, 1 DarkGreen and 2 Crimson, as added in Initialize.
        /// </summary>
        List<Color> usingColor;
        /// <summary>
        /// Initializes the control.
        /// </summary>
        protected override void Initialize()
        {
            


            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);
            planetList = new List<Texture2D>();

            usingColor = new List<Color>();

            usingColor.Add(Color.White);
            
            usingColor.Add(Color.DarkGreen);
            usingColor.Add(Color.Crimson);

            // Start the animation timer.
            timer = Stopwatch.StartNew();            
        }

        /// <summary>
        /// Draws the control.
        /// </summary>
        protected override void Draw()
        {
            spriteBatch.Begin();


            GraphicsDevice.Clear(Color.CornflowerBlue);
            // The background is queued first, so the planets and text drawn later in the same
            // batch appear on top of it.
            DrawBackground();

            PaintPW();
            spriteBatch.End();
        }
        /// <summary>
        /// set background to game
        /// </summary>
        protected void DrawBackground()
        {
            if (backgroundImg != null)
            {
                // Uses the back-buffer size captured by SetBackground, so a later size change is
                // missed until SetBackground is called again.
                Rectangle destinationRectangle = new Rectangle(0, 0, screenWidth, screenHeight);

                spriteBatch.Draw(backgroundImg, destinationRectangle, Color.White);
            }
        }

        public void SetGame(cGame game)
        {
            myGame = game;
        }
        public void SetBackground(Texture2D bgImg)
        {
            backgroundImg = bgImg;
            screenWidth = GraphicsDevice.PresentationParameters.BackBufferWidth;
            screenHeight = GraphicsDevice.PresentationParameters.BackBufferHeight;
        }

        public void AddPlanetImg(Texture2D planet)
        {
            planetList.Add(planet);
        }

        public void SetSpriteFont(SpriteFont font)
        {
            this.font = font;
        }
        /// <summary>
        /// painting the text to the screen
        /// </summary>
        /// <param name="s">content </param>
        /// <param name="x">position x</param>
        /// <param name="y">position y</param>
        protected void DrawString(String s, int x, int y)
        {
            spriteBatch.DrawString(font, s, new Vector2(x, y), Color.White);
        }
        protected void DrawString(String s, int x, int y, Color color)
        {
            spriteBatch.DrawString(font, s, new Vector2(x, y), color);
        }


        /// <summary>
        /// -1 means no snapshot has been built yet; otherwise this is the turn the local snapshot
        /// was built from.
        /// </summary>
        int currTurn = -1;
        /// <summary>
        /// Counts frames down from IServerDef.FPS_VIEW to 0 after each new turn; GenFleetPos turns
        /// it into the fleets' progress between turns.
        /// </summary>
        double microTurn = -1;
        protected void PaintPW()
        {
            if (myGame != null)
            {
                if (myGame.s_planetWar != null)
                {
                    // Rebuilds only when the game has moved to a new turn, so the parse runs once
                    // per turn rather than once per frame.
                    if (currTurn != myGame.s_planetWar.NumTurns)
                    {
                        try
                        {
                            // If this throws, currTurn is left unchanged, so the rebuild is tried
                            // again on the next frame; until one succeeds there is nothing to draw.
                            _planetwar = new cPlanetWars(myGame.s_planetWar.PWToString());
                            currTurn = myGame.s_planetWar.NumTurns;
                            microTurn = IServerDef.FPS_VIEW;
                        }
                        catch (Exception ex)
                        {

                        }
                    }
                    if (_planetwar != null)
                    {
                        DrawPlanets();
                        DrawFleets();
                        DrawString("Turn: " + currTurn, 700, 60);
                        DrawString("P1: " + _planetwar.TotalPower(1), 700, 80);
                        DrawString("P2: " + _planetwar.TotalPower(2), 700, 100);
                    }
                }
                if (myGame.GameState == IGameState.EndGame)
                {
                    DrawString("Player " + myGame.s_planetWar.Winner() + " wins", 600, 700);
                }
                // Takes one step per painted frame and stops at 0, so fleets rest at their
                // next-turn position until a new turn arrives.
                if(microTurn>0) microTurn--;
            }
           

            

        }

        /// <summary>
        /// Board units to pixels at 30 px per unit plus a 20 px margin, truncated; 10.5 gives 335.
        /// </summary>
        private int TranslateX(double x)
        {
            x = x * 30 + 20;
            return (int)x;
        }

        private int TranslateY(double y)
        {
            // Same scale as TranslateX with a 40 px top margin; y 2 gives 100.
            y = y*30 + 40;
            return (int)y;
        }

        private void DrawPlanets()
        {
            foreach (cPlanet p in _planetwar.Planets())
            {
                string sships = p.NumShips().ToString();
                int owner = p.Owner();
                // Growth 3 gives a 45 px square. Integer halving puts its left edge at px-22, and
                // the count is drawn at px-11.
                int size = p.GrowthRate() * 5 + 30; //size of mass
                int px = TranslateX(p.X());
                int py = TranslateY(p.Y());

                //draw mass
                Rectangle rm = new Rectangle(px - size / 2, py - size / 2, size, size);
                spriteBatch.Draw(planetList[owner], rm, Color.White);

                // draw text
                DrawString(sships, px - size/4, py - size/4, usingColor[owner]);

            }
        }

        private void DrawFleets()
        {
            foreach (cFleet f in _planetwar.Fleets())
            {
                cPlanet destination = _planetwar.GetPlanet(f.DestinationPlanet());
                cPlanet source = _planetwar.GetPlanet(f.SourcePlanet());

                Point p = GenFleetPos(f, source, destination);
                string sships = f.NumShips().ToString();
                int owner = f.Owner();

                //draw mass
                Rectangle rm = new Rectangle(p.X-20, p.Y-14, 40, 28);
                // A fleet uses its owner's planet texture in a fixed 40 by 28 box centred on its
                // interpolated position.
                spriteBatch.Draw(planetList[owner], rm, Color.White);

                // draw text
                DrawString(sships, p.X - 10, p.Y - 7, usingColor[owner]);
            }
        }

        private Point GenFleetPos(cFleet fleet, cPlanet src, cPlanet des)
        {
            double turn = fleet.TurnsRemaining() ;
            double trip = fleet.TotalTripLength();
            // percent is the share of the trip done at this turn, and percentNext is the share one
            // turn later. Trip 4 with 3 turns left gives 0.25 and 0.5.
            double percent = 1-turn/trip;
            double x = (des.X() - src.X());
            double y = (des.Y() - src.Y());

            double xx = (src.X() + x * percent);
            double yy = (src.Y() + y * percent); 

            double percentNext = 1-(turn - 1) / (trip);
            double xNext = (src.X() + x * percentNext);
            double yNext = (src.Y() + y * percentNext);



            // microPercent rises from 0 to 1 as microTurn counts down, so halfway through the
            // countdown that fleet sits at 0.375 of its trip.
            double microPercent = 1- microTurn  / (IServerDef.FPS_VIEW );
            double microx = xNext - xx;
            double microy = yNext - yy;
            double fx = xx + microx * microPercent;
            double fy = yy + microy * microPercent;

            return new Point(TranslateX(fx), TranslateY(fy));
        }


    }

    public class ServiceContainer : IServiceProvider
    {
        /// <summary>
        /// Keyed by the static type argument T, not the runtime type, so a service is found only
        /// under the type it was added as.
        /// </summary>
        Dictionary<Type, object> services = new Dictionary<Type, object>();


        /// <summary>
        /// Adds a new service to the collection.
        /// </summary>
        public void AddService<T>(T service)
        {
            // Dictionary.Add throws ArgumentException when a service for T is already registered.
            services.Add(typeof(T), service);
        }


        #region IServiceProvider Members


        /// <summary>
        /// Looks up the specified service in the collection.
        /// </summary>
        public object GetService(Type serviceType)
        {
            object service;
            // TryGetValue leaves service null for an unknown type, so a missing service returns
            // null instead of throwing.
            services.TryGetValue(serviceType, out service);
            return service;
        }


        #endregion
    }

}
