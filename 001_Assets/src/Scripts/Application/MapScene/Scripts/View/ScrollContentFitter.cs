/*
 * Stacks RectTransform blocks vertically inside the RectTransform it sits on, and stretches that
 * container downward when the stack is taller than the visible height. FitContentBlocks lays out
 * every block and stores the padding, and ReplaceContentBlock reuses that padding to swap one
 * block and shift the blocks below it. The swap then plays an optional animation through
 * EffectUtil. Start must run first, because it caches the container and its height, and both
 * layout methods depend on them.
 */
using UnityEngine;
using System.Collections.Generic;
using UniRx.Async;


public class ScrollContentFitter : MonoBehaviour
{

    public float slideDownDuration = 0.2f;
    public float slideSideDuration = 0.2f;

    public float slideDownDisplacementPercent = 0.03f;

    /// <summary>
    /// Fit Blocks into ScrollView
    /// </summary>
    /// <param name="contentBlocks">List of Blocks</param>
    /// <param name="paddingTopPercent">Padding Size from Top. 20% = 0.2f</param>
    /// <param name="paddingBottomPercent">Padding Size from Bottom. 20% = 0.2f</param>
    public void FitContentBlocks(RectTransform[] contentBlocks, float paddingTopPercent, float paddingBottomPercent)
    {
        // Offsets are zeroed first so the overflow set below is measured from the container's own
        // size and does not build up across calls.
        ResetContentContainer();
        _paddingTop = paddingTopPercent * _contentContainerHeight;
        _paddingBottom = paddingBottomPercent * _contentContainerHeight;

        float currentHeight = _paddingTop;

        foreach (var block in contentBlocks)
        {
            // A block's y is the negated distance from the top to its centre, so each block has to
            // be pushed down by half its height. For example, with a container of 1000, top
            // padding 0.1 (100) and block heights 200 and 300, the centres land at -200 and -450.
            float position = currentHeight + block.rect.height / 2;
            block.anchoredPosition = new Vector2(block.anchoredPosition.x, -position);
            currentHeight += block.rect.height;
        }
        currentHeight += _paddingBottom;
        // Continuing the example with bottom padding 0.1, the total is 700, which fits in 1000, so
        // nothing changes. If the total were 1200, offsetMin.y would become -200, extending the
        // container down by the overflow so that it can scroll.
        float rightOffset = -(currentHeight - _contentContainerHeight);

        if (currentHeight > _contentContainerHeight)
        {
            _contentContainer.offsetMin = new Vector2(_contentContainer.offsetMin.x, rightOffset);
        }
    }

    /// <summary>
    /// Mutates the caller's array in place, so afterwards contentBlocks holds the new block at the
    /// old index. The method is async void, so callers cannot await the animation.
    /// </summary>
    public async void ReplaceContentBlock(RectTransform[] contentBlocks, RectTransform newContentBlock, int oldContentBlockIndex, ReplaceEffect replaceEffect = ReplaceEffect.None)
    {
        if (oldContentBlockIndex >= contentBlocks.Length)
        {
            return;
        }

        RectTransform oldContentBlock = contentBlocks[oldContentBlockIndex];

        // With no block before it, the new block begins at the stored top padding. That padding is
        // zero unless FitContentBlocks has run.
        var currentHeight = _paddingTop;
        if (oldContentBlockIndex - 1 >= 0)
        {
            RectTransform beforeOldContent = contentBlocks[oldContentBlockIndex - 1];
            // Finds the bottom edge of the previous block from its centre: centre -450 with height
            // 300 gives |-450 - 150| = 600.
            currentHeight = Mathf.Abs(beforeOldContent.anchoredPosition.y - (beforeOldContent.rect.height / 2));
        }

        Rect newContentRect = newContentBlock.rect;
        var position = currentHeight + newContentRect.height / 2;
        currentHeight += newContentRect.height;

        newContentBlock.anchoredPosition = new Vector2(newContentBlock.anchoredPosition.x, -position);

        // Only the blocks after the replaced one are moved; those above keep the positions they
        // already have.
        for (int i = oldContentBlockIndex + 1; i < contentBlocks.Length; i++)
        {
            var afterPosition = currentHeight + contentBlocks[i].rect.height / 2;
            contentBlocks[i].anchoredPosition = new Vector2(contentBlocks[i].anchoredPosition.x, -(afterPosition));
            currentHeight += contentBlocks[i].rect.height;
        }
        currentHeight += _paddingBottom;
        // Unlike FitContentBlocks, this also subtracts offsetMax.y and resets the offset to 0 when
        // the content fits, so the container can shrink back.
        float rightOffset = currentHeight > _contentContainerHeight ? -(currentHeight - _contentContainer.offsetMax.y - _contentContainerHeight) : 0;
        _contentContainer.offsetMin = new Vector2(_contentContainer.offsetMin.x, rightOffset);

        // The layout and the array are updated before the animation starts, so the new block
        // already sits in its final place while it animates.
        contentBlocks[oldContentBlockIndex] = newContentBlock;

        await ReplaceContentBlockEffect(oldContentBlock, newContentBlock, replaceEffect);

    }
    /// <summary>
    /// None is the default and means an instant swap with no animation.
    /// </summary>
    public enum ReplaceEffect
    {
        None = -1,
        SlideFromBottom = 0,
        SlideFromLeft = 1,
        SlideFromRight = 2
    }

