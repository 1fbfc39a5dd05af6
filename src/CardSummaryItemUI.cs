using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CardSummaryItemUI : MonoBehaviour
{
    [SerializeField]
    private Image newBanner;
    [SerializeField]
    private TextMeshProUGUI cardsCountLabel;
    [SerializeField]
    private Image cardRarityGlow;
    [SerializeField]
    private Image cardFront;
    
    [SerializeField]
    private Sprite cardRarityGlowEpic;
    [SerializeField]
    private Sprite cardRarityGlowMythic;
    
	/// <summary>
	/// cardRarity may be null. The glow appears only for the exact strings "Epic" and
	/// "Mythic". Quantity 3 shows as "x3", with the x at 70% size.
	/// </summary>
	public void init(int quantity, Sprite cardImage, string cardRarity, bool isNew)
    {
        cardsCountLabel.text = "<size=70%>x<size=100%>" + quantity;
        cardFront.sprite = cardImage;

        cardRarityGlow.gameObject.SetActive(cardRarity == "Epic" || cardRarity == "Mythic");
        switch (cardRarity)
        {
            case "Epic":
                cardRarityGlow.sprite = cardRarityGlowEpic;
            break;
            case "Mythic":
                cardRarityGlow.sprite = cardRarityGlowMythic;
            break;
        }

        newBanner.gameObject.SetActive(isNew);
    }
}
