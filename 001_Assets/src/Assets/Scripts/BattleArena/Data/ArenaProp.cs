/*
 * Describes one arena prop parsed from JSON and decides which props are shown and which can answer
 * an opponent's prop. Props arrive through ParseProps, called from ArenaPlayer.ParsePlayer, and
 * skillType then drives IsAlwaysShowProp, GetDefencePropsByOpponentUsed and ArenaPlayer's HasProps
 * checks.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;

public class ArenaProp
{
    public const string SkillTypesUnknown = "UNKNOWN";
    public const string SkillTypesAutoCorrect = "AUTO_CORRECT";
    public const string SkillTypesScoreOperate = "SCORE_OPERATE";
    public const string SkillTypesInterference = "INTERFERENCE";
    public const string SkillTypesDeInterference = "DE_INTERFERENCE"; // 抵銷
    
    /// <summary>
    /// DE_INTERFERENCE is absent, so IsAlwaysShowProp is false for it, for UNKNOWN and for any
    /// other type.
    /// </summary>
    private static readonly string[] AlwaysEnablePropsIfOwn = new[] {
        SkillTypesAutoCorrect,
        SkillTypesScoreOperate,
        SkillTypesInterference
    };
    
    public int id;
    public string name;
    public string desc;
    /// <summary>
    /// ParseProp always overwrites this, so UNKNOWN only remains on props built some other way.
    /// </summary>
    public string skillType = SkillTypesUnknown;
    public int validRound;
    public int cdSeconds;
    public int remainCount;
    public int multiplicationValue;   
    
    // For each useProps event, filter the result
    public static bool IsAlwaysShowProp(ArenaProp prop) 
    {
        return Array.Exists(AlwaysEnablePropsIfOwn, (arrayElement) => arrayElement == prop.skillType); 
    }

    public static IEnumerable<ArenaProp> GetDefencePropsByOpponentUsed(ArenaProp opponentUseProp, List<ArenaProp> ownProps)
    {
        // Example: the opponent uses an INTERFERENCE prop while ownProps holds one AUTO_CORRECT
        // and two DE_INTERFERENCE props, so both DE_INTERFERENCE props come back. Any other
        // opponent type gives an empty list.
        if ( opponentUseProp.skillType != SkillTypesInterference ) 
        {
            return new List<ArenaProp>();
        }
        
        // FindAll: Returns a list containing all elements that match the input predicate
        return ownProps.FindAll(p => p.skillType == SkillTypesDeInterference );
    }

    public static List<ArenaProp> ParseProps(JSONNode jsonData)
    {
        var props = new List<ArenaProp>();
        
        // A null node or any failing element ends in an Exception that carries the original as its
        // inner exception, so callers never get a partial list.
        try {
            for(int i = 0; i < jsonData.Count; i++)
            {
                props.Add(ParseProp(jsonData[i]));
            }
        }
        catch (Exception e) {
            throw new Exception("Failed To Parse ArenaProp JSON.",  e);
        }
        
        return props;
    }

    public static ArenaProp ParseProp(JSONNode propData)
    {
        return new ArenaProp {
            id = propData["id"].AsInt,
            name = propData["name"].Value,
            desc = propData["desc"].Value,
            skillType = propData["skillType"],
            validRound = propData["validRound"].AsInt, // 持續回數
            cdSeconds = propData["cdSeconds"].AsInt, // 冷卻時間
            remainCount = propData["amount"].AsInt,
            multiplicationValue = propData["multiplicationValue"].AsInt, // 加乘分數
        };
    }
}
