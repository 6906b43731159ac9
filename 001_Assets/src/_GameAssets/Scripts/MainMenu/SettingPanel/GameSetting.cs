/*
 * Runs the game tab of the settings panel: a music volume slider, an effect-sound toggle shown by
 * a scrollbar, language buttons and buttons to the other tabs. Volume is mapped between the audio
 * controller's level and the slider's 0–1 range by a two-segment scale, and -80 is treated as
 * silence. Language buttons highlight the picked language, apply it asynchronously and then
 * re-highlight from the result. Every highlight also refreshes the server translation locale.
 */
using System;
using Valderix;
using AnalyticsEvents = Valderix.AnalyticsEvents;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class GameSetting : MonoBehaviour
{
    public Button btnSwitchSound;
    public Slider volumeSlider;
    public Scrollbar soundScroll;
    public Button btnPasswordTab;
    public Button btnAccountTab;
    public GameObject btnEn;
    public GameObject btnZhTw;
    public GameObject btnZhCn;
    public Sprite button;
    public Sprite buttonPressed;
    public Color normal;
    public Color pressed;
    public float volumeGap = 0.4f;
    public float barValueGap = 0.1f;
    public SettingPanel setting;
    private float _volume;
    private float _interval;
    private float _oldBarValue;

    Image _btnEnImage;
    Image _btnZhCnImage;
    Image _btnZhTwImage;
    Text _btnEnText;
    Text _btnZhCnText;
    Text _btnZhTwText;

    /// <summary>
    /// OnEnable, which runs before Start, calls SetLanguageChecked and uses these images and texts,
    /// so they must be cached in Awake.
    /// </summary>
    void Awake()
    {
        _btnEnImage = btnEn.GetComponent<Image>();
        _btnZhCnImage = btnZhCn.GetComponent<Image>();
        _btnZhTwImage = btnZhTw.GetComponent<Image>();

        _btnEnText = btnEn.GetComponentInChildren<Text>();
        _btnZhCnText = btnZhCn.GetComponentInChildren<Text>();
        _btnZhTwText = btnZhTw.GetComponentInChildren<Text>();
    }

    void Start()
    {
        _volume = Singleton<AudioController>.Instance.GetMusicVolume();
        // _interval must be set before ConvertVolumeToValue below, because the conversion divides
        // by segment widths derived from it.
        _interval = 80f;
        // The scrollbar shows on (1) only when effect sound is enabled and music is not at the -80
        // floor.
        soundScroll.value = Singleton<AudioController>.Instance.EffectSoundEnable() && Math.Abs(_volume - -80f) > 0.001f ? 1 : 0;
        volumeSlider.value = ConvertVolumeToValue(_volume);

        btnSwitchSound.onClick.AddListener(ToggleEffectSound);
        btnPasswordTab.onClick.AddListener(() =>
        {
            Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.SettingsEvents.ClickPanelPassword());
            setting.ChangeToPanel(SettingPanel.Tabs.Password);
        });
        btnAccountTab.onClick.AddListener(() =>
        {
            Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.SettingsEvents.ClickPanelLanguage());
            setting.ChangeToPanel(SettingPanel.Tabs.Account);
        });
        volumeSlider.onValueChanged.AddListener(UpdateVolume);

        // Each language button gets a click handler that applies the language named on its
        // ChangeLanguage component.
        ChangeLanguageClicked(btnEn);
        ChangeLanguageClicked(btnZhTw);
        ChangeLanguageClicked(btnZhCn);
    }

    private void SetLanguageChecked(string langCode = null)
    {
        // Every button is reset to the normal look first, so a code other than "en", "zh-TW" or
        // "zh-CN" leaves no button highlighted.
        if (langCode == null)
            langCode = LocalizationManager.CurrentLanguageCode;

        _btnEnImage.sprite = button;
        _btnZhCnImage.sprite = button;
        _btnZhTwImage.sprite = button;
        _btnEnText.color = normal;
        _btnZhCnText.color = normal;
        _btnZhTwText.color = normal;

        switch (langCode)
        {
            case "en":
                _btnEnImage.sprite = buttonPressed;
                _btnEnText.color = pressed;
                break;
            case "zh-TW":
                _btnZhTwImage.sprite = buttonPressed;
                _btnZhTwText.color = pressed;
                break;
            case "zh-CN":
                _btnZhCnImage.sprite = buttonPressed;
                _btnZhCnText.color = pressed;
                break;
        }

        // This runs on every call, including the early highlight made before a language has been
        // applied.
        Singleton<ServerTranslationManager>.Instance.RefreshLocale(langCode);
    }

    void OnEnable()
    {
        SetLanguageChecked(LocalizationManager.CurrentLanguageCode);
    }

    void ChangeLanguageClicked(GameObject go)
    {
        go.GetComponent<Button>().onClick.AddListener(async () =>
        {
            var script = go.GetComponent<ChangeLanguage>();
            var langCode = LocalizationManager.GetLanguageCode(script._Language);
            // Highlight the button at once, then correct it with the language actually applied, or
            // with the current language if applying throws.
            SetLanguageChecked(langCode);

            Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.SettingsEvents.SelectLanguage(langCode));

            try
            {
                var value = await script.ApplyLanguage();
                SetLanguageChecked(value);
            }
            catch
            {
                SetLanguageChecked(LocalizationManager.CurrentLanguageCode);
            }
        });
    }

    private void ToggleEffectSound()
    {
        // If music volume is 0, do not turn on effect effect volume
        if (Math.Abs(Singleton<AudioController>.Instance.GetMusicVolume() - -80f) < 0.001f)
            return;

        // Flip the setting, then read the state back for the scrollbar and the log instead of
        // assuming the flip took effect.
        Singleton<AudioController>.Instance.SwitchEffectSound(!Singleton<AudioController>.Instance.EffectSoundEnable());

        var isSoundOn = Singleton<AudioController>.Instance.EffectSoundEnable();

        soundScroll.value = isSoundOn ? 1 : 0;

        Singleton<AnalyticsManager>.Instance.Log(isSoundOn
            ? AnalyticsEvents.SettingsEvents.TurnSoundOn()
            : AnalyticsEvents.SettingsEvents.TurnSoundOff());
    }

    private void UpdateVolume(float value)
    {
        // The slider drives music volume directly. Reaching 0 also shows effects as off, and any
        // positive value shows them as on only if effect sound is still enabled.
        var convertVolume = ConvertValueToVolume(value);
        Singleton<AudioController>.Instance.SetMusicVolume(convertVolume);
        if (Math.Abs(value) < 0.001f)
        {
            Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.SettingsEvents.TurnVolumeSilent());
            // if value = 0, set effect to off
            soundScroll.value = 0;
        }
        else if (Math.Abs(value) > 0.001f && Singleton<AudioController>.Instance.EffectSoundEnable())
        {
            // if value > 0, set effect to on
            soundScroll.value = 1;
        }
    }

    private float ConvertVolumeToValue(float volume) // volume -> 0 to 1
    {
        var newVolume = volume - -80f;
        // With the defaults (_interval 80, volumeGap 0.4, barValueGap 0.1), the bottom segment is
        // 32 wide. Volumes -80 to -48 fill slider values 0 to 0.1, and -48 to 0 fill 0.1 to 1.
        // Example: -20 gives 60, which is above 32, so the result is 0.1 + (28 / 48) × 0.9 =
        // 0.625.
        var bottomValue = _interval * volumeGap;
        if (newVolume < bottomValue)
        {
            // bottom range
            return (newVolume / bottomValue) * barValueGap;
        }
        // top range
        return barValueGap + ((newVolume - bottomValue) / (_interval - bottomValue)) * (1 - barValueGap);
    }

    private float ConvertValueToVolume(float value) // 0 to 1 -> volume
    {
        // Inverse of ConvertVolumeToValue with the same breakpoints. Example with the defaults:
        // 0.05 is below 0.1, so (0.05 / 0.1) × 32 = 16, which gives -64.
        var bottomValue = _interval * volumeGap;
        float newVolume;
        if (value < barValueGap)
        {
            // bottom range
            newVolume = (value / barValueGap) * bottomValue;
            return newVolume + -80f;
        }
        // top range
        newVolume = ((value - barValueGap) / (1 - barValueGap)) * (_interval - bottomValue) + bottomValue;
        return newVolume + -80f;
    }
}
