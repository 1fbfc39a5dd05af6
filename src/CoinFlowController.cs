using TMPro;
using UnityEngine;

/// <summary>
/// Base of the screens that fly reward coins from the blue and red banks into the pot: the
/// layout, coin count and timing the coin animation reads.
/// </summary>
public class CoinFlowController : MonoBehaviour
{
    [SerializeField] protected float totalDuration = 1f;
    [SerializeField] protected int totalCoins = 30;
    [SerializeField] protected float bringInGoldDelay;
    [SerializeField] protected float coinHeightFrom;
    [SerializeField] protected float coinHeightTo;
    [SerializeField] protected Vector2 toPot;
    [SerializeField] protected Vector2 fromBlue;
    [SerializeField] protected Vector2 fromRed;
    [SerializeField] protected TextMeshProUGUI blueCoinText;
    [SerializeField] protected TextMeshProUGUI redCoinText;
    [SerializeField] protected GameObject potLevel1;
    [SerializeField] protected GameObject potLevel2;
    [SerializeField] protected GameObject potLevel3;
    [SerializeField] protected Object animatedCoinPrefab;
    [SerializeField] protected Transform background;
}
