/*
 * Streams a vertical world map as a linked list of chunks ordered by index, lowest first. As
 * scrolling nears the edge of the loaded content it loads neighbours asynchronously from
 * Resources, and once too many chunks are held it unloads the farthest one. Scrolling moves every
 * child of this transform, and two running totals, preloadedDistUp and preloadedDistDown, track
 * how far loaded content reaches above and below the origin; preloading, clamping and unloading
 * all steer by them. LoadChunkAsync only creates an empty holder and queues the request; Update
 * later builds the background, waypoints and mailbox and raises the load events. Init must run
 * first, and Update stays idle until it has.
 */
#pragma warning disable 0649
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using ExtensionMethods;

public class WorldMap : MonoBehaviour {
    public Transform ScrollArea { get { return transform; } }
    public Transform WaypointsTransform { get { return WaypointsContainer; } }

    #region Streaming
    [Header("Streaming")]
    [SerializeField] 
    private float PreloadDistance = 10.0f;
    /// <summary>
    /// When more chunks than this are loaded, UpdatePreload unloads one per call, taking the one
    /// farther from the origin.
    /// </summary>
    [SerializeField] 
    private int MaxChunksLoaded = 4;
    #endregion

    #region Prefabs
    [Header("Prefabs")]
    [SerializeField] private PooledObject WaypointPrefab;
    [SerializeField] private GameObject MailboxPrefab;
    #endregion

    #region Local refs
    [Header("Local refs")]
    [SerializeField] private Transform WaypointsContainer;
    #endregion

    #region Debug
    [Header("Debug")]
    [SerializeField] private bool m_DebugTrace;
    #endregion
    
    #region Events
    public event Action<WorldMap, ChunkDidLoadArgs> OnChunkDidLoad;
    public event Action<WorldMap, ChunkWillUnloadArgs> OnChunkWillUnload;
    #endregion

    /// <summary>
    /// Set at the end of Init; Update does nothing before then.
    /// </summary>
    bool m_WasInited;

    World m_World;
    /// <summary>
    /// Viewport rectangle in world units; Scroll keeps the loaded top and bottom from moving inside
    /// its yMax and yMin.
    /// </summary>
    Rect m_ViewportBounds;

    /// <summary>
    /// Value type, so the copies in m_Chunks and m_pendingRequests are separate structs, but they
    /// share the same GameObject, waypoint list and pooled set; that is how objects added in
    /// InitChunk are later found by UnloadChunk and GetWaypointsIterable.
    /// </summary>
    struct ChunkData
    {
        public bool                   IsInitialChunk;
        public int                    Index;
        public World.ChunkInfo        Info;
        public ResourceRequest        Request;
        public GameObject             GameObj;
        public List<GameObject>       Waypoints;
        public HashSet<PooledObject>  PooledObjs;
    }

    LinkedList<ChunkData> m_Chunks;
    /// <summary>
    /// Distance from the origin up to the top edge of the highest loaded chunk; preloadedDistDown
    /// is the same down to the bottom edge of the lowest.
    /// </summary>
    float preloadedDistUp;
    float preloadedDistDown;

    List<ChunkData> m_pendingRequests;
    Predicate<ChunkData>  m_isRequestDone;

    public void Init(World world, Rect viewportBoundsInWorldUnits, int initialChunkIndex) {
        m_World = world;
        m_ViewportBounds = viewportBoundsInWorldUnits;

        m_Chunks = new LinkedList<ChunkData>();
        preloadedDistUp   = 0.0f;
        preloadedDistDown = 0.0f;

        m_pendingRequests = new List<ChunkData>();
        m_isRequestDone   = (cd) => cd.Request.isDone;

        if (WaypointPrefab != null)
        {
            // The pool is set up before the first chunk load because InitChunk takes waypoint
            // instances from this prefab.
            WaypointPrefab.SetPoolIfNone(WaypointsContainer.gameObject, 60);
        }

        LoadInitialChunk(initialChunkIndex);

        m_WasInited = true;
    }

