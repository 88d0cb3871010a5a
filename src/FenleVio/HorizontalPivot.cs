using UnityEngine;

namespace FenleVio
{
	public class HorizontalPivot : MonoBehaviour
	{
		//variable that determines Speed of rotation
		[Tooltip("Variable that determines the speed of rotation")]
		public float RotationSpeed = 5f;
		//variable that determines Speed of lerping (deceleration)
		[Tooltip("Variable that determines the speed of lerping (deceleration)")]
		public float LerpSpeed = 2f;

	    /// <summary>
	    /// The lock is created at field init, so callers get a non-null lock even before Awake or
	    /// Start.
	    /// </summary>
	    public NamedLock inputLock = new NamedLock();

		float Speed;
		float xAxis;
		int lastTouch;
		float holdTimer;


		void Update ()
		{
		}
	}
}
