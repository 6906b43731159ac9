/*
 * A slide-down panel listing the user's class groups. SetClasses stores the groups. When the panel
 * is about to slide in, the scroll list is filled with one ClassItem per group, leftover items are
 * closed, and the view scrolls to the top. Init runs once, from Awake or from an outside call, and
 * wires the back button to toggle the panel.
 */
using System.Collections.Generic;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

public class ClassesPanel : SlideDownPanel
{
    public ScrollerContentCaculator panel;
    public ScrollPanelController scrollPanelController;
    bool _isInit;
    ScrollPanelController.InitItemDetailEvent _callback;
    List<Group> _groups;

    void Awake()
    {
        Init();
        // The callback is assigned after Init, and it must be set before the first slide-in fills
        // the list.
        _callback = OnGroupAdded;
    }

    void AddListeners()
    {
        if (btnBack != null)
            btnBack.onClick.AddListener(TogglePanel);
    }

    public void SetClasses(List<Group> groups)
    {
        _groups = groups;
    }

    static void OnGroupAdded(GameObject go, object data)
    {
        var grp = data as Group;
        var classInfo = go.GetComponent<ClassItem>();
        classInfo.SetClassGroup(grp);
    }

    public void Init()
    {
        // The _isInit guard keeps the base init and the back listener from running twice when Init
        // is called from outside as well as from Awake.
        if (_isInit)
            return;

        init();
        AddListeners();

        _isInit = true;
    }

    void PanelInit()
    {
        // When no groups have been set, the list is left exactly as it was.
        if (_groups == null)
            return;
        for (var i = 0; i < _groups.Count; ++i)
            scrollPanelController.InitScrollPanelItem(i, _groups[i], _callback);
        scrollPanelController.CloseSurplusItem();
    }

    protected override async UniTask BeforePanelSlidedIn()
    {
        // The list is rebuilt on every slide-in, so groups set while the panel was hidden show up
        // the next time it opens.
        PanelInit();

        panel.MoveToTop();
    }

    protected override void OnPanelSlidedOut()
    {
    }
}
