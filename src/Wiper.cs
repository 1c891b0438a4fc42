/*
 * Drives a full-screen tile wipe transition held as a singleton that survives scene loads. Start
 * builds a grid of border and fill tiles sized to fit the grid rectangle. Open and Close set a
 * direction that Update integrates into an openness value between 0 and 1. ScaleTiles then maps
 * openness, together with each tile's distance from the screen center passed through a curve, to
 * that tile's scale. ForceOpen and ForceClose jump straight to an end state.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Wiper : MonoBehaviour
{
    public float WipeDuration;
    public AnimationCurve TileTransparencyFalloff;
    public GridLayoutGroup TileBordersGrid;
    public GridLayoutGroup TileFillsGrid;
    public GameObject TileBorderPrefab;
    public GameObject TileFillPrefab;

    /// <summary>
    /// Set in Awake, so the last Wiper to wake replaces any earlier one.
    /// </summary>
    static Wiper _instance;

    /// <summary>
    /// Jagged arrays indexed [row][column]; both share the sizes in _numTileRows and
    /// _numTileColumns, which DestroyTiles and ScaleTiles use as loop bounds.
    /// </summary>
    RectTransform[][] _tileBorders;
    RectTransform[][] _tileFills;
    int _numTileRows;
    int _numTileColumns;

    /// <summary>
    /// 0 is fully closed and 1 fully open; _wipeDirection is +1, -1 or 0 to open, close or hold.
    /// </summary>
    float _openness;
    int _wipeDirection;

    public static Wiper Instance
    {
        get { return _instance; }
    }

    public float Openness
    {
        get { return _openness; }
    }

    void Awake()
    {
        _instance = this;

        DontDestroyOnLoad(this);
    }

    void Start()
    {
        StartCoroutine("CreateTiles", false);
    }

    IEnumerator CreateTiles(bool wait)
    {
        // Old tiles must go before the counts below are recomputed, because DestroyTiles loops
        // over the old row and column counts.
        if (_tileBorders != null) 
        {
            DestroyTiles();
        }

        var tilesRect = TileBordersGrid.GetComponent<RectTransform>().rect;
        // Floor keeps only whole cells: a 1000x600 rect with 100x100 cells gives 6 rows and 10
        // columns.
        _numTileRows = Mathf.FloorToInt(tilesRect.height / TileBordersGrid.cellSize.y);
        _numTileColumns = Mathf.FloorToInt(tilesRect.width / TileBordersGrid.cellSize.x);

        _tileBorders = new RectTransform[_numTileRows][];
        _tileFills = new RectTransform[_numTileRows][];

        for (var row = 0; row < _numTileRows; row++)
        {
            _tileBorders[row] = new RectTransform[_numTileColumns];
            _tileFills[row] = new RectTransform[_numTileColumns];

            for (var col = 0; col < _numTileColumns; col++) 
            {
                var tileBorderGo = Instantiate(TileBorderPrefab) as GameObject;
                tileBorderGo.name = TileBorderPrefab.name;
                // The local transform is reset after reparenting so each tile takes on the grid's
                // scale and orientation.
                tileBorderGo.transform.SetParent(TileBordersGrid.transform);
                tileBorderGo.transform.localScale = Vector3.one;
                tileBorderGo.transform.localRotation = Quaternion.identity;
                tileBorderGo.transform.localPosition = Vector3.zero;
                _tileBorders[row][col] = tileBorderGo.transform as RectTransform;

                var tileFillGo = Instantiate(TileFillPrefab) as GameObject;
                tileFillGo.name = TileFillPrefab.name;
                tileFillGo.transform.SetParent(TileFillsGrid.transform);
                tileFillGo.transform.localScale = Vector3.one;
                tileFillGo.transform.localRotation = Quaternion.identity;
                tileFillGo.transform.localPosition = Vector3.zero;
                _tileFills[row][col] = tileFillGo.transform as RectTransform;
            }
        }

        TileBordersGrid.gameObject.SetActive(false);
        TileFillsGrid.gameObject.SetActive(false);
        yield return null;
        TileBordersGrid.gameObject.SetActive(true);
        TileFillsGrid.gameObject.SetActive(true);
    }

    void DestroyTiles()
    {
        if (_tileBorders != null) 
        {
            for (var row = 0; row < _numTileRows; row++) 
            {
                for (var col = 0; col < _numTileColumns; col++)
                {
                    if (_tileBorders[row][col] != null) 
                    {
                        Destroy(_tileBorders[row][col].gameObject);
                    }
                }
            }
            
            _tileBorders = null;
        }

        if (_tileFills != null) 
        {
            for (var row = 0; row < _numTileRows; row++) 
            {
                for (var col = 0; col < _numTileColumns; col++)
                {
                    if (_tileFills[row][col] != null) 
                    {
                        Destroy(_tileFills[row][col].gameObject);
                    }
                }
            }

            _tileFills = null;
        }
    }

    public void Open()
    {
        _wipeDirection = 1;
    }

    public void Close()
    { 
        _wipeDirection = -1;
    }

    public void ForceOpen()
    {
        _wipeDirection = 0;
        // Unlike Open, this applies at once and stops any wipe in progress.
        _openness = 1.0f;
        ScaleTiles();
    }

    public void ForceClose()
    {
        _wipeDirection = 0;
        _openness = 0.0f;
        ScaleTiles();
    }

    void Update()
    {
        // The direction is not cleared on reaching 0 or 1; the clamp holds openness at the end
        // value while tiles keep being rescaled each frame.
        if (_wipeDirection != 0) 
        {
            // Tiles are scaled from the previous frame's openness, before this frame's step is
            // added.
            ScaleTiles();

            // Uses unscaled time whenever timeScale is not exactly 1, so the wipe still runs while
            // paused at timeScale 0. Example: WipeDuration 0.5 with 0.02 s frames moves openness
            // 0.04 per frame, a full wipe in 25 frames.
            _openness = Mathf.Clamp01(_openness + _wipeDirection * (Time.timeScale == 1.0f ? Time.deltaTime : Time.unscaledDeltaTime) / WipeDuration);
        }
    }

    void ScaleTiles()
    {
        // Stretches x offsets by the grid and screen aspect ratios; 6 rows, 10 columns on
        // 1920x1080 gives 0.6 × 1.778 ≈ 1.07.
        var aspectCorrection = 1.0f * _numTileRows / _numTileColumns * Screen.width / Screen.height;

        if (_tileBorders != null)
        {
            for (var row = 0; row < _numTileRows; row++)
            {
                for (var col = 0; col < _numTileColumns; col++)
                {
                    var tileTransform = _tileBorders[row][col];
                    var tileFillTransform = _tileFills[row][col];

                    // x and y run from -0.5 to 0.5 across the first to last column and row, so r
                    // is 0 at the center and about 0.71 at the corners before aspect correction.
                    var x = (1.0f * col / (_numTileColumns - 1) - 0.5f) / aspectCorrection;
                    var y = 1.0f * row / (_numTileRows - 1) - 0.5f;
                    var v = new Vector2(x, y);
                    var r = v.magnitude;
                    
                    var f = TileTransparencyFalloff.Evaluate(r);

                    // Scale is 2(1 - openness) - f, clamped to [0,1]. At openness 0.5, a tile with
                    // f 0.3 has scale 0.7 and one with f 0.8 has 0.2, so tiles with higher curve
                    // values vanish first. At openness 1, every tile with f ≥ 0 is hidden.
                    var tileScale = Vector3.one * Mathf.Clamp01(-f + 2.0f * (1.0f - Openness));

                    tileTransform.localScale = tileScale;
                    tileFillTransform.localScale = tileScale;
                }
            }
        }
    }

    void OnVideoConfigApplied(GameVideoConfig videoConfig)
    {
    }
}
