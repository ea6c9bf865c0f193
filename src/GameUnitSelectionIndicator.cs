/*
 * Shows a renderer that tracks a target transform plus an offset, and hides it when the target is
 * cleared or gone.
 */
using UnityEngine;

public class GameUnitSelectionIndicator : MonoBehaviour {
  private Transform _transform;
  private Transform _target;
  private Renderer _renderer;
  public Vector3 Offset = Vector3.zero;

  public Transform Target {
    get { return _target; }
    // Assigning a target shows the marker at once; assigning null hides it.
    set {
      _target = value;

      if (_target != null)
        Show();
      else
        Hide();
    }
  }

  public void Start() {
    _transform = transform;
    _renderer = renderer;
    Hide();

  }

  public void Update() {
    if (Target != null)
      _transform.position = Target.position + Offset;
    else if (_renderer.enabled)
      Hide();
  }

  public void Hide() {
    _renderer.enabled = false;
  }

  public void Show() {
    _renderer.enabled = true;
  }
}
