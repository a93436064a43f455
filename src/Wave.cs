/*
 * Groups the SubWave entries of one wave in a single list.
 */
using System.Collections.Generic;

internal class Wave
{
    public List<SubWave> subWaves = new List<SubWave>();
}
