namespace Dravetor.DataModels.Meta
{
	/// <summary>
	/// What another profile shows of itself: its name, cartel, rank, trophies, stats, and the FIDs of its
	/// deck's cards, hero first, then the front and the rear tower.
	/// </summary>
	public class MetaProfilePeek
	{
		public string Name;
		public string CartelName;
		public int PlayerRank;
		public int TrophyCount;
		public string[] Cards;
		public Profile.ProfileStats Stats;
	}
}
