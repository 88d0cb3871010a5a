using UnityEngine;

[System.Serializable]
public struct goodId {
  uint value;
  goodId(uint value) {
    this.value = value;
  }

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
