/*
 * Help menu with three buttons, each logging an analytics event first. One calls AppIntercom.Open,
 * one opens ServerDef.HelpHost in the browser, and one opens the tutorial list. Each time the menu
 * is shown, the back button is set to close it. The tutorial button appears only when the current
 * course enables videos or a tutorial.
 */
using UnityEngine;
using UnityEngine.UI;
using Valderix.AnalyticsEvents;

public class ModalHelp : MonoBehaviour
{
    [SerializeField] private Button btnIntercom;
    [SerializeField] private Button btnHelp;
    [SerializeField] private Button btnTutorial;

    [SerializeField] private GameTutorialController tutorialController;

    private void Awake()
    {
        AddListeners();
    }

    private void OnEnable()
    {
        OnMapBackReceiver();
        var current = Singleton<CourseManager>.Instance.CurrentCourse;
        // Checked on every enable, so the button follows whichever course is current at that
        // moment.
        btnTutorial.gameObject.SetActive(current.IsEnableCourseVideo || current.IsEnableTutorial);
    }
    
    private void OnMapBackReceiver()
    {
        Singleton<MapMenu>.Instance.OnBackReceiver(() => {
            gameObject.SetActive(false);
        });
    }

    private void AddListeners()
    {
        btnIntercom.onClick.AddListener(OnClickBtnIntercom);
        btnHelp.onClick.AddListener(OnClickBtnHelp);
        btnTutorial.onClick.AddListener(OnClickBtnTutorial);
    }

    private static void OnClickBtnIntercom()
    {
        OpenIntercom();
    }
    
    private static void OnClickBtnHelp()
    {
        OpenHelp();
    }
    
    private void OnClickBtnTutorial()
    {
        Singleton<AnalyticsManager>.Instance.Log(MainMenuEvents.ClickTutorial());
        // The panel's own GameObject is passed to the tutorial list.
        tutorialController.InitTutorialListView(gameObject);
    }

    private static void OpenIntercom()
    {
        Singleton<AnalyticsManager>.Instance.Log(MainMenuEvents.ClickIntercom());

        AppIntercom.Open();
    }

    private static void OpenHelp()
    {
        Singleton<AnalyticsManager>.Instance.Log(MainMenuEvents.ClickHelpCenter());

        Application.OpenURL(ServerDef.HelpHost);
    }


}
