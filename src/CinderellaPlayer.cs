/*
 * Moves a character cell by cell through a maze grid. It either takes one step in a direction
 * after checking walls, or follows a shortest route found by breadth-first search over the cell
 * matrix. Init must run first; it caches the map, the cell array and the scaled cell size, and the
 * bot overload also plans a route between two cells and patrols it back and forth. Every step runs
 * MoveCoroutine, bracketed by MoveBegin and MoveComplete, which toggle the isMoving and
 * isMoveComplete flags that gate new moves and raise MoveStarted and MoveFinished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MazeTypes;
using System;
using Index = MazeTypes.Index;


public class CinderellaPlayer : MonoBehaviour {

	#region parameters

	/// <summary>
	/// Overwritten each frame in MoveCoroutine before it is read.
	/// </summary>
	float moveStep = 1.0f;									// step of PLAYER motion;
	float moveSpeed = 5.0f;									// movement speed
	
	public CinderellaAnimation mouthAnimation;
	public CinderellaAnimation eyesAnimation;		
	
	private CinderellaMap map;
	private CinderellaCell[,] cellsMap;						// array of CELLS
	/// <summary>
	/// Length of one step; Init replaces it with map.CellSize times the parent's y scale.
	/// </summary>
	private float cellSize = 1.088f;						// size of PLAYERS's cell (with scaling size)
	
	/// <summary>
	/// True while a step runs or PauseMove holds the player; Move refuses to start while it is set.
	/// </summary>
	public bool isMoving = false;							// is PLAYER moving
	[HideInInspector] public Direction playerOrientation = Direction.RIGHT;
	
	private bool isMoveComplete = true;						// is move complete
	/// <summary>
	/// Set by SearchBFS once the finish is reached; Move and GoThroughPath walk a path only while
	/// it is true.
	/// </summary>
	private bool isFound;									// flag is path between two cells found	
	private bool isInitialized;								// is player initilized

	private bool isCatching;
	private bool isBot;									// is player bot patrolling back and forth between two cells
	private Index ACell;									// start index for bot
	
	private Index startPos = new Index(0,0);				// index of start position
	private Index finishPos = new Index(0,0);				// index of finish position
	private ArrayList path = new ArrayList();				// path between cells
	private ArrayList reversePath = new ArrayList();	// reversed path for bot
	/// <summary>
	/// Distance covered in the current step, carried between frames and reset to 0 when the step
	/// completes.
	/// </summary>
	private float movedDistance = 0;
	/// <summary>
	/// BFS frontier shared across searches and emptied at the end of each one.
	/// </summary>
	private Queue queue = new Queue();						// indexes for BFS search 
	
	// player's transforms
	private Transform trans;
	
	public event Action<int> MoveStarted;
	public event Action<Index, Index> MoveFinished;
	public event Action<CinderellaPlayer> Catched;

	#endregion

	#region Methods to control player's motion and position

	public Vector3 Position {
		set { trans.localPosition = value; }
		get { return trans.localPosition; }
	}

	public void Translate(Vector3 vector, Space space) {
		trans.Translate(vector, space);
	}

	IEnumerator SetToFalse(float time) {
		while( time > 0.0f ) {
			time -= Time.deltaTime;
			yield return null;
		}
		isMoving = false;
	}

	/// <summary>
	/// Sets isMoving and starts a timer that clears it after time seconds, so Move ignores input
	/// until then.
	/// </summary>
	public void PauseMove(float time) {
		if(isMoving == false) isMoving =  true;
		StartCoroutine( SetToFalse ( time ) );
	}

	#endregion

	#region Methods to init player & set player's start position

	public void Init(CinderellaMap map, CinderellaCell[,] cellsMap) {
		// Only the first call takes effect; later calls are ignored.
		if(!isInitialized) {

			this.map = map;
			this.cellsMap = cellsMap;		
		
			trans = this.transform;

			isInitialized = true;
			// Reads trans.parent, so the player needs a parent transform.
			cellSize = map.CellSize * trans.parent.localScale.y;
		}
	}

	public void Init(CinderellaMap map, CinderellaCell[,] cellsMap, Index cellA, Index cellB, float speed) {
		if(!isInitialized) {
			
			this.map = map;
			this.cellsMap = cellsMap;		
			
			trans = this.transform;
			
			isInitialized = true;
			cellSize = map.CellSize * trans.parent.localScale.y;
			ACell = cellA;

			isBot = true;
			// Plans once from cellA to cellB; reversePath is a reversed copy so the patrol returns
			// along the same cells.
			SearchBFS(cellA, cellB);
			reversePath = path.Clone() as ArrayList;
			reversePath.Reverse();

			// Places the bot on its start cell at z -0.2, the same depth GoThroughPath targets.
			Position = map.GetPosition(ACell.i, ACell.j, -0.2f);
			moveSpeed = speed;
            
			StartPatrol();
		}
	}

	public void StartPatrol() {
		StartCoroutine("Patrol");
	}

	/// <summary>
	/// Alternates forward and reverse paths forever, each pass waiting for GoThroughPath to finish;
	/// for non-bots it ends at once.
	/// </summary>
	IEnumerator Patrol() {
		if(isBot == true) {
			while( true ) {
				yield return StartCoroutine( GoThroughPath( path ) );
				yield return StartCoroutine( GoThroughPath( reversePath ) );
			}
		}
	}

	public void StartCatching(CinderellaPlayer player) {
		// Only bots qualify, and only once until ResetAtPosition clears isCatching.
		if(isBot == true && isCatching == false) {
			isCatching = true;
			StartCoroutine(Catching(player.transform));
		}
	}

	public void ResetAtPosition(Vector3 position) {
		// Stops patrol, catching and any running step, so a bot stays still until StartPatrol is
		// called again.
		StopAllCoroutines();

		isCatching = false;
		isMoveComplete = true;
		isMoving = false;
		movedDistance = 0;

		Position = position;
	}

	IEnumerator Catching(Transform tranform) {
		while( true ) {
			// The threshold is half a cell, e.g. 0.544 for a cell size of 1.088; Catched fires on
			// every frame the target stays that close.
			if(Vector3.Distance(trans.position, tranform.position) < cellSize/2) {
				if(Catched != null) Catched(this);
			}
			yield return null;
		}
	}

	#endregion

	#region Methods to MOVE player

	public void Move(Direction dir, float speed) {
		if(isInitialized == true && isBot == false && isMoveComplete == true && isMoving == false) {

			Index index = map.PositionToMatrix(Position.x, Position.y);
			moveSpeed = speed;
			// Only horizontal moves flip the sprite; UP and DOWN keep the current facing. The flip
			// applies immediately because ChangeOrientation finishes before its first yield.
			if(dir != playerOrientation && dir != Direction.UNKNOWN && dir != Direction.DOWN && dir != Direction.UP) {
				StartCoroutine( ChangeOrientation(dir) );
			}
			
			switch( dir ) {
			case Direction.UP:
				if (index.i-1 >= 0) {
					// A step needs the wall open on both sides, this cell's side and the
					// neighbour's opposite side; at the grid edge only this cell's own side is
					// checked.
					if(cellsMap[index.i, index.j].TopSide == false && cellsMap[index.i-1, index.j].BottomSide == false) {
						StartCoroutine( MoveCoroutine(dir) );
					}
				} else {
					if(cellsMap[index.i, index.j].TopSide == false) {
						StartCoroutine( MoveCoroutine(dir) );
					}
				}
				break;
			case Direction.LEFT:
				if(index.j-1 >= 0) {
					if(cellsMap[index.i, index.j].LeftSide == false && cellsMap[index.i, index.j-1].RightSide == false) {
						StartCoroutine( MoveCoroutine(dir) );
					}
				} else {
					if(cellsMap[index.i, index.j].LeftSide == false) {
						StartCoroutine( MoveCoroutine(dir) );
					}
				}
				break;
			case Direction.DOWN:
				if(index.i+1 < map.Height) {
					if(cellsMap[index.i, index.j].BottomSide == false && cellsMap[index.i+1, index.j].TopSide == false) {
						StartCoroutine( MoveCoroutine(dir) );
					}
				} else {
					if(cellsMap[index.i, index.j].BottomSide == false) {
						StartCoroutine( MoveCoroutine(dir) );
					}
				}
				break;
			case Direction.RIGHT:
				if(index.j+1 < map.Width) {
					if(cellsMap[index.i, index.j].RightSide == false && cellsMap[index.i, index.j+1].LeftSide == false) {
						StartCoroutine( MoveCoroutine(dir) );
					}
				} else {
					if(cellsMap[index.i, index.j].RightSide == false) {
						StartCoroutine( MoveCoroutine(dir) );
					}
				}
				break;
			}
		}
	}
	
	public void Move(Index moveToIndex) {
		if(isInitialized == true && isBot == false) {
			if(isMoveComplete == true && isMoving == false) {
				// Plans from the cell under the current position; visited marks and the old path
				// are cleared because SearchBFS relies on both.
				startPos = map.PositionToMatrix(Position.x, Position.y);
				finishPos = moveToIndex;
				isFound = false;					
						
				SetAllUnvisited();
				path.Clear();
							
				// find path 
				SearchBFS(startPos, finishPos);								
						
				// When start equals finish there is no move to make.
				if(isFound && path.Count > 1 && !(startPos.i == finishPos.i && startPos.j == finishPos.j)) {
					// SearchBFS returns two entries when start equals finish, so Count alone
					// cannot rule that case out.
					StartCoroutine( GoThroughPath(path) );
				}					
			}
		} else {
			// Reached when the player is uninitialised or is a bot; bots move only through Patrol.
			iOSBinding.instance.LogError("Player is not initialised!");
		}
	}

	IEnumerator Scale(float time, GameObject player, Vector3 targetScale) {
		Vector3 originalScale = player.transform.localScale;
		float originalTime = time;
		
		while( time > 0 ) {
			time -= Time.deltaTime;
			player.transform.localScale = Vector3.Lerp(targetScale, originalScale, (time) / originalTime);
			yield return null;
		}
	}
	
	IEnumerator ShiftTo(GameObject player, float time) {
		time /= 2.0f;
		float originalTime = time;
		// Works over half the given time; shiftSize is a sixth of the renderer height, e.g. height
		// 1.5 gives (1.5 - 1.0) / 2 = 0.25.
		float shiftSize = (player.renderer.bounds.size.y - player.renderer.bounds.size.y / 1.5f) / 2.0f;
		
		Vector3 initialPos = player.transform.localPosition;
		Vector3 targetPos = new Vector3(initialPos.x, initialPos.y - shiftSize, initialPos.z);
		
		while( time > 0 ) {
			time -= Time.deltaTime;
			// The weight falls from near 1 to 0, so the player starts near targetPos, shiftSize
			// lower, and slides back up to initialPos.
			player.transform.localPosition = Vector3.Lerp(initialPos, targetPos, (time) / originalTime);
			yield return null;
		}
	}

	IEnumerator ChangeOrientation(Direction targetDirection) {
		// Mirrors by negating the x scale, only when switching between LEFT and RIGHT; any other
		// pair leaves the scale alone.
		if(targetDirection == Direction.RIGHT && playerOrientation == Direction.LEFT) {
			Vector3 temp = this.gameObject.transform.localScale;
			this.gameObject.transform.localScale = new Vector3(-temp.x, temp.y, temp.z);
			playerOrientation = Direction.RIGHT;
		} else if(targetDirection == Direction.LEFT && playerOrientation == Direction.RIGHT) {
			Vector3 temp = this.gameObject.transform.localScale;
			this.gameObject.transform.localScale = new Vector3(-temp.x, temp.y, temp.z);
			playerOrientation = Direction.LEFT;
		}
		yield break;
	}
	
	IEnumerator MoveCoroutine (Direction dir) {
		MoveBegin();
		Vector3 startPosition = Position;
		
		while ( true ) {
			// The step is speed times frame time, clipped so the total lands exactly on cellSize:
			// at speed 5 with 0.02 s frames each step is 0.1, and after covering 1.0 of a 1.088
			// cell the last step is 0.088.
			moveStep = Time.deltaTime * moveSpeed;
			if(movedDistance + moveStep >= cellSize) {				
				moveStep = cellSize - movedDistance;
			}
			
			switch ( dir ) {
			case Direction.RIGHT:
				Translate( Vector3.right * moveStep, Space.World);
				movedDistance += moveStep;
				break;
			case Direction.LEFT:
				Translate( Vector3.left * moveStep, Space.World);
				movedDistance += moveStep;
				break;
			case Direction.UP:
				Translate( Vector3.up * moveStep, Space.World);
				movedDistance += moveStep;
				break;
			case Direction.DOWN:
				Translate( Vector3.down * moveStep, Space.World);
				movedDistance += moveStep;
				break;
			case Direction.UNKNOWN:
				break;
			}
			
			if(movedDistance >= cellSize) {
				MoveComplete(startPosition);
				yield break;
			}
			yield return null;		
		}
	}
	
	void MoveComplete(Vector3 startPosition) {
		isMoveComplete = true;
		isMoving = false;
		movedDistance = 0.0f;
		
		// MoveFinished receives the new cell first and the starting cell second.
		if(MoveFinished != null) MoveFinished(map.PositionToMatrix(Position.x, Position.y), map.PositionToMatrix(startPosition.x, startPosition.y));
	}
	
	void MoveBegin() {
		isMoveComplete = false;
		isMoving = true;
		
		// MoveStarted always receives 0.
		if(MoveStarted != null) MoveStarted(0);
	}
	
	IEnumerator GoThroughPath(ArrayList path) {
		Vector3[] movePath = new Vector3[path.Count];
		int i = 0;
		
		foreach(Index index in path) {
			movePath[i++] = map.GetPosition(index.i, index.j, -0.2f);
		}
		
		if(isFound) {
			// Entry 0 is the start cell, so walking begins at 1; each direction points from the
			// current position toward the next point, and each step finishes before the next
			// begins.
			for(i = 1; i < movePath.Length; i++) {
				Direction tempDir = CinderellaMaze.GetDragDirection(movePath[i], Position, cellSize);
				if(tempDir != playerOrientation && tempDir != Direction.UNKNOWN && tempDir != Direction.DOWN && tempDir != Direction.UP) {
					yield return StartCoroutine( ChangeOrientation(tempDir) );
				}
				yield return StartCoroutine( MoveCoroutine(tempDir) );

			}
		}
	}
	
	#endregion
	
	#region Methods to search algorythms 
	
	void SetAllUnvisited() {
		for(int i = 0; i < map.Height; i++) {
			for(int j = 0; j < map.Width; j++) {
				cellsMap[i, j].IsVisited = false;
				cellsMap[i, j].Parent = null;
			}
		}
	}
	
	/// <summary>
	/// Breadth-first search where a neighbour is reachable only if both walls between the two cells
	/// are open. Neighbour indices are not range-checked, so border cells are expected to have
	/// their outer walls closed.
	/// </summary>
	void SearchBFS(Index start, Index finish) {
		
		CinderellaCell currCell = cellsMap[start.i, start.j];
		currCell.Parent = null;
		
		currCell.IsVisited = true;			
		queue.Enqueue(currCell);
		
		Index index = new Index(0,0);
		while(!isFound && queue.Count > 0) {
			currCell = queue.Dequeue() as CinderellaCell;
			index = currCell.MIndex;
			
			// Reached only when start equals finish, because CheckPath ends the search before the
			// finish is ever enqueued.
			if(index.i == finish.i && index.j == finish.j) {
				cellsMap[index.i, index.j].IsVisited = true;
				isFound = true;
				continue;
			}
			
			if(currCell.LeftSide == false && cellsMap[index.i, index.j-1].RightSide == false) {				
				CheckPath(new Index(index.i, index.j-1), finish, currCell);
			} 
			if(currCell.RightSide == false && cellsMap[index.i, index.j+1].LeftSide == false) {				
				CheckPath(new Index(index.i, index.j+1), finish, currCell);
			}
			if(currCell.BottomSide == false && cellsMap[index.i+1, index.j].TopSide == false) {			
				CheckPath(new Index(index.i+1, index.j), finish, currCell);
			} 
			if(currCell.TopSide == false && cellsMap[index.i-1, index.j].BottomSide == false) {				
				CheckPath(new Index(index.i-1, index.j), finish, currCell);
			}			
		}
		
		// Rebuilds the route backward from currCell, the cell from which the finish was reached:
		// finish, each parent up to but excluding start, then start, and Reverse restores walking
		// order. E.g. start (0,0) and finish (0,2) along an open row give (0,0), (0,1), (0,2).
		path.Add(finish);
		
		while( currCell.Parent != null ) {			
			path.Add(currCell.MIndex);
			currCell = currCell.Parent as CinderellaCell;
		}
		path.Add(start);		
		path.Reverse();
		// The search can stop with cells still queued, so the shared queue is emptied for the next
		// call.
		queue.Clear();
	}
	
	void CheckPath(Index index, Index finish, CinderellaCell parent) {
		// The finish is marked and ends the search but is neither enqueued nor given a parent;
		// path reconstruction adds it separately.
		if(index.i == finish.i && index.j == finish.j) {
			cellsMap[index.i, index.j].IsVisited = true;
			isFound = true;
		}
		else if(!cellsMap[index.i, index.j].IsVisited) {
			
			cellsMap[index.i, index.j].IsVisited = true;
			cellsMap[index.i, index.j].Parent = parent;	

			queue.Enqueue(cellsMap[index.i, index.j]);	
		}	
	}

	#endregion
}
