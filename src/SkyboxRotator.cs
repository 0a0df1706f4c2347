/*
 * Sets the current skybox's _Rotation to elapsed seconds times RotationPerSecond, so it turns
 * steadily.
 */
using UnityEngine;

public class SkyboxRotator : MonoBehaviour
{
    public float RotationPerSecond = 1f;
    
    void Update()
    {
        RenderSettings.skybox.SetFloat("_Rotation", Time.time * RotationPerSecond);
    }
}
