/*
 * Builds a mountain terrain once at Start. Heights are sampled from the MountainBase grayscale
 * image, then roughened and eroded by the TerrainToolkit on the same object. The result is masked
 * by the FlattenEdges image and painted with four textures.
 */
using UnityEngine;

public class MountainGenerator : MonoBehaviour 
{
	public Texture2D MountainBase;
	public Texture2D FlattenEdges;
	
	public Texture2D cliffTexture;
	public Texture2D sandTexture;
	public Texture2D grassTexture;
	public Texture2D rockTexture;
	
	void Start () 
	{
		generateMountain();
	}
	
	void Update () 
	{
		
	}
	
	void generateMountain()
	{
		TerrainData terrainData = Terrain.activeTerrain.terrainData;
		float [,] heights = terrainData.GetHeights(0,0,terrainData.heightmapWidth, terrainData.heightmapHeight);
		
		for(int x = 0; x < terrainData.heightmapWidth; x++)
		{
			for(int y = 0; y < terrainData.heightmapHeight; y++)
			{
				// Ratios run from 0 up to just under 1, so x = 512 of 513 gives about 0.998, and
				// the image is stretched over the heightmap.
				float xRatio = (float)x / terrainData.heightmapWidth; 
				float yRatio = (float)y / terrainData.heightmapHeight;				
				
				heights[x,y] = MountainBase.GetPixelBilinear(xRatio, yRatio).grayscale;				
			}
		}
		
		terrainData.SetHeights(0,0,heights);
		
		TerrainToolkit toolkit = gameObject.GetComponent<TerrainToolkit>();
		
		toolkit.PerlinGenerator(10, 0.8f, 8, 0.2f);
		toolkit.FastThermalErosion(25, 7.5f, 0.8f);		
		
		// Read again so the edge mask multiplies the heights left by the two toolkit passes rather
		// than the base image.
		heights = terrainData.GetHeights(0,0,terrainData.heightmapWidth, terrainData.heightmapHeight);
		
		for(int x = 0; x < terrainData.heightmapWidth; x++)
		{
			for(int y = 0; y < terrainData.heightmapHeight; y++)
			{
				float xRatio = (float)x / terrainData.heightmapWidth; 
				float yRatio = (float)y / terrainData.heightmapHeight;				
				
				float edgeColour = FlattenEdges.GetPixelBilinear(xRatio, yRatio).grayscale;	
				
				// Black in the mask drops the height to zero and white keeps it, flattening the
				// terrain's borders.
				heights[x,y] *= edgeColour;
			}
		}
		
		terrainData.SetHeights(0,0,heights);
		
		float[] cutoffs = new float[2];
		float[] blends = new float[4];
		Texture2D[] textures = new Texture2D[4];
		
		cutoffs[0] = 30;
		cutoffs[1] = 70;
		
		blends[0] = 0.01f;
		blends[1] = 0.04f;
		// The random ranges do not overlap, so blends[3] always exceeds blends[2], while the
		// texture bands shift on each run.
		blends[2] = Random.Range(0.3f, 0.5f);
		blends[3] = Random.Range(0.51f, 0.7f);
		
		textures[0] = cliffTexture;
		textures[1] = sandTexture;
		textures[2] = grassTexture;
		textures[3] = rockTexture;		
		
		toolkit.TextureTerrain(cutoffs, blends, textures);
	}
}
