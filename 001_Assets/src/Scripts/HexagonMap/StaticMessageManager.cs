/*
 * Holds the static messages shown on the map panel, refreshes that panel whenever they are
 * replaced, and on Awake registers an observer for map refresh events.
 */
using System.Collections.Generic;
using UnityEngine;

public class StaticMessageManager : Singleton<StaticMessageManager>
{
    public List<string> StaticMessages { get; private set; } = new List<string>();

    public bool HasMessages => StaticMessages.Count > 0;

    private void Awake()
    {
        GameEventManager.Instance.RegisterObserver(GameEvent.MapRefresh, new MapRefreshObserverStaticMessage(this));
    }
    
    /// <summary>
    /// The list is cleared first, and a non-empty input then replaces it by reference, so a later
    /// call's Clear also empties the list passed in earlier.
    /// </summary>
    public void SetStaticMessages(StaticMessagesAttr staticMessagesAttr)
    {
        StaticMessages.Clear();

        if(staticMessagesAttr.StaticMessages.Count > 0)
            StaticMessages=staticMessagesAttr.StaticMessages;
        
        Singleton<MapMenu>.Instance.UpdateStaticMessagePanel();
    }
}
