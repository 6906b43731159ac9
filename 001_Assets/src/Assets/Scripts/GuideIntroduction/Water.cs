/*
 * Drives a water particle effect. Awake sets the emission rate ceiling to maxEmissionRate. Squirt
 * waits squirtDuration seconds and then has AnimationUtil ramp that ceiling down to zero over
 * turnDownDuration.
 */
using UnityEngine;
using System;
using UniRx.Async;

public class Water : MonoBehaviour
{
    public ParticleSystem waterParticleSystem;

    public float squirtDuration = 1.5f;
    public float turnDownDuration = 0.8f;
    public float maxEmissionRate = 500f;

    private void Awake() {
        var emitter = waterParticleSystem.emission;
        // MinMaxCurve is a struct, so the edited copy has to be assigned back to rateOverTime for
        // the new maximum to apply.
        var minMaxCurve = emitter.rateOverTime;
        minMaxCurve.constantMax = maxEmissionRate;
        emitter.rateOverTime = minMaxCurve;
    }

    //噴水
    public async UniTask Squirt() {
        await UniTask.Delay(TimeSpan.FromSeconds(squirtDuration));
        await TurnDownSquirt();
    }

    //噴水量逐漸調低
    private async UniTask TurnDownSquirt() {
        // The callback receives values moving from maxEmissionRate to 0; with the defaults, that
        // is 500 down to 0 over 0.8 seconds.
        await Singleton<AnimationUtil>.Instance.AnimateChange(maxEmissionRate, 0f, turnDownDuration, (float r) =>
        {
            var emitter = waterParticleSystem.emission;
            var minMaxCurve = emitter.rateOverTime;
            minMaxCurve.constantMax = r;
            emitter.rateOverTime = minMaxCurve;
        });
    }
}
