/// <summary>
/// Saved as an int, so the order must stay.
/// </summary>
public enum Season
{
	Spring,
	Summer,
	Autumn,
	Winter,
}

public enum ThoughtType
{
	Greeting,
	Entreaty,
	Weather,
	Zen,
}

public enum AchievementStat
{
	MinuteIdle,
	HourAlive,
	ObjectSings,
	ObjectLanded,
	BombExploded,
	ThoughtGenerated,
}

public enum GameResolution
{
	Small,
	Medium,
	Wide,
}

public enum QualityPreset
{
	One,
	Two,
	Three,
	Custom,
}

/// <summary>
/// The names are resource suffixes (e.g. Rock_High).
/// </summary>
public enum QualityLevel
{
	Unset,
	Low,
	Medium,
	High,
}

public enum QualitySetting
{
	Textures,
	Flora,
}

public enum MenuState
{
	Closed,
	Opening,
	Open,
	Closing,
}

public enum SweetFloraType
{
	EvergreenTree,
	LeafyTree,
	Plant,
}

/// <summary>
/// How a falling debris turns: Straight does not turn.
/// </summary>
public enum SpaceDebrisEntryType
{
	Straight,
	Tumble,
	Twist,
}

public enum VoiceStopMode
{
	WithFadeOut,
}

public enum EasingType
{
	Linear,
	ExpoEaseOut,
}
