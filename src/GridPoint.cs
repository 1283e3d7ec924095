using System;

// A cell on the pattern grid. A class, so CopyGridPoint can update an existing instance.
[Serializable]
public class GridPoint {
	public int row;
	public int col;

	public GridPoint(int row, int col) {
		this.row = row;
		this.col = col;
	}
}
