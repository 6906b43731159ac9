/*
 * Restarts the "explode" state from its first frame, then waits as long as the controller clip
 * whose name matches explodeAnimationClip; if no clip matches, First throws.
 */
using UnityEngine;
using UniRx.Async;
using System;
using System.Linq;
using UnityEngine.Rendering;

public class Explode : MonoBehaviour {
  public Animator explodeAnimator;
  public AnimationClip explodeAnimationClip;

  public async UniTask Boom() {
    explodeAnimator.Play("explode", 0, 0);
    await UniTask.Delay(TimeSpan.FromSeconds(GetExplosionAnimationLength()));
  }

  private float GetExplosionAnimationLength() {
    return explodeAnimator.runtimeAnimatorController.animationClips
      .First(c => c.name == explodeAnimationClip.name).length;
  }
}
