/*
 * Fades a sprite's alpha at a constant rate: Fade sets the starting alpha and direction, and
 * Update steps it each frame until it clamps at 0 or 1.
 */
using UnityEngine;

public class Fading : MonoBehaviour
{
	public enum Type
	{
		None,
		In,
		Out
	};
	public tk2dSprite sprite;
	public float fadingTime = 1.0f;
	Type type;
	float fadingSpeed;

	void Awake()
	{
		// Alpha change per second: fadingTime 0.5 gives 2, so a full fade lasts fadingTime
		// seconds; fadingTime is read only here.
		fadingSpeed = 1.0f / fadingTime;
	}

	public void Fade(Type _type)
	{
		type = _type;
		Color color = sprite.color;
		if(type == Type.In)
		{
			color.a = 0.0f;
		}
		else if(type == Type.Out)
		{
			color.a = 1.0f;
		}
		sprite.color = color;
	}

	void Update()
	{
		Color color = sprite.color;
		if(type == Type.In)
		{
			if(color.a < 1.0f)
			{
				color.a += fadingSpeed * Time.deltaTime;
				// The direction returns to None only after clamping; in None, Update leaves the
				// alpha unchanged.
				if(color.a > 1.0f)
				{
					color.a = 1.0f;
					type = Type.None;
				}
			}
		}
		else if(type == Type.Out)
		{
			if(color.a > 0.0f)
			{
				color.a -= fadingSpeed * Time.deltaTime;
				if(color.a < 0.0f)
				{
					color.a = 0.0f;
					type = Type.None;
				}
			}
		}
		sprite.color = color;
	}
}
