/*
 * Shows one class group's name and the names of its leaders in a list row. Any exception while
 * setting the texts shows a localised "request failed" tip instead.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class ClassItem : MonoBehaviour
{
    public Text txtClassname;
    public Text txtTeacherName;

    public void SetClassGroup(Group grp)
    {
        try
        {
            txtClassname.text = grp.name;
            txtTeacherName.text = grp.leadersName;
        }
        catch (System.Exception)
        {
            // Any exception at all, such as a null group, is turned into this generic tip.
            Singleton<ModalFactory>.Instance.ShowTip(ScriptLocalization.Get("Request/Failed"), null, null);
        }
    }
}
