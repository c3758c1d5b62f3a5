/*
 * Drives three components frame by frame through PlayerLoop and checks what they produce: the
 * mountain mesh preparation, a planet that travels and pulses, and a rock that scales in while it
 * turns. Each test first calls PlayerLoop.Reset so that no objects from an earlier test remain,
 * then builds its own objects and advances simulated frames.
 */
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using Xunit;

public class EngineTests
{
	[Fact]
	public void MountainMeshPrepTessellatesTwice()
	{
		PlayerLoop.Reset();
		// Two triangles sharing an edge: 4 vertices and 5 edges.
		Vector2[] uv = { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
		Mesh template = new Mesh();
		template.vertices = new[] { new Vector3(-10, 0, -10), new Vector3(10, 0, -10), new Vector3(-10, 5, 10), new Vector3(10, 5, 10) };
		template.triangles = new[] { 0, 2, 1, 1, 2, 3 };
		template.uv = uv;
		template.uv2 = uv;
		template.RecalculateNormals();
		AnimationCurve curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));

		// The loop polls complete every 10 ms for at most 10 s of wall time, so a preparation that
		// never finishes fails the assertion below instead of hanging the run.
		MountainMeshPrep.Begin(template, curve, curve);
		Stopwatch clock = Stopwatch.StartNew();
		while (!MountainMeshPrep.complete && clock.ElapsedMilliseconds < 10000)
		{
			Thread.Sleep(10);
		}

		Assert.True(MountainMeshPrep.complete);
		// 2 -> 8 -> 32 triangles; 4 + 5 edges = 9 vertices, then 9 + 16 edges = 25 (a 5x5 grid).
		Assert.Equal(32 * 3, MountainMeshPrep.triangles.Length);
		Assert.Equal(25, MountainMeshPrep.vertices.Length);
		Assert.Equal(25, MountainMeshPrep.uv2.Length);
		// The base lies at height 0, the template's lowest: it keeps a height.
		Assert.DoesNotContain(MountainMeshPrep.vertices, (v) => float.IsNaN(v.y));
		// Taken, as the mountain takes it, so the next scene prepares its own.
		MountainMeshPrep.vertices = null;
	}

	[Fact]
	public void DeathPlanetTravelsFacingAwayAndPulses()
	{
		PlayerLoop.Reset();
		GameObject sun = new GameObject("Sun");
		GameObject mesh = new GameObject("Mesh");
		mesh.AddComponent<MeshRenderer>();
		mesh.transform.SetParent(sun.transform, false);
		DeathPlanet planet = sun.AddComponent<DeathPlanet>();
		planet.RateOfTravel = 10f;
		planet.target = new Vector3(0, 0, 100);

		float minScale = float.MaxValue, maxScale = 0f;
		for (int i = 0; i < 10; i++)
		{
			// Ten frames of 0.1 s at a RateOfTravel of 10 carry the planet 10 units along z toward
			// the target at z 100. The child mesh's y scale is sampled each frame to catch the low
			// and high points of the pulse.
			PlayerLoop.RunFrame(0.1f);
			minScale = Mathf.Min(minScale, mesh.transform.localScale.y);
			maxScale = Mathf.Max(maxScale, mesh.transform.localScale.y);
		}

		Assert.Equal(10f, sun.transform.position.z, 3);
		// A forward almost equal to Vector3.back means the planet faces away from the target it
		// moves toward. A dot above 0.999 allows about 2.5 degrees of error.
		Assert.True(Vector3.Dot(sun.transform.forward, Vector3.back) > 0.999f);
		Assert.True(minScale >= 1f && maxScale > 1.2f && maxScale <= 2f);
	}

	[Fact]
	public void FloatRockScalesInAndSpins()
	{
		PlayerLoop.Reset();
		GameObject root = new GameObject("FloatRock");
		GameObject model = new GameObject("Model");
		model.AddComponent<MeshRenderer>();
		model.transform.SetParent(root.transform, false);
		model.transform.localScale = Vector3.one * 2f;
		root.AddComponent<FloatRock>();
		Quaternion start = model.transform.localRotation;

		// The first frame's scale is read while the scale-in is still under way. After 12 more
		// frames, 1.3 s in all, the model must be back at the scale of 2 it was given.
		PlayerLoop.RunFrame(0.1f);
		float early = model.transform.localScale.x;
		for (int i = 0; i < 12; i++)
		{
			PlayerLoop.RunFrame(0.1f);
		}

		Assert.True(early > 0f && early < 2f);
		Assert.Equal(Vector3.one * 2f, model.transform.localScale);
		// More than 5 degrees of turn.
		Assert.True(Mathf.Abs(Quaternion.Dot(start, model.transform.localRotation)) < 0.999f);
	}
}
