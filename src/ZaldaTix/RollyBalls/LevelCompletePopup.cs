/*
 * Level-complete popup: it fills its texts from the show data, saves the level number for the menu
 * screen, and LoadMenu returns to the Menu scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


namespace ZaldaTix.RollyBalls {
  public class LevelCompletePopup : Popup {

    [Space]
    [SerializeField] private Text levelNumberText = null;
    [SerializeField] private Text scoreText = null;
    [SerializeField] private Text ballIncreaseText = null;

    /// <summary>
    /// inData must hold three boxed ints in this order: level, score, balls reward. Any other type
    /// throws InvalidCastException on unboxing.
    /// </summary>
    public override void OnShowing(object[] inData) {
      base.OnShowing(inData);

      // Set based on inData
      int level = (int)inData[0];
      int score = (int)inData[1];
      int ballsReward = (int)inData[2];

      levelNumberText.text = "关卡 " + level;
      // The menu reads this key back and shows it plus one.
      PlayerPrefs.SetInt("_levelNum", level);
      scoreText.text = "分数:  " + score;

      // A reward of 0 hides the text; its text is still set.
      ballIncreaseText.gameObject.SetActive(ballsReward > 0);
      ballIncreaseText.text = "+" + ballsReward + " 球!";
    }

    public void LoadMenu() {
      SceneManager.LoadScene("Menu");
    }

  }
}
