/*
 * Keeps one blinking AttackMarker per path whose current-wave sub-wave is due soon. UpdateState
 * sets a per-path flag; CycleCoroutine applies those flags only between fade cycles.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

internal class AttackMarkerManager : BaseBehaviour
{
    /// <summary>
    /// Path id to whether its marker should show; keys are seeded from the wave manager's splines.
    /// </summary>
    private Dictionary<int, bool> _activePathes = new Dictionary<int, bool>();
    private Dictionary<int, AttackMarker> _attackMarkers = new Dictionary<int, AttackMarker>();
    private NewWaveManager waveManager;
    
    public int timeToShowMarker = 5;
    
    /// <summary>
    /// Resets all state: destroys live markers, marks every spline path inactive and restarts the
    /// cycle.
    /// </summary>
    public void Init()
    {
        waveManager = GameService.instance.levelManager.waveManager;
        
        _activePathes.Clear();
        foreach(KeyValuePair<int, AttackMarker> am in _attackMarkers)
        {
            Destroy(am.Value.gameObject);
        }
        _attackMarkers.Clear();
        
        Dictionary<int, BSpline>.KeyCollection keys = waveManager.Splines.Keys;
        
        foreach(int key in keys)
        {
            _activePathes[key] = false;
        }
    
        // A second Init restarts the blink cycle instead of adding one.
        StopAllCoroutines();
        StartCoroutine(CycleCoroutine());
    }
    
    /// <summary>
    /// Leaves the flags unchanged once every wave has been used.
    /// </summary>
    public void UpdateState(float time)
    {
        if(waveManager.waveIndex >= waveManager.waves.Count)
            return;
        
        Dictionary<int, BSpline>.KeyCollection keys = waveManager.Splines.Keys;
        
        foreach(int key in keys)
        {
            _activePathes[key] = false;
        }
    
        foreach(SubWave sw in waveManager.waves[waveManager.waveIndex].subWaves)
        {
            // The start is strictly inside the window, and sub-waves already started still count.
            // With time 10 and timeToShowMarker 5, a start at 14 qualifies but 15 does not.
            if(sw.startTime < time + timeToShowMarker)
            {
                NewSubwaveManager swManager = waveManager.subwaveManagers.FirstOrDefault(m => m.subwave == sw);
                // A path stays flagged only while its sub-wave manager exists and has not finished
                // creating.
                if(swManager != null && !swManager.allCreated)
                    _activePathes[sw.pathId] = true;
            }
        }
    }
    
    /// <summary>
    /// Runs until stopped. Each pass first syncs markers with the flags, then fades them in and out
    /// over about one second each.
    /// </summary>
    IEnumerator CycleCoroutine()
    {
        while(true)
        {
            // This loop never yields, so UpdateState cannot change _activePathes while it is
            // enumerated.
            foreach(int pathId in _activePathes.Keys)
            {
                if(_activePathes[pathId])
                {
                    if(!_attackMarkers.ContainsKey(pathId))
                    {
                        GameObject marker = Instantiate(Resources.Load("ui.attack.marker")) as GameObject;
                        _attackMarkers[pathId] = marker.GetComponent<AttackMarker>();
                        _attackMarkers[pathId].Init(waveManager.Splines[pathId]);                        
                    }
                }
                else
                {
                    if(_attackMarkers.ContainsKey(pathId))
                    {
                        Destroy(_attackMarkers[pathId].gameObject);
                        _attackMarkers.Remove(pathId);
                    }
                }
            }
            
            // Flag changes made during the fades take effect only at the next pass.
            float alpha = 0.0f;
            while(alpha < 1.0f)
            {
                alpha += Time.deltaTime;
                
                foreach(KeyValuePair<int, AttackMarker> attackMarker in _attackMarkers)
                {
                    attackMarker.Value.SetAlpha(alpha);
                }
                
                yield return null;
            }
            
            while(alpha > 0.0f)
            {
                alpha -= Time.deltaTime;
                
                foreach(KeyValuePair<int, AttackMarker> attackMarker in _attackMarkers)
                {
                    attackMarker.Value.SetAlpha(alpha);
                }
                
                yield return null;
            }
        }
    }   
}
