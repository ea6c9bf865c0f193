/*
 * Lets the player pick a resource grid before a battle and marks that grid's tiles on the map. The
 * selection is held in Game.ResourceGrid, and SelectGrid rebuilds a child named "resource" under
 * each map node. Update redraws whenever Game.ResourceGrid is changed elsewhere. In multiplayer
 * the host picks a random grid and sends its id, and the browse buttons are hidden.
 */
using UnityEngine;

public class GUIResourceGridSelect : MonoBehaviour
{
    public MapNav Map;
    public GameObject ResourceTileEffect;

    public UILabel NameLabel;

    public UIButton NextButton;
    public UIButton PreviousButton;

    public UITexture PreviewTexture;

    /// <summary>
    /// The last grid that was drawn. It is compared with Game.ResourceGrid so that an outside
    /// change triggers a redraw.
    /// </summary>
    private ResourceGrid _selectedGrid;

    private ResourceGrid Grid
    {
        get { return Game.ResourceGrid; }
        set { Game.ResourceGrid = value; }
    }

    private void SelectGrid(ResourceGrid grid)
    {
        if (_selectedGrid == grid)
            return;
        _selectedGrid = grid;
        Grid = grid;

        NameLabel.text = grid.Name;
        PreviewTexture.mainTexture = grid.PreviewImage.Texture;

        foreach (var node in Map.nodes)
        {
            // Clear.
            var fx = node.transform.FindChild("resource");
            if (fx != null)
            {
                Destroy(fx.gameObject);
            }

            // Add.
            if (grid.ResourceTiles.Contains(node.Idx))
            {
                // The 0.01 upward offset keeps the marker just above the tile, and the name
                // "resource" lets the next SelectGrid find and remove it.
                var resourceFx = Instantiate(ResourceTileEffect, node.transform.position + Vector3.up * 0.01f, Quaternion.identity) as GameObject;

                if (resourceFx != null)
                {
                    resourceFx.transform.parent = node.transform;
                    resourceFx.transform.localScale = Vector3.one;
                    resourceFx.name = "resource";
                }
            }
        }
    }

    private void SelectNext()
    {
        // Wraps from the last grid to the first; with 3 grids, index 2 goes to 0. A grid missing
        // from the list gives IndexOf -1, so next becomes 0.
        var next = Game.ResourceGrids.IndexOf(_selectedGrid) + 1;
        if (next >= Game.ResourceGrids.Count)
        {
            next = 0;
        }
        SelectGrid(Game.ResourceGrids[next]);
    }

    private void SelectPrevious()
    {
        // From index 0, the value -1 wraps to Count - 1. A grid missing from the list gives -2,
        // which also wraps to the last grid.
        var previous = Game.ResourceGrids.IndexOf(_selectedGrid) - 1;
        if (previous < 0)
        {
            previous = Game.ResourceGrids.Count - 1;
        }
        SelectGrid(Game.ResourceGrids[previous]);
    }

    public void Start()
    {
        if (Grid == null)
        {
            Grid = Game.ResourceGrids[0];            
        }

        if (Game.GameMode == GameMode.Multiplayer && Game.Network.IsMatchHost)
        {
            // The grid id is written as one byte, so only ids from 0 to 255 survive the cast.
            Grid = Game.ResourceGrids[Random.Range(0, Game.ResourceGrids.Count)];
            var pkt = new GameNetworkPacket(PacketType.SetResourceGrid);
            pkt.Write((byte)Grid.Id);
            Game.Network.Send(pkt);
        }

        // _selectedGrid is still null here, so this first call always draws.
        SelectGrid(Grid);

        if (Game.GameMode != GameMode.Multiplayer)
        {
            NextButton.onClick.Add(new EventDelegate(SelectNext));
            PreviousButton.onClick.Add(new EventDelegate(SelectPrevious));
        }
        else
        {
            NextButton.gameObject.SetActive(false);
            PreviousButton.gameObject.SetActive(false);
        }
    }

    public void Update()
    {
        if (_selectedGrid != Grid)
        {
            SelectGrid(Grid);
        }
    }
}
