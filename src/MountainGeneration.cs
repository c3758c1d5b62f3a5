/*
 * Runs the intro and message flow for the mountain scene as a state machine driven by Update,
 * event listeners and the typing-complete callback of messageUI. A fresh start walks Wait, Thanks,
 * Generating, Welcome, Enjoy and then Done. Each message waits for typing to finish and then for
 * m_waitTimer to run out. A resumed load waits in WaitForLoading and greets instead. Once Done,
 * m_nextThoughtTimer counts down to the next thought, and saving, survival and thinking each show
 * a message and return to Done, with beganEvent and endedEvent queued around every message.
 */
using UnityEngine;
using DynamicText;

public class MountainGeneration : MonoBehaviour {

	/// <summary>
	/// Wait is the enum default, so a fresh Start enters the intro at Wait unless the serialized
	/// m_state was set otherwise.
	/// </summary>
	public enum State
	{
		Wait,
		Thanks,
		Generating,
		Welcome,
		Enjoy,
		
		Survived,
		SavingGame,
		Thinking,
		WaitForLoading,
		Done,
		
	}
	
	public MenuController MenuController;
	
	public State m_state;
	
	/// <summary>
	/// Counts down in Update, and when it crosses below zero the switch there advances m_state;
	/// zero or less means no countdown is running.
	/// </summary>
	float m_waitTimer;
	
	[SerializeField] MessageUI messageUI;
	
	/// <summary>
	/// The same two instances are queued for every message start and end.
	/// </summary>
	readonly MessageBegan beganEvent = new MessageBegan();
	readonly MessageEnded endedEvent = new MessageEnded();
	
	public float m_nextThoughtTimer;
	/// <summary>
	/// Weather thoughts left before the next Zen thought; it is refilled from World.Settings after
	/// each Zen thought.
	/// </summary>
	public int m_weatherThoughtCount;
	
	bool isFocused = true;

	const float MessageInitialPause = 0.45f;
	
	const string MountainSavedStatus = "YOU SURVIVED ANNIHILATION";
	
	const string GameSavingStatus = "SAVING...";
	const string WelcomeStatus = "WELCOME TO MOUNTAIN\nYOU ARE MOUNTAIN\nYOU ARE GOD";
	const string GenerateStatus = "YOU ARE bEING GENERATED";

	const string EnjoyStatus = "PLEASE ENJOY YOUR TIME HERE";
	
	void Start () {
		messageUI.OnTypingComplete += TypingComplete;
		messageUI.SetInitialPause (MessageInitialPause);
		EventManager.instance.AddListener<MountainSaved>((evt) => {
			messageUI.DisplayStatus(MountainSavedStatus);
			m_state = State.Survived;
			EventManager.instance.QueueEvent(beganEvent);
		});
		EventManager.instance.AddListener<SavingBegan> ((evt) => {
			messageUI.DisplayStatus(GameSavingStatus);
			// Zeroing the timer halts any pending countdown, so the saving message stays until
			// SavingEnded rearms it.
			m_waitTimer = 0;
			m_state = State.SavingGame;
			EventManager.instance.QueueEvent(beganEvent);
		});
		EventManager.instance.AddListener<SavingEnded> ((evt) => {
			// Rearms the countdown only if no other message replaced the saving one meanwhile.
			if(m_state == State.SavingGame)
			{
				m_waitTimer = 0.5f;
			}
		});
		EventManager.instance.AddListener<ThinkThought> ((evt) => {
			// A tiny positive value makes the Done-state countdown fire almost at once.
			m_nextThoughtTimer = 0.05f;
		});
		EventManager.instance.AddListener<WeImploreYou> ((evt) => {
			Think(ThoughtType.Entreaty);
		});
		
		// Loading a save skips the intro, and Update finishes the hand-off once SaveGame.IsLoading
		// clears.
		if(SaveGame.IsLoading)
		{
			EventManager.instance.QueueEvent(beganEvent);
			m_state = State.WaitForLoading;
			return;
		}
		
		SaveGame.Init ();
		SaveGame.Delete();
		CameraControl.instance.overriden = true;
		// After 0.5 s the Wait case in Update shows the generating message and starts generation.
		m_waitTimer = 0.5f;
		
		StartThoughtTimer ();
		
		m_weatherThoughtCount = World.Settings.GetWeatherThoughtCount();
		
		OnApplicationFocus(isFocused);
	}
	
	void StartThoughtTimer() {
		m_nextThoughtTimer = World.Settings.GetThoughtTimer();
	}
	
