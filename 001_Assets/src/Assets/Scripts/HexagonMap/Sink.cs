/*
 * Plays this object's particle system, fetched once and cached, then waits a fixed 1.5 seconds so
 * callers can await it.
 */
using UnityEngine;
using UniRx.Async;
using DG.Tweening;
using System;

public class Sink : MonoBehaviour {
  private const float PlayTime = 1.5f;

  private ParticleSystem _particle;

  public async UniTask Play() {
    if (_particle == null) {
      _particle = GetComponent<ParticleSystem>();
    }
    _particle.Play();
    await UniTask.Delay(TimeSpan.FromSeconds(PlayTime));
  }
}
