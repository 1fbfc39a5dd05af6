namespace Zeus
{
	/// <summary>
	/// A castle that carries a player's hero, which plays the animations the server asks for and
	/// the game-over reactions.
	/// </summary>
	public interface ICastleHero
	{
		bool IsSecondPlayer { get; }

		void FromServer(string animationId);

		void Win();

		void Lose();
	}
}
