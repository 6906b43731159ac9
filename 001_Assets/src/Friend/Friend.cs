/*
 * Holds one friend's data as plain settable properties, plus two values derived on each read.
 */
using System;

public class Friend
{
    public int    gcId              { get; set; }
    public int    level             { get; set; }
    public string photoUrl          { get; set; }
    public string name              { get; set; }

    public bool hasSentEnergyToGc { get; set; }
    public bool hasEnergyToMe { get; set; }
    public bool isRequest { get; set; }
    public bool invited { get; set; }
    public bool sendMe { get; set; }
    public DateTime updatedAt { get; set; }

    /// <summary>
    /// Looked up in FriendsManager's current list by gcId on every access, not stored.
    /// </summary>
    public bool IsFriend => Singleton<FriendsManager>.Instance.Friends().Exists(f => f.gcId == gcId);

    public TimeSpan LastLogin => DateTime.Now - updatedAt;
    
}
