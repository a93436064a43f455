/// <summary>
/// A bank item sold for gold: price gold for result (lives, level money, or one bonus item).
/// </summary>
public class PurchasePackage
{
    public int Price;
    public int result;
    public string name;

    public PurchasePackage(int price, int result, string name = null)
    {
        Price = price;
        this.result = result;
        this.name = name;
    }

    /// <summary>
    /// The extra percent an active "InApp" promotion naming this package gives, else 0.
    /// </summary>
    public int GetActionedPercent()
    {
        var action = Common.SingletonMonoBehaviour<RemoteActionsReceiver>.Instance.ActiveAction;
        if (action == null || action.TypeName != "InApp" || name == null)
            return 0;
        if (action.parameters.Find(p => p.Param == "inapp" && p.Value == name) == null)
            return 0;
        var percent = action.parameters.Find(p => p.Param == "percent");
        float value;
        return percent != null && float.TryParse(percent.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value) ? (int)value : 0;
    }
}
