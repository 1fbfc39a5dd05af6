/// <summary>
/// The player's profile as the server last sent it. TutorialStage is 9999 once the tutorial is done;
/// AvatarName is the avatar sprite's Resources path.
/// </summary>
public class Profile
{
	public class ProfileStats
	{
		public int PlayerWinCount;
		public int FiveShieldVictories;
		public int WinStreak;
		public int HighestTrophies;
		public int CardsFound;
		public int TotalWinnings;
		public int TotalDonations;
		public string FavouriteCard;
	}

	public string AdminID;
	public string Name;
	public string AvatarName;
	public int TutorialStage;
	public bool IsInGame;
	public int PlayerRank;
	public int VIP;
	public int PushNotifs;
	public string FacebookID;
	public ProfileStats Stats;
}
