/// <summary>
/// The bonuses used in a level, in the order their icons and packs are listed.
/// </summary>
public enum BonusTypes
{
    Repair,
    Ressurection,
    Freeze,
    Meteor
}
