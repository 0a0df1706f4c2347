/*
 * Lazily provides one shared GameMange: Instance reuses the cached object, else the first found in
 * the scene, else a new GameObject with one added. Pause writes its Music and IsStop flags.
 */
using UnityEngine;
public class GameMange : MonoBehaviour
{
    public static GameMange Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<GameMange>();
                if (instance == null)
                {
                    instance = new GameObject("GameMange").AddComponent<GameMange>();
                }
            }
            return instance;
        }
    }

    private static GameMange instance;

    public bool Music;
    public bool IsStop;

    public string MusicName;


}
