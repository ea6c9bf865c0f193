/*
 * Swaps a renderer's materials to a transparent shader on Start, then raises their alpha from 0
 * toward 1 over about one second. Once fully opaque it restores each material's saved shader and
 * color and removes itself. Calling StayTransparent resets the alpha to 0.5, so calling it every
 * frame keeps the object near half transparency.
 */
using System.Collections.Generic;
using UnityEngine;

public class AutoTransparent : MonoBehaviour
{
	private const float TARGET_TRANSPARANCY = 0.5f;

	private const float FALL_OFF = 0.5f;

	private float _transparency;

	private Material[] _materials;

	private readonly List<Shader> _shaders = new List<Shader>();

	private readonly List<Color> _colors = new List<Color>();

	public Shader ReplacementShader { get; set; }

	public void StayTransparent()
	{
		_transparency = TARGET_TRANSPARANCY;
	}

	public void Start()
	{
		// Without a renderer there is nothing to fade, so the component removes itself.
		if (renderer == null)
		{
			Destroy(this);
			return;
		}
		_materials = renderer.materials;
		foreach (Material material in _materials)
		{
			_shaders.Add(material.shader);
			// One color is saved per material (a blank one where there is no _Color), so the
			// indexes match _shaders.
			_colors.Add(material.HasProperty("_Color") ? material.color : default(Color));
			material.shader = ReplacementShader ?? Shader.Find("Transparent/Diffuse");
		}
	}

	public void Update()
	{
		if (_transparency < 1f)
		{
			foreach (Material material in _materials)
			{
				if (material != null && !Mathf.Approximately(material.color.a, _transparency))
				{
					Color color = material.color;
					color.a = _transparency;
					material.color = color;
				}
			}
		}
		else
		{
			// Restoring by index only works while the material array still lines up with the saved
			// shaders.
			if (_materials.Length != _shaders.Count)
			{
				Debug.LogError("Saved shader length does not match current material length!", this);
				return;
			}
			for (int j = 0; j < _shaders.Count; j++)
			{
				if (_materials[j] != null)
				{
					_materials[j].shader = _shaders[j];
					if (_materials[j].HasProperty("_Color") && _colors.Count > j)
					{
						_materials[j].color = _colors[j];
					}
				}
			}
			Destroy(this);
		}
		// Rises by deltaTime each second (0.5 * dt / 0.5), so starting from 0 it reaches 1 after
		// one second.
		_transparency += FALL_OFF * Time.deltaTime / TARGET_TRANSPARANCY;
	}
}
