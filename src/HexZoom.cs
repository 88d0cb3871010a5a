/*
 * Shows or hides a hex's close-up content and keeps the fire and plague flags in step with the
 * TownHouse components under closeZoom. SetEventVisual and EndEventVisual change the flags, and
 * UpdateEventVisuals pushes them to the houses.
 */
using UnityEngine;

public class HexZoom : SerializableMonoBehaviour
{
    public GameObject eventObject;
    public Transform closeZoom;
    public bool hasFire;
    public bool hasPlaque;

    public void SetZoom(bool enabled)
    {
        // Activation has to come before UpdateEventVisuals, because GetComponentsInChildren,
        // called without includeInactive, skips houses under an inactive closeZoom.
        closeZoom.gameObject.SetActive(enabled);

        if(enabled)
            UpdateEventVisuals();
    }

	public override void FinalizeSerializationFromSerializer(Serializer serializer)
	{
		base.FinalizeSerializationFromSerializer(serializer);

		// When reading, closeZoom is replaced by a new empty child with identity local position,
		// rotation and scale. It holds no houses until some are parented to it.
		if (!serializer.IsWriting())
		{
			closeZoom = new GameObject().transform;
			closeZoom.SetParent(this.gameObject.transform);
			closeZoom.localPosition = Vector3.zero;
			closeZoom.localScale = Vector3.one;
			closeZoom.localRotation = Quaternion.identity;
		}
	}

	public void SetEventVisual(string name)
    {
        // A matching fire or plague name only sets its flag, and the houses pick it up the next
        // time the close zoom is shown. Any other name refreshes the houses with the current
        // flags.
        if(name == TownManager.instance.firePrefabName)
        {
            hasFire = true;
        }
        else if(name == TownManager.instance.plaguePrefabName)
        {
            hasPlaque = true;
        }
        else
            UpdateEventVisuals();
    }

    public void EndEventVisual()
    {
        hasFire = false;
        hasPlaque = false;

        UpdateEventVisuals();
    }

    private void UpdateEventVisuals()
    {
        TownHouse[] allHouses = closeZoom.gameObject.GetComponentsInChildren<TownHouse>();
        foreach(TownHouse house in allHouses)
        {
            house.Setfire(hasFire);
            house.SetPlaque(hasPlaque);
        }
    }
}
