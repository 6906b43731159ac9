using System;
using UniRx.Async;
using UnityEngine;

/// <summary>
/// Rings once, a set time after Start; Restart pushes the ring back by the full time again.
/// </summary>
public class Alarm
{
    private readonly float _seconds;
    private readonly Action _onRing;
    private float _ringTime;

    public bool IsStopped { get; private set; } = true;

    public Alarm(float seconds, Action onRing)
    {
        _seconds = seconds;
        _onRing = onRing;
    }

    public void Start()
    {
        Restart();
        if (IsStopped)
        {
            IsStopped = false;
            WaitAndRing();
        }
    }

    public void Restart()
    {
        _ringTime = Time.time + _seconds;
    }

    private async void WaitAndRing()
    {
        while (Time.time < _ringTime)
        {
            await UniTask.Delay(TimeSpan.FromSeconds(_ringTime - Time.time));
        }
        IsStopped = true;
        _onRing();
    }
}
