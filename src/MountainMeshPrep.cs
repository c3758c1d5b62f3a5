/*
 * Copies a template mesh's arrays into static fields, then on a worker thread displaces vertices
 * along their normals with noise, splits each triangle into four, displaces heights with noise,
 * and splits again. Callers read the arrays once complete turns true. Each noise pass maps x and z
 * across the bounds left by the previous step onto a 512 by 512 grid and writes fresh bounds. Both
 * passes measure height against the template's bounds.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public static class MountainMeshPrep {
	public static Vector3[] vertices;
	public static int[] triangles;
	public static Vector3[] normals;
	public static Vector2[] uv;
	public static Vector2[] uv2;
	public static Bounds bounds;
	/// <summary>
	/// Volatile so the worker's write is seen by the thread that polls it.
	/// </summary>
	public static volatile bool complete = false;

	/// <summary>
	/// The template's bounds, kept because bounds is replaced after each noise pass.
	/// </summary>
	private static Bounds originalBounds;

	
	private static AnimationCurve PerlinBlendFirst;
	private static AnimationCurve PerlinBlendNormals;
	private static System.Random random;
	/// <summary>
	/// Never set in this class, so it stays false and both passes call getPerlin per vertex instead
	/// of filling the grid.
	/// </summary>
	private static bool useTerrainPerlin;

	public static void Begin(Mesh template, AnimationCurve perlinBlendFirst, AnimationCurve perlinBlendNormals) {
		// Cleared before the worker starts, so a poll never sees the previous run's flag.
		complete = false;

		vertices = template.vertices;
		triangles = template.triangles;
		normals = template.normals;
		uv = template.uv;
		uv2 = template.uv2;
		bounds = template.bounds;
		originalBounds = template.bounds;

		PerlinBlendFirst = perlinBlendFirst;
		PerlinBlendNormals = perlinBlendNormals;
		random = new System.Random();

		Thread thread = new Thread(Run);
		thread.Start();
	}

	static void Run() {
		try {
			// Must run before the first tessellate4: normals is never rebuilt and only matches the
			// template's vertex count, so the later pass changes y alone.
			applyPerlinNormals(4, 5, 0.3f, PerlinBlendNormals);
			tessellate4();

			applyPerlin(4, 8, 0.5f, PerlinBlendFirst);
			tessellate4();
		} catch (Exception err) {
			// The error is only logged; complete is still set below.
			Debug.LogError("MountainMeshPrep failed: " + err.Message);
		}

		complete = true;
	}

	static void applyPerlinNormals(int perlinOctaves, int perlinFrequency, float perlinAmplitude, AnimationCurve perlinBlend) {
		Debug.Log("applyPerlinNormals begin...");

		Vector2 FINAL_IMAGE_SIZE = new Vector2(512, 512);
		float[,] finalImage = new float[(int)FINAL_IMAGE_SIZE.x, (int)FINAL_IMAGE_SIZE.y];

		if (useTerrainPerlin) {
			Debug.Log("Generating perlin for perlin normals...");
			finalImage = CoolStuff.generatePerlin(finalImage, FINAL_IMAGE_SIZE, perlinOctaves, perlinFrequency, perlinAmplitude, TerrainToolkit.dummyGeneratorProgress);
			Debug.Log("Finished generating perlin for perlin normals...");
		}

		float slopeMultiplier = 0.6f;

		// A random offset makes each run sample a different area of the noise.
		int offsetPerlin = random.Next(-100000, 100000);
		// Starts as a unit box at the origin, so the new bounds always contain that box as well as
		// every moved vertex.
		Bounds newBounds = new Bounds(Vector3.zero, Vector3.one);
		for (int i = 0; i < vertices.Length; i++) {
			Vector3 v = vertices[i];
			int perlinX = (int)CoolStuff.Map(v.x, bounds.min.x, bounds.max.x, 0, FINAL_IMAGE_SIZE.x - 1);
			int perlinY = (int)CoolStuff.Map(v.z, bounds.min.z, bounds.max.z, 0, FINAL_IMAGE_SIZE.y - 1);
			float perlin = useTerrainPerlin ?
				finalImage[perlinX, perlinY] :
				slopeMultiplier * CoolStuff.getPerlin(perlinX + offsetPerlin, perlinY + offsetPerlin, perlinOctaves, perlinFrequency, perlinAmplitude);

			// Noise 0 gives -50 and 1 gives 150, so 0.25 gives 0 and 0.5 pushes the vertex 50
			// units out along its normal.
			float modifyScaleUp = CoolStuff.Map(perlin, 0, 1, -50, 150);
			// Heights above zero divide by the template's max y, those below by its min y; with
			// max y 200, y 50 gives 0.25.
			float normalized = (v.y >= 0) ?
				CoolStuff.Map(v.y, 0, originalBounds.max.y, 0, 1) :
				CoolStuff.Map(v.y, 0, originalBounds.min.y, 0, 1);

			var perlinValue = perlinBlend.Evaluate(normalized);

			Vector3 modifiedPerlin = normals[i] * modifyScaleUp * perlinValue;
			vertices[i] = v + modifiedPerlin;
			newBounds.Encapsulate(vertices[i]);
		}
		bounds = newBounds;

		Debug.Log("applyPerlinNormals end");
	}

	static void applyPerlin(int perlinOctaves, int perlinFrequency, float perlinAmplitude, AnimationCurve perlinCurve) {
		Debug.Log("applyPerlin begin...");

		Bounds newBounds = new Bounds(Vector3.zero, Vector3.one);
		
		Vector2 FINAL_IMAGE_SIZE = new Vector2(512, 512);
		float[,] finalImage = new float[(int)FINAL_IMAGE_SIZE.x, (int)FINAL_IMAGE_SIZE.y];

		if (useTerrainPerlin) {
			Debug.Log("Generating perlin for applyPerlin...");
			finalImage = CoolStuff.generatePerlin(finalImage, FINAL_IMAGE_SIZE, perlinOctaves, perlinFrequency, perlinAmplitude, TerrainToolkit.dummyGeneratorProgress);
			Debug.Log("Finished generating perlin");
		}

		float slopeMultiplier = 0.6f;

		int offsetPerlin = random.Next(-100000, 100000);
		for (int i = 0; i < vertices.Length; i++) {
			Vector3 v = vertices[i];
			int perlinX = (int)CoolStuff.Map(v.x, bounds.min.x, bounds.max.x, 0, FINAL_IMAGE_SIZE.x - 1);
			int perlinY = (int)CoolStuff.Map(v.z, bounds.min.z, bounds.max.z, 0, FINAL_IMAGE_SIZE.y - 1);
			float perlin = useTerrainPerlin ?
				finalImage[perlinX, perlinY] :
				slopeMultiplier * CoolStuff.getPerlin(perlinX + offsetPerlin, perlinY + offsetPerlin, perlinOctaves, perlinFrequency, perlinAmplitude);

			float modifyScaleUp = v.y;
			float modifiedPerlin = (v.y > 0) ?
				perlin * originalBounds.max.y :
				perlin * originalBounds.min.y;

			float normalized = (v.y >= 0) ?
				CoolStuff.Map(v.y, 0, originalBounds.max.y, 0, 1) :
				CoolStuff.Map(v.y, 0, originalBounds.min.y, 0, 1);
			// The curve sets how far noise replaces the current height at this normalized height.
			float perlinValue = perlinCurve.Evaluate(normalized);

			// Blends noise height with current height; noise 0.3, max y 100, y 40 and weight 0.5
			// give 30 × 0.5 + 40 × 0.5 = 35.
			vertices[i].y = modifiedPerlin * perlinValue + modifyScaleUp * (1 - perlinValue);

			newBounds.Encapsulate(vertices[i]);
		}

		bounds = newBounds;
	}

	/// <summary>
	/// An undirected edge; vm holds its midpoint vertex index, with 0 meaning none yet, since new
	/// vertices start at the old vertex count.
	/// </summary>
	private class Edge {
		public int v1, v2;
		public int vm;
		public Edge(int _v1, int _v2) {
			v1 = _v1;
			v2 = _v2;
		}
		public bool sameAs(int _v1, int _v2) {
			return (v1 == _v1 && v2 == _v2) || (v1 == _v2 && v2 == _v1);
		}
	}

	/// <summary>
	/// Linear scan, so building edges and tessellating grow with the square of the edge count.
	/// </summary>
	private static Edge findEdge(List<Edge> edges, int v1, int v2) {
		for (int i = 0; i < edges.Count; i++) {
			if (edges[i].sameAs(v1, v2))
				return edges[i];
		}
		return null;
	}

	/// <summary>
	/// Each edge is kept once whatever direction a triangle walks it.
	/// </summary>
	private static List<Edge> buildEdges(int[] tris) {
		List<Edge> edges = new List<Edge>();
		for (int t = 0; t < tris.Length; t += 3) {
			int v0 = tris[t + 0];
			int v1 = tris[t + 1];
			int v2 = tris[t + 2];

			if (findEdge(edges, v0, v1) == null)
				edges.Add(new Edge(v0, v1));
			if (findEdge(edges, v1, v2) == null)
				edges.Add(new Edge(v1, v2));
			if (findEdge(edges, v2, v0) == null)
				edges.Add(new Edge(v2, v0));
		}
		return edges;
	}

	/// <summary>
	/// Splits each triangle into three corner triangles and a centre one; a shared edge gets one
	/// midpoint, so neighbouring triangles stay joined. One triangle with 3 vertices becomes 6
	/// vertices and 12 indices.
	/// </summary>
	static void tessellate4() {
		Debug.Log("tessellate4...");

		List<Edge> edges = buildEdges(triangles);
		int numEdges = edges.Count;
		Debug.Log("Tris: " + (triangles.Length / 3) + ", Edges: " + numEdges);

		int[] newTris = new int[triangles.Length * 4];
		// One new vertex per unique edge, after the original ones.
		Vector3[] newVerts = new Vector3[vertices.Length + numEdges];
		Vector2[] newUVs = new Vector2[newVerts.Length];
		Vector2[] newUV2s = new Vector2[newVerts.Length];

		int vIndex = vertices.Length;
		int tIndex = 0;

		for (int t = 0; t < triangles.Length; t += 3) {
			int vi0 = triangles[t + 0];
			int vi1 = triangles[t + 1];
			int vi2 = triangles[t + 2];

			Edge e01 = findEdge(edges, vi0, vi1);
			Edge e12 = findEdge(edges, vi1, vi2);
			Edge e20 = findEdge(edges, vi2, vi0);

			// Original vertices keep their indices and are copied as each triangle using them is
			// visited.
			newVerts[vi0] = vertices[vi0];
			newVerts[vi1] = vertices[vi1];
			newVerts[vi2] = vertices[vi2];
			newUVs[vi0] = uv[vi0];
			newUVs[vi1] = uv[vi1];
			newUVs[vi2] = uv[vi2];
			newUV2s[vi0] = uv2[vi0];
			newUV2s[vi1] = uv2[vi1];
			newUV2s[vi2] = uv2[vi2];

			// The first triangle to reach an edge creates its midpoint, averaging position and
			// both UV sets.
			if (e01.vm == 0) {
				e01.vm = vIndex++;
				newVerts[e01.vm] = (vertices[vi0] + vertices[vi1]) / 2;
				newUVs[e01.vm] = (uv[vi0] + uv[vi1]) / 2;
				newUV2s[e01.vm] = (uv2[vi0] + uv2[vi1]) / 2;
			}

			if (e12.vm == 0) {
				e12.vm = vIndex++;
				newVerts[e12.vm] = (vertices[vi1] + vertices[vi2]) / 2;
				newUVs[e12.vm] = (uv[vi1] + uv[vi2]) / 2;
				newUV2s[e12.vm] = (uv2[vi1] + uv2[vi2]) / 2;
			}

			if (e20.vm == 0) {
				e20.vm = vIndex++;
				newVerts[e20.vm] = (vertices[vi2] + vertices[vi0]) / 2;
				newUVs[e20.vm] = (uv[vi2] + uv[vi0]) / 2;
				newUV2s[e20.vm] = (uv2[vi2] + uv2[vi0]) / 2;
			}

			// Corner triangles list points in the order vi0, vi1, vi2, so they keep the original
			// winding.
			newTris[tIndex++] = vi0;
			newTris[tIndex++] = e01.vm;
			newTris[tIndex++] = e20.vm;

			newTris[tIndex++] = e01.vm;
			newTris[tIndex++] = vi1;
			newTris[tIndex++] = e12.vm;

			newTris[tIndex++] = e12.vm;
			newTris[tIndex++] = vi2;
			newTris[tIndex++] = e20.vm;

			newTris[tIndex++] = e01.vm;
			newTris[tIndex++] = e12.vm;
			newTris[tIndex++] = e20.vm;
		}

		vertices = newVerts;
		uv = newUVs;
		uv2 = newUV2s;
		triangles = newTris;

		Debug.Log("tessellate4 complete");
	}
}
