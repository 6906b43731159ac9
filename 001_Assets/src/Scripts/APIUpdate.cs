/*
 * Builds the two requests used for update checks: an iTunes lookup by app code and a fetch of the
 * server's app config.
 */
using BestHTTP;

public class APIUpdate
{
    public static ValderixRequest GetItunesVersion(string code)
    {
        return new ValderixRequest(string.Format("{0}lookup?id={1}" , ServerDef.ITunesHost, code), null, false, 10f, 3, HTTPMethods.Post, true);
    }

    public static ValderixRequest GetAppConfig()
    {
        return new ValderixRequest(ServerDef.Host + "/api/app_config", needToken: false, httpMethod: HTTPMethods.Get);
    }
}
