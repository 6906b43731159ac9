/*
 * Detail modal for one forge recipe. Initialize fills in the result item's image, name and
 * description, the cost, the player's money, and one slot per material in the recipe. It then
 * greys the forge button if the recipe cannot be crafted. Clicking a material slot shows that
 * material's details. The forge button re-checks level, materials and money in that order. It
 * either calls the action given to InitModalForge with the recipe id and result prop id, or shows
 * the message for the first failing check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class ModalForge : MonoBehaviour
{
    /// <summary>
    /// HTML color strings, parsed with ColorUtility where they are applied.
    /// </summary>
    private const string SufficientMoneyColor = "#eeaf4b";
    private const string UnSufficientColor = "#920000";
    private const string ButtonNormal = "#FFFFFFFF";
    private const string ButtonDisable = "#8B8B8BFF";

    [SerializeField] 
    private PropImage modalImage;
    
    [SerializeField] 
    private PropImage materialImage;

    [SerializeField]
    private Text forgeItemName;
    
    [SerializeField]
    private Text modalDetail;
    
    [SerializeField]
    private Text forgeCost;
    
    [SerializeField]
    private Text userMoney;
    
    [SerializeField]
    private Text materialName;
    
    [SerializeField]
    private Text materialDetail;
    
    [SerializeField]
    private Button btnClose;
    
    [SerializeField]
    private Button btnArrowOpen;

    [SerializeField] 
    private Button btnArrowClose;

    [SerializeField]
    private GameObject materialPanel;

    [SerializeField] 
    private Button btnForge;

    [SerializeField]
    private List<ForgeMaterial> materialList;

    private Recipe _recipe;
    private int _selectedMaterialIndex;

    private Action<int, int> _onCraftItemAction;

    private Button _currentForgeBtn => btnForge;

    private void Start()
    {
        btnClose.onClick.AddListener(() => {
            gameObject.SetActive(false);
            materialPanel.SetActive(false);
            Singleton<MapMenu>.Instance.ShowBtnBack();
        });

        for (int i = 0; i < materialList.Count; i++)
        {
            // A copy of i is captured so each listener keeps its own slot index rather than the
            // loop's final value.
            int btnIndex = i;
            materialList[btnIndex].gameObject.GetComponent<Button>().onClick.AddListener(() => {
                SetMaterialButtonSelected(btnIndex);
            });
        }

        btnArrowOpen.onClick.AddListener(() => {
            materialPanel.SetActive(true);
        });
        
        btnArrowClose.onClick.AddListener( () => {
            materialPanel.SetActive(false);
        });

        // The grey tint does not disable the button, so every click re-runs CheckForgeApproved to
        // decide.
        btnForge.onClick.AddListener( () => {
            
            string information = CheckForgeApproved();
            if (string.IsNullOrEmpty(information))   
            {
                // Needs InitModalForge to have been called first; ForgePanelController does this
                // in its Awake.
                _onCraftItemAction.Invoke(_recipe.id, _recipe.resultPropId);
            }                  
            else
            {
                Singleton<ModalFactory>.Instance.ShowMessage(information);
            }      
        });
    }

    public void InitModalForge(Action<int, int> action)
    {
        _onCraftItemAction = action;
    }

    public void Initialize(Recipe recipeObj)
    {
        _recipe = recipeObj;

        modalImage.SetPropImageData(Singleton<PropsManager>.Instance.GetPropImageData(_recipe.resultPropId));
        forgeCost.text = _recipe.needMoney.ToString();
        userMoney.text = Singleton<UserManager>.Instance.CurrentGc().money.ToString();
        
        // Only a strictly larger cost turns the money text red: cost 100 with 100 money stays
        // gold.
        ColorUtility.TryParseHtmlString(_recipe.needMoney > Singleton<UserManager>.Instance.CurrentGc().money ? UnSufficientColor : SufficientMoneyColor, out Color color);
        userMoney.color = color;

        SetMonsterNameText(forgeItemName, _recipe.resultPropId);
        SetMonsterDescriptionText(modalDetail, _recipe.resultPropId);
        // The map's back button stays hidden while the modal is open, and btnClose shows it again.
        Singleton<MapMenu>.Instance.HideBtnBack();
        gameObject.SetActive(true);

        InitializeMaterialTable();
        CheckForgeCondition();
    }

    private void InitializeMaterialTable()
    {
        // Slot i shows the i-th dictionary entry, where the key is the material id and the value
        // the needed count. Two materials with four slots leaves slots 2 and 3 hidden.
        for (int i = 0; i < materialList.Count; i++)
        {
            if (i < _recipe.materialDic.Count)
            {
                materialList[i].gameObject.SetActive(true);
                materialList[i].InitMaterial(_recipe.materialDic.ElementAt(i).Key, _recipe.materialDic.ElementAt(i).Value);
            }
            else
            {
                materialList[i].gameObject.SetActive(false);
            }
        }
        
        // Each recipe opens with its first material selected.
        SetMaterialButtonSelected(0);
    }

    private static void SetMonsterDescriptionText(Text text, int id)
    {
        var monsterObj = Singleton<PropsManager>.Instance.FindPropsById(id);
        text.text = monsterObj.GetTranslatedDescription();
    }

    private static void SetMonsterNameText(Text text, int id)
    {
        var monsterObj = Singleton<PropsManager>.Instance.FindPropsById(id);
        text.text = monsterObj.GetTranslatedName();
    }

    private void SetMaterialButtonSelected(int btnIndex)
    {
        _selectedMaterialIndex = btnIndex;
        for (int i = 0; i < materialList.Count; i++)
        {
            materialList[i].SetMaterialChooseState(btnIndex == i);
        }

        InitializeMaterialDetail();
    }

    private void InitializeMaterialDetail()
    {
        // The slot index maps back to the same position in materialDic's enumeration order used
        // when the slots were filled.
        int monsterId = _recipe.materialDic.ElementAt(_selectedMaterialIndex).Key;
        materialImage.SetPropImageData(Singleton<PropsManager>.Instance.GetPropImageData(monsterId));
        SetMonsterNameText(materialName, monsterId);
        SetMonsterDescriptionText(materialDetail, monsterId);
    }

    /// <summary>
    /// Runs the same checks in the same order as CheckForgeApproved, but only sets the button tint:
    /// grey on the first failure, white if all pass.
    /// </summary>
    private void CheckForgeCondition()
    {
        ColorUtility.TryParseHtmlString(ButtonDisable, out Color color);
        if (_recipe.needLevel > Singleton<ForgeManager>.Instance.level)
        {
            _currentForgeBtn.image.color = color;
            return;
        }
        
        bool isMaterialEnough = true;
        foreach (KeyValuePair<int, int> material in _recipe.materialDic)
        {
            int count = Singleton<UserManager>.Instance.CurrentGc().GetItemCountInBag(material.Key);
            // A material fails when the bag holds fewer than needed: needing 3 with 2 in the bag
            // fails, while 3 passes.
            if (material.Value > count)
            {
                isMaterialEnough = false;
                break;
            }
        }
        
        if (!isMaterialEnough)
        {
            _currentForgeBtn.image.color = color;
            return;
        }
        
        if (_recipe.needMoney > Singleton<UserManager>.Instance.CurrentGc().money)
        {
            _currentForgeBtn.image.color = color;
            return;
        }
        
        ColorUtility.TryParseHtmlString(ButtonNormal, out color);
        _currentForgeBtn.image.color = color;
    }

    /// <summary>
    /// Returns an empty string when all checks pass, which the click handler treats as approval.
    /// Otherwise it returns the localized message for the first failure, checked as level, then
    /// materials, then money.
    /// </summary>
    private string CheckForgeApproved()
    {
        if (_recipe.needLevel > Singleton<ForgeManager>.Instance.level)
        {
            return ScriptLocalization.Get("Forge/CraftLevelWrong");
        }
        
        bool isMaterialEnough = true;
        foreach (KeyValuePair<int, int> material in _recipe.materialDic)
        {
            int count = Singleton<UserManager>.Instance.CurrentGc().GetItemCountInBag(material.Key);
            if (material.Value > count)
            {
                isMaterialEnough = false;
                break;
            }
        }
        
        if (!isMaterialEnough)
        {
            return ScriptLocalization.Get("Forge/CraftMaterialWrong");
        }
        
        return _recipe.needMoney > Singleton<UserManager>.Instance.CurrentGc().money ? ScriptLocalization.Get("Forge/CraftMoneyWrong") : "";
    }
}
