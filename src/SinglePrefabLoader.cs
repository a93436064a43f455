/*
 * Instantiates the listed prefabs at the chosen Unity lifecycle point and gives each copy its
 * prefab's exact name.
 */
using UnityEngine;

public class SinglePrefabLoader : MonoBehaviour
{
    public enum WhenLoad { Awake, Start, OnEnable, EveryUpdate }
    public WhenLoad LoadTime;
    public GameObject[] PrefabsToLoad;
    public bool CheckWithSameName = true;

    void Awake()
    {
        if (LoadTime == WhenLoad.Awake)
            LoadPrefab();
    }

    void Start()
    {
        if (LoadTime == WhenLoad.Start)
            LoadPrefab();
    }

    void OnEnable()
    {
        if (LoadTime == WhenLoad.OnEnable)
            LoadPrefab();
    }

    void Update()
    {
        if (LoadTime == WhenLoad.EveryUpdate)
            LoadPrefab();
    }

    void LoadPrefab()
    {
        foreach (var p in PrefabsToLoad)
            if (p != null && !(CheckWithSameName && GameObject.Find(p.name) != null))
                Instantiate(p).name = p.name;
    }

}
