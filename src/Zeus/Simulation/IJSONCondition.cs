namespace Zeus.Simulation{
	/// <summary>
	/// A property attribute that decides from the object holding the property whether the
	/// property applies to it.
	/// </summary>
	public interface IJSONCondition{
		bool ShouldRender(object reflectedObject);
	}
}
