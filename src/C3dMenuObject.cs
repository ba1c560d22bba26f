using UnityEngine;

/// <summary>
/// While enabled, pulses every child renderer's coloured materials; Unselect puts the backed-up
/// materials back and stops the pulse.
/// </summary>
public class C3dMenuObject : MonoBehaviour
{
	public bool m_MouseIn;
	public CRenderer[] m_Renderer;
	public static string[] m_DontBlink = new string[] { "New_grass (Instance)" };

	public class CRenderer
	{
		public Renderer m_Renderer;
		public Material[] m_MaterialBak;
		public Material[] m_CustomMaterial;
		public bool[] m_HasColor;
	}

	void StartUp()
	{
	}

	void OnDestroy()
	{
		if (m_Renderer != null)
		{
			for (int i = 0; i < m_Renderer.Length; ++i)
			{
				CRenderer a_Renderer = m_Renderer[i];
				for (int j = 0; j < a_Renderer.m_CustomMaterial.Length; ++j)
					Destroy(a_Renderer.m_CustomMaterial[j]);
				a_Renderer.m_CustomMaterial = null;
			}
			m_Renderer = null;
		}
	}

	void OnMouseEnter()
	{
		m_MouseIn = true;
	}

	void OnMouseExit()
	{
		m_MouseIn = false;
	}

	public void BackupMaterials()
	{
		Renderer[] rl = GetComponentsInChildren<Renderer>();
		m_Renderer = CArray.New<CRenderer>(rl.Length);
		for (int i = 0; i < m_Renderer.Length; ++i)
		{
			CRenderer a_Renderer = m_Renderer[i];
			a_Renderer.m_Renderer = rl[i];
			a_Renderer.m_MaterialBak = rl[i].materials;
			a_Renderer.m_CustomMaterial = new Material[a_Renderer.m_MaterialBak.Length];
			a_Renderer.m_HasColor = new bool[a_Renderer.m_CustomMaterial.Length];
			for (int j = 0; j < a_Renderer.m_CustomMaterial.Length; ++j)
			{
				a_Renderer.m_CustomMaterial[j] = new Material(a_Renderer.m_MaterialBak[j]);
				// The assignment inside the test records whether the copy has _Color; names listed
				// in m_DontBlink then get the flag cleared and never pulse.
				if (a_Renderer.m_HasColor[j] = a_Renderer.m_CustomMaterial[j].HasProperty("_Color"))
					for (int k = 0; k < m_DontBlink.Length; k++)
						if (m_DontBlink[k] == a_Renderer.m_CustomMaterial[j].name)
						{
							a_Renderer.m_HasColor[j] = false;
							break;
						}
			}
		}
	}

	public void Select()
	{
		if (m_Renderer == null) BackupMaterials();
		enabled = true;
	}

	public void Unselect()
	{
		if (m_Renderer != null)
		{
			for (int i = 0; i < m_Renderer.Length; ++i)
			{
				CRenderer a_Renderer = m_Renderer[i];
				a_Renderer.m_Renderer.materials = a_Renderer.m_MaterialBak;
			}
		}
		enabled = false;
	}

	void Update()
	{
		// The factor swings between 0.5 and 1.0 (sin = 0 gives 0.75) with a period of 2π/5 s;
		// unscaled time keeps it pulsing while the time scale is zero.
		float a = Mathf.Lerp(0.5f, 1.0f, (Mathf.Sin(Time.unscaledTime * 5.0f) + 1) * 0.5f);
		if (m_Renderer != null)
		{
			for (int i = 0; i < m_Renderer.Length; ++i)
			{
				CRenderer a_Renderer = m_Renderer[i];
				for (int j = 0; j < a_Renderer.m_CustomMaterial.Length; ++j)
				{
					if (a_Renderer.m_HasColor[j])
					{
						// Starts from the backup colour each frame so dimming never compounds;
						// only RGB is scaled, alpha stays.
						Color c = a_Renderer.m_MaterialBak[j].color;
						for (int x=0; x<3; ++x) c[x] *= a;
						a_Renderer.m_CustomMaterial[j].color = c;
					}
				}
				a_Renderer.m_Renderer.materials = a_Renderer.m_CustomMaterial;
			}
		}
	}
}
