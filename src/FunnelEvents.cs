/// <summary>
/// The tutorial funnel steps in the order a player meets them. Analytics only sends a step whose
/// value is above the last one sent, so the values must rise along the tutorial; 0 is no step.
/// </summary>
public enum FunnelEvents
{
    GameLoaded = 1,
    PresentIntroduction,
    PlayerClearsIntroduction,
    HighlightEnemyArea,
    PresentDeckUI,
    AnimateCardPlacement,
    GameOnePlayerPlaysUnit,
    GameOnePlayerDestroysTower,
    GameOnePlayerWinsGames,
    GameOnePresentVictoryScreen,
    GameOnePresentChest,
    GameOnePlayerPressContinue,
    GameTwoPresentElixirCostTip,
    GameTwoPlayerClearsElixerCostTip1,
    GameTwoPlayerClearsElixerPoolTip2,
    GameTwoPlayerUsesHeroAbility,
    GameTwoTimerAppearsAndStarts,
    GameTwoVictoryScreenPresented,
    GameTwoChestPresented,
    GameTwoPlayerPressContinue
}
