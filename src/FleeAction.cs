/*
 * When applied, marks one ship as fled; owner records its side as a number.
 */
using UnityEngine;

public class FleeAction : SerializableNoMonoBehaviour
{
    public BattleShip ship;
    public int owner;

    public FleeAction()
    { }

    public void ApplyAction()
    {
        ship.IsFled = true;
    }
}
