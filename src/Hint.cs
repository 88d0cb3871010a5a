/*
 * Pairs a text identifier with the trigger that unlocks this hint.
 */
using System;

[Serializable]
public class Hint
{
	public string baseTextID;

	public HintManager.HintTrigger trigger;
}
