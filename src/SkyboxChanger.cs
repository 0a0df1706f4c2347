using UnityEngine;

public class SkyboxChanger : MonoBehaviour
{
    public Material[] skyboxes;

    // Use this for initialization
    void Start()
    {
        ChangeMySkybox();

    }

    // Update is called once per frame
    void Update()
    {
       
    }
    void ChangeMySkybox()
    {
        // The integer overload excludes the upper bound; an empty array still throws when indexed.
        int rand = Random.Range(0, skyboxes.Length);
        RenderSettings.skybox = skyboxes[rand];
    }
}
