/*
 * Saved hint state: triggers that have fired and triggers the player has read.
 */
using System.Collections.Generic;

public class HintSerializationHelper : SerializableNoMonoBehaviour
{
	public List<HintManager.HintTrigger> triggeredHints = new List<HintManager.HintTrigger>();

	public List<HintManager.HintTrigger> readHints = new List<HintManager.HintTrigger>();
}
