/*
 * Snapshot of a tower's type, level, health, experience and position, with DataMember fields for
 * data-contract serialization.
 */
using System;
using UnityEngine;
using System.Xml.Serialization;
using Parse;
using System.Runtime.Serialization;

[Serializable]
[DataContract]
public class SavedTower
{
	public SavedTower(BaseTower tower)
	{
		type = tower.type;
		level = tower.level;
		health = tower.health;
		experience = tower.experience;
		reachedExperience = tower.reachedExperience;
		position = new SerializableVector3 (tower.cachedTransform.position);
		
		// Unity appends "(Clone)" to the names of instantiated objects; removing it leaves the
		// prefab name.
		prefabName = tower.name.Replace ("(Clone)", string.Empty);
	}
	
	[DataMember]
	public UpgradeTypes type;
	
	[DataMember]
	public UpgradeLevels level;
	
	[DataMember]
	public float health;
	
	[DataMember]
	public float experience;
	
	[DataMember]
	public float reachedExperience;
	
	[DataMember]
	public SerializableVector3 position;
	
	[DataMember]
	public string prefabName;
}
