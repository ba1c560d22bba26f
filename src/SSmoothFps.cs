/// <summary>
/// Frame rate smoothing: Init gives the number of frames it averages over.
/// </summary>
public struct SSmoothFps
{
	public int m_NbFrame;

	public void Init(int NbFrame)
	{
		m_NbFrame = NbFrame;
	}
}
