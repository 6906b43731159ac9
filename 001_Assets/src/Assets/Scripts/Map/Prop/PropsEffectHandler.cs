/*
 * Plays the visual and follow-up steps for using a prop on the hex map. For range-placeable props,
 * ShowAttackRange focuses the camera and asks the selection manager to pick a target. PlaceProps
 * then plays either a UI modal effect or a one-time hexagon effect with sound. AfterUsingAnimation
 * handles what happens afterwards. The props-effect modal is looked up by name among the factory's
 * modals and cached in _modalEffect for later calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UniRx.Async;
using UnityEngine;

public class PropsEffectHandler : Singleton<PropsEffectHandler>
{
    const string ModalNamePropsEffect = "HexModalPropsEffect";

    private ModalPropsEffect _modalEffect;

    /// <summary>
    /// Prop names containing any of these substrings make AfterUsingAnimation sign in again and
    /// rebuild the whole map scene.
    /// </summary>
    private static readonly string[] NeedReInitNames =
    {
        "random_portal",
        "junior_high_parachute",
        "chuanhua_parachute",
        "fast_track_parachute",
        "high_school_parachute"
    };

    public void ForceClose()
    {
        GetEffectModal().Close(true);
    }

    public async UniTask AfterUsingAnimation(Monster monster, Hexagon placeHexagon = null,
        Hexagon targetHexagon = null)
    {
        // Waits 0.3 s so the previous pre-generated effect can disappear before any follow-up work
        // starts.
        await UniTask.Delay(TimeSpan.FromSeconds(0.3f)); // 等待前個預生成Effect的消失
        var propsName = monster.name;
        // A substring match is used, so names that only contain one of these entries still trigger
        // the full re-initialisation.
        if (NeedReInitNames.Any(n => propsName.Contains(n)))
        {
            // The order matters here: sign in, reload map settings, clear the hexagon selection,
            // and only then rebuild the scene.
            await Singleton<AccountProviderManager>.Instance.AutoSignIn();
            await MapUtils.RefreshMapSetting();
            Singleton<HexagonSelectManager>.Instance.ResetSelectedHexagon();
            await Singleton<MapSceneManager>.Instance.InitScene(false);
        }
        else if (propsName.StartsWith("exchange_voucher"))
        {
            // Exchange vouchers turn off the coin spray and show the voucher's money amount
            // followed by the localised received text.
            Singleton<MapMenu>.Instance.SetCoinSprayVisible(false, 30);
            Singleton<ModalFactory>.Instance.ShowMessage(
                "$ " +
                Singleton<PropsManager>.Instance.GetExchangeVoucherMoneyAmount(propsName).ToString() +
                ScriptLocalization.Get("Map/Tips/ExchangeVoucherReceived"), TMPro.TextAlignmentOptions.Center);
        }
    }

    public async UniTask LoadUsingAnimation(Monster monster, Hexagon targetHexagon)
    {
        // If the effect modal cannot be found, the whole animation is skipped.
        var propsEffectModal = GetEffectModal();
        if (propsEffectModal == null)
        {
            return;
        }

        await PropFocusOnHexagon(monster, targetHexagon.HexCoord);
        // ShowEffect returns a duration in seconds. The method waits that long and then
        // force-closes the modal.
        await UniTask.Delay(TimeSpan.FromSeconds(await propsEffectModal.ShowEffect(monster, targetHexagon)));
        propsEffectModal.Close(true);
    }

    public async void ShowAttackRange(Monster prop, HexCoord placeCoord,
        HexagonSelectManager.OnPropsPlaceChosen chosenCallback,
        HexagonSelectManager.OnPropsPlaceCanceled canceledCallback)
    {
        // The zoom comes from the prop's place effect when it is range-placeable; otherwise a
        // fixed 20 is used.
        var zoomSizeForProps = GetPlaceZoomSizeForProps(prop);
        await Singleton<HexagonSelectManager>.Instance.FocusOnHexagon(placeCoord, zoomSizeForProps);
        // Hexagons in view are renewed after the camera moves, so the placeable set is built from
        // the hexagons now visible.
        await Singleton<HexagonManager>.Instance.RenewHexagonsInView();
        Singleton<HexagonSelectManager>.Instance.WaitForChoosePropsPlace(
            GetPlaceableHexagonsForProps(prop, placeCoord),
            chosenCallback,
            canceledCallback
        );
    }

    public async void PlaceProps(Monster prop, HexCoord placeCoord, HexCoord targetCoord)
    {
        // UI-type effects zoom to the prop's own size and play in the modal. All other effect
        // types zoom to a fixed 12 and play on the hexagons they hit.
        if (prop.placeEffect.effectType == HexEffect.EffectType.Ui)
        {
            await Singleton<HexagonSelectManager>.Instance.FocusOnHexagon(targetCoord, prop.placeEffect.placeZoomSize);
            await LoadUsingAnimation(prop, Singleton<HexagonManager>.Instance.GetHexagon(targetCoord));
        }
        else
        {
            await Singleton<HexagonSelectManager>.Instance.FocusOnHexagon(targetCoord, 12);
            var attackedHexagons = GetAttackedHexagonsForProps(prop, placeCoord, targetCoord);
            // Each effect is shown with a 0.4 value, and the prop's sound is passed in as a
            // callback for the effect manager to invoke.
            await Singleton<HexagonEffectManager>.Instance.ShowOneTimeEffectForHexagons(
                prop.placeEffect,
                attackedHexagons,
                0.4f,
                () => PlayPropsSoundEffect(prop)
            );
        }
    }


    public async void ShowPropsEffectWithTargetCoord(IEnumerable<HexCoord> hexCoordsList, Monster monster)
    {
        // Coordinates with no hexagon are dropped, so the effect only plays on hexagons that
        // exist.
        var hexagons = hexCoordsList
            .Select(t => Singleton<HexagonManager>.Instance.GetHexagon(t))
            .Where(hexagon => hexagon != null).ToList();
        await Singleton<HexagonEffectManager>.Instance.ShowOneTimeEffectForHexagons(
            monster.placeEffect,
            hexagons,
            0.4f,
            () => PlayPropsSoundEffect(monster)
        );
    }


    /// <summary>
    /// The result is cached after the first match. Any exception during the lookup is logged and
    /// null is returned, so callers must handle null.
    /// </summary>
    private ModalPropsEffect GetEffectModal()
    {
        try
        {
            if (_modalEffect != null)
            {
                return _modalEffect;
            }

            var modals = Singleton<ModalFactory>.Instance.modals;
            foreach (var modal in modals)
            {
                if (modal.name == ModalNamePropsEffect)
                {
                    _modalEffect = (ModalPropsEffect)modal;
                    return _modalEffect;
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("getPropsEffectModal:" + e.Message);
        }

        return null;
    }


    /// <summary>
    /// Returns an empty list for props that are not range-placeable, and also for place types other
    /// than Radial or Round.
    /// </summary>
    private static List<Hexagon> GetPlaceableHexagonsForProps(Monster prop, HexCoord placeCoord)
    {
        var placeableHexagons = new List<Hexagon>();
        if (!prop.isRangePlaceable)
        {
            return placeableHexagons;
        }

        var placeEffect = prop.placeEffect;
        // Radial and Round are separate enum values, so at most one of these two checks replaces
        // the empty list.
        if (placeEffect.placeType == HexEffect.PlaceType.Radial)
        {
            placeableHexagons = Singleton<HexagonManager>.Instance
                .GetRadialNeighborHexagons(placeCoord, placeEffect.placeDistance, placeEffect.placeStart);
        }

        if (placeEffect.placeType == HexEffect.PlaceType.Round)
        {
            placeableHexagons = Singleton<HexagonManager>.Instance
                .GetRoundNeighborHexagons(placeCoord, placeEffect.placeDistance, placeEffect.placeStart);
        }

        return placeableHexagons;
    }

    /// <summary>
    /// Radial hits a line of hexagons going from the place coordinate toward the target. Round and
    /// Point hit only the target hexagon. Any other type, or a prop that is not range-placeable,
    /// hits nothing.
    /// </summary>
    static List<Hexagon> GetAttackedHexagonsForProps(Monster prop, HexCoord placeCoord, HexCoord targetCoord)
    {
        var attackedHexagons = new List<Hexagon>();
        if (!prop.isRangePlaceable)
        {
            return attackedHexagons;
        }

        var placeEffect = prop.placeEffect;
        if (placeEffect.placeType == HexEffect.PlaceType.Radial)
        {
            attackedHexagons = Singleton<HexagonManager>.Instance
                .GetRadialDirNeighborHexagons(placeCoord, targetCoord, placeEffect.placeDistance,
                    placeEffect.placeStart);
        }
        else if (placeEffect.placeType == HexEffect.PlaceType.Round)
        {
            // GetHexagon may return null for an off-map coordinate, and that null is added to the
            // list without a check.
            attackedHexagons.Add(Singleton<HexagonManager>.Instance.GetHexagon(targetCoord));
        }
        else if (placeEffect.placeType == HexEffect.PlaceType.Point)
        {
            attackedHexagons.Add(Singleton<HexagonManager>.Instance.GetHexagon(targetCoord));
        }

        return attackedHexagons;
    }


    static float GetPlaceZoomSizeForProps(Monster prop)
    {
        return prop.isRangePlaceable ? prop.placeEffect.placeZoomSize : 20f;
    }

    /// <summary>
    /// Only the listed shield and excavator props get a close zoom of 5 on the target before the
    /// modal effect plays; every other prop keeps the current view.
    /// </summary>
    static async UniTask PropFocusOnHexagon(Monster prop, HexCoord targetCoord)
    {
        var propsName = prop.name;
        switch (propsName)
        {
            case "shield":
            case "golden_shield":
            case "diamond_shield":
            case "angel_shield":
            case "excavator":
                await Singleton<HexagonSelectManager>.Instance.FocusOnHexagon(targetCoord, 5f);
                break;
        }
    }


    /// <summary>
    /// Each group of prop names shares one sound. Prop names not listed here play no sound.
    /// </summary>
    static void PlayPropsSoundEffect(Monster prop)
    {
        var propName = prop.name;
        switch (propName)
        {
            case "firecracker":
            case "witch_wand":
            case "bullhorn":
            case "flame_thrower":
                Singleton<AudioController>.Instance.PlayGunSound();
                break;
            case "bomb":
            case "passionate_pumpkin":
                Singleton<AudioController>.Instance.PlayBombSound();
                break;
            case "water_gun":
            case "water_balloon":
                Singleton<AudioController>.Instance.PlayWaterBalloonSound();
                break;
        }
    }
}
