using UnityEngine;

/// <summary>
/// This script moves the skybox. Attach it to the gameobject with a Main Camera and skybox
/// will move every frame.
/// </summary>
public class MovingSkybox : MonoBehaviour
{
    public Material SkyboxMaterial;
    public float MovingSpeed = 5f;
    private float initRotation;


    void Start()
    {
        // The starting rotation is kept because the material is edited directly, and that change
        // would outlive play mode unless restored on quit.
        initRotation = SkyboxMaterial.GetFloat("_Rotation");
    }

    void Update()
    {
        float currentValue = SkyboxMaterial.GetFloat("_Rotation");
        float newValue = currentValue + MovingSpeed * Time.deltaTime;
        // Wraps to keep the angle in about 0 to 360; one subtraction is enough while a single
        // frame adds under 360 degrees.
        if (newValue > 360) newValue -= 360;

        SkyboxMaterial.SetFloat("_Rotation", newValue);
    }

    void OnApplicationQuit()
    {
        SkyboxMaterial.SetFloat("_Rotation", initRotation);
    }
}
