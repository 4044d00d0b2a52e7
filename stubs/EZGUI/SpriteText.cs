// Stand-in for the EZ GUI library, written from the game's calls: SpriteText and PackedSprite.
using UnityEngine;

public class SpriteText : MonoBehaviour
{
	public string text = "";
	public Color color = Color.white;
	public Camera renderCamera;

	bool m_Hidden;

	public bool Persistent { get; set; }

	public string Text
	{
		get { return text; }
		set { text = value; }
	}

	// The camera the text is drawn by: the one set, else the main camera.
	public Camera RenderCamera
	{
		get { return renderCamera != null ? renderCamera : Camera.main; }
		set { renderCamera = value; }
	}

	public void SetColor(Color c)
	{
		color = c;
	}

	public void Hide(bool hide)
	{
		m_Hidden = hide;
		if (renderer != null)
			renderer.enabled = !hide;
	}

	public bool IsHidden()
	{
		return m_Hidden;
	}
}

public class PackedSprite : MonoBehaviour
{
}
