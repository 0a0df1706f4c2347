/*
 * Pause and music controls. StopGame freezes time with Time.timeScale 0, shows Bg and raises the
 * shared IsStop flag, and GoOn reverses all three. MusicOn and MusicOff store the choice in
 * GameMange.Music, toggle BgMusic's first child and swap which music button is shown.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ZaldaTix.RollyBalls {
  public class Pause : MonoBehaviour {

    public GameObject Bg;
    public GameObject MusicOnObj;
    public GameObject MusicOffObj;
    public GameObject BgMusic;

    public void StopGame() {
      GameMange.Instance.IsStop = true;
      Debug.Log(GameMange.Instance.IsStop);
      Time.timeScale = 0;
      Bg.SetActive(true);
    }

    public void GoOn() {
      Time.timeScale = 1;
      Bg.SetActive(false);
      GameMange.Instance.IsStop = false;
    }

    public void MusicOn() {
      GameMange.Instance.Music = true;
      // BgMusic must have at least one child, or GetChild throws.
      BgMusic.transform.GetChild(0).gameObject.SetActive(true);
      MusicOffObj.SetActive(false);
      MusicOnObj.SetActive(true);
    }
    public void MusicOff() {
      GameMange.Instance.Music = false;
      BgMusic.transform.GetChild(0).gameObject.SetActive(false);
      MusicOffObj.SetActive(true);
      MusicOnObj.SetActive(false);
    }
  }
}
