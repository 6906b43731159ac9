/*
 * Turns on a hidden cheat flag when four buttons are pressed in a configured order within a time
 * limit. Each press sets a bit only if the button's sequence number equals the running press
 * count. When every bit is set, IsCheatEnabled becomes true, an analytics event is logged, and the
 * logo is animated. Update runs a countdown that starts at the first press and clears all progress
 * when it reaches zero. Listeners are added on enable and removed on disable.
 */
using Valderix;
using AnalyticsEvents = Valderix.AnalyticsEvents;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class CheatGate : Singleton<CheatGate>
{
    /// <summary>
    /// Seconds allowed from the first press to finish the sequence.
    /// </summary>
    [FormerlySerializedAs("CheatCheckTime")] public float cheatCheckTime = 3;
    public GameObject daltetoLogo;
    public Button btnP;
    public Button btnA1;
    public Button btnA2;
    public Button btnO;
    /// <summary>
    /// One-based position each button must be pressed at; position n maps to bit 1 &lt;&lt; (n -
    /// 1), so 1 is bit 0 and 4 is bit 3.
    /// </summary>
    public int btnPSeq = 1;
    public int btnA1Seq = 2;
    public int btnA2Seq = 3;
    public int btnOSeq = 4;
    private float _cheatCheckCountDown;
    private int _cheatSequenceCount;
    /// <summary>
    /// Bitmask of positions pressed with the right button so far.
    /// </summary>
    private int _cheatCodeData;
    /// <summary>
    /// Kept so RemoveListeners can unsubscribe the same delegate instances.
    /// </summary>
    private UnityAction _onBtnPClick;
    private UnityAction _onBtnA1Click;
    private UnityAction _onBtnA2Click;
    private UnityAction _onBtnOClick;
    public CheatGate()
    {
        IsCheatEnabled = false;
    }
    public bool IsCheatEnabled { get; private set; }
    private void OnEnable()
    {
        AddListeners();
        ResetCheat();
        ResetCheatCode();
    }
    private void OnDisable()
    {
        RemoveListeners();
    }
    private void Update()
    {
        UpdateCheckCountDown();
    }
    public void ResetCheat()
    {
        IsCheatEnabled = false;
    }
    private void AddListeners()
    {
        _onBtnPClick = () => { HandleCheatClick(btnPSeq); };
        _onBtnA1Click = () => { HandleCheatClick(btnA1Seq); };
        _onBtnA2Click = () => { HandleCheatClick(btnA2Seq); };
        _onBtnOClick = () => { HandleCheatClick(btnOSeq); };
        btnP.onClick.AddListener(_onBtnPClick);
        btnA1.onClick.AddListener(_onBtnA1Click);
        btnA2.onClick.AddListener(_onBtnA2Click);
        btnO.onClick.AddListener(_onBtnOClick);
    }
    private void RemoveListeners()
    {
        btnP.onClick.RemoveListener(_onBtnPClick);
        btnA1.onClick.RemoveListener(_onBtnA1Click);
        btnA2.onClick.RemoveListener(_onBtnA2Click);
        btnO.onClick.RemoveListener(_onBtnOClick);
    }
    private void UpdateCheckCountDown()
    {
        if (IsCheatEnabled)
        {
            return;
        }
        // While idle the countdown stays at zero, so progress is cleared every frame; after a
        // first press it runs down from cheatCheckTime, and any partial sequence is dropped when
        // it expires.
        if (_cheatCheckCountDown <= 0)
        {
            _cheatCheckCountDown = 0;
            ResetCheatCode();
            return;
        }
        _cheatCheckCountDown -= Time.deltaTime;
    }
    private void HandleCheatClick(int codeSeq)
    {
        if (IsCheatEnabled)
        {
            return;
        }
        // Only the first press starts the timer; later presses do not extend it.
        if (_cheatSequenceCount == 0)
        {
            _cheatCheckCountDown = cheatCheckTime;
        }
        _cheatSequenceCount++;
        var cheatCodeRunner = CheatCode(_cheatSequenceCount);
        var cheatCode = CheatCode(codeSeq);
        // Example with default sequence numbers: the first press of P gives 1 & 1 = 1 and sets bit
        // 0. Pressing A2 second gives 2 & 4 = 0, so nothing is set. Because the count still
        // advances, a wrong press can only be recovered after the timer expires.
        var tempCheatCodeData = cheatCodeRunner & cheatCode;
        _cheatCodeData |= tempCheatCodeData;
        CheckCheatCode();
    }
    private static int CheatCode(int codeSeq)
    {
        return 1 << (codeSeq - 1);
    }
    private int CheatCodeCorrect()
    {
        // With defaults this is 1 | 2 | 4 | 8 = 15.
        return CheatCode(btnPSeq)
            | CheatCode(btnA1Seq)
            | CheatCode(btnA2Seq)
            | CheatCode(btnOSeq);
    }
    private void CheckCheatCode()
    {
        if (IsCheatEnabled)
        {
            return;
        }
        if (_cheatCodeData != CheatCodeCorrect())
        {
            return;
        }
        IsCheatEnabled = true;
        OnCheatEnabled();
        // Further clicks are ignored until ResetCheat clears the flag.
        ResetCheatCode();
    }
    private void ResetCheatCode()
    {
        _cheatCodeData = 0;
        _cheatSequenceCount = 0;
    }
    private async void OnCheatEnabled()
    {
        Debug.Log("Cheat Enabled");
        Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.SecretEvents.CheatGatePassed());
        if (daltetoLogo != null)
        {
            // Scales the logo from Vector3.one to (1.1, 1.1, 0) and back, in two awaited
            // 0.25-second steps.
            await EffectUtil.Instance.Rotate(daltetoLogo, Vector3.one, new Vector3(1.1f, 1.1f, 0), 0.25f);
            await EffectUtil.Instance.Rotate(daltetoLogo, new Vector3(1.1f, 1.1f, 0), Vector3.one, 0.25f);
        }
    }
}
