/*
 * Chooses and plays tk2d sprite clips for a unit from its state and facing angle. A clip name
 * joins the AnimationNames entry indexed by the StateType value with a direction in degrees, such
 * as Move45. Directions above 180 reuse the mirrored clip and flip the object's x scale. Awake
 * sets up the animator and the full direction list, Start plays the first clip and subscribes to
 * game-mode and speed events, and OnDestroy unsubscribes. Playback speed is the clip's own fps
 * times the global time scale times animSpeedCoef, applied again after every clip change and once
 * more a frame later.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class IsometricAnimation : MonoBehaviour
{
    
    public enum StateType : int
    {
        Idle = 0,
        Move = 1,
        Attack = 2,
        Lost = 3
    }

    /// <summary>
    /// A state whose name is empty is ignored by ApplyNewAnimation; an empty first entry makes the
    /// unit start in Move instead of Idle.
    /// </summary>
    public List<string> AnimationNames = new List<string> { "Idle", "Move", "Attack", "Death" };

    /// <summary>
    /// Only the 0..180 half is listed here. InitAnimation adds 360 minus each value other than 0
    /// and 180, which gives 0, 45, ..., 315 for the defaults.
    /// </summary>
    public List<int> Directions = new List<int> { 0, 45, 90, 135, 180 }; 
    
    private tk2dSpriteAnimator _anim;
    public float _animSpeedCoef = 1.0f;

    public int _dirrectiton;
    StateType _unitState;

    bool delayedFpsChangeCoroutineNeeded = false;

    
    public float Speedup
    {
        set
        {
            var clip = _anim.CurrentClip;
            if (clip == null)
                return;
            // If there is no current clip, nothing changes. For example, a clip at 12 fps with a
            // value of 1.5 gets ClipFps 18.
            _anim.ClipFps = clip.fps*value;
        }
    }

    public StateType State
    {
        get
        {
            return _unitState;
        }
        set
        {
            // Setting the same state again does not restart the clip; a new state always starts
            // its clip from the first frame.
            if (_unitState == value) return;
            _unitState = value;
            ApplyNewAnimation(true);
        }
    }

    public int Angle
    {
        set
        {
            // The angle is shifted by 90 degrees before snapping. For example, 100 becomes 190 and
            // snaps to 180. A new direction keeps the playback position instead of restarting.
            var dir = GetDirectionFromAngle(value + 90);
            if (_dirrectiton == dir) return;
            _dirrectiton = dir;
            ApplyNewAnimation(false);
        }
    }

    public float animSpeedCoef
    {
        get
        {
            return _animSpeedCoef;
        }
        set
        {
            _animSpeedCoef = value;
            // For example, a time scale of 2 and a coefficient of 0.5 play clips at their authored
            // fps.
            Speedup = GameService.instance.timeManager.timeScale * animSpeedCoef;
        }
    }

    public float GetTimeToAnimationEnd()
    {
        var clip = _anim.CurrentClip;
        if (clip == null)
            return 0f;
        
        // Counts the frames after the current one. A 10-frame clip on frame 4 at 12 fps leaves
        // 5/12, about 0.42 seconds.
        return (clip.frames.Length - 1 - _anim.CurrentFrame) / _anim.ClipFps;
    }

    private int GetMirroredDirection(int direction)
        {
            if (direction == 0 || direction == 180) return direction;
            return 360 - direction;
        }
    
    private void ApplyNewAnimation(bool startFromBegining)
    {
        if (AnimationNames[(int)_unitState] == string.Empty)
            return;

        // Direction 225 plays the clip for 135 and makes the world x scale negative; direction 135
        // plays the same clip with a positive x scale.
        bool isMirrored = _dirrectiton > 180;

        int mirroredDirrection = !isMirrored ? _dirrectiton : GetMirroredDirection(_dirrectiton);
        
        var animName = AnimationNames[(int)_unitState] + mirroredDirrection;
    
        if (!isInitialized())
            InitAnimation();

        var prevClip = _anim.CurrentClip;

        var animationX = transform.lossyScale.x;

        bool mustMirror = animationX < 0f;
        // The flip happens only when the current sign of the world x scale disagrees, so repeated
        // calls do not toggle it back and forth.
        if (isMirrored != mustMirror)
        {
            Vector3 cachedLocalScale = transform.localScale;
            transform.localScale = new Vector3(-1f*cachedLocalScale.x, cachedLocalScale.y, cachedLocalScale.z);
        }
        
        // The paused flag is carried over, so a unit paused outside Play mode stays paused after
        // the clip switch.
        int pastFrame = 0;
        var paused = false;
        if (prevClip != null)
        {
            pastFrame = _anim.CurrentFrame;
            paused = _anim.Paused;
        }
        _anim.Play(animName);

        // Update starts DelayedFpsChange from this flag, which applies the speed once more a frame
        // after the immediate call below.
        delayedFpsChangeCoroutineNeeded = true;

        SpeedChangedHandler();
        _anim.Paused = paused;
        
        if (!startFromBegining && prevClip != null)
        {
            var currentClip = _anim.CurrentClip;
            // The position is mapped in proportion, with integer division. For example, frame 3 of
            // an 8-frame clip becomes 3*12/8 = 4 in a 12-frame clip.
            var newFrame = pastFrame*currentClip.frames.Length/prevClip.frames.Length;
            _anim.PlayFromFrame(newFrame);
        }
    }

    IEnumerator DelayedFpsChange()
    {
        yield return null;
        SpeedChangedHandler();
    }

    public void Replay()
    {
        // Replay works even before Awake has run, because it sets up the animator on demand.
        if (!isInitialized())
            InitAnimation();
        if (_anim != null)
            _anim.PlayFromFrame(0);
    }
    private int GetDirectionFromAngle(int deegree)
    {
        var dir = Directions[0];
        var minDist = System.Math.Abs(dir - deegree);

        for (int i = 1, ilen = Directions.Count; i < ilen; i++)
        {
            var curDir = Directions[i];
            var curDist = System.Math.Abs(curDir - deegree);
            if (curDist < minDist)
            {
                minDist = curDist;
                dir = curDir;
            }
        }
        
        // The list has no 360, so angles near 360 wrap to 0. For example, 350 is 35 away from 315
        // but only 10 from 360, so it gives 0. An Angle of 300 becomes 390 and also maps to 0.
        if (Directions[0] == 0 && 360-deegree < minDist)
            dir = 0;
        
        return dir;
    }
    
    public void InitAnimation()
    {
        // Throws when no tk2dSpriteAnimator is on the same object, because the methods above
        // depend on it.
        _anim = GetComponent<tk2dSpriteAnimator>();
        if (_anim == null)
        {
            throw new System.Exception("Can't find tk2dSpriteAnimator!" + this);
        }
        // The state is set directly here, so no clip plays until Start or a later State or Angle
        // change.
        _unitState = AnimationNames[0] == string.Empty ? StateType.Move : StateType.Idle;

        // The count is read once before the loop, so the mirrored values added inside it are not
        // mirrored again.
        for (int i = 0, ilen = Directions.Count; i < ilen; i++)
        {
            if (Directions[i] != 0 && Directions[i] != 180)
                Directions.Add(GetMirroredDirection(Directions[i]));
        }
        Directions.Sort();
    }


    public bool isInitialized()
    {
        return _anim != null;
    }

    void Awake()
    {
        delayedFpsChangeCoroutineNeeded = false;
        InitAnimation();
    }

    void Start()
    {
        ApplyNewAnimation(true);
        EventDispatcher.instance.Subscribe(EventTypes.GameModeChanged, GameModeChangedHandler);
        EventDispatcher.instance.Subscribe(EventTypes.SpeedChanged, SpeedChangedHandler);
    }

    void OnDestroy()
    {
        EventDispatcher.instance.Unsubscribe(EventTypes.GameModeChanged, GameModeChangedHandler);
        EventDispatcher.instance.Unsubscribe(EventTypes.SpeedChanged, SpeedChangedHandler);
    }

    void Update()
    {
        if (delayedFpsChangeCoroutineNeeded)
        {
            StartCoroutine(DelayedFpsChange());
            delayedFpsChangeCoroutineNeeded = false;
        }
    }

    void GameModeChangedHandler()
    {
        if (_anim.CurrentClip == null)
            return;

        // Animation runs only in Play mode and is paused in every other mode.
        _anim.Paused = !(GameService.instance.mode == GameModes.Play);
    }

    void SpeedChangedHandler()
    {
        Speedup = GameService.instance.timeManager.timeScale * animSpeedCoef;
    }
}
