using System;
using UnityEngine;

namespace ZaldaTix {
  /// <summary>
  /// An on/off switch. SetToggle only shows a state; a click flips it and raises OnValueChanged.
  /// </summary>
  public class ToggleSlider : MonoBehaviour {

    public Action<bool> OnValueChanged;

    public bool IsOn { get; private set; }

    public void SetToggle(bool isOn, bool animate) {
      IsOn = isOn;
    }

    public void OnClick() {
      SetToggle(!IsOn, true);
      if (OnValueChanged != null) {
        OnValueChanged(IsOn);
      }
    }

  }
}
