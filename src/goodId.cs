using UnityEngine;

[System.Serializable]
public struct goodId {
  uint value;
  goodId(uint value) {
    this.value = value;
  }

  /// <summary>
  /// Goods the code names directly. Each value must equal the mID of that good in goodList.json.
  /// none is 0, which no good gets: ids are handed out from 1.
  /// </summary>
  public static readonly goodId none = new goodId(0);
  public static readonly goodId grain = new goodId(1);
  public static readonly goodId plague_herbs = new goodId(2);
  public static readonly goodId medicine = new goodId(3);
  public static readonly goodId PelzeLuxus = new goodId(4);
  public static readonly goodId quinine = new goodId(6);
  public static readonly goodId Serum = new goodId(7);

  public uint GetId() {
    return value;
  }

  /// <summary>
  /// These implicit conversions let goodId, uint and long be used interchangeably.
  /// </summary>
  public static implicit operator goodId(uint value) {
    return new goodId(value);
  }
  public static implicit operator uint(goodId id_) {
    return id_.value;
  }

  /// <summary>
  /// The cast keeps the low 32 bits, so out-of-range longs wrap.
  /// </summary>
  public static implicit operator goodId(long value) {
    return new goodId((uint)value);
  }
  public static implicit operator long(goodId id_) {
    return id_.value;
  }

  public static bool operator ==(goodId id1_, goodId id2_) {
    return id1_.value == id2_.value;
  }
  public static bool operator !=(goodId id1_, goodId id2_) {
    return id1_.value != id2_.value;
  }
}
