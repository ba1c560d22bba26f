/*
 * Describes text fonts and localized text entries for the GUI. CTooFont holds layout and style
 * settings. CVarFont adds a name, a font reference and a background image that it loads by name.
 * CTooFont2D and CTooFontEx fill in defaults for plain and extended fonts, and CTooFontEx also
 * fetches a GUIStyle from the skin. CCodeText keeps a text code with two alternate strings, and
 * ParseReference replaces "[>code]" markers in them with the matching alternate of another code.
 */
using System;
using UnityEngine;

/// <summary>
/// Font description that also carries a name, a CTooFontEx reference and a background image. Call
/// Release when done so the image it loaded is released.
/// </summary>
public class CVarFont : CTooFont
{
    public string m_Name = string.Empty;
    public CTooFontEx m_pFont;
    public string m_BackgroundName = string.Empty;
    public CImage m_Background;

    // Methods
    //////////

    public CVarFont()
    {
    }

    /// <summary>
    /// Builds an extended font from another. CopyFrom first copies the other's background
    /// reference, and the last step then replaces it with a fresh CImage.Get by name, or null when
    /// no name is set.
    /// </summary>
    public CVarFont(CVarFont Font)
    {
        CopyFrom(Font);
        // Turns the copied relative line height into an absolute one: 1.05 with m_Height 32 gives
        // 33.6. Copying from a font that was already built this way multiplies the height again.
        m_LineHeight *= m_Height;
        m_Type = EType.e_Type_Extended;
        m_Background = m_BackgroundName.Length > 0 ? CImage.Get(m_BackgroundName, true, false) : null;
    }

    /// <summary>
    /// Releases the image only once, because it nulls the field, so a second call does nothing.
    /// </summary>
    public void Release()
    {
        if (m_Background != null)
        {
            m_Background.Release();
            m_Background = null;
        }
    }

    /// <summary>
    /// Copies the background by reference, so both fonts share one CImage. The copy constructor
    /// swaps it for its own instance.
    /// </summary>
    public void CopyFrom(CVarFont Other)
    {
        base.CopyFrom(Other);
        m_Name = Other.m_Name;
        m_pFont = Other.m_pFont;
        m_BackgroundName = Other.m_BackgroundName;
        m_Background = Other.m_Background;
    }

    /// <summary>
    /// Resets the base settings and the names, but leaves m_Background alone, so the image still
    /// needs Release.
    /// </summary>
    public void Clear()
    {
        base.Clear();
        m_Name = string.Empty;
        m_pFont = null;
        m_BackgroundName = string.Empty;
    }
}

/// <summary>
/// Base font settings shared by every font variant. The EType value tells how far a derived class
/// has filled them in.
/// </summary>
public class CTooFont : CChainElement
{
    [Flags]
    public enum EFlag
    {
        e_Wrap = 0x1,
        e_FixedWidth = 0x2,
        e_Render3d = 0x4
    }
    
    public enum EType
    {
        e_Type_Base = 0x0,
        e_Type_2D = 0x1,
        e_Type_3D = 0x2,
        e_Type_Extended = 0x3
    }

    public enum EBackgroundType
    {
        e_Rectangle = 0x0,
        e_Circle = 0x1,
        e_Specified = 0x2,
        e_NoBg = 0x3
    }

    /// <summary>
    /// Not every setting is reset by Clear. Width, height, colors, justification and padding keep
    /// their field defaults until a derived constructor or CopyFrom sets them.
    /// </summary>
    public CTooFont.EType m_Type;
    public float m_Width;
    public float m_Height;
    public float m_LineHeight;    // % of Height
    public float m_LineUp;
    public float m_AddSpace;
    public float m_MaxWidth;
    public CTooFont.EFlag m_Flag;
    /// <summary>
    /// Has its own instance per font. CopyFrom copies into it rather than sharing the other font's
    /// rectangle.
    /// </summary>
    public CRectangle m_Padding = new CRectangle();
    public Color m_BackgroundColor;

    // Fx Map
    public Color m_Color;
    public Color m_ImageColor;

