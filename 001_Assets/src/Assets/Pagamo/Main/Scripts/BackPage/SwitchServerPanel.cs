/*
 * Lets a user pick the server country, environment and an optional custom host, then applies the
 * choice and reloads the SignIn scene. Awake fills the country and environment dropdowns once and
 * wires the controls. Each OnEnable reloads the current settings into the controls:
 * BuildConfig.Instance supplies the indexes and the skip-tutorial flag, and ServerDef supplies the
 * host. On confirm, the chosen values are written back to ServerDef and BuildConfig.Instance.
 * Validation errors are thrown as exceptions and shown as a tip, and the panel stays open when
 * that happens.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SwitchServerPanel : MonoBehaviour
{
    public Dropdown dropdownCountry;
    public Dropdown dropdownEnvironment;
    public Dropdown dropdownProtocol;
    public InputField inputHostUrl;
    public Button btnCancel;
    public Button btnConfirm;
    public Toggle toggleCustomUrl;
    public Toggle toggleClearCache;
    public Toggle toggleSkipTutorial;

    /// <summary>
    /// Index 0 of the protocol dropdown means http and index 1 means https. UpdateCustomHostUrl
    /// tests for the literal 0, so the dropdown's options must keep this order.
    /// </summary>
    private const int DropdownHttpIndex = 0;
    private const int DropdownHttpsIndex = 1;

    private void Awake()
    {
        Assert();

        // Options are added only in Awake, so showing the panel again does not add them twice.
        // OnEnable runs after Awake, so the options already exist when indexes are selected.
        AddDropdownOptions();
        AddListeners();
    }

    private void OnEnable()
    {
        SetSelectedIndex();
        SetCustomHostUrl();
        SetSkipTutorial();
    }

    private void Assert()
    {
    }

    private void SetSelectedIndex()
    {
        dropdownCountry.value = BuildConfig.Instance.countryIndex;
        dropdownEnvironment.value = BuildConfig.Instance.environmentIndex;

        // When the current host is not a valid URL, the protocol falls back to http.
        if (UrlUtil.IsValidUrl(ServerDef.Host))
        {
            dropdownProtocol.value = UrlUtil.IsHttp(ServerDef.Host) ? DropdownHttpIndex : DropdownHttpsIndex;
        }
        else
        {
            dropdownProtocol.value = DropdownHttpIndex;
        }
    }

    private void SetCustomHostUrl()
    {
        var isCustom = ServerDef.IsCustomHost();

        // Setting isOn notifies the listener only when the value changes. The explicit call keeps
        // the protocol and host inputs in step with the toggle even when the value stays the same.
        toggleCustomUrl.isOn = isCustom;
        SetInputCustomUrlInteractable(isCustom);

        if (UrlUtil.IsValidUrl(ServerDef.Host))
        {
            // The input holds only the domain. UpdateCustomHostUrl rebuilds the full URL from the
            // protocol dropdown and this text.
            inputHostUrl.text = UrlUtil.GetUrlDomain(ServerDef.Host);
        }
    }

    private void SetSkipTutorial()
    {
        toggleSkipTutorial.isOn = BuildConfig.Instance.skipTutorials;
    }

    private void SetInputCustomUrlInteractable(bool isInteractable)
    {
        dropdownProtocol.interactable = isInteractable;
        inputHostUrl.interactable = isInteractable;
    }

    private void AddDropdownOptions()
    {
        dropdownCountry.AddOptions(GetDropdownOptions(BuildConfig.Countries));
        dropdownEnvironment.AddOptions(GetDropdownOptions(BuildConfig.Environments));
    }

    private static System.Collections.Generic.List<Dropdown.OptionData> GetDropdownOptions(System.Collections.Generic.IEnumerable<string> strOptions)
    {
        return strOptions.Select(c => new Dropdown.OptionData(c)).ToList();
    }

    private void AddListeners()
    {
        toggleCustomUrl.onValueChanged.AddListener(SetInputCustomUrlInteractable);
        btnCancel.onClick.AddListener(() => { gameObject.SetActive(false); });
        btnConfirm.onClick.AddListener(OnConfirmClicked);
    }

    private void OnConfirmClicked()
    {
        try
        {
            // With a custom URL, the scene reloads if the host changed; if it did not, it reloads
            // only when the country or environment changed. In both cases UpdateBuildConfig runs,
            // so the indexes are always saved.
            if (toggleCustomUrl.isOn)
            {
                if (UpdateCustomHostUrl())
                {
                    UpdateBuildConfig();
                    ReloadSignInScene();
                }
                else if (UpdateBuildConfig())
                {
                    ReloadSignInScene();
                }
            }
            else
            {
                ServerDef.ResetCustomHost();

                if (UpdateBuildConfig())
                {
                    ReloadSignInScene();
                }
            }

            // LoadScene takes effect on a later frame, so clearing the cache and saving
            // skip-tutorial still run after a reload is requested.
            if (toggleClearCache.isOn)
            {
                ClearCache();
            }

            UpdateSkipTutorial();

            gameObject.SetActive(false);
        }
        catch (Exception ex)
        {
            // An invalid custom URL ends up here. SetActive(false) is skipped, so the panel stays
            // open for correction.
            ModalFactory.Instance.ShowTip(
                ex.Message,
                null, null,
                TMPro.TextAlignmentOptions.TopLeft);
        }
    }

    private bool UpdateCustomHostUrl()
    {
        var strDomain = inputHostUrl.text;
        var useHttp = dropdownProtocol.value == 0;

        var url = $"{(useHttp ? "http" : "https")}://{strDomain}";
        if (!UrlUtil.IsValidUrl(url))
        {
            throw new Exception("Not valid url");
        }

        // Returns false when the host is unchanged, so the caller falls back to checking the
        // country and environment.
        if (url == ServerDef.Host)
        {
            return false;
        }

        ServerDef.Host = url;
        return true;
    }

    private bool UpdateBuildConfig()
    {
        var oldCountryIndex = BuildConfig.Instance.countryIndex;
        var oldEnvIndex = BuildConfig.Instance.environmentIndex;

        var newCountryIndex = dropdownCountry.value;
        BuildConfig.Instance.countryIndex = newCountryIndex;
        var newEnvIndex = dropdownEnvironment.value;
        BuildConfig.Instance.environmentIndex = newEnvIndex;
        // Returns true if either index changed. For example, country 0→1 with environment 2→2
        // gives true.
        return oldCountryIndex != newCountryIndex || oldEnvIndex != newEnvIndex;
    }

    private static void ClearCache()
    {
        SQLiteUtil.DestroyAllDb();
        PreferenceManager.ClearAll();
    }

    private void UpdateSkipTutorial()
    {
        BuildConfig.Instance.skipTutorials = toggleSkipTutorial.isOn;
    }

    private static void ReloadSignInScene()
    {
        SceneManager.LoadScene("SignIn");
    }
}
