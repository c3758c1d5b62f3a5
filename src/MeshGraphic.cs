/*
 * Lets a UI Canvas draw submesh 0 of a mesh, rotated and scaled, with vertex colors tinted by the
 * Graphic's color. A private copy of the material holds shader floats for this instance only.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


[ExecuteInEditMode]
public class MeshGraphic : Graphic {
	[SerializeField] private Mesh mesh = null;

	private Material renderMaterial;
	public override Material materialForRendering { get { return renderMaterial ? renderMaterial : material; } }

	[SerializeField] private Vector3 meshRotation = Vector3.zero;

	[SerializeField] private float meshScale = 1f;

	private List<UIVertex> vertexStream = new List<UIVertex>();
	private List<int> indexStream = new List<int>();
	private List<Color> meshColors = new List<Color>();

	/// <summary>
	/// The first call clones the material, so later changes do not affect other graphics. Later
	/// calls reuse that copy, and calls with no material do nothing.
	/// </summary>
	public void SetMaterialFloat(int id, float value) {
		if (material != null) {
			if (renderMaterial == null) {
				renderMaterial = Instantiate(material);
				SetMaterialDirty();
			}
			renderMaterial.SetFloat(id, value);
		}
	}

	protected override void OnDestroy() {
		if (renderMaterial != null) {
			Destroy(renderMaterial);
		}
		base.OnDestroy();
	}

	private void BuildStream() {
		if (mesh == null) {
			vertexStream.Clear();
			indexStream.Clear();
			meshColors.Clear();
			return;
		}

		// Positions are rebuilt only when the vertex or index count changes. A different mesh with
		// equal counts, or a new rotation or scale, keeps the cached vertices.
		if (vertexStream.Count != mesh.vertexCount || indexStream.Count != mesh.GetIndexCount(0)) {

			vertexStream.Clear();

			var vertices = mesh.vertices;
			var uvs = mesh.uv;
			var rotation = Quaternion.Euler(meshRotation);

			for (var i = 0; i < vertices.Length; i++) {
				var vertex = UIVertex.simpleVert;
				vertex.position = rotation * vertices[i] * meshScale;
				if (uvs.Length > i) {
					vertex.uv0 = uvs[i];
				}
				vertexStream.Add(vertex);
			}

			mesh.GetTriangles(indexStream, 0);
			mesh.GetColors(meshColors);
		}

		var hasMeshColors = meshColors.Count > 0;

		// Colors are reapplied on every build, so a change of color needs no rebuild of the
		// geometry.
		for (int i = 0; i < vertexStream.Count; i++) {
			var vertex = vertexStream[i];
			if (hasMeshColors) {
				vertex.color = meshColors[i] * color;
			} else {
				vertex.color = color;
			}

			vertexStream[i] = vertex;
		}
	}

	protected override void OnPopulateMesh(VertexHelper vbo) {
		BuildStream();
		vbo.Clear();
		vbo.AddUIVertexStream(vertexStream, indexStream);
	}
}
