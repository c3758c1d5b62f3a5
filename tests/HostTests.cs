/*
 * Builds whole scenes through Start and checks what they show after the first frame: the terrain
 * scene's heights, paint layers and turning world, and the menu background's vertex stream. Start
 * points GAME_DATA_DIR at a fresh temporary directory and resets the loop. It seeds Random with 3
 * so the scene's random choices repeat from run to run, builds the scene, then advances one 1/30 s
 * frame.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HostTests
{
	static void Start(Action build)
	{
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", Directory.CreateTempSubdirectory().FullName);
		PlayerLoop.Reset();
		UnityEngine.Random.InitState(3);
		build();
		Program.Advance(1f / 30f);
	}

	[Fact]
	public void TerrainSceneShapesAndPaintsTheTerrain()
	{
		Start(Scene.BuildTerrain);
		Program.Advance(1f);

		// MountainGenerator's peak from MountainBase, flattened to 0 at the corners by FlattenEdges.
		TerrainData data = Terrain.activeTerrain.terrainData;
		int last = data.heightmapWidth - 1;
		float[,] heights = data.GetHeights(0, 0, last + 1, last + 1);
		// Heightmap samples lie between 0 and 1, so a sum of 0 means all four corners are at
		// height 0.
		Assert.Equal(0f, heights[0, 0] + heights[0, last] + heights[last, 0] + heights[last, last]);
		Assert.True(heights[last / 2, last / 2] > 0.5f);
		Assert.Equal(4, data.GetAlphamaps(0, 0, 1, 1).GetLength(2));
		// WorldRotationBasic spins the world 2 degrees a second, either way.
		Transform world = UnityEngine.Object.FindObjectOfType<WorldRotationBasic>().transform;
		// The world's forward, turned into world space, must have moved off the z axis by more
		// than 0.02 in x, about 1.15 degrees, in whichever direction it spun.
		Assert.True(Mathf.Abs(world.TransformDirection(Vector3.forward).x) > 0.02f);
	}

	[Fact]
	public void MenuBackgroundStreamsItsMeshTinted()
	{
		Start(Scene.Build);

		MeshGraphic graphic = UnityEngine.Object.FindObjectOfType<MeshGraphic>();
		Mesh mesh = (Mesh)Scene.Field(graphic, "mesh").GetValue(graphic);
		float scale = (float)Scene.Field(graphic, "meshScale").GetValue(graphic);
		Vector3[] vertices = mesh.vertices;
		VertexHelper stream = graphic.vertexHelper;
		// The stream must hold one vertex per mesh vertex and one index per triangle index, so the
		// mesh is copied whole with nothing added or merged.
		Assert.Equal(vertices.Length, stream.currentVertCount);
		Assert.Equal(mesh.triangles.Length, stream.currentIndexCount);
		Color32 tint = graphic.color;
		var vertex = new UIVertex();
		for (int i = 0; i < vertices.Length; i++)
		{
			stream.PopulateUIVertex(ref vertex, i);
			Assert.Equal(vertices[i] * scale, vertex.position);
			Assert.Equal(tint, vertex.color);
		}
	}
}
