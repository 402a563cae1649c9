// Stand-in for the game's build menu: a top bar with the special buttons, and one button per piece of
// the held tool that the player knows, made from the piece button prefab. Not the game: no categories,
// and selecting a piece places nothing.
using UnityEngine;
using UnityEngine.UI;

public class BuildUiPieceButton : MonoBehaviour
{
    private Image m_icon;
    private Image m_upgradeArrow;
    private Image m_favoriteStar;

    private void Awake()
    {
        m_icon = GameUi.Make<Image>("Icon", transform);
        m_upgradeArrow = GameUi.Make<Image>("UpgradeArrow", transform);
        m_favoriteStar = GameUi.Make<Image>("FavoriteStar", transform);
    }

    // Shows the piece: the button takes its name; a new piece is neither an upgrade nor a favourite.
    public void Setup(Piece pieceInfo)
    {
        gameObject.name = pieceInfo.m_name;
        m_upgradeArrow.gameObject.SetActive(false);
        m_favoriteStar.gameObject.SetActive(false);
    }
}

public class BuildUi : MonoBehaviour
{
    private RectTransform m_specialButtonsContainer;
    private GameObject m_pieceButtonPrefab;
    private RectTransform m_pieceList;

    private void Awake()
    {
        RectTransform topBar = GameUi.Make<RectTransform>("TopBar", transform);
        topBar.sizeDelta = new Vector2(640f, 40f);
        m_specialButtonsContainer = GameUi.Make<RectTransform>("SpecialButtons", topBar);
        m_pieceList = GameUi.Make<RectTransform>("Pieces", transform);
        // A prefab: kept out of the menu and inactive, only copied.
        m_pieceButtonPrefab = new GameObject("PieceButton", typeof(RectTransform), typeof(BuildUiPieceButton),
            typeof(Button), typeof(UIInputHandler));
        m_pieceButtonPrefab.SetActive(false);
    }

    // Fills the held tool's available pieces with those the player knows and shows a button for each.
    public void OpenBuildMenu()
    {
        Player player = Player.m_localPlayer;
        PieceTable tool = player.GetBuildTool();
        if (tool == null) return;

        tool.m_availablePieces.Clear();
        foreach (GameObject pieceObject in tool.m_pieces)
        {
            Piece piece = pieceObject.GetComponent<Piece>();
            if (player.IsRecipeKnown(piece.m_name)) tool.m_availablePieces.Add(piece);
        }
        while (m_pieceList.childCount > 0)
        {
            Destroy(m_pieceList.GetChild(0).gameObject);
        }
        foreach (Piece piece in tool.m_availablePieces)
        {
            GameObject button = Instantiate(m_pieceButtonPrefab, m_pieceList, false);
            button.SetActive(true);
            button.GetComponent<BuildUiPieceButton>().Setup(piece);
            button.GetComponent<Button>().onClick.AddListener(() => OnSelectPiece(piece));
        }
    }

    // The game hands the piece to the player for placing; the stand-in has no world to place it in.
    private void OnSelectPiece(Piece piece)
    {
    }
}
