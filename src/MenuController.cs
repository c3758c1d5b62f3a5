/*
 * Runs the menu bar's three buttons (main, saecrets, devs-only), each of which opens its own
 * panel, and keeps at most one panel open at a time. The static focusedItem is the keyboard and
 * gamepad focus, and other menus such as MenuMain also set it. Start links the buttons and
 * subscribes to EventManager events. These events turn buttons on or off, while messages,
 * screenshots and save loading lock the buttons through m_messageActive. Each frame, Update fades
 * the idle buttons, moves focus along each item's up/down/left/right links, slides one button and
 * drops the background. HandleButton opens or closes a panel by its current MenuState.
 */
using UnityEngine;
using InControl;


public class MenuController : MonoBehaviour {

	/// <summary>
	/// Set true by MenuOpened and false by MenuClosed, so it reports the background's target rather
	/// than whether the animation has finished.
	/// </summary>
	public static bool IsOpen {
		get; private set;
	}

	private static InterfaceItem s_focusedItem;

	/// <summary>
	/// The old item's focused flag is cleared before the new one is set, so at most one item is
	/// flagged through this property. Assigning null clears focus, and reassigning the current item
	/// leaves it focused.
	/// </summary>
	public static InterfaceItem focusedItem {
		get {
			return s_focusedItem;
		}
		set {
			if (s_focusedItem != null) {
				s_focusedItem.focused = false;
			}
			s_focusedItem = value;
			if(s_focusedItem != null) {
				s_focusedItem.focused = true;
			}
		}
	}

	/// <summary>
	/// True whenever anything holds focus, not only while a panel is open; for example, pressing
	/// Menu with the background hidden focuses ButtonMain.
	/// </summary>
	public static bool MenuActive {
		get {
			return s_focusedItem != null;
		}
	}

	[SerializeField]
	private RectTransform MenuBackground;

	[SerializeField]
	private Material MenuBGMaterialDesktop;

	[SerializeField]
	private Material MenuBGMaterialMobile;

	[SerializeField]
	private RectTransform FocusArrow;

	[SerializeField]
	private CanvasGroup MenuButtonGroup;

	[SerializeField]
	private ButtonMenu ButtonMain;
		
	[SerializeField]
	private ButtonMenu ButtonSaecrets;

	[SerializeField]
	private ButtonMenu ButtonDevsOnly;

	[SerializeField]
	private MenuMain MainMenu;

	[SerializeField]
	private Saecrets SaecretsMenu;

	[SerializeField]
	private DevsOnly DevsOnlyMenu;

	/// <summary>
	/// Slides only one button at a time, namely m_movingButton, between m_fromPosition and
	/// m_toPosition as set by MoveButton.
	/// </summary>
	private Lerper m_buttonLerper = new Lerper( EasingType.ExpoEaseOut );
	/// <summary>
	/// Captured in Start before any move. The main position is the slot that an opened saecrets or
	/// devs-only button slides into.
	/// </summary>
	private Vector3 m_mainPosition;
	private Vector3 m_saecretsPosition;
	private Vector3 m_devsOnlyPosition;
	/// <summary>
	/// While true, the unlock and panel-closed listeners leave the button states unchanged. It is
	/// set during messages, during screenshot capture, and from the start while a save is loading.
	/// </summary>
	private bool m_messageActive;

	/// <summary>
	/// A value of 0 keeps the background one height above its slot and 1 shows it in place.
	/// Update's input branches check exactly 0 and 1, so the input is handled only when the
	/// background is at rest.
	/// </summary>
	private Lerper m_backgroundLerper = new Lerper( EasingType.ExpoEaseOut );

	private void Awake() {
		// The static value outlives this instance, so without this reset a reloaded scene would
		// start focused on an item from the previous one.
		s_focusedItem = null;
	}

