/*
 * Plays the map effect for a used item or placed monster and returns the effect's length in
 * seconds. ShowEffect reads old and new quota or land HP into shared fields, hides every panel,
 * then picks one panel by name. For quota or land HP items it also shows a value bar, animated
 * from the old value to the new. Vouchers spray coins without opening the modal, and portal,
 * rename and reset items switch or reload the scene.
 */
using System;
using System.Linq;
using I2.Loc;
using UniRx;
using UniRx.Async;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class ModalPropsEffect : Modal
{
	public GameObject panelPutMonster;

	public GameObject panelEffectAddAp1;
	public GameObject panelEffectAddAp2;
	public GameObject panelEffectAddAp3;

	public GameObject panelFertilizer1;
	public GameObject panelFertilizer2;
	public GameObject panelFertilizer3;

	public GameObject panelEssence1;
	public GameObject panelEssence2;
	public GameObject panelEssence3;

	public GameObject panelShield;

	public GameObject panelShieldGold;

	public GameObject panelExcavator;

	public GameObject panelTrap;

	public GameObject barQuota;

	[FormerlySerializedAs("barLandHP")]
	public GameObject barLandHp;
	
	
	private ValueBar _currentValueBar;
	private Image _panelMonsterImage;

	/// <summary>
	/// Filled by GetEffectValue: the bar maximum, its start, and the change (new minus old) to
	/// animate.
	/// </summary>
	private int _valueBarTotal;
	private int _valueBarCurrent;
	private int _valueBarAdd;

	/// <summary>
	/// Names in this list read the user's quota; names in the next list read the target hexagon's
	/// HP.
	/// </summary>
	private static readonly string[] QuotaRelateProps = {"add_ap1", "add_ap2", "add_ap3"};

	private static readonly string[] LandHpRelateProps =
	{
		"fertilizer1", "fertilizer2", "fertilizer3",
		"land_essence", "advanced_essence", "ultimate_essence",
		"land_level_up", "land_level_up_ex"
	};

	/// <summary>
	/// Durations returned to ShowEffect's caller for each kind of effect.
	/// </summary>
	private const int SecondsPutMonster = 3;
	private const int SecondsAddAp = 3;
	private const int SecondsFertilizer = 4;
	private const int SecondsRandomPortal = 2;
	private const int SecondsNameMagicBook = 2;
	private const int SecondsXisuidan = 2;
	private const int SecondsShield = 1;
	private const int SecondsExcavator = 2;
	private const int SecondsTrap = 1;
	private const int SecondsGreatAmountVoucher = 3;
	private const int SecondsSmallAmountVoucher = 2;

	private const int CoinCountGreatAmount = 180;
	private const int CoinCountSmallAmount = 90;

	private void Awake()
	{
		// Cached once, so SetMonsterSprite can swap the sprite on each placement.
		_panelMonsterImage = panelPutMonster.GetComponent<Image>();
	}

	private void HideAllEffect()
	{
		panelPutMonster.SetActive(false);

		panelEffectAddAp1.SetActive(false);
		panelEffectAddAp2.SetActive(false);
		panelEffectAddAp3.SetActive(false);

		panelFertilizer1.SetActive(false);
		panelFertilizer2.SetActive(false);
		panelFertilizer3.SetActive(false);
		panelEssence1.SetActive(false);
		panelEssence2.SetActive(false);
		panelEssence3.SetActive(false);

		panelShield.SetActive(false);
		panelShieldGold.SetActive(false);

		panelExcavator.SetActive(false);
		panelTrap.SetActive(false);

		barQuota.SetActive(false);
		barLandHp.SetActive(false);
	}

	public async UniTask<int> ShowEffect(Monster monster, Hexagon targetHexagon)
	{
		// Fills the bar fields that the value bar animation in the private ShowEffect overload
		// starts from.
		GetEffectValue(monster, targetHexagon);
		HideAllEffect();

		var monsterName = monster.name;

		// Vouchers return before Show(), so only the coin spray plays, with all panels already
		// hidden.
		if (monsterName.StartsWith("exchange_voucher"))
		{
			return ShowExchangeVoucherEffect(monsterName);
		}
		
		Show();

		switch (monsterName)
		{
			case "A":
			case "B":
			case "C":
			case "Life":
			case "dora_bear":
			case "snow_monster":
			case "baphomet":
			case "Xmas_cookie1":
			case "Xmas_cookie2":
			case "mushroom_rabbit":
			case "sea_lion_egg":
			case "fox_egg":
			case "dumb_penguins_egg":
			case "carrot_monkeys_egg":
			{
				SetMonsterSprite(monster);
				return ShowEffect(panelPutMonster, null, SecondsPutMonster);
			}
			case "add_ap1":
				return ShowEffect(panelEffectAddAp1, barQuota, SecondsAddAp);
			case "add_ap2":
				return ShowEffect(panelEffectAddAp2, barQuota, SecondsAddAp);
			case "add_ap3":
				return ShowEffect(panelEffectAddAp3, barQuota, SecondsAddAp);
			case "fertilizer1":
				return ShowEffect(panelFertilizer1, barLandHp, SecondsFertilizer);
			case "fertilizer2":
				return ShowEffect(panelFertilizer2, barLandHp, SecondsFertilizer);
			case "fertilizer3":
				return ShowEffect(panelFertilizer3, barLandHp, SecondsFertilizer);
			case "land_essence":
				return ShowEffect(panelEssence1, barLandHp, SecondsFertilizer);
			case "advanced_essence":
				return ShowEffect(panelEssence2, barLandHp, SecondsFertilizer);
			case "ultimate_essence":
				return ShowEffect(panelEssence3, barLandHp, SecondsFertilizer);
			case "land_level_up":
			case "land_level_up_ex":
			{
				// Reuses the placement panel with the item's image but passes false to skip the
				// landing trigger, while still animating land HP.
				SetMonsterSprite(monster);
				return ShowEffect(panelPutMonster, barLandHp, SecondsFertilizer, false);
			}
			case "shield":
			case "diamond_shield":
				return ShowEffect(panelShield, null, SecondsShield);

			case "golden_shield":
			case "angel_shield":
				return ShowEffect(panelShieldGold, null, SecondsShield);
			case "excavator":
				return ShowEffect(panelExcavator, null, SecondsExcavator);
			case "pull_up_monster":
				return ShowEffect(panelTrap, null, SecondsTrap);

			// These show a loading modal, close the hexagon info panel and switch from the map to
			// the main menu, returning 2 with no effect panel turned on.
			case "random_portal":
			case "junior_high_parachute":
			case "chuanhua_parachute":
			case "fast_track_parachute":
			case "high_school_parachute":
				//Modal Factory에서 로딩창 열기
				Singleton<ModalFactory>.Instance.ShowLoadingModal(
					ModalFactory.HasBackground.Yes,
					ScriptLocalization.Get("Map/Tips/Portal"),
					ModalFactory.HasProgress.No);

				Singleton<HexagonInfoPanel>.Instance.HideHexagonInfoPanel();
				Singleton<ScenesController>.Instance.SwitchScreen("HexagonMap", "MainMenu");
				return SecondsRandomPortal;
			case "name_magic_book":
				Singleton<UserManager>.Instance.ResetCurrentUserNickName();
				// After the awaited reload this case breaks out and returns 0; the next case
				// returns 2.
				await Singleton<MapSceneManager>.Instance.ReloadScene();
				break;
			case "xisuidan":
				Singleton<UserManager>.Instance.ResetCurrentGcCharacter();
				await Singleton<MapSceneManager>.Instance.ReloadScene();
				return SecondsXisuidan;
		}

		return 0;
	}

	private void SetMonsterSprite(Monster monster)
	{
		// Loads from Resources under Images/Monsters by url; the as cast leaves null if the result
		// is not a Sprite.
		var path = "Images/Monsters/" + monster.url;
		var sprite = Singleton<ResourcesManager>.Instance.GetResources(path, typeof(Sprite)) as Sprite;
		_panelMonsterImage.sprite = sprite;
	}

	private int ShowEffect(GameObject effectObj, GameObject valueBar, int seconds, bool isShowAnimation = true)
	{
		effectObj.SetActive(true);
		// Only an object named monster gets the landing trigger, and only when isShowAnimation is
		// true.
		if (effectObj.name == "monster" & isShowAnimation)
		{
			effectObj.GetComponent<Animator>().SetTrigger("isLandMonster");
		}

		if (valueBar == null)
		{
			return seconds;
		}

		valueBar.SetActive(true);
		
		// Example: previous quota 40 and quota 55 give a start of 40 and an add of 15, so
		// AnimateChange runs from 40 to 55 with seconds - 1 (here 2) and feeds each value to
		// ValueBarUpdate.
		_currentValueBar = valueBar.GetComponentInChildren<ValueBar>();
		Singleton<AnimationUtil>.Instance.AnimateChange(_valueBarCurrent, _valueBarCurrent + _valueBarAdd, 
			seconds - 1, ValueBarUpdate);

		return seconds;
	}

	private static int ShowExchangeVoucherEffect(string propsName)
	{
		// At 10000 or more: 180 coins and 3 seconds; below that: 90 coins and 2 seconds.
		var isGreatAmount = Singleton<PropsManager>.Instance.GetExchangeVoucherMoneyAmount(propsName) >= 10000;
		float coinCount = isGreatAmount ? CoinCountGreatAmount : CoinCountSmallAmount;
		var affectDurationSec = isGreatAmount ? SecondsGreatAmountVoucher : SecondsSmallAmountVoucher;

		// The spray starts 0.3 seconds later, while the duration is returned at once.
		Observable.Timer(TimeSpan.FromSeconds(.3f)).Subscribe(
			s =>
			{
				Singleton<MapMenu>.Instance.SetCoinSprayVisible(true, coinCount);
			});

		return affectDurationSec;
	}

	private void GetEffectValue(Monster props, Hexagon targetHexagon = null)
	{
		// If the name is in neither list, or a land item has no hexagon, the fields keep the last
		// call's values.
		if (QuotaRelateProps.Any(n => n == props.name))
		{
			_valueBarTotal = (int)Singleton<UserManager>.Instance.CurrentGc().quota_maximum;
			_valueBarCurrent = (int)Singleton<UserManager>.Instance.CurrentGc().previousQuota;
			_valueBarAdd = (int)Singleton<UserManager>.Instance.CurrentGc().quota - _valueBarCurrent;
		}
		else if (LandHpRelateProps.Any(n => n == props.name) && targetHexagon != null)
		{
			_valueBarTotal = targetHexagon.HexInfo.maxHp;
			_valueBarCurrent = targetHexagon.HexInfo.previousHp;
			_valueBarAdd = targetHexagon.HexInfo.currentHp - _valueBarCurrent;
		}
	}

	private void ValueBarUpdate(float value)
	{
		// Clamps to the maximum: with a maximum of 50, an animated 55 draws as 50.
		if (value > _valueBarTotal) value = _valueBarTotal;
		_currentValueBar.UpdateValueBar(value, _valueBarTotal);
	}
}