    public void Update()
    {
        if (m_WasInited)
        {
            try
            {
                // FindAll returns a separate list, so the pending list is not modified while it is
                // iterated.
                foreach(var cd in m_pendingRequests.FindAll(m_isRequestDone))
                {
                    InitChunk(cd);
                }
            }
            finally
            {
                // This sits in a finally block so finished requests are dropped even when
                // InitChunk throws; otherwise a failing chunk would be built again every frame.
                m_pendingRequests.RemoveAll(m_isRequestDone);
            }
        }
    }

    void LoadInitialChunk(int index)
    {
        // The initial chunk stays at the world origin, where a new GameObject is placed, and
        // counts half its height above the origin and half below.
        var chunk = LoadChunkAsync(index, true);

        preloadedDistUp   += chunk.Info.Height * 0.5f;
        preloadedDistDown += chunk.Info.Height * 0.5f;
        m_Chunks.AddFirst(chunk);

        // Raised after the initial request is queued and before any neighbour is, pairing with
        // OnInitChunkFinishLoad from InitChunk.
        if (OnInitChunkStartLoad != null)
            OnInitChunkStartLoad(this);

        UpdatePreload();
    }

    /// <summary>
    /// Returns the distance the map moved. A loaded target is found by walking up from the lowest
    /// chunk, which relies on indices being consecutive and ascending, and is scrolled by its y,
    /// which Scroll may still clamp. Otherwise every child is shifted by the lowest chunk's offset
    /// plus the distance World reports to the target, all chunks are unloaded and loading restarts
    /// around the target.
    /// </summary>
    public float Jump(int initialChunkIndex) {
        if (initialChunkIndex >= m_Chunks.First.Value.Index && initialChunkIndex <= m_Chunks.Last.Value.Index) {
            var node = m_Chunks.First;
            while (node.Value.Index < initialChunkIndex) {
                node = node.Next;
            }
            Scroll(node.Value.GameObj.transform.position.y);
            return node.Value.GameObj.transform.position.y;
        } else {
            float delta = m_World.GetChunksDistance(m_Chunks.First.Value.Index, initialChunkIndex);
            float shift = m_Chunks.First.Value.GameObj.transform.position.y + delta;

            for(int i = 0; i < transform.childCount; i++) {
                transform.GetChild(i).position += Vector3.up * -shift;
            }
            
            // Each regular chunk raises OnChunkWillUnload here before the list is cleared.
            foreach (var chunk in m_Chunks) {
                UnloadChunk(chunk);
            }
            m_Chunks.Clear();

            // The totals restart at zero because LoadInitialChunk adds the new chunk's two halves
            // onto them.
            preloadedDistUp = 0;
            preloadedDistDown = 0;

            LoadInitialChunk(initialChunkIndex);

            return shift;
        }
    }

    /// <summary>
    /// A positive delta moves content down. After moving and preloading, the loaded span is clamped
    /// to the viewport: with yMin = -5 and preloadedDistDown fallen to 3, the bottom edge sits at
    /// -3, so the map moves back by 2 and preloadedDistDown becomes 5. The top is checked only when
    /// the bottom needs no correction.
    /// </summary>
    public void Scroll(float delta)
    {
        // Near-zero deltas skip preloading and clamping as well.
        if (!Mathf.Approximately(delta, 0.0f))
        {
            ScrollUnconstrained(delta);
            UpdatePreload();

            if(-preloadedDistDown > m_ViewportBounds.yMin)
            {
                ScrollUnconstrained(-m_ViewportBounds.yMin - preloadedDistDown);
            }
            else if(preloadedDistUp < m_ViewportBounds.yMax)
            {
                ScrollUnconstrained(-m_ViewportBounds.yMax + preloadedDistUp);
            }
        }
    }

    /// <summary>
    /// Shifts every direct child, not only chunk holders, and keeps both totals consistent: content
    /// moving down by delta leaves delta less above the origin and delta more below.
    /// </summary>
    void ScrollUnconstrained(float delta)
    {
        for(int i = 0;i < transform.childCount;i++)
        {
            transform.GetChild(i).position += Vector3.up * -delta;
        }
        preloadedDistUp -= delta;
        preloadedDistDown += delta;
    }

