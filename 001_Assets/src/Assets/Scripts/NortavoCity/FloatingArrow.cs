/*
 * Bobs the object up and down in local space. Each frame a tick counter steps by +1 or -1, turning
 * near moveTime and -moveTime, and y moves by speed in the same direction; the motion is per
 * frame, not per second.
 */
using UnityEngine;

public class FloatingArrow : MonoBehaviour
{
    public float speed = 0.3f;
    public int moveTime = 120;
    
    private int _tick;
    private int _increment = 1;
    private Vector3 _oldPosition;
    private Vector3 _newPosition;
    private float _totalIncrement;
    
    
    // Update is called once per frame
    private void Update()
    {
        MoveUpAndDown();
    }

    private void MoveUpAndDown()
    {
        // With moveTime 120 and speed 0.3, the tick turns at 121 and -121. The arrow therefore
        // swings about 36.3 units above and below where it started.
        if (_tick > moveTime)
        {
            _increment = -1;
        }
        else if (_tick < moveTime * -1)
        {
            _increment = 1;
        }
        _tick += _increment;
        _totalIncrement = _increment * speed;
        var modifiedTransform = transform;
        {
            _oldPosition = modifiedTransform.localPosition;
            _newPosition = new Vector3(_oldPosition.x, _oldPosition.y + _totalIncrement, _oldPosition.z);
            modifiedTransform.localPosition = _newPosition;
        }
    }
}
