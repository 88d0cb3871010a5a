/*
 * Records which ship destroyed which ship, and the owning side as a number.
 */
using UnityEngine;

public class DestroyAction : SerializableNoMonoBehaviour
{
    public BattleShip attacker;
    public BattleShip ship;
    public int owner;

    public DestroyAction()
    { }
}
