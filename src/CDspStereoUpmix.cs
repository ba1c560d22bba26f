/*
 * Spreads a stereo signal over surround speakers inside Unity's audio filter callback, which
 * passes interleaved samples as one frame of NbChannels values after another. Each frame's left
 * and right samples are scaled in place. The center and back channels are then overwritten from
 * those scaled values, so anything already on them is replaced. The private enums give each
 * layout's channel offsets within a frame. Layouts with fewer than four channels pass through
 * unchanged.
 */
using UnityEngine;

public class CDspStereoUpmix : MonoBehaviour
{
    public float m_BackScale = 0.9f;
    public float m_BassScale = 0.5f;
    public float m_CenterScale = 0.5f;
    public float m_GlobalScale = 0.9f;
    public float m_StereoScale = 1f;

    private void OnAudioFilterRead(float[] Data, int NbChannels)
    {
        // Six or more channels use the 5.1 offsets; the bass slot and any channels past the sixth
        // are left as they are.
        if (NbChannels >= 0x6)
        {
            for (var i = 0; i < Data.Length; i += NbChannels)
            {
                Data[i] *= m_GlobalScale;
                Data[i + (int)EChannel6.e_Right] *= m_GlobalScale;
                // Example with the default scales: left 0.5 and right 0.3 become 0.45 and 0.27, so
                // center is (0.45 + 0.27) * 0.5 = 0.36 and back left is 0.45 * 0.9 = 0.405.
                Data[i + (int)EChannel6.e_Center] = (Data[i] + Data[i + (int)EChannel6.e_Right]) * m_CenterScale;
                Data[i + (int)EChannel6.e_BackLeft] = Data[i] * m_BackScale;
                Data[i + (int)EChannel6.e_BackRight] = Data[i + (int)EChannel6.e_Right] * m_BackScale;
            }
        }
        else
        {
            if (NbChannels >= 0x5)
            {
                for (var i = 0; i < Data.Length; i += NbChannels)
                {
                    Data[i] *= m_GlobalScale;
                    Data[i + (int)EChannel5.e_Right] *= m_GlobalScale;
                    Data[i + (int)EChannel5.e_Center] = (Data[i] + Data[i + (int)EChannel5.e_Right]) * m_CenterScale;
                    Data[i + (int)EChannel5.e_BackLeft] = Data[i] * m_BackScale;
                    Data[i + (int)EChannel5.e_BackRight] = Data[i + (int)EChannel5.e_Right] * m_BackScale;
                }
            }
            else if (NbChannels >= 0x4)
            {
                // The quad layout has no center slot, so only the back pair is derived from the
                // front pair.
                for (var i = 0; i < Data.Length; i += NbChannels)
                {
                    Data[i] *= m_GlobalScale;
                    Data[i + (int)EChannel4.e_Right] *= m_GlobalScale;
                    Data[i + (int)EChannel4.e_BackLeft] = Data[i] * m_BackScale;
                    Data[i + (int)EChannel4.e_BackRight] = Data[i + (int)EChannel4.e_Right] * m_BackScale;
                }
            }
        }
    }

    private enum EChannel4
    {
        e_Left,
        e_Right,
        e_BackLeft,
        e_BackRight
    }


    private enum EChannel5
    {
        e_Left,
        e_Right,
        e_Center,
        e_BackLeft,
        e_BackRight
    }


    private enum EChannel6
    {
        e_Left,
        e_Right,
        e_Center,
        e_Bass,
        e_BackLeft,
        e_BackRight
    }
}
