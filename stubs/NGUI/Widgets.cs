// Stand-in for NGUI: the widget hierarchy (rects, panels, labels, sprites, textures) as state holders.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public abstract float alpha { get; set; }

    /// <summary>The alpha as drawn: this rect's alpha times that of the nearest rect above it.</summary>
    public float finalAlpha
    {
        get
        {
            var parent = transform.parent != null ? transform.parent.GetComponentInParent<UIRect>() : null;
            return parent != null ? alpha * parent.finalAlpha : alpha;
        }
    }
}

public class UIWidget : UIRect
{
    [SerializeField] Color _color = Color.white;
    [SerializeField] int _width = 100;
    [SerializeField] int _height = 100;

    public Color color { get { return _color; } set { _color = value; } }
    public override float alpha { get { return _color.a; } set { _color.a = Mathf.Clamp01(value); } }
    public int width { get { return _width; } set { _width = value; } }
    public int height { get { return _height; } set { _height = value; } }
}

public class UILabel : UIWidget
{
    [SerializeField] string _text = "";

    public string text { get { return _text; } set { _text = value ?? ""; } }
    public Color effectColor = Color.black;
}

public class UISprite : UIWidget
{
    public string spriteName;
}

public class UITexture : UIWidget
{
    public Texture mainTexture;
    public Material material;
}

public class UI2DSprite : UIWidget
{
    [SerializeField] float _fillAmount = 1f;

    public Sprite sprite2D;
    public float fillAmount { get { return _fillAmount; } set { _fillAmount = Mathf.Clamp01(value); } }
}

public class UIPanel : UIRect
{
    [SerializeField] float _alpha = 1f;

    public override float alpha { get { return _alpha; } set { _alpha = Mathf.Clamp01(value); } }
}

/// <summary>The top of a UI hierarchy; nothing here needs its scaling.</summary>
public class UIRoot : MonoBehaviour { }
