/*
 * Plain data for one enemy group in a wave: type, count, spacing, path and start time, a boss
 * flag, a tint, and multipliers on health, hit power, speeds and money, all defaulting to 1.
 */
using Assets.Scripts.GameModeSceneScripts.GameContentScripts;
using UnityEngine;

public class SubWave
{
    public EnemyType type;
    public int random;
    public int count;
    public float deltaTime;
    public int pathId;
    public float startTime;
    public float factorHealth = 1;
    public float factorHitPower = 1;
    public float factorSpeedAttack = 1;
    public float factorSpeedMove = 1;
    public float factorMoney = 1;
    public bool boss;
    /// <summary>
    /// Opaque white by default.
    /// </summary>
    public Color color = new Color(1, 1, 1, 1);
    public float carry_probability = 1;
}
