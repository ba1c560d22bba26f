/*
 * Swaps the scene's global lighting settings for menu ones while the component is enabled, and
 * puts them back when it is disabled. OnEnable saves every setting it may touch, forces skybox
 * ambient light, and picks custom or skybox reflections. It assigns the sun and skybox only when
 * those fields are set, and OnDisable restores them under the same conditions.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class CMenuCamera : MonoBehaviour
{
    public Material m_SkyboxMaterial;
    public Light m_SunSource;
    public Cubemap m_CustomReflection;

    internal Material m_SkyboxMaterialBak;
    internal Light m_SunSourceBak;
    internal float m_AmbientIntensityBak;
    internal float m_ReflectionIntensityBak;
    internal AmbientMode m_AmbientModeBak;
    internal DefaultReflectionMode m_DefaultReflectionModeBak;
    internal Cubemap m_CustomReflectionBak;

    /// <summary>
    /// A negative value leaves the scene's intensity untouched, both on enable and on disable.
    /// </summary>
    public float m_AmbientIntensity = -1f;
    public float m_ReflectionIntensity = -1f;

    void OnEnable()
    {
        m_SkyboxMaterialBak = RenderSettings.skybox;
        m_SunSourceBak = RenderSettings.sun;
        m_AmbientIntensityBak = RenderSettings.ambientIntensity;
        m_ReflectionIntensityBak = RenderSettings.reflectionIntensity;
        m_AmbientModeBak = RenderSettings.ambientMode;
        m_DefaultReflectionModeBak = RenderSettings.defaultReflectionMode;
        m_CustomReflectionBak = RenderSettings.customReflection;

        RenderSettings.ambientMode = AmbientMode.Skybox;
        RenderSettings.defaultReflectionMode = m_CustomReflection != null ? DefaultReflectionMode.Custom : DefaultReflectionMode.Skybox;
        if (m_CustomReflection != null)
            RenderSettings.customReflection = m_CustomReflection;

        if (m_SunSource != null)
            RenderSettings.sun = m_SunSource;

        if (m_SkyboxMaterial != null)
        {
            RenderSettings.skybox = m_SkyboxMaterial;
            // Applies the intensity overrides before the environment lighting is recomputed from
            // the new skybox.
            OnPreRender();
            DynamicGI.UpdateEnvironment();
        }
    }

    void OnPreRender() // Need to call it in OnPreRender as scene file can change the intensity but using onEnable only once
    {
        if (m_AmbientIntensity >= 0)
            RenderSettings.ambientIntensity = m_AmbientIntensity;
        if (m_ReflectionIntensity >= 0)
            RenderSettings.reflectionIntensity = m_ReflectionIntensity;
    }

    void OnDisable()
    {
        if (m_SunSource != null)
            RenderSettings.sun = m_SunSourceBak;

        if (m_SkyboxMaterial != null)
        {
            RenderSettings.skybox = m_SkyboxMaterialBak;
            DynamicGI.UpdateEnvironment();
        }

        if (m_AmbientIntensity >= 0)
            RenderSettings.ambientIntensity = m_AmbientIntensityBak;
        if (m_ReflectionIntensity >= 0)
            RenderSettings.reflectionIntensity = m_ReflectionIntensityBak;

        // These three are restored unconditionally, since OnEnable always overwrites both modes.
        RenderSettings.ambientMode = m_AmbientModeBak;
        RenderSettings.defaultReflectionMode = m_DefaultReflectionModeBak;
        RenderSettings.customReflection = m_CustomReflectionBak;
    }
}
