using IXTADOR.Core.Data;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Pridedex.Logging;

/// <summary>
/// The PuzzleCell class.
/// The puzzle cells are seen in the select screen and represent the puzzle, and then pass the user on to the loading and playing of the puzzle. 
/// </summary>
public class PuzzleCell : CellBase
{
    /// <summary>
    /// This GameObject is a rectangular environment object.
    /// </summary>
    public GameObject CompletionBox;

    /// <summary>
    /// This GameObject is a checkmark environment, which is Disable by default.
    /// </summary>
    public GameObject CompletedCheckBox;

    /// <summary>
    /// The MaxPiecesCompletedText.
    /// </summary>
    public TextMeshProUGUI MaxPiecesCompletedText;

    /// <summary>
    /// The current selected puzzle.
    /// </summary>
    public Puzzle currentPuzzle;

    /// <summary>
    /// The pack key.
    /// </summary>
    public PuzzlePack pack;

    /// <summary>
    /// Is Custom Puzzle Bool.
    /// </summary>
    private bool isCustomPuzzle;

    /// <summary>
    /// The Border Image.
    /// </summary>
    public Image borderImage;

    /// <summary>
    /// The icon for store puzzles.
    /// </summary>
    public Image StoreIcon;

    /// <summary>
    /// All store puzzles (ie. $1.99)
    /// are tagged as store.
    /// This is the bool to check if the puzzle is store.
    /// </summary>
    public bool isStore;

    /// <summary>
    /// The is advent flag.
    /// </summary>
    public bool isAdvent;

    /// <summary>
    /// The path to access the custom puzzle image.
    /// </summary>
    public string customPuzzlePath = string.Empty;

    /// <summary>
    /// Store text displayed.
    /// </summary>
    public TextMeshProUGUI customText;

    /// <summary>
    /// The select button.
    /// </summary>
    public Button SelectButton;

    /// <summary>
    /// The navigation destination helper.
    /// </summary>
    public NavigationHelper NavHelper;

    /// <summary>
    /// The panel type.
    /// Not used for this version of the game.
    /// </summary>
    protected int panelType;

    /// <summary>
    /// Whether the advent gift of this puzzle has been opened.
    /// </summary>
    private bool isOpenedGift;

    /// <summary>
    /// Determines whether the gift of the current puzzle has been opened.
    /// </summary>
    /// <returns>true, if the gift was opened.</returns>
    public bool IsOpened()
    {
        DataVar<string> openedGifts = DataManager.Instance.gameGlobals.GetString(GameGlobalsStrings.OPENED_GIFTS, true);

        // Opened gifts are one comma-separated string of puzzle names. Matching between commas
        // stops a name from matching the end of another entry.
        return ("," + openedGifts.Value).Contains("," + this.currentPuzzle.Name + ",");
    }

    /// <summary>
    /// Sets yourself as opened in GameGlobals
    /// </summary>
    public void SetOpened()
    {
        // The IsOpened check keeps a name from being appended twice.
        if (this.IsOpened())
        {
            return;
        }

        DataVar<string> openedGifts = DataManager.Instance.gameGlobals.GetString(GameGlobalsStrings.OPENED_GIFTS, true);

        openedGifts.Value += this.currentPuzzle.Name + ",";
        // Saved right away, so the opened state is stored as soon as the gift is opened.
        DataManager.Instance.Save();
    }

    /// <summary>
    /// Loads the data.
    /// </summary>
    protected override void LoadData()
    {
        base.LoadData();

        if (this.isCustomPuzzle)
        {
            // Custom puzzles load only the file image and skip the store and pack handling below.
            this.imageCacheInfo = this.imageCache.GetPuzzleImageFromFile(this.customPuzzlePath, this.SetImage);
            return;
        }

        if (this.isStore)
        {
            // Store cells have no image to download, so the loading indicator is cleared at once.
            this.isLoading = false;
            this.UpdateLoadingUI();
        }

        if (null != this.pack)
        {
            if (null == this.imageCache)
            {
                Journal.LogWarning(this, "BAD " + this.currentPuzzle.Name);
            }
            else
            {
                //for non-cut off preview
                this.imageCacheInfo = this.imageCache.GetPuzzlePreviewImage(this.currentPuzzle, this.pack, this.isOpenedGift, this.SetImage);
            }
        }
    }

    /// <summary>
    /// Sets the image.
    /// </summary>
    /// <param name="texture">Texture.</param>
    protected override void SetImage(Texture2D texture)
    {
        if (null != texture)
        {
            base.SetImage(texture);
        }
        else if (this.isCustomPuzzle)
        {
            // A custom cell has no puzzle whose full image could stand in, so the image is cleared.
            this.ClearImage();
        }
        else
        {
            Journal.LogWarning(this, "GeneratePreviewFromFullImage called for " + this.currentPuzzle.Name);
            // A missing cached preview falls back to one generated from the full image. If that
            // also fails, the image is cleared.
            this.SetImageSecondTry(this.currentPuzzle.GeneratePreviewFromFullImage());

        }
    }

