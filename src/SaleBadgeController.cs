/*
 * A sale badge for a pack: it computes the percentage off from the current and original tier
 * prices, then picks the text, sprite and text colour by price band. setCopy also resizes the two
 * labels according to the length of their text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SaleBadgeController : MonoBehaviour
{
	private enum DiscountBadgeImage
	{
		Yellow = 0,
		Orange = 1,
		Red = 2,
		Green = 3,
		Pink = 4
	}

	public TextMeshProUGUI TopLabel;

	public TextMeshProUGUI BottomLabel;

	public Sprite YellowIcon;

	public Sprite OrangeIcon;

	public Sprite RedIcon;

	public Sprite GreenIcon;

	public Sprite PinkIcon;

	public Image DiscountImage;

	private PuzzlePack currentPack;

	public void SetCurrentPack(PuzzlePack pack)
	{
		currentPack = pack;
		int percentageOff = getPercentageOff(PriceTiers.Instance.getPriceForTier(pack.CurrentPriceTier), PriceTiers.Instance.getPriceForTier(pack.OriginalPriceTier));
		// Tier 1 always reads "SUPER VALUE" whatever the discount. Otherwise the bands are: under
		// 30 gives "GREAT PRICE" on green, 30–39 red, 40–49 orange, and 50 or more yellow.
		if (pack.CurrentPriceTier == 1)
		{
			setCopy("SUPER", "VALUE");
			loadDiscountImage(DiscountBadgeImage.Pink);
			setTextColor(Color.white);
		}
		else if (percentageOff < 30)
		{
			setCopy("GREAT", "PRICE");
			loadDiscountImage(DiscountBadgeImage.Green);
			setTextColor(Color.black);
		}
		else if (percentageOff < 40)
		{
			setCopy(percentageOff + "%", "OFF");
			loadDiscountImage(DiscountBadgeImage.Red);
			setTextColor(Color.white);
		}
		else if (percentageOff < 50)
		{
			setCopy(percentageOff + "%", "OFF");
			loadDiscountImage(DiscountBadgeImage.Orange);
			setTextColor(Color.white);
		}
		else
		{
			setCopy(percentageOff + "%", "OFF");
			loadDiscountImage(DiscountBadgeImage.Yellow);
			setTextColor(Color.black);
		}
	}

	private int getPercentageOff(decimal curPrice, decimal originalPrice)
	{
		// Example: current 2.99 and original 4.99 give 2.99/4.99 = 0.599, then 0.401, then 40.1,
		// which rounds to 40, an orange "40% OFF".
		float discount = (float)curPrice / (float)originalPrice;
		discount = 1f - discount;
		discount *= 100f;
		discount = Mathf.Round(discount);
		return (int)discount;
	}

	private void loadDiscountImage(DiscountBadgeImage badgeImage)
	{
		Sprite sprite = null;
		switch (badgeImage)
		{
		case DiscountBadgeImage.Yellow:
			sprite = YellowIcon;
			break;
		case DiscountBadgeImage.Orange:
			sprite = OrangeIcon;
			break;
		case DiscountBadgeImage.Red:
			sprite = RedIcon;
			break;
		case DiscountBadgeImage.Green:
			sprite = GreenIcon;
			break;
		case DiscountBadgeImage.Pink:
			sprite = PinkIcon;
			break;
		}
		// An unmatched value leaves the current sprite in place.
		if (sprite != null)
		{
			DiscountImage.sprite = sprite;
		}
	}

	private void setTextColor(Color color)
	{
		TopLabel.color = color;
		BottomLabel.color = color;
	}

	private void setCopy(string topCopy, string bottomCopy)
	{
		TopLabel.text = topCopy;
		BottomLabel.text = bottomCopy;
		float width = GetComponent<RectTransform>().rect.width;
		// Top text over 4 characters, such as "SUPER", widens the label by 5% of the badge width;
		// "40%" gets no change.
		if (topCopy != null && topCopy.Length > 4)
		{
			TopLabel.rectTransform.sizeDelta = new Vector2(width * 0.05f, 0f);
		}
		else
		{
			TopLabel.rectTransform.sizeDelta = Vector2.zero;
		}
		// Bottom text under 4 characters narrows the label by 5.5% of the badge width per
		// character; "OFF" on a 100-wide badge gives −16.5.
		if (bottomCopy != null && bottomCopy.Length < 4)
		{
			BottomLabel.rectTransform.sizeDelta = new Vector2(-bottomCopy.Length * 0.055f * width, 0f);
		}
		else
		{
			BottomLabel.rectTransform.sizeDelta = Vector2.zero;
		}
	}
}
