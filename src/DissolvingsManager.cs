using System.Collections.Generic;

/// <summary>
/// Tracks objects currently dissolving so no more than maxCount (10) run at once; callers ask Check
/// before Add and must Remove when done.
/// </summary>
internal class DissolvingsManager
{
    private int maxCount = 10;

    private readonly List<DissolveItem> items = new List<DissolveItem>(); 

    public DissolvingsManager()
    {
    }

    /// <summary>
    /// Chekc is it possible to dissolv one more object
    /// </summary>
    public bool Check()
    {
        // Strictly less than, so with 10 items the answer is false until one is removed.
        return items.Count < maxCount;
    }

    /// <summary>
    /// Add item to managed dissolving list
    /// </summary>
    public void Add(DissolveItem item)
    {
        items.Add(item);
    }
    
    /// <summary>
    /// Remove item from managed dissolving list
    /// </summary>
    public void Remove(DissolveItem item)
    {
        items.Remove(item);
    }
}
