using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZaldaTix {
  /// <summary>
  /// Plays the scene's sounds by id while their type is on. The on/off state of each type is kept
  /// in PlayerPrefs, so it lasts between scenes and runs.
  /// </summary>
  public class SoundManager : SingletonComponent<SoundManager> {

    public enum SoundType {
      SoundEffect,
      Music
    }

    [SerializeField] private List<SoundInfo> soundInfos = null;

    private AudioSource effectSource;
    private AudioSource musicSource;

    public bool IsMusicOn {
      // A key never set reads as 1, so both types start on.
      get { return PlayerPrefs.GetInt("music_on", 1) == 1; }
    }

    public bool IsSoundEffectsOn {
      get { return PlayerPrefs.GetInt("sound_effects_on", 1) == 1; }
    }

    protected override void Awake() {
      base.Awake();
      // Two sources, so an effect never cuts off the music.
      effectSource = gameObject.AddComponent<AudioSource>();
      musicSource = gameObject.AddComponent<AudioSource>();
      musicSource.loop = true;
    }

    private void Start() {
      PlayMusic();
    }

    public void Play(string id) {
      SoundInfo soundInfo = soundInfos.Find(info => info.id == id);
      // An unknown id, or one whose type is off, plays nothing.
      if (soundInfo == null || !(soundInfo.type == SoundType.Music ? IsMusicOn : IsSoundEffectsOn)) {
        return;
      }

      if (soundInfo.type == SoundType.Music) {
        musicSource.clip = soundInfo.audioClip;
        musicSource.Play();
      } else {
        effectSource.PlayOneShot(soundInfo.audioClip);
      }
    }

    public void SetSoundTypeOnOff(SoundType type, bool isOn) {
      PlayerPrefs.SetInt(type == SoundType.Music ? "music_on" : "sound_effects_on", isOn ? 1 : 0);

      // Turning effects off stops nothing already playing; it only blocks later calls.
      if (type == SoundType.Music) {
        if (isOn) {
          PlayMusic();
        } else {
          musicSource.Stop();
        }
      }
    }

    private void PlayMusic() {
      // The first Music entry is the scene's music.
      SoundInfo music = soundInfos.Find(info => info.type == SoundType.Music);
      if (music != null) {
        Play(music.id);
      }
    }

    [Serializable]
    public class SoundInfo {
      public string id;
      public AudioClip audioClip;
      public SoundType type;
    }

  }
}
