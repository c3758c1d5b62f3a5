using System;
using UnityEngine;

/// <summary>
/// A three-step setting shown on its MainButton (quality or resolution). The owner calls Pressed
/// from MainButton's OnPress; each press steps One, Two, Three, One and raises OnChanged.
/// </summary>
public class ButtonQualityPreset : MonoBehaviour
{
	public Button MainButton;
	public QualityPreset preset;
	public Action<ButtonQualityPreset> OnChanged;

	public InterfaceItem item
	{
		get { return MainButton.item; }
	}

	public InterfaceItem up { set { MainButton.up = value; } }
	public InterfaceItem down { set { MainButton.down = value; } }
	public InterfaceItem left { set { MainButton.left = value; } }

	public void Pressed()
	{
		if (preset == QualityPreset.One)
		{
			preset = QualityPreset.Two;
		}
		else if (preset == QualityPreset.Two)
		{
			preset = QualityPreset.Three;
		}
		else
		{
			preset = QualityPreset.One;
		}
		OnChanged(this);
	}
}
