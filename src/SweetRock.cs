/*
 * Writes a rock to a save stream and rebuilds it from one. Grid rocks also carry the model index,
 * colour variation and grid cell given by Init. Other rocks carry only their object name.
 * Deserialize recreates both kinds through FloraManager and then reapplies the saved transform.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// A rock: either a grid rock on the mountain (made with Init) or a sub-ocean or float rock made from
/// a "Rocks/" prefab, which keeps no info.
/// </summary>
public class SweetRock : MonoBehaviour
{
	SweetRockInfo m_info;
	int m_modelIndex;
	float m_hue, m_sat, m_val;

	public Vector2 gridLocation { get; set; }

	public bool onTopOfMountain { get { return m_info != null; } }

	public Vector3 scale
	{
		get { return transform.localScale; }
		set { transform.localScale = value; }
	}

	public void Init(SweetRockInfo info, int modelIndex, float hue, float sat, float val)
	{
		m_info = info;
		m_modelIndex = modelIndex;
		m_hue = hue;
		m_sat = sat;
		m_val = val;
		Instantiate(info.Models[modelIndex], transform);
		MaterialProperties.SetColorVariation(this, hue, sat, val);
	}

	public static void Serialize(BinaryWriter writer, SweetRock r)
	{
		writer.Write(r.onTopOfMountain);
		// This is the info's name for a grid rock and the object's name otherwise, and Deserialize
		// passes it to CreateRock either way.
		writer.Write(r.onTopOfMountain ? r.m_info.name : r.name);
		writer.Write(r.transform.localPosition);
		writer.Write(r.transform.localEulerAngles);
		writer.Write(r.scale);

		if(r.onTopOfMountain)
		{
			writer.Write(r.m_modelIndex);
			writer.Write(r.m_hue);
			writer.Write(r.m_sat);
			writer.Write(r.m_val);
			writer.Write(r.gridLocation.x);
			writer.Write(r.gridLocation.y);
		}
	}

	public static SweetRock Deserialize(BinaryReader reader, uint saveVersion)
	{
		bool onTop = reader.ReadBoolean();
		string name = reader.ReadString();
		Vector3 localPosition = reader.ReadVector3();
		Quaternion localRotation = Quaternion.Euler(reader.ReadVector3());
		Vector3 scale = reader.ReadVector3();

		SweetRock rock;
		if(onTop)
		{
			// The arguments are evaluated left to right, so the reads follow the order Serialize
			// wrote: the model index, then hue, sat and val.
			rock = FloraManager.instance.CreateRock(name, reader.ReadInt32(), localPosition, localRotation, reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
			// The grid cell is read even when CreateRock returns null, which keeps the stream
			// aligned for the next record.
			Vector2 grid = new Vector2(reader.ReadSingle(), reader.ReadSingle());
			if(rock)
			{
				rock.gridLocation = grid;
			}
		}
		else
		{
			rock = FloraManager.instance.CreateRock(name);
		}

		if(rock)
		{
			rock.transform.localPosition = localPosition;
			rock.transform.localRotation = localRotation;
			rock.scale = scale;
		}

		return rock;
	}
}
