/*
 * Mirrors the forge data: crafting level and experience, plus the list of recipes.
 * RefreshForgeData fetches recipes and crafting info and rebuilds the list. SendForgeRequest posts
 * one forge by id, then updates crafting info and the current game character's money and bag
 * counts from the response.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using UniRx.Async;

using System.Linq;

public class ForgeManager : Singleton<ForgeManager>
{
    //forgeData
    public int level;
    public int exp;
    /// <summary>
    /// Filled from the response's next_exp value.
    /// </summary>
    public int totalExp;
    List<Recipe> recipesList = new List<Recipe>();
    
    public async UniTask RefreshForgeData()
    {
        var request = APIForge.GetRecipes();
        var response = await RequestManager.Instance.DoQueryAsync(request, HTTPMethods.Get);

        var data = response.GetJsonData();
        ProcessForgeData(data);

    }
    
    public async UniTask SendForgeRequest(int forgeId)
    {
        var request = APIForge.SendForgeRequest(forgeId);
        
        
        var response = await RequestManager.Instance.DoQueryAsync(request, HTTPMethods.Post);
        var data = response.GetJsonData();
        
        UpdateCraftingInformation(data["gc_crafting_info"] as Dictionary<string,dynamic>);
        UpdateGcData(data);
    }
    
    public List<Recipe> GetAllRecipes()
    {
        return recipesList;
    }

    public List<Monster> GetAllRecipeMonsters()
    {
        // One entry per recipe, in list order, looked up by result prop id.
        return recipesList.Select(recipe => PropsManager.Instance.FindPropsById(recipe.resultPropId)).ToList();
    }

    void ProcessForgeData(Dictionary<string, dynamic> data)
    {
        UpdateCraftingInformation(data["gc_crafting_info"] as Dictionary<string, dynamic>);
        // The list is cleared and rebuilt in place, so callers holding the list from GetAllRecipes
        // see it change.
        recipesList.Clear();

        foreach (Dictionary<string, dynamic> recipe in (List<dynamic>)data["recipes"])
        {
            int needMoney = Convert.ToInt32(recipe["need_money"]);
            int needLevel = Convert.ToInt32(recipe["need_level"]);
            
            List<dynamic> materialsList = (List<dynamic>)recipe["materials"];
            // Maps each material's prop_id to the required number; a recipe listing the same prop
            // twice makes Dictionary.Add throw.
            Dictionary<int, int> propsList = new Dictionary<int, int>();
            
            foreach (Dictionary<string, dynamic> material in materialsList)
            {
                propsList.Add(Convert.ToInt32(material["prop_id"]), Convert.ToInt32(material["number"]));
            }

            Recipe recipeInstance = new Recipe(needMoney, needLevel, propsList, Convert.ToInt32(recipe["id"]),
                Convert.ToInt32(recipe["result_prop_id"]));
            
            recipesList.Add(recipeInstance);
        }
    }

    void UpdateCraftingInformation(Dictionary<string, dynamic> data)
    {
        level = Convert.ToInt32(data["level"]);
        exp = Convert.ToInt32(data["exp"]);
        totalExp = Convert.ToInt32(data["next_exp"]);
    }

    static void UpdateGcData(Dictionary<string, dynamic> responseData)
    {
        // money_info is a list whose first element is the new money value. Each props entry is a
        // list with the prop id at index 0 and the bag count at index 2.
        List<dynamic> money = responseData["money_info"];
        List<dynamic> propDetails = responseData["props"];
        
        UserManager.Instance.CurrentGc().money = Convert.ToInt32(money[0]);

        foreach (List<dynamic> propsDetail in propDetails)
        {
            var bi = UserManager.Instance.CurrentGc().backpackItems.FirstOrDefault(b => b.monsterId == Convert.ToInt32(propsDetail[0]));
            // Props not already in the bag are ignored rather than added.
            if (bi != null) bi.countInBag = Convert.ToInt32(propsDetail[2]);
        }
    }
    
    
    
}
