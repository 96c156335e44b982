/*
 * Diamond-shaped brush that rebuilds its mask markers under ToAdjust whenever its integer size
 * changes. Markers are created when the brush is enabled and destroyed when it is disabled or
 * destroyed, and the base Brush finds their blocks each Update.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DiamondBrush : Brush
{
    [Range(1, 10)] public int size = 1;
    /// <summary>
    /// Accumulates fractional steps from ChangeSize, and size is its rounded value: 1.4 plus 0.2
    /// gives 1.6 and a size of 2.
    /// </summary>
    public float sizeFloat = 1;
    protected int prevSize;

    void Start()
    {
        if (ToAdjust == null)
        {
            ToAdjust = new GameObject().transform;
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        CreateMarkers();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        CleanMarkers();
    }

    public override void ChangeSize(float delta)
    {
        SetSize(sizeFloat + delta);
    }

    public override void SetSize(float val)
    {
        sizeFloat = val;
        size = Mathf.RoundToInt(sizeFloat);
    }

    protected override void Update()
    {
        base.Update();

        // prevSize is only set here and starts at 0, so the first Update rebuilds the markers once
        // more unless size is 0.
        if (prevSize != size)
        {
            prevSize = size;
            CreateMarkers();
        }
    }

    private void CreateMarkers()
    {
        CleanMarkers();

        float sizeY = 0.5f;

        // Starts at the bottom pair of split markers; each marker row steps z by one.
        Vector3 local = new Vector3(
            -0.5f * BlockyTerrain.TILE_SIZE,
            sizeY,
            -size + 0.5f * BlockyTerrain.TILE_SIZE);

        GameObject go = CreateSplit(MaskMarkerSplit.Corner.TopLeft);
        SetupMarker(go, local);
        local.x += 1;

        go = CreateSplit(MaskMarkerSplit.Corner.BottomLeft);
        SetupMarker(go, local);
        local.z += 1;




        // Rows run from 1 to 2*size - 1, skipping row size, and z advances only for rows kept. For
        // size 2, rows 1 and 3 each hold a split, two full tiles and a split, giving 12 markers
        // with the four end splits; for size 1, only the four end splits remain.
        for (int row = 1; row < 2 * size; row++)
        {
            if (row == size)
            {
                continue;
            }

            int innerWidth = 0;
            if (row < size)
            {
                innerWidth = 2 * row;
                local.x = -1 - row + 0.5f * BlockyTerrain.TILE_SIZE;
            }
            else
            {
                innerWidth = 2 * (2 * size - row);
                local.x = -1 - (2 * size - row) + 0.5f * BlockyTerrain.TILE_SIZE;
            }

            if (row != size)
            {
                go = CreateSplit(row < size ? MaskMarkerSplit.Corner.TopRight : MaskMarkerSplit.Corner.BottomLeft);
                SetupMarker(go, local);
            }
            local.x += 1;

            for (int inner = 0; inner < innerWidth; inner++)
            {
                go = Instantiate(TileMarkerPrefab);
                SetupMarker(go, local);
                local.x += 1;
            }

            if (row != size)
            {
                go = CreateSplit(row < size ? MaskMarkerSplit.Corner.TopLeft : MaskMarkerSplit.Corner.BottomRight);
                SetupMarker(go, local);
            }

            local.z += 1;
        }
        local.x = -1 + 0.5f * BlockyTerrain.TILE_SIZE;
        go = CreateSplit(MaskMarkerSplit.Corner.TopRight);
        SetupMarker(go, local);
        local.x += 1;

        go = CreateSplit(MaskMarkerSplit.Corner.BottomRight);
        SetupMarker(go, local);

    }

    private void SetupMarker(GameObject go, Vector3 localPos)
    {
        go.transform.parent = ToAdjust;
        go.transform.localPosition = localPos;
        // Appends the marker's index in markersCreated to its name.
        go.name += markersCreated.Count;
        markersCreated.Add(go.GetComponent<MaskMarker>());
    }

    private GameObject CreateSplit(MaskMarkerSplit.Corner corner)
    {
        GameObject go = Instantiate(SplitTileMarkerPrefab);
        MaskMarkerSplit marker = go.GetComponent<MaskMarkerSplit>();
        marker.corner = corner;
        // The corner is set before UpdatePos so the marker positions itself for that corner.
        marker.UpdatePos();

        return go;
    }

    void OnDestroy()
    {
        CleanMarkers();
    }

    void CleanMarkers()
    {
        foreach (var mk in markersCreated)
        {
            if (mk == null)
            {
                continue;
            }
            GameObject go = mk.gameObject;
            if (go == null)
            {
                continue;
            }

            // Destroy cannot be used outside play mode, so in edit mode the object is destroyed at
            // once.
            if (Application.isPlaying)
            {
                Destroy(go);
            }
            else
            {
                DestroyImmediate(go);
            }
        }
        markersCreated.Clear();
    }
}
