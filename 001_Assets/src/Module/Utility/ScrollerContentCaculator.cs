/*
 * Lays out its object's direct children as a vertical stack and sizes its own RectTransform to fit
 * them. InitializeScrollerContentRect runs three steps in order: it collects the children and
 * gives any without a ContentSizeFitter one with the given vertical fit, sets its own bottom
 * offset from the summed heights, then places each child's top at the running total. Text mode
 * measures children by Text.preferredHeight, while Image mode uses each child's offsetMin.y as it
 * stands. MoveToTop resets the local position to the origin.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScrollerContentCaculator : MonoBehaviour
{
    public void MoveToTop()
    {
        this.gameObject.transform.localPosition = new Vector3(0, 0, 0);
    }

    public void InitializeScrollerContentRect(ContentSizeFitter.FitMode verticalFit, ContentType type = ContentType.Text)
    {
        InitObject(verticalFit);
        SetContentParentSize(type);
        SetContentChildPos(type);
    }

    public enum ContentType
    {
        Text,
        Image
    }

    private readonly List<GameObject> _scrollerChild = new List<GameObject>();

    private void InitObject(ContentSizeFitter.FitMode verticalFit)
    {
        // The list is rebuilt on each call, so children removed since the last call are dropped.
        _scrollerChild.Clear();
        _scrollerChild.AddRange(gameObject.GetAllChild());

        foreach (GameObject childObj in _scrollerChild)
        {
            if (childObj.GetComponent<ContentSizeFitter>() == null)
            {
                childObj.AddComponent<ContentSizeFitter>().verticalFit = verticalFit;
            }
        }
    }

    private void SetContentParentSize(ContentType contentObjType)
    {
        float calcSize = 0;

        for (int i = 0; i < _scrollerChild.Count; i++)
        {
            if (contentObjType == ContentType.Text)
            {
                calcSize += _scrollerChild[i].GetComponent<Text>().preferredHeight;
            }
            else // Image
            {
                calcSize += _scrollerChild[i].GetComponent<RectTransform>().offsetMin.y;
            }
        }

        if (contentObjType == ContentType.Text)
        {
            // Text heights are positive, so the sum is negated: children of 30 and 50 give an
            // offsetMin.y of -80 against an offsetMax.y of 0.
            calcSize *= -1;
        }

        RectTransform rect = gameObject.GetComponent<RectTransform>();
        rect.offsetMin = new Vector2(gameObject.GetComponent<RectTransform>().offsetMin.x, calcSize);
        rect.offsetMax = new Vector2(gameObject.GetComponent<RectTransform>().offsetMax.x, 0);
    }

    private void SetContentChildPos(ContentType contentObjType)
    {
        float calcSize = 0;

        for (int i = 0; i < _scrollerChild.Count; i++)
        {
            // A positive running total is flipped so each child's top offset stays at or below
            // zero.
            if (calcSize > 0)
            {
                calcSize *= -1;
            }

            RectTransform rect = _scrollerChild[i].GetComponent<RectTransform>();
            rect.offsetMax = new Vector2(gameObject.GetComponent<RectTransform>().offsetMax.x, calcSize);

            if (contentObjType == ContentType.Text)
            {
                // With text heights 30 and 50, the first child's top sits at 0 and the second's at
                // -30.
                calcSize += _scrollerChild[i].GetComponent<Text>().preferredHeight * -1;
            }
            else
            {
                calcSize += rect.offsetMin.y;
            }
        }
    }
}
