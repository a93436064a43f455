/// <summary>
/// The special offers; kept in PlayerPrefs by number, so the values stay as they are.
/// </summary>
public enum SpecialOfferType
{
    Undefined = 0,
    BeginnersPack = 1,
    SurvivorsPack = 2,
    DefendersPack = 3,
    LeadersPack = 4,
    CommandersPack = 5,
    SaviorsPack = 6,
    ReturnersPack1 = 7,
    ReturnersPack2 = 8,
    ReturnersPack3 = 9,
    ReturnersPack4 = 10,
    Returners_BeginnersPack = 11
}
