/*
 * Picks the banner sprite, label and text colour for a store item's tag. With no pack, only an
 * Upgrade cell gets a Sale tag, and only when the check-in data marks the upgrade as on sale.
 * Owned or embedded packs get no tag. For any other pack the store tag is first corrected against
 * the pack's free and sale state, then mapped to one of four banners, and a value outside those
 * four hides both the image and the text.
 */
using System;
using Jigsaw.UI;
using IXTADOR.Core.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PurchasableItemTagController : MonoBehaviour
{
  public Image TagImage;
  public TextMeshProUGUI TagText;
  public Sprite TagBannerNew;
  public Sprite TagBannerHot;
  public Sprite TagBannerSale;
  public Sprite TagBannerFree;

  public void SetData(PuzzlePack argPack, PuzzlesCellType cellType, bool isOwnedOrEmbedded)
  {
    string label = string.Empty;
    Color textColor = Color.white;
    Sprite sprite = null;
    if (argPack == null)
    {
      if (cellType == PuzzlesCellType.Upgrade && CheckinData.CurCheckinData.AppBehavior.UpgradeOnSale == "YES")
      {
        sprite = this.TagBannerSale;
        label = "Sale";
        textColor = Color.white;
      }
    }
    else if (!isOwnedOrEmbedded)
    {
      string storeTag = argPack.StoreTag;
      // A free pack whose tag is not Free shows Free; a Sale tag on a pack that is not on sale is
      // dropped, which hides the tag; otherwise a pack on sale shows Sale, e.g. a New pack on sale
      // shows Sale.
      if (argPack.IsFree && !"Free".Equals(storeTag))
        storeTag = "Free";
      else if (!argPack.IsOnSale() && !string.IsNullOrEmpty(storeTag) && storeTag.Equals("Sale"))
        storeTag = null;
      else if (argPack.IsOnSale())
        storeTag = "Sale";
      switch (storeTag)
      {
        case "New":
          sprite = this.TagBannerNew;
          label = "New";
          textColor = Color.black;
          break;
        case "Hot":
          sprite = this.TagBannerHot;
          label = "Hot";
          textColor = Color.black;
          break;
        case "Sale":
          sprite = this.TagBannerSale;
          label = "Sale";
          textColor = Color.white;
          break;
        case "Free":
          sprite = this.TagBannerFree;
          label = "Free";
          textColor = Color.white;
          break;
        default:
          if (this.TagText != null)
            this.TagText.gameObject.SetActive(false);
          if (this.TagImage != null)
            this.TagImage.gameObject.SetActive(false);
          return;
      }
    }
    // With no pack and no upgrade sale, or for an owned or embedded pack, sprite is still null
    // here and both parts are hidden; TagImage must be assigned, while TagText may be left empty.
    if (sprite != null)
    {
      this.TagImage.gameObject.SetActive(true);
      this.TagImage.sprite = sprite;
      if (this.TagText == null)
        return;
      this.TagText.gameObject.SetActive(true);
      this.TagText.text = label;
      this.TagText.color = textColor;
    }
    else
    {
      this.TagImage.gameObject.SetActive(false);
      if (this.TagText != null)
        this.TagText.gameObject.SetActive(false);
    }
  }
}
