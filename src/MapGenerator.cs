using UnityEngine;

/// <summary>
/// Generates a Bomberman-like map with a grid layout:
/// - Outer walls (indestructible)
/// - Fixed inner indestructible blocks (placed at a fixed spacing in the inner grid)
/// - Breakable blocks filling remaining free cells, but keeping the four corner regions clear for player spawns.
/// Also generates a ground/floor tile for each cell.
/// </summary>
public class MapGenerator : MonoBehaviour
{
    [Header("Grid Settings")]
    [Tooltip("Number of cells in the X direction (columns)")]
    public int gridWidth = 13;
    [Tooltip("Number of cells in the Z direction (rows)")]
    public int gridHeight = 11;
    [Tooltip("Spacing between each cell")]
    public float cellSpacing = 1f;

    [Header("Prefabs")]
    [Tooltip("Prefab for indestructible walls (outer walls and fixed inner blocks)")]
    public GameObject indestructibleBlockPrefab;
    [Tooltip("Prefab for breakable blocks")]
    public GameObject breakableBlockPrefab;
    [Tooltip("Prefab for ground/floor tile")]
    public GameObject groundPrefab;

    [Header("Placement Settings")]
    [Tooltip("Y position at which to place the blocks (adjust based on prefab size)")]
    public float blockYPosition = 0.5f;

    // Track cells that are already occupied by non-breakable blocks (e.g. outer walls, fixed placements)
    private bool[,] occupied;

    void Start()
    {
        GenerateMap();
    }

    void GenerateMap()
    {
        // Only indestructible cells are marked; cells given breakable blocks stay false.
        occupied = new bool[gridWidth, gridHeight];

        // Step 1: Create ground/floor tiles for every cell.
        for (int x = 0; x < gridWidth; x++)
        {
            for (int z = 0; z < gridHeight; z++)
            {
                // Cell indices map to world units by cellSpacing, e.g. x=3 with spacing 1.5 gives
                // 4.5.
                Vector3 groundPos = new Vector3(x * cellSpacing, 0f, z * cellSpacing);
                Instantiate(groundPrefab, groundPos, Quaternion.identity, this.transform);
            }
        }

        // Step 2: Create outer indestructible walls.
        for (int x = 0; x < gridWidth; x++)
        {
            for (int z = 0; z < gridHeight; z++)
            {
                // For the default 13x11 grid this marks 2*13 + 2*9 = 44 border cells.
                if (x == 0 || x == gridWidth - 1 || z == 0 || z == gridHeight - 1)
                {
                    Vector3 pos = new Vector3(x * cellSpacing, blockYPosition, z * cellSpacing);
                    Instantiate(indestructibleBlockPrefab, pos, Quaternion.identity, this.transform);
                    occupied[x, z] = true;
                }
            }
        }

        // Step 3: Place fixed indestructible blocks in a regular pattern in the interior.
        // Here, we choose every other interior cell (both indices even) as a fixed block.
        for (int x = 1; x < gridWidth - 1; x++)
        {
            for (int z = 1; z < gridHeight - 1; z++)
            {
                // With 13x11 this picks x in {2,4,6,8,10} and z in {2,4,6,8}, giving 20 pillar
                // cells.
                if (x % 2 == 0 && z % 2 == 0 && !occupied[x, z])
                {
                    // Inside a corner region, place an L-shaped group of three blocks pointing away from the corner.
                    if (IsCornerRegion(x, z))
                    {
                        // The first matching branch wins, so on grids narrow enough for corner
                        // regions to overlap, bottom-left takes precedence over bottom-right.
                        if (x <= 2 && z <= 2)
                        {
                            // Bottom-left
                            if (x + 1 < gridWidth - 1 && z + 1 < gridHeight - 1 &&
                                !occupied[x + 1, z] && !occupied[x, z + 1])
                            {
                                PlaceIndestructible(x, z);
                                PlaceIndestructible(x + 1, z);
                                PlaceIndestructible(x, z + 1);
                                // Skips the single-block placement below; if a neighbour of the L
                                // is already occupied, the cell falls through to a lone block
                                // instead.
                                continue;
                            }
                        }
                        else if (x >= gridWidth - 3 && z <= 2)
                        {
                            // Bottom-right
                            if (x - 1 >= 1 && z + 1 < gridHeight - 1 &&
                                !occupied[x - 1, z] && !occupied[x, z + 1])
                            {
                                PlaceIndestructible(x, z);
                                PlaceIndestructible(x - 1, z);
                                PlaceIndestructible(x, z + 1);
                                continue;
                            }
                        }
                        else if (x <= 2 && z >= gridHeight - 3)
                        {
                            // Top-left
                            if (x + 1 < gridWidth - 1 && z - 1 >= 1 &&
                                !occupied[x + 1, z] && !occupied[x, z - 1])
                            {
                                PlaceIndestructible(x, z);
                                PlaceIndestructible(x + 1, z);
                                PlaceIndestructible(x, z - 1);
                                continue;
                            }
                        }
                        else if (x >= gridWidth - 3 && z >= gridHeight - 3)
                        {
                            // Top-right
                            if (x - 1 >= 1 && z - 1 >= 1 &&
                                !occupied[x - 1, z] && !occupied[x, z - 1])
                            {
                                PlaceIndestructible(x, z);
                                PlaceIndestructible(x - 1, z);
                                PlaceIndestructible(x, z - 1);
                                continue;
                            }
                        }
                    }
                    // Reached by pillars outside the corner regions and by corner pillars whose L
                    // did not fit.
                    PlaceIndestructible(x, z);
                }
            }
        }

        // Step 4: Fill the remaining interior areas with breakable blocks.
        // Skip any cell that is already occupied or lies within a corner spawn region.
        for (int x = 1; x < gridWidth - 1; x++)
        {
            for (int z = 1; z < gridHeight - 1; z++)
            {
                // For the default grid the bottom-left corner keeps only (1,1), (1,2) and (2,1)
                // free, because (2,2) holds the pillar and the L arms at (3,2) and (2,3) lie
                // outside the region.
                if (!occupied[x, z] && !(IsCornerRegion(x, z)))
                {
                    Vector3 pos = new Vector3(x * cellSpacing, blockYPosition, z * cellSpacing);
                    Instantiate(breakableBlockPrefab, pos, Quaternion.identity, this.transform);
                    // (Breakable blocks don't set occupied[x,z] permanently.)
                }
            }
        }
    }

    /// <summary>
    /// Places an indestructible block at the given grid coordinates and marks it as occupied.
    /// </summary>
    void PlaceIndestructible(int x, int z)
    {
        Vector3 pos = new Vector3(x * cellSpacing, blockYPosition, z * cellSpacing);
        Instantiate(indestructibleBlockPrefab, pos, Quaternion.identity, this.transform);
        // Marking here keeps later pillar checks and the breakable pass from placing another block
        // in this cell.
        occupied[x, z] = true;
    }

    /// <summary>
    /// Determines whether the given cell is within one of the four 3x3 corner regions.
    /// These regions are kept free of breakable blocks to allow players to spawn in clear areas.
    /// </summary>
    bool IsCornerRegion(int x, int z)
    {
        // Each 3x3 region includes the outer wall row and column, so only a 2x2 interior patch per
        // corner is spawn space.
        if ((x <= 2 && z <= 2) ||                  // bottom-left
            (x >= gridWidth - 3 && z <= 2) ||       // bottom-right
            (x <= 2 && z >= gridHeight - 3) ||      // top-left
            (x >= gridWidth - 3 && z >= gridHeight - 3)) // top-right
        {
            return true;
        }
        return false;
    }
}
