/*
 * A region-picker modal. The dropdown's submitted text is turned into a region through BuildConfig
 * and checked. A valid region is saved to PreferenceManager.Region, passed to every registered
 * OnRegionChosen listener, and the modal hides.
 */
using I2.Loc;
using UnityEngine;

public class ModalChooseRegion : ModalBounce {
    public delegate void OnRegionChosen(string region);

    [SerializeField]
    private DropDownParent dropdownController;

    private event OnRegionChosen OnRegionChosenHandler;

    private void Start() {
        dropdownController.OnSubmitAnswerCallback += ChooseRegion;
        dropdownController.InitializeSelectedText(ScriptLocalization.Get("ChooseRegion/Region/Taiwan"));
        // The dropdown's background image is disabled only while the current scene is the init
        // scene.
        dropdownController.GetComponent<UnityEngine.UI.Image>().enabled = ScenesController.CurrentScene != ScenesController.ScenesInit;
        InitBouncePanel();
    }

    public void AddOnRegionChosen(OnRegionChosen callback) {
        OnRegionChosenHandler += callback;
    }

    public void RemoveOnRegionChosen(OnRegionChosen callback) {
        OnRegionChosenHandler -= callback;
    }

    private void ChooseRegion(string region) {
        // The dropdown passes its displayed text, which GetRegionById maps to a region. An invalid
        // result leaves the modal open and calls no listener.
        region = Singleton<BuildConfig>.Instance.GetRegionById(region);
        if (!Singleton<BuildConfig>.Instance.IsValidRegion(region)) {
            return;
        } else {
            PreferenceManager.Region = region;
            Hide();
            if (OnRegionChosenHandler != null) {
                OnRegionChosenHandler.Invoke(region);
            }
            gameObject.SetActive(false);
        }
    }

}
