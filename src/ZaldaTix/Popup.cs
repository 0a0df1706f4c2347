using System;
using UnityEngine;

namespace ZaldaTix {
  /// <summary>
  /// A popup that PopupManager shows by id. Hide is what its close button calls.
  /// </summary>
  public class Popup : MonoBehaviour {

    private Action<bool, object[]> onClosed;

    public void Show(object[] inData, Action<bool, object[]> onClosed) {
      this.onClosed = onClosed;
      gameObject.SetActive(true);
      OnShowing(inData);
    }

    public virtual void OnShowing(object[] inData) {
    }

    public void Hide(bool cancelled) {
      gameObject.SetActive(false);

      Action<bool, object[]> closed = onClosed;
      onClosed = null;
      if (closed != null) {
        closed(cancelled, null);
      }
    }

  }
}
