using System;
using UnityEngine;

namespace ZaldaTix {
  /// <summary>
  /// Tweens one value of a UI object frame by frame on scaled time, then calls
  /// OnAnimationFinished and removes itself.
  /// </summary>
  public class UIAnimation : MonoBehaviour {

    public float startDelay;
    public Action<GameObject> OnAnimationFinished;

    private float from;
    private float to;
    private float duration;
    private float timer;
    private Action<float> apply;

    public static UIAnimation PositionY(RectTransform rectTransform, float toY, float duration) {
      return Create(rectTransform.gameObject, rectTransform.anchoredPosition.y, toY, duration, y => {
        rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, y);
      });
    }

    public static UIAnimation Alpha(GameObject obj, float fromAlpha, float toAlpha, float duration) {
      CanvasGroup canvasGroup = obj.GetComponent<CanvasGroup>();
      if (canvasGroup == null) {
        canvasGroup = obj.AddComponent<CanvasGroup>();
      }
      return Create(obj, fromAlpha, toAlpha, duration, alpha => canvasGroup.alpha = alpha);
    }

    private static UIAnimation Create(GameObject obj, float from, float to, float duration, Action<float> apply) {
      UIAnimation animation = obj.AddComponent<UIAnimation>();
      // Disabled until Play, so Update doesn't run before the timer and values are reset.
      animation.enabled = false;
      animation.from = from;
      animation.to = to;
      animation.duration = duration;
      animation.apply = apply;
      return animation;
    }

    public void Play() {
      timer = 0;
      // The start value shows at once and holds through startDelay.
      apply(from);
      enabled = true;
    }

    private void Update() {
      timer += Time.deltaTime;
      if (timer < startDelay) {
        return;
      }

      // With startDelay 0.2, duration 0.5 and timer 0.45, t is 0.5, halfway; Lerp clamps t above
      // 1.
      float t = (timer - startDelay) / duration;
      apply(Mathf.Lerp(from, to, t));

      if (t >= 1) {
        // The callback runs after Destroy and gets the GameObject, which stays.
        Destroy(this);
        if (OnAnimationFinished != null) {
          OnAnimationFinished(gameObject);
        }
      }
    }

  }
}
