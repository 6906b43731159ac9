/*
 * Starts the smoke and lightning particles and the attack sound together, then completes after a
 * fixed 1.5 seconds, however long the particles actually run.
 */
using UnityEngine;
using System;
using UniRx.Async;
using DG.Tweening;
using UnityEngine.Rendering;

public class AttackEffect : MonoBehaviour {
  private const float PlayTime = 1.5f; 
  
  public ParticleSystem smoke;
  public ParticleSystem lightning;

  public async UniTask Play() {
    smoke.Play();
    lightning.Play();
    Singleton<AudioController>.Instance.PlayAttackSound();
    await UniTask.Delay(TimeSpan.FromSeconds(PlayTime));
  }
}
