using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZaldaTix {
  /// <summary>
  /// Shows the scene's popups by id.
  /// </summary>
  public class PopupManager : SingletonComponent<PopupManager> {

    [SerializeField] private List<PopupInfo> popupInfos = null;

    public void Show(string id, object[] inData, Action<bool, object[]> onClosed) {
      // An unknown id fails with NullReferenceException; for a repeated id the first entry wins.
      popupInfos.Find(info => info.popupId == id).popup.Show(inData, onClosed);
    }

    [Serializable]
    public class PopupInfo {
      public string popupId;
      public Popup popup;
    }

  }
}
