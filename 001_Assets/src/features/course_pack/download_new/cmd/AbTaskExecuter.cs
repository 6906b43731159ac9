/*
 * Runs a bundle download through AbDownloadManager at most once for each first-entry name, and
 * makes concurrent callers wait for a run already in progress. Names of successful runs are kept
 * until ClearTaskRecord, and the run flags are reset after every check.
 */
using System.Collections.Generic;
using UniRx.Async;

public class AbTaskExecuter : Singleton<AbTaskExecuter>
{
   private List<string> _successTask = new List<string>();
   private bool _isAllTaskSuccess;
   private bool _isStartRunTask;
   
   public async UniTask CheckBackgroundTaskStatus(List<string> downloadTask)
   {
      // Polls once a second while a run is active and not yet successful. If that run fails,
      // _isStartRunTask drops, and each waiter leaves the loop and tries the run itself.
      while (!_isAllTaskSuccess && _isStartRunTask)
      {
         await UniTask.Delay(1000);
      }

      // downloadTask must be non-empty, because its first entry, lowercased, identifies the run.
      if (!_isStartRunTask && !_successTask.Contains(downloadTask[0].ToLower()))
      {
         await RunBackgroundEvent(downloadTask);
      }
      ResetStatus();
   }

   public void ClearTaskRecord()
   {
      _successTask.Clear();
   }
   
   private async UniTask RunBackgroundEvent(List<string> downloadTask)
   {
      _isStartRunTask = true;
      try
      {
         await AbDownloadManager.Instance.ExecuteAbDownload(TransformDownloadTask(downloadTask));
      }
      catch
      {
         _isStartRunTask = false;
         throw;
      }
      _isAllTaskSuccess = true;
      // TransformDownloadTask lowercased the caller's list in place, so this entry matches the
      // lowercase lookup in CheckBackgroundTaskStatus.
      _successTask.Add(downloadTask[0]);
   }

   private List<string> TransformDownloadTask(List<string> downloadTask)
   {
      for (int i = 0; i < downloadTask.Count; i++)
      {
         downloadTask[i] = downloadTask[i].ToLower();
      }
      return downloadTask;
   }

   private void ResetStatus()
   {
      _isAllTaskSuccess = false;
      _isStartRunTask = false;
   }
}
