/*
 * A floating label over a chair that fades its background and text to transparent, then destroys
 * itself after taking itself out of the game's floatingInfluences list. Init must run before
 * FadeOut, because the coroutine uses the cached image and game.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MayorElectionFloatingInfluence : MonoBehaviour
{
  private RectTransform rect;
  private Image background;
  public Text messageField;

  public float fadeDuration;
  private float currentFadeTime;
  private MayorElectionGame game;

  public void Init(string message, Vector2 pos, MayorElectionGame _game)
  {
    game = _game;
    rect = GetComponent<RectTransform>();
    background = GetComponent<Image>();
    messageField.text = message;
    rect.anchoredPosition = pos;
  }

  public void FadeOut()
  {
    StartCoroutine(MoveAndFade());
  }

  IEnumerator MoveAndFade()
  {
    currentFadeTime = 0.0f;
    Color tmpColor;
    Color textCol;
    while (currentFadeTime < fadeDuration)
    {
      currentFadeTime += Time.unscaledDeltaTime;
      tmpColor = background.color;
      // Unscaled time drives the fade, so it does not depend on Time.timeScale; e.g. with
      // fadeDuration 2, alpha is 0.5 after one second. The text's alpha follows the background's.
      tmpColor.a = Mathf.Lerp(1.0f, 0.0f, currentFadeTime / fadeDuration);
            Debug.Log(fadeDuration + " " + currentFadeTime);
      background.color = tmpColor;
      textCol = messageField.color;
      textCol.a = tmpColor.a;
      messageField.color = textCol;
      yield return null;
    }
    game.floatingInfluences.Remove(this);
    Destroy(gameObject);
  }
}
