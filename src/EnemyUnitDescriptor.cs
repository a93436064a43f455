/*
 * Holds per-unit settings that EnemyUnitsParser fills from XML. It also maps each EnemyType to the
 * two grouping enums.
 */
using System.Collections.Generic;

public class EnemyUnitDescriptor
{
		public EnemyType type;
		public float health;
		/// <summary>
		/// When "health_delta" is present the parser stores exactly two values here; otherwise this
		/// stays null.
		/// </summary>
		public float[] healthDelta;
		public int kind;
		public string iconName;
		public float money;
		public float selfRadius;
		public float speed;
		public float damageToBase = 1f;
		public float shootPeriod = 1f;
		public float bonusChance;
		public float bodyDisapearTime = 30f;
		public float bodyDisapearAlphaTime = 3f;
		public float timeStopBeforeShoot;
		public float trackDelta;
		/// <summary>
		/// The parser appends one entry per cannon element, in document order.
		/// </summary>
		public List<EnemyCannonDescriptor> cannons = new List<EnemyCannonDescriptor>();
		/// <summary>
		/// Stays null unless the unit has a troop_carrier element.
		/// </summary>
		public EnemyTroopCarrierDescriptor troopCarrier;

		/// <summary>
		/// Types not listed in the switch fall back to Infantry.
		/// </summary>
		public static EnemyGroups GetEnemyGroup(EnemyType type)
		{
				switch (type) {
				case EnemyType.walker:
						return EnemyGroups.Infantry;
				case EnemyType.halfwalker:
				case EnemyType.dogwalker:
				case EnemyType.dog:
				case EnemyType.demoman:
				case EnemyType.toxic:
				case EnemyType.hulk:
				case EnemyType.phoenix:
						return EnemyGroups.Machine;
				case EnemyType.crows:
				case EnemyType.wings:
				case EnemyType.flyingfat:
						return EnemyGroups.Aero;
				}
				return EnemyGroups.Infantry;
		}

		/// <summary>
		/// Types not listed in the switch fall back to Zombie.
		/// </summary>
		public static EnemyGroups2 GetEnemyGroup2(EnemyType type)
		{
				switch (type) {
				case EnemyType.walker:
				case EnemyType.halfwalker:
						return EnemyGroups2.Zombie;
				case EnemyType.dogwalker:
						return EnemyGroups2.Dogwalker;
				case EnemyType.dog:
						return EnemyGroups2.Dog;
				case EnemyType.demoman:
						return EnemyGroups2.Demoman;
				case EnemyType.toxic:
						return EnemyGroups2.Toxic;
				case EnemyType.hulk:
						return EnemyGroups2.Hulk;
				case EnemyType.phoenix:
						return EnemyGroups2.Phoenix;
				case EnemyType.crows:
						return EnemyGroups2.Crows;
				case EnemyType.wings:
						return EnemyGroups2.Wings;
				case EnemyType.flyingfat:
						return EnemyGroups2.Flyingfat;
				}
				return EnemyGroups2.Zombie;
		}
}

/// <summary>
/// Filled from the contain_id, count and delta_time attributes of a troop_carrier element.
/// </summary>
public class EnemyTroopCarrierDescriptor
{
		public EnemyType type;
		public int count;
		public float deltaTime;
}

/// <summary>
/// Attributes missing from XML keep these field defaults, such as attackSpeed 1 and rotationSpeed
/// 10. EnemyBullet.Init multiplies bulletPower by its hit factor to get damage.
/// </summary>
public class EnemyCannonDescriptor
{
		public float attackRadius;
		public float attackSpeed = 1f;
		public float rotationSpeed = 10f;
		public string bulletName;
		public float bulletPower;
		public float bulletSpeed;
		public float bulletRange;
}
