using UnityEngine;

/// <summary>
/// The fight shown on a land being attacked; its sound plays once.
/// </summary>
public class Fighting : MonoBehaviour {
  public bool isSoundPlayed;

  public void PlayFightingSound () {
    isSoundPlayed = true;
    Singleton<AudioController>.Instance.PlayMapFightingSoundOnce ();
  }
}
