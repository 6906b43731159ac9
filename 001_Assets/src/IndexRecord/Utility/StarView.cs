/*
 * Shows a rating by activating the first starNum elements and deactivating the rest, so 3 of 5
 * turns on 0 to 2; counts outside 0 to the element count change nothing.
 */
using UnityEngine;

public class StarView : MonoBehaviour
{
    public GameObject[] elements;

    public void SetStars(int starNum)
    {
        if (starNum < 0 || starNum > elements.Length)
        {
            return;
        }

        UpdateStarElements(starNum);
    }

    private void UpdateStarElements(int starNum)
    {
        for (int i = 0; i < starNum; i++)
        {
            elements[i].SetActive(true);
        }

        for (int i = starNum; i < elements.Length; i++)
        {
            elements[i].SetActive(false);
        }
    }
}