    void UpdatePreload()
    {
        // The next index may equal ChunkCount, which LoadChunkAsync maps to the clouds chunk; past
        // that the loop stops.
        while(preloadedDistUp < PreloadDistance)
        {
            // If the last chunk is the final chunk, break.
            var lastChunkData = m_Chunks.Last.Value;
            if(lastChunkData.Index + 1 > m_World.ChunkCount)
            {
                break;
            }

            var chunk = LoadChunkAsync(m_Chunks.Last.Value.Index + 1);
            // The centre goes half a height above the current top so the two edges meet; with
            // preloadedDistUp 4 and height 10 the centre is at 9 and the total becomes 14.
            chunk.GameObj.transform.position = Vector3.up * (preloadedDistUp + chunk.Info.Height * 0.5f);
            m_Chunks.AddLast(chunk);
            preloadedDistUp += chunk.Info.Height;
        }

        while(preloadedDistDown < PreloadDistance)
        {
            // If the first chunk is the world's first chunk, break.
            var firstChunkData = m_Chunks.First.Value;
            if(firstChunkData.Index - 1 < 0)
            {
                break;
            }

            var chunk = LoadChunkAsync(m_Chunks.First.Value.Index - 1);
            // Mirror of the upward case: the new chunk's top edge meets the current bottom edge.
            chunk.GameObj.transform.position = Vector3.down * (preloadedDistDown + chunk.Info.Height * 0.5f);
            m_Chunks.AddFirst(chunk);
            preloadedDistDown += chunk.Info.Height;
        }

        // Unloading
        if (m_Chunks.Count > MaxChunksLoaded)
        {
            // Only one chunk is removed per call, even if the count is further over the limit.
            var topChunkData = m_Chunks.Last.Value;
            float topChunkDistFromViewport = topChunkData.GameObj.transform.position.y - topChunkData.Info.Height * 0.5f;

            var bottomChunkData = m_Chunks.First.Value;
            float bottomChunkDistFromViewport = -bottomChunkData.GameObj.transform.position.y - bottomChunkData.Info.Height * 0.5f;

            // Both values measure from the origin to the near edge of an end chunk; the farther
            // end is dropped, a tie drops the bottom one, and its height comes off the matching
            // total.
            if(topChunkDistFromViewport > bottomChunkDistFromViewport)
            {
                preloadedDistUp -= topChunkData.Info.Height;
                UnloadChunk(topChunkData);
                m_Chunks.RemoveLast();
            }
            else
            {
                preloadedDistDown -= bottomChunkData.Info.Height;
                UnloadChunk(bottomChunkData);
                m_Chunks.RemoveFirst();
            }
        }
    }

    /// <summary>
    /// Lazily yields waypoints chunk by chunk from lowest to highest; chunks whose load has not
    /// finished yield nothing yet.
    /// </summary>
    public IEnumerable<GameObject> GetWaypointsIterable()
    {
        foreach(var chunkData in m_Chunks)
        {
            foreach(var wp in chunkData.Waypoints)
            {
                yield return wp;
            }
        }
    }

    ChunkData LoadChunkAsync(int index, bool isInitialChunk = false)
    {
        // Index ChunkCount, one past the last regular chunk, selects the clouds chunk.
        World.ChunkInfo ci = (index != m_World.ChunkCount) ? ci = m_World.Chunks[index] : m_World.CloudsChunk;
        // The holder exists at once so callers can position and count it before its content
        // arrives.
        GameObject go = new GameObject("_chunk " + index);
        var chunkParent = go.transform;
        chunkParent.SetParent(this.transform);

        var data = new ChunkData();
        data.IsInitialChunk = isInitialChunk;
        data.Index = index;
        data.Info = ci;
        data.Request = Resources.LoadAsync(WorldChunk.GetResourcePath(ci.Name), typeof(WorldChunk));
        data.GameObj = go;
        data.Waypoints = new List<GameObject>();
        data.PooledObjs = new HashSet<PooledObject>();
        // Queued here; Update calls InitChunk once the request reports done.
        m_pendingRequests.Add(data);
        return data;
    }

