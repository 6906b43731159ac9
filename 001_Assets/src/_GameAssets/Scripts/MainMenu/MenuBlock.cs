/*
 * Slides the object left and right every frame. A tick counter bounces between -moveTime and
 * moveTime, and x moves by speed in the counter's direction each tick, so distance is per frame,
 * not per second.
 */
using UnityEngine;

public class MenuBlock : MonoBehaviour
{
    public bool rightFirst = true;
    public float speed = 0.04f;
    public int moveTime = 120;
    private int _increment = 1;
    private int _tick;
    private Vector3 _oldPosition, _newPosition;
    private float _totalIncrement;

    // Use this for initialization
    void Start()
    {
        _increment = rightFirst ? 1 : -1;
    }

    // Update is called once per frame
    void Update()
    {
        MoveRightAndLeft();
    }

    void MoveRightAndLeft()
    {
        // With the defaults, the tick climbs to 121, flips, runs down to -121 and flips again, so
        // one sweep is 242 frames, or 9.68 units.
        if (_tick > moveTime)
            _increment = -1;
        else if (_tick < moveTime * -1)
            _increment = 1;
        _tick += _increment;

        _totalIncrement = _increment * speed;

        Transform trans = transform;
        _oldPosition = trans.position;
        _newPosition = new Vector3(_oldPosition.x + _totalIncrement, _oldPosition.y, _oldPosition.z);
        trans.position = _newPosition;
    }
}
