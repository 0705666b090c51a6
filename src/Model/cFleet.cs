namespace PWCore.Model
{
    /// <summary>
    /// A fleet in flight from a source planet to a destination planet, both given by planet id.
    /// </summary>
    public class cFleet
    {
        #region Fields
        private int m_iOwner;
        private int m_iNumShips;
        private int m_iSourcePlanet;
        private int m_iDestinationPlanet;
        private int m_iTotalTripLength;
        private int m_iTurnsRemaining;
        #endregion

        #region Constructors
        public cFleet(int owner, int numShips, int sourcePlanet, int destinationPlanet,
            int totalTripLength, int turnsRemaining)
        {
            m_iOwner = owner;
            m_iNumShips = numShips;
            m_iSourcePlanet = sourcePlanet;
            m_iDestinationPlanet = destinationPlanet;
            m_iTotalTripLength = totalTripLength;
            m_iTurnsRemaining = turnsRemaining;
        }
        #endregion

        #region Methods
        public int Owner() { return m_iOwner; }
        public int NumShips() { return m_iNumShips; }
        public int SourcePlanet() { return m_iSourcePlanet; }
        public int DestinationPlanet() { return m_iDestinationPlanet; }
        public int TotalTripLength() { return m_iTotalTripLength; }
        public int TurnsRemaining() { return m_iTurnsRemaining; }

        /// <summary>
        /// Brings the fleet one turn closer to its destination.
        /// </summary>
        internal void TimeStep() { m_iTurnsRemaining--; }
        #endregion
    }
}
