/*
 * Plays a sound for a visual effect through the shared SoundManager, either in Start or when a
 * VFXBase on this object or a parent broadcasts OnEffectStarted. It stops the sound on
 * OnEffectDestroyed when stopOnEnd is set. A directly referenced clip plays at once and its
 * channel is stored. Otherwise the clip is loaded by asset name, and the channel arrives later
 * through OnSoundLoaded. A 3D sound attaches to a transform or plays at a point chosen from the
 * effect's type.
 */
using UnityEngine;

public class SFXBase : MonoBehaviour
{
	public VFXType type;
	public AudioClip clip;
	[HideInInspector]
	public string clipAssetName;
	public bool looping;
	public bool playOnStart;
	public bool stopOnEnd;
	public bool playOnSelf;
	public float delay;

	public bool is3DSound = true;

	public bool useVFXTargetType = true;

	public float volume = 1f;

	private AudioClip _clipClone;
	/// <summary>
	/// Channel of the current sound, reset by Stop. Stop stops it only if the channel is still
	/// playing this clip's name.
	/// </summary>
	private int _channel = SoundManager.InvalidSoundChannel;

	protected void Start()
	{
		if (playOnStart)
		{
			if (is3DSound)
			{
				PlayOn(transform);
			}
			else
			{
				Play();
			}
		}
	}

	public void OnEffectStarted(VFXBase vfx)
	{
		// With playOnStart the sound already played in Start, so the effect start does not play it
		// again.
		if (!playOnStart)
		{
			if (is3DSound)
			{
				if (playOnSelf)
				{
					PlayOn(transform);
				}
				else
				{
					// Example: with useVFXTargetType true, a WorldEnd effect plays the sound at
					// vfx.EndPosition whatever this component's own type is.
					VFXType usedType = useVFXTargetType ? vfx.type : type;
					switch (usedType)
					{
						case VFXType.TargetedStart:
						case VFXType.ConnectedStartToEnd:
							PlayOn(vfx.StartAttachment);
							break;
						case VFXType.TargetedEnd:
						case VFXType.ConnectedEndToStart:
							PlayOn(vfx.EndAttachment);
							break;
						case VFXType.WorldStart:
						case VFXType.GroundStart:
							PlayAt(vfx.StartPosition);
							break;
						case VFXType.WorldEnd:
						case VFXType.GroundEnd:
							PlayAt(vfx.EndPosition);
							break;
						default:
							Play();
							break;
					}
				}
			}
			else
			{
				Play();
			}
		}
	}

	public void OnEffectDestroyed()
	{
		if (stopOnEnd)
		{
			Stop();
		}
	}

	private void Play()
	{
		SoundManager soundManager = RalveRen.Instance.GetSoundManager();

		if (clip != null)
		{
			_channel = soundManager.PlaySound(clip, looping, volume, delay);
		}
		else if (!string.IsNullOrEmpty(clipAssetName))
		{
			soundManager.PlaySound(clipAssetName, OnSoundLoaded, looping, volume, delay);
		}
	}

	private void PlayOn(Transform target)
	{
		SoundManager soundManager = RalveRen.Instance.GetSoundManager();
		if (clip != null)
		{
			_channel = soundManager.PlaySoundOn(clip, target, looping, volume, delay);
		}
		else if (!string.IsNullOrEmpty(clipAssetName))
		{
			soundManager.PlaySoundOn(clipAssetName, target, OnSoundLoaded, looping, volume, delay);
		}
	}

	private void PlayAt(Vector3 position)
	{
		SoundManager soundManager = RalveRen.Instance.GetSoundManager();
		if (clip != null)
		{
			_channel = soundManager.PlaySoundAt(clip, position, looping, volume, delay);
		}
		else if (!string.IsNullOrEmpty(clipAssetName))
		{
			soundManager.PlaySoundAt(clipAssetName, position, OnSoundLoaded, looping, volume, delay);
		}
	}

	public void Stop()
	{
		// With no direct clip, the asset name is the name matched against the channel.
		string name = clip == null ? clipAssetName : clip.name;

		SoundManager soundManager = RalveRen.Instance.GetSoundManager();
		if (soundManager.IsChannelPlayingSound(_channel, name))
		{
			soundManager.StopChannel(_channel);
		}
		_channel = SoundManager.InvalidSoundChannel;
	}

	protected void OnAssetLoaded()
	{
		if (clip != null)
		{
			_clipClone = Instantiate(clip);
		}
	}

	protected void OnAssetUnloaded()
	{
		if (_clipClone != null)
		{
			Destroy(_clipClone);
			_clipClone = null;
		}
	}

	/// <summary>
	/// Callback for name-based playback, storing the channel only when loading finishes; Stop can
	/// act on it only after that.
	/// </summary>
	private void OnSoundLoaded(int channel)
	{
		_channel = channel;
	}
}
