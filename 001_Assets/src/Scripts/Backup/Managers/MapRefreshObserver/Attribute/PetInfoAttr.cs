/*
 * Partner state from a map refresh. A new instance defaults to General with zero time and zero
 * position.
 */
using UnityEngine;

public class PetInfoAttr : IAttribute {
    
    public enum Type {
      General,
      PlayingToy,
    }
    
    public Type PartnerType { get; set; }
    public double EndedTimeStamp { get; set; }
    public float X { get; set; }
    public float Y { get; set; }

}
