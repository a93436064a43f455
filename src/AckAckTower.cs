/*
 * Declares a tower type that adds nothing to BaseTower and keeps all its behaviour.
 */
using UnityEngine;
internal class AckAckTower : BaseTower {
}
