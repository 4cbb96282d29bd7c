using UnityEngine;

/// <summary>
/// Plays one-shot sound effects. The last instance to run Awake becomes Instance, and Play maps
/// each SoundType to its assigned clip on a single AudioSource, where PlayOneShot lets overlapping
/// effects mix instead of cutting each other off.
/// </summary>
public class SoundManager : MonoBehaviour
{
	public enum SoundType
	{
		PUTDOWN,
		FLIP,
		WIN,
		LOSE,
		DRAW
	}

	public static SoundManager Instance;
	public AudioClip SE_Putdown, SE_Flip, SE_Win, SE_Lose, SE_Draw;
	public AudioSource audioSource;
	public SoundType soundType;

	private void Awake()
	{
		Instance = this;
	}

	public void Play(SoundType soundType)
	{
		switch (soundType)
		{
			case SoundType.PUTDOWN:
				audioSource.PlayOneShot(SE_Putdown);
				break;
			case SoundType.FLIP:
				audioSource.PlayOneShot(SE_Flip);
				break;
			case SoundType.WIN:
				audioSource.PlayOneShot(SE_Win);
				break;
			case SoundType.LOSE:
				audioSource.PlayOneShot(SE_Lose);
				break;
			case SoundType.DRAW:
				audioSource.PlayOneShot(SE_Draw);
				break;
		}
	}
}
