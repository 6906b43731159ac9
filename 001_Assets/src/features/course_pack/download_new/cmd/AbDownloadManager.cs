using System.Collections.Generic;
using UniRx.Async;

/// <summary>
/// Downloads the asset bundles of a scene. No asset bundles ship here (all assets are built in), so there is nothing to fetch.
/// </summary>
public class AbDownloadManager : Singleton<AbDownloadManager>
{
   public async UniTask ExecuteAbDownload(List<string> bundleNames)
   {
   }
}
