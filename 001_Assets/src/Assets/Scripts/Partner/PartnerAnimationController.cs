/*
 * Drives a partner's body Animator and the Animator on its PartnerEffect child: movement, drag
 * progress, the drop trigger, and a named effect that is shown or hidden. The effect starts hidden
 * when the controller is built.
 */
using BestHTTP.Extensions;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// 战友动画控制器
/// </summary>
public class PartnerAnimationController
{
    /// <summary>
    /// Parameter names are hashed once and shared by all instances.
    /// </summary>
    private static readonly int IsMoving = Animator.StringToHash("IsMoving");
    private static readonly int DroppedDown = Animator.StringToHash("DroppedDown");
    private static readonly int DragProgress = Animator.StringToHash("DragProgress");

    private readonly GameObject _partner;
    private readonly Animator _animator;
    private readonly Animator _partnerEffectAnim;

    public PartnerAnimationController(GameObject partner)
    {
        _partner = partner;
        _animator = partner.GetComponentInChildren<Animator>();
        _partnerEffectAnim = partner.FindChild("PartnerEffect").GetComponent<Animator>();
        HidePartnerEffect();
    }

    public void AnimateSetMoving(bool isMoving)
    {
        _animator.SetBool(IsMoving, isMoving);
    }


    public void AnimateDraggingProgress(float progress)
    {
        _animator.SetFloat(DragProgress, progress);
    }

    /// <summary>
    /// Snaps drag progress to its end values: 1 while dragging and 0 otherwise.
    /// </summary>
    public void AnimateDragging(bool isDragging)
    {
        _animator.SetFloat(DragProgress, isDragging ? 1f : 0f);
    }


    public void AnimateDroppedDown()
    {
        _animator.SetTrigger(DroppedDown);
    }

    /// <summary>
    /// Enables the sprite, fires the trigger named after the enum value, then turns the effect
    /// toward the camera.
    /// </summary>
    public void ShowPartnerEffect(PartnerEffect partnerEffect)
    {
        _partnerEffectAnim.GetComponent<SpriteRenderer>().enabled = true;
        _partnerEffectAnim.SetTrigger(partnerEffect.ToString());
        //PartnerEffect特效始终朝向镜头
        var map=Singleton<CameraView>.Instance.Camera.transform.position;
        // Direction from the partner to the camera's x/y position. Zeroing x keeps the direction
        // in the y/z plane, so with world forward as up the effect turns only about the x axis.
        var target=new Vector3(map.x, map.y)-_partner.transform.position;
        target=target.normalized;
        target.x=0; 
        Quaternion rota=Quaternion.LookRotation(target,Vector3.forward);
        _partnerEffectAnim.gameObject.transform.rotation= rota;
    }

    /// <summary>
    /// Hides the effect by disabling its sprite and also firing the Hide trigger.
    /// </summary>
    public void HidePartnerEffect()
    {
        _partnerEffectAnim.GetComponent<SpriteRenderer>().enabled = false;
        _partnerEffectAnim.SetTrigger(PartnerEffect.Hide.ToString());
    }
}
