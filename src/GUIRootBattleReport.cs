using System;
using UnityEngine;
using Random = UnityEngine.Random;

[RequireComponent(typeof(UIRoot))]
public class GUIRootBattleReport : MonoBehaviour
{
    public UILabel VictoryLabel;

    public GUIBattleReportPlayer Player1;
    public GUIBattleReportPlayer Player2;

    public UILabel RoundLabel;

    public TUIGrid ButtonGrid;
    public GameObject RetryButton;
    public GameObject MenuButton;
    public GameObject ContinueButton;

    public GUIPentagram[] Pentagrams;

    public UILabel EpilogueLabel;
    public UITexture EpilogueWarlordSymbol;
    public UITexture WarlordSymbol;

    public Transform StatsList;
    public MusicTrack MenuMusic;

    public GameObject BattleWonEffect;

    public void BTN_Menu()
    {
        Game.LoadMenu();
    }

    public void BTN_Retry()
    {
        // Retry replays the tutorial if this battle was one, otherwise reloads the battleground.
        if (Game.Controller.IsTutorial)
        {
            Game.PlayTutorial();
        }
        else
        {
            Game.LoadBattleground();
        }
    }

    public void BTN_Continue()
    {
        Game.LoadCampaignMap();
    }
}
