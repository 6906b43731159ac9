/*
 * Game-character values from a map refresh. GamecharacterDecoder fills every field except
 * left_gift_quota, which MapRefreshFactory sets afterwards.
 */
using UnityEngine;

[System.Serializable]
public class GamecharacterAttr : IAttribute
{
  public int level { get; set; }
  public int exp { get; set; }
  public float quota { get; set; }
  public long money { get; set; }
  public bool in_holiday_mode { get; set; }
  public int room_id { get; set; }
  public int novice_protection { get; set; }
  public int left_gift_quota { get; set; }

}
