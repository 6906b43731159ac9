/*
 * Runs the add-friend tab, which switches between a list of pending friend requests and a list of
 * search results. Initialize must run first to set up both list views and wire the row callbacks
 * and the search button. RefreshData then fills the count labels and rebuilds the request list
 * from FriendsManager. A single search button does both jobs: one click searches and shows the
 * results, and the next click clears the field and returns to the requests. _isRequest tracks
 * which of the two happens next.
 */
using System;
using System.Collections.Generic;
using Valderix;
using AnalyticsEvents = Valderix.AnalyticsEvents;
using TMPro;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

public class PanelTabAddFriend : MonoBehaviour
{
    public Button btnSwitch;
    public Button btnSearch;

    public Text txtFriendsLimit;
    public Text txtFriendsCount;

    public InputField ifSearch;
    public Sprite spriteClear;
    public Sprite spriteSearch;

    public GameObject searchPanel;
    public GameObject requestPanel;

    public ListViewLayout listSearches;
    public ListViewLayout listRequests;

    // False = Search | true == Request
    private bool _isRequest = true;

    public void Initialize()
    {
        listRequests.InitProperties();
        listSearches.InitProperties();
        AddListeners();
    }

    public void RefreshData()
    {
        txtFriendsCount.text = Singleton<FriendsManager>.Instance.Friends().Count.ToString();
        txtFriendsLimit.text = Singleton<FriendsManager>.Instance.MaxFriendCount().ToString();

        SetRequests();
    }

    public void SetSwitchListener(UnityEngine.Events.UnityAction action)
    {
        btnSwitch.onClick.RemoveAllListeners();
        btnSwitch.onClick.AddListener(action);
    }

    /// <summary>
    /// Fetches matches for the trimmed field text. The button shows the clear sprite whether the
    /// search succeeds or fails. The finally block hides the loading modal that OnSearchClicked
    /// opened.
    /// </summary>
    private async UniTask Search()
    {
        try
        {
            var friends = await Singleton<FriendsManager>.Instance.Search(ifSearch.text.Trim());
            SetSearches(friends);
            btnSearch.image.sprite = spriteClear;
        }
        catch (Exception exc)
        {
            btnSearch.image.sprite = spriteClear;
            UnityEngine.Debug.LogError(exc.Message);
        }
        finally
        {
            Singleton<ModalFactory>.Instance.HideLoadingModal();
        }
    }

    private void AddListeners()
    {
        listRequests.SetOnAddedEvent(OnRequestAdded);
        listSearches.SetOnAddedEvent(OnSearchAdded);

        btnSearch.onClick.RemoveAllListeners();
        btnSearch.onClick.AddListener(OnSearchClicked);
    }

    /// <summary>
    /// Each request row's FriendsFrame is initialized with the "Request" tag; if data is not a
    /// Friend, the `as` cast passes null.
    /// </summary>
    private static void OnRequestAdded(GameObject go, object data, int order)
    {
        var friend = data as Friend;
        go.GetComponent<FriendsFrame>().Initialize(friend, "Request");
    }

    private static void OnSearchAdded(GameObject go, object data, int order)
    {
        var friend = data as Friend;
        go.GetComponent<FriendsFrame>().Initialize(friend, "Search");
    }

    private void SetRequests()
    {
        listRequests.ClearList();

        foreach (var friend in Singleton<FriendsManager>.Instance.FriendRequests())
        {
            listRequests.AddToList("Prefabs/PanelFriends/FriendsFrame", friend);
        }
    }

    private void SetSearches(List<Friend> friends)
    {
        listSearches.ClearList();

        foreach (var friend in friends)
        {
            listSearches.AddToList("Prefabs/PanelFriends/FriendsFrame", friend);
        }
    }

    /// <summary>
    /// SwitchFriendListPanel reads _isRequest before it flips. A click in request mode therefore
    /// shows the search panel, and a click in search mode shows the request panel again.
    /// </summary>
    private async void OnSearchClicked()
    {
        Singleton<ModalFactory>.Instance.ShowLoadingModal();

        SwitchFriendListPanel();

        if (_isRequest)
        {
            Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.FriendEvents.ClickSearchFriend());
            await Search();

            // The field stays locked while results are shown, so the query can't change until
            // clear is clicked; the flag flips even when the search failed.
            ifSearch.readOnly = true;
            _isRequest = !_isRequest;
        }
        else
        {
            btnSearch.image.sprite = spriteSearch;

            ifSearch.text = "";
            ifSearch.readOnly = false;
            _isRequest = !_isRequest;

            // This branch awaits nothing, so it closes the loading modal itself instead of leaving
            // that to Search.
            Singleton<ModalFactory>.Instance.HideLoadingModal();
        }

    }

    private void SwitchFriendListPanel()
    {
        searchPanel.SetActive(_isRequest);
        requestPanel.SetActive(!_isRequest);
    }

}
