/*
 * Holds the music and sound volume settings; each property setter stores the value, then reports
 * it through CommonEvents.
 */
using System.Runtime.Serialization;

[System.Serializable]
[DataContract]
public class Options
{
	/// <summary>
	/// Serialization writes these fields directly, so loading them raises no volume-change
	/// notification.
	/// </summary>
	[DataMember]
	public float _musicVolume = 0.3f;

	[DataMember]
	public float _soundVolume = 0.7f;

	public float musicVolume
	{
		get => _musicVolume;
		set
		{
			_musicVolume = value;
			CommonEvents.MusicVolumeChanged(value);
		}
	}

	public float soundVolume
	{
		get => _soundVolume;
		set
		{
			_soundVolume = value;
			CommonEvents.SoundVolumeChanged(value);
		}
	}
}
