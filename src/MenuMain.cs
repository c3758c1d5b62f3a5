/*
 * Shows the settings and credits panel, which drops from the top of the screen. As it opens, it
 * slows Time.timeScale to 0.01 and mutes audio. It also runs the autosave timer and the screenshot
 * sequence. Start connects the button handlers and builds the focus links around whichever
 * optional buttons are active. Update drives the panel's drop, the sideways slide between main and
 * credits, the Closing/Opening state machine, the autosave countdown and the completion of a
 * screenshot. MenuController calls Open and Close and reads state and firstItem.
 */
using UnityEngine;
using System.IO;
using System.Collections;

public class MenuMain : MonoBehaviour {

	/// <summary>
	/// Set false by Open. It becomes true again only after the closing animation or a screenshot
	/// finishes.
	/// </summary>
	public static bool IsClosed = true;
	/// <summary>
	/// The audio toggle sets this to 0 or 1, and it caps AudioListener.volume in Update.
	/// </summary>
	public static float MainVolume = 1f;

	public float ScaleForiPhones;
	public float ScaleForDesktop;

	public RectTransform MainTransform;
	public RectTransform CreditsTransform;

	public ButtonToggleOption AudioToggle;

	public ButtonToggleOption ThoughtsToggle;

	public ButtonToggleOption AutoCameraToggle;

	public Button SaveButton;
	public Button CreditsButton;

	public Button EverythingButton;

	public ButtonQualityPreset QualityButton;
	public ButtonQualityPreset ResolutionButton;

	public ButtonSocial TwitterButton;
	public ButtonSocial FacebookButton;

	public Button DORLink;
	public Button MountainLink;
	public Button CreditsBackButton;

	public Font NormalFont;
	public Font BoldFont;

	/// <summary>
	/// True from the start of Save until 1 s after SavingEnded; it blocks new saves.
	/// </summary>
	public static bool IsSaving;

	public static string ScreenshotPath {
		get {
			if (s_screenShotPath == null) {
				s_screenShotPath = Path.Combine( Application.persistentDataPath, "Screenshot.png");
			}
			return s_screenShotPath;
		}
	}

	private RectTransform m_transform;
	private static string s_screenShotPath;

	/// <summary>
	/// Moves from Closed to Opening to Open to Closing to Closed.
	/// </summary>
	private MenuState m_state;

	private enum SubMenu {
		Main, Credits
	}
	private SubMenu m_activeMenu;

	/// <summary>
	/// m_positionLerp runs from 0 (hidden above) to 1 (shown) and also drives the time scale and
	/// volume. m_menuLerp is 0 when the main page shows and -1 when the credits show.
	/// </summary>
	private Lerper m_positionLerp = new Lerper( EasingType.ExpoEaseOut );
	private Lerper m_menuLerp = new Lerper( EasingType.ExpoEaseOut );
	private Vector3 m_closedPos;
	private Vector3 m_openPos;

	/// <summary>
	/// Seconds until the next autosave. It counts down only while positive.
	/// </summary>
	private float m_saveTimer;
	private bool m_bCanSave;

	private bool m_bScreenshotInProgress;
	private bool m_bResolutionChanged;

	private float m_screenShotWait;

	/// <summary>
	/// The focus target when MenuController opens this panel. It follows the last shown page, so
	/// reopening the menu after leaving it on credits lands on DORLink.
	/// </summary>
	public InterfaceItem firstItem {
		get {
			switch (m_activeMenu) {
			case SubMenu.Main:
				return SaveButton.item;
			case SubMenu.Credits:
				return DORLink.item;
			}
			return SaveButton.item;
		}
	}

	public MenuState state {
		get {
			return m_state;
		}
	}

