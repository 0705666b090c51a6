namespace PWCore.Model
{
    /// <summary>
    /// One planet of the game: its place, owner (0 neutral, 1 and 2 the players), ships and growth
    /// rate. Its id is its position in cPlanetWars.Planets().
    /// </summary>
    public class cPlanet
    {
        #region Fields
        private double m_dX;
        private double m_dY;
        private int m_iOwner;
        private int m_iNumShips;
        private int m_iGrowthRate;
        #endregion

        #region Constructors
        public cPlanet(double x, double y, int owner, int numShips, int growthRate)
        {
            m_dX = x;
            m_dY = y;
            m_iOwner = owner;
            m_iNumShips = numShips;
            m_iGrowthRate = growthRate;
        }
        #endregion

        #region Methods
        public double X() { return m_dX; }
        public double Y() { return m_dY; }
        public int Owner() { return m_iOwner; }
        public int NumShips() { return m_iNumShips; }
        public int GrowthRate() { return m_iGrowthRate; }

        internal void Owner(int owner) { m_iOwner = owner; }
        internal void NumShips(int numShips) { m_iNumShips = numShips; }
        #endregion
    }
}
