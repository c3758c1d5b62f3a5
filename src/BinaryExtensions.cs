using System;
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

	static void WriteArray<T>(BinaryWriter writer, T[] array, Action<T> write)
	{
		writer.Write(array == null ? -1 : array.Length);
		if (array != null)
		{
			foreach (T element in array)
			{
				write(element);
			}
		}
	}

	public static void Write(this BinaryWriter writer, Vector3[] array)
	{
		WriteArray(writer, array, writer.Write);
	}

	public static void Write(this BinaryWriter writer, Vector2[] array)
	{
		WriteArray(writer, array, (v) => { writer.Write(v.x); writer.Write(v.y); });
	}

	public static void Write(this BinaryWriter writer, int[] array)
	{
		WriteArray(writer, array, writer.Write);
	}

	public static void Write(this BinaryWriter writer, Color[] array)
	{
		WriteArray(writer, array, writer.Write);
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

	static T[] ReadArray<T>(BinaryReader reader, Func<T> read)
	{
		int length = reader.ReadInt32();
		if (length < 0)
		{
			return null;
		}
		T[] array = new T[length];
		for (int i = 0; i < length; i++)
		{
			array[i] = read();
		}
		return array;
	}

	public static Vector3[] ReadVector3Array(this BinaryReader reader)
	{
		return ReadArray(reader, reader.ReadVector3);
	}

	public static Vector2[] ReadVector2Array(this BinaryReader reader)
	{
		return ReadArray(reader, () => new Vector2(reader.ReadSingle(), reader.ReadSingle()));
	}

	public static int[] ReadIntArray(this BinaryReader reader)
	{
		return ReadArray(reader, reader.ReadInt32);
	}

	public static Color[] ReadColorArray(this BinaryReader reader)
	{
		return ReadArray(reader, reader.ReadColor);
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
