/*
 * One recipe slot on a forge page. It shows the result prop's image and greys out the slot,
 * labeling it with the needed level, when the forge level is below that level. On click it raises
 * the choose handler with this slot's game object and a RecipeChooseArgs carrying the recipe.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ForgeItemFrame : MonoBehaviour
{
    public PropImage propImage;
    public Button btnItem;
    public Text level;              // need level
    public Image disableImage;      // disable when level < need level

    private Recipe _recipe;
    private RecipeChooseArgs _recipeArgs = new RecipeChooseArgs();
    private EventHandler _onChooseRecipeHandler;

    public void SetItem(object item, EventHandler onChooseRecipeHandler)
    {
        // The handler is stored and the click listener added only on the first SetItem; later
        // calls swap the recipe inside the shared _recipeArgs, which the existing listener reads.
        if (_onChooseRecipeHandler == null)
        {
            _onChooseRecipeHandler = onChooseRecipeHandler;
            btnItem.onClick.AddListener(() =>
            {
                _onChooseRecipeHandler(gameObject, _recipeArgs);
            });
        }

        _recipe = (Recipe)item;
        _recipeArgs.recipe = _recipe;
        propImage.SetPropImageData(Singleton<PropsManager>.Instance.GetPropImageData(_recipe.resultPropId));
        disableImage.enabled = Singleton<ForgeManager>.Instance.level < _recipe.needLevel;
        // e.g. forge level 2 and needed level 5 show "LV 5"; at level 5 or above the text is
        // empty.
        level.text = Singleton<ForgeManager>.Instance.level < _recipe.needLevel ? "LV " + _recipe.needLevel : "";
        gameObject.SetActive(true);
    }

    public void SetClose()
    {
        gameObject.SetActive(false);
    }

}