    public event Action<WorldMap>  OnInitChunkStartLoad;
    public event Action<WorldMap>  OnInitChunkFinishLoad;

    void InitChunk(ChunkData data)
    {
        GameObject go = data.GameObj;
        // The holder compares equal to null once it has been destroyed, which happens when the
        // chunk was unloaded before its load finished; then nothing is built.
        if (go == null)
        {
            Debug.LogWarningFormat("Useless resource request : {0}", data.Index);
            return;
        }

        // Create Background & BGFX
        var chunk = (WorldChunk)data.Request.asset;
        var bgGO = new GameObject("background");
        bgGO.transform.SetParent(go.transform, false);
        var bgSR = bgGO.AddComponent<SpriteRenderer>();
        bgSR.sprite = chunk.BackgroundImage;
        if (chunk.BackgroundFX)
        {
            Instantiate(chunk.BackgroundFX, go.transform);
        }

        // Only regular chunks get waypoints, a mailbox and OnChunkDidLoad; the clouds chunk gets
        // just its background.
        if (data.Index < m_World.ChunkCount)
        {
            // Regular chunk
            var levelCount = data.Info.LevelCount;
            var levelOffset = m_World.GetLevelOffset(data.Index);

            // Waypoints
            var waypoints = new List<GameObject>();
            foreach(var wp in chunk.WaypointsPos)
            {
                if (WaypointPrefab != null)
                {
                    PooledObject po = WaypointPrefab.GetPooledInstance<PooledObject>();
                    var waypoint = po.gameObject;
                    data.PooledObjs.Add(po);
                    // Pooled waypoints are not parented to the holder; their world position is set
                    // once, from the holder's position at this moment.
                    waypoint.transform.position = go.transform.position + (Vector3)wp;
                    // This local list goes to listeners through ChunkDidLoadArgs, while
                    // UnloadChunk clears data.Waypoints, so a list a listener keeps is not emptied
                    // on unload.
                    waypoints.Add(waypoint);
                    data.Waypoints.Add(waypoint);
                }
            }

            // Mailbox
            {
                // Mailbox
                var mailboxGO = GameObject.Instantiate(MailboxPrefab, go.transform);
                mailboxGO.transform.localPosition = (Vector3)chunk.MailboxPos;
                var mailbox = mailboxGO.GetComponent<MailBoxItem>();
                // Receives this chunk's level offset plus its level count.
                mailbox.Init(levelOffset + levelCount);

				if (OnChunkDidLoad != null)
				{
					OnChunkDidLoad(this, new ChunkDidLoadArgs(m_World, data.Index, chunk, go.transform.position.y, waypoints));
				}
            }
        }

        // Fires for the initial chunk whether or not it is a regular one.
        if (data.IsInitialChunk && OnInitChunkFinishLoad != null)
        {
            OnInitChunkFinishLoad(this);
        }
    }

    /// <summary>
    /// Listeners get the chunk's waypoint list, which is cleared right after the event, so they
    /// must read or copy it during the call. Pooled waypoints then return to the pool, the holder
    /// is destroyed, and the background texture, sprite and chunk asset are unloaded in that order.
    /// </summary>
    void UnloadChunk(ChunkData data)
    {
        if (data.Index < m_World.ChunkCount)
        {
            var offset = m_World.GetLevelOffset(data.Index);
            var length = m_World.Chunks[data.Index].LevelCount;

            if(OnChunkWillUnload != null)
            {
                OnChunkWillUnload(this, new ChunkWillUnloadArgs(data.Index, data.Waypoints, offset, length));
            }
        }

        // Free ressources
        data.Waypoints.Clear();
        foreach (var po in data.PooledObjs)
        {
            po.ReturnToPool();
        }
        Destroy(data.GameObj);
        Resources.UnloadAsset(((WorldChunk)data.Request.asset).BackgroundImage.texture);
        Resources.UnloadAsset(((WorldChunk)data.Request.asset).BackgroundImage);
        Resources.UnloadAsset(data.Request.asset);
    }

