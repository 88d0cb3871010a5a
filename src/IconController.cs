using UnityEngine;

/// <summary>
/// Script für die Rotation von Icons im Spiel.
/// </summary>
public class IconController : MonoBehaviour
{
	//Aktuelle Rotationsmodus
	public RotateMode currentRotateMode;

	void Start()
	{
	}

	void Update()
	{
		//Bestimme die Rotation
		switch (currentRotateMode)
		{
			case RotateMode.LeftRightRotate: //Nach Links-Rechts rotieren
				transform.eulerAngles = new Vector3(0, 0, 0);
				// Mirrors the icon on X according to the parent's Y rotation, so it faces the
				// right way while its world rotation stays fixed.
				if (transform.parent.eulerAngles.y > 180)
					transform.localScale = new Vector3(1, 1, 1);
				else
					transform.localScale = new Vector3(-1, 1, 1);
				break;
			case RotateMode.NoRotate: //Nicht rotieren
				// Keeps the icon at world rotation zero no matter how the parent turns.
				transform.eulerAngles = new Vector3(0, 0, 0);
				break;
		}
	}
}
