using System;
using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// The computer side, made by GameController.CreatePlayer. On each of its turns it loads its
/// behaviour tree (the campaign node's, or the default one in Resources), runs it, waits for
/// the actions to finish and ends the turn.
/// </summary>
public class AIPlayer : GamePlayer
{
    public override bool IsHumanPlayer
    {
        get { return false; }
    }

    public override void OnTurnStarted()
    {
        base.OnTurnStarted();

        // The tutorial's script plays this side until it hands the battle over by switching the
        // mode to CustomGame.
        if (Game.GameMode == GameMode.Tutorial)
            return;

        var controller = Game.Controller;
        if (controller == null || controller.IsGameEnded)
            return;

        // Every coroutine of this player belongs to the turn: the tree runs its behaviours and
        // actions on this object.
        StopAllCoroutines();
        StartCoroutine(PlayTurnRoutine(controller));
    }

    private IEnumerator PlayTurnRoutine(GameController controller)
    {
        // The controller refreshes the units and refills power right after it hands over the
        // turn, so the tree starts on the next frame.
        yield return null;
        while (controller.IsGamePaused || controller.IsActionsRunning())
            yield return null;
        yield return new WaitForSeconds(Game.AIWaitTime);

        var tree = CreateBehaviorTree(controller);
        if (tree != null)
        {
            // Run apart, so an error inside the tree ends only the tree and the turn still ends.
            yield return StartCoroutine(tree.Apply());
        }

        while (controller.IsGamePaused || controller.IsActionsRunning())
            yield return null;

        if (!controller.IsGameEnded && controller.CurrentPlayer == this)
            controller.EndTurn();
    }

    private AIBehaviorTree CreateBehaviorTree(GameController controller)
    {
        AIBehaviorTree tree = null;

        if (Game.GameMode == GameMode.SinglePlayerCampaign)
        {
            var node = Game.CampaignNode;
            if (node != null)
                tree = LoadBehaviorTree(node.AIBehavior);
        }

        if (tree == null)
            tree = LoadBehaviorTree(Resources.Load("AI/Default", typeof(TextAsset)) as TextAsset);

        if (tree == null)
        {
            Debug.LogError("AIPlayer: no behavior tree for " + name);
            return null;
        }

        tree.Player = this;
        tree.Enemy = controller.Players.FirstOrDefault(p => p != null && p != this);
        return tree;
    }

    private static AIBehaviorTree LoadBehaviorTree(TextAsset asset)
    {
        if (asset == null || string.IsNullOrWhiteSpace(asset.text))
            return null;

        try
        {
            var tree = new AIBehaviorTree(asset);
            return tree.Data != null ? tree : null;
        }
        catch (Exception e)
        {
            Debug.LogError("AIPlayer: invalid behavior tree " + asset.name + ": " + e.Message);
            return null;
        }
    }
}
