/// <summary>
/// The quality levels in use. A preset sets textures and flora together and queues one
/// QualitySettingChanged for each setting that changed.
/// </summary>
public static class Quality
{
	static QualityPreset s_preset = QualityPreset.Custom;

	public static QualityLevel textures { get; private set; } = QualityLevel.Unset;
	public static QualityLevel flora { get; private set; } = QualityLevel.Unset;

	/// <summary>
	/// Custom until a preset is chosen.
	/// </summary>
	public static QualityPreset preset
	{
		get { return s_preset; }
		set
		{
			s_preset = value;
			QualityLevel level = value == QualityPreset.One ? QualityLevel.Low : value == QualityPreset.Two ? QualityLevel.Medium : QualityLevel.High;
			if(textures != level)
			{
				textures = level;
				EventManager.instance.QueueEvent(new QualitySettingChanged(QualitySetting.Textures));
			}
			if(flora != level)
			{
				flora = level;
				EventManager.instance.QueueEvent(new QualitySettingChanged(QualitySetting.Flora));
			}
		}
	}

	public static void SetQualityFromDevice()
	{
		if(s_preset == QualityPreset.Custom)
		{
			preset = QualityPreset.Two;
		}
	}
}
