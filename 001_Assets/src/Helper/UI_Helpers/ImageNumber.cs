/*
 * Shows an integer with one Image per digit, taking each digit's sprite from spriteNumbers; that
 * list is indexed by digit value, so it must hold the 0 to 9 sprites in order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ImageNumber : MonoBehaviour
{
    //[0~9]
    public List<Image> imgNumbers;
    public List<Sprite> spriteNumbers;

    private int number;

    public void SetNumber(int num)
    {
        number = num;
        ConvertNumberToList();
        UpdateImageNumbers();
    }

    private void UpdateImageNumbers()
    {
        for (int i = 0; i < imgNumbers.Count; i++)
        {
            if (imgNumbers[i] == null) continue;

            // Image i shows the i-th digit from the right; images past the digit count are hidden,
            // and digits beyond the image count are not shown.
            if (i < numberList.Count)
            {
                imgNumbers[i].gameObject.SetActive(true);
                imgNumbers[i].sprite = spriteNumbers[numberList[i]];
            }
            else
            {
                imgNumbers[i].gameObject.SetActive(false);
            }
        }
    }

    private List<int> numberList = new List<int>();

    public void ConvertNumberToList()
    {
        numberList.Clear();
        int num = number;
        // Loops once per character of the decimal string and collects digits least-significant
        // first, e.g. 305 gives [5, 0, 3] and 0 gives [0].
        for (int i = 0; i < number.ToString().Length; i++)
        {
            int remainder = num % 10;
            num /= 10;
            numberList.Add(remainder);
        }
    }
}
