/*
 * Records a ship that surrenders and the ship attacking it.
 */
using UnityEngine;

public class SurrenderAction : SerializableNoMonoBehaviour
{
    public BattleShip surrenderingShip;
    public BattleShip attacker;

    public SurrenderAction()
    {}
}