	private void Start() {
		GetComponent<Canvas>().enabled = true;
		MenuBackground.GetComponent<UnityEngine.UI.Graphic>().material = MenuBGMaterialDesktop;
		// Each button's home position is recorded before any MoveButton call.
		m_mainPosition = ButtonMain.position;
		m_saecretsPosition = ButtonSaecrets.position;
		m_devsOnlyPosition = ButtonDevsOnly.position;

		ButtonMain.OnPress += HandleButton;
		ButtonSaecrets.OnPress += HandleButton;
		ButtonDevsOnly.OnPress += HandleButton;

		// ButtonMain is turned on later by the ScreenshotCaptured, SaecretsClosed, DevsOnlyClosed
		// or MessageEnded listeners.
		ButtonMain.enabled = false;
		ButtonSaecrets.enabled = false;

		ButtonDevsOnly.enabled = SaveGame.DevMenu;

		// The buttons have only vertical links, forming a chain from Main to Saecrets to DevsOnly.
		ButtonMain.down = ButtonSaecrets.item;
		ButtonSaecrets.up = ButtonMain.item;

		ButtonSaecrets.down = ButtonDevsOnly.item;
		ButtonDevsOnly.up = ButtonSaecrets.item;

		// Loading a save counts as an active message, so the listeners below do nothing until
		// MessageEnded or ScreenshotCaptured clears this flag.
		m_messageActive = SaveGame.IsLoading;

		// The button is not turned on while another panel is open, because opening a panel turns
		// the other buttons off.
		EventManager.instance.AddListener<SaecretsMenuUnlocked>( (evt)=>{
			if( !m_messageActive ) {
				if (!ButtonMain.open && !ButtonDevsOnly.open) {
					ButtonSaecrets.enabled = true;
				}
			}
		});

		EventManager.instance.AddListener<DevsOnlyToggled>( (evt)=>{
			if( !m_messageActive ) {
				if (!ButtonMain.open && !ButtonSaecrets.open && !ButtonDevsOnly.open) {
					ButtonDevsOnly.enabled = DevsOnlyMenu.unlocked;
				}
			}
		});

		EventManager.instance.AddListener<MainMenuClosed>( (evt)=>{
			if( !m_messageActive ) {
				ButtonSaecrets.enabled = SaecretsMenu.unlocked;
				ButtonDevsOnly.enabled = DevsOnlyMenu.unlocked;
			}
		});

		EventManager.instance.AddListener<SaecretsClosed>( (evt)=>{
			if( !m_messageActive ) {
				ButtonMain.enabled = true;
				ButtonDevsOnly.enabled = DevsOnlyMenu.unlocked;
			}
		});

		EventManager.instance.AddListener<DevsOnlyClosed>( (evt)=>{
			if( !m_messageActive ) {
				ButtonMain.enabled = true;
				ButtonSaecrets.enabled = SaecretsMenu.unlocked;
			}
		});

		// Hides the background and focus and turns the main button off for the capture, which
		// MenuMain runs. ScreenshotCaptured turns the button back on.
		EventManager.instance.AddListener<CaptureScreenshot>( (evt)=>{
			m_messageActive = true;
			ButtonMain.enabled = false;
			ButtonMain.open = false;
			MenuClosed();
		});

		EventManager.instance.AddListener<ScreenshotCaptured>( (evt)=>{
			m_messageActive = false;
			ButtonMain.enabled = true;
		});

		// Closes whichever panel is open and slides its button back home, then turns all three
		// buttons off until MessageEnded.
		EventManager.instance.AddListener<MessageBegan>( (evt)=>{
			m_messageActive = true;
			if (ButtonMain.open) {
				MainMenu.Close();
				ButtonMain.open = false;
				MenuClosed();
			} else if (ButtonSaecrets.open) {
				SaecretsMenu.Close();
				MoveButton(ButtonSaecrets, m_mainPosition, m_saecretsPosition);
				ButtonSaecrets.open = false;
				MenuClosed();
			}else if (ButtonDevsOnly.open) {
				DevsOnlyMenu.Close();
				MoveButton(ButtonDevsOnly, m_mainPosition, m_devsOnlyPosition);
				ButtonDevsOnly.open = false;
				MenuClosed();
			}
			ButtonMain.enabled = false;
			ButtonSaecrets.enabled = false;
			ButtonDevsOnly.enabled = false;
		});
		// Re-enables the buttons without checking m_messageActive, and clears that flag last.
		EventManager.instance.AddListener<MessageEnded>( (evt)=>{
			ButtonMain.enabled = true;
			ButtonSaecrets.enabled = SaecretsMenu.unlocked;
			ButtonDevsOnly.enabled = DevsOnlyMenu.unlocked;
			m_messageActive = false;
		});
	}

	private float m_idleTime = 0f;

