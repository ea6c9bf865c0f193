/*
 * Checks the battle HUD's rules for which creature widget, spell or board unit is selected, how
 * bright creature widgets are drawn, and how a list reuses its items. The first two tests start a
 * real board through BoardTestBase and act on side 1's HUD. The list test builds a list from
 * scratch. Widget finds a shown creature widget by unit name, and Brightness takes the largest
 * channel of its name label's colour, so 1 means full and 0.5 means dimmed.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The battle HUD's selection and highlight rules, and the list widgets.</summary>
public class GuiRulesTests : BoardTestBase
{
    GUIUnitWidgetContainer Widget(string unit)
    {
        // Hidden widgets are skipped, since the list keeps unused items inactive for reuse.
        return Controller.UI.CreatureList.ItemTemplates.Cast<GUIUnitWidgetContainer>().First(w => w.gameObject.activeSelf && w.Unit.Name == unit);
    }

    static float Brightness(GUIUnitWidgetContainer widget)
    {
        var color = widget.Minimized.NameLabel.color;
        return Mathf.Max(color.r, Mathf.Max(color.g, color.b));
    }

    [Fact]
    public void SelectingAUnitWidgetASpellOrABoardUnitClearsTheOthersUnlessLocked()
    {
        StartBoard();
        var ui = Controller.UI;
        var raven = Widget("Raven");
        var spell = ui.HeroSpell1Widget;

        // Selecting a creature widget maximises it and offers the side's spawn tiles, such as tile
        // 7.
        ui.SetSelectedUnitWidget(raven);
        Assert.Same(raven, ui.SelectedUnitWidget);
        Assert.True(raven.IsMaximized);
        Assert.True(Tile(7).IsMarkerShown); // its spawn tiles are offered

        // Selecting a spell widget clears the creature widget, selects the side's first rune and
        // scales the spell widget to 1.2.
        ui.SetSelectedSpellWidget(spell);
        Assert.Null(ui.SelectedUnitWidget);
        Assert.False(raven.IsMaximized);
        Assert.Same(P1.Runes[0], ui.SelectedSpell);
        Assert.Equal(Vector3.one * 1.2f, spell.transform.localScale);

        var painter = Place("Painter", P1, 24);
        // Selecting a board unit clears the spell and resets its scale. Selecting a widget
        // afterwards clears the board unit in turn.
        Controller.SetSelectedUnit(painter);
        Assert.Null(ui.SelectedSpellWidget);
        Assert.Equal(Vector3.one, spell.transform.localScale);
        ui.SetSelectedUnitWidget(raven);
        Assert.Null(Controller.SelectedUnit);

        // While locked, the spell can't be selected and the widget selection can't be cleared;
        // once unlocked, the clear goes through.
        ui.IsSelectionLocked = true;
        ui.SetSelectedSpellWidget(spell);
        ui.SetSelectedUnitWidget(null);
        Assert.Same(raven, ui.SelectedUnitWidget);
        Assert.Null(ui.SelectedSpellWidget);
        ui.IsSelectionLocked = false;
        ui.SetSelectedUnitWidget(null);
        Assert.Null(ui.SelectedUnitWidget);
    }

    [Fact]
    public void UnitWidgetsAreBrightOnlyWhenAffordableWithRoomAndNotOutshoneBySelection()
    {
        StartBoard();
        var ui = Controller.UI;
        var raven = Widget("Raven");
        var painter = Widget("Painter");
        var keys = Widget("Keyboardist");
        Assert.All(new[] { raven, painter, keys }, w => Assert.Equal(1f, Brightness(w), 3));

        // The selected widget keeps full brightness while every other widget drops to half until
        // the selection is cleared.
        ui.SetSelectedUnitWidget(raven);
        Assert.Equal(1f, Brightness(raven), 3);
        Assert.Equal(0.5f, Brightness(painter), 3);
        ui.SetSelectedUnitWidget(null);
        Assert.Equal(1f, Brightness(painter), 3);

        // With 4 power the Painter stays bright but the Keyboardist dims.
        P1.Power = 4; // Painter costs 4, Keyboardist 5
        Assert.Equal(1f, Brightness(painter), 3);
        Assert.Equal(0.5f, Brightness(keys), 3);

        P1.Power = 10;
        // Place tops up and restores power, so 10 power remains. Six creatures on the board leave
        // no room, so even the affordable Raven is dimmed.
        foreach (var tile in new[] { 7, 8, 9, 10, 11, 12 }) Place("Raven", P1, tile);
        Assert.Equal(6, P1.NumberOfCreatures);
        Assert.Equal(0.5f, Brightness(raven), 3);
    }

    [Fact]
    public void ListsReuseTheirItemsAndTextureItemsCountOnlyShownSiblings()
    {
        var list = Scenes.List(new GameObject("Root"), "Textures", table =>
        {
            var item = Kit.Child(table, "Item").AddComponent<GUITextureListItem>();
            item.Texture = Kit.Texture(item.gameObject, "Image");
            return item;
        });
        var textures = Enumerable.Range(0, 3).Select(i => new Texture2D { name = "t" + i }).ToArray();
        list.UpdateList(textures);
        var items = list.ItemTemplates.Cast<GUITextureListItem>().ToArray();
        Assert.Equal(3, items.Length);
        // The template stays hidden, and each item has its own material, so setting one texture
        // leaves the others alone.
        Assert.False(list.Template.gameObject.activeSelf);
        Assert.Equal(new[] { 0, 1, 2 }, items.Select(i => i.GetIndex()));
        Assert.Same(textures[2], items[2].Texture.mainTexture);
        Assert.NotSame(items[0].Texture.material, items[1].Texture.material);

        // Shrinking to two reuses the first two items in place, now showing t2 first; the third is
        // hidden, not destroyed.
        list.UpdateList(textures.Reverse().Take(2).ToArray());
        Assert.Equal(items.Take(2), list.ItemTemplates.Where(i => i.gameObject.activeSelf));
        Assert.Same(textures[2], items[0].Texture.mainTexture);
        Assert.False(items[2].gameObject.activeSelf);

        // Growing back to three reactivates the same three objects rather than creating new ones.
        list.UpdateList(textures);
        Assert.Equal(items, list.ItemTemplates.Cast<GUITextureListItem>());
        Assert.True(items[2].gameObject.activeSelf);
        // GetIndex counts only active siblings, so hiding item 0 renumbers the other two as 0 and
        // 1.
        items[0].gameObject.SetActive(false);
        Assert.Equal(new[] { 0, 1 }, items.Skip(1).Select(i => i.GetIndex()));
    }
}
