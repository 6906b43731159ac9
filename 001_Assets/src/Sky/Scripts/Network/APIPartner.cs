/*
 * Builds requests for dialogues and partner pets: fetching dialogues by type and optional number,
 * listing pets, choosing one by key, and cancelling the current pet's action. The dialogue and pet
 * list fetches use GET with 20 and 4, while selecting and cancelling use the shorter constructor
 * forms.
 */
using System.Collections.Generic;
using BestHTTP;

public class APIPartner
{
    private static string ModuleDialogue
    {
        get
        {
            return $"{ServerDef.Host}/api/v1/dialogues";
        }
    }

    private static string ModulePet
    {
        get
        {
            return $"{ServerDef.Host}/gc/pets";
        }
    }

    private static string ModuleGc
    {
        get
        {
            return $"{ServerDef.Host}/gc";
        }
    }

    public static ValderixRequest Dialogues(string dialogueType, string dialogueNumber = null)
    {
        // A null or empty dialogueNumber drops the last segment, so ("intro", null) gives
        // .../dialogues/intro.
        var module = string.IsNullOrEmpty(dialogueNumber) ?
            $"{ModuleDialogue}/{dialogueType}" :
            $"{ModuleDialogue}/{dialogueType}/{dialogueNumber}";
        return new ValderixRequest(module, null, true, 20, 4, HTTPMethods.Get);
    }

    public static ValderixRequest GetPartners()
    {
        return new ValderixRequest(ModulePet, null, true, 20, 4, HTTPMethods.Get);
    }

    public static ValderixRequest SelectPartner(string partnerKey)
    {
        var module = $"{ModuleGc}/pets";
        var data = new Dictionary<string, object>
        {
            { "key", partnerKey }
        };
        return new ValderixRequest(module, data);
    }

    public static ValderixRequest CancelPlaying()
    {
        var module = $"{ModuleGc}/current_pet/cancel_action";
        return new ValderixRequest(module);
    }
}