	private void Update() {

		//Idle fade out
		bool inputMovement = 
			Input.GetAxis("mouse x") != 0f ||
			Input.GetAxis("mouse y") != 0f ||
			Input.GetAxis("Mouse ScrollWheel") != 0f ||
			UnityEngine.Input.anyKey ||
			InputManager.ActiveDevice.RightStick.Value.y != 0f ||
			InputManager.ActiveDevice.RightStick.Value.x != 0f ||
			InputManager.ActiveDevice.LeftStick.Value.x != 0f ||
			InputManager.ActiveDevice.LeftStick.Value.y != 0f;

		// Any mouse movement, scroll, key press or stick deflection resets the idle time.
		// Otherwise it grows by the frame time.
		if( inputMovement ) {
			m_idleTime = 0f;
		} else {
			m_idleTime += Time.deltaTime;
		}

		// The alpha moves 4 units per second, so a full fade takes 0.25 s. The buttons fade out
		// after 5 s without input and fade back in on the next input.
		if (m_idleTime < 5f && MenuButtonGroup.alpha < 1f) {
			MenuButtonGroup.alpha = Mathf.MoveTowards( MenuButtonGroup.alpha, 1f, Time.deltaTime*4f);
		} else if (m_idleTime >= 5f && MenuButtonGroup.alpha > 0f) {
			MenuButtonGroup.alpha = Mathf.MoveTowards( MenuButtonGroup.alpha, 0f, Time.deltaTime*4f);
		}

		//Menu navigation
		InputDevice device = InputManager.ActiveDevice;
		// When there is no active device, the arrow is hidden by scaling it to zero.
		if (device != InputDevice.Null) {
			// With the background hidden, Menu focuses the main button if it is enabled and
			// visible. Otherwise Action2 or Menu drops focus; for example, Menu with ButtonMain
			// disabled clears it.
			if (m_backgroundLerper.value == 0f) {
				if (device.MenuWasPressed && ButtonMain.enabled && ButtonMain.visible) {
					focusedItem = ButtonMain.item;
				} else if (device.Action2.WasPressed || device.MenuWasPressed) {
					focusedItem = null;
				}
			}
			// With the background fully down, Menu or Action2 presses the open panel's button
			// again, and HandleButton then closes that panel.
			if (m_backgroundLerper.value == 1f) {
				if (device.MenuWasPressed || device.Action2.WasPressed) {
					if (ButtonMain.open) {
						HandleButton(ButtonMain);
					} else if (ButtonDevsOnly.open) {
						HandleButton(ButtonDevsOnly);
					} else if (ButtonSaecrets.open) {
						HandleButton(ButtonSaecrets);
					}
				}
			}

			// A press is handled before navigation in the same frame. Only one direction is
			// applied per frame, and a null link leaves focus where it is.
			if (focusedItem != null) {
				if (device.Action1.WasPressed) {
					focusedItem.Pressed();
				}
				if (device.Direction.Up.WasPressed && focusedItem.up != null) {
					focusedItem = focusedItem.up;
				} else if (device.Direction.Down.WasPressed && focusedItem.down != null) {
					focusedItem = focusedItem.down;
				} else if (device.Direction.Left.WasPressed && focusedItem.left != null) {
					focusedItem = focusedItem.left;
				} else if (device.Direction.Right.WasPressed && focusedItem.right != null) {
					focusedItem = focusedItem.right;
				}
			}
			FocusArrow.localScale = Vector3.one;
		} else {
			FocusArrow.localScale = Vector3.zero;
		}
		// Without focus, the arrow is parked at the world origin.
		if (focusedItem != null) {
			FocusArrow.position = focusedItem.pointAt;
		} else {
			FocusArrow.position = Vector3.zero;
		}

		//Button transition
		if (!m_buttonLerper.done) {
			// Unscaled time keeps the animations moving while MenuMain has slowed Time.timeScale
			// to 0.01.
			m_buttonLerper.UpdateUnscaled();
			m_movingButton.position = CoolStuff.Lerp( m_fromPosition, m_toPosition, m_buttonLerper );
			// Clearing the button once the slide ends leaves its final position in place.
			if (m_buttonLerper.done) {
				m_movingButton = null;
			}
		}

		if (!m_backgroundLerper.done) {
			m_backgroundLerper.UpdateUnscaled();
		}
		// Recomputed every frame from the current rect height, so a resized background still
		// starts fully above its slot.
		MenuBackground.anchoredPosition = CoolStuff.Lerp(
			Vector3.up*MenuBackground.rect.height,
			Vector3.zero,
			m_backgroundLerper
		);
	}

