/*
 * Shows one ranking row by copying the given name and score strings into the two text fields.
 */
using UnityEngine.UI;
using UnityEngine;

public class LiveRankingItem : MonoBehaviour
{
  public Text txtName;
  public Text txtScore;
  private string _name;
  private string _score;

  public void SetRanking(string userName, string score)
  {
    _name = userName;
    _score = score;

    txtName.text = _name;
    txtScore.text = _score;
  }
}
