/*
 * Shows an integer as digit sprites. Each object returned by GetAllChild serves one digit count
 * and is named ending in that count, and its own children are the digit slots, filled left to
 * right.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ImageNumberUtil : MonoBehaviour
{
    private string _nowNumber = "";
    private List<GameObject> _groupList = new List<GameObject>();
    private readonly List<GameObject> _numberList = new List<GameObject>();

    private void Awake()
    {
        _groupList = gameObject.GetAllChild();
    }

    public void SetImageNumber(int number,ImageNumberType type)
    {
        _nowNumber = number.ToString();
        var currentLength = _nowNumber.Length;
        _numberList.Clear();
        foreach (var group in _groupList)
        {
            // The first name ending in the digit count wins, so for one digit a group ending in
            // "11" also matches. 305 picks a group ending in "3".
            if (!group.name.EndsWith(currentLength.ToString())) continue;
            _numberList.AddRange(group.GetAllChild());
            break;
        }

        if (_numberList.Count <= 0)
        {
            Debug.LogError("超過你所預設的數字長度");
            return;
        }

        var nowNumCharArray = _nowNumber.ToCharArray();

        // This is a format template: each digit character fills {0} to form the resource path.
        var resourcePath = EnumDescExtension.GetEnumDataList(type);

        for (var i = 0; i < _numberList.Count; i++)
        {
            var numberSprite = Singleton<ResourcesManager>.Instance.GetResources(string.Format(resourcePath, nowNumCharArray[i].ToString()), typeof(Sprite));
            _numberList[i].GetComponent<Image>().sprite = numberSprite as Sprite;
        }
        // Only this group is activated; the others stay as they were until CloseAllImageNumber
        // hides them.
        _numberList[0].transform.parent.gameObject.SetActive(true);
    }

    public void CloseAllImageNumber()
    {
        foreach (var group in _groupList)
        {
            group.SetActive(false);
        }
        _numberList.Clear();
    }
}
