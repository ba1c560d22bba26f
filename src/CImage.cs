/*
 * Loads named images described in an ini file and draws them in the GUI. Each image has between
 * one and eight texture stages, and each stage carries per-channel color generators and
 * texture-coordinate modifiers. An image may also carry a chain of vertex deformations and links
 * to images drawn before and after it. Get caches images in m_All, and the constructor resolves
 * the ini section, loads textures, parses the stages and picks a material. StaticInit must run
 * before the first Get, because the constructor reads m_Ini and drawing uses the shader ids it
 * fills. At draw time, SetStage sets the static time, entity and previous colors, and each stage's
 * Build methods then read those statics and shared scratch matrices, so these calls must not
 * interleave between images.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CImage : CReference {

	/// <summary>
	/// One texture layer of an image. Its ini keys carry no suffix for stage 0 and the suffix n+1
	/// for stage n, so stage 1 reads "Texture2", "RgbGen2" and "TcMod2".
	/// </summary>
	public class CStage {
		/// <summary>
		/// Stays null until a generator line is parsed, then holds one slot per EGen value; slots
		/// whose key is absent stay null and are skipped by BuildRgb and BuildAlpha.
		/// </summary>
		public CImage.CStage.CRgbGen[] m_RgbGen;
		public Texture2D m_Texture;

		/// <summary>
		/// Set only when the Texture value ends with '/' and the image name equals the section
		/// name; the stage then has no texture.
		/// </summary>
		public string m_TextureRoot;

		public CImage.CStage.CTcMod[] m_TcMod;

		/// <summary>
		/// Lookup table matched case-insensitively by Str; the last entry has a null Str, which
		/// string.Equals never matches, so it is never selected.
		/// </summary>
		private static CImage.CStage.CRgbInit[] m_RgbInit;

		private static string[] GenToString;

		private static CImage.CStage.CTcFuncInit[] ParseTcMod_Tab;

		/// <summary>
		/// Static 2x4 scratch matrices shared by every stage: rows are u and v, columns 0 and 1
		/// hold the linear part, column 3 the translation, and column 2 is never set nonzero here.
		/// </summary>
		private static float[][] m_TcMat;

		private static float[][] m_FinalTcMat;

		private static float[][] m_TempTcMat;

		public class CRgbGen {
			public CImage.ERgbFunc m_Function;

			public CImage.EWave m_Wave;

			public float[] m_Param;

			public Color m_Color;
		}

		private class CRgbInit {
			public CImage.ERgbFunc Func;

			public string Str;

			public int NbArg;

			public bool Wave;
		}

		public class CTcMod {
			public CImage.CStage.ETcFunc m_Function;
			public CImage.EWave m_Wave;
			public float[] m_Param;
		}

		private class CTcFuncInit {
			public CImage.CStage.ETcFunc Func;

			public string Str;

			public int NbArg;

			public bool Wave;
		}

		public enum ETcFunc {
			e_Tf_Rotate,
			e_Tf_Scale,
			e_Tf_Scroll,
			e_Tf_Stretch,
			e_Tf_Transform,
			e_Tf_Turb,
			e_Tf_Prev,
			e_Tf_None
		}

		/// <summary>
		/// Section may be null (image with no ini entry); the stage then keeps only its texture and
		/// root, with no color generators or modifiers.
		/// </summary>
		public CStage(string Name, string Root, Texture2D Tex, CTooIni.CSection Section, int Num = 0) {
			m_Texture = Tex;
			m_TextureRoot = Root;

			if (Section != null) {
				// Parses all five generators, from e_Rgb through e_Alpha, each from its own key.
				for (CImage.EGen gen = CImage.EGen.e_Rgb; gen < CImage.EGen.e_Nb; gen += 1) {
					ParseAlphaRgbGen(Name, Section, Num, gen);
				}
				string key = "TcMod";

				if (Num > 0) {
					key += Num + 1;
				}
				ParseTcMod(Name, Section.GetString(key, null, true), Num);
			}
		}

		static CStage() {
			CImage.CStage.m_RgbInit = new CImage.CStage.CRgbInit[] {
				new CImage.CStage.CRgbInit { Func = CImage.ERgbFunc.e_Rf_Identity, Str = "Identity", NbArg = 0, Wave = false },
				new CImage.CStage.CRgbInit { Func = CImage.ERgbFunc.e_Rf_Wave, Str = "Wave", NbArg = 4, Wave = true },
				new CImage.CStage.CRgbInit { Func = CImage.ERgbFunc.e_Rf_Entity, Str = "Entity", NbArg = 0, Wave = false },
				new CImage.CStage.CRgbInit { Func = CImage.ERgbFunc.e_Rf_OneMinusEntity, Str = "OneMinusEntity", NbArg = 0, Wave = false },
				new CImage.CStage.CRgbInit { Func = CImage.ERgbFunc.e_Rf_Prev, Str = "Prev", NbArg = 0, Wave = false },
				new CImage.CStage.CRgbInit { Func = CImage.ERgbFunc.e_Rf_Fixed, Str = "Fixed", NbArg = 1, Wave = false },
				new CImage.CStage.CRgbInit { Func = CImage.ERgbFunc.e_Rf_Prev, Str = null, NbArg = 0, Wave = false }
			};
			CImage.CStage.GenToString = new string[] {
				"RgbGen",
				"RedGen",
				"GreenGen",
				"BlueGen",
				"AlphaGen"
			};
			CImage.CStage.ParseTcMod_Tab = new CImage.CStage.CTcFuncInit[] {
				new CImage.CStage.CTcFuncInit { Func = CImage.CStage.ETcFunc.e_Tf_Rotate, Str = "Rotate", NbArg = 2, Wave = false },
				new CImage.CStage.CTcFuncInit { Func = CImage.CStage.ETcFunc.e_Tf_Scale, Str = "Scale", NbArg = 2, Wave = false },
				new CImage.CStage.CTcFuncInit { Func = CImage.CStage.ETcFunc.e_Tf_Scroll, Str = "Scroll", NbArg = 2, Wave = false },
				new CImage.CStage.CTcFuncInit { Func = CImage.CStage.ETcFunc.e_Tf_Stretch, Str = "Stretch", NbArg = 4, Wave = true },
				new CImage.CStage.CTcFuncInit { Func = CImage.CStage.ETcFunc.e_Tf_Transform, Str = "Transform", NbArg = 6, Wave = false },
				new CImage.CStage.CTcFuncInit { Func = CImage.CStage.ETcFunc.e_Tf_Turb, Str = "Turb", NbArg = 4, Wave = false },
				new CImage.CStage.CTcFuncInit { Func = CImage.CStage.ETcFunc.e_Tf_None, Str = "None", NbArg = 0, Wave = false }
			};
			CImage.CStage.m_TcMat = new float[][] {
				new float[4],
				new float[4]
			};
			CImage.CStage.m_FinalTcMat = new float[][] {
				new float[4],
				new float[4]
			};
			CImage.CStage.m_TempTcMat = new float[][] {
				new float[4],
				new float[4]
			};
		}

		/// <summary>
		/// Reads a line of the form "func [wave] params". For example, "Wave Sin 0.5 0.5 0 1" gives
		/// Param = {0.5, 0.5, 0, 1}, which ComputeWave reads as base 0.5, amplitude 0.5, phase 0
		/// and frequency 1.
		/// </summary>
		private void ParseAlphaRgbGen(string Name, CTooIni.CSection Section, int Num, CImage.EGen GenNum) {
			string genName = CImage.CStage.GenToString[(int)GenNum];
			string key = genName;

			if (Num > 0) {
				key += Num + 1;
			}
			string line = Section.GetString(key, null, true);

			if (line == null) {
				return;
			}
			int offset = 0;
			string word = CToo.GetString(line, ref offset, true, false);

			if (word.Length == 0) {
				Debug.LogWarningFormat("Warning: no func specified after {0} (in Stage {1:D} of Image '{2}')\n", new object[] {
					genName,
					Num + 1,
					Name
				});
			} else {
				if (m_RgbGen == null) {
					// Five slots, the value of EGen.e_Nb, so any EGen below e_Nb indexes safely.
					m_RgbGen = new CImage.CStage.CRgbGen[5];
				}
				// The slot is replaced even when the word is unrecognized; m_Function then keeps
				// its default e_Rf_None, which the Build switches ignore.
				CImage.CStage.CRgbGen cRgbGen = m_RgbGen[(int)GenNum] = new CImage.CStage.CRgbGen();
				int nbArg = -1;
				int i;

				for (i = 0; i < CImage.CStage.m_RgbInit.Length; i++) {
					if (word.Equals(CImage.CStage.m_RgbInit[i].Str, StringComparison.OrdinalIgnoreCase)) {
						cRgbGen.m_Function = CImage.CStage.m_RgbInit[i].Func;
						nbArg = CImage.CStage.m_RgbInit[i].NbArg;

						if (!CImage.CStage.m_RgbInit[i].Wave) {
							break;
						}
						cRgbGen.m_Wave = CImage.ParseWaveFunc(line, ref offset, Name);

						// An unknown or missing wave name disables the generator, and nbArg -1
						// skips reading parameters.
						if (cRgbGen.m_Wave == CImage.EWave.e_Wv_None) {
							cRgbGen.m_Function = CImage.ERgbFunc.e_Rf_None;
							nbArg = -1;
						}
						break;
					}
				}

				// i reaches the table length only when no entry matched, since every match leaves
				// the loop through break.
				if (i == CImage.CStage.m_RgbInit.Length) {
					Debug.LogWarningFormat("Warning: '{0}' is not a recognized {1} func (in Stage {2:D} of Image '{3}')\n", new object[] {
						word,
						genName,
						Num + 1,
						Name
					});
				} else if (cRgbGen.m_Function == CImage.ERgbFunc.e_Rf_Prev && GenNum != CImage.EGen.e_Rgb) {
					Debug.LogWarningFormat("Warning: '{0}' function can't be used with {1} (in Stage {2:D} of Image '{3}')\n", new object[] {
						CImage.CStage.m_RgbInit[i].Str,
						genName,
						Num + 1,
						Name
					});
					// No parameters are read for a Prev used on a single channel or alpha.
					nbArg = -1;
				}

				// A combined Fixed color is read as one hex word into m_Color. A per-channel Fixed
				// reads its single float into m_Param[0] through the branch below.
				if (cRgbGen.m_Function == CImage.ERgbFunc.e_Rf_Fixed && GenNum == CImage.EGen.e_Rgb) {
					word = CToo.GetString(line, ref offset, true, false);
					cRgbGen.m_Color = CMenu.GetColorFromHex(word);
				} else if (nbArg > 0) {
					cRgbGen.m_Param = new float[nbArg];
					i = 0;

					while (i < nbArg) {
						word = CToo.GetString(line, ref offset, true, false);

						// On a short line, the remaining parameters keep their default 0.
						if (word.Length == 0) {
							Debug.LogWarningFormat("Warning: not enough parameters specified for {0} func (Need {3}) (in Stage {1:D} of Image '{2}')\n", new object[] {
								genName,
								Num + 1,
								Name,
								nbArg
							});
							break;
						}
						CMath.ParseFloat(word, out cRgbGen.m_Param[i]);
						i += 1;
					}
				}
			}
		}

		/// <summary>
		/// Applies the combined RgbGen first and then the per-channel generators, so a RedGen,
		/// GreenGen or BlueGen overrides that channel; alpha is left to BuildAlpha. Entity reads
		/// the color that SetStage stored, and Prev reads the previous stage's result.
		/// </summary>
		public void BuildRgb(ref Color MyColor) {
			if (m_RgbGen == null) {
				return;
			}
			CImage.CStage.CRgbGen cRgbGen = m_RgbGen[0];

			if (cRgbGen != null) {
				switch (cRgbGen.m_Function) {
				case CImage.ERgbFunc.e_Rf_Identity:
					MyColor.r = (MyColor.g = (MyColor.b = 1f));
					break;
				case CImage.ERgbFunc.e_Rf_Wave:
					// A wave is clamped to 0..1. For example, base 0.5 with amplitude 0.5 and Sin
					// sweeps the full range.
					MyColor.r = (MyColor.g = (MyColor.b = Mathf.Clamp01(CImage.ComputeWave(cRgbGen.m_Wave, cRgbGen.m_Param[2], cRgbGen.m_Param[3], cRgbGen.m_Param[0], cRgbGen.m_Param[1]))));
					break;
				case CImage.ERgbFunc.e_Rf_Entity:
					MyColor.r = CImage.m_EntityColor.r;
					MyColor.g = CImage.m_EntityColor.g;
					MyColor.b = CImage.m_EntityColor.b;
					break;
				case CImage.ERgbFunc.e_Rf_OneMinusEntity:
					MyColor.r = 1f - CImage.m_EntityColor.r;
					MyColor.g = 1f - CImage.m_EntityColor.g;
					MyColor.b = 1f - CImage.m_EntityColor.b;
					break;
				case CImage.ERgbFunc.e_Rf_Prev:
					MyColor.r = CImage.m_PreviousColor.r;
					MyColor.g = CImage.m_PreviousColor.g;
					MyColor.b = CImage.m_PreviousColor.b;
					break;
				case CImage.ERgbFunc.e_Rf_Fixed: {
					for (int i = 0; i < 3; i++) {
						// The Color indexer maps 0, 1 and 2 to r, g and b.
						MyColor[i] = cRgbGen.m_Color[i];
					}
					break;
				}
				}
			}

			for (CImage.EGen eGen = CImage.EGen.e_Red; eGen <= CImage.EGen.e_Blue; eGen += 1) {
				cRgbGen = m_RgbGen[(int)eGen];

				if (cRgbGen != null) {
					// e_Red (1), e_Green (2) and e_Blue (3) map to the color indices 0, 1 and 2.
					int channel = (int)(eGen - 1);

					switch (cRgbGen.m_Function) {
					case CImage.ERgbFunc.e_Rf_Identity:
						MyColor[channel] = 1f;
						break;
					case CImage.ERgbFunc.e_Rf_Wave:
						MyColor[channel] = Mathf.Clamp01(CImage.ComputeWave(cRgbGen.m_Wave, cRgbGen.m_Param[2], cRgbGen.m_Param[3], cRgbGen.m_Param[0], cRgbGen.m_Param[1]));
						break;
					case CImage.ERgbFunc.e_Rf_Entity:
						MyColor[channel] = CImage.m_EntityColor[channel];
						break;
					case CImage.ERgbFunc.e_Rf_OneMinusEntity:
						MyColor[channel] = 1f - CImage.m_EntityColor[channel];
						break;
					case CImage.ERgbFunc.e_Rf_Prev:
						MyColor[channel] = CImage.m_PreviousColor[channel];
						break;
					case CImage.ERgbFunc.e_Rf_Fixed:
						// A per-channel Fixed value is written unclamped, unlike the wave case.
						MyColor[channel] = cRgbGen.m_Param[0];
						break;
					}
				}
			}
		}

		/// <summary>
		/// Uses slot 4 (e_Alpha) only, and leaves MyColor unchanged when that slot is empty.
		/// </summary>
		public void BuildAlpha(ref Color MyColor) {
			if (m_RgbGen == null) {
				return;
			}
			CImage.CStage.CRgbGen cRgbGen = m_RgbGen[4];

			if (cRgbGen == null) {
				return;
			}
			switch (cRgbGen.m_Function) {
			case CImage.ERgbFunc.e_Rf_Identity:
				MyColor.a = 1f;
				break;
			case CImage.ERgbFunc.e_Rf_Wave:
				MyColor.a = Mathf.Clamp01(CImage.ComputeWave(cRgbGen.m_Wave, cRgbGen.m_Param[2], cRgbGen.m_Param[3], cRgbGen.m_Param[0], cRgbGen.m_Param[1]));
				break;
			case CImage.ERgbFunc.e_Rf_Entity:
				MyColor.a = CImage.m_EntityColor.a;
				break;
			case CImage.ERgbFunc.e_Rf_OneMinusEntity:
				MyColor.a = 1f - CImage.m_EntityColor.a;
				break;
			case CImage.ERgbFunc.e_Rf_Prev:
				MyColor.a = CImage.m_PreviousColor.a;
				break;
			case CImage.ERgbFunc.e_Rf_Fixed:
				// Unclamped, as in the per-channel Fixed case of BuildRgb.
				MyColor.a = cRgbGen.m_Param[0];
				break;
			}
		}

		/// <summary>
		/// Splits Buf on ';' into modifiers of the form "func [wave] params". They are kept in
		/// order because BuildTcMod composes them in sequence.
		/// </summary>
		public void ParseTcMod(string Name, string Buf, int Num) {
			if (Buf == null) {
				return;
			}
			string[] token = CToo.GetToken(Buf, ';');

			if (token.Length == 0) {
				return;
			}
			m_TcMod = new CImage.CStage.CTcMod[token.Length];

			for (int i = 0; i < token.Length; i++) {
				Buf = token[i];
				int offset = 0;
				string word = CToo.GetString(Buf, ref offset, true, false);

				if (word.Length == 0) {
					// An empty token still gets a None entry, so the array has no null slots when
					// BuildTcMod reads each entry's m_Function.
					m_TcMod[i] = new CImage.CStage.CTcMod { m_Function = CImage.CStage.ETcFunc.e_Tf_None };
					Debug.LogWarningFormat("Warning: no function specified after TcMod (in '{0}' of Image '{1}')\n", new object[] {
						Buf,
						Name
					});
				} else {
					int nbArg = -1;
					CImage.CStage.CTcMod cTcMod = m_TcMod[i] = new CImage.CStage.CTcMod();
					int j;

					for (j = 0; j < CImage.CStage.ParseTcMod_Tab.Length; j++) {
						if (word.Equals(CImage.CStage.ParseTcMod_Tab[j].Str, StringComparison.OrdinalIgnoreCase)) {
							cTcMod.m_Function = CImage.CStage.ParseTcMod_Tab[j].Func;
							nbArg = CImage.CStage.ParseTcMod_Tab[j].NbArg;

							if (!CImage.CStage.ParseTcMod_Tab[j].Wave) {
								break;
							}
							cTcMod.m_Wave = CImage.ParseWaveFunc(Buf, ref offset, "TcMod");

							if (cTcMod.m_Wave == CImage.EWave.e_Wv_None) {
								cTcMod.m_Function = CImage.CStage.ETcFunc.e_Tf_None;
								nbArg = -1;
							}
							break;
						}
					}

					if (j == CImage.CStage.ParseTcMod_Tab.Length) {
						Debug.LogWarningFormat("Warning: '{0}' is not a recognized TcMod function (in '{1}' of Image '{2}')\n", new object[] {
							word,
							Buf,
							Name
						});
					} else if (cTcMod.m_Function == CImage.CStage.ETcFunc.e_Tf_None && token.Length > 1) {
						Debug.LogWarningFormat("Warning: '{0}' TcMod function must be used alone (in '{1}' of Image '{2}')\n", new object[] {
							CImage.CStage.ParseTcMod_Tab[j].Str,
							Num + 1,
							Name
						});
						// A None among other modifiers gets no parameters.
						nbArg = -1;
					}

					if (nbArg > 0) {
						cTcMod.m_Param = new float[nbArg];
						j = 0;

						while (j < nbArg) {
							word = CToo.GetString(Buf, ref offset, true, false);

							if (word.Length == 0) {
								// "Rotate" with only its speed is accepted silently. The start
								// angle stays 0, so "Rotate 90" turns 90 degrees per second from
								// 0.
								if (cTcMod.m_Function != CImage.CStage.ETcFunc.e_Tf_Rotate || j != 1) {
									Debug.LogWarningFormat("Warning: not enough parameters specified for TcMod function (in '{0}' of Image '{1}')\n", new object[] {
										Buf,
										Name
									});
								}
								break;
							}
							CMath.ParseFloat(word, out cTcMod.m_Param[j]);
							j += 1;
						}
					}
				}
			}
		}

		/// <summary>
		/// Composes two affine 2x4 transforms so that PrevM applies first and NextM second. The
		/// result is built in m_TempTcMat before copying, so SaveToM may be the same array as
		/// PrevM, as in BuildTcMod.
		/// </summary>
		private void MulMat4b2(float[][] SaveToM, float[][] NextM, float[][] PrevM) {
			for (int i = 0; i < 2; i++) {
				CImage.CStage.m_TempTcMat[i][0] = NextM[i][0] * PrevM[0][0] + NextM[i][1] * PrevM[1][0];
				CImage.CStage.m_TempTcMat[i][1] = NextM[i][0] * PrevM[0][1] + NextM[i][1] * PrevM[1][1];
				CImage.CStage.m_TempTcMat[i][2] = NextM[i][0] * PrevM[0][2] + NextM[i][1] * PrevM[1][2];
				CImage.CStage.m_TempTcMat[i][3] = NextM[i][0] * PrevM[0][3] + NextM[i][1] * PrevM[1][3] + NextM[i][3];
			}

			for (int j = 0; j < 2; j++) {
				for (int k = 0; k < 4; k++) {
					SaveToM[j][k] = CImage.CStage.m_TempTcMat[j][k];
				}
			}
		}

		/// <summary>
		/// Writes a 2x4 block into TcMat at rows 0-1 for even n and rows 2-3 for odd n; for
		/// example, n = 3 gives row 2. The caller must pass a zeroed matrix, since only nonzero
		/// entries are written.
		/// </summary>
		public void BuildTcMod(int n, ref Matrix4x4 TcMat) {
			int row = (n & 1) << 1;

			if (m_TcMod == null) {
				// With no modifiers, only the identity diagonal of this stage's block is set.
				TcMat[row + 1, 1] = 1f;
				TcMat[row, 0] = 1f;

				return;
			}

			for (int i = 0; i < m_TcMod.Length; i++) {
				CImage.CStage.CTcMod cTcMod = m_TcMod[i];

				for (int j = 0; j < 4; j++) {
					// Clears the scratch so each case below only needs to set its nonzero entries.
					CImage.CStage.m_TcMat[0][j] = (CImage.CStage.m_TcMat[1][j] = 0f);
				}

				switch (cTcMod.m_Function) {
				case CImage.CStage.ETcFunc.e_Tf_Rotate: {
					// Degrees to radians, negated: a speed of 90 after 1 second with offset 0
					// gives -90 degrees.
					float angle = -(CImage.m_Time * cTcMod.m_Param[0] + cTcMod.m_Param[1]) * 0.0174532924f;
					CImage.CStage.m_TcMat[0][0] = Mathf.Cos(angle);
					CImage.CStage.m_TcMat[0][1] = -Mathf.Sin(angle);
					CImage.CStage.m_TcMat[1][0] = Mathf.Sin(angle);
					CImage.CStage.m_TcMat[1][1] = Mathf.Cos(angle);
					break;
				}
				case CImage.CStage.ETcFunc.e_Tf_Scale:
					CImage.CStage.m_TcMat[0][0] = cTcMod.m_Param[0];
					CImage.CStage.m_TcMat[1][1] = cTcMod.m_Param[1];
					break;
				case CImage.CStage.ETcFunc.e_Tf_Scroll:
					CImage.CStage.m_TcMat[0][0] = (CImage.CStage.m_TcMat[1][1] = 1f);
					CImage.CStage.m_TcMat[0][3] = CImage.m_Time * cTcMod.m_Param[0];
					CImage.CStage.m_TcMat[1][3] = CImage.m_Time * cTcMod.m_Param[1];
					break;
				case CImage.CStage.ETcFunc.e_Tf_Transform:
					CImage.CStage.m_TcMat[0][0] = cTcMod.m_Param[0];
					CImage.CStage.m_TcMat[0][1] = cTcMod.m_Param[1];
					CImage.CStage.m_TcMat[1][0] = cTcMod.m_Param[2];
					CImage.CStage.m_TcMat[1][1] = cTcMod.m_Param[3];
					CImage.CStage.m_TcMat[0][3] = cTcMod.m_Param[4];
					CImage.CStage.m_TcMat[1][3] = cTcMod.m_Param[5];
					break;
				case CImage.CStage.ETcFunc.e_Tf_Turb: {
					// Turb params are base, amplitude, phase and frequency; one cycle per
					// 1/frequency seconds.
					float angle = (cTcMod.m_Param[2] + CImage.m_Time * cTcMod.m_Param[3]) * 6.2831855f;
					CImage.CStage.m_TcMat[0][0] = cTcMod.m_Param[1] * Mathf.Sin(angle) + cTcMod.m_Param[0];
					CImage.CStage.m_TcMat[1][1] = cTcMod.m_Param[1] * Mathf.Cos(angle) + cTcMod.m_Param[0];
					CImage.CStage.m_TcMat[0][3] = cTcMod.m_Param[1] * Mathf.Cos(angle);
					CImage.CStage.m_TcMat[1][3] = cTcMod.m_Param[1] * Mathf.Sin(angle);
					break;
				}
				case CImage.CStage.ETcFunc.e_Tf_Prev:
					CAssert.Check(false, "");
					break;
				case CImage.CStage.ETcFunc.e_Tf_Stretch: {
					float scale = CImage.ComputeWave(cTcMod.m_Wave, cTcMod.m_Param[2], cTcMod.m_Param[3], cTcMod.m_Param[0], cTcMod.m_Param[1]);
					CImage.CStage.m_TcMat[0][0] = (CImage.CStage.m_TcMat[1][1] = scale);
					break;
				}
				default:
					CImage.CStage.m_TcMat[0][0] = (CImage.CStage.m_TcMat[1][1] = 1f);
					break;
				}

				// The first modifier swaps buffers instead of copying, so m_FinalTcMat now holds
				// it and the old final array becomes the next scratch. Each later modifier is
				// applied on top of the result so far.
				if (i > 0) {
					MulMat4b2(CImage.CStage.m_FinalTcMat, CImage.CStage.m_TcMat, CImage.CStage.m_FinalTcMat);
				} else {
					float[][] swap = CImage.CStage.m_TcMat;
					CImage.CStage.m_TcMat = CImage.CStage.m_FinalTcMat;
					CImage.CStage.m_FinalTcMat = swap;
				}
			}

			// Copies u and v rows into this stage's pair of rows in TcMat.
			for (int k = 0; k < 2; k++) {
				int dst = row + k;

				for (int l = 0; l < 4; l++) {
					TcMat[dst, l] = CImage.CStage.m_FinalTcMat[k][l];
				}
			}
		}
	}

	/// <summary>
	/// DeformVertex table entry; NeedCentering sets e_DvNeedCenter on the image when matched.
	/// </summary>
	private class SDvFuncInit {
		public CImage.EDeformVertex Func;
		public string Str;
		public int NbArg;
		public bool Wave;

		public bool NeedCentering;
	}

	/// <summary>
	/// Singly linked list in parse order; BuildDeformVertex walks it through m_Next.
	/// </summary>
	public class CDeformVertex {
		public CImage.CDeformVertex m_Next;
		public CImage.EDeformVertex m_Function;
		public CImage.EWave m_Wave;
		public float[] Param;
	}

	public enum EDeformVertex {
		e_Dv_None,
		e_Dv_Scale,
		e_Dv_Move,
		e_Dv_RotateWave,
		e_Dv_Rotate,
		e_Dv_Skew
	}

	/// <summary>
	/// Indices into m_RgbGen and GenToString; e_Nb is their count.
	/// </summary>
	public enum EGen {
		e_Rgb,
		e_Red,
		e_Green,
		e_Blue,
		e_Alpha,
		e_Nb
	}

	public enum ERgbFunc {
		e_Rf_None,
		e_Rf_Identity,
		e_Rf_Wave,
		e_Rf_Entity,
		e_Rf_OneMinusEntity,
		e_Rf_Prev,
		e_Rf_Fixed
	}

	public enum EWave {
		e_Wv_None,
		e_Wv_Sin,
		e_Wv_Triangle,
		e_Wv_Square,
		e_Wv_Sawtooth,
		e_Wv_InverseSawtooth,
		e_Wv_Max
	}

	[Flags]
	public enum EFlag {
		e_Transparent = 1,
		e_Invisible = 2,
		e_RgbGen = 4,
		e_RedGen = 8,
		e_GreenGen = 16,
		e_BlueGen = 32,
		e_AlphaGen = 64,
		e_DeformVertex = 128,
		e_TcMod = 256,
		e_DvNeedCenter = 512,
		e_BuiltInTexture = 1024,
		e_Asset = 2048,
		e_For3dBackground = 4096
	}

	/// <summary>
	/// Cache of loaded images, keyed by name plus es_3dBackgroundTag for 3D-background variants;
	/// Get and Dispose must build the same key.
	/// </summary>
	public static Dictionary<string, CImage> m_All = new Dictionary<string, CImage>();
	/// <summary>
	/// Used as a set of formats with an alpha channel. It is filled with Dictionary.Add, which
	/// throws on a repeated key, so InitHasAlpha may run only once.
	/// </summary>
	public static Dictionary<TextureFormat, bool> m_HasAlpha = new Dictionary<TextureFormat, bool>();
	public static TextureFormat[] m_TextureWithAlpha = new TextureFormat[] {
		TextureFormat.Alpha8,
		TextureFormat.ARGB4444,
		TextureFormat.RGBA32,
		TextureFormat.ARGB32,
		TextureFormat.DXT5,
		TextureFormat.RGBA4444,
		TextureFormat.BGRA32,
		TextureFormat.RGBAHalf,
		TextureFormat.RGBAFloat,
		TextureFormat.DXT5Crunched,
		TextureFormat.PVRTC_RGBA2,
		TextureFormat.PVRTC_RGBA4,
		TextureFormat.ETC2_RGBA1,
		TextureFormat.ETC2_RGBA8,
		TextureFormat.ASTC_RGBA_4x4,
		TextureFormat.ASTC_RGBA_5x5,
		TextureFormat.ASTC_RGBA_6x6,
		TextureFormat.ASTC_RGBA_8x8,
		TextureFormat.ASTC_RGBA_10x10,
		TextureFormat.ASTC_RGBA_12x12,
		TextureFormat.BC7
	};
	/// <summary>
	/// Created by StaticInit; the constructor dereferences it.
	/// </summary>
	static CTooIni m_Ini;

	public const string m_BasePath = "Menu/Art/";

	private const int es_MaxStage = 8;

	/// <summary>
	/// Shader property ids per stage: stage 0 uses "_MainTex" and "_Color", and stage n uses
	/// "_Texture" and "_Color" with suffix n+1.
	/// </summary>
	public static readonly int[] m_TextureId = new int[es_MaxStage];

	public static readonly int[] m_ColorId = new int[es_MaxStage];

	public static int m_MainTextureId;

	public static int m_MetallicTextureId;

	/// <summary>
	/// Global counter that Draw uses to stop Before/After chains from drawing an image twice in one
	/// round.
	/// </summary>
	static int m_RunningFlag = 0;

	/// <summary>
	/// Both set by SetStage just before the stage Build methods read them.
	/// </summary>
	static Color m_EntityColor;
	static Color m_PreviousColor;
	static Material m_DefaultMaterial;

	private static CImage.SDvFuncInit[] m_DeformVertexTab;

	private const bool m_LinearTexture = true;

	public string m_Name;
	public CImage.CStage[] m_Stage;
	public Material m_Material;
	public float m_RoundSize;
	public float m_RoundSizeVertical;
	public float m_RoundScreenRatio;
	public float m_RoundScreenRatioVertical;
	public CImage.EFlag m_Flag;
	public int m_MyRunningFlag;
	public CImage.CDeformVertex m_DeformVertex;
	public CImage m_Before;
	public CImage m_After;
	private const string es_3dBackgroundTag = "§3D";

	/// <summary>
	/// Shared UV rectangle that Draw narrows for proportional items.
	/// </summary>
	private static Rect m_Uv;

	static Matrix4x4 m_MatrixBak;
	/// <summary>
	/// Set by SetStage to the global time modulo 900 seconds, plus the item's shader time.
	/// </summary>
	static float m_Time;

	public CImage() {
	}

	/// <summary>
	/// When Name has no section of its own, the parent path prefixes are tried. For "a/b/c", it
	/// tries "a/b" and then "a"; on a match, Name becomes the tail ("c" or "b/c") for texture
	/// lookup, while m_Name keeps the full name.
	/// </summary>
	public CImage(string Name, bool Needed, bool For3dBackground) {
		m_Name = Name;

		if (For3dBackground) {
			m_Flag |= CImage.EFlag.e_For3dBackground;
		}
		CTooIni.CSection cSection = m_Ini.FindSection(Name, false, false);

		if (cSection == null) {
			int num = Name.LastIndexOf("/");

			while (num != -1) {
				cSection = m_Ini.FindSection(Name.Substring(0, num), false, false);

				if (cSection != null) {
					Name = Name.Substring(num + 1);

					break;
				}

				// Stops at a leading '/', where num - 1 would be -1.
				if (num == 0) {
					break;
				}
				num = Name.LastIndexOf("/", num - 1);
			}
		}
		string str = null;

		if (cSection != null) {
			string material = cSection.GetString("Material", null, true);

			if (material != null && material.Length > 0) {
				str = material;
			}
		}

		if (cSection != null) {
			m_RoundSize = cSection.GetFloat("RoundSize", 0f, true);
			// The vertical rounding values default to the horizontal ones.
			m_RoundSizeVertical = cSection.GetFloat("RoundSizeV", m_RoundSize, true);
			m_RoundScreenRatio = cSection.GetFloat("RoundScale", 1f, true);
			m_RoundScreenRatioVertical = cSection.GetFloat("RoundScaleV", m_RoundScreenRatio, true);
			ParseDeformVertex(cSection.GetString("DeformVertexes", null, true));
			int stageCount = 1;

			// Counts only consecutive Texture2, Texture3 and so on: with Texture2 and Texture4 but
			// no Texture3, there are 2 stages.
			for (int i = 2; i <= es_MaxStage; i++) {
				string key = "Texture" + i;
				string value = cSection.GetString(key, null, true);

				if (value == null) {
					break;
				}
				stageCount++;
			}
			m_Stage = new CImage.CStage[stageCount];
		} else {
			m_Stage = new CImage.CStage[1];
		}

		// -1 means no wrap mode chosen. It is declared outside the loop and only reset when a
		// stage has a Texture value, so an earlier stage's choice can carry over.
		TextureWrapMode textureWrapMode = (TextureWrapMode)(-1);

		for (int i = 0; i < m_Stage.Length; i++) {
			string path = Name;
			string root = null;

			if (cSection != null) {
				string key = "Texture";

				if (i > 0) {
					key += i + 1;
				}
				string value = cSection.GetString(key, null, true);

				if (value != null && value.Length > 0) {
					textureWrapMode = (TextureWrapMode)cSection.GetInt(key + "_Repeat", -1, true);

					// A value ending in '/' is a root folder when the image name is the section
					// name; otherwise the image's file name is appended, and a lone "/" is
					// replaced by that name.
					if (value[value.Length - 1] == '/' && m_Name == cSection.m_Name) {
						path = null;
						root = value;
					} else {
						path = value;

						if (path[path.Length - 1] == '/') {
							if (path.Length > 1) {
								path += CTooFile.GetName(Name);
							} else {
								path = CTooFile.GetName(Name);
							}
						}
					}
				}
			}
			Texture2D texture2D = null;

			if (path != null) {
				// Names starting with '#' select built-in textures; e_Invisible also marks the
				// image as not drawn.
				if (path.Equals("#invisible", StringComparison.OrdinalIgnoreCase)) {
					texture2D = Texture2D.whiteTexture;
					m_Flag |= (CImage.EFlag.e_Invisible | CImage.EFlag.e_BuiltInTexture);
				} else if (path.Equals("#white", StringComparison.OrdinalIgnoreCase)) {
					texture2D = Texture2D.whiteTexture;
					m_Flag |= CImage.EFlag.e_BuiltInTexture;
				} else if (path.Equals("#black", StringComparison.OrdinalIgnoreCase)) {
					texture2D = Texture2D.blackTexture;
					m_Flag |= CImage.EFlag.e_BuiltInTexture;
				} else {
					path = "Menu/Art/" + path;
					texture2D = CTooFile.LoadTexture(path, true, false, true, true);

					if (CTooFile.m_LastFileIsAnAsset) {
						m_Flag |= CImage.EFlag.e_Asset;
					}
				}

				// A failed load falls back to white and is flagged as built-in so Dispose does not
				// free it.
				if (texture2D == null) {
					texture2D = Texture2D.whiteTexture;
					m_Flag |= CImage.EFlag.e_BuiltInTexture;

					if (Needed) {
						Debug.LogWarningFormat("Can't load texture '{0}' for Image '{1}'{2}", new object[] {
							path,
							m_Name,
							CMenuItem.GetCurrentParsedItemInfo()
						});
					}
				}
			}
			m_Stage[i] = new CImage.CStage(m_Name, root, texture2D, cSection, i);

			// The flags are image-wide, so once any stage is built-in or an asset, later stages'
			// wrap modes are left alone.
			if (!Is(CImage.EFlag.e_BuiltInTexture | CImage.EFlag.e_Asset) && texture2D != null) {
				CImage.CStage.CTcMod[] m_TcMod = m_Stage[i].m_TcMod;

				// A Scroll modifier selects Repeat so scrolled coordinates tile; a stage with no
				// modifiers defaults to Clamp.
				if (m_TcMod != null && textureWrapMode == (TextureWrapMode)(-1)) {
					int j;

					for (j = 0; j < m_TcMod.Length; j++) {
						if (m_TcMod[j].m_Function == CImage.CStage.ETcFunc.e_Tf_Scroll) {
							textureWrapMode = TextureWrapMode.Repeat;

							break;
						}
					}
				} else if (textureWrapMode == (TextureWrapMode)(-1)) {
					textureWrapMode = TextureWrapMode.Clamp;
				}
				texture2D.wrapMode = textureWrapMode;
			}
		}
		m_Material = ((str != null) ? (Resources.Load("Menu/Materials/" + str) as Material) : null);

		if (m_Material == null) {
			if (str != null) {
				Debug.LogWarningFormat("Can't load material '{0}' for Image '{1}'", new object[] {
					str,
					m_Name
				});
			}

			// Transparent when there is no texture, when an image without a section has an alpha
			// format, or when the section's Opaque key is false; that key defaults to true only
			// for formats without alpha.
			if (m_Stage[0].m_Texture == null || (cSection == null && CImage.HasAlpha(m_Stage[0].m_Texture.format)) || (cSection != null && !cSection.GetBool("Opaque", !CImage.HasAlpha(m_Stage[0].m_Texture.format)))) {
				m_Flag |= CImage.EFlag.e_Transparent;
			}

			// An automatic material is chosen only for multi-stage or tcmod images. Its name is
			// "Blend" or "Opaque" plus one "Blend" per extra stage, so three transparent stages
			// give "BlendBlendBlend". Otherwise m_Material stays null and Draw uses the plain GUI
			// path.
			if (m_Stage.Length > 1 || m_Stage[0].m_TcMod != null) {
				str = (Is(CImage.EFlag.e_Transparent) ? "Blend" : "Opaque");

				for (int j = 1; j < m_Stage.Length; j++) {
					str += "Blend";
				}
				m_Material = (Resources.Load("Menu/Materials/" + str) as Material);
			}

			if (m_Material == null && str != null) {
				Debug.LogWarningFormat("Can't load auto-material '{0}' for Image '{1}'", new object[] {
					str,
					m_Name
				});
			}
		} else if (m_Material.shader.renderQueue >= 3000) {
			m_Flag |= CImage.EFlag.e_Transparent;
		}

		if (cSection != null) {
			string linked = cSection.GetString("Before", null, true);

			if (linked != null) {
				// Linked images are resolved through Get, so they are shared with the cache.
				m_Before = CImage.Get(linked, true, false);
			}
			linked = cSection.GetString("After", null, true);

			if (linked != null) {
				m_After = CImage.Get(linked, true, false);
			}
		}
		Get();
	}

	/// <summary>
	/// Must run before the first Get: it creates m_Ini, fills m_HasAlpha and caches the shader ids.
	/// </summary>
	public static void StaticInit() {
		InitHasAlpha();

		if (CImage.m_Ini == null) {
			CImage.m_Ini = new CTooIni("Ini/Images.ini", true, false);
		}

		for (int i = 0; i < m_TextureId.Length; i++) {
			string textureName = "_Texture";
			string colorName = "_Color";

			if (i > 0) {
				textureName += i + 1;
				colorName += i + 1;
			} else {
				textureName = "_MainTex";
			}
			CImage.m_TextureId[i] = Shader.PropertyToID(textureName);
			CImage.m_ColorId[i] = Shader.PropertyToID(colorName);
		}
		CImage.m_MainTextureId = Shader.PropertyToID("_MainTex");
		CImage.m_MetallicTextureId = Shader.PropertyToID("_MetallicGlossMap");
		CImage.m_DefaultMaterial = (Resources.Load("Menu/Materials/Blend") as Material);
	}

	static CImage() {
		// Wave entries take their NbArg plus 4 wave parameters, so Move needs 7, Skew 6 and Scale
		// 4. None has NbArg -1 and is never appended; the null-Str entry never matches.
		CImage.m_DeformVertexTab = new CImage.SDvFuncInit[] {
			new CImage.SDvFuncInit { Func = CImage.EDeformVertex.e_Dv_None, Str = "None", NbArg = -1, Wave = false, NeedCentering = false },
			new CImage.SDvFuncInit { Func = CImage.EDeformVertex.e_Dv_Scale, Str = "Scale", NbArg = 0, Wave = true, NeedCentering = true },
			new CImage.SDvFuncInit { Func = CImage.EDeformVertex.e_Dv_Move, Str = "Move", NbArg = 3, Wave = true, NeedCentering = false },
			new CImage.SDvFuncInit { Func = CImage.EDeformVertex.e_Dv_Rotate, Str = "Rotate", NbArg = 4, Wave = false, NeedCentering = true },
			new CImage.SDvFuncInit { Func = CImage.EDeformVertex.e_Dv_RotateWave, Str = "RotateWave", NbArg = 0, Wave = true, NeedCentering = true },
			new CImage.SDvFuncInit { Func = CImage.EDeformVertex.e_Dv_None, Str = null, NbArg = 0, Wave = false, NeedCentering = false },
			new CImage.SDvFuncInit { Func = CImage.EDeformVertex.e_Dv_Skew, Str = "Skew", NbArg = 2, Wave = true, NeedCentering = true }
		};
		CImage.m_Uv = new Rect(0f, 0f, 1f, 1f);
	}

	private static void InitHasAlpha() {
		for (int i = 0; i < m_TextureWithAlpha.Length; i++) {
			m_HasAlpha.Add(m_TextureWithAlpha[i], true);
		}
	}

	public static bool HasAlpha(TextureFormat Format) {
		return m_HasAlpha.ContainsKey(Format);
	}

	public override string ToString() {
		return m_Name ?? "--null--";
	}

	/// <summary>
	/// Built-in white and black textures are only dropped, and other textures are freed through
	/// CToo.Free. The identity check is needed because e_BuiltInTexture is image-wide and may sit
	/// beside loaded textures.
	/// </summary>
	public override void Dispose() {
		if (m_Stage != null) {
			for (int i = 0; i < m_Stage.Length; i++) {
				if (m_Stage[i].m_Texture != null) {
					if (Is(CImage.EFlag.e_BuiltInTexture) && (m_Stage[i].m_Texture == Texture2D.whiteTexture || m_Stage[i].m_Texture == Texture2D.blackTexture)) {
						m_Stage[i].m_Texture = null;
					} else {
						CToo.Free(ref m_Stage[i].m_Texture, Is(CImage.EFlag.e_Asset));
					}
				}
			}
			m_Stage = null;
		}
		string key = m_Name;

		// Rebuilds the same key that Get used, so the right cache entry is removed.
		if (Is(CImage.EFlag.e_For3dBackground)) {
			key += es_3dBackgroundTag;
		}
		m_All.Remove(key);
	}

	public bool IsRounded() {
		return m_RoundSize != 0f;
	}

	public float GetRoundPixel() {
		return m_RoundSize * m_RoundScreenRatio;
	}

	public float GetRoundPixelVertical() {
		return m_RoundSizeVertical * m_RoundScreenRatioVertical;
	}

	/// <summary>
	/// True when any of the given bits is set.
	/// </summary>
	public bool Is(CImage.EFlag Flag) {
		return (Flag & m_Flag) != (CImage.EFlag)0;
	}

	/// <summary>
	/// Returns the cached image when present; otherwise it constructs the image and adds it
	/// afterward, so the constructor's own Before/After lookups cannot find it yet.
	/// </summary>
	public static CImage Get(string Name, bool Needed = true, bool For3dBackground = false) {
		CImage cImage;
		string key = Name;

		if (For3dBackground) {
			key += es_3dBackgroundTag;
		}

		if (m_All.TryGetValue(key, out cImage)) {
			cImage.Get();

			return cImage;
		}
		cImage = new CImage(Name, Needed, For3dBackground);
		m_All.Add(key, cImage);

		return cImage;
	}

	/// <summary>
	/// Consumes the next word of Buf; it logs and returns e_Wv_None for an empty or unknown name,
	/// which callers use to disable the function.
	/// </summary>
	private static CImage.EWave ParseWaveFunc(string Buf, ref int Offset, string Name) {
		string wave = CToo.GetString(Buf, ref Offset, true, false);

		if (wave.Equals("Sin", StringComparison.OrdinalIgnoreCase)) {
			return CImage.EWave.e_Wv_Sin;
		}

		if (wave.Equals("Triangle", StringComparison.OrdinalIgnoreCase)) {
			return CImage.EWave.e_Wv_Triangle;
		}

		if (wave.Equals("Square", StringComparison.OrdinalIgnoreCase)) {
			return CImage.EWave.e_Wv_Square;
		}

		if (wave.Equals("Sawtooth", StringComparison.OrdinalIgnoreCase)) {
			return CImage.EWave.e_Wv_Sawtooth;
		}

		if (wave.Equals("InverseSawtooth", StringComparison.OrdinalIgnoreCase)) {
			return CImage.EWave.e_Wv_InverseSawtooth;
		}

		if (wave.Length == 0) {
			Debug.LogWarningFormat("Warning: no Wave function specified in '{0}' (of Image '{1}')\n", new object[] {
				Buf,
				Name
			});
		} else {
			Debug.LogWarningFormat("Warning: '{0}' is not a recognized Wave function (in '{1}' of Image '{2}')\n", new object[] {
				wave,
				Buf,
				Name
			});
		}

		return CImage.EWave.e_Wv_None;
	}

	/// <summary>
	/// Parses ';'-separated deformations into the m_DeformVertex list. Unlike ParseTcMod, an empty
	/// function name stops parsing the remaining tokens, and unrecognized names add nothing.
	/// </summary>
	public void ParseDeformVertex(string Buf) {
		if (Buf == null) {
			return;
		}
		string[] token = CToo.GetToken(Buf, ';');

		for (int i = 0; i < token.Length; i++) {
			Buf = token[i];
			int offset = 0;
			string word = CToo.GetString(Buf, ref offset, true, false);

			if (word.Length == 0) {
				Debug.LogWarningFormat("Warning: no Function specified after DeformVertex of Image '{0}')\n", new object[] {
					m_Name
				});

				return;
			}
			int nbArg = -1;
			CImage.CDeformVertex cDeformVertex = new CImage.CDeformVertex();
			int j = 0;

			while (j < CImage.m_DeformVertexTab.Length) {
				if (word.Equals(CImage.m_DeformVertexTab[j].Str, StringComparison.OrdinalIgnoreCase)) {
					cDeformVertex.m_Function = CImage.m_DeformVertexTab[j].Func;
					nbArg = CImage.m_DeformVertexTab[j].NbArg;

					if (CImage.m_DeformVertexTab[j].NeedCentering) {
						m_Flag |= CImage.EFlag.e_DvNeedCenter;
					}

					if (!CImage.m_DeformVertexTab[j].Wave) {
						break;
					}
					// Wave entries read base, amplitude, phase and frequency first, then their own
					// parameters, so Move's x, y and z are Param[4..6].
					nbArg += 4;
					cDeformVertex.m_Wave = CImage.ParseWaveFunc(Buf, ref offset, m_Name);

					if (cDeformVertex.m_Wave == CImage.EWave.e_Wv_None) {
						cDeformVertex.m_Function = CImage.EDeformVertex.e_Dv_None;
						nbArg = -1;
					}

					break;
				}
				j++;
			}

			if (j == CImage.m_DeformVertexTab.Length) {
				Debug.LogWarningFormat("Warning: '{0}' is not a recognized DeformVertex function (of Image '{1}')\n", new object[] {
					word,
					m_Name
				});
			} else if (m_DeformVertex != null && cDeformVertex.m_Function == CImage.EDeformVertex.e_Dv_None) {
				Debug.LogWarningFormat("Warning: DeformVertex function '{0}' must be used alone (of Image '{1}')\n", new object[] {
					CImage.m_DeformVertexTab[j].Str,
					m_Name
				});
				nbArg = -1;
			}

			if (nbArg >= 0) {
				cDeformVertex.Param = new float[nbArg];
				j = 0;

				while (j < nbArg) {
					word = CToo.GetString(Buf, ref offset, true, false);

					if (word.Length == 0) {
						Debug.LogWarningFormat("Warning: not enough parameters specified for DeformVertex function (of Image '{0}') (found: {1:D}; needed: {2:D})\n", new object[] {
							m_Name,
							j,
							nbArg
						});

						break;
					}

					// A bad number is logged but parsing continues with the next word.
					if (!CMath.ParseFloat(word, out cDeformVertex.Param[j])) {
						Debug.LogWarningFormat("Warning: wrong parameter format for '{0}' specified for DeformVertex function (of Image '{1}') (found: {2:D}; needed: {3:D})\n", new object[] {
							word,
							m_Name,
							j,
							nbArg
						});
					}

					j++;
				}

				// Appended at the tail so BuildDeformVertex applies deformations in written order.
				if (m_DeformVertex != null) {
					CImage.CDeformVertex last = m_DeformVertex;

					while (true) {
						if (last.m_Next == null) {
							last.m_Next = cDeformVertex;

							break;
						}
						last = last.m_Next;
					}
				} else {
					m_DeformVertex = cDeformVertex;
				}
			}
		}
	}

	public Texture2D GetMainTexture() {
		return m_Stage[0].m_Texture;
	}

	public void SetMainTexture(Texture2D Tex) {
		m_Stage[0].m_Texture = Tex;
	}

	public void Draw(Rect Zone, bool UseFontColor = false) {
		Draw(Zone, UseFontColor ? CGui.m_Font.m_ImageColor : Color.white, null, false);
	}

	public void Draw(Rect Zone, CGraphicItem Gi) {
		Draw(Zone, CGui.m_Font.m_ImageColor, Gi, false);
	}

	/// <summary>
	/// Swaps MyMat in as m_Material so SetStage writes stage textures and colors into it, then
	/// restores the image's material and puts the final color on MyMat.
	/// </summary>
	public void SetStage(Material MyMat, Color MyColor, CGraphicItem Gi = null) {
		Material material = m_Material;
		m_Material = MyMat;
		SetStage(ref MyColor, Gi);
		m_Material = material;
		MyMat.color = MyColor;
	}

	/// <summary>
	/// Order matters: m_Time and m_EntityColor must be set before any stage's Build call. Stage 0
	/// starts from the incoming color; later stages start from white, and their Prev reads the
	/// preceding stage's result.
	/// </summary>
	public void SetStage(ref Color MyColor, CGraphicItem Gi = null) {
		CImage.m_Time = (float)(CToo.m_Time % 900.0);

		if (Gi != null) {
			CImage.m_Time += Gi.m_ShaderTime;
		}
		CImage.m_EntityColor = MyColor;

		if (m_Material != null) {
			// With a material, stage colors are computed in gamma space; without one, they are
			// computed on the color as given.
			MyColor = MyColor.gamma;
			m_Stage[0].BuildRgb(ref MyColor);
			m_Stage[0].BuildAlpha(ref MyColor);
			Matrix4x4 tcMat = Matrix4x4.zero;
			m_Stage[0].BuildTcMod(0, ref tcMat);
			Color stageColor = MyColor;

			for (int i = 1; i < m_Stage.Length; i++) {
				CImage.m_PreviousColor = stageColor;
				stageColor = Color.white;
				m_Stage[i].BuildRgb(ref stageColor);
				m_Stage[i].BuildAlpha(ref stageColor);
				m_Material.SetTexture(CImage.m_TextureId[i], m_Stage[i].m_Texture);
				m_Material.SetColor(CImage.m_ColorId[i], stageColor.gamma);
				m_Stage[i].BuildTcMod(i, ref tcMat);

				// Stages are paired into one Matrix4x4: stages 0 and 1 share rows 0-1 and 2-3.
				// Only the first pair is sent to "_TextureMatrix", and the matrix is re-zeroed
				// before the next pair.
				if ((i & 1) == 1) {
					if (i < 2) {
						m_Material.SetMatrix("_TextureMatrix", tcMat);
					}

					if (i < m_Stage.Length - 1) {
						tcMat = Matrix4x4.zero;
					}
				}
			}

			// Only a single-stage image reaches here with an unsent matrix; two or more stages
			// already sent theirs at i == 1.
			if ((m_Stage.Length & 1) == 1 && m_Stage.Length <= 2) {
				m_Material.SetMatrix("_TextureMatrix", tcMat);
			}
		} else {
			m_Stage[0].BuildRgb(ref MyColor);
			m_Stage[0].BuildAlpha(ref MyColor);
		}
	}

	public void Draw(Rect Zone, Color MyColor, CGraphicItem Gi = null, bool Recursive = false) {
		// Keeps the original zone, since proportional items shrink Zone below and the After image
		// must get the full size.
		Rect zone = Zone;
		bool matrixChanged = false;

		// A top-level call starts a new round and stamps this image. A nested call draws a linked
		// image only if its stamp differs from the current round, so cycles through Before/After
		// stop.
		if (m_Before != null) {
			if (!Recursive) {
				m_MyRunningFlag = ++m_RunningFlag;
				m_Before.Draw(Zone, MyColor, Gi, true);
			} else if (m_RunningFlag != m_MyRunningFlag) {
				m_MyRunningFlag = m_RunningFlag;
				m_Before.Draw(Zone, MyColor, Gi, true);
			}
		}
		SetStage(ref MyColor, Gi);
		// Rounded drawing needs the height to exceed about two corner heights: with a vertical
		// size of 10 and ratio 1, |height| must exceed 19.5.
		bool rounded = IsRounded() && Mathf.Abs(Zone.height) > GetRoundPixelVertical() * 1.95f;

		if (!rounded && Gi != null) {
			// The clamped percent is written back to the shared static.
			CGraphicItem.m_Percent = Mathf.Clamp01(CGraphicItem.m_Percent);

			if ((Gi.m_Flag & CGraphicItem.ERenderFlag.e_Rf_PropotionalWidth) != (CGraphicItem.ERenderFlag)0) {
				Zone.width *= CGraphicItem.m_Percent;
				// Crops rather than squashes: at 0.25, the zone is a quarter as wide and shows the
				// left quarter of the texture.
				CImage.m_Uv.width = CGraphicItem.m_Percent;
			} else {
				CImage.m_Uv.width = 1f;
			}

			if ((Gi.m_Flag & CGraphicItem.ERenderFlag.e_Rf_PropotionalHeight) != (CGraphicItem.ERenderFlag)0) {
				Zone.height *= CGraphicItem.m_Percent;
				CImage.m_Uv.height = CGraphicItem.m_Percent;
			} else {
				CImage.m_Uv.height = 1f;
			}
		}

		if (Gi != null && Gi.m_Rotate != 0f) {
			matrixChanged = true;
			// Saved here and restored after drawing so the rotation and deformations affect only
			// this image.
			CImage.m_MatrixBak = GUI.matrix;
			CGui.RotateAroundPivot(Gi.m_Rotate, Zone.position + Gi.m_Justify);
		}

		if (m_DeformVertex != null) {
			if (!matrixChanged) {
				matrixChanged = true;
				CImage.m_MatrixBak = GUI.matrix;
			}
			BuildDeformVertex(Zone.center);
		}
		bool snap = !matrixChanged && !CGui.m_CurrentScreen.m_GlobalScale;

		if (rounded) {
			if (m_Material == null) {
				// Unity's Graphics.DrawTexture color is neutral at 0.5 gray, so it is halved for
				// that call.
				MyColor *= 0.5f;
			}
			Draw9Cell(Zone, MyColor, snap);
		} else if (Gi == null) {
			if (m_Material == null) {
				GUI.color = MyColor;
				GUI.DrawTexture(CGui.AutoGetLocal(Zone), GetMainTexture(), ScaleMode.StretchToFill, Is(CImage.EFlag.e_Transparent));
			} else {
				m_Material.SetColor(CImage.m_ColorId[0], MyColor);
				Graphics.DrawTexture(CGui.AutoGetLocal(Zone), GetMainTexture(), m_Material);
			}
		} else {
			if (m_Material == null) {
				MyColor *= 0.5f;
			} else {
				m_Material.SetColor(CImage.m_ColorId[0], MyColor);
			}
			Graphics.DrawTexture(CGui.AutoGetLocal(Zone), GetMainTexture(), CImage.m_Uv, 0, 0, 0, 0, MyColor, m_Material);
		}

		if (matrixChanged) {
			GUI.matrix = CImage.m_MatrixBak;
		}

		if (m_After != null) {
			// The After chain starts a fresh round, so images already drawn in the Before chain
			// may draw again.
			if (!Recursive) {
				m_MyRunningFlag = ++m_RunningFlag;
				m_After.Draw(zone, MyColor, Gi, true);
			} else if (m_RunningFlag != m_MyRunningFlag) {
				m_MyRunningFlag = m_RunningFlag;
				m_After.Draw(zone, MyColor, Gi, true);
			}
		}
	}

	/// <summary>
	/// Draws a nine-slice: corners keep a fixed on-screen size from the rounding values, edges
	/// stretch along one axis and the center stretches along both. With a 64-pixel-wide texture and
	/// m_RoundSize 16, the corner UV width is 0.25 and the center UV width 0.5.
	/// </summary>
	public void Draw9Cell(Rect Zone, Color MyColor, bool Snap) {
		Texture2D mainTexture = GetMainTexture();
		Rect src = new Rect();
		Rect uv = new Rect();
		float autoW = CGui.GetAutoW(m_RoundSize * m_RoundScreenRatio);
		float autoH = CGui.GetAutoH(m_RoundSizeVertical * m_RoundScreenRatioVertical);
		float uvW = m_RoundSize / mainTexture.width;
		float uvH = m_RoundSizeVertical / mainTexture.height;
		Zone.x = CGui.GetAutoX(Zone.x);
		Zone.width = CGui.GetAutoW(Zone.width);
		Zone.height = CGui.GetAutoH(Zone.height);
		src.y = CGui.GetAutoY(Zone.y);
		// UV rows go from top to bottom starting at v = 1, because screen y grows downward while
		// texture v grows upward.
		uv.y = 1f;

		if (m_Material != null) {
			m_Material.color = MyColor;
		}

		for (int i = 0; i < 3; i++) {
			switch (i) {
			case 0:
				src.height = autoH;
				uv.height = uvH;
				break;
			case 1:
				src.height = Zone.height - 2f * autoH;
				uv.height = 1f - 2f * uvH;
				break;
			case 2:
				src.height = autoH;
				uv.height = uvH;
				break;
			}
			uv.y -= uv.height;

			// Rows or cells thinner than 0.1 pixel are skipped, but the position still advances.
			if (Mathf.Abs(src.height) > 0.1f) {
				src.x = Zone.x;
				uv.x = 0f;

				for (int j = 0; j < 3; j++) {
					switch (j) {
					case 0:
						src.width = autoW;
						uv.width = uvW;
						break;
					case 1:
						src.width = Zone.width - 2f * autoW;
						uv.width = 1f - 2f * uvW;
						break;
					case 2:
						src.width = autoW;
						uv.width = uvW;
						break;
					}

					if (Mathf.Abs(src.width) > 0.1f) {
						if (m_Material != null) {
							Graphics.DrawTexture(src, mainTexture, uv, 0, 0, 0, 0, m_Material);
						} else {
							Graphics.DrawTexture(src, mainTexture, uv, 0, 0, 0, 0, MyColor);
						}
					}
					src.x += src.width;
					uv.x += uv.width;
				}
			}
			src.y += src.height;
		}

		// Resets the material color, which was set at the start for all nine cells.
		if (m_Material != null) {
			m_Material.color = Color.white;
		}
	}

	/// <summary>
	/// Applies each deformation in list order to GUI.matrix around the zone center in screen space.
	/// Move shifts the pivot for later entries by the unconverted offset, and Skew is wrapped in
	/// translations so it skews about that center.
	/// </summary>
	public void BuildDeformVertex(Vector2 Center) {
		Center = CGui.AutoGet(Center);
		CImage.CDeformVertex cDeformVertex = m_DeformVertex;

		while (cDeformVertex != null) {
			switch (cDeformVertex.m_Function) {
			case CImage.EDeformVertex.e_Dv_Scale: {
				float wave = CImage.ComputeWave(cDeformVertex.m_Wave, cDeformVertex.Param[2], cDeformVertex.Param[3], cDeformVertex.Param[0], cDeformVertex.Param[1]);
				GUIUtility.ScaleAroundPivot(new Vector2(wave, wave), Center);
				break;
			}
			case CImage.EDeformVertex.e_Dv_Move: {
				float wave = CImage.ComputeWave(cDeformVertex.m_Wave, cDeformVertex.Param[2], cDeformVertex.Param[3], cDeformVertex.Param[0], cDeformVertex.Param[1]);
				Vector3 pos = new Vector3(wave * cDeformVertex.Param[4], wave * cDeformVertex.Param[5], wave * cDeformVertex.Param[6]);
				Center.x -= pos.x;
				Center.y -= pos.y;
				pos.x = CGui.GetAutoW(pos.x);
				pos.y = CGui.GetAutoH(pos.y);
				GUI.matrix *= Matrix4x4.Translate(pos);
				break;
			}
			case CImage.EDeformVertex.e_Dv_RotateWave: {
				float angle = CImage.ComputeWave(cDeformVertex.m_Wave, cDeformVertex.Param[2], cDeformVertex.Param[3], cDeformVertex.Param[0], cDeformVertex.Param[1]);
				GUIUtility.RotateAroundPivot(angle, Center);
				break;
			}
			case CImage.EDeformVertex.e_Dv_Rotate: {
				// Degrees: a Param[0] of 45 turns 45 degrees per second of m_Time.
				float angle = CImage.m_Time * cDeformVertex.Param[0];
				GUIUtility.RotateAroundPivot(angle, Center);
				break;
			}
			case CImage.EDeformVertex.e_Dv_Skew: {
				float wave = CImage.ComputeWave(cDeformVertex.m_Wave, cDeformVertex.Param[2], cDeformVertex.Param[3], cDeformVertex.Param[0], cDeformVertex.Param[1]);
				float skewX = cDeformVertex.Param[4];
				float skewY = cDeformVertex.Param[5];
				Matrix4x4 skew = Matrix4x4.identity;
				skew.m01 = skewX * wave;
				skew.m10 = skewY * wave;
				GUI.matrix *= Matrix4x4.Translate(Center) * skew * Matrix4x4.Translate(-Center);

				break;
			}
			}
			cDeformVertex = cDeformVertex.m_Next;
		}
	}

	/// <summary>
	/// Computes value * Amplitude + Base for a wave whose raw value runs 0..1 over each cycle of
	/// 1/Freq seconds. With phase 0, frequency 0.5 and time 1.5, the angle is 1.5π: Triangle gives
	/// 0.5 and Sawtooth 0.75. A negative angle keeps its sign through C#'s %, so Triangle and
	/// Sawtooth give negative raw values.
	/// </summary>
	public static float ComputeWave(CImage.EWave Wave, float Phase, float Freq, float Base, float Amplitude) {
		float angle = (Phase + CImage.m_Time * Freq) * 6.28318548f;
		float value = 0f;

		switch (Wave) {
		case CImage.EWave.e_Wv_Sin:
			// Shifted by a quarter turn so Sin starts at 0 at phase 0, like the other waves.
			value = (Mathf.Sin(angle - 1.57079637f) + 1f) * 0.5f;
			break;
		case CImage.EWave.e_Wv_Triangle:
			angle %= 6.28318548f;
			value = ((angle < 3.14159274f) ? (angle / 3.14159274f) : (1f - (angle - 3.14159274f) / 3.14159274f));
			break;
		case CImage.EWave.e_Wv_Square:
			angle %= 6.28318548f;
			value = ((angle < 3.14159274f) ? 0f : 1f);
			break;
		case CImage.EWave.e_Wv_Sawtooth:
			value = angle % 6.28318548f / 6.28318548f;
			break;
		case CImage.EWave.e_Wv_InverseSawtooth:
			value = 1f - angle % 6.28318548f / 6.28318548f;
			break;
		default:
			CAssert.Check(false, string.Empty);
			break;
		}

		return value * Amplitude + Base;
	}

	/// <summary>
	/// Draws one quad in immediate mode through MyMat or the default Blend material, using GUI
	/// pixel coordinates transformed by GUI.matrix.
	/// </summary>
	public static void DrawTexture(Rect Zone, Texture MyTexture, Rect Uv, Color MyColor, Material MyMat, bool Snap = false) {
		if (MyMat == null) {
			MyMat = CImage.m_DefaultMaterial;
		}

		// Rounds both edges separately so neighboring quads meet: x 10.4 with width 20.3 becomes x
		// 10 and width 21.
		if (Snap) {
			float xMax = Zone.xMax;
			Zone.x = Mathf.Round(Zone.x);
			Zone.width = Mathf.Round(xMax) - Zone.x;
			float yMax = Zone.yMax;
			Zone.y = Mathf.Round(Zone.y);
			Zone.height = Mathf.Round(yMax) - Zone.y;
		}
		// The texture and color must be on the material before SetPass, which applies them; the
		// color is doubled.
		MyMat.SetTexture(CImage.m_TextureId[0], MyTexture);
		MyMat.color = MyColor * 2f;
		GL.PushMatrix();
		MyMat.SetPass(0);
		GL.Color(Color.white);
		GL.LoadOrtho();
		// Maps pixel coordinates onto the 0..1 ortho range with y flipped: x / width and 1 - y /
		// height.
		Matrix4x4 ortho = Matrix4x4.identity;
		ortho.m00 = 1f / Screen.width;
		ortho.m11 = -1f / Screen.height;
		ortho.m13 = 1f;
		GL.MultMatrix(ortho * GUI.matrix);
		GL.Begin(GL.QUADS);
		// The top edge of the zone takes Uv.yMax, so the texture appears upright on a
		// downward-growing y axis.
		GL.TexCoord2(Uv.x, Uv.yMax);
		GL.Vertex3(Zone.x, Zone.y, 0.0f);
		GL.TexCoord2(Uv.xMax, Uv.yMax);
		GL.Vertex3(Zone.xMax, Zone.y, 0.0f);
		GL.TexCoord2(Uv.xMax, Uv.y);
		GL.Vertex3(Zone.xMax, Zone.yMax, 0.0f);
		GL.TexCoord2(Uv.x, Uv.y);
		GL.Vertex3(Zone.x, Zone.yMax, 0.0f);
		GL.End();
		GL.PopMatrix();
	}
}
