/*
 * Declares cMove with four private int properties and no methods.
 */
namespace PWCore.Model {

    class cMove {
        int _moveID { get; set; }
        int _matchID { get; set; }
        int _fleetID { get; set; }
        int _turnIdx { get; set; }        
    }

}
