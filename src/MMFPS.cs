/*
 * Counts frames and elapsed time, recomputes a rounded FPS roughly every half second, and draws it
 * with immediate-mode GUI.
 */
using UnityEngine;

public class MMFPS:MonoBehaviour
{
	/// <summary>
	/// The counters are static, so every active instance advances them on each frame.
	/// </summary>
	public static float FPS = 0;
    protected static int ms_nframeCount = 0;
	protected const float UPDATE_INTERVAL = 0.5f;
	protected static float ms_fElapsedTimer = 0.0f;

	protected Rect m_Position;

	public void Awake()
	{
		m_Position = new Rect(10f,Screen.height*0.5f,300f,300f);
	}
	
	// Update is called once per frame
	protected void Update () 
	{
		ms_nframeCount++;
		ms_fElapsedTimer += Time.deltaTime;	 
		if(ms_fElapsedTimer > UPDATE_INTERVAL)
		{
			// Example: 31 frames over 0.52 s gives 59.6, which rounds to 60.
			FPS = (Mathf.Round(ms_nframeCount/ ms_fElapsedTimer));
			ms_nframeCount = 0;
			ms_fElapsedTimer = 0.0f;
		}
	}

	protected void OnGUI()
	{
		GUI.Label(m_Position, "FPS:" + FPS);
	}

    public static void Create()
    {
    }
}
