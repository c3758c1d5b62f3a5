using System.IO;
using UnityEngine;

/// <summary>
/// A tree or plant on the mountain. It ages by dt / lifeSpan, grows along FloraManager's grow clip and,
/// past its life, above the snow line in winter or after Die, shrinks out; Tick then returns true.
/// </summary>
public class SweetFlora : MonoBehaviour
{
	const float kShrinkSeconds = 2.0f;

	public SweetFloraInfo Info { get; private set; }
	public int gridX, gridZ;
	public bool isAlive { get; private set; }
	public float lifeSpan, hueVariation, valueVariation, saturationVariation;

	/// <summary>
	/// Below 0 it has not sprouted yet. Past 1 it dies.
	/// </summary>
	float m_age;
	int m_modelIndex;
	Transform m_model;
	float m_growVariation;
	float m_twist;
	float m_shrink = 1.0f;
	bool m_dying;
	float m_shownGrowth;

	public float growthProgress { get { return Mathf.Clamp01(m_age); } }

	public Vector3 position { get { return transform.position; } }

	public void Init(SweetFloraInfo info, int modelIndex)
	{
		Info = info;
		m_modelIndex = modelIndex;
		m_model = Instantiate(info.Models[modelIndex], transform).transform;
	}

	public void Setup(int gridX, int gridZ, float lifeSpan, float age, float hueVar, float valueVar, float satVar)
	{
		this.gridX = gridX;
		this.gridZ = gridZ;
		this.lifeSpan = lifeSpan;
		m_age = age;
		hueVariation = hueVar;
		valueVariation = valueVar;
		saturationVariation = satVar;
		MaterialProperties.SetColorVariation(m_model, hueVar, satVar, valueVar);

		var flora = FloraManager.instance;
		m_growVariation = flora.ChooseGrowVariation();
		m_twist = flora.ChooseGrowTwist();
		m_model.localPosition = new Vector3(flora.ChooseTreeVariation(), 0.0f, flora.ChooseTreeVariation());

		isAlive = true;
		UpdateShape();
	}

	public void Die()
	{
		m_dying = true;
	}

	/// <summary>
	/// Returns true once it is fully gone and should be destroyed.
	/// </summary>
	public bool Tick(float dt, float ct, bool raining, bool growing, float snowline)
	{
		m_age += dt / lifeSpan;

		if(m_age >= 1.0f || (!growing && position.y > snowline))
		{
			m_dying = true;
		}

		if(m_dying)
		{
			m_shrink -= dt / kShrinkSeconds;
		}

		// The shape is sampled again only once growth has moved on a step, or while it shrinks.
		if(m_dying || growthProgress - m_shownGrowth >= 0.01f)
		{
			UpdateShape();
		}
		return m_shrink <= 0.0f;
	}

	void UpdateShape()
	{
		var flora = FloraManager.instance;
		m_shownGrowth = growthProgress;
		transform.localScale = flora.GetGrowScale(growthProgress) * m_growVariation * Mathf.Max(m_shrink, 0.0f);
		m_model.localRotation = Quaternion.AngleAxis(m_twist * flora.GetGrowTwist(growthProgress), Vector3.up);
	}

	public static void Serialize(BinaryWriter writer, SweetFlora f)
	{
		writer.Write((int)f.Info.Type);
		writer.Write(f.Info.name);
		writer.Write(f.m_modelIndex);
		writer.Write(f.transform.localPosition);
		writer.Write(f.transform.localEulerAngles);
		writer.Write(f.gridX);
		writer.Write(f.gridZ);
		writer.Write(f.lifeSpan);
		writer.Write(f.m_age);
		writer.Write(f.hueVariation);
		writer.Write(f.valueVariation);
		writer.Write(f.saturationVariation);
	}

	public static SweetFlora Deserialize(BinaryReader reader, uint saveVersion)
	{
		var flora = FloraManager.instance.CreateFlora((SweetFloraType)reader.ReadInt32(), reader.ReadString(), reader.ReadInt32());
		Vector3 localPosition = reader.ReadVector3();
		Vector3 localEuler = reader.ReadVector3();
		int gx = reader.ReadInt32();
		int gz = reader.ReadInt32();
		float life = reader.ReadSingle();
		float age = reader.ReadSingle();
		float hue = reader.ReadSingle();
		float val = reader.ReadSingle();
		float sat = reader.ReadSingle();

		if(flora)
		{
			flora.transform.localPosition = localPosition;
			flora.transform.localEulerAngles = localEuler;
			flora.Setup(gx, gz, life, age, hue, val, sat);
		}

		return flora;
	}
}
