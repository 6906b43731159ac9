/*
 * Sends the pet action of each map refresh, decoded into PetInfoAttr, to the partner AI given at
 * construction.
 */
using System.Collections.Generic;


public class MapRefreshObserverPartnerAI : IGameEventObserver
{

  /// <summary>
  /// RenderMap ---> MapRefreshSubject ---[gom]--- MapRefreshObserverPartnerAI 
  /// --->(回到) PartnerAI.IPartnerAi
  /// </summary>
  private MapRefreshSubject _mapRefreshSubject;

  private readonly PartnerAI.IPartnerAi _partnerAi;

  public MapRefreshObserverPartnerAI(PartnerAI.IPartnerAi partnerAi)
  {
    _partnerAi = partnerAi;
  }

  public override void SetSubject(IGameEventSubject subject) {
   _mapRefreshSubject = subject as MapRefreshSubject;
  }
  
  public override void Update()
  {
    var jsonData = _mapRefreshSubject.GetResponse().GetJsonData();

    // pet_action is optional. When it is absent, null is decoded into a default PetInfoAttr
    // (General, zero time and zero position), so the partner AI is still updated on every refresh.
    var petActionData = jsonData.ContainsKey("pet_action") ? 
      (Dictionary<string, object>) jsonData["pet_action"] 
      : null;
    
    _partnerAi.SetPetInfoAttr(MapRefreshFactory.Instance.DecodePetInfo(petActionData));
  }

}
