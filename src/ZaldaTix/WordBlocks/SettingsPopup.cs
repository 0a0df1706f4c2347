/*
 * Settings popup with two toggles bound to SoundManager. Start sets each toggle from the current
 * music and sound-effect state, and later user changes are written back through SetSoundTypeOnOff.
 */
using UnityEngine;

namespace ZaldaTix.WordBlocks {
  public class SettingsPopup : Popup {

    [Space]
    [SerializeField] private ToggleSlider musicToggle = null;
    [SerializeField] private ToggleSlider soundToggle = null;

    private void Start() {
      musicToggle.SetToggle(SoundManager.Instance.IsMusicOn, false);
      soundToggle.SetToggle(SoundManager.Instance.IsSoundEffectsOn, false);

      // The handlers are attached only after the initial values are set, so setting those values
      // cannot echo back into SoundManager.
      musicToggle.OnValueChanged += OnMusicValueChanged;
      soundToggle.OnValueChanged += OnSoundEffectsValueChanged;
    }

    private void OnMusicValueChanged(bool isOn) {
      SoundManager.Instance.SetSoundTypeOnOff(SoundManager.SoundType.Music, isOn);
    }

    private void OnSoundEffectsValueChanged(bool isOn) {
      SoundManager.Instance.SetSoundTypeOnOff(SoundManager.SoundType.SoundEffect, isOn);
    }

  }
}