	private void Start() {

		Application.targetFrameRate = 60;
		
		AudioListener.volume = MainVolume;

		AudioToggle.OnPress += HandleButton;
		ThoughtsToggle.OnPress += HandleButton;
		AutoCameraToggle.OnPress += HandleButton;

		SaveButton.OnPress += HandleButton;
		CreditsButton.OnPress += HandleButton;

		EverythingButton.OnPress += HandleLink;

		QualityButton.OnChanged += HandleQualityPreset;
		QualityButton.MainButton.OnPress += ToggleQuality;

		ResolutionButton.OnChanged += HandleResolutionButton;

		DORLink.OnPress += HandleLink;
		MountainLink.OnPress += HandleLink;

		CreditsBackButton.OnPress += HandleButton;

		// When the Steam subscription check succeeds, the button is hidden and every focus link to
		// it is skipped, so focus cannot reach a hidden button.
		bool everythingIsAvailable = true;

		if (SteamManager.Initialized && Steamworks.SteamApps.BIsSubscribedApp( new Steamworks.AppId_t(582270))) {
			EverythingButton.gameObject.SetActive(false);
			everythingIsAvailable = false;
		}

		// The left column is Save, Thoughts, AutoCamera, Audio, Credits. The right column is
		// Quality, then Resolution, Everything and the social row, each only if active. For
		// example, with no Resolution and no Everything button, Quality's down link goes to
		// Facebook.
		SaveButton.down = ThoughtsToggle.item;
		ThoughtsToggle.right = QualityButton.item;

		ThoughtsToggle.up = SaveButton.item;
		ThoughtsToggle.down = AutoCameraToggle.item;

		AutoCameraToggle.up = ThoughtsToggle.item;
		AutoCameraToggle.down = AudioToggle.item;

		AudioToggle.up = AutoCameraToggle.item;
		AudioToggle.down = CreditsButton.item;

		CreditsButton.up = AudioToggle.item;

		if (everythingIsAvailable) {
			CreditsButton.right = EverythingButton.item;
			EverythingButton.left = CreditsButton.item;
		}

		QualityButton.up = SaveButton.item;
		QualityButton.left = ThoughtsToggle.item;

		if (ResolutionButton.gameObject.activeInHierarchy) {
			QualityButton.down = ResolutionButton.item;
			ResolutionButton.up = QualityButton.item;

			ResolutionButton.left = AutoCameraToggle.item;

			if (everythingIsAvailable) {
				ResolutionButton.down = EverythingButton.item;
				EverythingButton.up = ResolutionButton.item;
			}

			AutoCameraToggle.right = ResolutionButton.item;

			ResolutionButton.MainButton.OnPress += ToggleResolution;

		} else {
			if (everythingIsAvailable) {
				QualityButton.down = EverythingButton.item;
				EverythingButton.up = QualityButton.item;
			}
		}


		// The social row hangs under the lowest active button of the right column.
		if (TwitterButton.gameObject.activeInHierarchy) {

			if (everythingIsAvailable) {
				EverythingButton.down = FacebookButton.item;
				FacebookButton.up = EverythingButton.item;
			} else if (ResolutionButton.gameObject.activeInHierarchy) {
				ResolutionButton.down = FacebookButton.item;
				FacebookButton.up = ResolutionButton.item;
			} else {
				QualityButton.down = FacebookButton.item;
				FacebookButton.up = QualityButton.item;
			}
			TwitterButton.right = FacebookButton.item;
			FacebookButton.left = TwitterButton.item;
		}

		// The credits page column runs DORLink, MountainLink, CreditsBackButton.
		DORLink.down = MountainLink.item;
		MountainLink.up = DORLink.item;
		MountainLink.down = CreditsBackButton.item;
		CreditsBackButton.up = MountainLink.item;

		m_transform = GetComponent<RectTransform>();

		m_state = MenuState.Closed;
		IsClosed = true;

		// The first autosave comes 600 s after loading a save, or otherwise 30 s after start.
		if (SaveGame.IsLoading) {
			m_saveTimer = 600f;
		} else {
			m_saveTimer = 30f;
		}
		m_bCanSave = true;

		// Extinction blocks both autosaves and requested saves until MountainSaved, which allows
		// saving again and sets a 5 s timer.
		EventManager.instance.AddListener<ExtinctionBegan>( (evt)=>{
			m_bCanSave = false;
		});

		EventManager.instance.AddListener<MountainSaved>( (evt)=>{
			m_bCanSave = true;
			m_saveTimer = 5f;
		});

		// Ignored while a save or screenshot is in progress, or while saving is blocked.
		EventManager.instance.AddListener<RequestSave>( (evt)=>{
			if (m_bCanSave && !IsSaving && !m_bScreenshotInProgress) {
				StartCoroutine(Save());
			}
		});

		EventManager.instance.AddListener<SavingEnded>( (evt)=>{
			SaveButton.font = NormalFont;
		});

		// Starts the slide-out from fully open and turns touch input off. Update finishes the
		// capture.
		EventManager.instance.AddListener<CaptureScreenshot>( (evt)=>{
			m_bScreenshotInProgress = true;
			TouchInput.instance.enabled = false;
			m_state = MenuState.Closing;
			m_positionLerp.Begin( 1f, 0f, 0.5f );
		});

		// The flag is handled on the next Update, which refreshes the resolution button.
		EventManager.instance.AddListener<GameResolutionChanged>( (evt)=>{
			m_bResolutionChanged = true;
		});


	}

