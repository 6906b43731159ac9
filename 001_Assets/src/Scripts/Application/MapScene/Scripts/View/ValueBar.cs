/*
 * Draws a progress bar from a current value and a maximum, showing either a filled Image or a bar
 * moved sideways, plus an optional text label. Every update stores both values, builds the label
 * text, and then refreshes the bar from the ratio current / max. The animated change clamps its
 * target to the range 0 to max and sends each intermediate value back through UpdateValueBar.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UniRx.Async;

public class ValueBar : MonoBehaviour
{

    // Use this for initialization
    void Awake ()
    {
        if (progressBarValue != null)
        {
            // The Image is cached here, so UpdateProgressBarImage and fill mode need
            // progressBarValue to carry an Image when Awake runs.
            _progressBarValueImage = progressBarValue.GetComponent<Image>();
        }
    }

    // Set current value and max value
    public void UpdateValueBar(float currentValue, float maxValue)
    {
        _currentValue = currentValue;
        _maxValue = maxValue;

        // Both numbers are truncated to int for display, so 45.9 / 60 shows as "45 / 60". In
        // percentage mode it becomes "76.5%". With a max of 0, the float division yields Infinity
        // or NaN and no exception is thrown.
        string progressText = ((int)_currentValue) + " / " + ((int)_maxValue);
        if (isShowPercentage)
            progressText = string.Format("{0:F1}%", ((_currentValue / _maxValue) * 100f));
        UpdateProgressValueText(progressText);
    }

    public void UpdatePercentageValueBar(float currentValue, float maxValue)
    {
        _currentValue = currentValue;
        _maxValue = maxValue;

        // No format is given, so the full float is printed, for example 1 / 3 shows as
        // "33.33333%".
        string progressText = string.Format("{0}%", CurrentPercentage());
        UpdateProgressValueText(progressText);
    }

    public void UpdateProgressBarImage(Sprite sprite)
    {
        _progressBarValueImage.sprite = sprite;
    }


    public async UniTask ShowValueBarAnimationDecrease(float diffValue, float duration)
    {
        // Negates the difference, so a positive amount lowers the bar.
        await ShowValueBarAnimation(diffValue * -1, duration);
    }

    public void SetProgressValueText(string text)
    {
        // The legacy Text wins when both are set, and only one label is written.
        if (!isHideProgressText)
        {
            if (valueText != null)
            {
                valueText.text = text;
            }
            else if(tmpValueText != null)
            {
                tmpValueText.text = text;
            }
        }
        
    }


    private float _currentValue;
    private float _maxValue;

    public GameObject progressBarValue;
    public Text valueText;
    public TMP_Text tmpValueText;
    public Text valueTextMax;
    public bool isShowPercentage;
    public bool isHideProgressText;
    public bool isUsePosition;
    private Image _progressBarValueImage;


    private float CurrentRatio()
    {
        return _currentValue / _maxValue;
    }

    private float CurrentPercentage()
    {
        return _currentValue / _maxValue * 100;
    }

    // Update progress value text
    private void UpdateProgressValueText(string text)
    {
        SetProgressValueText(text);

        UpdateProgressValue();
    }

    // Update progress bar with new length
    private void UpdateProgressValue()
    {
        if (isUsePosition)
        {
            float totalWidth = GetComponent<RectTransform>().rect.width;
            RectTransform progressBarValueRect = progressBarValue.GetComponent<RectTransform>();
            // Animates the bar's x over 0.15 s to totalWidth × ratio minus the bar's own width.
            // For example, a total width of 400, a ratio of 0.5 and a bar width of 400 give an x
            // of -200.
            Singleton<AnimationUtil>.Instance.AnimateChange(progressBarValueRect.anchoredPosition.x, totalWidth * CurrentRatio() - progressBarValueRect.rect.width, 0.15f,
            (value) =>
            {
                progressBarValueRect.anchoredPosition = new Vector2(value, progressBarValueRect.anchoredPosition.y);
            });
        }
        else
        {
            if (_progressBarValueImage != null)
            {
                _progressBarValueImage.fillAmount = CurrentRatio();
            }
        }
    }

    private async UniTask ShowValueBarAnimation(float diffValue, float duration)
    {
        // The target is clamped to the range 0 to max. For example, a current value of 30 with a
        // difference of -50 stops at 0.
        float targetValue = _currentValue + diffValue;

        if (targetValue > _maxValue)
            targetValue = _maxValue;

        if (targetValue < 0)
            targetValue = 0;

        await Singleton<AnimationUtil>.Instance.AnimateChange(_currentValue, targetValue, duration, UpdatedOnlyBarValue);
    }

    private void UpdatedOnlyBarValue(float currentValue)
    {
        // Keeps the stored maximum, so every animation step refreshes the label and the bar with
        // the same scale.
        UpdateValueBar(currentValue, _maxValue);
    }
}
