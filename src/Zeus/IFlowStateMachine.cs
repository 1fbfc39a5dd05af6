namespace Zeus
{
	/// <summary>
	/// The object that drives a match's flow states; it is handed to the preloader so loading
	/// belongs to the flow that started it.
	/// </summary>
	public interface IFlowStateMachine
	{
	}
}
