/*
 * Hosts the three settings tabs and shows one at a time. ShowSettingPanel writes the version text
 * and activates the panel. Through OnEnable, that registers a MapMenu back handler that logs and
 * hides the panel again. The game tab is then opened.
 */
using Valderix;
using AnalyticsEvents = Valderix.AnalyticsEvents;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class SettingPanel : MonoBehaviour
{
    public GameSetting gamePanel;
    public PasswordSetting passwordPanel;
    public AccountSetting accountPanel;
    public Text txtVersionNumber;

    void OnEnable()
    {
        OnMapBackReceiver();
    }

    private void OnMapBackReceiver()
    {
        // The handler is registered again on every enable; the back action deactivates this panel.
        Singleton<MapMenu>.Instance.OnBackReceiver(() =>
        {
            Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.SettingsEvents.ClickBack());
            transform.gameObject.SetActive(false);
        });
    }

    public void ChangeToPanel(Tabs tab)
    {
        // All three tabs are hidden first, so exactly one is active afterwards for any defined
        // Tabs value.
        gamePanel.gameObject.SetActive(false);
        passwordPanel.gameObject.SetActive(false);
        accountPanel.gameObject.SetActive(false);
        switch (tab)
        {
            case Tabs.Account:
                accountPanel.gameObject.SetActive(true);
                break;
            case Tabs.Password:
                passwordPanel.gameObject.SetActive(true);
                break;
            case Tabs.Game:
                gamePanel.gameObject.SetActive(true);
                break;
        }
    }

    public void ShowSettingPanel()
    {
        SetVersionNumber();
        transform.gameObject.SetActive(true);
        ChangeToPanel(Tabs.Game);
    }

    private void SetVersionNumber()
    {
        txtVersionNumber.text = $"v{Application.version}";
    }

    public enum Tabs
    {
        Game,
        Password,
        Account
    }
}
