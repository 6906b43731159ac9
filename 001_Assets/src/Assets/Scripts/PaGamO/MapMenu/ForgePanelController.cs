/*
 * Runs the forge screen. It switches between terrain and prop recipe lists, opens a detail modal
 * when a recipe is picked, and sends the craft request. Awake routes the recipe-chosen event to
 * ModalForge.Initialize and hands CraftItem to ModalForge, so the modal's forge button calls back
 * here. After a successful craft, the level and exp labels are refreshed. The success button then
 * leads to a level-up banner and a queue of recipes whose needLevel equals the new level, one per
 * confirm click. The level label's text is the only record of the previous level.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.CustomPlugins.Async;
using I2.Loc;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

public class ForgePanelController : Singleton<ForgePanelController>
{
    /// <summary>
    /// The enum's ordinal doubles as an index into btnSwitchGroup in SetPointerTag, so Terrain
    /// reads the first button and Prop the second.
    /// </summary>
    private enum ForgeType
    {
        Terrain,
        Prop,
    }

    [SerializeField]
    private GameObject titleGroup;

    [SerializeField]
    private GameObject modalForgeSuccess;

    [SerializeField]
    private GameObject levelUpGroup;

    [SerializeField]
    private GameObject newRecipePanel;

    [SerializeField]
    private Button btnSuccessGroup;

    [SerializeField]
    private Button btnConfirmNewRecipeGroup;

    [SerializeField]
    private Button[] btnSwitchGroup;
    
    [SerializeField]
    private Text level;
    
    [SerializeField]
    private Text levelUpText;
    
    [SerializeField]
    private Text exp;

    [SerializeField]
    private Text itemName;
    
    [SerializeField]
    private Text newOpenedItemName;
    
    [SerializeField]
    private Image levelImage;
    
    [SerializeField] 
    private PropImage successfulItemImg;

    [SerializeField] 
    private PropImage newRecipeItemImg;

    [SerializeField]
    private ForgePanel forgePanel;
    
    [SerializeField]
    private ModalForge modalForge;

    /// <summary>
    /// Handlers cast the EventArgs to RecipeChooseArgs, so raising it with any other args type
    /// throws in OpenForgeDetailModal.
    /// </summary>
    private event EventHandler _onChooseRecipeCompleteHandler;

    /// <summary>
    /// Set by UpdateLevelAndExp after each craft and read by AfterSuccessfulForgeAction to decide
    /// whether the banner and new-recipe sequence run.
    /// </summary>
    private bool _isLevelUp;
    private ForgeType _currentForgeType;

    /// <summary>
    /// Rebuilt on each PrepareLatestUnlockedRecipe call with only the recipes unlocked at exactly
    /// the current level.
    /// </summary>
    private readonly List<Recipe> _newOpenedRecipe = new List<Recipe>();
    /// <summary>
    /// Index of the next recipe card to show; it goes back to 0 only once ShowLatestUnlockedRecipe
    /// runs past the end of the list.
    /// </summary>
    private int _newOpenedRecipeIndex;

    private FadeIn _levelUpGroupFade;

    /// <summary>
    /// The last entry of btnSwitchGroup is the sliding pointer tag whose text and icons
    /// SetPointerTag rewrites; it also gets the SwitchType listener, so clicking it toggles the
    /// type too.
    /// </summary>
    private Button CurrentToggle => btnSwitchGroup[btnSwitchGroup.Length - 1];

    private void Awake()
    {
        // The handler is subscribed before OnEnable runs, because InitializeForgePanel passes the
        // delegate's current value to forgePanel.Init and would pass null otherwise.
        BindButtonEvent();
        _onChooseRecipeCompleteHandler += OpenForgeDetailModal;
        forgePanel.Initialize();      
        modalForge.InitModalForge(CraftItem);
    }

    /// <summary>
    /// On every show, the back button is re-pointed to the previous screen, the type resets to
    /// Terrain and the list is rebuilt for it.
    /// </summary>
    private void OnEnable()
    {
        OnMapBackReceiver();
        Reset();
        InitializeForgePanel();
    }

    private async void Reset()
    {
        _currentForgeType = ForgeType.Terrain;
        SetPointerTag();
        // With the default 0 seconds, the tweens finish at once, so the pointer snaps to the
        // Terrain side.
        await SlideCurrentForgeButton(CurrentToggle.GetComponent<RectTransform>(), true);
    }

    private void OnMapBackReceiver()
    {
        Singleton<MapMenu>.Instance.OnBackReceiverAsync( () => {
            return Singleton<ScenesController>.Instance.BackToPreviousScreenAsync();
        });
    }

    private void OpenForgeDetailModal(object sender, EventArgs parameter)
    {
        var args = (RecipeChooseArgs)parameter;
        modalForge.Initialize(args.recipe);
    }

    /// <summary>
    /// Called by ModalForge with the recipe id and result prop id. On any exception, the error text
    /// is shown as a tip and the forge modal stays open; the loading modal is hidden either way.
    /// UpdateLevelAndExp runs before the success modal appears so that _isLevelUp is set before its
    /// button can be pressed.
    /// </summary>
    private async void CraftItem(int forgeId, int monsterId)
    {
        Singleton<ModalFactory>.Instance.ShowLoadingModal();
        try
        {
            await Singleton<ForgeManager>.Instance.SendForgeRequest(forgeId);
            modalForge.gameObject.SetActive(false);
            UpdateLevelAndExp();
            forgePanel.UpdateItemInformation();
            InitializeSuccessfulPanel(monsterId);
            modalForgeSuccess.SetActive(true);
        }
        catch (Exception e)
        {
            Singleton<ModalFactory>.Instance.ShowTip(e.ToString());
        }
        finally
        {
            Singleton<ModalFactory>.Instance.HideLoadingModal();
        }
    }

    private void BindButtonEvent()
    {
        for (int i = 0; i < btnSwitchGroup.Length; i++)
        {
            btnSwitchGroup[i].onClick.AddListener(SwitchType);
        }
        btnSuccessGroup.GetComponent<Button>().onClick.AddListener(AfterSuccessfulForgeAction);
        btnConfirmNewRecipeGroup.GetComponent<Button>().onClick.AddListener(ShowLatestUnlockedRecipe);
    }

    private void InitializeForgePanel()
    {
        foreach (Image image in titleGroup.GetComponentsInChildren<Image>())
        {
            // Title images are named by language code, and only the one matching the current
            // language stays enabled.
            image.enabled = Singleton<LanguageUtil>.Instance.IsCurrentLanguageCode(image.gameObject.name);
        }
        
        UpdateLevelAndExp();

        // The enum name, such as "Terrain", is the type key handed to the list.
        forgePanel.Init(_onChooseRecipeCompleteHandler, _currentForgeType.ToString());
    }

    // Set Pointer name
    private void SetPointerTag()
    {
        string name = btnSwitchGroup[(int)_currentForgeType].gameObject.name;
        // The chosen button's GameObject name forms the localization key "Forge/" plus that name.
        string btnText = ScriptLocalization.Get("Forge/" + name);
        GameObject currentTag = btnSwitchGroup[btnSwitchGroup.Length - 1].gameObject;
        currentTag.FindChild("Text").GetComponent<Text>().text = btnText;
        // The tag's first child is the Terrain icon and its second the Prop icon, and exactly one
        // is active.
        currentTag.transform.GetChild(0).gameObject.SetActive(_currentForgeType == ForgeType.Terrain);
        currentTag.transform.GetChild(1).gameObject.SetActive(_currentForgeType == ForgeType.Prop);
    }
    
    private async void SwitchType()
    {
        _currentForgeType = _currentForgeType == ForgeType.Terrain ? ForgeType.Prop : ForgeType.Terrain;
        // Terrain sits on the left, so the pointer slides left for Terrain and right for Prop,
        // taking 0.2 seconds.
        bool isLeft = _currentForgeType == ForgeType.Terrain;
        SetPointerTag();
        InitializeForgePanel();
        await SlideCurrentForgeButton(CurrentToggle.GetComponent<RectTransform>(), isLeft, 0.2f);
    }

    private static async UniTask SlideCurrentForgeButton(RectTransform currentButtonRect, bool isLeft, float slideSeconds = 0f)
    {
        // Moving the pivot while holding anchored x at 0 shifts the rect by its own width: pivot 1
        // puts its right edge on the anchor point, pivot 0 its left edge.
        float anchor = isLeft ? 1f : 0f;
        await DOTween.Sequence()
            .Join(currentButtonRect.DOPivotX(anchor, slideSeconds).SetEase(Ease.OutExpo))
            .Join(currentButtonRect.DOAnchorPosX(0f, slideSeconds).SetEase(Ease.OutExpo));
    }

    private async void AfterSuccessfulForgeAction()
    {
        modalForgeSuccess.SetActive(false);
        Singleton<MapMenu>.Instance.ShowBtnBack();

        // Without a level-up, closing the success modal ends the flow.
        if (!_isLevelUp)
        {
            return;
        }

        foreach (Image image in levelUpGroup.GetComponentsInChildren<Image>())
        {
            image.enabled = Singleton<LanguageUtil>.Instance.IsCurrentLanguageCode(image.gameObject.name);
        }

        levelUpText.text = Singleton<ForgeManager>.Instance.level.ToString();
        // The banner is shown by activating levelUpGroup's parent, the same object
        // CloseLevelUpImage deactivates.
        levelUpGroup.transform.parent.gameObject.SetActive(true);

        await UniTask.Delay(TimeSpan.FromSeconds(2));

        await CloseLevelUpImage();   
            
        // Runs only after the banner is faded and hidden, so the banner and the recipe overlay
        // never show together.
        PrepareLatestUnlockedRecipe();
    }

    private void PrepareLatestUnlockedRecipe()
    {
        _newOpenedRecipe.Clear();
        foreach (var recipe in Singleton<ForgeManager>.Instance.GetAllRecipes())
        {
            // Equality, not <=, keeps earlier unlocks out: reaching level 3 lists recipes with
            // needLevel 3 but not those with needLevel 2.
            if (Singleton<ForgeManager>.Instance.level == recipe.needLevel)
            {
                _newOpenedRecipe.Add(recipe);
            }
        }

        if (_newOpenedRecipe.Count <= 0)
        {
            return;
        }
        
        newRecipePanel.transform.parent.gameObject.SetActive(true);
        // Shows the first card; the later ones advance through btnConfirmNewRecipeGroup.
        ShowLatestUnlockedRecipe();
    }

    private async void ShowLatestUnlockedRecipe()
    {
        // With 2 recipes, the first card comes from PrepareLatestUnlockedRecipe (index becomes 1),
        // a click shows the second (index 2), and the next click finds 2 >= Count, hides the
        // overlay and resets the index.
        if (_newOpenedRecipeIndex >= _newOpenedRecipe.Count)
        {
            _newOpenedRecipeIndex = 0;
            newRecipePanel.transform.parent.gameObject.SetActive(false);
            newRecipePanel.SetActive(false);
        }
        else
        {
            // The previous card scales down over 0.2 seconds before the next one's image and name
            // are filled in.
            await CloseLatestUnlockedRecipe();
            
            newRecipeItemImg.SetPropImageData(Singleton<PropsManager>.Instance.GetPropImageData(_newOpenedRecipe[_newOpenedRecipeIndex].resultPropId));
            var monsterObj = Singleton<PropsManager>.Instance.FindPropsById(_newOpenedRecipe[_newOpenedRecipeIndex].resultPropId);
            newOpenedItemName.text = monsterObj.GetTranslatedName();
            newRecipePanel.SetActive(true);
            Singleton<EffectUtil>.Instance.ScaleBounce(newRecipePanel, 0.3f);

            _newOpenedRecipeIndex++;
        }
    }

    private void UpdateLevelAndExp()
    {
        _isLevelUp = Convert.ToInt32(level.text) < Singleton<ForgeManager>.Instance.level;
        
        level.text = Singleton<ForgeManager>.Instance.level.ToString();
        exp.text = Singleton<ForgeManager>.Instance.exp.ToString() + "/" + Singleton<ForgeManager>.Instance.totalExp.ToString();

        // The float cast keeps the integer division from truncating to 0. With exp 30 of totalExp
        // 120 the ratio is 0.25, so the ring's fillAmount is 0.75, the part still to earn.
        float angle = (float) Singleton<ForgeManager>.Instance.exp / Singleton<ForgeManager>.Instance.totalExp;
        angle = 1.0f - angle;
        levelImage.fillAmount = angle;
    }

    private void InitializeSuccessfulPanel(int monsterId)
    {
        var monsterObj = Singleton<PropsManager>.Instance.FindPropsById(monsterId);
        itemName.text = monsterObj.GetTranslatedName();
        successfulItemImg.SetPropImageData(Singleton<PropsManager>.Instance.GetPropImageData(monsterId));
    }

    private async UniTask CloseLatestUnlockedRecipe()
    {
        await Singleton<EffectUtil>.Instance.Scale(newRecipePanel, 0.2f, false);
        newRecipePanel.SetActive(false);
    }

    private async UniTask CloseLevelUpImage()
    {
        // The component is fetched on first use and cached.
        if (!_levelUpGroupFade)
        {
            _levelUpGroupFade = levelUpGroup.GetComponent<FadeIn>();
        }
        _levelUpGroupFade.StartFade(0.5f, false);
        // The 0.6 s wait outlasts the 0.5 s fade, so the banner is hidden only after it is fully
        // transparent.
        await UniTask.Delay(TimeSpan.FromSeconds(0.6f));
        levelUpGroup.transform.parent.gameObject.SetActive(false);
        // Alphas are restored after hiding so the next level-up banner starts opaque.
        _levelUpGroupFade.ResetImageAlpha(1f);
        _levelUpGroupFade.ResetTextAlpha(1f);
    }
}
