/*
 * Captures the screen into a texture or a PNG file using the approach selected by a CaptureMethod
 * value. SaveScreenshot routes each method: StandardScreenCapture is handed to Unity directly, the
 * synchronous methods get a texture from GetScreenshot and then encode and write it, and the two
 * asynchronous methods run as coroutines. The static instance is assigned in Awake, so it points
 * at the most recently awakened component. tempFileCount is shared by every call so that temporary
 * buffer names differ.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class ScreenShotHelper : MonoBehaviour
{
	public static ScreenShotHelper instance = null;

	/// <summary>
	/// Counts up across calls and the value is appended to each temporary buffer file name.
	/// </summary>
	static int tempFileCount = 0;

	// Use this for initialization
	void Awake()
	{
		instance = this;
	}

	public void SaveScreenshot(CaptureMethod method, string filePath)
	{
		if (method == CaptureMethod.StandardScreenCapture)
		{
			ScreenCapture.CaptureScreenshot(filePath);
		}
		else if (method == CaptureMethod.AppCapture_Synch)
		{
			Texture2D tex = GetScreenshot(CaptureMethod.AppCapture_Synch);
			var bytes = tex.EncodeToPNG();
			System.IO.File.WriteAllBytes(filePath, bytes);
		}
		else if (method == CaptureMethod.ReadPixels_Asynch)
		{
			StartCoroutine(SaveScreenshot_ReadPixelsAsynch(filePath));
		}
		else if (method == CaptureMethod.ReadPixels_Synch)
		{
			Texture2D tex = GetScreenshot(CaptureMethod.ReadPixels_Synch);
			var bytes = tex.EncodeToPNG();
			System.IO.File.WriteAllBytes(filePath, bytes);
			Destroy(tex);
		}

		else if (method == CaptureMethod.RenderToTex_Asynch)
		{
			StartCoroutine(SaveScreenshot_RenderToTexAsynch(filePath));
		}

		else
		{
			// Any method not matched above, RenderToTex_Synch included, goes through the
			// render-to-texture path.
			Texture2D tex = GetScreenshot(CaptureMethod.RenderToTex_Synch);
			var bytes = tex.EncodeToPNG();
			System.IO.File.WriteAllBytes(filePath, bytes);
		}
	}

	IEnumerator SaveScreenshot_ReadPixelsAsynch(string filePath)
	{
		// ReadPixels copies from the active render target, and waiting for the end of the frame
		// means the frame has been fully drawn before it is read.
		yield return new WaitForEndOfFrame();

		var texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
		texture.ReadPixels(new Rect(0f, 0f, Screen.width, Screen.height), 0, 0);
		// Yields once, which moves PNG encoding and the file write to the next frame.
		yield return 0;

		var bytes = texture.EncodeToPNG();
		System.IO.File.WriteAllBytes(filePath, bytes);

		Destroy(texture);
	}

	IEnumerator SaveScreenshot_RenderToTexAsynch(string filePath)
	{
		yield return new WaitForEndOfFrame();

		var rt = new RenderTexture(Screen.width, Screen.height, 24);

		var screenShot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);

		// Every camera draws into the same render texture in list order, so later cameras draw
		// over earlier ones; each target is reset to null afterwards.
		foreach (Camera camera in Camera.allCameras)
		{
			camera.targetTexture = rt;
			camera.Render();
			camera.targetTexture = null;
		}

		RenderTexture.active = rt;
		screenShot.ReadPixels(new Rect(0f, 0f, Screen.width, Screen.height), 0, 0);
		Camera.main.targetTexture = null;
		RenderTexture.active = null;

		Destroy(rt);

		yield return 0;

		var bytes = screenShot.EncodeToPNG();
		System.IO.File.WriteAllBytes(filePath, bytes);
	}


	public Texture2D GetScreenshot(CaptureMethod method)
	{
		// AppCapture_Synch section has to be separate for StandardScreenCapture to work!
		if (method == CaptureMethod.AppCapture_Synch) 
		{
			// Builds a file name under the TEMP environment folder and then bumps the counter,
			// giving buffer0, buffer1 and so on.
			string tempPath = System.Environment.GetEnvironmentVariable("TEMP") + "/screenshotBuffer" + tempFileCount + ".png";
			tempFileCount++;
			Texture2D captured = ScreenCapture.CaptureScreenshotAsTexture();
			File.WriteAllBytes(tempPath, captured.EncodeToPNG());
			Destroy(captured);
			WWW www = new WWW("file://" + tempPath.Replace(System.IO.Path.DirectorySeparatorChar.ToString(), @"/"));
			Texture2D texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
			// Blocks the calling thread until the load finishes.
			while (!www.isDone) { }
			www.LoadImageIntoTexture(texture);

			File.Delete(tempPath);

			return texture;
		}

		else if (method == CaptureMethod.ReadPixels_Synch)
		{
			var texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
			texture.ReadPixels(new Rect(0f, 0f, Screen.width, Screen.height), 0, 0);
			return texture;
		}

		else if (method == CaptureMethod.RenderToTex_Synch)
		{
			var rt = new RenderTexture(Screen.width, Screen.height, 24);
			var screenShot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);

			// Stores the camera's current target so it can be put back at the end and the camera
			// keeps rendering where it did before.
			var orgTex = CameraManager.CurrentCamera.targetTexture;
			CameraManager.CurrentCamera.targetTexture = rt;
			CameraManager.CurrentCamera.Render();
			RenderTexture.active = rt;

			screenShot.ReadPixels(new Rect(0f, 0f, Screen.width, Screen.height), 0, 0);
			// Apply uploads the pixels read from the render texture to the texture.
			screenShot.Apply();

			CameraManager.CurrentCamera.targetTexture = orgTex;
			RenderTexture.active = null; //added to avoid errors 

			Destroy(rt);

			return screenShot;
		}

		else { return null; }
	}

}
