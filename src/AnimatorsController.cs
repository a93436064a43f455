/*
 * Pauses and resumes a set of tk2d sprite animators as the game mode leaves or re-enters an
 * allowed set, and scales their clip frame rate by the game's time scale. Start records each
 * animator's playing flag and base fps in arrays indexed in parallel with animators, then
 * subscribes the mode and speed handlers. OnDestroy removes both subscriptions.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimatorsController : MonoBehaviour
{
	public List<tk2dSpriteAnimator> animators;

	private bool[] isAnimatorsPlaying;

	public List<GameModes> enableGameModes;
	
	//define default fps in animators
	private List<float> defaultFPS;

	/// <summary>
	/// Defaults the enabled modes to Play alone.
	/// </summary>
	public AnimatorsController()
	{
		var gameModes = new List<GameModes>();
		gameModes.Add(GameModes.Play);
		enableGameModes = gameModes;
	}

	// Use this for initialization
	void Start ()
	{
		EventDispatcher.instance.Subscribe(EventTypes.GameModeChanged, GameModeChangedHandler);

		isAnimatorsPlaying = new bool[animators.Count];
		for (int i = 0; i < animators.Count; i++)
		{
			isAnimatorsPlaying[i] = animators[i].Playing;
		}
		
		defaultFPS = new List<float>();
		foreach (var animator in animators)
		{
			defaultFPS.Add(animator.ClipFps);
		}
		
		EventDispatcher.instance.Subscribe(EventTypes.SpeedChanged, SpeedChangedHandler);
		// Applies the current time scale at once, so animators start at the right speed.
		SpeedChangedHandler();
	}

	private void GameModeChangedHandler()
	{
		if (enableGameModes.Contains(GameService.instance.mode))
		{
			for (int i = 0; i < animators.Count; i++)
			{
				if (isAnimatorsPlaying[i])
					animators[i].Resume();	
			}
		}
		else
		{
			for (int i = 0; i < animators.Count; i++)
			{
				// Snapshot before pausing, so re-entering an enabled mode resumes only the
				// animators that were playing.
				isAnimatorsPlaying[i] = animators[i].Playing;
				animators[i].Pause();
			}
		}
	}
	
	public void Pause()
	{
		for (int i = 0; i < animators.Count; i++)
		{
			animators[i].Pause();
		}
	}
	
	public void Resume()
	{
		for (int i = 0; i < animators.Count; i++)
		{
			if (animators[i].Paused)
			{
				animators[i].Resume();
			}
		}
	}
	
	private void SpeedChangedHandler()
	{
		for (int i = 0; i < animators.Count; i++)
		{
			// Scales from the stored base fps, not the current ClipFps, so repeated speed changes
			// never compound: 12 fps at timeScale 2 gives 24, then at 0.5 gives 6.
			animators[i].ClipFps = defaultFPS[i] * GameService.instance.timeManager.timeScale;
		}
	}
	
	public void OnDestroy()
	{
		EventDispatcher.instance.Unsubscribe(EventTypes.GameModeChanged, GameModeChangedHandler);
		EventDispatcher.instance.Unsubscribe(EventTypes.SpeedChanged, SpeedChangedHandler);
	}
}
