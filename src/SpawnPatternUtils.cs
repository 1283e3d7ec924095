/*
 * Editing and lookup helpers for chunk spawn patterns, whose objects sit on a grid flattened
 * row-major into indices. Pattern edits insert objects in grid-index order, and the row and index
 * lookups rely on that order to stop early. Footprint byte arrays mark which spaces are occupied;
 * the check, then place, calls keep buildings from overlapping.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

// SPAWN PATTERN UTILS Should only include util functions that could be needed at run-time by the game 
public class SpawnPatternUtils : MonoBehaviour
{
	public static int minBuildingCount = 30;
	public static int maxBuildingCount = 75;
	public static int maxComplexity = 100;

	public static float mGridSize = 960f;
	public static float mGridSubdivisions = 64f;

	public static float GetSubdivSize() {
		return mGridSize/mGridSubdivisions;
	}

	/// <summary>
	/// Row-major flattening: with 8 columns, row 2 col 3 gives 2*8+3 = 19.
	/// </summary>
	public static int GetSpaceIndex( int row, int col )
	{
		int numCols = WorldSpawnManager.mChunkSubgridSubdivisions;
		return (row * numCols) + col;
	}

	/// <summary>
	/// Inverse of GetSpaceIndex: 19 with 8 columns gives row 2, col 3.
	/// </summary>
	public static void GetSpaceRowCol( int spaceIndex, out int row, out int col )
	{
		int numCols = WorldSpawnManager.mChunkSubgridSubdivisions;
		row = spaceIndex / numCols;
		col = spaceIndex % numCols;
	}

	// since we iterate through patterns in order, we should always be able to find this point and the objects will stay sorted
	private static ushort FindInsertIndex( ChunkSpawnPattern p, int gridIndex )
	{
		// Walks back from the end and stops at the first object with a smaller grid index, so a
		// new object goes before any with an equal index. For existing indices [3,7,9], inserting
		// 7 returns 1.
		List<WorldObj> spawns = p.spawnObjects;
        int insertIndex = spawns.Count;
        for( int i=spawns.Count-1; i>=0; --i )
        {
            if( spawns[i].gridIdx < gridIndex )
                break;
            --insertIndex;
        }

		return (ushort)insertIndex;
	}

	public static void AddObjectToPattern( ChunkSpawnPattern p, int gridIdx, int objectValue = 0, string eventID = "" )
	{
		// place the object (should we worry about uniqueness?)
		ushort insertIdx = FindInsertIndex( p, gridIdx );
		// Inserting at the computed position keeps spawnObjects sorted by gridIdx, which
		// FindRowStartIdx depends on.
		p.spawnObjects.Insert( insertIdx, new WorldObj( gridIdx, objectValue ) );
	}

	public static void RemoveObjectFromPattern( ChunkSpawnPattern p, WorldObj objToRemove )
	{
		p.spawnObjects.Remove( objToRemove );
	}

	public static void RemoveObjectFromPatternAtIdx( ChunkSpawnPattern p, int gridIdx )
	{
		// Only the first object at this grid index is removed; nothing happens if none is there.
		for( int i=0; i<p.spawnObjects.Count; i++ )
		{
			if( gridIdx == p.spawnObjects[i].gridIdx )
			{
				p.spawnObjects.RemoveAt( i );
				return;
			}
		}	
	}

	public static int GetObjectIndexAtGridIndex( ChunkSpawnPattern p, int gridIndex )
	{
		for( int i=0; i<p.spawnObjects.Count; i++ )
		{
			if( gridIndex == p.spawnObjects[i].gridIdx )
			{
				return i;
			}
		}

		// -1 means no object sits at this grid index.
		return -1;
	}

	// search for the first object on our target row
	public static int FindRowStartIdx( ChunkSpawnPattern p, int row )
	{
		int firstRowIdx = GetSpaceIndex( row, 0 );
		int lastRowIdx = GetSpaceIndex( row, WorldSpawnManager.mChunkSubgridSubdivisions - 1 );
	
		for( int i=0; i<p.spawnObjects.Count; i++ )
		{
			int objectGridIdx = p.spawnObjects[ i ].gridIdx;
			// Because objects are sorted, passing the row's last index means the row holds no
			// objects.
			if( objectGridIdx > lastRowIdx )
				break;
			if( objectGridIdx >= firstRowIdx )
				return i;
		}

		return -1;
	}

	public static void CalculatePatternMetadata( SpawnPatternCollection patterns, WorldDefinition world )
	{
		int numClasses = world.ObjectDefinitions.Count;
		int curIndex = 0;

		foreach( ChunkSpawnPattern p in patterns.mPatterns )
		{
			// Counts are rebuilt from scratch for each pattern, so repeated calls don't
			// accumulate.
			p.mClassCounts = new int[ numClasses ];

			foreach( WorldObj obj in p.spawnObjects )
			{
				if( obj.classIdx > world.ObjectDefinitions.Count - 1 )
				{
					Debug.LogWarning( "Object in pattern " + curIndex + " has object index out of range: " + obj.classIdx );
				}
				else if( world.ObjectDefinitions[ obj.classIdx ].prefab == null )
				{
					Debug.LogWarning( "Patterns reference object with null prefab! Index: " + obj.classIdx + ". ID: " + world.ObjectDefinitions[ obj.classIdx ].id );
				}
				else if( obj.classIdx < numClasses )
				{
					// Only enabled objects with a valid class and a non-null prefab are counted;
					// the rest are logged with the pattern's position.
					if( !obj.disabled )
					{
						p.mClassCounts[ obj.classIdx ]++;
					}
				}
				else
					Debug.LogWarning( "Error, pattern index " + curIndex + " has invalid building class: " + obj.classIdx + " at grid position " + obj.gridIdx );
			}
			curIndex++;
		}
	}

	public static void PlaceBuildingFootprint( byte[] footprintSpaces, int rootRow, int rootCol, GridPoint[] spacesToPlace, byte valueToSet = 1 )
	{
		int numSpaces = spacesToPlace.Length;
		
		for( int i=0; i < numSpaces; i++ )
		{
			// Footprint offsets are relative to the root space.
			int row = spacesToPlace[i].row + rootRow;
			int col = spacesToPlace[i].col + rootCol;

			int curIdx = (row * WorldSpawnManager.mChunkSubgridSubdivisions) + col;
				
			// Only the flattened index is range-checked, so spaces outside the array are skipped
			// rather than written.
			if( curIdx >= 0 && curIdx < footprintSpaces.Length )
				footprintSpaces[curIdx] = valueToSet;
		}
	}

	public static int CalcNumBuildingsForDifficulty( float difficulty )
	{
		// Maps difficulty 0..100 onto 30..75 buildings: difficulty 50 gives 30 + 50*45/100 = 52.5,
		// truncated to 52.
		int buildingCount = (int)(minBuildingCount + difficulty*(maxBuildingCount - minBuildingCount)/100);
		return(Mathf.Clamp( buildingCount, minBuildingCount, maxBuildingCount ));
	}

	public static int CalcPatternDefaultDifficulty( ChunkSpawnPattern p )
	{
		int numBuildings = p.spawnObjects.Count;
		// Integer inverse of the building-count mapping: 52 objects gives 100*22/45 = 48; fewer
		// than 30 objects goes negative and clamps to 1.
		int patternDifficulty = Mathf.Clamp( (100 * (numBuildings - minBuildingCount)/(maxBuildingCount - minBuildingCount)), 1, 100 );

		return patternDifficulty;
	}

	public static ChunkSpawnPattern GetNewSpawnPattern()
	{
		return new ChunkSpawnPattern();
	}

	// is there already a building rooted here?
	public static bool IsSpaceTaken( int rootRow, int rootCol, ChunkSpawnPattern pattern )
	{
		// Only matches objects rooted exactly here, not spaces covered by another building's
		// footprint.
		int spaceIndex = GetSpaceIndex( rootRow, rootCol );

		for( int i = 0; i < pattern.spawnObjects.Count; i++ )
		{
			if( pattern.spawnObjects[i].gridIdx == spaceIndex )
				return true;
		}
		
		return false;
	}


	public static bool CheckBuildingFootprintForSpace( byte[] existingFootprint, int rootRow, int rootCol, GridPoint[] spacesToCheck )
	{
		// check against building footprint to avoid overlap
		int numSpaces = spacesToCheck.Length;
		int spacesPerRow = WorldSpawnManager.mChunkSubgridSubdivisions;

		for( int i=0; i < numSpaces; i++ )
		{
			int row = spacesToCheck[i].row + rootRow;
			int col = spacesToCheck[i].col + rootCol;

			// Each row and column is checked against the same column count, so any space off the
			// grid rejects the placement.
			if( row < 0 || row >= spacesPerRow || col < 0 || col >= spacesPerRow )
				return false;
			
			// is the potential space filled (by a building footprint)
			int curIdx = (row * spacesPerRow) + col;
			if( existingFootprint[curIdx] != 0 )
				return false;
		}

		// True only when every footprint space is on the grid and unoccupied; an empty footprint
		// passes.
		return true;
	}

	public static void UpdateBuildingState( int classIdx, int gridIdx, ChunkSpawnPattern pattern, bool delete, WorldDefinition world )
	{
		int row;
		int col;
		GetSpaceRowCol( gridIdx, out row, out col );
		
		// update the list of spawn objects
		if( delete )
		{
			// Deleting removes the first object at gridIdx; adding passes classIdx as the new
			// object's value.
			RemoveObjectFromPatternAtIdx( pattern, gridIdx );
		}
		else  // if we're not deleting we're adding to one of the pattern fill modes
		{
			AddObjectToPattern( pattern, gridIdx, classIdx );
		}
	}
}
