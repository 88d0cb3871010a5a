/*
 * Records a ship that was made immovable and the attacker involved.
 */
using UnityEngine;

public class ImmovableAction : SerializableNoMonoBehaviour
{
    public BattleShip ship;
    public BattleShip attacker;

    public ImmovableAction()
    { }
}
