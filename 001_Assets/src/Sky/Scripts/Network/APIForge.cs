/// <summary>
/// Builds requests against the crafting recipes path: one lists recipes, and the other crafts a
/// recipe by putting its id into the path.
/// </summary>
public class APIForge
{
    private static string Module
    {
        get
        {
            return $"{ServerDef.Host}/crafting/recipes";
        }
    }

    public static ValderixRequest GetRecipes()
    {
        return new ValderixRequest(Module);
    }

    public static ValderixRequest SendForgeRequest(int recipeId)
    {
        return new ValderixRequest($"{Module}/{recipeId.ToString()}/craft");
    }
}
