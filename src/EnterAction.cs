/*
 * Records a boarding: the ship being entered and the ship entering it.
 */
using UnityEngine;

public class EnterAction : SerializableNoMonoBehaviour
{
    public BattleShip enteredShip;
    public BattleShip enteringShip;

    public EnterAction()
    { }
}