    private async UniTask ReplaceContentBlockEffect(RectTransform oldContentBlock, RectTransform newContentBlock, ReplaceEffect replaceEffect)
    {
        switch (replaceEffect)
        {
            case ReplaceEffect.SlideFromBottom:
                await ReplaceFromBottom(oldContentBlock, newContentBlock, slideDownDuration, slideDownDisplacementPercent * _contentContainerHeight);
                break;
            case ReplaceEffect.SlideFromLeft:
                await ReplaceFromSide(oldContentBlock, newContentBlock, slideSideDuration, false);
                break;
            case ReplaceEffect.SlideFromRight:
                await ReplaceFromSide(oldContentBlock, newContentBlock, slideSideDuration, true);
                break;
            // Values outside the listed cases match no branch, and then neither block's active
            // state is changed.
            case ReplaceEffect.None:
                newContentBlock.gameObject.SetActive(true);
                oldContentBlock.gameObject.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// Both slides run at the same time and differ only in their final flag. The new block is made
    /// active first so it is visible while it moves in.
    /// </summary>
    private async UniTask ReplaceFromSide(RectTransform oldContentBlock, RectTransform newContentBlock, float duration, bool direction)
    {
        newContentBlock.gameObject.SetActive(true);
        var oldContentOrigPos = oldContentBlock.anchoredPosition;
        await UniTask.WhenAll
        (
            Singleton<EffectUtil>.Instance.Slide(oldContentBlock, _contentContainer, duration, true, direction, false),
            Singleton<EffectUtil>.Instance.Slide(newContentBlock, _contentContainer, duration, true, direction, true)
        );

        oldContentBlock.gameObject.SetActive(false);
        // The old block is returned to its slot position after it slides out, so it can be reused
        // later without the slide offset.
        oldContentBlock.anchoredPosition = oldContentOrigPos;
    }

    /// <summary>
    /// Runs in sequence, unlike the side slide: the old block leaves fully before the new one
    /// appears. The displacement is a share of the container height, for example 0.03 × 1000 = 30.
    /// </summary>
    private async UniTask ReplaceFromBottom(RectTransform oldContentBlock, RectTransform newContentBlock, float duration, float displacement)
    {
        newContentBlock.gameObject.SetActive(false);
        var oldContentOrigPos = oldContentBlock.anchoredPosition;
        await FadeAndSlide(oldContentBlock, duration, displacement, false);
        oldContentBlock.anchoredPosition = oldContentOrigPos;
        // Opacity is restored to 1 before deactivation, so a block that is shown again later does
        // not stay faded out.
        Singleton<EffectUtil>.Instance.SetGameObjectOpacity(oldContentBlock.gameObject, 1f);
        oldContentBlock.gameObject.SetActive(false);
        newContentBlock.gameObject.SetActive(true);
        await FadeAndSlide(newContentBlock, duration, displacement, true);
    }

    private static async UniTask FadeAndSlide(RectTransform contentBlock, float duration, float displacement, bool direction)
    {
        // The fade follows the slide direction, so the same flag drives both the outgoing pass
        // (false) and the incoming pass (true).
        var fade = direction;
        await UniTask.WhenAll
        (
           Singleton<EffectUtil>.Instance.SlideDisplacement(contentBlock, displacement, duration, false, direction, fade),
           Singleton<EffectUtil>.Instance.Fade(contentBlock.gameObject, duration, direction)
        );
    }

    private void ResetContentContainer()
    {
        _contentContainer.offsetMin = Vector2.zero;
        _contentContainer.offsetMax = Vector2.zero; 
    }


    /// <summary>
    /// Cached by Start and not refreshed afterwards, so resizing the container later will not
    /// change the height used for layout.
    /// </summary>
    private RectTransform _contentContainer;
    private float _contentContainerHeight;
    /// <summary>
    /// Set by FitContentBlocks and read by ReplaceContentBlock, so both calls use the same padding.
    /// </summary>
    private float _paddingTop;
    private float _paddingBottom;
    private void Start()
    {
        _contentContainer = gameObject.GetComponent<RectTransform>();
        _contentContainerHeight = _contentContainer.rect.height;
        _paddingTop = 0;
        _paddingBottom = 0;
    }
}
