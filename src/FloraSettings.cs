/*
 * Serializable holder for three integer values named Low, Medium and High.
 */
using UnityEngine;

[System.Serializable]
public class FloraSettings {
	public int Low = 80;
	public int Medium = 150;
	public int High = 250;
}
