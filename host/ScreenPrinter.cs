/*
 * Writes the current screen as plain text. For each scene from Engine.Scenes it prints the active
 * root objects and their visible descendants, each with what it shows, then any open Android
 * pop-ups, then the camera and an ASCII board if a MapNav with nodes exists. PrintObject builds
 * each subtree in a buffer first and keeps an object only if Describe found something or a child
 * was kept, so empty containers vanish. Marker letters depend on the material names Kit.Material
 * sets in the battleground scene.
 */
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// The screen as text: each loaded scene with the active objects that show something (labels, buttons,
/// toggles, inputs, images, floating texts), then the board with its units, rune effects and markers.
/// </summary>
public static class ScreenPrinter
{
    public static void Print(TextWriter output)
    {
        foreach (var scene in Engine.Scenes())
        {
            var lines = new StringBuilder();
            // Roots must be active themselves and carry no hide flags; below them PrintObject
            // checks activeSelf, so an inactive object hides its whole subtree.
            foreach (var root in scene.Where(g => g.activeSelf && g.hideFlags == HideFlags.None)) PrintObject(lines, root.transform, 1);
            // Each scene's block is written under its key in brackets, with "\n" line ends, while
            // pop-up and board lines use WriteLine.
            output.Write("[" + scene.Key + "]\n" + lines);
        }
        foreach (var popup in AndroidNativePopups.Open) output.WriteLine("[Android pop-up] " + popup);
        var map = Object.FindObjectOfType<MapNav>();
        if (map != null && map.nodes != null) PrintBoard(output, map);
    }

    /// <summary>Writes the object if it or something under it shows something; tells whether it wrote.</summary>
    static bool PrintObject(StringBuilder output, Transform t, int depth)
    {
        // Labels that follow units (hitpoints) are on the board listing already; floating texts stay.
        var hud = t.GetComponent<HUDText>();
        // Returning here drops the object and its whole subtree.
        if (t.GetComponent<UIFollowTarget>() != null && (hud == null || hud.Entries.Count == 0)) return false;
        // A panel tweened down to nothing (hidden options) shows nothing.
        if (t.localScale.sqrMagnitude < 1e-4f) return false;
        var children = new StringBuilder();
        foreach (Transform child in t)
            if (child.gameObject.activeSelf) PrintObject(children, child, depth + 1);
        string what = Describe(t.gameObject);
        // An object with nothing of its own but visible descendants still prints its name as a
        // path step, e.g. Top, then Round indented two more spaces.
        if (what == null && children.Length == 0) return false;
        output.Append(new string(' ', depth * 2)).Append(t.gameObject.name);
        if (!string.IsNullOrEmpty(what)) output.Append(what);
        output.Append('\n').Append(children);
        return true;
    }

    static string Describe(GameObject go)
    {
        var parts = new StringBuilder();
        var label = go.GetComponent<UILabel>();
        // A label counts only if it is enabled, not fully transparent and not empty; newlines are
        // escaped so each object stays on one line.
        if (label != null && label.enabled && label.finalAlpha > 0f && !string.IsNullOrEmpty(label.text))
            parts.Append(": \"").Append(label.text.Replace("\n", "\\n")).Append('"');
        var texture = go.GetComponent<UITexture>();
        if (texture != null && texture.mainTexture != null) parts.Append(" <").Append(texture.mainTexture.name).Append('>');
        var sprite = go.GetComponent<UI2DSprite>();
        if (sprite != null && sprite.sprite2D != null) parts.Append(" <").Append(sprite.sprite2D.name).Append('>');
        if (go.GetComponent<UIButton>() != null) parts.Append(" [button]");
        var toggle = go.GetComponent<UIToggle>();
        // Toggles print [x] when on and [ ] when off; a button's own object prints [button] while
        // its Label child prints the caption.
        if (toggle != null) parts.Append(toggle.value ? " [x]" : " [ ]");
        var input = go.GetComponent<UIInput>();
        if (input != null) parts.Append(" [input: ").Append(input.value).Append(']');
        var hud = go.GetComponent<HUDText>();
        if (hud != null && hud.Entries.Count > 0) parts.Append(" floating: ").Append(string.Join(", ", hud.Entries.Select(e => e.Text)));
        return parts.Length > 0 ? parts.ToString() : null;
    }

