/*
 * Renders one cell of a horizontal level selector from a SelectorItemData: its label, size and
 * fade for selection, arrow hints, and whether it can be pressed. Clicking the cell raises
 * ItemSelected with the index taken from the data of the last SetItem call.
 * ContentLevelSelectorView listens to that event and forwards it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Views.Contents.Components
{
    public sealed class ContentLevelSelectorItemView : MonoBehaviour
    {
        /// <summary>
        /// Plain data for one cell. Index is what a click reports back, and the flags drive the
        /// styling applied in SetItem.
        /// </summary>
        public class SelectorItemData
        {
            public int Index { get; set; }
            public string LevelName { get; set; }
            public bool IsSelected { get; set; }
            public bool IsInteractable { get; set; }
            public bool IsShowPrev { get; set; }
            public bool IsShowNext { get; set; }
        }

        public class ItemSelectedEvent : UnityEvent<int> { }

        [SerializeField] private Button btnItem;
        [SerializeField] private Image imgBackground;
        [SerializeField] private Image imgPrev;
        [SerializeField] private Image imgNext;
        [SerializeField] private Text txtLevelName;
        [SerializeField] private Sprite spriteNormal;
        [SerializeField] private Sprite spriteDisabled;

        private const float ScaleNormal = 1f;
        private const float ScaleSmall = 0.8f;
        private const float AlphaNormal = 1f;
        private const float AlphaFaded = 0.5f;

        private SelectorItemData ItemData { get; set; }
        public ItemSelectedEvent ItemSelected { get; } = new ItemSelectedEvent();

        public void SetItem(SelectorItemData selectorItemData)
        {
            ItemData = selectorItemData;
            
            SetLevelName(ItemData.LevelName);
            // Interactability is passed here as well, because a disabled cell keeps a full-alpha
            // background even when it is not selected.
            SetIsSelected(ItemData.IsSelected, ItemData.IsInteractable);
            SetArrows(ItemData.IsShowPrev, ItemData.IsShowNext);
            SetIsInteractable(ItemData.IsInteractable);
        }

        private void Awake()
        {
            btnItem.onClick.AddListener(OnItemClicked);
        }

        private void SetLevelName(string levelName)
        {
            txtLevelName.text = levelName;
        }

        private void SetIsSelected(bool isSelected, bool isInteractable)
        {
            // A selected cell is drawn at full size and the others at 0.8 scale.
            transform.GetComponent<RectTransform>().localScale = Vector3.one * (isSelected ? ScaleNormal : ScaleSmall);
            var bgColor = imgBackground.color;
            var textColor = txtLevelName.color;

            // Worked cases: selected gives background 1 and text 1. Unselected but interactable
            // gives background 0.5 and text 0.5. Unselected and disabled gives background 1 and
            // text 0.5, drawn with the disabled sprite set in SetIsInteractable. Only the alpha is
            // changed; each colour's RGB is kept.
            var bgAlpha = isSelected || !isInteractable ? AlphaNormal : AlphaFaded;
            var textAlpha = isSelected ? AlphaNormal : AlphaFaded;
            bgColor.a = bgAlpha;
            textColor.a = textAlpha;

            imgBackground.color = bgColor;
            txtLevelName.color = textColor;
        }

        private void SetArrows(bool isShowPrev, bool isShowNext)
        {
            imgPrev.gameObject.SetActive(isShowPrev);
            imgNext.gameObject.SetActive(isShowNext);
        }

        private void SetIsInteractable(bool isInteractable)
        {
            // A disabled cell gets the disabled sprite and its button stops accepting clicks, so
            // OnItemClicked cannot fire for it.
            imgBackground.sprite = isInteractable ? spriteNormal : spriteDisabled;
            btnItem.interactable = isInteractable;
        }

        private void OnItemClicked()
        {
            ItemSelected.Invoke(ItemData.Index);
        }
    }
}
