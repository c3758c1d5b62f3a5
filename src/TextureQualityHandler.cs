/*
 * Swaps a renderer's material for a quality-specific variant loaded from Resources at directory +
 * base name + '_' + texture quality. It does so when LoadMaterial is called and whenever the
 * texture quality setting changes, then passes the new material to OnChanged.
 */
using UnityEngine;
using System;


public class TextureQualityHandler
{
	public Action<Material> OnChanged;

	private Renderer m_renderer;
	private string m_materialDirectory;
	private string m_baseMaterialName;
	private string m_currentMaterialName;
	
	public TextureQualityHandler(Renderer r, string directory)
	{
		m_renderer = r;
		m_materialDirectory = directory;
		m_baseMaterialName = r.sharedMaterial.name;
		m_currentMaterialName = m_baseMaterialName;

		EventManager.instance.AddListener<QualitySettingChanged>(HandleQualitySettingChanged);
	}

	public void LoadMaterial()
	{
		if (Quality.textures != QualityLevel.Unset)
		{
			string qualityName = m_baseMaterialName + '_' + Quality.textures;
			// The name check avoids reloading the variant already in use. If no resource exists
			// under that name, the current material stays.
			if (m_currentMaterialName != qualityName)
			{
				Material mat = Resources.Load<Material>(m_materialDirectory + qualityName);
				if (mat)
				{
					m_currentMaterialName = qualityName;
					m_renderer.material = mat;
					if (OnChanged != null)
					{
						OnChanged(m_renderer.material);
					}
				}
			}
		}
	}

	private void HandleQualitySettingChanged(QualitySettingChanged evt)
	{
		if (evt.setting == QualitySetting.Textures)
		{
			LoadMaterial();
		}
	}
}
