using UnityEngine;

/// <summary>
/// A player's side of the battle report.
/// </summary>
public class GUIBattleReportPlayer : MonoBehaviour
{
}
