/*
 * Post-process that blits each camera frame through one material shared statically by all
 * instances. The material is loaded from Resources on the first Set call, and Start calls Set only
 * while it is still missing.
 */
using UnityEngine;

// Simple component to set _Gamma accordingly to public editable variable
public class CGammaCorrection : MonoBehaviour
{
    public float m_Gamma = 1f;

    void Start()
    {
        if (m_GammaMat == null)
            Set(m_Gamma);
    }

    public void Set(float Gamma)
    {
        if (m_GammaMat == null)
        {
            m_GammaMat = Resources.Load("Materials/GammaCorrection") as Material;
            m_GammaMat.shader = Shader.Find("Hidden/GammaCorrection");
        }
        m_Gamma = Gamma;
    }

    void OnRenderImage(RenderTexture Src, RenderTexture Dest)
    {
        m_GammaMat.SetFloat("_Gamma", m_Gamma);
        Graphics.Blit(Src, Dest, m_GammaMat);
    }

    static Material m_GammaMat = null;
}
