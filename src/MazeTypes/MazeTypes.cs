/*
 * Defines the shared maze vocabulary: move directions, wall and object types per cell, a row and
 * column index, a per-cell data holder, and two MazeCell converters between a wall type and a
 * four-entry wall array. The converters are inverses, both ordering walls top, bottom, left,
 * right.
 */
using System;
using System.Collections;

namespace MazeTypes {

	public enum Direction { UP, DOWN, LEFT, RIGHT, UNKNOWN }

	// TYPEn = n - 1 (TYPE1 has no walls): a wall mask, 8 top, 4 bottom, 2 left, 1 right (a set bit is a closed wall).
	public enum CellType { TYPE1, TYPE2, TYPE3, TYPE4, TYPE5, TYPE6, TYPE7, TYPE8, TYPE9, TYPE10, TYPE11, TYPE12, TYPE13, TYPE14, TYPE15 }

	public enum MazeObjectType { SIMPLE, GATE, PREGATE, KEY, FINISH, START, EMPTY, PREGUARD }

	/// <summary>
	/// i is the row, growing downward, and j the column, as the player movement code uses them.
	/// </summary>
	public struct Index {
		public int i;
		public int j;
		
		public Index(int i, int j) {
			this.i = i;
			this.j = j;
		}
		
		public override string ToString() {
			return "i = " + i + " j = " + j;
		}

	}

    public class CellData {
		
		private CellType cellType;
		private MazeObjectType mazeObjectType;

		private Index gateIndex;
		private Index preGateIndex;
		
		public CellData(CellType ctype, MazeObjectType mtype, Index gateIndex, Index preGateIndex) {
			this.cellType = ctype;
			this.mazeObjectType = mtype;

			this.gateIndex = gateIndex;
			this.preGateIndex = preGateIndex;
		}

		/// <summary>
		/// Defaults to an open cell holding no special object, with both indices at (0,0).
		/// </summary>
		public CellData() {
			cellType = CellType.TYPE1;
			mazeObjectType = MazeObjectType.SIMPLE;
			gateIndex = new Index(0,0);
			preGateIndex = new Index(0,0);
		}

		public CellType CellType {
			get { return cellType; }
			set { cellType = value; }
		}
		
		public MazeObjectType MazeObjectType {
			get { return mazeObjectType; }
			set { mazeObjectType = value; }
		}
		
		public Index GateIndex {
			get { return gateIndex; }
			set { gateIndex = value; }
		}
		
		public Index PreGateIndex {
			get { return preGateIndex; }
			set { preGateIndex = value; }
		}
    }

	public static class MazeCell {
		#region method returns bool-array representing cell walls

		public static bool[] CellTypeToArray(CellType type) {
			// BitArray lists bits lowest first; after reversing, entries 4 to 7 hold the bits
			// worth 8, 4, 2 and 1, giving top, bottom, left, right. E.g. TYPE11 (value 10, binary
			// 1010) yields top and left closed.
			BitArray bits = new BitArray(new byte[]{(byte)type});
			bool[] bitArray = new bool[bits.Count];
			bits.CopyTo(bitArray, 0);
			Array.Reverse(bitArray);
			
			return new bool[]{bitArray[4], bitArray[5], bitArray[6], bitArray[7]};
		}

		#endregion

		#region method returns CellType enum value for given walls' array

		/// <summary>
		/// Expects at least four entries in top, bottom, left, right order and adds each closed
		/// side's weight; top and right closed give 9, which is TYPE10.
		/// </summary>
		public static CellType ArrayToCellType(bool[] sides) {
			byte b = 0;
			if(sides[0] == true) b += 8;
			if(sides[1] == true) b += 4;
			if(sides[2] == true) b += 2;
			if(sides[3] == true) b += 1;

			iOSBinding.instance.Log(b.ToString());
			return (CellType)b;
		}

		#endregion
	}

}
