using System;

/// <summary>
/// Holds when the raven power of the player (or of the enemy, with IsEnemy) compares with Amount
/// as Compare says: Larger holds when the power is larger than Amount.
/// </summary>
[Serializable]
public class AIRavenpowerCondition : AIBehaviorCondition
{
    public int Amount;

    public CompareType Compare;

    public bool IsEnemy;

    public AIRavenpowerCondition() : base(ConditionType.RavenPower)
    {
    }

    public override bool IsSet(bool isFirstPass)
    {
        var player = IsEnemy ? AIBehavior.Enemy : AIBehavior.Player;
        if (player == null)
            return false;

        int power = player.Power;
        switch (Compare)
        {
            case CompareType.Less:
                return power < Amount;
            case CompareType.LessEqual:
                return power <= Amount;
            case CompareType.Equal:
                return power == Amount;
            case CompareType.EqualLarger:
                return power >= Amount;
            case CompareType.Larger:
                return power > Amount;
        }

        return false;
    }
}
