/// <summary>
/// These are the event types that EventManager routes by exact runtime type, so a listener only
/// hears the class it registered for. Most carry no data: the type alone is the signal.
/// HadAThought, QualitySettingChanged, PlagueBegan and PlagueEnded carry values that are set only
/// in their constructors. For example, Plague.Begin queues a PlagueBegan holding itself.
/// </summary>
public class SaecretsMenuUnlocked : IEvent {
}

public class DevsOnlyToggled : IEvent {
}

public class SaecretsClosed : IEvent {
}

public class DevsOnlyClosed : IEvent {
}

public class MessageBegan : IEvent {
}

public class MessageEnded : IEvent {
}

public class ExtinctionBegan : IEvent {
}

/// <summary>
/// The mountain survived an extinction.
/// </summary>
public class MountainSaved : IEvent {
}

public class GameResolutionChanged : IEvent {
}

public class ThinkThought : IEvent {
}

public class WeImploreYou : IEvent {
}

public class WeatherChanged : IEvent {
}

public class HadAThought : IEvent {
	public HadAThought(ThoughtType type, float initialPause) { this.type = type; this.initialPause = initialPause; }
	public ThoughtType type { get; private set; }
	public float initialPause { get; private set; }
}

public class QualitySettingChanged : IEvent {
	public QualitySettingChanged(QualitySetting setting) { this.setting = setting; }
	public QualitySetting setting { get; private set; }
}

public class PlagueBegan : IEvent {
	public PlagueBegan(Plague plague) { this.plague = plague; }
	public Plague plague { get; private set; }
}

public class PlagueEnded : IEvent {
	public PlagueEnded(Plague plague) { this.plague = plague; }
	public Plague plague { get; private set; }
}