    public CGui.EAlign m_JustifyH;
    public CGui.EAlign m_JustifyV;

    public CTooFont.EBackgroundType m_BackgroundType;
    public float m_Shadow;
    public bool m_AutoShrink;
    public bool m_NoSymbolSelected;

    /// <summary>
    /// Copies every setting, plus the padding by value. The chain links inherited from
    /// CChainElement are not touched.
    /// </summary>
    public void CopyFrom(CTooFont Other)
    {
        m_Type = Other.m_Type;
        m_Width = Other.m_Width;
        m_Height = Other.m_Height;
        m_LineHeight = Other.m_LineHeight;
        m_LineUp = Other.m_LineUp;
        m_AddSpace = Other.m_AddSpace;
        m_MaxWidth = Other.m_MaxWidth;
        m_Flag = Other.m_Flag;
        m_BackgroundColor = Other.m_BackgroundColor;
        m_Color = Other.m_Color;
        m_ImageColor = Other.m_ImageColor;
        m_JustifyH = Other.m_JustifyH;
        m_JustifyV = Other.m_JustifyV;
        m_BackgroundType = Other.m_BackgroundType;
        m_Shadow = Other.m_Shadow;
        m_Padding.CopyFrom(Other.m_Padding);
        m_AutoShrink = Other.m_AutoShrink;
        m_NoSymbolSelected = Other.m_NoSymbolSelected;
    }

    public CTooFont()
    {
        Clear();
    }

    /// <summary>
    /// Wrapping and every other flag are off after this. Wrapping comes back only through
    /// CTooFont2D. The large m_MaxWidth keeps the width limit out of the way until someone sets
    /// one.
    /// </summary>
    public void Clear()
    {
        m_LineUp = 0;
        m_Type = EType.e_Type_Base;
        m_Flag = 0;
        m_Shadow = 0;
        m_AddSpace = 2;
        m_AutoShrink = true;
        m_NoSymbolSelected = false;
        m_MaxWidth = 99999f;
    }
}

public class CTooFont2D : CTooFont
{
    public EStatus m_Status;

    /// <summary>
    /// The name is not used at this level. Here the line height is stored already scaled, as 32 ×
    /// 1.05 = 33.6, not as a fraction.
    /// </summary>
    public CTooFont2D(string Name)
    {
        m_Status = EStatus.STATUS_OK;
        m_Color = Color.white;
        m_BackgroundColor = Color.black;
        m_Type = CTooFont.EType.e_Type_2D;
        m_JustifyH = CGui.EAlign.e_Left;
        m_JustifyV = CGui.EAlign.e_Left;
        m_Width = 32;
        m_Height = 32;
        m_LineHeight = m_Height * 1.05f;
        m_LineUp = 0;
        // Wrapping is switched on here, after the base constructor has run Clear.
        m_Flag |= CTooFont.EFlag.e_Wrap;
    }
}

public class CTooFontEx : CTooFont2D
{
    public const string es_DefaultFont = "BigFont";

    public float m_ShaderTime;
    public GUIStyle m_GuiStyle;
    public CImage m_pShaderBg;

    /// <summary>
    /// Undoes the wrapping that CTooFont2D enabled and binds a GUIStyle from CGui.m_GuiSkin. A null
    /// name leaves m_GuiStyle null.
    /// </summary>
    public CTooFontEx(string Name = es_DefaultFont) : base(Name)
    {
        m_ShaderTime = 0;
        m_Type = EType.e_Type_Extended;
        m_BackgroundType = EBackgroundType.e_Rectangle;
        m_Flag &= ~CTooFont.EFlag.e_Wrap;
        if (Name != null)
        {
            try
            {
                m_GuiStyle = CGui.m_GuiSkin.GetStyle(Name);
            }
            catch
            {
                // Any exception from the lookup is treated as a missing style, and the style named
                // by es_DefaultFont is used instead.
                Debug.LogWarningFormat("Can't find GuiStyle '{0}' for Font, so using default style '{1}'{2}", Name, es_DefaultFont, CMenuItem.GetCurrentParsedItemInfo());
                m_GuiStyle = CGui.m_GuiSkin.GetStyle(es_DefaultFont);
            }
        }
    }

