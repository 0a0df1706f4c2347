/*
 * Menu screen: Start shows the saved level number, and StartGame loads the Main scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MenuManager : MonoBehaviour
{
	public Text LevelText;
	int Level;
	void Start(){
    Level = PlayerPrefs.GetInt("_levelNum",0);
    // _levelNum defaults to 0, which shows as 关卡 1; a saved 3 shows 关卡 4.
    LevelText.text = "关卡 " + (Level + 1);
	}
	void Update(){
		
	}

	public void StartGame(){
    SceneManager.LoadScene("Main");
	}

    public void MoreGame() {

    }

    public void Share() {

    }

    public void RateUs() {

    }
}
