/*
 * Shows or hides a single error block alongside the base field's validation message, hiding it on
 * reset and whenever the message equals ValidString.
 */
#region

using UnityEngine;

#endregion

public class RichValidateInputField : ValidateInputField
{
    public GameObject validateErrorBlock;

    protected override void ResetValid()
    {
        base.ResetValid();
        validateErrorBlock.gameObject.SetActive(false);
    }

    protected override void SetValidateMsg(string msg)
    {
        base.SetValidateMsg(msg);
        validateErrorBlock.gameObject.SetActive(!msg.Equals(ValidString));
    }

    protected override void ResetValidateErrorMsg()
    {
        base.ResetValidateErrorMsg();
        validateErrorBlock.gameObject.SetActive(false);
    }
}
