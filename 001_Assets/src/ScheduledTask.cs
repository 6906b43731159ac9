/*
 * Runs a delegate repeatedly every Interval seconds in an async loop. StartTask begins the loop
 * once, StopTask makes it exit at its next wake-up, and KillTask makes its next pass throw.
 */
using System;
using UniRx.Async;

public class ScheduledTask
{
    public delegate     UniTask ExecuteTask();

    public const int ThirtySeconds    = 30;
    public const int Minute           = 60;
    public const int ThreeMinutes     = 180;
    public const int FiveMinutes      = 300;
    public const int TenMinutes       = 600;
    public const int FifteenMinutes   = 900;
    public const int HalfHourMinutes  = 1800;
    
    public string Name { get; set; } = "";
    
    private bool _isOn = false;
    private bool _isStarted = false;
    private bool _isKilled = false;

    public ExecuteTask task;
    /// <summary>
    /// In seconds, like the constants above; e.g. FifteenMinutes is 900.
    /// </summary>
    public int Interval = 60;

    public ScheduledTask()
    {
    }

    public ScheduledTask(ExecuteTask task, int interval = Minute, string name = "")
    {
        SetExecuteTask(task);
        SetInterval(interval);
        Name = name;
    }

    public void SetInterval(int interval)
    {
        Interval = interval;
    }

    public void SetExecuteTask(ExecuteTask aTask)
    {
        task = aTask;
    }

    public async void StartTask()
    {
        _isOn = true;
        // If the loop is already running, this only re-enables it, so a Stop then Start within one
        // delay keeps a single loop.
        if (_isStarted) { return; }

        _isStarted = true;
        await RefreshPeriodically();
    }

    public void StopTask()
    {
        _isOn = false;
    }

    public void KillTask()
    {
        _isKilled = true;
    }

    private async UniTask RefreshPeriodically()
    {
        while(true)
        {
            if (_isKilled)
            {
                OnScheduledTaskKilled();
            }
            
            // The wait comes first, so the first run happens one interval after StartTask, and a
            // stop is noticed only when the wait ends.
            await UniTask.Delay(TimeSpan.FromSeconds(Interval));
            
            if (!_isOn)
            {
                _isStarted = false;
                return;
            }
            await task();
        }
    }
    
    private void OnScheduledTaskKilled()
    {
        throw new Exception(Name == "" ? $"Scheduled task is killed" : $"Scheduled task {Name} is killed");
    }
}
