/*
 * Swaps the scene's global render settings to flat grey ambient light with no skybox while this
 * object exists. Start snapshots every listed RenderSettings value into the save fields before
 * changing anything, and OnDestroy writes the whole snapshot back. Any other edits made to these
 * settings in between are overwritten on destroy.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class WorldLighning : MonoBehaviour
{

    /* Storage for the scene's original render settings, so that they can be
     * 're-applied' when this script is destroyed.
     */
    private Color saveambientEquatorColor;
    private Color saveambientGroundColor;
    private float saveambientIntensity;
    private Color saveambientLight;
    private AmbientMode saveambientMode;
    private SphericalHarmonicsL2 saveambientProbe;
    private Color saveambientSkyColor;
    private Cubemap savecustomReflection;
    private DefaultReflectionMode savedefaultReflectionMode;
    private int savedefaultReflectionResolution;
    private float saveflareFadeSpeed;
    private float saveflareStrength;
    private bool savefog;
    private Color savefogColor;
    private float savefogDensity;
    private float savefogEndDistance;
    private FogMode savefogMode;
    private float savefogStartDistance;
    private float savehaloStrength;
    private int savereflectionBounces;
    private float savereflectionIntensity;
    private Material saveskybox;
    /// <summary>
    /// Must run before any RenderSettings change, or the changed values would be what gets
    /// restored. ambientProbe is a struct and is copied, but the skybox material and reflection
    /// cubemap are stored as references to the same objects.
    /// </summary>
    void SaveRenderSettings()
    {
        saveambientEquatorColor = RenderSettings.ambientEquatorColor;
        saveambientGroundColor = RenderSettings.ambientGroundColor;
        saveambientIntensity = RenderSettings.ambientIntensity;
        saveambientLight = RenderSettings.ambientLight;
        saveambientMode = RenderSettings.ambientMode;
        saveambientProbe = RenderSettings.ambientProbe;
        saveambientSkyColor = RenderSettings.ambientSkyColor;
        savecustomReflection = RenderSettings.customReflection;
        savedefaultReflectionMode = RenderSettings.defaultReflectionMode;
        savedefaultReflectionResolution = RenderSettings.defaultReflectionResolution;
        saveflareFadeSpeed = RenderSettings.flareFadeSpeed;
        saveflareStrength = RenderSettings.flareStrength;
        savefog = RenderSettings.fog;
        savefogColor = RenderSettings.fogColor;
        savefogDensity = RenderSettings.fogDensity;
        savefogEndDistance = RenderSettings.fogEndDistance;
        savefogMode = RenderSettings.fogMode;
        savefogStartDistance = RenderSettings.fogStartDistance;
        savehaloStrength = RenderSettings.haloStrength;
        savereflectionBounces = RenderSettings.reflectionBounces;
        savereflectionIntensity = RenderSettings.reflectionIntensity;
        saveskybox = RenderSettings.skybox;
    }
    /// <summary>
    /// Writes every field back in the same order it was saved, undoing the skybox and ambient
    /// changes from Start along with anything else changed since.
    /// </summary>
    void RestoreRenderSettings()
    {
        RenderSettings.ambientEquatorColor = saveambientEquatorColor;
        RenderSettings.ambientGroundColor = saveambientGroundColor;
        RenderSettings.ambientIntensity = saveambientIntensity;
        RenderSettings.ambientLight = saveambientLight;
        RenderSettings.ambientMode = saveambientMode;
        RenderSettings.ambientProbe = saveambientProbe;
        RenderSettings.ambientSkyColor = saveambientSkyColor;
        RenderSettings.customReflection = savecustomReflection;
        RenderSettings.defaultReflectionMode = savedefaultReflectionMode;
        RenderSettings.defaultReflectionResolution = savedefaultReflectionResolution;
        RenderSettings.flareFadeSpeed = saveflareFadeSpeed;
        RenderSettings.flareStrength = saveflareStrength;
        RenderSettings.fog = savefog;
        RenderSettings.fogColor = savefogColor;
        RenderSettings.fogDensity = savefogDensity;
        RenderSettings.fogEndDistance = savefogEndDistance;
        RenderSettings.fogMode = savefogMode;
        RenderSettings.fogStartDistance = savefogStartDistance;
        RenderSettings.haloStrength = savehaloStrength;
        RenderSettings.reflectionBounces = savereflectionBounces;
        RenderSettings.reflectionIntensity = savereflectionIntensity;
        RenderSettings.skybox = saveskybox;
    }

    // Use this for initialization
    void Start()
    {
        // Called first so the snapshot holds the scene's own settings.
        SaveRenderSettings();

        // no skybox, pure sun lighting
        // https://docs.unity3d.com/Manual/Skybox.html
        // Just assigning null to the RenderSettings.skybox property is enough to change to a useful default native skybox.
        RenderSettings.skybox = null;

        // remove all light coming from skybox, only directional sun light left in our case
        // no need for ambient light script
        RenderSettings.ambientMode = AmbientMode.Flat;
        // In flat mode, this sky color is the single uniform ambient color, here an 80 percent
        // grey with alpha defaulting to 1.
        RenderSettings.ambientSkyColor = new Color(0.8f, 0.8f, 0.8f);
    }

    private void OnDestroy()
    {
        // Runs when the object is destroyed, including on scene unload, returning the lighting to
        // the values saved in Start.
        RestoreRenderSettings();
    }
}