	private ButtonMenu m_movingButton;
	private Vector3 m_fromPosition;
	private Vector3 m_toPosition;

	/// <summary>
	/// The lerper restarts at 0 over 0.5 s. A new call replaces any button still sliding, which
	/// then stays at its last position.
	/// </summary>
	private void MoveButton(ButtonMenu btn, Vector3 from, Vector3 to) {
		m_movingButton = btn;
		m_fromPosition = from;
		m_toPosition = to;
		m_buttonLerper.Begin( 0f, 1f, 0.5f );
	}

	/// <summary>
	/// The close starts from the lerper's current value, so reversing a half-finished opening does
	/// not jump.
	/// </summary>
	private void MenuClosed() {
		focusedItem = null;
		m_backgroundLerper.Begin( m_backgroundLerper, 0f, 0.5f );
		IsOpen = false;
	}

	private void MenuOpened() {
		m_backgroundLerper.Begin( m_backgroundLerper, 1f, 0.5f );
		IsOpen = true;
	}

	/// <summary>
	/// Acts only when the panel's state is Open or Closed, so presses during Opening or Closing do
	/// nothing. Opening Saecrets turns off Main and DevsOnly, focuses the panel's first item and
	/// slides the button from its own slot to the main slot. Closing turns no buttons back on; the
	/// SaecretsClosed, DevsOnlyClosed or MainMenuClosed listeners do that.
	/// </summary>
	private void HandleButton(Button btn) {
		if( btn == ButtonMain ) {
			if( MainMenu.state == MenuState.Open ) {
				MainMenu.Close();
				ButtonMain.open = false;
				MenuClosed();
			} else if (MainMenu.state == MenuState.Closed) {
				MainMenu.Open();
				ButtonMain.open = true;
				ButtonSaecrets.enabled = false;
				ButtonDevsOnly.enabled = false;
				focusedItem = MainMenu.firstItem;
				MenuOpened();
			}
		} else if( btn == ButtonSaecrets ) {
			if( SaecretsMenu.state == MenuState.Open ) {
				SaecretsMenu.Close();
				ButtonSaecrets.open = false;
				MenuClosed();
				MoveButton( ButtonSaecrets, m_mainPosition, m_saecretsPosition );
			} else if (SaecretsMenu.state == MenuState.Closed) {
				SaecretsMenu.Open();
				ButtonSaecrets.open = true;
				ButtonMain.enabled = false;
				ButtonDevsOnly.enabled = false;
				focusedItem = SaecretsMenu.firstItem;
				MenuOpened();
				MoveButton( ButtonSaecrets, m_saecretsPosition, m_mainPosition );
			}
		}  else if( btn == ButtonDevsOnly ) {
			if( DevsOnlyMenu.state == MenuState.Open ) {
				DevsOnlyMenu.Close();
				ButtonDevsOnly.open = false;
				MenuClosed();
				MoveButton( ButtonDevsOnly, m_mainPosition, m_devsOnlyPosition );
			} else if (DevsOnlyMenu.state == MenuState.Closed) {
				DevsOnlyMenu.Open();
				ButtonDevsOnly.open = true;
				ButtonMain.enabled = false;
				ButtonSaecrets.enabled = false;
				focusedItem = DevsOnlyMenu.firstItem;
				MenuOpened();
				MoveButton( ButtonDevsOnly, m_devsOnlyPosition, m_mainPosition );
			}
		}
	}

	/// <summary>
	/// Restores every button's visibility. Visibility gates the Menu shortcut in Update.
	/// </summary>
	public void ApplicationGainedFocus() {
		ButtonMain.visible = true;
		ButtonSaecrets.visible = true;
		ButtonDevsOnly.visible = true;
	}

	/// <summary>
	/// Hides each button except the one whose panel is open.
	/// </summary>
	public void ApplicationLostFocus() {
		if (!ButtonMain.open) {
			ButtonMain.visible = false;
		}
		if (!ButtonSaecrets.open) {
			ButtonSaecrets.visible = false;
		}
		if (!ButtonDevsOnly.open) {
			ButtonDevsOnly.visible = false;
		}
	}
}
