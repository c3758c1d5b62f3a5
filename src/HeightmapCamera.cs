using System;
using UnityEngine;

/// <summary>
/// The mountain's heightmap seen from above by an orthographic camera: grey = height / the far plane
/// height, alpha = the surface normal's y (0 where there is no mountain). Nothing is rendered here, so
/// the map is built from rays cast straight down on the mountain over the camera's square.
/// </summary>
public class HeightmapCamera : MonoBehaviour
{
	const int kSize = 128;
	const string kSaveFile = "hmhdtzqwpmcv.sav";

	public Texture2D image;

	public void LoadMap()
	{
		using(var reader = SaveGame.GetFileReader(kSaveFile))
		{
			if(reader != null)
			{
				image = reader.ReadTexture2D(new Vector2(kSize, kSize));
			}
		}
	}

	public void CaptureMap(Action onDone)
	{
		var cam = GetComponent<Camera>();
		var mountain = World.Mountain;
		var collider = mountain.GetComponent<MeshCollider>();
		// The camera sees the mesh being shown, which the collider may not hold yet.
		collider.sharedMesh = mountain.MountainTop.mesh;

		// Rays run in the mountain's own frame, so the map lines up with its mesh however it is turned.
		Vector3 centre = mountain.transform.InverseTransformPoint(transform.position);
		float half = cam.orthographicSize;
		float top = cam.farClipPlane;

		image = new Texture2D(kSize, kSize);
		for(int x = 0; x < kSize; x++)
		{
			for(int y = 0; y < kSize; y++)
			{
				Vector3 origin = new Vector3(centre.x - half + (x + 0.5f) * 2.0f * half / kSize, top + 1.0f,
					centre.z - half + (y + 0.5f) * 2.0f * half / kSize);
				Ray ray = new Ray(mountain.transform.TransformPoint(origin), -mountain.transform.up);
				RaycastHit hit;
				Color c = Color.clear;
				if(collider.Raycast(ray, out hit, float.MaxValue))
				{
					float grey = mountain.transform.InverseTransformPoint(hit.point).y / top;
					c = new Color(grey, grey, grey, mountain.transform.InverseTransformDirection(hit.normal).y);
				}
				image.SetPixel(x, y, c);
			}
		}
		image.Apply();

		SaveGame.WriteToFile(kSaveFile, writer => writer.WriteTexture2D(image));
		onDone();
	}
}
