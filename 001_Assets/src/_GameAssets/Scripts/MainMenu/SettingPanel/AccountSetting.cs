/*
 * Drives the account tab of the settings panel: it fills in account details, offers region
 * switching and wires the tab, logout and copy-ID buttons. Start subscribes to region picks from
 * the dropdown and sets the dropdown's current region label. AdjustInfoByVersion then picks which
 * panel shows, based on the build country. A picked region is mapped, validated and saved in
 * PreferenceManager, and the current course is then reloaded behind a loading modal.
 */
using Valderix;
using AnalyticsEvents = Valderix.AnalyticsEvents;
using Utils.Extensions;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AccountSetting : MonoBehaviour
{
    public Transform panelAccountInfo;
    public Transform panelSwitchRegion;
    public Button btnGameTab;
    public Button btnPasswordTab;
    public Button btnLogout;
    public Button btnCopyUniqueId;
    public Text txtAccount;
    public Text txtUniqueId;
    public Image imgOpenId;
    public SettingPanel setting;

    [SerializeField] private DropDownParent dropdownController;


    void Start()
    {
        // The dropdown reports the picked option's ID, which SubmitChangedRegionRequest maps to a
        // region.
        dropdownController.OnSubmitAnswerCallback += SubmitChangedRegionRequest;
        InitializeRegionText();

        btnGameTab.onClick.AddListener(() =>
        {
            Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.SettingsEvents.ClickPanelSound());
            // Any open region list is closed before the tab changes.
            dropdownController.ClosePanel();
            setting.ChangeToPanel(SettingPanel.Tabs.Game);
        });
        btnPasswordTab.onClick.AddListener(() =>
        {
            Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.SettingsEvents.ClickPanelPassword());
            dropdownController.ClosePanel();
            setting.ChangeToPanel(SettingPanel.Tabs.Password);
        });
        btnLogout.onClick.AddListener(() =>
        {
            Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.MainMenuEvents.ClickLogOut());
            Singleton<AccountProviderManager>.Instance.SignOut();
        });
        btnCopyUniqueId.onClick.AddListener(OnClickCopyUniqueId);
            
        AdjustInfoByVersion();
    }

    void InitializeRegionText()
    {
        // The label key is built from the stored region, so a region "X" reads the key
        // "ChooseRegion/Region/X".
        string regionText = ScriptLocalization.Get($"ChooseRegion/Region/{PreferenceManager.Region}");
        dropdownController.InitializeSelectedText(regionText);
    }

    void AdjustInfoByVersion()
    {
        // Everything starts hidden, then one branch shows either the account info or the region
        // switcher; the unique ID text is filled in for both.
        panelAccountInfo.gameObject.SetActive(false);
        panelSwitchRegion.gameObject.SetActive(false);
        dropdownController.gameObject.SetActive(false);
        
        txtUniqueId.text = Singleton<UserManager>.Instance.currentUser.unique_id;
        if (Singleton<BuildConfig>.Instance.Country == "China")
        {
            panelAccountInfo.gameObject.SetActive(true);
            imgOpenId.gameObject.SetActive(false);
            // For the "DalteTo" provider, the stored account name is shown with no icon; any other
            // provider shows its login ID and a provider icon.
            if (PreferenceManager.LoginProvider == "DalteTo")
            {
                txtAccount.text = Singleton<UserManager>.Instance.currentUser.account;
            }
            else
            {
                txtAccount.text = PreferenceManager.LoginProviderId;
                imgOpenId.gameObject.SetActive(true);
                imgOpenId.sprite = Singleton<ResourcesManager>.Instance.GetResources(OpenIdImage(), typeof(Sprite)) as Sprite;
            }
        }
        else
        {
            panelSwitchRegion.gameObject.SetActive(true);
            dropdownController.gameObject.SetActive(true);
        }
    }

    string OpenIdImage()
    {
        // A suffix is appended for each known provider; an unknown provider leaves the bare prefix
        // as the sprite path.
        var resourcesString = "Images/OpenIDIcon/login_icon_";
        switch (PreferenceManager.LoginProvider)
        {
            case "QQ":
                resourcesString += "qq";
                break;
            case "WeChat":
                resourcesString += "wechat";
                break;
            case "Facebook":
                resourcesString += "f_acebook";
                break;
            case "Google":
                resourcesString += "google";
                break;
            case "Oidc":
                resourcesString += "oidc";
                break;
            default:
                break;
        }
        return resourcesString;
    } 

    private static void SubmitChangedRegionRequest(string region)
    {
        // The argument is the dropdown's ID, and it is replaced by the region it maps to before
        // validation.
        region = Singleton<BuildConfig>.Instance.GetRegionById(region);
        if (!Singleton<BuildConfig>.Instance.IsValidRegion(region))
        {
            Debug.LogError("Region ID error");
            return;
        }

        // Picking the current region again does nothing, so no modal or reload happens.
        if (PreferenceManager.Region == region)
        {
            return;
        }
        
        // The modal goes up first, then the region is saved before SwitchToCurrentCourse runs, so
        // the course switch reads the new region.
        Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes, "",
            ModalFactory.HasProgress.No, 1);

        PreferenceManager.Region = region;
        Singleton<CourseManager>.Instance.SwitchToCurrentCourse();
    }

    private static void OnClickCopyUniqueId()
    {
        // Copies the same unique ID shown in txtUniqueId and confirms with a centred message.
        ClipboardExtension.CopyToClipboard(Singleton<UserManager>.Instance.currentUser.unique_id);
        Singleton<ModalFactory>.Instance.ShowMessage(ScriptLocalization.Get("Message/CopySuccess"),
            TextAlignmentOptions.Center);
    }
}
