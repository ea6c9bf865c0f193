/*
 * Holds one string, integer, float and vector value set in the inspector, with no logic.
 */
using UnityEngine;

public class GUIValue : MonoBehaviour
{
  public string StringValue;
  public int IntValue;
  public float FloatValue;
  public Vector3 Vector3Value;
}
