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

		TerrainData data = Terrain.activeTerrain.terrainData;
		float[,] heights = data.GetHeights(0, 0, data.heightmapWidth, data.heightmapHeight);
		float min = 1f, max = 0f;
		foreach (float h in heights)
		{
			min = Mathf.Min(min, h);
			max = Mathf.Max(max, h);
		}
		Assert.True(max - min > 0.1f);

		float[,,] splat = data.GetAlphamaps(0, 0, data.alphamapWidth, data.alphamapHeight);
		Assert.Equal(4, splat.GetLength(2));
		for (int y = 0; y < splat.GetLength(0); y++)
		{
			for (int x = 0; x < splat.GetLength(1); x++)
			{
				float sum = 0f;
				for (int t = 0; t < 4; t++)
				{
					sum += splat[y, x, t];
				}
				Assert.Equal(1f, sum, 3);
			}
		}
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
