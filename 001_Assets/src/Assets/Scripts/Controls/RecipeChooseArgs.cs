/*
 * Event data carrying the recipe chosen in a forge slot.
 */
using System;

public class RecipeChooseArgs : EventArgs
{
    public Recipe recipe { get; set; }
}
