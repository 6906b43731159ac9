/*
 * Flips a panel around its Y axis in two halves, swapping which of the front and back objects is
 * active at 90 degrees, when the panel is edge-on.
 */
using System;
using UniRx.Async;
using UnityEngine;

public class CharacterInfoPanel : MonoBehaviour
{
  private readonly float _gapAngle = 90f;
  public GameObject characterInfoFront;
  public GameObject characterInfoBack;
  public float flipTime = 0.05f;

  private float _endAngle = 180f;
  private float _startAngle;

  private bool _isFlipping;
  private bool _isFront = true;

  public async void Flip()
  {
    // Calls made while a flip is running are ignored, so the active side cannot get out of step
    // with _isFront.
    if (_isFlipping)
    {
      return;
    }
    
    _isFlipping = true;
    _startAngle = _isFront ? 0 : 180;
    _endAngle =  _isFront ? 180 : 0;
    
    await FlipByAngle(_startAngle, _gapAngle);
    characterInfoFront.SetActive(!characterInfoFront.activeSelf);
    characterInfoBack.SetActive(!characterInfoBack.activeSelf);
    await FlipByAngle(_gapAngle, _endAngle);

    _isFlipping = false;
    // _isFront toggles only after both halves have finished, so the next flip starts from the side
    // now showing.
    _isFront = !_isFront;

  }

  public async UniTask FlipByAngle(float start, float end) {
    await Singleton<AnimationUtil>.Instance.AnimateChange(start, end, flipTime, RotateContent);
  }

  private void RotateContent(float angle) {
    transform.localEulerAngles = new Vector3(0, angle, 0);
  }
}
