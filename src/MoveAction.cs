/*
 * Records a ship's target position. ApplyAction sets only ship.pos and leaves the BattleField grid
 * and pathToTargetPos unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

public class MoveAction : SerializableNoMonoBehaviour
{
    public BattleShip ship;
    public List<int> pathToTargetPos;
    public int pos;

    public MoveAction()
    { }

    public MoveAction(BattleShip ship, int pos)
    {
        this.ship = ship;
        this.pos = pos;
    }

    public void ApplyAction()
    { 
        ship.pos = pos;
    }
}
