/*
 * Shows a top-ten ranking panel filled from the esport panel's topTenData list of strings. Show
 * does not open the panel when that list is empty. Otherwise it fills the row items and then
 * activates the panel, and the close button only hides it.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PanelLiveRanking : Singleton<PanelLiveRanking>
{
    public List<LiveRankingItem> rankingItems;
    public Button btnClose;
    private bool _isInitialized;
    private void Start()
    {
        Init();
    }
    public void Show()
    {
        if (Singleton<PanelEsport>.Instance.topTenData.Count <= 0) return;
        // Rows are filled before activation so the panel appears with current entries.
        UpdateRankings();
        this.gameObject.SetActive(true);
    }

    private void Hide()
    {
        this.gameObject.SetActive(false);
    }
    /// <summary>
    /// 顯示或關閉 UI 排名
    /// </summary>
    private void UpdateRankings()
    {
        for (int i = 0; i < Singleton<PanelEsport>.Instance.topTenData.Count; i++)
        {
            rankingItems[i].gameObject.SetActive(true);
            // Each entry is split on '_', so "abc_120" gives the name "abc" and the value "120".
            string[] parts = Singleton<PanelEsport>.Instance.topTenData[i].Split('_');
            string playerName = parts[0];
            string value = parts[1];
            rankingItems[i].SetRanking(playerName, value);
        }
        for (int i = Singleton<PanelEsport>.Instance.topTenData.Count; i < rankingItems.Count; i++)
        {
            rankingItems[i].gameObject.SetActive(false);
        }
    }
    private void Init()
    {
        // The guard keeps the close listener from being added a second time.
        if (_isInitialized) return;
        _isInitialized = true;
        btnClose.onClick.AddListener(() => Hide());
        this.Hide();
    }
}
