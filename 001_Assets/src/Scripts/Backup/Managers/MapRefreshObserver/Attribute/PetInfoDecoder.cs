/*
 * Fills one PetInfoAttr that it owns from a pet_action object, or returns that object unchanged,
 * with its defaults, when given null.
 */
using System;
using System.Collections.Generic;
using CaseExtensions;


public class PetInfoDecoder :IDecode<Dictionary<string,object>, PetInfoAttr>
{

  private readonly PetInfoAttr _petInfo;

  public PetInfoDecoder() {
    _petInfo = new PetInfoAttr();
  }
  public PetInfoAttr Decode(Dictionary<string, object> jsonData)
  {
    if (jsonData == null) {
      return _petInfo;
    }
    

    // action is converted to PascalCase to match an enum name, so playing_toy becomes PlayingToy.
    // An unknown name makes Enum.Parse throw.
    _petInfo.PartnerType = (PetInfoAttr.Type) Enum.Parse(typeof(PetInfoAttr.Type), jsonData["action"].ToString().ToPascalCase());
    _petInfo.EndedTimeStamp = Convert.ToInt32(jsonData["ended_at"]);
    var data = (Dictionary<string, object>) jsonData["data"];
    _petInfo.X = Convert.ToInt32(data["x"]);
    _petInfo.Y = Convert.ToInt32(data["y"]);
    return _petInfo;
  }
}
