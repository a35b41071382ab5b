/*
 * Lays out RoomCount rooms on an unbounded grid with a coroutine. The first room takes cell (0,
 * 0); each later one takes a free cell one step from a random placed room, one room per frame.
 * When all are placed, IsReady is set and OnGridReady fires. The cell dictionary serves lookups by
 * position and by neighbour direction, and the room list serves lookups by index. DestroyGrid
 * stops creation and clears both. Awake must have run before CreateGrid.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Coroutine = Tools.Coroutine;

/// <summary>
/// Places the station's rooms on grid cells, one a frame, each beside a placed one. A room's
/// position is its floor's centre; its cell reaches half a cell to each side and one cell up.
/// </summary>
public class RoomGridManager: MonoBehaviour
{
    public RoomController EntryRoomPrefab;
    public RoomController ArtifactRoomPrefab;
    public RoomController[] RoomPrefabs;
    public int RoomCount;
    public Vector2 CellSize;

    List<RoomController> m_Rooms; public List<RoomController> Rooms { get { return m_Rooms; } }
    bool m_IsReady; public bool IsReady { get { return m_IsReady; } }

    public delegate void OnGridReadyMethod(RoomGridManager Grid);
    public event OnGridReadyMethod OnGridReady;

    /// <summary>
    /// The rows follow ConnectionDirection's order: Left, Right, Top, Bottom.
    /// </summary>
    static readonly int[,] s_CellSteps = new int[,] { { -1, 0 }, { +1, 0 }, { 0, +1 }, { 0, -1 } };
    Dictionary<(int, int), RoomController> m_Cells;
    Coroutine m_CreatingCoroutine;

    /// <summary>
    /// Room 0 is the entry room, one other the artifact room, the rest are picked at random. Every
    /// room starts inactive.
    /// </summary>
    public void CreateGrid()
    {
        m_CreatingCoroutine = new Coroutine(this, CoroutineToCreateGrid);
        m_CreatingCoroutine.Start();
    }

    public void DestroyGrid()
    {
        if(m_CreatingCoroutine != null) { m_CreatingCoroutine.Stop(); }
        m_CreatingCoroutine = null;
        // Destroy takes effect at the end of the frame, but the rooms leave both collections at
        // once.
        foreach(RoomController Room in m_Rooms) { Destroy(Room.gameObject); }
        m_Rooms.Clear();
        m_Cells.Clear();
        m_IsReady = false;
    }

    public RoomController GetRoom(int Index) { return ((Index >= 0) && (Index < m_Rooms.Count)) ? m_Rooms[Index] : null; }
    public RoomController GetRoom(Vector3 Position) { return GetRoom(GetCell(Position)); }

    public RoomController GetNeighborRoom(RoomController Room, App.ConnectionDirection Direction)
    {
        (int, int) Cell = GetCell(Room.transform.position);
        return GetRoom((Cell.Item1 + s_CellSteps[(int)Direction, 0], Cell.Item2 + s_CellSteps[(int)Direction, 1]));
    }

    RoomController GetRoom((int, int) Cell)
    {
        RoomController Room;
        return m_Cells.TryGetValue(Cell, out Room) ? Room : null;
    }

    (int, int) GetCell(Vector3 Position)
    {
        Vector3 LocalPosition = Position - transform.position;
        // The 0.5 is needed because a room's position is its floor centre. With a width of 10, x
        // 4.9 gives cell 0 and x 5 gives cell 1. y is floored directly, so y 3.9 is in cell 0 and
        // y -0.1 is in cell -1.
        return (Mathf.FloorToInt(LocalPosition.x / CellSize.x + 0.5f), Mathf.FloorToInt(LocalPosition.y / CellSize.y));
    }

    IEnumerator CoroutineToCreateGrid(Coroutine Coroutine)
    {
        // The upper bound is excluded, so the index is 1 to RoomCount - 1 and never the entry
        // room. With RoomCount 1 it is 1, and no artifact room is placed.
        int ArtifactRoomIndex = Random.Range(1, RoomCount);
        for(int i = 0; i < RoomCount; ++i)
        {
            (int, int) Cell = (0, 0);
            // The first room finds (0, 0) free and skips the loop. Each later room retries random
            // steps until it hits a free cell, so it always adjoins a placed room.
            while(m_Cells.ContainsKey(Cell))
            {
                (int, int) PlacedCell = GetCell(m_Rooms[Random.Range(0, m_Rooms.Count)].transform.position);
                int Direction = Random.Range(0, 4);
                Cell = (PlacedCell.Item1 + s_CellSteps[Direction, 0], PlacedCell.Item2 + s_CellSteps[Direction, 1]);
            }
            RoomController Prefab = (i == 0) ? EntryRoomPrefab : ((i == ArtifactRoomIndex) ? ArtifactRoomPrefab : RoomPrefabs[Random.Range(0, RoomPrefabs.Length)]);
            RoomController Room = Instantiate(Prefab, transform);
            // The room stays hidden until RoomController.Discover activates it.
            Room.gameObject.SetActive(false);
            Room.transform.localPosition = new Vector3(Cell.Item1 * CellSize.x, Cell.Item2 * CellSize.y, 0.0f);
            m_Rooms.Add(Room);
            m_Cells.Add(Cell, Room);
            // One room per frame, so 8 rooms are ready after 8 frames.
            yield return null;
        }
        m_CreatingCoroutine = null;
        m_IsReady = true;
        if(OnGridReady != null) { OnGridReady(this); }
    }

    void Awake()
    {
        m_Rooms = new List<RoomController>();
        m_Cells = new Dictionary<(int, int), RoomController>();
        m_IsReady = false;
        m_CreatingCoroutine = null;
    }
}
