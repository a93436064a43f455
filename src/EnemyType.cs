/// <summary>
/// The kinds of enemies, named as the units XML names them.
/// </summary>
public enum EnemyType
{
    walker,
    halfwalker,
    dogwalker,
    dog,
    demoman,
    toxic,
    hulk,
    phoenix,
    crows,
    wings,
    flyingfat
}