	private void Update() {
		if (!m_positionLerp.done) {
			m_positionLerp.UpdateUnscaled();
		}

		if (!m_menuLerp.done) {
			m_menuLerp.UpdateUnscaled();
		}
		// Credits sit one width to the left of the main page. At -1 the main page moves one width
		// right and credits arrive at 0.
		MainTransform.anchoredPosition = Vector2.left*MainTransform.rect.width*m_menuLerp.value;
		CreditsTransform.anchoredPosition = MainTransform.anchoredPosition + Vector2.left*MainTransform.rect.width;

		if (m_bResolutionChanged) {
			SetResolutionUI();
			m_bResolutionChanged = false;
		}

		switch( m_state ) {
		// On a screenshot close, the capture runs only once the panel is hidden, then waits 1 s
		// while IsClosed stays false. A normal close sets IsClosed at once.
		case MenuState.Closing:
			if( m_positionLerp.done ) {
				if (m_bScreenshotInProgress) {
					Application.CaptureScreenshot(ScreenshotPath);
					EventManager.instance.QueueEvent( new ScreenshotFlash() );

					m_screenShotWait = 1f;

					m_state = MenuState.Closed;
				} else {
					m_state = MenuState.Closed;
					IsClosed = true;
				}
			}
			break;
		case MenuState.Opening:
			if( m_positionLerp.done ) {
				m_state = MenuState.Open;
			}
			break;
		}
	
		// Time scale is 1 - 0.99 × value: 0.01 when open and 0.505 halfway. During a screenshot it
		// is left unchanged until capture completes and sets it to 1.
		m_transform.anchoredPosition = CoolStuff.Lerp( Vector3.up*m_transform.rect.height, Vector3.zero, m_positionLerp );
		if (!m_bScreenshotInProgress) {
			Time.timeScale = 1f-m_positionLerp*0.99f;
		}
		// Volume is 0 when fully open and returns to MainVolume when closed.
		AudioListener.volume = Mathf.Min(MainVolume, 1f-m_positionLerp);

		// Uses scaled deltaTime, so the countdown nearly stops while the panel is open. Once the
		// timer reaches 0 it stays there until Save resets it to 600 or MountainSaved sets 5.
		if (m_bCanSave && !m_bScreenshotInProgress && !IsSaving && m_saveTimer > 0f) {
			m_saveTimer -= Time.deltaTime;
			if (m_saveTimer <= 0f) {
				StartCoroutine( Save() );
			}
		}
		// Completion needs the wait elapsed, the state Closed and the file present. It then queues
		// ScreenshotCaptured, which MenuController uses to turn ButtonMain back on, plus
		// MainMenuClosed, and restores time and touch input.
		if (m_bScreenshotInProgress) {
			m_screenShotWait -= Time.fixedDeltaTime;

			if (m_screenShotWait <= 0f && m_state == MenuState.Closed && File.Exists( ScreenshotPath )) {
				
				EventManager.instance.QueueEvent( new ScreenshotCaptured() );
				EventManager.instance.QueueEvent( new MainMenuClosed() );
				Time.timeScale = 1f;
				m_bScreenshotInProgress = false;
				TouchInput.instance.enabled = true;
				IsClosed = true;
			}
		}
	}

	/// <summary>
	/// WaitForSeconds uses scaled time, so with the panel open at a time scale of 0.01 the 3 s
	/// delay lasts about 300 s of real time.
	/// </summary>
	private IEnumerator Save() {
		IsSaving = true;
		EventManager.instance.TriggerEvent( new SavingBegan() );
		yield return new WaitForSeconds( 3f );
		SaveGame.Save();
		EventManager.instance.TriggerEvent( new SavingEnded() );
		yield return new WaitForSeconds( 1f );
		m_saveTimer = 600f;
		IsSaving = false;
	}

	/// <summary>
	/// Starts from the current value so that reversing mid-open is smooth. MainMenuClosed lets
	/// MenuController turn the other buttons back on.
	/// </summary>
	public void Close() {
		m_state = MenuState.Closing;
		m_positionLerp.Begin( m_positionLerp.value, 0f, 0.5f );

		EventManager.instance.QueueEvent( new MainMenuClosed() );

	}

