using UnityEngine;

/// <summary>
/// Takes a screenshot (the main menu slides out for it), then opens the share page.
/// </summary>
public class ButtonSocial : Button
{
	public string ShareURL;

	private bool m_sharing;

	void Start()
	{
		EventManager.instance.AddListener<ScreenshotCaptured>((evt) => {
			// Only the button that asked for the screenshot shares it.
			if (m_sharing)
			{
				m_sharing = false;
				Application.OpenURL(ShareURL);
			}
		});
	}

	public override void Pressed()
	{
		m_sharing = true;
		EventManager.instance.QueueEvent(new CaptureScreenshot());
	}
}
