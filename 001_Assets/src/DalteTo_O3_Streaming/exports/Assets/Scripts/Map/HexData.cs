/*
 * Decodes one map cell's packed server status into flags and looks up its terrain. UpdateHexData
 * is where every derived field is set, and the four-argument constructor goes through it.
 * landStatusKeys then turns the flags into the status keys that Hexagon renders.
 */
using System.Collections.Generic;
using System.Linq;
using Controllers.Maps;

public class HexData {
  public const string LandStatusFighting = "land_status_fighting";
  public const string LandStatusConstructing = "land_status_constructing";
  public const string LandStatusProtected = "land_status_protected";

  public const string LandStatusGoldenProtected = "land_status_golden_protected";
  public const string LandStatusDiamondProtected = "land_status_diamond_protected";
  public const string LandStatusAngelProtected = "land_status_angel_protected";

  /// <summary>
  /// One repository instance is shared by all HexData objects for terrain lookups.
  /// </summary>
  private static readonly MapRepository MapRepository = new MapRepository ();

  public HexData () {
    cellId = 0;
    status = 0;
    monsterCount = 0;
    characterId = 0;
  }

  public HexData (int cellId, int characterId, int terrainId, int status) {
    UpdateHexData (cellId, characterId, terrainId, status);
  }

  public void UpdateHexData (int cellId, int characterId, int terrainId, int status) {
    this.cellId = cellId;
    this.status = status;

    // Bits 0-1 hold the monster count (0-3), bit 2 mine, bit 3 fighting, bit 4 protected, bit 5
    // constructing, and bits 6-7 the protection tier. For example, status 84 (4+16+64) gives 0
    // monsters, mine, protected, golden.
    monsterCount = (status & 3);
    isMine = (status & 4) == 4;
    isFighting = (status & 8) == 8;
    isProtected = (status & 16) == 16;
    isConstructing = (status & 32) == 32;

    // The two tier bits are read together: 01 golden, 10 diamond, 11 angel. At most one tier flag
    // is true.
    isGoldenProtected = (status & 192) == (1 << 6);
    isDiamondProtected = (status & 192) == (1 << 7);
    isAngelProtected = (status & 192) == ((1 << 6) + (1 << 7));

    this.characterId = characterId;

    terrain = MapRepository.GetTerrainById (terrainId);
    isWild = terrain.kind == "wild";
  }

  /// <summary>
  /// Yields up to three keys in the order fighting, constructing, protection. The protection key
  /// appears only when bit 4 is set, and picks angel before diamond before golden.
  /// </summary>
  public List<string> landStatusKeys => new List<string> {
    (isFighting ? LandStatusFighting : null),
    (isConstructing ? LandStatusConstructing : null),
    (isProtected ? (isAngelProtected ? LandStatusAngelProtected : isDiamondProtected ? LandStatusDiamondProtected : isGoldenProtected ? LandStatusGoldenProtected : LandStatusProtected) : null)
  }.Where (x => x != null).ToList ();

  public int cellId { get; set; }
  public int status { get; set; }
  public bool isMine { get; set; }
  public bool isFighting { get; set; }
  public bool isProtected { get; set; }
  public bool isGoldenProtected { get; set; }
  public bool isDiamondProtected { get; set; }
  public bool isAngelProtected { get; set; }
  public bool isConstructing { get; set; }
  public int monsterCount { get; set; }
  public int characterId { get; set; }
  public Terrain terrain { get; set; }
  public bool isWild { get; set; }
}
