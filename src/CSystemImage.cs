/*
 * Resamples textures with a bicubic-style filter and builds mip chains with it. Scale maps each
 * destination pixel back to a source position and gathers a 4x4 neighbourhood clamped to the
 * edges. It interpolates four rows horizontally, then the four results vertically. The sharpness
 * reaches the scalar InterpolateCubic through the static m_BicubicSharpness, which Scale sets and
 * leaves set. CreateBicubicMipmap calls Scale at 0.5 once per level, building each level from the
 * one computed before it.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public static class CSystemImage
{
    static public float m_BicubicSharpness = 1.75f;
    public const float es_DefaultBicubicSharpness = 1.75f;

    /// <summary>
    /// The curve passes through v0 at Fraction 0 and vp1 at 1, and A, scaled by the sharpness,
    /// weights a fourth-degree term. Example: vm1 0, v0 0, vp1 1, vp2 1 gives A 0, B 0.5, C -1, D
    /// 1.5, so Fraction 0.5 yields -0.125 + 0.375 + 0.25 = 0.5.
    /// </summary>
    static public float InterpolateCubic( float vm1, float v0, float vp1, float vp2, float Fraction )
    {
        float A = ( v0 - vm1 + vp1 - vp2 ) * m_BicubicSharpness;

        float B = ( vp1 - vm1 ) * 0.5f;
        float C = 0.5f * ( vp2 + 3.0f * ( v0 - vp1 ) - vm1 ) - 2.0f * A;
        float D = 0.5f * ( vp1 + vm1 ) - v0 - A - C;

        return ( ( ( ( ( A * Fraction ) + C ) * Fraction ) + D ) * Fraction + B ) * Fraction + v0;
    }

    /// <summary>
    /// Only RGB is interpolated when HasAlpha is false, so alpha stays 1 (opaque).
    /// </summary>
    static public Color InterpolateCubic( Color v0, Color v1, Color v2, Color v3, float Fraction, bool HasAlpha )
    {
        Color Out = new Color( 0, 0, 0, 1 );
        int NbComponents = ( HasAlpha ) ? 4 : 3;

        for ( int i = 0; i < NbComponents; i++ )
        {
            Out[i] = InterpolateCubic( v0[i], v1[i], v2[i], v3[i], Fraction );
        }

        return Out;
    }

    static public Texture2D Scale( this Texture2D Src, float Coeff, bool HasAlpha = false, float Sharpness = es_DefaultBicubicSharpness, int Mipmap = 0, Color[] SrcPixels = null, Color[] OutPixels = null )
    {
        // Each mip level halves the side, floored and kept at least 1: a 256 wide texture is 32
        // wide at Mipmap 3.
        int SrcWidth = Mathf.Max( 1, Src.width >> Mipmap );
        int SrcHeight = Mathf.Max( 1, Src.height >> Mipmap );

        // use the coefficient here so we can make it bigger or smaller; a caller's buffer (a mip
        // level) has the floored size, at least 1
        int DstWidth = ( OutPixels == null ) ? Mathf.RoundToInt( SrcWidth * Coeff ) : Mathf.Max( 1, (int)( SrcWidth * Coeff ) );
        int DstHeight = ( OutPixels == null ) ? Mathf.RoundToInt( SrcHeight * Coeff ) : Mathf.Max( 1, (int)( SrcHeight * Coeff ) );

        // Rounding can give 0 when shrinking a small texture, for example 3 * 0.1 = 0.3 rounds to
        // 0, and the method then returns null.
        if ( DstWidth < 1 || DstHeight < 1 )
        {
            Debug.LogWarningFormat( "Warning: Texture2D.Scale => size should be greater than 1 (got {0}x{1})\n", DstHeight, DstWidth );
            return null;
        }

        if ( SrcPixels == null )
        {
            SrcPixels = Src.GetPixels( Mipmap );
        }
        // Sets the shared sharpness, which stays in effect for later calls to InterpolateCubic
        // after this method returns.
        m_BicubicSharpness = Sharpness;

        // With a caller buffer the result is written into it and Src is returned unchanged instead
        // of a new texture.
        bool CanUseSrcPixelBuffer = ( OutPixels == null );
        if ( OutPixels == null )
        {
            OutPixels = new Color[DstWidth * DstHeight];
        }

        for ( int j = 0; j < DstHeight; ++j )
        {
            // Maps the destination row onto the source: SrcHeight 8, DstHeight 4, j 1 gives v 2,
            // so rows 1 to 4 are sampled; indices past the edges are clamped, repeating border
            // rows.
            float v = (float)( SrcHeight * j ) / DstHeight;

            int nY = (int)( v );

            int nY1 = Mathf.Max( nY - 1, 0 );
            int nY2 = Mathf.Min( nY + 1, SrcHeight - 1 );
            int nY3 = Mathf.Min( nY + 2, SrcHeight - 1 );

            float v2 = v - nY;
            // When shrinking, the fraction is pushed forward by 1 - Coeff; halving gives a whole
            // v, so v2 becomes 0.5 and each sample lands midway between rows nY and nY + 1.
            if ( Coeff < 1.0f )
            {
                v2 += 1.0f - Coeff;
            }

            for ( int i = 0; i < DstWidth; ++i )
            {
                float u = (float)( SrcWidth * i ) / DstWidth;

                int nX = (int)( u );

                int nX1 = Mathf.Max( nX - 1, 0 );
                int nX2 = Mathf.Min( nX + 1, SrcWidth - 1 );
                int nX3 = Mathf.Min( nX + 2, SrcWidth - 1 );

                float u2 = u - nX;
                if ( Coeff < 1.0f )
                {
                    u2 += 1.0f - Coeff;
                }


                Color cX1 = InterpolateCubic( CToo.GetPixel( Src, SrcPixels, nX1, nY1, Mipmap ), CToo.GetPixel( Src, SrcPixels, nX, nY1, Mipmap ), CToo.GetPixel( Src, SrcPixels, nX2, nY1, Mipmap ), CToo.GetPixel( Src, SrcPixels, nX3, nY1, Mipmap ), u2, HasAlpha );
                Color cX2 = InterpolateCubic( CToo.GetPixel( Src, SrcPixels, nX1, nY, Mipmap ), CToo.GetPixel( Src, SrcPixels, nX, nY, Mipmap ), CToo.GetPixel( Src, SrcPixels, nX2, nY, Mipmap ), CToo.GetPixel( Src, SrcPixels, nX3, nY, Mipmap ), u2, HasAlpha );
                Color cX3 = InterpolateCubic( CToo.GetPixel( Src, SrcPixels, nX1, nY2, Mipmap ), CToo.GetPixel( Src, SrcPixels, nX, nY2, Mipmap ), CToo.GetPixel( Src, SrcPixels, nX2, nY2, Mipmap ), CToo.GetPixel( Src, SrcPixels, nX3, nY2, Mipmap ), u2, HasAlpha );
                Color cX4 = InterpolateCubic( CToo.GetPixel( Src, SrcPixels, nX1, nY3, Mipmap ), CToo.GetPixel( Src, SrcPixels, nX, nY3, Mipmap ), CToo.GetPixel( Src, SrcPixels, nX2, nY3, Mipmap ), CToo.GetPixel( Src, SrcPixels, nX3, nY3, Mipmap ), u2, HasAlpha );

                OutPixels[( j * DstWidth ) + i] = InterpolateCubic( cX1, cX2, cX3, cX4, v2, HasAlpha );

            }
        }

        if ( CanUseSrcPixelBuffer )
        {
            // Created without mipmaps; Apply(false, false) uploads the pixels without computing
            // mips and keeps the texture readable.
            Texture2D Ret = new Texture2D( DstWidth, DstHeight, TextureFormat.RGBA32, false );
            Ret.SetPixels( OutPixels );
            Ret.Apply( false, false );
            return Ret;
        }

        return Src;
    }

    static public Texture2D CreateBicubicMipmap( this Texture2D Tex, bool HasAlpha, float Sharpness = es_DefaultBicubicSharpness, bool Apply = false )
    {
        Color[] Last = Tex.GetPixels();

        for ( int Mip = 1; Mip < Tex.mipmapCount; Mip++ )
        {
            // Each side of a level is at least 1, down to the last 1x1 level.
            int nbPixels = ( Mathf.Max( 1, Tex.width >> Mip ) * Mathf.Max( 1, Tex.height >> Mip ) );

            Color[] Pixels = new Color[nbPixels];

            // Scaling by 0.5 from level Mip - 1 matches the size of level Mip because both floor the
            // halved size.
            Tex.Scale( 0.5f, HasAlpha, Sharpness, Mip - 1, Last, Pixels );

            Tex.SetPixels( Pixels, Mip );
            // The next level is scaled from this computed level, not from the texture's existing
            // data for it.
            Last = Pixels;
        }

        return Tex;
    }
}
