/*
 * Registers and builds two scenes in the shared Scenes class. The first is the campaign map, whose
 * GUIRootCampaign gets a pin template, a selected-stage view and a stage info panel. The second is
 * the video loader with its player. Scenes.RegisterAll calls RegisterCampaign, so these level
 * names load only after that registration. Buttons bind handlers by method name on the map, the
 * pin or the panel, and the star system's three arrays are filled by index in one loop.
 */
using System.Reflection;
using UnityEngine;

/// <summary>The campaign map and the video loader that plays a stage's intro and the winner's outro.</summary>
public static partial class Scenes
{
    static partial void RegisterCampaign()
    {
        Engine.RegisterScene("UI-CampaignMap", CampaignMap);
        Engine.RegisterScene("UI-LoaderVideo", LoaderVideo);
    }

    static void CampaignMap()
    {
        var root = Kit.UIRoot("Campaign Map");
        var map = root.AddComponent<GUIRootCampaign>();
        map.MenuTrack = Resources.Load<MusicTrack>("Music/Campaign Map");
        var campaign = Game.Campaign;
        // Game.Campaign may be null; the title is then empty instead of a localized campaign name.
        Kit.Label(root, "Title", campaign != null ? Localization.Get(campaign.Name) : string.Empty);
        Kit.Button(root, "Back", "Back", map, "ReturnToCampaigns");

        // One pin per stage is copied from this template; its button selects the stage unless it is locked.
        var pins = Kit.Child(root, "Pins");
        // The cast picks the EventDelegate overload, and passing null makes Kit.Button add no
        // handler. The Select handler is added on the next line because the pin component, its
        // target, exists only once the button has been made.
        var pin = Kit.Button(pins, "CampaignNodePin", null, (EventDelegate)null).gameObject.AddComponent<GUICampaignNodePin>();
        pin.GetComponent<UIButton>().onClick.Add(new EventDelegate(pin, "Select"));
        pin.NameLabel = Kit.Label(pin.gameObject, "Name");
        pin.StarsLabel = Kit.Label(pin.gameObject, "Stars");
        // LockObject is kept as the label's GameObject, not as the label.
        pin.LockObject = Kit.Label(pin.gameObject, "Locked", "Locked").gameObject;
        map.CampaignNodePinTemplate = pin;

        // The selected stage, shown in place of its pin: a button per side, named after its warlord.
        var stage = Kit.Child(root, "SelectedStage").AddComponent<GUICampaignNode>();
        stage.NameLabel = Kit.Label(stage.gameObject, "Name");
        stage.StarsLabel = Kit.Label(stage.gameObject, "Stars");
        // The play buttons have no caption of their own; each Label child made here becomes
        // Player1Label or Player2Label on the stage component.
        stage.Player1Label = Kit.Label(Kit.Button(stage.gameObject, "PlayLeft", null, map, "BTN_PlayCampaignNodeLeft").gameObject, "Label");
        stage.Player2Label = Kit.Label(Kit.Button(stage.gameObject, "PlayRight", null, map, "BTN_PlayCampaignNodeRight").gameObject, "Label");
        Kit.Button(stage.gameObject, "Deselect", "Close", map, "BTN_DeselectCampaignNode");
        map.SelectedCampaignNode = stage;

        var panel = Kit.Child(root, "StagePanel").AddComponent<GUICampaignNodeInfoPanel>();
        panel.NameLabel = Kit.Label(panel.gameObject, "Name");
        panel.WarlordLabel = Kit.Label(panel.gameObject, "Warlord");
        panel.PrologueLabel = Kit.Label(panel.gameObject, "Prologue");
        panel.StarSystem = StarSystem(panel.gameObject);
        Kit.Button(panel.gameObject, "StartBattle", "Start", map, "StartGame");
        // Close targets the panel's own Hide, while the other buttons target the map.
        Kit.Button(panel.gameObject, "ClosePanel", "Close", panel, "Hide");
        map.CampaignNodeInfoPanel = panel;
    }

    /// <summary>A star each: its sprite, with its condition label and its list of competitions under it.</summary>
    static GUIStarSystem StarSystem(GameObject parent)
    {
        var stars = Kit.Child(parent, "Goals").AddComponent<GUIStarSystem>();
        // The UITable on Goals lays out the three stars under it.
        stars.gameObject.AddComponent<UITable>();
        stars.AchievedStarSprite = new Sprite { name = "achieved" };
        stars.UnachievedStarSprite = new Sprite { name = "not achieved" };
        stars.Stars = new UI2DSprite[3];
        stars.Labels = new UILabel[3];
        stars.CompetitionInfos = new TUIList[3];
        // Index i of Stars, Labels and CompetitionInfos all belong to the object Star(i+1), e.g. i
        // = 0 fills Star1, its Condition label and its Competitions list.
        for (int i = 0; i < 3; i++)
        {
            stars.Stars[i] = Kit.Add<UI2DSprite>(stars.gameObject, "Star" + (i + 1));
            stars.Labels[i] = Kit.Label(stars.Stars[i].gameObject, "Condition");
            stars.CompetitionInfos[i] = List(stars.Stars[i].gameObject, "Competitions", CompetitionInfo);
        }
        return stars;
    }

    static TUIListItem CompetitionInfo(GameObject table)
    {
        var item = Kit.Child(table, "Competition").AddComponent<GUICompetitionInfoListItem>();
        // The item's labels are private serialized fields, which a scene file sets.
        var fields = BindingFlags.Instance | BindingFlags.NonPublic;
        // GetField returns null if a field name no longer matches, and SetValue then throws, so
        // these strings must match GUICompetitionInfoListItem's field names.
        typeof(GUICompetitionInfoListItem).GetField("_drawDateLabel", fields).SetValue(item, Kit.Label(item.gameObject, "DrawDate"));
        typeof(GUICompetitionInfoListItem).GetField("_prizeInfoLabel", fields).SetValue(item, Kit.Label(item.gameObject, "Prize"));
        return item;
    }

    static void LoaderVideo()
    {
        var root = Kit.UIRoot("Video Root");
        // The root component gets no fields here; only the player below is wired, with its video
        // texture and subtitle label.
        root.AddComponent<GUIRootLoaderVideo>();
        var player = Kit.Child(root, "VideoPlayer").AddComponent<GUIVideoPlayer>();
        player.VideoTexture = Kit.Texture(player.gameObject, "Video");
        player.SubtitleLabel = Kit.Label(player.gameObject, "Subtitle");
    }
}
