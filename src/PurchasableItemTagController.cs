using System;
using Jigsaw.UI;
using IXTADOR.Core.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sets the store banner sprite, label and text colour for a pack or an upgrade cell, or hides the
/// banner.
/// </summary>
public class PurchasableItemTagController : MonoBehaviour
{
  public Image TagImage;
  public TextMeshProUGUI TagText;
  public Sprite TagBannerNew;
  public Sprite TagBannerHot;
  public Sprite TagBannerSale;
  public Sprite TagBannerFree;

  public void SetData(PuzzlePack argPack, PuzzlesCellType celltype, bool isownedorembedded)
  {
    string empty = string.Empty;
    Color white = Color.white;
    Sprite sprite = (Sprite) null;
    if (argPack == null)
    {
      // With no pack, only an Upgrade cell whose check-in data marks the upgrade as on sale gets a
      // Sale banner; otherwise sprite stays null and the banner is hidden.
      if (celltype == PuzzlesCellType.Upgrade && CheckinData.CurCheckinData.AppBehavior.UpgradeOnSale == "YES")
      {
        sprite = this.TagBannerSale;
        empty = "Sale";
        white = Color.white;
      }
    }
    else if (!isownedorembedded)
    {
      string str = argPack.StoreTag;
      // Free overrides the store tag, a Sale tag is dropped when the pack is not on sale, and an
      // active sale forces Sale; owned or embedded packs never get a banner.
      if (argPack.IsFree && !"Free".Equals(str))
        str = "Free";
      else if (!argPack.IsOnSale() && !string.IsNullOrEmpty(str) && str.Equals("Sale"))
        str = (string) null;
      else if (argPack.IsOnSale())
        str = "Sale";
      switch (str)
      {
        case "New":
          sprite = this.TagBannerNew;
          empty = "New";
          // New and Hot use black text; Sale and Free use white.
          white = Color.black;
          break;
        case "Hot":
          sprite = this.TagBannerHot;
          empty = "Hot";
          white = Color.black;
          break;
        case "Sale":
          sprite = this.TagBannerSale;
          empty = "Sale";
          white = Color.white;
          break;
        case "Free":
          sprite = this.TagBannerFree;
          empty = "Free";
          white = Color.white;
          break;
        // Unknown or empty tags hide both the image and the text and return early.
        default:
          if ((UnityEngine.Object) this.TagText != (UnityEngine.Object) null)
            this.TagText.gameObject.SetActive(false);
          if ((UnityEngine.Object) this.TagImage != (UnityEngine.Object) null)
            this.TagImage.gameObject.SetActive(false);
          return;
      }
    }
    if ((UnityEngine.Object) sprite != (UnityEngine.Object) null)
    {
      this.TagImage.gameObject.SetActive(true);
      this.TagImage.sprite = sprite;
      // Without a text object, only the image is shown.
      if ((UnityEngine.Object) this.TagText == (UnityEngine.Object) null)
        return;
      this.TagText.gameObject.SetActive(true);
      this.TagText.text = empty;
      ((Graphic) this.TagText).color = white;
    }
    else
    {
      this.TagImage.gameObject.SetActive(false);
      if ((UnityEngine.Object) this.TagText != (UnityEngine.Object) null)
        this.TagText.gameObject.SetActive(false);
    }
  }
}
