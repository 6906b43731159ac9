/*
 * Caches server data for the session in one singleton: the publisher catalog, the sections in
 * progress, the owned-content keys and the IDs of sections known to lack questions. RefreshAll
 * clears the question-less IDs and runs the three fetches at once, each parsing into its own
 * collection. Publishers are parsed only while the list is empty, so they load once. In-progress
 * sections and owned keys are replaced on every refresh, and the in-progress refresh also raises
 * DoingStatusChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using UniRx.Async;
using UnityEngine;

public class PublisherDataManager : Singleton<PublisherDataManager>
{
    public delegate void OnDoingStatusChanged();
    /// <summary>
    /// Static, so handlers stay attached regardless of the instance and fire after every
    /// in-progress refresh, even when nothing changed.
    /// </summary>
    public static event OnDoingStatusChanged DoingStatusChanged;
    
    #region 場景打開的時候需要更新的資訊

    // 起始session的時候所有出版商的所有section皆會取得, 直到過期
    private readonly List<Publisher> _publishers = new List<Publisher>();
    /// <summary>
    /// Not readonly because sorting swaps in a new list; a reference taken earlier from
    /// GetDoingSections gets the refreshed items in server order instead.
    /// </summary>
    private List<Section> _doingSections = new List<Section>();
    private readonly List<int> _noQuestionSectionIDs = new List<int>();

    // 玩家所有 own 的內容
    private readonly Dictionary<string, bool> _ownBookContents = new Dictionary<string, bool>();

    #endregion

    public bool HasData()
    {
        return _publishers.Count > 0;
    }

    public List<Publisher> AllPublishers()
    {
        return _publishers;
    }
    
    public List<Section> GetDoingSections()
    {
        return _doingSections;
    }

    public bool HasQuestionInSection(int sectionId)
    {
        // Any ID not recorded counts as having questions, including before any volume has been
        // checked.
        return !_noQuestionSectionIDs.Contains(sectionId);
    }

    public bool IsOwnedContent(string ownKey)
    {
        // Only key presence matters; every stored value is true.
        return _ownBookContents.ContainsKey(ownKey);
    }

    public async UniTask RefreshAll()
    {
        _noQuestionSectionIDs.Clear();

        await UniTask.WhenAll(
            RefreshDoingSections(),
            RefreshPublishers(),
            RefreshOwnBookContents()
        );
    }

    // 取得正在進行的回答題目的章節
    public async UniTask RefreshDoingSections()
    {
        var request = APIContents.DoingSections();
        var responseData = await Singleton<RequestManager>.Instance.DoQueryAsync(request, HTTPMethods.Post);
        ParseDoingSections(responseData.GetListJsonData());
    }

    public async UniTask UpdateDoingSections(List<int> doingSectionIDs)
    {
        var request = APIContents.UpdateDoingSection(doingSectionIDs);
        // The local list is not touched; RefreshDoingSections is needed to see the change here.
        await Singleton<RequestManager>.Instance.DoQueryAsync(request, HTTPMethods.Post);
    }

    public async UniTask RefreshSectionWithoutQuestion(BookVolume bookVolume)
    {
        var responseData = await Singleton<RequestManager>.Instance.DoQueryAsync(
            APIContents.GetSectionsByBookVolume(new List<BookVolume> { bookVolume }), HTTPMethods.Post);
        
        try
        {
            // Expects element 1 of the response to be a list of IDs; a different shape throws, is
            // logged, and IDs added before the failure are kept. IDs from several volumes
            // accumulate until RefreshAll clears them.
            foreach (var sectionId in (List<object>)responseData.GetListJsonData()[1])
            {
                _noQuestionSectionIDs.Add(Convert.ToInt32(sectionId));
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Cannot Get Without-Section IDs: " + e.Message);
        }
    }

    // 取得所有公開的出版商及裡面每冊的每一章節
    private async UniTask RefreshPublishers()
    {
        var request = APIContents.Publishers();
        var responseData = await Singleton<RequestManager>.Instance.DoQueryAsync(request, HTTPMethods.Post);
        ParsePublishers(responseData.GetListJsonData());
    }

    // 取得所有玩家 own 的內容
    private async UniTask RefreshOwnBookContents()
    {
        var request = APIContents.OwnBookContents();
        var responseData = await Singleton<RequestManager>.Instance.DoQueryAsync(request, HTTPMethods.Post);
        ParseOwnBookContents(responseData.GetListJsonData());
    }

    private void ParseDoingSections(IEnumerable<object> sectionsData)
    {
        _doingSections.Clear();

        // Each element must be a dictionary with id, name, number and source keys, or the
        // exception leaves this method.
        foreach (Dictionary<string, object> sectionData in sectionsData)
        {
            var section = new Section
            {
                id = Convert.ToInt32(sectionData["id"]),
                name = sectionData["name"].ToString(),
                number = Convert.ToInt32(sectionData["number"]),
                source = sectionData["source"].ToString()
            };
            
            _doingSections.Add(section);
        }

        _doingSections = _doingSections.OrderBy(s => s.number).ToList();
        
        PreferenceManager.HasDoingQset = _doingSections.Count > 0;
        
        EmitDoingStatusChanged();
    }

    private void ParsePublishers(IEnumerable<object> publishersData)
    {
        if (_publishers.Count > 0) return;

        _publishers.Clear();

        foreach (Dictionary<string, object> publisherData in publishersData)
        {
            _publishers.Add(Publisher.ParsePublisher(publisherData));
        }
    }

    private void ParseOwnBookContents(IEnumerable<object> ownBookContentsData)
    {
        _ownBookContents.Clear();

        foreach (var ownKeyObject in ownBookContentsData)
        {
            _ownBookContents.Add(ownKeyObject.ToString(), true);
        }
    }

    private static void EmitDoingStatusChanged()
    {
        DoingStatusChanged?.Invoke();
    }
}
