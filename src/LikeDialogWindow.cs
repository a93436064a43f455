/// <summary>
/// Asks the player, after a won mission, how they like the game.
/// </summary>
internal class LikeDialogWindow : MainWindowScript
{
    public string Level;
    public LevelResult result;

    public void Init()
    {
    }
}
