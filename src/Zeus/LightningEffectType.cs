namespace Zeus
{
	/// <summary>
	/// The path a lightning bolt takes between its two ends.
	/// </summary>
	public enum LightningEffectType
	{
		Linear,
		Parabolic,
	}
}
