/*
 * Plays a hexagon's animation trigger and sound, then, if other hexagons are affected, looks up an
 * effect type and a delay from the named action and shows that effect on them. The caller's await
 * lasts through that delay plus at least the fixed refresh wait.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;
using CaseExtensions;

public static class HexagonActionManager
{
    /// <summary>
    /// Minimum number of seconds the affected-hexagon stage lasts, because the effect call is
    /// awaited together with this delay.
    /// </summary>
    const int RefreshTime = 4;

    public static async UniTask PlayHexagonAnimation(
        Hexagon targetHex, 
        List<Hexagon> affectedHex, 
        string status, 
        string effect = "")
    {
        var animator = targetHex.gameObject.GetComponentInChildren<Animator>();
        // Without an Animator nothing else happens: no sound and no effect on the affected
        // hexagons.
        if (animator == null) return;

        animator.SetTrigger(status);

        var audioSource = targetHex.gameObject.GetComponentInChildren<AudioSource>();
        if (audioSource != null)
        {
            audioSource.Play();
        }

        if (affectedHex == null || affectedHex.Count <= 0) return;

        // effect must match a HexagonActionEnum member after PascalCase conversion, or Enum.Parse
        // throws; data entry 0 names the effect type and entry 1 gives the delay in whole seconds.
        var spell = (HexagonActionEnum) Enum.Parse(typeof(HexagonActionEnum), effect.ToPascalCase());
        
        var action = EnumDescExtension.GetEnumDataList(spell, 0);
        var effectType = (HexEffect.EffectType) Enum.Parse(typeof(HexEffect.EffectType), action);
        var waitingActionDelayTime = Convert.ToInt32(EnumDescExtension.GetEnumDataList(spell, 1));

        await UniTask.Delay(TimeSpan.FromSeconds(waitingActionDelayTime));
        await PlayAffectedHexEffect(affectedHex, effectType);
    }

    static async UniTask PlayAffectedHexEffect(List<Hexagon> affectedHex, HexEffect.EffectType effectType)
    {
        var hexEffect = new HexEffect(effectType);
        await UniTask.WhenAll(
            Singleton<HexagonEffectManager>.Instance
            .ShowOneTimeEffectForHexagons(hexEffect, affectedHex, 0.4f, null), 
            UniTask.Delay(TimeSpan.FromSeconds(RefreshTime))
        );
        
        await AfterEffectAction();
    }

    static async UniTask AfterEffectAction()
    {
    }
}