    public class ChunkDidLoadArgs : EventArgs
    {
        public readonly int ChunkIndex;
        public readonly WorldChunk Chunk;
        public readonly float ChunkPosition;
        public readonly IEnumerable<GameObject> Waypoints;
        public readonly World World;

        public ChunkDidLoadArgs(World world, int index, WorldChunk chunk, float chunkPos, IEnumerable<GameObject> waypoints)
        {
            this.ChunkIndex = index;
            this.Chunk = chunk;
            this.ChunkPosition = chunkPos;
            this.Waypoints = waypoints;
            this.World = world;
        }
    }

    public class ChunkWillUnloadArgs : EventArgs
    {
        public readonly int ChunkIndex;
        public readonly IEnumerable<GameObject> Waypoints;
        public readonly int LevelOffset;
        public readonly int LevelCount;

        public ChunkWillUnloadArgs(int index, IEnumerable<GameObject> waypoints, int lvlOffset, int lvlCount)
        {
            this.ChunkIndex = index;
            this.Waypoints = waypoints;
            this.LevelOffset = lvlOffset;
            this.LevelCount = lvlCount;
        }
    }

    /// <summary>
    /// Draws the preload limits in red, the loaded edges in green and the viewport in yellow. Each
    /// chunk appears as a white box one unit wide with Index + 1 tick marks, and a spline runs
    /// through all loaded waypoints.
    /// </summary>
    void DebugTrace()
    {
        Debug.DrawLine(new Vector3(-5.0f, -PreloadDistance, 0.0f), new Vector3(5.0f, -PreloadDistance, 0.0f), Color.red);
        Debug.DrawLine(new Vector3(-5.0f, +PreloadDistance, 0.0f), new Vector3(5.0f, +PreloadDistance, 0.0f), Color.red);
        Debug.DrawLine(new Vector3(-5.0f, -preloadedDistDown, 0.0f), new Vector3(5.0f, -preloadedDistDown, 0.0f), Color.green);
        Debug.DrawLine(new Vector3(-5.0f, preloadedDistUp, 0.0f), new Vector3(5.0f, preloadedDistUp, 0.0f), Color.green);

        Utils.DebugDrawRect(m_ViewportBounds, Color.yellow);

        foreach(var chunk in m_Chunks)
        {
            // Bounds
            Vector2 dims = new Vector2(1.0f, chunk.Info.Height);
            var rect = new Rect((Vector2)chunk.GameObj.transform.position - dims * 0.5f, dims);
            Utils.DebugDrawRect(rect, Color.white);

            // Some level lines
            for (int i = 0; i <= chunk.Index; i++)
            {
                var pos = (Vector2)chunk.GameObj.transform.position;
                Debug.DrawLine(pos + new Vector2(0.2f * i, 0.0f), pos + new Vector2(0.2f * i, 1.0f));
            }
        }

        // Waypoints
        var waypoints = GetWaypointsIterable();
        var count = waypoints.Count();
        if(count > 0)
        {
            // The first and last waypoints are repeated so the four-point windows also yield curve
            // segments that start at the first waypoint and end at the last.
            var wpPoints = Enumerable.Repeat(waypoints.First(), 1)
                .Concat(waypoints)
                .Concat(Enumerable.Repeat(waypoints.Last(), 1))
                .Select(g => g.transform.position);

            foreach (var wpQuartet in wpPoints.SlidingWindow4())
            {
                // Ten samples per window, at t = 0, 0.1 … 0.9, are joined by lines.
                var points = Enumerable.Range(0, 10).Select(i => SplineCurve.GetPoint(wpQuartet[0], wpQuartet[1], wpQuartet[2], wpQuartet[3], 0.1f * i));
                foreach(var pair in points.SlidingWindow2())
                {
                    Debug.DrawLine(pair.First, pair.Second);
                }
            }
        }
    }
}
