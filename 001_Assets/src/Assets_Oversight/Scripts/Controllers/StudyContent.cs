/*
 * Base for every node in the content tree: it holds the parent link, the child list, a refresh
 * flag that starts true, and an ownership check keyed by each subclass's OwnContentKey.
 */
using System.Collections.Generic;
using UniRx.Async;
using System.Linq;

public abstract class Content 
{
    protected Content parent;
    protected abstract string OwnContentKey { get; }
    protected List<Content> children = new List<Content>();
    protected bool isNeedRefresh = true;

    protected Content(Content parent)
    {
        this.parent = parent;
    }

    public bool NeedRefresh
    {
        get { return isNeedRefresh; }
    }

    public virtual async UniTask RefreshChildren()
    {        
        isNeedRefresh = false;
    }

    public void SetNeedRefresh()
    {
        isNeedRefresh = true;
    }

    /// <summary>
    /// Without a parent, only the node's own key decides. With a parent, an owned node is owned; an
    /// unowned node counts as owned only when no child of its parent has an owned key.
    /// </summary>
    public bool IsOwned()
    {
        bool selfIsOwn = Singleton<PublisherDataManager>.Instance.IsOwnedContent(OwnContentKey);
        if (parent == null) //Self must be Publisher in this case
        {
            return selfIsOwn;
        }

        if (selfIsOwn)
            return true;

        bool parentIsOwn = false;
        parentIsOwn |= parent.children.Any(c => Singleton<PublisherDataManager>.Instance.IsOwnedContent(c.OwnContentKey));

        return !parentIsOwn || selfIsOwn;
    }
}
