/*
 * Turns the map camera around the point under a rotate gesture. Each raw delta is wrapped into
 * [-180, 180) and averaged with up to two earlier deltas. It is then limited so Direction stays
 * between minRotateDelta and maxRotateDelta, and scaled by rotateFactor. When the gesture ends,
 * the history is cleared and RotateComplete is raised.
 */
using System.Collections.Generic;
using UnityEngine;

public class CameraRotate : MonoBehaviour
{
    public delegate void OnRotateComplete();
    private const int RunningAvgQueueSize = 3;
    public static event OnRotateComplete RotateComplete;
    public float maxRotateDelta = 17;
    public float minRotateDelta = -25;
    public float rotateFactor = 0.8f;
    public bool allowRotateMomentum = true;
    public float maxMomentum = 1.1f;
    public float minMomentum = 0.9f;
    public float momentumDuration = 0.4f;
    /// <summary>
    /// Holds up to RunningAvgQueueSize recent wrapped deltas for the running average.
    /// </summary>
    private readonly Queue<float> _deltaRotationQueue = new Queue<float>();
    private void AddListeners()
    {
        InputManager.ScreenRotate += OnRotate;
        InputManager.ScreenRotateCompleted += OnRotateCompleted;
    }
    private void RemoveListeners()
    {
        InputManager.ScreenRotate -= OnRotate;
        InputManager.ScreenRotateCompleted -= OnRotateCompleted;
    }
    private void OnRotate(Vector3 screenPosition, float deltaRotation)
    {
        var deltaRotationAvg = CalcRunningAvgDeltaRotation(CalibrateRotationData(deltaRotation));
        var startRotation = CameraView.Instance.Direction;
        // With Direction 10 and average 12, the clamped target is -2 and the rotation is 0.8 * (-2
        // - 10) = -9.6. With Direction 15 and average -5, the target of 20 clamps to 17, giving
        // 0.8 * 2 = 1.6.
        var clampRotation = Mathf.Clamp(startRotation - deltaRotationAvg, minRotateDelta, maxRotateDelta);
        var rotation = rotateFactor * (clampRotation - startRotation);
        // The pivot is the map point under the gesture, so rotation happens around it.
        Vector3 pivot = MapUtils.ScreenToMapCoord(CameraView.Instance.Camera, screenPosition);
        CameraView.Instance.Rotate(rotation, pivot);
    }
    private void OnRotateCompleted(float deltaRotation)
    {
        // Clearing the history keeps the next gesture from being averaged with old deltas.
        _deltaRotationQueue.Clear();
        RotateComplete?.Invoke();
    }
    private float CalcRunningAvgDeltaRotation(float deltaRotation)
    {
        // When full, the oldest value is dropped; for example 2, 4, 6 followed by 8 leaves 4, 6, 8
        // with an average of 6. Early in a gesture the average uses fewer values.
        if (_deltaRotationQueue.Count == RunningAvgQueueSize)
        {
            _deltaRotationQueue.Dequeue();
        }
        _deltaRotationQueue.Enqueue(deltaRotation);
        var total = 0f;
        foreach (float val in _deltaRotationQueue)
        {
            total += val;
        }
        return total / _deltaRotationQueue.Count;
    }
    private static float CalibrateRotationData(float deltaRotation)
    {
        // A reading of 190 becomes -170 and -200 becomes 160, so a crossing of the ±180 boundary
        // counts as a short turn.
        if (deltaRotation >= 180)
        {
            return deltaRotation - 360;
        }
        if (deltaRotation < -180)
        {
            return deltaRotation + 360;
        }
        return deltaRotation;
    }
    private void OnEnable()
    {
        AddListeners();
    }
    private void OnDisable()
    {
        RemoveListeners();
    }
}
