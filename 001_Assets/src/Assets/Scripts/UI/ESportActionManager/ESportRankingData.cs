/*
 * Holds the rank, name and score Text fields for one ranking row.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ESportRankingData : MonoBehaviour
{
    public Text rank;
    public Text gcName;
    public Text score;
}
