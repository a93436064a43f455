/*
 * Declares a rifleman tower that adds nothing to BaseTower and uses its behaviour unchanged.
 */
using UnityEngine;

class RiflemanTower : BaseTower {
	
	#region consts

	#endregion

	
	
	#region public methods
	#endregion

	#region ctors
	#endregion
	#region MonoBehaviours
	#endregion

	#region public methods
	
	#endregion (Main buttons)
	#region private methods
	#endregion
}
