/*
 * Shared contract: Show starts a splash and later invokes the finish callback.
 */
using UnityEngine;

public abstract class SingleSplashScreenBase : MonoBehaviour
{
	public delegate void OnFinished();

	public abstract void Show(OnFinished onFinished);
}