	void Update () {
		// Polled every frame, since generation completion is read from MountainMeshMangler.
		if(MountainMeshMangler.instance.generated && m_state == State.Generating)
		{
			messageUI.DisplayStatus(WelcomeStatus);
			m_state = State.Welcome;
			EventManager.instance.QueueEvent(beganEvent);
		}
		if(m_state == State.WaitForLoading)
		{
			if(SaveGame.IsLoading) return;
			OnApplicationFocus(isFocused);
			Think(ThoughtType.Greeting);
			// Think leaves m_state unchanged when no greeting is available, so the loaded game
			// goes straight to Done.
			if(m_state != State.Thinking)
			{
				messageUI.Clear();
				m_state = State.Done;
				EventManager.instance.QueueEvent(endedEvent);
			}
		}
		if(m_waitTimer > 0)
		{
			m_waitTimer -= Time.deltaTime;
			// Example: 0.5 s at 0.016 s per frame reaches -0.012 on the 32nd frame and fires once,
			// after which the timer stays negative until rearmed.
			if(m_waitTimer < 0)
			{
				switch (m_state) {
					case State.Wait:
						messageUI.DisplayStatus(GenerateStatus);
						MountainMeshMangler.instance.Generate();
						m_state = State.Thanks;
						break;
					case State.Thanks:
						messageUI.Clear();
						CameraControl.instance.overriden = false;
						m_state = State.Generating;
						break;
					case State.Welcome:
						messageUI.DisplayStatus(EnjoyStatus);
						m_state = State.Enjoy;
						break;
					case State.Enjoy:
						messageUI.Clear();
						OnApplicationFocus(isFocused);
						m_state = State.Done;
						EventManager.instance.QueueEvent(endedEvent);
						break;
					case State.Survived:
					case State.SavingGame:
					case State.Thinking:
						messageUI.Clear();
						m_state = State.Done;
						// The thought timer restarts only if it already ran out, so a thought
						// requested during the message is kept.
						if(m_nextThoughtTimer <= 0)
						{
							StartThoughtTimer();
						}
						EventManager.instance.QueueEvent(endedEvent);
						break;
				}
			}
		}
		// Thoughts count down only with the menu closed, no message showing, thinking allowed and
		// no extinction underway.
		if(MenuMain.IsClosed && m_state == State.Done && SaveGame.ThinkingAllowed && !SpaceDebrisManager.instance.extinctionInProgress)
		{
			if(m_nextThoughtTimer > 0)
			{
				m_nextThoughtTimer -= Time.fixedDeltaTime;
				if(m_nextThoughtTimer < 0)
				{
					// With a count of 2 this gives weather, weather, then Zen with the count
					// refilled.
					if(m_weatherThoughtCount > 0)
					{
						Think(ThoughtType.Weather);
						m_weatherThoughtCount--;
					}
					else
					{
						Think(ThoughtType.Zen);
						m_weatherThoughtCount = World.Settings.GetWeatherThoughtCount();
					}
				}
			}
			
		}

		// The period key forces a thought almost at once and re-enables thinking.
		if (m_state == State.Done && Input.GetKeyDown(KeyCode.Period)) {
			m_nextThoughtTimer = 0.05f;
			SaveGame.ThinkingAllowed = true;
			World.Mountain.ResetIdleTime();
		}

	}
	
	void Think(ThoughtType type)
	{
		// Playtime past the setting overrides every requested type, greetings and entreaties
		// included.
		if(SaveGame.TotalPlaytimeHours >= World.Settings.ForceZenAfterPlaytimeHours) {
			type = ThoughtType.Zen;
		}
		
		string thought = Thoughts.HaveOne(type);
		// Null or empty means no thought was had, so the timer restarts and m_state is left as it
		// was.
		if(!string.IsNullOrEmpty(thought))
		{
			messageUI.DisplayThought(thought.ToUpper());
			m_state = State.Thinking;
			EventManager.instance.QueueEvent(beganEvent);
			EventManager.instance.QueueEvent(new HadAThought(type, MessageInitialPause));
			if(type == ThoughtType.Zen || type == ThoughtType.Weather)
			{
				SaveGame.IncrementStat(AchievementStat.ThoughtGenerated);
			}
		}
		else
		{
			StartThoughtTimer();
		}
	}

	void TypingComplete() {
		// Starts the hold after typing ends, and states not listed keep their timer, so SavingGame
		// waits for SavingEnded.
		switch (m_state) {
			case State.Thanks:
				m_waitTimer = 1.0f;
				break;
			case State.Welcome:
				m_waitTimer = 3.0f;
				break;
			case State.Enjoy:
				m_waitTimer = 3.0f;
				break;
			case State.Survived:
				m_waitTimer = 3.0f;
				break;
			case State.Thinking:
				m_waitTimer = 5.0f;
				break;
		}
	}
	
	void OnApplicationFocus(bool focusStatus){
		// Stored so Start, Update and the Enjoy step can pass the last known focus to
		// MenuController again.
		isFocused = focusStatus;
		
		if (focusStatus) {
			MenuController.ApplicationGainedFocus ();
		} else {
			MenuController.ApplicationLostFocus ();
		}
	}
}
