/*
 * Plays short visual effects on map hexagons: a bouncing raise or lower of a tile, a mark object
 * attached or removed, and one-time effect prefabs spawned as children of a hexagon and destroyed
 * once their component finishes. ShowOneTimeEffect routes each effect type to one private spawner,
 * and ShowOneTimeEffectForHexagons runs that over a list with staggered starts.
 */
using System.Collections.Generic;
using UniRx.Async;
using DG.Tweening;
using UnityEngine;

public class HexagonEffectManager : Singleton<HexagonEffectManager>
{
    public const bool MoveUp = true;
    public const bool MoveDown = false;

    public float hexMoveTime = 0.1f;
    public float hexMoveUpBounceDist = .2f;
    public float hexMoveDownBounceDist = .1f;
    public float hexBounceTime = .05f;

    public GameObject explodePrefab;
    public GameObject waterPrefab;
    public GameObject attackPrefab;
    public GameObject sinkPrefab;
    public GameObject firePrefab;
    public GameObject markPrefab;

    /// <summary>
    /// Raising animates height from 0 to the value of DefaultOneTimeEffectDelay (0.4) and lowering
    /// does the reverse, each overshooting by its own bounce distance; BaseHeight gets the end
    /// value before the animation starts, so it already holds the final height while the tile is
    /// moving.
    /// </summary>
    public async UniTask MoveHexagon(Hexagon hexagon, bool isMoveUp)
    {
        var from = isMoveUp ? 0 : DefaultOneTimeEffectDelay;
        var to = isMoveUp ? DefaultOneTimeEffectDelay : 0;
        var bounceDist = isMoveUp ? hexMoveUpBounceDist : hexMoveDownBounceDist;

        hexagon.BaseHeight = to;
        await AnimationUtil.Instance.AnimateChangeBounce(
            from, to, hexMoveTime, (height) => hexagon.SetHeight(height), bounceDist, hexBounceTime);
    }

    /// <summary>
    /// Each mark call spawns a fresh markPrefab instance under the hexagon and hands it over;
    /// unmarking leaves removal to the hexagon.
    /// </summary>
    public void ToggleMarkHexagon(Hexagon hexagon, bool isMark)
    {
        if (isMark)
        {
            var go = Instantiate(markPrefab, hexagon.transform, false);
            hexagon.MarkHexagon(go);
        }
        else
        {
            hexagon.UnmarkHexagon();
        }
    }

    /// <summary>
    /// Flame and Explode share the explosion; effect types with no case finish at once and show
    /// nothing.
    /// </summary>
    public async UniTask ShowOneTimeEffect(HexEffect effect, Hexagon hexagon)
    {
        switch (effect.effectType)
        {
            case HexEffect.EffectType.Flame:
            case HexEffect.EffectType.Explode:
                await ExplodeHexagon(hexagon);
                break;
            case HexEffect.EffectType.Water:
                await WaterHexagon(hexagon);
                break;
            case HexEffect.EffectType.Attack:
                await AttackHexagon(hexagon);
                break;
            case HexEffect.EffectType.Sink:
                await SinkHexagon(hexagon);
                break;
            case HexEffect.EffectType.Fire:
                await BurnHexagon(hexagon);
                break;
        }
    }

    private const float DefaultOneTimeEffectDelay = 0.4f;

    /// <summary>
    /// Each hexagon starts delay × index seconds after the call, e.g. with the default 0.4 the
    /// third hexagon (index 2) waits 0.8 s; reducerFunction runs once per hexagon just before its
    /// effect, and the task ends with the last effect, or at once for an empty list.
    /// </summary>
    public async UniTask ShowOneTimeEffectForHexagons(HexEffect effect, List<Hexagon> hexagons,
        float delay = DefaultOneTimeEffectDelay, System.Action reducerFunction = null)
    {
        await UniTask.WhenAll(hexagons.Select(async (hexagon, index) =>
        {
            await UniTask.Delay(System.TimeSpan.FromSeconds(delay * index));
            reducerFunction?.Invoke();
            await ShowOneTimeEffect(effect, hexagon);
        }));
    }

    private async UniTask ExplodeHexagon(Hexagon hexagon)
    {
        // With worldPositionStays false the effect keeps its prefab pose relative to the hexagon,
        // and it is destroyed only after Boom completes.
        var explodeGameObject = Instantiate(explodePrefab, hexagon.transform, false);
        await explodeGameObject.GetComponent<Explode>().Boom();
        Destroy(explodeGameObject);
    }

    private async UniTask WaterHexagon(Hexagon hexagon)
    {
        var waterGameObject = Instantiate(waterPrefab, hexagon.transform, false);
        await waterGameObject.GetComponent<Water>().Squirt();
        Destroy(waterGameObject);
    }

    private async UniTask AttackHexagon(Hexagon hexagon)
    {
        var attackGameObject = Instantiate(attackPrefab, hexagon.transform, false);
        await attackGameObject.GetComponent<AttackEffect>().Play();
        Destroy(attackGameObject);
    }

    private async UniTask SinkHexagon(Hexagon hexagon)
    {
        var sinkGameObject = Instantiate(sinkPrefab, hexagon.transform, false);
        await sinkGameObject.GetComponent<Sink>().Play();
        Destroy(sinkGameObject);
    }

    private async UniTask BurnHexagon(Hexagon hexagon)
    {
        var fireGameObject = Instantiate(firePrefab, hexagon.transform, false);
        // The fire effect has nothing to await, so it stays for a fixed three seconds.
        await UniTask.Delay(System.TimeSpan.FromSeconds(3d));
        Destroy(fireGameObject);
    }
}
