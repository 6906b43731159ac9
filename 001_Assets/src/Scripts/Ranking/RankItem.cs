/*
 * Shows one ranking row with its order and either the nickname or the number. Tapping the row
 * switches between the two. The mode stays unknown until SetRank fills the row, and taps are
 * ignored until then. Click listeners added from outside run alongside the row's own switch, which
 * Start registers.
 */
using Valderix;
using UnityEngine.Assertions;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class RankItem : MonoBehaviour
{
    private const int ModeUnknown = -1;
    private const int ModeNickname = 0;
    private const int ModeNumber = 1;

    public Text textOrder;
    public Text textNickname;
    public Text textNumber;
    public Button btnRankItem;
    
    private int _currentMode = ModeUnknown;

    public void SetRank(Rank rank)
    {
        // A null rank leaves the row unchanged and the mode still unknown.
        if(rank == null) return;
        if(textOrder != null) textOrder.text = rank.rank.ToString();
        if(textNickname != null)  textNickname.text = rank.nickname;
        if(textNumber != null) textNumber.text = rank.number.ToString();
        Show(ModeNickname);
    }

    private void Show(int mode)
    {
        if (mode == ModeNumber)
        {
            textNickname.gameObject.SetActive(false);
            textNumber.gameObject.SetActive(true);
        }
        else if (mode == ModeNickname)
        {
            textNickname.gameObject.SetActive(true);
            textNumber.gameObject.SetActive(false);
        }
        // Mode values other than number or nickname are only recorded; the texts are left as they
        // are.
        _currentMode = mode;
    }

    public void AddRankItemClickedListener(UnityAction callback)
    {
        if (btnRankItem != null)
        {
            btnRankItem.onClick.AddListener(callback);
        }
    }
    
    private void OnRankItemClicked()
    {
        if (_currentMode == ModeUnknown) return;
        // Alternates between the two modes, so every tap shows the other text.
        var nextMode = _currentMode == ModeNickname ? ModeNumber : ModeNickname;
        Show(nextMode);
    }

    private void Start()
    {
        AddRankItemClickedListener(OnRankItemClicked);
    }
}
