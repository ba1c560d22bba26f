/*
 * Immediate-mode GUI layer over Unity's OnGUI that lets callers draw in a fixed virtual space and
 * converts that space to pixels. The virtual space is 960×720, or 1280 wide for 16:9 screens.
 * ComputeContext derives a scale and an offset for each screen mode. When the scale is small, the
 * conversion goes into GUI.matrix and the Auto helpers pass coordinates through unchanged;
 * otherwise each helper converts its values itself. Per frame the order is UpdateMousePos, then
 * SetContext or ResetMatrix, then balanced SetRelativeGuiMatrix push and pop pairs around drawing
 * calls such as Text, Print, Draw9Cell and DrawTooltip. All of these share static state (scale,
 * offsets, text zone, print cursor, tooltip fields and the relative stack), so results depend on
 * call order.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// MonoBehaviour whose running instance supplies the skins and the camera; almost everything else
/// is static and shared.
/// </summary>
public class CGui : MonoBehaviour {
/// <summary>
/// e_Up and e_Down reuse the values of e_Left and e_Right, so the one switch in Align serves both
/// axes. Vertical code passes e_Right to mean bottom, as Text(Rect) does.
/// </summary>
public enum EAlign : int {
	e_Left		= 0,
	e_Center	= 1, 
	e_Right		= 2,

	e_Up		= 0,
	e_Down		= 2,
}


/// <summary>
/// Selects how SetRelativeGuiMatrix treats its position. e_Direct uses it as given. e_Push composes
/// it with the active panel and saves that panel on the stack. e_Pop restores a saved panel without
/// applying customization.
/// </summary>
public enum ERelativeMatrixMode {
	e_Direct = 0,
	e_Push = 1,
	e_Pop = 2,
}

/// <summary>
/// Indexes the second dimension of m_Hud and m_ButtonStateExt; e_Nb is the count of states, not a
/// state.
/// </summary>
public enum EButtonState : int {
	e_Normal	= 0,
	e_Hover		= 1,
	e_Active	= 2,
	e_Disabled	= 3,

	e_Nb		= 4,
}

/// <summary>
/// Argument to SetToolTip: e_Yes forces the tooltip next to the cursor, e_Never forbids it, and
/// e_No defers to m_ToolTipAlwaysNextToCursor.
/// </summary>
public enum ENextToCursor : int {
	e_No		= 0,
	e_Yes		= 1,
	e_Never		= 2,
}

/// <summary>
/// Each value indexes m_Hud and m_HudFile, so this order and the file names in m_HudFile must stay
/// aligned. e_Nb gives the array length and is checked against m_HudFile at load.
/// </summary>
public enum EHud : int {
	e_Cell = 0,
	e_PadArrowTurnLeft = 1,
	e_PadArrowUp = 2,
	e_PadArrowTurnRight = 3,
	e_PadArrowLeft = 4,
	e_PadArrowDown = 5,
	e_PadArrowRight = 6,
	e_AttackStop = 7,
	e_Attack = 8,
	e_SelectAll = 9,
	e_HealthPotion = 10,
	e_ManaPotion = 11,
	e_Inventory = 12,
	e_TalentTree = 13,
	e_ChatLog = 14,
	e_Map = 15,
	e_Close = 16,
	e_MissingIcon = 17,
	e_Menu = 18,
	e_Crash = 19,
	e_CustomizeGUI = 20,
	e_InventoryIn = 21,
	e_InventoryOut = 22,
	e_InventoryDrop = 23,
	e_InventorySlot = 24,
	e_InventoryDetail = 25,
	e_MobFrame = 26,
	e_MobFrameBars = 27,
	e_MobFrameDetail = 28,
	e_MobFrameLevel = 29,
	e_ToonPortrait = 30,
	e_ToonSelected = 31,
	e_ToonAggro = 32,
	e_ToonHealth = 33,
	e_ToonMana = 34,
	e_ToonEmptyBar = 35,
	e_CoolDownHand = 36,
	e_ToonStun = 37,
	e_ToonInterrupted = 38,
	e_TalentPoint = 39,
	e_NotFighting = 40,
	e_AttackIndicator = 41,
	e_AbilityFrame = 42,
	e_AbilityHilight = 43,
	e_AbilityCD = 44,
	e_DotCD = 45,
	e_Macro1 = 46,
	e_Macro2 = 47,
	e_Void = 48,
	e_MapScroll = 49,
	e_MapCell = 50,
	e_MapCellOnSide = 51,
	e_MapParty = 52,
	e_MapPitAo = 53,
	e_MapPitSw = 54,
	e_MapPlate = 55,
	e_MapStair = 56,
	e_MapWall = 57,
	e_MapDoor = 58,
	e_MapBridge = 59,
	e_MapNextLevel = 60,
	e_MapColumn = 61,
	e_CastBar = 62,
	e_CastBarDetail = 63,
	e_CastBarFill = 64,
	e_CastBarDot = 65,
	e_CastShackle = 66,
	e_Confirm = 67,
	e_Cancel = 68,
	e_TalentNeedLeft = 69,
	e_TalentNeedUp = 70,
	e_TalentReroll = 71,
	e_TalentTreeBg = 72,
	e_ArrowUp = 73,
	e_ArrowLeft = 74,
	e_ArrowDown = 75,
	e_ArrowRight = 76,
	e_LoadingBar = 77,
	e_LoadingBarDetail = 78,
	e_CharacterSheetBg = 79,
	e_ChatLogBg = 80,
	e_LoadingBg = 81,
	e_GameName = 82,
	e_White = 83,
	e_ChatLogEntry = 84,
	e_MenuButton = 85,
	e_MenuButtonWide = 86,
	e_MenuButtonSmallWide = 87,
	e_MainBg = 88,
	e_MiscBg = 89,
	e_Incompatible = 90,
	e_MainCharacter = 91,

	e_Nb = 92,
}

/// <summary>
/// Virtual-space constants. A screen no wider than 16:9 is fitted to es_Width16_9 units across, and
/// a wider one to es_Height units tall. es_MaxRelativeStack sizes the push stack used by
/// SetRelativeGuiMatrix.
/// </summary>
public class EVirtual {
	public const float			es_Width = 960;
	public const float			es_Height = 720;
	public const float			es_GuiBaseHeight = 27;
	public const float			es_CursorSize = 40;
	public const float			es_IcoSize = 60;
	public const float			es_MobInfoBorder = 3;
	public const float			es_Width16_9 = 1280;
	public const float			es_16_9_BorderX = -160;
	public const float 			es_MaxRelativeStack = 3;
};

/// <summary>
/// User adjustment for a named panel, keyed by the Name given to SetRelativeGuiMatrix: an offset, a
/// scale factor and a visibility flag. m_Pos receives the final position each time the panel is
/// placed, and m_RenderOnThisFrame is set at the same moment.
/// </summary>
public class CCustomize
{
	public Vector2					m_Pos;
	public Vector2					m_Delta;
	public float 					m_Scale;
	public bool						m_Show;
	public bool						m_RenderOnThisFrame;
	
	public CCustomize() { m_Scale = 1; m_Show = true; }
	public CCustomize(Vector2 Delta, float Scale = 1, bool Show = true) { m_Delta = Delta; m_Scale = Scale; m_Show = Show; }
	/// <summary>
	/// True when any setting differs from the defaults of shown, scale 1 and zero offset;
	/// Approximately keeps tiny float differences from counting.
	/// </summary>
	public bool						Customized() {
		return !m_Show || !Mathf.Approximately(m_Scale, 1) || !Mathf.Approximately(m_Delta.x, 0) || !Mathf.Approximately(m_Delta.y, 0);
	}
}

/// <summary>
/// Cached conversion for one screen mode. The Base fields keep the offset and scale computed by
/// ComputeContext so that ResetMatrix and SetRelativeGuiMatrix can restore them. OnPreRender clears
/// m_Computed on a resize, so ResetMatrix recomputes lazily.
/// </summary>
public class CScreenConfig
{
	public float					m_BaseAddX;
	public float					m_BaseAddY;
	public float					m_BaseScaleX;
	public float					m_BaseScaleY;
	public float					m_LeftVisibleBorderVirtualX;
	public float					m_ScreenVirtualWidth;
	public Matrix4x4				m_GlobalScaleMatrix;
	public Matrix4x4				m_InverseGlobalScaleMatrix;
	public bool						m_Computed;
	/// <summary>
	/// When true, the scale lives in GUI.matrix and the Auto helpers return virtual values
	/// unchanged.
	/// </summary>
	public bool						m_GlobalScale;
	public Rect						m_VirtualScreenBorder = default(Rect);
}

/// <summary>
/// Per-panel customizations; SetRelativeGuiMatrix adds a default entry the first time a name is
/// seen.
/// </summary>
public static Dictionary<string, CCustomize>
								m_Customize = new Dictionary<string, CCustomize>();

public static GUISkin 			m_GuiSkin = null;
public static GUIStyle			m_BoxWhite = null;
public static GUIStyle			m_Label = null;
public static bool				m_MouseDownOnGui = false;
private struct SRelativeStack
{
	public Vector2 		Pos;
	public float 		Scale;
}
/// <summary>
/// Saved parent position and scale for each e_Push, at most es_MaxRelativeStack deep;
/// m_RelativeStackIndex is the next free slot.
/// </summary>
private static 	SRelativeStack[]m_RelativeStack = new SRelativeStack[(int) EVirtual.es_MaxRelativeStack];
private static int 				m_RelativeStackIndex = 0;

/// <summary>
/// Set by Start; SetAltSkin, RemoveAltSkin and the camera conversions read its fields.
/// </summary>
public static CGui 				m_Active = null;
public 	GUISkin					m_MyGuiSkin;
public 	GUISkin					m_AltGuiSkin;
public 	Camera					m_Camera;
public 	bool					m_MainMenu;

public static GUIStyle 			m_ButtonStyle;
public static GUIStyle 			m_DialogBgStyle;
public static GUIStyle 			m_TooltipBgStyle;
public static GUIStyle 			m_ToggleStyle;
public const float				es_DefaultFontSize = 12.0f;
public const float				es_BoxBorder = 5.0f;
private const int				es_TipBorder = 8;
private static int  			m_BaseFontSize = 15;
public static bool				m_Show = true;
public static bool				m_ToolTipAlwaysNextToCursor = false;
public static bool				m_Customizing = false;
public static Font[] 			m_UnityFont;
private static float			m_GlobalFontScale = 1f;

public static GUIStyle[]		m_Style;

/// <summary>
/// Tooltip text for the current frame, with flags for whether it belongs to the GUI, where it is
/// placed and which font it uses.
/// </summary>
public static string 			m_ToolTip = null;
public static bool				m_ToolTipForGui = false;
public static bool				m_ToolTipNextToCursor = false;
public static float				m_TooltipFontSizeScale = 1f;

/// <summary>
/// One config per screen mode, indexed by the mode cast to int.
/// </summary>
public static readonly CScreenConfig[]
								m_ScreenConfig = CArray.NewCScreenConfig(3);

public static Color				m_Orange, m_Pink, m_LightGrey;
public enum EAltSkin : int {
		e_Off		= 0,
		e_AlwaysOn	= 1,
		e_Auto		= 2,
}
public static EAltSkin			m_AltSkin = EAltSkin.e_Off;
public static Material			m_MatAdd;
public static Material			m_MatMultiplyAlphaCutoff;
public static Material			m_MatAdditiveAlphaCutoff;
public static Material			m_MatTransparentAlphaCutoff;

public static Material			m_MatIcoAbility;
public static Material			m_MatIcoAbilityBW;
public static Material			m_MatIcoSlot;

public static Material			m_MatToonPortrait;
public static Material			m_MatToonPortraitClip;
public static Material			m_MatMobPortrait;

public static EFont				m_ToolTipFont;
public static int					m_NbClearToolTipFrame = 0;

/// <summary>
/// Current pixel scale and offset used by GetX, GetY and the related helpers. Without global scale,
/// SetRelativeGuiMatrix folds the active panel's position and scale into them, and BeginGroup
/// zeroes the offsets while a group is open.
/// </summary>
public static float			        m_ScaleX, m_ScaleY;
public static float			        m_Ratio;
public static float			        m_AddX, m_BakAddX;
public static float			        m_AddY, m_BakAddY;
/// <summary>
/// m_LocalScale is the active panel's scale relative to the screen. m_InvUserScale is the inverse
/// of the value given to SetUserScale and only affects font choice.
/// </summary>
public static float			        m_LocalScale, m_InvUserScale;
public static CScreenConfig			m_CurrentScreen;
public static Vector2				m_MousePos;
/// <summary>
/// Mouse position in virtual units and the points where buttons went down. m_LocalMousePos holds
/// the same point in the active panel's or group's own coordinates.
/// </summary>
public static Vector2				m_VirtualMousePos, m_VirtualMouseDownPos;
public static Vector2				m_VirtualRightMouseDownPos;
public static Vector2				m_BasePos;

public static Rect			        m_TextZone;
/// <summary>
/// Reused by SetTextZone for every measurement.
/// </summary>
public static GUIContent			m_TextContent = new GUIContent();
public static int			        m_LastScreenWidth;
public static int			        m_LastScreenHeight;
public static Vector2				m_LocalMouseDownPos, m_LocalMousePos;

public static fSubTooltip 			m_SubTooltip;
public static object 				m_SubTooltipObj, m_SubTooltipObj2;

public static CImage				m_pRectangleShader;
public static CImage				m_pRectBlendShader;
public static CImage				m_pCircleShader;
	
/// <summary>
/// Virtual x range that Print squeezes text into while m_AutoShrinkText is on; the range is
/// inactive unless m_ShrinkLx is less than m_ShrinkRx.
/// </summary>
public static float 				m_ShrinkLx, m_ShrinkRx;
public static bool				m_AutoShrinkText = true;

//	Used for strings make up by several draw call
public static float				m_MaxPixelPerLine;
/// <summary>
/// Print records the left and right virtual x of each string here.
/// </summary>
public static float				m_LastPrintLx, m_LastPrintRx;

public static CTooFontEx			m_Font;
public static Vector2 				m_TextPos;


/// <summary>
/// Unity rich-text tags; they only change style when the drawing GUIStyle has rich text enabled.
/// </summary>
public const string 			es_GoodColorTag = "<color=#60ff60ff>";
public const string 			es_BadColorTag = "<color=#ff3030ff>";
public const string 			es_ColorTagClose = "</color>";
public const string 			es_BoldTag = "<b>";
public const string 			es_BoldTagClose = "</b>";
public const string 			es_ItalicTag = "<i>";
public const string 			es_ItalicTagClose = "</i>";

/// <summary>
/// Applies a font description to the shared m_Label. The pixel size starts from the font height,
/// times the style fontSize read as thousandths, times m_ScaleY unless GUI.matrix already scales,
/// times the global font scale. Example: height 12, style fontSize 1000, m_ScaleY 1.5 and global
/// scale 1 give 12 × 1 × 1.5 = 18. A style fontSize of 0 leaves the height unscaled.
/// </summary>
public static void SetFont(CTooFontEx Font) {
	m_Font = Font;
	float					FS = Font.m_Height;
	float					FontSize = FS * m_LocalScale;
	m_Label.font = Font.m_GuiStyle.font;
	// The content offset is stored in hundredths of the font size and converted to pixels like a
	// size.
	m_Label.contentOffset = GetAutoSize(Font.m_GuiStyle.contentOffset * FontSize * 0.01f * m_GlobalFontScale);
	if (Font.m_GuiStyle.fontSize != 0) FS *= Font.m_GuiStyle.fontSize * 0.001f;
	if (!m_CurrentScreen.m_GlobalScale) FS *= m_ScaleY;
	m_Label.fontSize = Mathf.RoundToInt(FS * m_GlobalFontScale);
}

public static Matrix4x4			m_TextMatBak;
public static void Clear(bool ClearDepth = false, float Depth = 1.0f) { GL.Clear(ClearDepth, true, Color.black, Depth); }
public static string ColorTag(string Str, bool Good = true) { return (Good ? es_GoodColorTag : es_BadColorTag) + Str + es_ColorTagClose; }
/// <summary>
/// ColorCode is the hex digits after '#', in the same form as the constants above.
/// </summary>
public static string ColorTag(string Str, string ColorCode) { return "<color=#" + ColorCode + ">" + Str + es_ColorTagClose; }
public static string Bold(string Str) { return es_BoldTag + Str + es_BoldTagClose; }
public static string Italic(string Str) { return es_ItalicTag + Str + es_ItalicTagClose; }

/// <summary>
/// One-time load of HUD icons, cursors, materials and colors. The null check on m_Hud makes any
/// later call do nothing.
/// </summary>
public static void StaticInitDungeonGuardians() {
	if (m_Hud == null) {
		m_Hud = new Texture2D[(int) EHud.e_Nb][];
			m_SilouhetteTex = new Dictionary<string, Texture2D>();

		CAssert.Check(m_HudFile.Length == (int) EHud.e_Nb, "Incorrect number of Filenames for HUD Icons");
		for(int i=0;i<(int) EHud.e_Nb;i++) {
			m_Hud[i] = new Texture2D[(int) EButtonState.e_Nb];
			// Each icon has four state textures, named by appending the m_ButtonStateExt suffix.
			// Only the normal state passes Needed as true, so hover, active and disabled images
			// may be absent.
			for(int j=0;j<(int) EButtonState.e_Nb;j++) m_Hud[i][j] = LoadTexture("Gui/BaseUI/" + m_HudFile[i] + m_ButtonStateExt[j], j == (int) EButtonState.e_Normal);
		}

		m_CursorList = new Texture2D[(int) ECursor.e_Nb];
		// Cursor textures follow ECursor order through m_CursorFile.
		for(int i=0;i<(int) ECursor.e_Nb;i++) m_CursorList[i] = LoadTexture("Cursors/" + m_CursorFile[i]);
	
		m_MatAdd = Resources.Load("Materials/Add") as Material;
		m_MatMultiplyAlphaCutoff = Resources.Load("Materials/AlphaCutoff-Multiply") as Material;
		m_MatAdditiveAlphaCutoff = Resources.Load("Materials/AlphaCutoff-Additive") as Material;
		m_MatTransparentAlphaCutoff = Resources.Load("Materials/AlphaCutoff-Transparent") as Material;
	
		m_MatIcoAbility = Resources.Load("Materials/IcoAbility") as Material;
		m_MatIcoAbilityBW = Resources.Load("Materials/IcoAbility-B&W") as Material;
		m_MatIcoSlot = Resources.Load("Materials/IcoSlot") as Material;
	
		CAssert.Check(m_MatIcoAbility != null, "Error: couldn't load 'Materials/IcoAbility'");
		CAssert.Check(m_MatIcoAbilityBW != null, "Error: couldn't load 'Materials/IcoAbility-B&W'");
	
		m_MatToonPortrait = Resources.Load("Materials/ToonPortrait") as Material;
		m_MatToonPortraitClip = Resources.Load("Materials/ToonPortraitClip") as Material;
		m_MatMobPortrait = Resources.Load("Materials/MobPortrait") as Material;
		
		m_Orange = GetColor(1, 0.65f, 0.15f, 1.0f);
		m_Pink = GetColor(1, 0.5f, 0.75f, 1.0f);
		m_LightGrey = GetColor(0.85f, 0.85f, 0.85f, 1.0f);
	
		InitPopupList();
	}
}

/// <summary>
/// Minimal setup before any GUI pass. It fetches the shape images Print uses for backgrounds and
/// takes the skin and label from the current game. It then computes the wide screen context so that
/// conversions work before ResetMatrix; the null check on m_pRectangleShader makes it run once.
/// </summary>
public static void StaticInit() {
	if (m_pRectangleShader == null) {
		m_pRectangleShader = CImage.Get("Rectangle");
		m_pRectBlendShader = CImage.Get("RectangleBlend");
		m_pCircleShader = CImage.Get("Circle");

		m_GuiSkin = CGameSys.m_pCurrent.m_MyGuiSkin;
		m_Label = m_GuiSkin.GetStyle("Label");

		m_CurrentScreen = m_ScreenConfig[(int) EScreenMode.e_Wide];
		ComputeContext(EScreenMode.e_Wide);
	}
}

void Start() {
	m_Active = this;
	
	if (m_MainMenu) {
		// Fixed step comes from the ini Fps value, 120 by default, which gives 1/120 s.
		Time.fixedDeltaTime = 1.0f / CToo.m_Ini.GetInt("Display", "Fps", 120);
		Application.targetFrameRate = 144;
	}
	else CGameSys.CheckTrial(false);
	
	if (m_MyGuiSkin != null) {

		// The alt skin setting is only honored when an alt skin is assigned. e_AlwaysOn replaces
		// the skin outright, while e_Auto is swapped in and out by SetAltSkin and RemoveAltSkin.
		m_AltSkin = m_AltGuiSkin != null ? (EAltSkin) CToo.m_Ini.GetInt("Gui", "AltSkin", (int) EAltSkin.e_Off) : EAltSkin.e_Off;
		m_GlobalFontScale = CToo.m_Ini.GetFloat("Gui", "FontScale", 1.0f);
		m_GuiSkin = m_AltSkin == EAltSkin.e_AlwaysOn ? m_AltGuiSkin : m_MyGuiSkin;

		m_BoxWhite = new GUIStyle(m_GuiSkin.box); m_BoxWhite.normal.background = Resources.Load("Gui/BaseUI/BoxWhite") as Texture2D; m_BoxWhite.alignment = TextAnchor.MiddleRight;
		m_ButtonStyle = m_GuiSkin.GetStyle("Button");
		m_ToggleStyle = m_GuiSkin.GetStyle("Toggle");
		m_UnityFont = new Font[(int) EFont.e_Nb];
		m_Style = new GUIStyle[(int) EFont.e_Nb];
			m_Style[(int) EFont.e_Normal] = m_GuiSkin.GetStyle("NormalFont");
			m_Style[(int) EFont.e_Big] = m_GuiSkin.GetStyle("BigFont");
			m_Style[(int) EFont.e_Small] = m_GuiSkin.GetStyle("SmallFont");
		
		m_DialogBgStyle = m_GuiSkin.GetStyle("DialogBg");
		m_TooltipBgStyle = m_GuiSkin.GetStyle("TooltipBg");
		// m_UnityFont mirrors the fonts of m_Style by EFont index, which SetFontSize relies on.
		for(int i=0;i<(int) EFont.e_Nb;i++) m_UnityFont[i] = m_Style[i].font;
		CAssert.Check(m_UnityFont[(int) EFont.e_Big] != null, "Font not found");
	}
	else Debug.LogWarning("Need a GUI Skin - Might Not Work Without it");

	// The system cursor is hidden; DrawCursor paints one from m_CursorList instead.
	Cursor.visible = false;
	
	ComputeFontSizes();

	// Storing a height that cannot match makes OnPreRender see a size change on the next frame, so
	// every screen config and font size is recomputed.
	m_LastScreenHeight = Screen.height + 1;
	m_VirtualMouseDownPos = m_VirtualRightMouseDownPos = Vector2.zero;
}

/// <summary>
/// Fills the current screen config for a mode. Screens up to 16:9 fit 1280 virtual units across and
/// get vertical bars; wider ones fit 720 units tall and are centered on a 16:9 area for e_Wide or a
/// 4:3 area otherwise. Example: 2560×1080 is wider, so scale = 1080/720 = 1.5 and e_Wide gives AddX
/// = (2560 − 1920)/2 = 320. For 1280×1024, scale is 1 and AddY = (1024 − 720)/2 = 152.
/// </summary>
public static void ComputeContext(EScreenMode Mode) {
	// Writes into m_CurrentScreen, so the caller must select the config for Mode first, as
	// ResetMatrix and StaticInit do.
	m_CurrentScreen.m_Computed = true;
	m_Ratio = Screen.width * 1.0f / Screen.height;
	
	if (Mode == EScreenMode.e_FitHeight) {
		m_ScaleX = m_ScaleY = Screen.height * 1.0f / EVirtual.es_Height;
		// e_FitHeight always fits the height, so the offset goes negative on screens narrower than
		// 16:9. For 1280×1024: scale ≈ 1.42 and AddX = (1280 − 1820.4)/2 ≈ −270, so the sides of a
		// 16:9 layout fall off screen.
		m_AddX = (Screen.width - Screen.height * 16.0f / 9) * 0.5f;
		m_AddY = 0;
	}
	else if (m_Ratio <= 16.0f / 9) {
		m_ScaleX = m_ScaleY = (float) Screen.width / EVirtual.es_Width16_9;
		m_AddY = (Screen.height - Screen.width * 9.0f / 16) * 0.5f;
		// e_ForceWide shifts content right by an eighth of the screen width, 160 px on a 1280 wide
		// screen.
		if (Mode == EScreenMode.e_ForceWide) m_AddX = Screen.width * 0.25f * 0.5f;
		else m_AddX = 0;
	}
	else {
		m_ScaleX = m_ScaleY = Screen.height * 1.0f / EVirtual.es_Height;
		if (Mode == EScreenMode.e_Wide) m_AddX = (Screen.width - Screen.height * 16.0f / 9) * 0.5f;
		else m_AddX = (Screen.width - Screen.height * 4.0f / 3) * 0.5f;
		m_AddY = 0;
	}
	m_CurrentScreen.m_GlobalScaleMatrix.SetTRS(new Vector3(m_AddX, m_AddY, 0), Quaternion.identity, new Vector3(m_ScaleX, m_ScaleY, 1.0f));
	m_CurrentScreen.m_InverseGlobalScaleMatrix = m_CurrentScreen.m_GlobalScaleMatrix.inverse;
	// Screen edges expressed in virtual units with the values just set; they go negative or beyond
	// the layout where the screen shows more than the layout area.
	m_CurrentScreen.m_VirtualScreenBorder.x = GetVirtualX(0);
	m_CurrentScreen.m_VirtualScreenBorder.xMax = GetVirtualX(Screen.width);
	m_CurrentScreen.m_VirtualScreenBorder.y = GetVirtualY(0);
	m_CurrentScreen.m_VirtualScreenBorder.yMax = GetVirtualY(Screen.height);
	// Below 0.78 the scaling moves into GUI.matrix, so fonts are sized without m_ScaleY and the
	// matrix scales them; above it, positions and font sizes are converted per call. Example:
	// 800×600 gives 800/1280 = 0.625, which turns global scale on.
	m_CurrentScreen.m_GlobalScale = m_ScaleY < 0.78f;
	
	m_LastScreenWidth = Screen.width;
	m_LastScreenHeight = Screen.height;
	
	m_CurrentScreen.m_ScreenVirtualWidth = GetVirtualW(Screen.width);
	m_CurrentScreen.m_BaseAddY = m_AddY;
	m_CurrentScreen.m_BaseAddX = m_AddX;
	m_CurrentScreen.m_BaseScaleX = m_ScaleX;
	m_CurrentScreen.m_BaseScaleY = m_ScaleY;
	
	// Clamped so the visible left border never lies left of the layout origin.
	m_CurrentScreen.m_LeftVisibleBorderVirtualX = Mathf.Max(0, m_CurrentScreen.m_VirtualScreenBorder.x);
}

/// <summary>
/// Scales the skin's base font with screen height, with a floor factor of 0.75. A 16 point skin
/// font stays 16 at 950 px, becomes 18 at 1080 px (16 × 1.137 ≈ 18.2), and becomes 12 at 712 px or
/// less.
/// </summary>
public static void ComputeFontSizes() {
	if (m_GuiSkin != null && m_GuiSkin.font != null) { 
		m_BaseFontSize = Mathf.RoundToInt(m_GuiSkin.font.fontSize * Mathf.Max(Screen.height / 950.0f, 0.75f));
		m_GuiSkin.button.fontSize = m_BaseFontSize;
		m_GuiSkin.toggle.fontSize = m_BaseFontSize;
		m_GuiSkin.label.fontSize = m_BaseFontSize;
		m_GuiSkin.textField.fontSize = m_BaseFontSize;
		m_GuiSkin.textArea.fontSize = m_BaseFontSize;
		m_GuiSkin.box.fontSize = m_BaseFontSize;
		if (m_PopUpListStyle != null) m_PopUpListStyle.fontSize = m_BaseFontSize;
	}
}

/// <summary>
/// Only acts in e_Auto mode; RemoveAltSkin restores the main skin afterwards.
/// </summary>
public static void SetAltSkin() {
	if (m_AltSkin == EAltSkin.e_Auto) GUI.skin = m_Active.m_AltGuiSkin;
}

public static void RemoveAltSkin() {
	if (m_AltSkin == EAltSkin.e_Auto) GUI.skin = m_Active.m_MyGuiSkin;
}

public static Texture2D LoadTexture(string Name, bool Needed = true) { return CTooFile.LoadTexture(Name, Needed); }
/// <summary>
/// Indexes by icon, then by state; m_Hud is null until StaticInitDungeonGuardians runs.
/// </summary>
public static Texture2D GetTexture(EHud Hud, EButtonState State = EButtonState.e_Normal) { return m_Hud[(int) Hud][(int) State]; }

/// <summary>
/// Finds a silhouette by race and sex, cached under the race followed by " Female" or " Male".
/// Every load result is cached, including null, so a failed or not-needed lookup is not retried on
/// later calls. When Needed is set and the race has no texture, the Human texture of the same sex
/// is tried once and cached under the original key. If that also fails, a warning is logged and
/// null returned.
/// </summary>
public static Texture2D GetSilouhette(string Race, bool Female = false, bool Needed = true) {
	Texture2D	Tex;
	bool		FallBack = false;
	string		StrKey = Race + " " + (Female ? "Female" : "Male");
	if (m_SilouhetteTex.TryGetValue(StrKey, out Tex)) return Tex;
	string Filename = StrKey;
	while(true) {
		string 		es_FilePath = "Gui/CharacterSheet/Silouhettes/" + Filename;
		Tex = Resources.Load(es_FilePath) as Texture2D;
		m_SilouhetteTex[StrKey] = Tex;
		if (Tex != null || !Needed) return Tex;
		if (Needed) {
			if (FallBack) {
				Debug.LogWarning("Can't Load Texture '" + es_FilePath + "'");
				return null;
			}
			Filename = "Human " + (Female ? "Female" : "Male");
			FallBack = true;
		}
	}
}

public static void DrawTexture(Rect Zone, EHud Texture, EButtonState State = EButtonState.e_Normal) { GUI.DrawTexture(AutoGetLocal(Zone), GetTexture(Texture, State)); }

public static void DrawTexture(Rect Zone, Texture2D Texture) { GUI.DrawTexture(AutoGetLocal(Zone), Texture); }

/// <summary>
/// Draws a style's background as a nine-slice: corners keep their size, edges stretch along one
/// axis and the center stretches both ways. Border sizes are texture pixels, scaled by the style
/// fontSize read as a percentage and then converted like virtual widths. Example: border 10,
/// fontSize 100 and m_ScaleX 1.5 make the left column 15 px wide, with uv.width 10/64 on a 64 px
/// texture.
/// </summary>
public static void Draw9Cell(Rect Zone, GUIStyle Style)
{
	// Overflow enlarges the drawn area beyond Zone on each side, in virtual units.
	Zone.x -= Style.overflow.left;
	Zone.width += Style.overflow.left + Style.overflow.right;
	Zone.y -= Style.overflow.top;
	Zone.height += Style.overflow.top + Style.overflow.bottom;
	Texture2D bg = Style.normal.background;
	Rect r = new Rect();
	Rect uv = new Rect();

	// A style fontSize of 0 makes every border zero wide, so only the center slice is drawn,
	// covering the whole zone.
	float IconTitleHeight = Style.fontSize * 0.01f;
	float ScaleX = GetAutoW(IconTitleHeight);
	float ScaleY = GetAutoH(IconTitleHeight);

	float KW = 1.0f / bg.width;
	float KH = 1.0f / bg.height;
	
	Zone.x = GetAutoX(Zone.x);
	Zone.width = GetAutoW(Zone.width);
	Zone.height = GetAutoH(Zone.height);
	
	r.y = GetAutoY(Zone.y);
	// UV y starts at the top of the texture, 1, and moves down each row because texture
	// coordinates grow upward while GUI rows go down.
	uv.y = 1.0f;

	for (int ly=0;ly<3;ly++) {
		switch (ly) {
			case 0: r.height = Style.border.top * ScaleY; uv.height = Style.border.top * KH; break;
			case 1: r.height = Zone.height - (Style.border.top + Style.border.bottom) * ScaleY; uv.height = 1.0f - (Style.border.bottom + Style.border.top) * KH; break;
			case 2: r.height = Style.border.bottom * ScaleY; uv.height = Style.border.bottom * KH; break;
		}
		uv.y -= uv.height;
		// Rows or columns thinner than 0.1 px are skipped, so a zone smaller than its borders
		// never draws negative-sized slices.
		if (r.height > 0.1f) {
			r.x = Zone.x;
			uv.x = 0;
			for (int lx=0;lx<3;lx++) {
				switch (lx) {
					case 0: r.width = Style.border.left * ScaleX; uv.width = Style.border.left * KW; break;
					case 1: r.width = Zone.width - (Style.border.right + Style.border.left) * ScaleX; uv.width = 1.0f - (Style.border.right + Style.border.left) * KW; break;
					case 2: r.width = Style.border.right * ScaleX; uv.width = Style.border.right * KW; break;
				}
				if (r.width > 0.1f) GUI.DrawTextureWithTexCoords(r, bg, uv);
				// x and uv advance even for skipped cells, which keeps the later slices aligned.
				r.x += r.width;
				uv.x += uv.width;
			}
		}
		r.y += r.height;
	}
}


/// <summary>
/// Copies a non-empty GUI.tooltip and resets m_NbClearToolTipFrame; an empty one leaves the
/// previous tooltip in place.
/// </summary>
public static void SetToolTip() { if (GUI.tooltip.Length > 0) { m_ToolTip = GUI.tooltip; m_NbClearToolTipFrame = 0; } }

/// <summary>
/// Marks the mouse as over the GUI, which IsMouseOnGui then reports, and sets or clears the
/// tooltip. A given Tip is looked up through CMenuSys.GetText.
/// </summary>
public static void MouseIsOnGui(string Tip = null) { m_ToolTip = Tip != null ? CMenuSys.GetText(Tip) : null; m_NbClearToolTipFrame = 0; m_ToolTipForGui = true; m_ToolTipFont = EFont.e_Normal; }

public delegate bool fSubTooltip(Vector2 Pos, object Obj, object Obj2); 
/// <summary>
/// Next-to-cursor is on for e_Yes, or for e_No when m_ToolTipAlwaysNextToCursor is set; e_Never
/// always turns it off.
/// </summary>
public static void SetToolTip(string ToolTip, EFont Font = EFont.e_Normal, bool ToolTipForGui = true, ENextToCursor NextToCursor = ENextToCursor.e_No) { m_ToolTip = ToolTip; m_NbClearToolTipFrame = 0; m_ToolTipForGui = ToolTipForGui; m_ToolTipNextToCursor = NextToCursor == ENextToCursor.e_Yes || m_ToolTipAlwaysNextToCursor && NextToCursor != ENextToCursor.e_Never; m_ToolTipFont = Font; }

public static bool IsMouseOnGui() { return m_ToolTipForGui; }
/// <summary>
/// Zone is tested against m_LocalMousePos, so it must be in the coordinates of the active panel or
/// group.
/// </summary>
public static bool DeclareZone(Rect Zone, string Tip = null) { if (Zone.Contains(m_LocalMousePos)) { MouseIsOnGui(Tip); return true; } return false; }
public static void SetSubTooltip(fSubTooltip SubTooltip, object SubTooltipObj = null, object SubTooltipObj2 = null) { m_SubTooltip = SubTooltip; m_SubTooltipObj = SubTooltipObj; m_SubTooltipObj2 = SubTooltipObj2; }

/// <summary>
/// Converts the virtual pivot to pixels (unless global scale is on), then through the current
/// GUI.matrix, before rotating.
/// </summary>
public static void RotateAroundPivot(float Ang, Vector2 Center) { Center =  GUI.matrix.MultiplyPoint3x4(AutoGet(Center)); GUIUtility.RotateAroundPivot(Ang, Center); }

/// <summary>
/// Starts drawing in a screen mode: selects its config, computes it if first use or a resize left
/// it stale, and drops any panel position or scale. Without global scale, offsets and scales return
/// to their base values and GUI.matrix becomes identity; with it, GUI.matrix becomes the mode's
/// scale matrix. The relative stack is not emptied here, so pushes must be balanced by pops.
/// </summary>
public static CScreenConfig ResetMatrix(EScreenMode Mode) {
	m_CurrentScreen = m_ScreenConfig[(int) Mode];
	if (!m_CurrentScreen.m_Computed) ComputeContext(Mode);
	if (!m_CurrentScreen.m_GlobalScale) {
		GUI.matrix = Matrix4x4.identity;
		m_AddX = m_CurrentScreen.m_BaseAddX;
		m_AddY = m_CurrentScreen.m_BaseAddY;
		m_ScaleX = m_CurrentScreen.m_BaseScaleX;
		m_ScaleY = m_CurrentScreen.m_BaseScaleY;
	}
	else GUI.matrix = m_CurrentScreen.m_GlobalScaleMatrix;

	m_LocalMousePos = m_VirtualMousePos;
	m_LocalMouseDownPos = m_VirtualMouseDownPos;
	m_LocalScale = m_InvUserScale = 1;
	
	return m_CurrentScreen;
}

/// <summary>
/// Places the current panel at Pos with Scale in virtual space. Without global scale, the panel
/// origin and scale are folded into m_AddX/Y and m_ScaleX/Y so GetX and the Auto helpers draw
/// inside the panel. With global scale, GUI.matrix gets the panel translation and scale. Returns
/// false when the user has hidden the named panel; nothing is then changed or pushed, so the caller
/// skips drawing and does not pop.
/// </summary>
public static bool SetRelativeGuiMatrix(Vector2 Pos, float Scale = 1, string Name = null, ERelativeMatrixMode Mode = ERelativeMatrixMode.e_Direct) {
	if (Mode == ERelativeMatrixMode.e_Push) {
		// e_Push treats Pos and Scale as relative to the active panel. Example: a parent at
		// (100,50) with scale 0.5, pushing (40,20) at scale 2, places the child at (120,60) with
		// scale 1.
		Pos = Pos * m_LocalScale + m_BasePos;
		Scale *= m_LocalScale;
	}
	// Customization applies to the composed position, and a name seen for the first time gets a
	// default entry and is drawn unchanged. Pops skip this step because the saved parent position
	// already includes its offset.
	if (Mode != ERelativeMatrixMode.e_Pop && Name != null) {
		CCustomize 		Customize;
		if (m_Customize.TryGetValue(Name, out Customize)) {
			Customize.m_RenderOnThisFrame = true;
			Pos += Customize.m_Delta;
			Customize.m_Pos = Pos;
			if (!Customize.m_Show) return false;
			Scale *= Customize.m_Scale;
		}
		else m_Customize.Add(Name, new CCustomize());
	}
	if (Mode == ERelativeMatrixMode.e_Push) {
		// Pushing past es_MaxRelativeStack saves nothing and only raises the assertion; the panel
		// is still placed.
		if (m_RelativeStackIndex < m_RelativeStack.Length) {
			m_RelativeStack[m_RelativeStackIndex].Pos = m_BasePos;
			m_RelativeStack[m_RelativeStackIndex].Scale = m_LocalScale;
			m_RelativeStackIndex++;
		}
		else CAssert.Check(m_RelativeStackIndex < m_RelativeStack.Length, string.Empty);
	}
	if (!m_CurrentScreen.m_GlobalScale) {
		// Base values are restored first so that GetX below converts Pos with the screen's scale,
		// not the previous panel's.
		m_AddX = m_CurrentScreen.m_BaseAddX;
		m_AddY = m_CurrentScreen.m_BaseAddY;
		m_ScaleX = m_CurrentScreen.m_BaseScaleX;
		m_ScaleY = m_CurrentScreen.m_BaseScaleY;

		m_AddX = GetX(Pos.x);
		m_AddY = GetY(Pos.y);
		m_ScaleX = m_CurrentScreen.m_BaseScaleX * Scale;
		m_ScaleY = m_CurrentScreen.m_BaseScaleY * Scale;
	}
	else GUI.matrix = m_CurrentScreen.m_GlobalScaleMatrix * Matrix4x4.TRS(AutoGet(Pos), Quaternion.identity, new Vector3(Scale, Scale, 1));
	
	m_BasePos = Pos;
	m_LocalScale = Scale;
	// Local mouse coordinates divide out the panel scale: the mouse at virtual (220,110) in a
	// panel at (120,60) with scale 2 is at local (50,25).
	m_LocalMouseDownPos = (m_VirtualMouseDownPos - Pos) / Scale;
	m_LocalMousePos = (m_VirtualMousePos - Pos) / Scale;
	
	return true;
}

/// <summary>
/// Restores the parent saved by the matching e_Push; on an empty stack it only raises the
/// assertion.
/// </summary>
public static void PopRelativeGuiMatrix() {
	if (m_RelativeStackIndex > 0) {
		m_RelativeStackIndex--;
		SetRelativeGuiMatrix(m_RelativeStack[m_RelativeStackIndex].Pos, m_RelativeStack[m_RelativeStackIndex].Scale, null, ERelativeMatrixMode.e_Pop);
	}
	else CAssert.Check(m_RelativeStackIndex > 0, string.Empty);
}

/// <summary>
/// Only affects the automatic font choice in SetFontSize, where sizes are multiplied by this
/// inverse.
/// </summary>
public static void SetUserScale(float Scale) { m_InvUserScale = 1.0f / Scale;}

public static Color GetColor(float r, float g, float b, float a = 1.0f) { Color C; C.r = r; C.g = g; C.b = b; C.a = a; return C; }

/// <summary>
/// Virtual to pixel is virtual × scale + offset, with the panel folded in when global scale is off.
/// Example: x 100 with scale 1.5 and offset 320 gives 470, and GetVirtualX turns 470 back into (470
/// − 320)/1.5 = 100.
/// </summary>
public static float 			GetX(float x) { return x * m_ScaleX + m_AddX; }
public static float 			GetY(float y) { return y * m_ScaleY + m_AddY; }
/// <summary>
/// Unity screen coordinates count y from the bottom, GUI coordinates from the top.
/// </summary>
public static float 			GetUnityScreenY(float y) { return Screen.height - GetY(y); }
public static float 			GetVirtualX(float x) { return (x - m_AddX) / m_ScaleX; }
public static float 			GetVirtualY(float y) { return (y - m_AddY) / m_ScaleY; }
public static float 			GetVirtualFromUnityScreenY(float y) { return (Screen.height - y - m_AddY) / m_ScaleY; }
public static float 			GetW(float w) { return w * m_ScaleX; }
public static float 			GetH(float h) { return h * m_ScaleY; }
public static float 			GetVirtualW(float w) { return w / m_ScaleX; }
public static float 			GetVirtualH(float h) { return h / m_ScaleY; }
/// <summary>
/// Height of Text wrapped at TextWidth virtual units, measured with Style and returned in virtual
/// units.
/// </summary>
public static float 			GetVirtualH(GUIStyle Style, string Text, float TextWidth) { return GetAutoVirtualH(Style.CalcHeight(new GUIContent(Text), GetAutoW(TextWidth)));
}

public static Rect 				GetRect(Rect Virtual) { Rect Real = new Rect(); Real.x = GetX(Virtual.x); Real.y = GetY(Virtual.y); Real.width = GetW(Virtual.width); Real.height = GetH(Virtual.height); return Real; }
/// <summary>
/// Scales position and size but adds no offset, so the result is relative to the current pixel
/// origin.
/// </summary>
public static Rect 				GetLocalRect(Rect Virtual) { Rect Real = new Rect(); Real.x = GetW(Virtual.x); Real.y = GetH(Virtual.y); Real.width = GetW(Virtual.width); Real.height = GetH(Virtual.height); return Real; }

public static Rect 				GetVirtualRect(Rect Real) { Rect Virtual = new Rect(); Virtual.x = GetVirtualX(Real.x); Virtual.y = GetVirtualY(Real.y); Virtual.width = GetVirtualW(Real.width); Virtual.height = GetVirtualH(Real.height); return Virtual; }
public static Rect 				GetAutoVirtualRect(Rect Real) { Rect Virtual = new Rect(); Virtual.x = GetAutoVirtualX(Real.x); Virtual.y = GetAutoVirtualY(Real.y); Virtual.width = GetAutoVirtualW(Real.width); Virtual.height = GetAutoVirtualH(Real.height); return Virtual; }
public static Rect 				AutoGetVirtualRect(Rect Real) { if (m_CurrentScreen.m_GlobalScale) return Real; else return GetAutoVirtualRect(Real); }

public static Vector2 			GetVirtualPos(Vector2 Real) { Vector2 Pos; Pos.x = GetVirtualX(Real.x); Pos.y = GetVirtualY(Real.y); return Pos; }
public static Vector2 			AutoGetVirtualPos(Vector2 Real) { if (m_CurrentScreen.m_GlobalScale) return Real; else return GetVirtualPos(Real); }
public static Vector2 			GetVirtualSize(Vector2 Real) { Vector2 Pos; Pos.x = GetVirtualW(Real.x); Pos.y = GetVirtualH(Real.y); return Pos; }
public static Vector2 			AutoGetVirtualSize(Vector2 Real) { if (m_CurrentScreen.m_GlobalScale) return Real; else return GetVirtualSize(Real); }

/// <summary>
/// The Auto helpers convert only when global scale is off; with it on, GUI.matrix does the
/// conversion and values pass through unchanged.
/// </summary>
public static float 			GetAutoW(float w) { return m_CurrentScreen.m_GlobalScale ? w : w * m_ScaleX; }
public static float 			GetAutoH(float h) { return m_CurrentScreen.m_GlobalScale ? h : h * m_ScaleY; }
public static float 			GetAutoX(float x) { return m_CurrentScreen.m_GlobalScale ? x : GetX(x); }
public static float 			GetAutoY(float y) { return m_CurrentScreen.m_GlobalScale ? y : GetY(y); }
public static Vector2 			GetAuto(Vector2 Pos) { if (m_CurrentScreen.m_GlobalScale) return Pos; Pos.x = GetX(Pos.x); Pos.y = GetY(Pos.y); return Pos; }
public static Vector2 			GetAutoSize(Vector2 Pos) { if (m_CurrentScreen.m_GlobalScale) return Pos; Pos.x = GetW(Pos.x); Pos.y = GetH(Pos.y); return Pos; }

public static float 			GetAutoVirtualW(float w) { return m_CurrentScreen.m_GlobalScale ? w : w / m_ScaleX; }
public static float 			GetAutoVirtualH(float h) { return m_CurrentScreen.m_GlobalScale ? h : h / m_ScaleY; }
public static float 			GetAutoVirtualX(float x) { return m_CurrentScreen.m_GlobalScale ? x : GetVirtualX(x); }
public static float 			GetAutoVirtualY(float y) { return m_CurrentScreen.m_GlobalScale ? y : GetVirtualY(y); }

public static Rect 				AutoGet(Rect Virtual) { if (m_CurrentScreen.m_GlobalScale) return Virtual; else return GetRect(Virtual); }
public static Rect 				AutoGetLocal(Rect Virtual) { return AutoGet(Virtual); }
public static Vector2 			AutoGet(Vector2 Virtual) { if (m_CurrentScreen.m_GlobalScale) return Virtual; else { Virtual.x = GetX(Virtual.x); Virtual.y = GetY(Virtual.y); return Virtual; } }
public static Vector2 			AutoGetLocal(Vector2 Virtual) { return AutoGet(Virtual); }

/// <summary>
/// Uses strict comparisons, so rects that only touch along an edge do not intersect.
/// </summary>
public static bool				Intersect(Rect a, Rect b) { return a.xMin < b.xMax && a.xMax > b.xMin && a.yMin < b.yMax && a.yMax > b.yMin; }

/// <summary>
/// Sets the font and pixel size of m_Label from a size in virtual points, using 12 when v is 0.
/// With Font left at e_Nb, the font follows the effective size v × panel scale × inverse user
/// scale: 12.5 or more picks e_Big, 11 or more e_Normal, otherwise e_Small. Example: v 12 in a
/// panel at scale 0.9 gives 10.8, so e_Small. The style fontSize then acts as a percentage of v,
/// and m_ScaleY applies unless GUI.matrix scales.
/// </summary>
public static void 				SetFontSize(float v = 0, EFont Font = EFont.e_Nb) {
	if (v == 0) v = es_DefaultFontSize;
	float	FontSize = v * m_LocalScale;
	if (Font == EFont.e_Nb) {
		float FS = FontSize * m_InvUserScale;
			if (FS >= (es_DefaultFontSize + 0.5f)) Font = EFont.e_Big;
		else if (FS >= (es_DefaultFontSize - 1f)) Font = EFont.e_Normal;
		else Font = EFont.e_Small;
	}
	m_Label.font = m_UnityFont[(int) Font];
	m_Label.contentOffset = m_Style[(int) Font].contentOffset * FontSize * 0.01f * m_ScaleY * m_GlobalFontScale;
	if (m_Style[(int) Font].fontSize != 0) v *= m_Style[(int) Font].fontSize * 0.01f;
	if (!m_CurrentScreen.m_GlobalScale) v *= m_ScaleY;
	m_Label.fontSize = Mathf.RoundToInt(v * m_GlobalFontScale);
}
/// <summary>
/// Converts an anchor to a left or top edge: center subtracts half the size, right or down the
/// whole size. Example: anchor 200 with size 80 gives 160 centered and 120 right-aligned.
/// </summary>
public static float				Align(float v, float Size, EAlign Align) { switch (Align) { case EAlign.e_Center: return v - Size * 0.5f; case EAlign.e_Right: return v - Size; default: return v; } }

/// <summary>
/// Measures String with m_Label and stores its rectangle around the anchor (x,y) in m_TextZone, in
/// pixels or GUI units. Boxed adds BoxBorder on each side horizontally and two units less
/// vertically; with 5, width grows by 10 and height by 6. Returns m_Label, so the font and size
/// must already be set.
/// </summary>
public static GUIStyle			SetTextZone(string String, float x, float y, EAlign AlignX = EAlign.e_Center, EAlign AlignY = EAlign.e_Center, bool Boxed = false, float BoxBorder = 5.0f) {

	m_TextContent.text = String;
	Vector2				Size = CalcSize(m_Label, m_TextContent);
	if (Boxed) { Size.x += BoxBorder * 2; Size.y += (BoxBorder - 2) * 2; }
	m_TextZone.x = Align(GetAutoX(x), Size.x, AlignX);
	m_TextZone.y = Align(GetAutoY(y), Size.y, AlignY);
	m_TextZone.width = Size.x;
	m_TextZone.height = Size.y;
	return m_Label;
}
public static void ShadowText(string String, GUIStyle Style) {
	// Shadow distance grows with font size: size 20 gives 0.5 + 0.4 = 0.9, and a size of 0 uses
	// 1.25.
	float ShadowDist = (m_Label.fontSize == 0) ? 1.25f : 0.5f + 0.02f * m_Label.fontSize;
	Color SavedColor = GUI.contentColor;
	GUI.contentColor = Color.black;
	
	// m_TextZone is rounded in place, so the main label drawn afterwards uses the rounded position
	// too.
	m_TextZone.x = Mathf.Round(m_TextZone.x);
	m_TextZone.y = Mathf.Round(m_TextZone.y);
	
	Rect Temp = new Rect();
	// Example: text at x 100 with distance 0.9 puts the shadow at ceil(101.625) = 102, and y moves
	// down by ceil of 0.9, that is one unit.
	Temp.x = Mathf.Ceil(m_TextZone.x + ShadowDist * 1.25f + 0.5f);
	Temp.y = Mathf.Ceil(m_TextZone.y + ShadowDist);
	Temp.width = m_TextZone.width;
	Temp.height = m_TextZone.height;
	GUI.Label(Temp, String, Style);
	GUI.contentColor = SavedColor;
}

/// <summary>
/// Draws a string anchored at virtual (x,y) with an optional box and shadow, and returns the rect
/// of the text itself in pixels or GUI units. If the measured width exceeds MaxWidth, the whole
/// draw is compressed horizontally and GUI.matrix is restored afterwards. The returned rect is the
/// unsqueezed one.
/// </summary>
public static Rect				Text(string String, float x, float y, EAlign AlignX = EAlign.e_Center, EAlign AlignY = EAlign.e_Center, bool Shadow = true, bool Boxed = false, float MaxWidth = 99999, GUIStyle BoxStyle = null, float BoxBorder = 5.0f) {
	GUIStyle		Style;
	
	Style = SetTextZone(String, x, y, AlignX, AlignY, Boxed, BoxBorder);
	
	MaxWidth = GetAutoW(MaxWidth);
	bool			Squeezed = m_TextZone.width > MaxWidth;
	if (Squeezed) {
		m_TextMatBak = GUI.matrix;
		// The pivot is the anchor, so centered text shrinks toward its center and left-aligned
		// text toward its left edge.
		GUIUtility.ScaleAroundPivot(new Vector2(MaxWidth / m_TextZone.width, 1), new Vector2(GetAutoX(x), GetAutoY(y)));
	}

	if (Boxed) {
		if (BoxStyle != null) GUI.Box(m_TextZone, string.Empty, BoxStyle);
		else GUI.Box(m_TextZone, string.Empty);
		// After the box is drawn, the zone shrinks back to the text area so the label sits inside
		// the border.
		m_TextZone.width -= BoxBorder * 2; m_TextZone.height -= (BoxBorder - 2) * 2; m_TextZone.x += BoxBorder; m_TextZone.y += BoxBorder - 2;
	}
	
	if (Shadow) ShadowText(String, Style);
	
	GUI.Label(m_TextZone, String, Style);
	if (Squeezed) GUI.matrix = m_TextMatBak;
	
	return m_TextZone;
}
/// <summary>
/// Draws four shifted copies in OutlineColor, then the text in the previous GUI.color on top.
/// Example: font size 20 with Coeff 1 gives a shift of 1.5. The copies go 1.5 left, 2.5 right and 1
/// down, 1.5 down, and 1.5 up, all in virtual units.
/// </summary>
public static void				Outline(string String, float x, float y, Color OutlineColor, EAlign AlignX = EAlign.e_Center, EAlign AlignY = EAlign.e_Center, float Coeff = 1.0f) {
	Color						BakColor = GUI.color;
	GUI.color = OutlineColor;
	float						bx = m_Label.fontSize * 0.075f * Coeff, by = 0;

	Text(String, x - bx, y - by, AlignX, AlignY, false);
	Text(String, x + bx + 1, y + by + 1, AlignX, AlignY, false);
	Text(String, x - by, y + bx, AlignX, AlignY, false);
	Text(String, x + by, y - bx, AlignX, AlignY, false);
	GUI.color = BakColor;
	Text(String, x, y, AlignX, AlignY, false);
}

/// <summary>
/// Anchors the text inside Zone according to the alignments and passes Zone.width as MaxWidth, so
/// text wider than the zone is squeezed to fit. For vertical alignment, e_Right stands for e_Down.
/// </summary>
public static void				Text(string String, Rect Zone, bool Shadow = false, EAlign AlignX = EAlign.e_Center, EAlign AlignY = EAlign.e_Center, GUIStyle BoxStyle = null, float BoxBorder = 5.0f) {
	float			x = Zone.x, y = Zone.y;
	switch(AlignX) {
		case EAlign.e_Center: x += Zone.width * 0.5f; break;
		case EAlign.e_Right: x += Zone.width; break;
	}
	switch(AlignY) {
		case EAlign.e_Center: y += Zone.height * 0.5f; break;
		case EAlign.e_Right: y += Zone.height; break;
	}
	Text(String, x, y, AlignX, AlignY, Shadow, false, Zone.width, BoxStyle, BoxBorder);
}
/// <summary>
/// With global scale, m_TextZone is in GUI units and is tested against the local virtual mouse;
/// otherwise it is tested against the pixel mouse.
/// </summary>
public static bool				IsMouseInTextZone() { return m_CurrentScreen.m_GlobalScale ? m_TextZone.Contains(m_LocalMousePos) : m_TextZone.Contains(m_MousePos); }

public static string StrSurf(out Vector2 Dimension, bool UpperCase, string Str, string Arg0, string Arg1) { Str = string.Format(Str, Arg0, Arg1); if (UpperCase) Str = CToo.ToUpperCaseLanguage(Str); return StrSurf(out Dimension, Str); }
public static string StrSurf(out Vector2 Dimension, bool UpperCase, string Str) { if (UpperCase) Str = CToo.ToUpperCaseLanguage(Str); return StrSurf(out Dimension, Str); }

/// <summary>
/// Measures Str in virtual units and returns it unchanged. When m_MaxPixelPerLine is set, the text
/// wraps at that width: height comes from CalcHeight at the wrap width, and width is the unwrapped
/// width capped at the wrap width. Otherwise a single line is measured.
/// </summary>
public static string StrSurf(out Vector2 Dimension, string Str) { if (m_MaxPixelPerLine > 0) { GUIContent Content = new GUIContent(Str); Dimension.y = GetAutoVirtualH(m_Label.CalcHeight(Content, GetAutoW(m_MaxPixelPerLine))); float Min, Max; m_Label.CalcMinMaxWidth(Content, out Min, out Max);	Dimension.x = Mathf.Min(m_MaxPixelPerLine, GetAutoVirtualW(Max)); } else { m_GuiContentForStrSurf.text = Str; Dimension = AutoGetVirtualSize(CalcSize(m_Label, m_GuiContentForStrSurf)); } return Str; }

/// <summary>
/// Reused by StrSurf for single-line measurement.
/// </summary>
static GUIContent m_GuiContentForStrSurf = new GUIContent(string.Empty);
static Vector2 CalcSize(GUIStyle Style, GUIContent Content) { Vector2 Size = Style.CalcSize(Content); return Size; }

public static void SetTextPos(Vector2 Pos) { m_TextPos = Pos; }
public static void Printf(string Str, params object[] Param) { Printf(false, Str, Param); }
public static void Printf(bool Uppercase, string Str, params object[] Param) { Print(string.Format(Str, Param), Uppercase, true);
}

/// <summary>
/// Uppercases once and measures, then passes Uppercase as false so the text is not converted twice.
/// </summary>
public static void Print(string Str, bool Uppercase = false, bool ShrinkToScreen = true, float MaxWidth = 0) { if (Uppercase) Str = CToo.ToUpperCaseLanguage(Str); Vector2 Dimension; Str = StrSurf(out Dimension, Str);	Print(Str, Dimension, false, ShrinkToScreen, MaxWidth); }
/// <summary>
/// Draws Str at the print cursor m_TextPos with m_Font, then advances the cursor. While wrapping is
/// active nothing is scaled. With MaxWidth, the text is squeezed to fit. Otherwise, with
/// auto-shrink on, text crossing the shrink range is squeezed by its visible fraction. Example:
/// text 100 wide at x 90 with range 100–180 loses 10 on each side, so the ratio is 0.8.
/// </summary>
public static void Print(string Str, Vector2 Dimension, bool Uppercase = false, bool ShrinkToScreen = true, float MaxWidth = 0) {
	bool				Scaled = false;
	if (Uppercase) Str = CToo.ToUpperCaseLanguage(Str);
	// m_Label stays upper-left between calls; justification is set here and reset at the end.
	if (m_Font.m_JustifyH != EAlign.e_Left) m_Label.alignment = (m_Font.m_JustifyH == EAlign.e_Center ? TextAnchor.UpperCenter : TextAnchor.UpperRight);

	float Lx = m_TextPos.x;
	
	if (m_MaxPixelPerLine > 0) { }
	else if (MaxWidth > 0) {
		if (Dimension.x > MaxWidth) {
			m_TextMatBak = GUI.matrix; 
			Vector2 Pivot = GetAuto(new Vector2(m_TextPos.x + CGraphicItem.Justify(Dimension.x, m_Font.m_JustifyH), m_TextPos.y));
			GUIUtility.ScaleAroundPivot(new Vector2(MaxWidth / Dimension.x, 1), Pivot);
			Scaled = true;
		}

	}
	else if (m_AutoShrinkText && m_ShrinkLx < m_ShrinkRx) {
		if (Lx < m_ShrinkLx || Lx + Dimension.x > m_ShrinkRx) {
			float 					InvisibleZone = Mathf.Max(m_ShrinkLx - Lx, 0) + Mathf.Max(Lx + Dimension.x - m_ShrinkRx, 0);
			float 					Ratio = (Dimension.x - InvisibleZone) / Dimension.x;
			m_TextMatBak = GUI.matrix; 
			Vector2 Pivot = GetAuto(new Vector2(m_TextPos.x + CGraphicItem.Justify(Dimension.x, m_Font.m_JustifyH), m_TextPos.y));
			GUIUtility.ScaleAroundPivot(new Vector2(Ratio, 1), Pivot);
			Scaled = true;
		}
	}
	m_LastPrintLx = Lx;
	m_LastPrintRx = Lx + Dimension.x;
	
	Rect					Bg = new Rect();
	// A background is drawn when its color is visible and a type is set. The shader is the font's
	// own, a circle, a blended rectangle for partial alpha, or a solid rectangle.
	bool					Background = m_Font.m_BackgroundColor.a > 0 && m_Font.m_BackgroundType != CTooFont.EBackgroundType.e_NoBg;
	if (Background) {
		CImage					Shader;
		if (m_Font.m_BackgroundType == CTooFont.EBackgroundType.e_Specified) Shader = m_Font.m_pShaderBg;
		else if (m_Font.m_BackgroundType == CTooFont.EBackgroundType.e_Circle) Shader = m_pCircleShader;
		else if (m_Font.m_BackgroundColor.a < 1) Shader = m_pRectBlendShader;
		else Shader = m_pRectangleShader;
		Bg.x = Lx - m_Font.m_Padding.xl;
		Bg.y = m_TextPos.y - m_Font.m_Padding.yu;
		Bg.width = Dimension.x + m_Font.m_Padding.xl + m_Font.m_Padding.xr;
		Bg.height = Dimension.y + m_Font.m_Padding.yu + m_Font.m_Padding.yd;
		Shader.Draw(Bg, m_Font.m_BackgroundColor);
	}
	
	// Unlike Text, m_TextZone is kept in virtual units here and converted with AutoGet when drawn.
	m_TextZone = new Rect( Lx, m_TextPos.y, Dimension.x, Dimension.y);

	if (m_Font.m_Shadow > 0) {
		Color SaveColor = Color.black;
		// Shadow is black at 70% of the text alpha, offset on both axes by the font height times
		// m_Shadow.
		SaveColor.a = 0.7f * m_Font.m_Color.a; 
		float ShadowSize = m_Font.m_Height * m_Font.m_Shadow;
		Color currentColor = GUI.contentColor;
		GUI.contentColor = SaveColor;
		Rect ShadowZone = m_TextZone;
		ShadowZone.x += ShadowSize;
		ShadowZone.y += ShadowSize;
		ShadowZone = AutoGet(ShadowZone);
		ShadowZone.x = Mathf.Round(ShadowZone.x);
		ShadowZone.y = Mathf.Round(ShadowZone.y);
		GUI.Label(ShadowZone, Str, m_Label);
		GUI.contentColor = currentColor;
	}
	GUI.color = m_Font.m_Color;
	GUI.Label(AutoGet(m_TextZone), Str, m_Label);
		
	// With a background, the cursor moves to the background's bottom-right corner. Otherwise it
	// moves right by the width; after a wrapped print it also moves down by the height, and
	// m_MaxPixelPerLine returns to 0 so wrapping lasts one print.
	if (Background) {
		m_TextPos.x = Bg.xMax;
		m_TextPos.y = Bg.yMax;
	}
	else {
		m_TextPos.x += Dimension.x;
		if (m_MaxPixelPerLine > 0) {
			m_TextPos.y += Dimension.y;
			m_MaxPixelPerLine = 0;
		}
	}

	m_Label.alignment = TextAnchor.UpperLeft;
	if (Scaled) GUI.matrix = m_TextMatBak;
}

/// <summary>
/// Switches TextField to the built-in editor below, which is drawn with Text and fed from
/// CInput.m_InputString.
/// </summary>
public static bool				m_CustomTextField = false;
/// <summary>
/// Caret and last string are shared by every custom field; a new or changed string moves the caret
/// to its end.
/// </summary>
private static int				m_CarretPos = 0;
private static string			m_LastTextField = null;


/// <summary>
/// Edits Str and returns the new value. The custom path handles caret keys on KeyDown and types
/// queued characters only on Repaint, then empties the queue so each character is used once.
/// </summary>
public static string 			TextField(Rect InputZone, string Str, GUIStyle Style = null, int MaxLength = 0) {
	if (!m_CustomTextField) {
		if (Style != null) return GUI.TextField(AutoGetLocal(InputZone), Str, Style);
		else if (MaxLength > 0) return GUI.TextField(AutoGetLocal(InputZone), Str, MaxLength);
		else return GUI.TextField(AutoGetLocal(InputZone), Str);
	}
	// A string that differs from the last one drawn puts the caret at its end.
	if (Str != m_LastTextField || m_CarretPos > Str.Length) m_CarretPos = Str.Length;
	if (Event.current.type == EventType.KeyDown) {
		switch(Event.current.keyCode) {
			case KeyCode.LeftArrow: if (m_CarretPos > 0) m_CarretPos--; break;
			case KeyCode.RightArrow: if (m_CarretPos < Str.Length) m_CarretPos++; break;
			// Forward delete also records the result as the last string, so the check above does
			// not move the caret to the end on the next call.
			case KeyCode.Delete: if (m_CarretPos < Str.Length) m_LastTextField = Str = Str.Substring(0, m_CarretPos) + Str.Substring(m_CarretPos + 1, Str.Length - m_CarretPos - 1); break;
			case KeyCode.Home: m_CarretPos = 0; break;
			case KeyCode.End: m_CarretPos = Str.Length; break;
		}
	}
	if (Event.current.type != EventType.Repaint) return Str;
	
	string 				Input = CInput.m_InputString;
	for(int i=0;i<Input.Length;i++) {
	char c = Input[i];
		// Backspace deletes before the caret and newlines are dropped. Other characters are
		// inserted while the length is under MaxLength, where 0 means no limit.
		if (c == '\b') { if (m_CarretPos > 0) { Str = Str.Substring(0, m_CarretPos - 1) + Str.Substring(m_CarretPos, Str.Length - m_CarretPos); m_CarretPos--; } }
		else if (c == '\n' || c == '\r') continue;
		else if (MaxLength == 0 || Str.Length < MaxLength) {
			Str = Str.Substring(0, m_CarretPos) + c + Str.Substring(m_CarretPos, Str.Length - m_CarretPos); m_CarretPos++;
		}
	}

	CInput.m_InputString = string.Empty;
	
	if (Style == null) Draw9Cell(InputZone, m_TooltipBgStyle);
	string Output = Str.Substring(0, m_CarretPos);
	// Caret blink: time counted in 1/24 s ticks has bit 8 flip every 8 ticks, a third of a second.
	// The off phase shows '.' or, once MaxLength is reached, ':'.
	Output += (((int)(Time.realtimeSinceStartup * 24)) & 8) == 0 ? '|' : ((MaxLength == 0 || Str.Length < MaxLength) ? '.' : ':');
	Output += Str.Substring(m_CarretPos, Str.Length - m_CarretPos);
	Text(Output, InputZone);
	m_LastTextField = Str;
	
	return Str;
}



/// <summary>
/// Virtual point to world space through the active camera; y is flipped because Unity screen space
/// starts at the bottom.
/// </summary>
public static Vector3			ScreenToWorldPoint(Vector3 p) { p.x = GetX(p.x); p.y = GetUnityScreenY(p.y); return m_Active.m_Camera.ScreenToWorldPoint(p); }
public static Ray				ScreenPointToRay(Vector3 p) { p.x = GetX(p.x); p.y = GetUnityScreenY(p.y); return m_Active.m_Camera.ScreenPointToRay(p); }
/// <summary>
/// Returns virtual x and y, with the camera depth left in z.
/// </summary>
public static Vector3			WorldToScreenPoint(Vector3 p, Camera Cam = null) { if (Cam == null) Cam = m_Active.m_Camera; p = Cam.WorldToScreenPoint(p); p.x = GetVirtualX(p.x); p.y = GetVirtualFromUnityScreenY(p.y); return p; }

/// <summary>
/// Inside a GUI event the event's modifier flags are used; outside one, the keys are polled.
/// </summary>
public static bool 				AltDown() { if (Event.current != null) return Event.current.alt; else return Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt); }

public static bool 				ShiftDown() { if (Event.current != null) return Event.current.shift; else return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift); }

/// <summary>
/// Grows r by Border on every side, plus AddTop above and AddBottom below. Example: (100,100,50,20)
/// with 15 gives (85,85,80,50).
/// </summary>
public static Rect				AddBorder(Rect r, float Border = 15.0f, float AddTop = 0, float AddBottom = 0) { r.x -= Border; r.width += Border * 2; r.y -= Border + AddTop; r.height += Border * 2 + AddBottom + AddTop; return r; }

public static void				LockCursor(bool On = true) { Cursor.lockState = On ? CursorLockMode.Locked : CursorLockMode.None; }
public static bool				IsCursorVisible() { return Cursor.lockState != CursorLockMode.Locked; }
public enum ECursor {
	e_Default,
	e_TargetToon,
	e_TargetToonNA,
	e_Attack,
	e_Forbiden,

	e_Nb
}


/// <summary>
/// Maps a sub-rect (u,v,w,h), given in the pixel size RealWidth×RealHeight of a source image, into
/// Zone. Example: u 16 of 64 across a 128 wide zone lands 32 units right of Zone.x.
/// </summary>
public static Rect				GetFitRect(float u, float v, float w, float h, float RealWidth, float RealHeight, ref Rect Zone) { RealWidth = Zone.width / RealWidth; RealHeight = Zone.height / RealHeight; return new Rect(Zone.x + u * RealWidth, Zone.y + v * RealHeight, w * RealWidth, h * RealHeight); }

/// <summary>
/// On a resolution change, marks every screen config stale for ResetMatrix to recompute, rescales
/// fonts, and lets the menu and game react. The stored size is updated by ComputeContext, not here.
/// Errors are logged so rendering continues.
/// </summary>
public static void OnPreRender() {
	if (Screen.width != m_LastScreenWidth || Screen.height != m_LastScreenHeight) {
		try {
			m_Ratio = Screen.width * 1.0f / Screen.height;
			for(int i=0;i<m_ScreenConfig.Length;i++) m_ScreenConfig[i].m_Computed = false;
			ComputeFontSizes();
			if (CMenuManagerSys.m_pTopMenu != null) CMenuManagerSys.m_pTopMenu.SetBackground3d();
			CGameSys.m_pCurrent.ScreenReset();
		}
		catch (System.Exception e) { Debug.LogErrorFormat("Crashed in OnPreRender : {0}", e); }
	}
}

/// <summary>
/// Jagged table indexed by icon then state, filled once by StaticInitDungeonGuardians.
/// </summary>
public static Texture2D[][]				m_Hud = null;
private static Dictionary<string, Texture2D>
								m_SilouhetteTex = null;
public  static Texture2D[]			m_CursorList = null;
public static ECursor			m_Cursor = ECursor.e_Default;

/// <summary>
/// Lists one name per EHud value in enum order; StaticInitDungeonGuardians asserts the count.
/// </summary>
public static string[]			m_HudFile = new string[(int) EHud.e_Nb] { "Cell", "PadArrowTurnLeft", "PadArrowUp", "PadArrowTurnRight", "PadArrowLeft", "PadArrowDown", "PadArrowRight", "AttackStop", "Attack", "SelectAll", "HealthPotion", "ManaPotion", "Inventory", "TalentTree", "ChatLog", "Map", "Close", "MissingIcon", "Menu", "Crash", "CustomizeGUI", "InventoryIn", "InventoryOut", "InventoryDrop", "InventorySlot", "InventoryDetail", "MobFrame", "MobFrameBars", "MobFrameDetail", "MobFrameLevel", "ToonPortrait", "ToonSelected", "ToonAggro", "ToonHealth", "ToonMana", "ToonEmptyBar", "CoolDownHand", "Stun", "Interrupted", "TalentPoint", "NotFighting", "AttackIndicator", "AbilityFrame", "AbilityHilight", "AbilityCD", "DotCD", "Macro1", "Macro2", "Void", "MapScroll", "MapCell", "MapCellOnSide", "MapParty", "MapPitAo", "MapPitSw", "MapPlate", "MapStair", "MapWall", "MapDoor", "MapBridge", "MapNextLevel", "MapColumn", "CastBar", "CastBarDetail", "CastBarFill", "CastBarDot", "CastShackle", "Confirm", "Cancel", "TalentNeedLeft", "TalentNeedUp", "TalentReroll", "TalentTreeBg", "ArrowUp", "ArrowLeft", "ArrowDown", "ArrowRight", "LoadingBar", "LoadingBarDetail", "CharacterSheetBg", "ChatLogBg", "LoadingBg", "GameName", "White", "ChatLogEntry", "MenuButton", "MenuButtonWide", "MenuButtonSmallWide", "MainBg", "MiscBg", "Incompatible", "MainCharacter" };
public static string[]			m_CursorFile = new string[(int) ECursor.e_Nb] { "Default", "TargetToon", "TargetToonNA", "Attack", "Forbidden" };
/// <summary>
/// Centered cursors are drawn with their middle on the mouse; the others put their top-left corner
/// one unit above and left of it.
/// </summary>
public static bool[]			m_CursorCentered = new bool[(int) ECursor.e_Nb] { false, true, true, false, false };
/// <summary>
/// Suffix per EButtonState; the normal state uses the bare name.
/// </summary>
public static string[]			m_ButtonStateExt = new string[(int)EButtonState.e_Nb] { "", "_H", "_A", "_D" };

public static Color				es_Color_Transparent = new Color(0, 0, 0, 0);

/// <summary>
/// Opens a Unity group at Virtual. Inside it, GUI positions start at the group corner, so the pixel
/// offsets are zeroed and the local mouse becomes group-relative. Only one pair of saved offsets
/// exists, so each BeginGroup is closed by EndGroup before another opens.
/// </summary>
public static void BeginGroup(Rect Virtual) { m_BakAddX = m_AddX; m_BakAddY = m_AddY; GUI.BeginGroup(AutoGet(Virtual)); m_LocalMousePos.x = m_VirtualMousePos.x - Virtual.x; m_LocalMousePos.y = m_VirtualMousePos.y - Virtual.y; m_AddX = 0; m_AddY = 0; }
/// <summary>
/// Restores the offsets and resets the local mouse to screen-level virtual coordinates.
/// </summary>
public static void EndGroup() { m_AddX = m_BakAddX; m_AddY = m_BakAddY; m_LocalMousePos = m_VirtualMousePos; GUI.EndGroup(); }

/// <summary>
/// Wraps Unity's scroll view. The scroll offset, converted to virtual units, is added to the local
/// mouse so hit tests inside the content match what is drawn.
/// </summary>
public static Vector2 BeginScrollView(Rect Area, Vector2 ScrollPosition, Rect TotalArea)
{
	ScrollPosition = GUI.BeginScrollView(AutoGetLocal(Area), ScrollPosition, AutoGetLocal(TotalArea));
	Vector2 ScrollOffset = AutoGetVirtualSize(ScrollPosition);
	m_LocalMousePos += ScrollOffset;
	m_LocalMouseDownPos += ScrollOffset;
	return ScrollPosition;
}

public static void EndScrollView() { m_LocalMousePos = m_VirtualMousePos; m_LocalMouseDownPos = m_VirtualMouseDownPos; GUI.EndScrollView(); }

/// <summary>
/// Per-pass setup: screen mode and matrix, then skin, then the default font size, which needs the
/// m_LocalScale that ResetMatrix has just reset.
/// </summary>
public static void SetContext(EScreenMode Mode)
{
	ResetMatrix(Mode);
	GUI.skin = m_GuiSkin;
	SetFontSize();
}

public static void ClearToolTip() { m_ToolTip = null; m_ToolTipForGui = false; m_NbClearToolTipFrame = 0; }

/// <summary>
/// Flips the mouse to a top-left origin and maps it to virtual units through the inverse scale
/// matrix. That matrix holds the base offset and scale, so the result is the same whether or not
/// global scale is on.
/// </summary>
public static void UpdateMousePos()
{
	m_MousePos = Input.mousePosition;
	m_MousePos.y = Screen.height - m_MousePos.y;
	m_VirtualMousePos = m_CurrentScreen.m_InverseGlobalScaleMatrix.MultiplyPoint3x4(m_MousePos);
}

/// <summary>
/// Measures and draws Str in a background frame anchored at virtual (x,y), by default above and
/// left of the point with an 8 unit gap, and returns the frame in virtual units. With Draw false it
/// only measures. When placed next to the cursor, a tooltip off the top is moved below the point,
/// and one off the right is pulled back.
/// </summary>
public static Rect DrawTooltip(string Str, float x, float y, float MinHeight = 0, EAlign AlignX = EAlign.e_Right, EAlign AlignY = EAlign.e_Right, bool Draw = true)
{
	Rect		R = new Rect();
	SetFontSize(es_DefaultFontSize * m_TooltipFontSizeScale, m_ToolTipFont);

	Vector2 Size = CalcSize(m_Label, new GUIContent(Str));
	if (MinHeight > 0) Size.y = Mathf.Max(GetAutoH(MinHeight), Size.y);
	R.x = Align(GetAutoX(x), Size.x, AlignX);
	R.y = Align(GetAutoY(y), Size.y, AlignY);
	if (AlignX == EAlign.e_Right) R.x -= 8;
	if (AlignY == EAlign.e_Right) R.y -= 8;
	R.width = Size.x;
	R.height = Size.y;

	if (m_ToolTipNextToCursor) {
		bool				Shift = false;;
		if (R.y < 0) {
			// Moves below the point with a 50 unit gap. If that overflows the bottom by more than
			// 5 px, it is pushed up and moved 50 units right.
			R.y += R.height + GetAutoH(50);
			float Delta = R.y + R.height;
			if (Delta > Screen.height + 5) { R.y -= Delta - (Screen.height + 5); R.x += GetAutoW(50); Shift = true; }
		}
		// After that sideways move, the tooltip jumps left of the point if it stays on screen
		// there, and otherwise stays put. Without that move, it is shifted left to end 8 px before
		// the right edge.
		if (R.xMax + 8 > Screen.width) {
			if (Shift) {
				float LxD = R.x - GetAutoW(60) - R.width;
				if (LxD >= 0) R.x = LxD;
			}
			else R.x -= R.xMax + 8 - Screen.width;
		}
	}

	// Frame padding is 8 units on each side horizontally and 4 units vertically around the text.
	Rect Bg = R;
	Bg.x -= 8;
	Bg.width += 16;
	Bg.y -= 4;
	Bg.height += 8;
	Bg = GetAutoVirtualRect(Bg);
	if (Draw) {
		Draw9Cell(Bg, m_TooltipBgStyle);
		GUI.Label(R, Str, m_Label);
	}
	return Bg;
}

/// <summary>
/// Draws the chosen cursor at the virtual mouse position unless the cursor is locked.
/// </summary>
private void DrawCursor(ECursor CursorType)
{
	if (!IsCursorVisible()) return;
	float px = m_VirtualMousePos.x, py = m_VirtualMousePos.y;
	if (m_CursorCentered[(int)CursorType]) { px -= EVirtual.es_CursorSize * 0.5f; py -= EVirtual.es_CursorSize * 0.5f; }
	else { px -= 1; py -= 1; }
	GUI.DrawTexture(AutoGet(new Rect(px, py, EVirtual.es_CursorSize, EVirtual.es_CursorSize)), m_CursorList[(int) CursorType]);
}

private static GUIStyle m_PopUpListStyle = null;
/// <summary>
/// Hint for GetControlID, shared by every popup list.
/// </summary>
private static readonly int m_PopupListHash =	"PopupList123456789".GetHashCode(); 
/// <summary>
/// Builds the style once: a transparent 2×2 texture as hover background, grey text that turns white
/// on hover, 4 px padding, and the base font size, which ComputeFontSizes updates later.
/// </summary>
public static void InitPopupList()
{
	if (m_PopUpListStyle != null) return; 	// already inited

	m_PopUpListStyle = new GUIStyle();
	m_PopUpListStyle.normal.textColor = Color.white;
	Texture2D normalTexture = new Texture2D(2, 2);
	Color[] normalColor = new Color[4];
	Color colorTexture = GetColor(1, 1, 1, 0);
	for(int i=0;i<normalColor.Length;i++) normalColor[i] = colorTexture;
	normalTexture.SetPixels(normalColor);
	normalTexture.Apply();

	m_PopUpListStyle.hover.background = m_PopUpListStyle.onHover.background = normalTexture;
	m_PopUpListStyle.hover.textColor = m_PopUpListStyle.onHover.textColor = Color.white;
	m_PopUpListStyle.normal.textColor = m_PopUpListStyle.onNormal.textColor = Color.gray;
	m_PopUpListStyle.padding.left = m_PopUpListStyle.padding.right = m_PopUpListStyle.padding.top = m_PopUpListStyle.padding.bottom = 4;
	
	m_PopUpListStyle.fontSize = m_BaseFontSize;
}

public static int PopupList(Rect Position, ref bool ShowList, int ListEntry, string Label, string[] ListContent, out float Height) { return PopupList(Position, ref ShowList, ListEntry, Label, ListContent, out Height, "button", "box", m_PopUpListStyle); }
/// <summary>
/// Button-like list that returns the selected index. A mouse down inside Area opens it and takes
/// hot control, and the next mouse up while open applies any pick and closes it. While open, the
/// current entry moves to the top of ListContent so it is drawn first from Area's top, and the
/// array is restored before returning. Height receives the open list's height in virtual units, or
/// 0 when closed.
/// </summary>
public static int PopupList(Rect Area, ref bool showList, int ListEntry, string Label, string[] ListContent, out float Height, GUIStyle ButtonStyle, GUIStyle BoxStyle, GUIStyle ListStyle)
{
	bool		mouseOver = false;
	int			controlID = GUIUtility.GetControlID(m_PopupListHash, FocusType.Passive);
	switch (Event.current.GetTypeForControl(controlID))
	{
		case EventType.MouseDown :
			if (Area.Contains(Event.current.mousePosition))
			{
				GUIUtility.hotControl = controlID;
				showList = true;
			}
			break;
		case EventType.MouseUp :
			if (showList)	mouseOver = true;
			break;
	}

	if (showList)
	{
		string ListEntryContent = ListContent[ListEntry];
		
		// Rotation example: [A,B,C,D] with entry 2 is shown as [C,A,B,D].
		for(int i=ListEntry;i > 0;i--) ListContent[i] = ListContent[i - 1];
		ListContent[0] = ListEntryContent; 
				
		// Every row is taken to be as tall as the first.
		Height = ListStyle.CalcHeight(new GUIContent(ListContent[0]), 1) * ListContent.Length; 
		Rect listRect = new Rect(Area.x, Area.y, Area.width, Height);
		
		Height = GetAutoVirtualH(Height);

		GUI.Box(listRect, string.Empty, BoxStyle);
		int newValue = GUI.SelectionGrid(listRect, ListEntry, ListContent, 1, ListStyle);
		for(int i=0;i<ListEntry;i++) ListContent[i] = ListContent[i + 1];
		ListContent[ListEntry] = ListEntryContent;
		// Grid index 0 is the current entry; indices after ListEntry are unchanged by the
		// rotation, and earlier ones are one higher. From the example above, picking row 1 (A)
		// gives 0 and row 3 (D) gives 3.
		if (mouseOver && newValue > 0)
		{
			if (newValue > ListEntry) ListEntry = newValue; 
			else ListEntry = newValue - 1; 
		}
	}
	else Height = 0;
	if (mouseOver) showList = false;

	return ListEntry;
}

public static Texture2D			m_LineTex;

/// <summary>
/// Draws a line Width pixels thick by rotating GUI.matrix around Start and stretching a 1×1 texture
/// along the x axis, then restores the matrix. Coordinates go straight to GUI without virtual
/// conversion. Example: Start (0,0) and End (3,4) give an angle of 53.13° and length 5; Width 3
/// puts the strip from y −2 to 1 before rotation.
/// </summary>
public static void DrawLine(Vector2 Start, Vector2 End, Color color, float Width = 1.0f) {
  	Matrix4x4 		BackupMatrix = GUI.matrix;
 
    // Generate a single pixel texture if it doesn't exist
    if (!m_LineTex) { m_LineTex = new Texture2D(1, 1); }
 
    GUI.color = color;
 
    // Determine the angle of the line.
	    Vector2 v = End - Start;
	    float angle = Mathf.Rad2Deg * Mathf.Atan2(v.y, v.x);
 
float d = Mathf.Ceil(Width * 0.5f);
	GUIUtility.RotateAroundPivot(angle, Start);
  GUI.DrawTexture(new Rect(Start.x, Start.y-d, v.magnitude, Width), m_LineTex);

 	GUI.matrix = BackupMatrix;
}

}
