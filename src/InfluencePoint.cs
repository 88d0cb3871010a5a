/*
 * Forwards a click to the assigned onClickedDelegate, passing itself; with no delegate, a click
 * does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class InfluencePoint : MonoBehaviour {

	public delegate void OnClicked (InfluencePoint point);

	public int index;

	public OnClicked onClickedDelegate;

	public Image image;

	public void OnPointClicked() {

		if (onClickedDelegate != null) {
			onClickedDelegate (this);
		}

	}



}
