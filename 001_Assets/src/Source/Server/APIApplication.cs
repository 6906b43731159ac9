/*
 * Builds the request for the server's translations of one locale.
 */
using System.Collections.Generic;

public static class APIApplication
{
    private static string Module
    {
        get
        {
            return $"{ServerDef.Host}/api/application";
        }
    }

    public static ValderixRequest RefreshServerTranslationData(string locale)
    {
        var data = new Dictionary<string, object>
        {
            {"locale", locale}
        };
        // Sent without a token, with a 20 second timeout, 4 retries, POST and gzip accepted.
        return new ValderixRequest($"{Module}/translations", data, false, 20, 4, BestHTTP.HTTPMethods.Post, true);
    }
}