	/// <summary>
	/// Always starts from 0. The toggles and presets are synced with the saved settings before the
	/// panel appears.
	/// </summary>
	public void Open() {
		IsClosed = false;
		m_state = MenuState.Opening;
		m_positionLerp.Begin( 0f, 1f, 0.5f );

		QualityButton.preset = Quality.preset;

		SetResolutionUI();

		ThoughtsToggle.state = SaveGame.ThinkingAllowed;
		AudioToggle.state = MainVolume > 0f;
		AutoCameraToggle.state = SaveGame.AutoCamera;

		EventManager.instance.QueueEvent( new MainMenuOpened() );
	}

	/// <summary>
	/// Any other resolution leaves the button's preset unchanged.
	/// </summary>
	private void SetResolutionUI() {
		switch (SaveGame.Resolution) {
		case GameResolution.Small:
			ResolutionButton.preset = QualityPreset.One;
			break;
		case GameResolution.Medium:
			ResolutionButton.preset = QualityPreset.Two;
			break;
		case GameResolution.Wide:
			ResolutionButton.preset = QualityPreset.Three;
			break;
		}
	}

	/// <summary>
	/// Moves focus directly, because the credits page's items are not linked to the main page.
	/// </summary>
	private void OpenCreditsMenu() {
		m_menuLerp.Begin( m_menuLerp, -1f, 0.5f );
		MenuController.focusedItem = DORLink.item;
		m_activeMenu = SubMenu.Credits;

	}

	private void CloseCreditsMenu() {
		CreditsButton.font = NormalFont;
		m_menuLerp.Begin( m_menuLerp, 0f, 0.5f );
		MenuController.focusedItem = CreditsButton.item;
		m_activeMenu = SubMenu.Main;
	}

	/// <summary>
	/// The checks are separate ifs, and each toggle's current state is written straight to the
	/// setting. The Save button stays bold until SavingEnded, and a save is not requested while one
	/// is running or a save is loading.
	/// </summary>
	private void HandleButton( Button btn ) {
		print( "Handling button "+btn.name );
		if( btn == AudioToggle ) {
			MainVolume = AudioToggle.state? 1:0;
		}
		if( btn == ThoughtsToggle ) {
			SaveGame.ThinkingAllowed = ThoughtsToggle.state;
		}
		if( btn == AutoCameraToggle ) {
			SaveGame.AutoCamera = AutoCameraToggle.state;
		}
		if( btn == SaveButton ) {
			if(IsSaving == false && !SaveGame.IsLoading) {
				EventManager.instance.QueueEvent( new RequestSave() );
				SaveButton.font = BoldFont;
			}
		}
		if( btn == CreditsButton ) {
			CreditsButton.font = BoldFont;
			OpenCreditsMenu();
		}
		if( btn == CreditsBackButton ) {
			CloseCreditsMenu();
		}
	}

	private void ToggleQuality( Button btn ) {
		QualityButton.Pressed();
	}

	private void ToggleResolution( Button btn ) {
		ResolutionButton.Pressed();
	}

	private void HandleLink( Button btn ) {
		if (btn == DORLink) {
			Application.OpenURL("http://author-site.example");
		} else if (btn == MountainLink) {
			Application.OpenURL("http://game-site.example");
		} else if (btn == EverythingButton) {
			Application.OpenURL("http://store.steampowered.com/app/582270/");
		}
	}

	/// <summary>
	/// Preset One, and any preset other than Two or Three, maps to Small. The value is written only
	/// when it differs.
	/// </summary>
	private void HandleResolutionButton( ButtonQualityPreset btn) {
		switch (btn.preset) {
		default:
			if (SaveGame.Resolution != GameResolution.Small) {
				SaveGame.Resolution = GameResolution.Small;
			}
			break;
		case QualityPreset.Two:
			if (SaveGame.Resolution != GameResolution.Medium) {
				SaveGame.Resolution = GameResolution.Medium;
			}
			break;
		case QualityPreset.Three:
			if (SaveGame.Resolution != GameResolution.Wide) {
				SaveGame.Resolution = GameResolution.Wide;
			}
			break;
		}
	}

	/// <summary>
	/// Custom is ignored. Quality.preset is written only when it differs.
	/// </summary>
	private void HandleQualityPreset( ButtonQualityPreset btn ) {
		if (btn.preset != QualityPreset.Custom) {
			if (Quality.preset != btn.preset) {
				Quality.preset = btn.preset;
			}
		}
	}
}