    /// <summary>
    /// Sets the image in case GeneratePreviewFromFullImage has been called.
    /// </summary>
    /// <param name="texture">Texture.</param>
    protected void SetImageSecondTry(Texture2D texture)
    {
        if (null != texture)
        {
            this.SetImage(texture);
        }
        else
        {
            this.ClearImage();
        }
    }

    /// <summary>
    /// Sets the store button.
    /// </summary>
    public void SetStoreButton()
    {
        if (null != this.StoreIcon)
        {
            this.StoreIcon.gameObject.SetActive(true);
        }

        this.CompletionBox.SetActive(false);
        this.CompletedCheckBox.SetActive(false);
        this.DownloadImage.gameObject.SetActive(false);
        this.borderImage.gameObject.SetActive(false);
        this.customText.gameObject.SetActive(true);

        // A store cell keeps no puzzle or pack. PuzzleSelected checks isStore before it would use
        // them.
        this.isStore = true;
        this.isCustomPuzzle = false;
        this.currentPuzzle = null;
        this.pack = null;
    }

    /// <summary>
    /// Sets the pack puzzle data.
    /// </summary>
    /// <param name="puzzle">The Puzzle to set Data to.</param>
    /// <param name="pack">The Puzzle Pack to set Data from.</param>
    /// <param name="imageCache">Image cache.</param>
    /// <param name="serializedDictionary">Pieces count of the completed puzzles by name.</param>
    public void SetPackPuzzleData(Puzzle puzzle, PuzzlePack pack, ImageCache imageCache, SerializableDictionary<string, int> serializedDictionary)
    {
        if (null != this.StoreIcon)
        {
            this.StoreIcon.gameObject.SetActive(false);
        }

        this.CompletionBox.SetActive(false);
        this.CompletedCheckBox.SetActive(false);
        this.DownloadImage.gameObject.SetActive(true);
        this.borderImage.gameObject.SetActive(false);
        this.customText.gameObject.SetActive(false);

        this.imageCache = imageCache;
        this.pack = pack;
        this.currentPuzzle = puzzle;
        this.isStore = false;
        this.isCustomPuzzle = false;
        // Resets the gift state so a reused cell keeps nothing from the puzzle it showed before.
        this.isOpenedGift = false;
        if (null != pack)
        {
            this.isAdvent = pack.IsAdvent;
            if (this.isAdvent)
            {
                this.isOpenedGift = this.IsOpened();
            }
        }

        // The dictionary holds the largest piece count completed for each puzzle name. Only
        // puzzles with an entry get the completed mark.
        if (null != serializedDictionary && serializedDictionary.ContainsKey(puzzle.Name))
        {
            this.CompletionBox.SetActive(true);
            this.CompletedCheckBox.SetActive(true);
            this.borderImage.gameObject.SetActive(true);
            this.MaxPiecesCompletedText.text = string.Format("{0} Pieces", serializedDictionary[puzzle.Name]);
        }
    }

    /// <summary>
    /// Sets the pack puzzle data.
    /// </summary>
    /// <param name="puzzlePath">The Path to access the Puzzle from.</param>
    /// <param name="imageCache">The Image Cache to access the image generated for Preview.</param>
    public void SetPackPuzzleData(string puzzlePath, ImageCache imageCache)
    {
        this.imageCache = imageCache;
        this.pack = null;
        this.currentPuzzle = null;
        this.isAdvent = false;
        this.isCustomPuzzle = true;
        this.isStore = false;
        this.customPuzzlePath = puzzlePath;

        // Custom cells may lack these objects, so each one is checked for null.
        if (null != this.CompletionBox)
        {
            this.CompletionBox.SetActive(false);
        }

        if (null != this.CompletedCheckBox)
        {
            this.CompletedCheckBox.SetActive(false);
        }
    }

    /// <summary>
    /// Function to activate when puzzle cell is selected. 
    /// </summary>
    public void PuzzleSelected()
    {
        if (null == this.NavHelper)
        {
            this.NavHelper = this.SelectButton.gameObject.GetComponent<NavigationHelper>();
        }

        this.NavHelper.StoreLocation.SetData(this.StoreLocation);

        if (this.isStore) // If the Meta Data is a Store puzzle, navigate to Store Menu. 
        {
            this.NavHelper.Destination = NavigationHelper.NavigationDestination.Store;
            this.NavHelper.ResetStoreEntryPath = true;
            this.NavHelper.NavigateToDestination();
        }
        else 
        {
            // If the Puzzle is an Advent Puzzle, Record the Opened Gift and Play the Puzzle.
            if (this.isAdvent)
            {
                // The gift is recorded as opened before the selection callback runs.
                this.SetOpened();
            }

            if (null != this.SelectedCallack)
            {
                this.SelectedCallack(this);
            }
        }
    }
}
