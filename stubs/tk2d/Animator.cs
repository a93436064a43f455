// Stand-in for the 2D Toolkit (tk2d) sprite animation (animator, library, clips), written for this project from its callers; not tk2d's code.
// There is no art: a clip is a name, an fps and a number of frames, and playing a name that the
// library lacks adds a blank clip of that name to it (8 frames at 15 fps, looping unless the name
// is of a one-shot action such as an attack or a death). Frames advance in Update by
// Time.deltaTime * ClipFps; a one-shot clip stops on its last frame once that has shown.
using System;
using UnityEngine;

[Serializable]
public class tk2dSpriteAnimationFrame { }

[Serializable]
public class tk2dSpriteAnimationClip
{
    public enum WrapMode { Loop, Once }

    public string name = "";
    public float fps = 15f;
    public tk2dSpriteAnimationFrame[] frames = new tk2dSpriteAnimationFrame[0];
    public WrapMode wrapMode;
}

/// <summary>A library of clips, shared by the animators that use it.</summary>
public class tk2dSpriteAnimation : UnityEngine.Object
{
    static readonly string[] oneShotWords = { "attack", "death", "die", "shoot", "shot", "once" };

    public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];

    /// <summary>The clip of that name, a new blank one if the library lacks it.</summary>
    internal tk2dSpriteAnimationClip GetClip(string name)
    {
        name = name ?? "";
        var clip = Array.Find(clips, c => c != null && c.name == name);
        if (clip != null) return clip;
        var lower = name.ToLowerInvariant();
        clip = new tk2dSpriteAnimationClip
        {
            name = name,
            frames = new tk2dSpriteAnimationFrame[8],
            wrapMode = Array.Exists(oneShotWords, lower.Contains) ? tk2dSpriteAnimationClip.WrapMode.Once : tk2dSpriteAnimationClip.WrapMode.Loop
        };
        for (int i = 0; i < clip.frames.Length; i++) clip.frames[i] = new tk2dSpriteAnimationFrame();
        Array.Resize(ref clips, clips.Length + 1);
        clips[clips.Length - 1] = clip;
        return clip;
    }
}

public class tk2dSpriteAnimator : MonoBehaviour
{
    public tk2dSpriteAnimation Library;
    public int DefaultClipId;
    /// <summary>Plays the default clip on Awake (a blank "default" clip when the library has none).</summary>
    public bool playAutomatically;

    tk2dSpriteAnimationClip currentClip;
    float clipTime, clipFps;
    bool playing, paused;

    /// <summary>The library; an animator given none gets a library of its own.</summary>
    tk2dSpriteAnimation Lib { get { return Library != null ? Library : (Library = new tk2dSpriteAnimation { name = name }); } }

    public tk2dSpriteAnimationClip DefaultClip
    {
        get { return DefaultClipId >= 0 && DefaultClipId < Lib.clips.Length ? Lib.clips[DefaultClipId] : null; }
    }

    public tk2dSpriteAnimationClip CurrentClip { get { return currentClip; } }

    /// <summary>The frames per second the current clip plays at (its own fps until set).</summary>
    public float ClipFps
    {
        get { return currentClip != null ? clipFps : 0f; }
        set { if (currentClip != null) clipFps = value; }
    }

    public int CurrentFrame
    {
        get
        {
            if (currentClip == null || currentClip.frames.Length == 0) return 0;
            int n = currentClip.frames.Length, f = (int)clipTime;
            return currentClip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Once ? Mathf.Clamp(f, 0, n - 1) : ((f % n) + n) % n;
        }
    }

    /// <summary>A clip is playing (paused or not); a one-shot clip stops on its last frame.</summary>
    public bool Playing { get { return playing; } }
    public bool Paused { get { return paused; } set { paused = value; } }

    public void Play(string name) { Play(Lib.GetClip(name)); }

    /// <summary>Plays the clip from its start, unless it is the one playing now.</summary>
    public void Play(tk2dSpriteAnimationClip clip)
    {
        if (clip == null || (clip == currentClip && playing)) return;
        currentClip = clip;
        clipTime = 0f;
        clipFps = clip.fps;
        playing = true;
    }

    /// <summary>Plays the current clip (else the default one) from that frame.</summary>
    public void PlayFromFrame(int frame)
    {
        var clip = currentClip ?? DefaultClip;
        if (clip == null) return;
        if (clip != currentClip) Play(clip);
        clipTime = Mathf.Clamp(frame, 0, Math.Max(0, clip.frames.Length - 1));
        playing = true;
    }

    public void Pause() { paused = true; }
    public void Resume() { paused = false; }

    void Awake()
    {
        if (playAutomatically) Play(DefaultClip ?? Lib.GetClip("default"));
    }

    void Update()
    {
        if (!playing || paused || currentClip == null) return;
        int n = currentClip.frames.Length;
        clipTime += Time.deltaTime * clipFps;
        if (currentClip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Once)
        {
            if (clipTime >= n) { clipTime = Math.Max(0, n - 1); playing = false; }
        }
        else if (n > 0) clipTime %= n;
    }
}
