/*
 * Plays one-shot sounds at a point, and plays music through the AudioSource of the most recently
 * awakened Setup. BGMPlay needs that instance to exist.
 */
using UnityEngine;

public class Setup : MonoBehaviour
{
	static Setup _Instance;

	public AudioSource _BGM;

	void Awake()
	{
		_Instance = this;
	}

	public static void PlayAtPoint(AudioClip clip, Vector3 pos)
	{
		AudioSource.PlayClipAtPoint(clip, pos);
	}

	public static void BGMPlay(AudioClip clip, bool loop)
	{
		_Instance._BGM.clip = clip;
		_Instance._BGM.loop = loop;
		_Instance._BGM.Play();
	}
}
