/*
 * Card for one world on the map; its select handler tells the assigned map to go to this card's
 * world type.
 */
using UnityEngine;

internal class WorldCard : BaseBehaviour {

	[HideInInspector]
	public WorldDefinition worldDefinition;
	
	public tk2dSprite sprite;

	public tk2dTextMesh worldName;
	
	public tk2dTextMesh starsStat;

	public tk2dButton button;

	public MouseEventReceiver mouseEventReceiver;

	[HideInInspector]
	public Map map;

	public void OnWorldSelect() {
		map.ToWorld(worldDefinition.worldType);
	}
}
