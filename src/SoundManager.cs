/*
 * Plays background music and sound effects through two serialized AudioSources, with clips
 * delivered through AssetDownload.SetMusic callbacks. A music request for the clip already playing
 * is skipped; with no clip set, playback starts as soon as the clip arrives; otherwise the current
 * track fades out first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SoundManager : SingletonMonoBehaviour<SoundManager>
{
	[SerializeField]
	private AudioSource audioSource;

	[SerializeField]
	private AudioSource soundEffect;

	public void Awake()
	{
		// Only this component is destroyed, not its GameObject.
		if (this != Instance)
		{
			Destroy(this);
			return;
		}
	}

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}

	public void PlaySound(string path)
	{
		// The check compares the clip name with the requested path, so the same path is not
		// restarted while it is playing.
		if (audioSource.clip != null &&
			audioSource.clip.name == path &&
			audioSource.isPlaying == true)
		{
			return;
		}
		if (audioSource.clip == null)
		{
			SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetMusic(path, audioClip =>
            {
                audioSource.clip = audioClip;
                audioSource.Play();
            });
		}
		else
		{
			StartCoroutine(delayPlaySound(path));
		}
	}

	public void StopSound()
	{
		if (audioSource.clip == null) { return; }
		audioSource.Stop();
		audioSource.clip.name = string.Empty;
		// Volume is reset here so a clip played after an interrupted fade is not silent.
		audioSource.volume = 1.0f;
		audioSource.clip = null;
	}

	IEnumerator delayPlaySound(string path)
	{
		// Volume drops by one per second, so a fade from 1.0 takes about one second before the new
		// clip is requested.
		while (audioSource.volume > 0.0f)
		{
			audioSource.volume -= Time.deltaTime;
			yield return null;
		}
		SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetMusic(path, audioClip =>
		{
			audioSource.clip = audioClip;
			audioSource.volume = 1.0f;
			audioSource.Play();
			Resources.UnloadUnusedAssets();
		});
	}

	public void PlaySoundEffect(string path)
	{
		// When the clip arrives, any effect still playing is stopped, so only one effect plays at
		// a time.
		SingletonMonoBehaviour<Garveto.AssetDownload>.Instance.SetMusic(path, audioClip =>
		{
			if (soundEffect.isPlaying == true) { soundEffect.Stop(); }
			soundEffect.clip = audioClip;
			soundEffect.Play();
		});
	}
}