    /// <summary>Marker letters by the marker material's name (GameController's materials as the scene names them).</summary>
    static char MarkerLetter(TileNode node)
    {
        if (!node.IsMarkerShown) return ' ';
        // A marker without a material maps to the empty key and so to '*', as does any unknown
        // name.
        switch (node.Marker.material != null ? node.Marker.material.name : "")
        {
            case "Move": return 'm';
            case "MoveSelected": return 'M';
            case "Attack": return 'a';
            case "AttackWithUnit": return 'x';
            case "AttackSelected": return 'X';
            case "RuneCast": return 'r';
            case "RuneCastSelected": return 'R';
            case "Heal": return 'h';
            case "AOE": return 'o';
            case "Spawn": return 's';
            case "SpawnSelected": return 'S';
            case "Unit": return 'u';
            case "UnitSpent": return 'z';
            default: return '*';
        }
    }

    static void PrintBoard(TextWriter output, MapNav map)
    {
        var camera = Camera.main;
        if (camera != null)
            output.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Camera at ({0:0.0}, {1:0.0}, {2:0.0}) turned {3:0} degrees{4}",
                camera.transform.position.x, camera.transform.position.y, camera.transform.position.z, camera.transform.eulerAngles.y, camera.orthographic ? ", top-down 2D view" : ""));
        output.WriteLine("Board (side 2's edge at the top, side 1's at the bottom; $ resource tile, + rune effect; markers: m move, a attack, x attack a unit, h heal, s spawn, r rune, o area, u/z own unit ready/spent, capitals selected):");
        // Rows run from the highest index down, so row 0 is printed last, at the bottom.
        for (int row = map.nodesYCount - 1; row >= 0; row--)
        {
            var line = new StringBuilder();
            for (int column = 0; column < map.nodesXCount; column++)
            {
                var node = map.GetNode(column, row);
                var unit = node.Units.FirstOrDefault() as GameUnit;
                string who = unit == null ? "." : Abbreviation(unit);
                // Each cell is the index right-aligned in two characters, then the $ and + flags,
                // then the unit and marker letter left-aligned in eight. For example, tile 5 with
                // no unit, no flags and a move marker prints " 5  .m" padded to 12 characters. A
                // tile counts as a resource tile if IsResourceTile says so or it has a child named
                // resource.
                line.Append(string.Format("{0,2}{1}{2}{3,-8}", node.Idx, node.IsResourceTile() || node.transform.FindChild("resource") != null ? '$' : ' ',
                    node.RuneEffect != null ? '+' : ' ', who + MarkerLetter(node)));
            }
            // TrimEnd drops the padding after the last cell.
            output.WriteLine(line.ToString().TrimEnd());
        }
        foreach (var node in map.nodes)
        {
            var unit = node.Units.FirstOrDefault() as GameUnit;
            // Only tiles with a unit, a rune effect or a controlling player get a detail line.
            if (unit == null && node.RuneEffect == null && node.ControlledByPlayer == null) continue;
            var text = new StringBuilder("  tile " + node.Idx + ":");
            if (unit != null)
            {
                // LocalizedName is used when set, otherwise Name; a unit without an owner reports
                // side 0.
                text.Append(' ').Append(Localization.Get(unit.LocalizedName ?? unit.Name)).Append(" (side ").Append(unit.Owner != null ? unit.Owner.PlayerSide : 0)
                    .Append(") ").Append(unit.Hitpoints).Append(" hp");
                var creature = unit as Creature;
                if (creature != null)
                {
                    if (creature.IsStunned) text.Append(", stunned");
                    if (creature.IsSpent) text.Append(", spent");
                    if (creature.RuneEffect != null) text.Append(", under ").Append(Localization.Get(creature.RuneEffect.Rune.LocalizedName));
                }
                if (unit.IsShielded) text.Append(", shielded");
            }
            // A tile whose rune effect has no Rune gets no rune text here, though its grid cell
            // still shows +.
            if (node.RuneEffect != null && node.RuneEffect.Rune != null)
                text.Append(", rune ").Append(Localization.Get(node.RuneEffect.Rune.LocalizedName)).Append(" for ").Append(node.RuneEffect.Duration).Append(" turns");
            if (node.ControlledByPlayer != null) text.Append(", held by side ").Append(node.ControlledByPlayer.PlayerSide);
            output.WriteLine(text.ToString());
        }
    }

    static string Abbreviation(GameUnit unit)
    {
        // Strongholds print as Camp; other names are cut to four characters and followed by the
        // owner's side, e.g. a side 2 Painter prints Pain2, and an ownerless unit ends in 0.
        string name = unit is Stronghold ? "Camp" : (unit.Name ?? unit.name);
        return (name.Length > 4 ? name.Substring(0, 4) : name) + (unit.Owner != null ? unit.Owner.PlayerSide : 0);
    }
}
