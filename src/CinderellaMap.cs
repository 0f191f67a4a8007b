/*
 * Precomputes world-space centres for a grid of square cells centred on the origin, with row 0 at
 * the top, and converts a point back to the row and column of the cell holding it.
 */
using UnityEngine;

public class CinderellaMap
{
	private int mapWidth;
	private int mapHeight;
	private float cellSize;
	private Vector3[,] positions;
	
	public CinderellaMap(int width, int height, float cellSize)
	{
		mapWidth = width;
		mapHeight = height;
		this.cellSize = cellSize;
		
		positions = new Vector3[mapHeight, mapWidth];
		
		float x, y;
		
		for (int i = 1; i <= mapHeight; i++) {
			for(int j = 1; j <= mapWidth; j ++)
			{
				// For width 4, height 2, size 1, cell (0,0) gets x = 1 - 0.5 - 2 = -1.5 and y = 2
				// - 1 + 0.5 - 1 = 0.5.
				x = j * this.cellSize - this.cellSize / 2 - mapWidth * this.cellSize / 2;
				y = mapHeight * this.cellSize - i * this.cellSize + this.cellSize / 2 - mapHeight * this.cellSize / 2;
				
				positions [i-1, j-1] = new Vector3 (x, y, 0);
			}
		}
	}
	
	public float CellSize
	{
		get { return cellSize;}
	}
	
	public Vector3[,] Positions
	{
		get { return positions;}
	}
	
	public Vector3 GetPosition(int row, int column, float z)
	{
		return positions [row, column] + new Vector3 (0, 0, z);
	}
	
	public int Width
	{
		get { return mapWidth;}
	}
	
	public int Height
	{
		get { return mapHeight;}
	}
	
	public int MatrixIndexToOrderPosition(int i, int j)
	{
		// Row-major order: with width 4, row 1 and column 2 give 6.
		return i * mapWidth + j;
	}
	
	public MazeTypes.Index PositionToMatrix(float x, float y)
	{
		int i = (int)Mathf.Round (mapHeight / 2f + 0.5f - y / cellSize - 1);
		int j = (int)Mathf.Round (x / cellSize + mapWidth / 2f + 0.5f - 1);
		
		// Points outside the grid clamp to the nearest edge row or column instead of failing.
		if (j >= mapWidth) {
			j = mapWidth - 1;	
		}
		
		if (i >= mapHeight) {
			i = mapHeight - 1;	
		}
		
		if (j < 0) {
			j = 0;
		}
		
		if (i < 0) {
			i = 0;	
		}
		
		return new MazeTypes.Index (i, j);
	}
}
