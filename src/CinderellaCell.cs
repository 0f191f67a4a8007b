/*
 * Keeps one maze cell's four side flags, its grid index, gate indexes, cell type and object type.
 * The constructor derives the flags from the cell type and stores a second copy, so Close can set
 * every side and Open can later put back the type's original pattern.
 */
using UnityEngine;

public class CinderellaCell
{
	private bool isVisited;
	private CinderellaCell parent;
	private MazeTypes.Index index;
	private MazeTypes.Index gateIndex;
	private MazeTypes.Index preGateIndex;
	private MazeTypes.CellType cellType;
	private MazeTypes.MazeObjectType mzObjectType;

	/// <summary>
	/// Index order is top 0, bottom 1, left 2, right 3, as the side properties map them.
	/// </summary>
	private bool[] sides = new bool[4];
	/// <summary>
	/// Baseline read by Open; only the constructors write it, so setting CellType later changes
	/// neither array.
	/// </summary>
	private bool[] initialSides = new bool[4];
	
	public CinderellaCell(MazeTypes.CellType type, MazeTypes.MazeObjectType mzType, MazeTypes.Index mIndex, 
	                      MazeTypes.Index gateIndex, MazeTypes.Index preGateIndex)
	{
		bool[] tempSides = MazeTypes.MazeCell.CellTypeToArray (type);
		
		// Elements are copied one by one into this cell's own arrays, so editing sides never
		// alters initialSides.
		sides [0] = tempSides [0];
		sides [1] = tempSides [1];
		sides [2] = tempSides [2];
		sides [3] = tempSides [3];

		initialSides [0] = tempSides [0];
		initialSides [1] = tempSides [1];
		initialSides [2] = tempSides [2];
		initialSides [3] = tempSides [3];
		
		index = mIndex;
		this.gateIndex = gateIndex;
		this.preGateIndex = preGateIndex;
		cellType = type;
		mzObjectType = mzType;
	}

	/// <summary>
	/// All flags start false with zero indexes; since initialSides is false too, Open on such a
	/// cell clears every side even though the type is TYPE1.
	/// </summary>
	public CinderellaCell()
	{
		sides [0] = false;
		sides [1] = false;
		sides [2] = false;
		sides [3] = false;

		initialSides [0] = false;
		initialSides [1] = false;
		initialSides [2] = false;
		initialSides [3] = false;

		cellType = MazeTypes.CellType.TYPE1;
		mzObjectType = MazeTypes.MazeObjectType.SIMPLE;
		index = new MazeTypes.Index (0, 0);
		gateIndex = new MazeTypes.Index (0, 0);
		preGateIndex = new MazeTypes.Index (0, 0);
	}
	
	public CinderellaCell Parent
	{
		get{ return parent;}
		set{ parent = value;}
	}
	
	public bool TopSide
	{
		get { return sides[0];}
		set { sides[0] = value;}
	}
	
	public bool LeftSide
	{
		get { return sides[2];}
		set { sides[2] = value;}
	}
	
	public bool BottomSide
	{
		get { return sides[1];}
		set { sides[1] = value;}
	}
	
	public bool RightSide
	{
		get {return sides[3];}
		set { sides[3] = value;}
	}
	
	public bool IsVisited
	{
		get{ return isVisited;}
		
		set { isVisited = value;}
	}
	
	public MazeTypes.Index MIndex
	{
		get { return index;}
	}
	
	public MazeTypes.Index GateIndex
	{
		get{ return gateIndex;}
		set { gateIndex = value;}
	}
	
	public MazeTypes.Index PreGateIndex
	{
		get{ return preGateIndex;}
		set { preGateIndex = value;}
	}
	
	public MazeTypes.CellType CellType
	{
		get{ return cellType;}
		set { cellType = value;}
	}
	
	public MazeTypes.MazeObjectType MazeObjectType
	{
		get{ return mzObjectType;}
		set { mzObjectType = value;}
	}

	/// <summary>
	/// Undoes Close or any side setter by restoring the flags taken from the cell type at
	/// construction.
	/// </summary>
	public void Open()
	{
		sides [0] = initialSides [0];
		sides [1] = initialSides [1];
		sides [2] = initialSides [2];
		sides [3] = initialSides [3];
	}

	public void Close()
	{
		sides [0] = true;
		sides [1] = true;
		sides [2] = true;
		sides [3] = true;
	}
}
