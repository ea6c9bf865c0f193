/*
 * Fills the battle report screen from the finished game when the screen starts, and turns its
 * buttons into scene loads. Menu goes back to the menu, Retry replays the tutorial or the
 * battleground, and Continue returns to the campaign map.
 */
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

    public void Start()
    {
        // Fills the report from the battle that just ended: the winner, the rounds, and for a won
        // campaign stage its stars and epilogue, with Continue instead of Retry.
        var stats = Game.Controller.Stats;
        // A campaign node exists only in single-player campaign mode. Outside that mode there is
        // no epilogue, no stars and no Continue button.
        var node = Game.GameMode == GameMode.SinglePlayerCampaign ? Game.CampaignNode : null;
        // A null winner or a non-human winner counts as not won, which shows Retry.
        bool won = stats.Winner != null && stats.Winner.IsHumanPlayer;
        VictoryLabel.text = string.Format(Localization.Get("BATTLE_REPORT_WINNER"), stats.Winner != null ? stats.Winner.Name : string.Empty);
        RoundLabel.text = string.Format(Localization.Get("ROUND_NR"), Game.Controller.CurrentRound);
        EpilogueLabel.text = node != null && won ? Localization.Get(node.Epilogue) : string.Empty;
        ContinueButton.SetActive(node != null && won);
        RetryButton.SetActive(node == null || !won);
        // Example: with 5 pentagrams and a node with 3 stars, the first three are set and the last
        // two are hidden. Outside the campaign, all are hidden.
        for (int i = 0; i < Pentagrams.Length; i++)
        {
            bool shown = node != null && i < node.Stars.Count;
            Pentagrams[i].gameObject.SetActive(shown);
            if (shown)
                Pentagrams[i].Set(node, node.Stars[i]);
        }
        // Runs after the buttons are toggled so the grid lays out the buttons that are now shown.
        ButtonGrid.Reposition();
    }

    public void BTN_Menu()
    {
        Game.LoadMenu();
    }

    public void BTN_Retry()
    {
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
