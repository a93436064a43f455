/// <summary>
/// A bonus's effect per upgrade level (XML/magic): each array is indexed by the bonus's level.
/// description holds language keys; price_gold is the price of the next level.
/// </summary>
public class BaseMagicDescriptor
{
    public BonusTypes type;
    public string[] description;
    public int[] price_gold;
}

/// <summary>
/// Repair: heals the castle by castle_health_repair over repair_time, and towers by the share
/// tower_health_repair of their health while it lasts.
/// </summary>
public class RepairingMagicDescriptor : BaseMagicDescriptor
{
    public float[] castle_health_repair;
    public float[] repair_time;
    public float[] tower_health_repair;
}

/// <summary>
/// Resurrection: raises a dead tower with tower_health_percent of its health, immortal for
/// immortal_time, and gives the castle castle_health_percent lives.
/// </summary>
public class RessurectMagicDescriptor : BaseMagicDescriptor
{
    public float[] tower_health_percent;
    public float[] immortal_time;
    public float[] castle_health_percent;
}

/// <summary>
/// Freeze: slows the enemies by slow_coefficient for time.
/// </summary>
public class FreezeMagicDescriptor : BaseMagicDescriptor
{
    public float[] time;
    public float[] slow_coefficient;
}

/// <summary>
/// The air strike: damages enemies within radius by a share of their health between
/// explosion_damage and explosion_damage_max, then burns the ground.
/// </summary>
public class MeteorMagicDescriptor : BaseMagicDescriptor
{
    public float[] radius;
    public float[] explosion_damage;
    public float[] explosion_damage_max;
    public float[] burning_area_damage;
    public float[] burning_area_time;
}
