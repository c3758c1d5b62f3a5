using System.IO;
using UnityEngine;

/// <summary>
/// Writes and reads engine values in save files. An array is stored as its length and elements;
/// a null array is stored as length -1 and reads back as null.
/// </summary>
public static class BinaryExtensions
{
	public static void Write(this BinaryWriter writer, Vector3 v)
	{
		writer.Write(v.x);
		writer.Write(v.y);
		writer.Write(v.z);
	}

	public static void Write(this BinaryWriter writer, Color c)
	{
		writer.Write(c.r);
		writer.Write(c.g);
		writer.Write(c.b);
		writer.Write(c.a);
	}

	public static void Write(this BinaryWriter writer, Vector3[] array)
	{
		writer.Write(array == null ? -1 : array.Length);
		if (array != null)
		{
			foreach (Vector3 v in array)
			{
				writer.Write(v);
			}
		}
	}

	public static void Write(this BinaryWriter writer, Vector2[] array)
	{
		writer.Write(array == null ? -1 : array.Length);
		if (array != null)
		{
			foreach (Vector2 v in array)
			{
				writer.Write(v.x);
				writer.Write(v.y);
			}
		}
	}

	public static void Write(this BinaryWriter writer, int[] array)
	{
		writer.Write(array == null ? -1 : array.Length);
		if (array != null)
		{
			foreach (int i in array)
			{
				writer.Write(i);
			}
		}
	}

	public static void Write(this BinaryWriter writer, Color[] array)
	{
		writer.Write(array == null ? -1 : array.Length);
		if (array != null)
		{
			foreach (Color c in array)
			{
				writer.Write(c);
			}
		}
	}

	/// <summary>
	/// Stores the pixels only; ReadTexture2D is told the size.
	/// </summary>
	public static void WriteTexture2D(this BinaryWriter writer, Texture2D texture)
	{
		writer.Write(texture == null ? null : texture.GetPixels());
	}

	public static Vector3 ReadVector3(this BinaryReader reader)
	{
		return new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
	}

	public static Color ReadColor(this BinaryReader reader)
	{
		return new Color(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
	}

	public static Vector3[] ReadVector3Array(this BinaryReader reader)
	{
		int length = reader.ReadInt32();
		if (length < 0)
		{
			return null;
		}
		Vector3[] array = new Vector3[length];
		for (int i = 0; i < length; i++)
		{
			array[i] = reader.ReadVector3();
		}
		return array;
	}

	public static Vector2[] ReadVector2Array(this BinaryReader reader)
	{
		int length = reader.ReadInt32();
		if (length < 0)
		{
			return null;
		}
		Vector2[] array = new Vector2[length];
		for (int i = 0; i < length; i++)
		{
			array[i] = new Vector2(reader.ReadSingle(), reader.ReadSingle());
		}
		return array;
	}

	public static int[] ReadIntArray(this BinaryReader reader)
	{
		int length = reader.ReadInt32();
		if (length < 0)
		{
			return null;
		}
		int[] array = new int[length];
		for (int i = 0; i < length; i++)
		{
			array[i] = reader.ReadInt32();
		}
		return array;
	}

	public static Color[] ReadColorArray(this BinaryReader reader)
	{
		int length = reader.ReadInt32();
		if (length < 0)
		{
			return null;
		}
		Color[] array = new Color[length];
		for (int i = 0; i < length; i++)
		{
			array[i] = reader.ReadColor();
		}
		return array;
	}

	public static Texture2D ReadTexture2D(this BinaryReader reader, Vector2 size)
	{
		Color[] pixels = reader.ReadColorArray();
		if (pixels == null)
		{
			return null;
		}
		Texture2D texture = new Texture2D((int)size.x, (int)size.y);
		texture.SetPixels(pixels);
		texture.Apply();
		return texture;
	}
}
