/*
 * Plain data holder for a damage display scheduled against a ship, with its positions and timings.
 */
using UnityEngine;

public class QueuedDamage
{
		public BattleShip ship;
		public Vector2 startPos;
		public Vector2 endPos;
		public float triggerTime;
		public float moveTime;
		public float stayTime;
		public DamageValue damage;
		public SingleDamage.DamageType damageType;
}
