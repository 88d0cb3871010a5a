/*
 * Base for a scene's controller: Start registers it with ApplicationManager, which calls Init,
 * ticks SceneUpdate each frame and calls Unload before unloading; subclasses fill the three hooks.
 */
using UnityEngine;

public abstract class SceneController : MonoBehaviour
{
	[Header("Scene")]
	[SerializeField]
	private Scenes scene;
	[SerializeField]
	private GameObject sceneContent;
	[SerializeField]
	private bool showContentOnInit = true;

	public GameObject Content
	{
		get { return sceneContent; }
	}

	private void Start()
	{
		ApplicationManager.instance.RegisterSceneController(scene, this);
	}

	public void Init()
	{
		if (showContentOnInit)
		{
			ShowContent();
		}

		OnInit();
	}

	public void ShowContent()
	{
		sceneContent.SetActive(true);
	}

	public void HideContent()
	{
		sceneContent.SetActive(false);
	}

	public void SceneUpdate()
	{
		OnSceneUpdate();
	}

	public void Unload()
	{
		OnUnload();
		HideContent();
	}
	protected abstract void OnInit();
	protected abstract void OnSceneUpdate();
	protected abstract void OnUnload();
}
