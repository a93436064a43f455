/*
 * An Id-tagged list of 2D points. The constructor stores the reference to the passed list itself,
 * not a copy.
 */
using System.Collections.Generic;
using Assets.Scripts.GameModeSceneScripts.GameContentScripts;
using UnityEngine;

internal class WavePath
{
    public int Id;
    public List<Vector2> Points = new List<Vector2>();

    public WavePath(int id, List<Vector2> points)
    {
        Id = id;
        Points = points;
    }
}