    /// <summary>
    /// Releases the shader background image and nulls it, so repeated calls are harmless.
    /// </summary>
    public void Dispose()
    {
        if (m_pShaderBg != null)
        {
            m_pShaderBg.Release();
            m_pShaderBg = null;
        }
    }
}

/// <summary>
/// A localized string identified by m_Code, with es_NbAlt alternates. GetText picks index 1 for the
/// feminine form and index 0 otherwise.
/// </summary>
public class CCodeText : CChainElement
{
    public const int es_NbAlt = 2;
    public string m_Code;
    public string[] m_Text;
    public string[] m_EnglishText;
    public bool m_Used;
    public bool m_Feminine = false;

    public CCodeText()
    {
    }

    /// <summary>
    /// Must run before Clear, Reset or ParseReference, because they index the arrays it allocates.
    /// </summary>
    public void Init()
    {
        m_Text = new string[es_NbAlt];
        m_EnglishText = new string[es_NbAlt];
    }

    public void Clear()
    {
        for (int i = 0; i < es_NbAlt; i++)
            m_Text[i] = null;
    }

    /// <summary>
    /// Shares Other's m_Text array instead of copying it, so later writes through either object
    /// affect both. m_EnglishText and m_Feminine are not copied.
    /// </summary>
    public void Set(CCodeText Other)
    {
        m_Code = Other.m_Code;
        m_Text = Other.m_Text;
        m_Used = Other.m_Used;
    }

    /// <summary>
    /// Restores every alternate from m_EnglishText and marks the entry unused.
    /// </summary>
    public void Reset()
    {
        for (int i = 0; i < m_Text.Length; i++)
            m_Text[i] = m_EnglishText[i];
        m_Used = false;
    }

    /// <summary>
    /// Expands "[&gt;code]" markers in place. For "A [&gt;X] B" the loop appends "A ", takes "X"
    /// between positions 4 and 5, and appends X's text of the same alternate, or "X" itself when no
    /// such code exists. It then appends the tail " B" that starts at End+1.
    /// </summary>
    public void ParseReference()
    {
        for (int i = 0; i < es_NbAlt; i++)
        {
            string Text = m_Text[i];

            int Start = Text.IndexOf("[>");
            if (Start < 0)
                continue;

            string Result = string.Empty;
            int End = 0;
            CCodeText Code = null;
            while (true)
            {
                Result += Text.Substring(End, Start - End);

                // A marker sitting in the last two characters can't hold a code, so it counts as
                // having no closing bracket.
                End = Start >= Text.Length - 2 ? -1 : Text.IndexOf(']', Start + 2);
                if (End < 0)
                {
                    Debug.LogWarningFormat("Found '[>' but not ']' in '{0}' (in Language file)", Text);
                    break;
                }

                Start += 2;

                string RefLang = Text.Substring(Start, End - Start);
                Code = CMenuSys.GetCodeText(RefLang, false);
                Result += Code != null ? Code.m_Text[i] : RefLang;
                Start = Text.IndexOf("[>", End);

                // Moves past the ']' so that the tail copy and the next Substring begin just after
                // the marker.
                End++;

                if (Start < 0)
                {
                    if (End < Text.Length)
                        Result += Text.Substring(End);

                    break;
                }
            }
            // Keeps the index being written, because the loop below may advance i.
            int Num = i;

            // When the referenced code's alternates are the same string object and the own texts
            // match, the following alternates get the same result. Advancing i also skips reparsing them.
            if (Code != null)
                while (i < es_NbAlt-1 && object.ReferenceEquals(Code.m_Text[i], Code.m_Text[i + 1]) && Text == m_Text[i + 1])
                {
                    // This also advances the outer for loop, so the copied alternates are not
                    // expanded a second time.
                    i++;
                    m_Text[i] = Result;
                }

            m_Text[Num] = Result;
        }
    }

    public string GetText(bool Female = false)
    {
        return m_Text[Female ? 1 : 0];
    }
}
