/*
 * Exposes Application.Quit as a public method that event hooks can call.
 */
using UnityEngine;

public class UICommunicator : MonoBehaviour
{
    public void QuitGame()
    {
        Application.Quit();
    }
   

}
