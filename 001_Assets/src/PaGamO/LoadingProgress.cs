/*
 * A thin wrapper around a ValueBar and two texts. InitProgress stores the maximum that each later
 * SetProgress call uses, so it must be called first. Each UI piece is optional and skipped when
 * unassigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingProgress : MonoBehaviour {
    public ValueBar progressBar;
    public Text loadingText;
    public Text descriptionText;

    private float _maxProgress;
    private float _initProgress;

    public void InitProgress(float initProgress, float maxProgress, string description = "") {
        _initProgress = initProgress;
        _maxProgress = maxProgress;
        if (progressBar != null) {
            progressBar.UpdateValueBar(_initProgress, _maxProgress);
        }
        if (descriptionText != null) {
            descriptionText.text = description;
        }
    }

    public void SetProgress(float progress) {
        if (progressBar != null) {
            progressBar.UpdateValueBar(progress, _maxProgress);
        }
    }

    public void SetLoadingText(string text) {
        if (loadingText != null) {
            // A null text is shown as empty.
            loadingText.text = text ?? "";
        }
    }
}
