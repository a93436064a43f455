/// <summary>
/// Shop items, named as the towers XML names them. The order matters: the tower types are grouped by
/// family (armypistol, fugasflame, animalsniper and antiaircraft close the families), between the
/// items before them and the game upgrades after them.
/// </summary>
public enum UpgradeTypes
{
    CurrentlyNotImplemented_2,
    bolter,
    shotgun,
    autoshotgun,
    assaultrifle,
    machinegun,
    m2,
    minigun,
    armypistol,
    flamethrower,
    napalm,
    armyflame,
    heavyflame,
    termit,
    fugasflame,
    carabine,
    handgun,
    rifle,
    bigcaliber,
    animalsniper,
    groundrocket,
    antitank,
    heavygroundrocket,
    airrocket,
    antiaircraft,
    BadBonusSpawnRate,
    GoldPerBattle
}
