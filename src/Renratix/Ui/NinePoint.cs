/*
 * Builds and maintains a nine-slice mesh for a sprite: four border widths, in sprite world units,
 * cut it into corners, edges and a center that are stretched, tiled or cropped to fill
 * desiredSize. Every setter stores its value and calls markDirty, which schedules
 * UpdateRendererIfNecessary; that pushes texture and color into a MaterialPropertyBlock, clamps
 * settings in correctInvalidSettings, then resetCoordinates fills the vertex, UV and index arrays
 * and gives them to the MeshFilter. computeVertexRow and computeIndexRow derive their own array
 * offsets from row numbers, so the counts resetCoordinates computes must match what they write.
 * LateUpdate reapplies texture and color every frame.
 */
using UnityEngine;

namespace Renratix.Ui {
  [ExecuteInEditMode]
  public class NinePoint : MonoBehaviour, IResizable {
    /// <summary>
    /// Stretch, StretchEdges and StretchKeepCenter share one vertex grid with a line at each
    /// nonzero border; Tile and TileEdges add tile seams; Crop takes the single-quad branch.
    /// </summary>
    public enum DrawMode {
      // Stretch everything to fit.
      Stretch,
      /// <summary>
      /// Repeats the center and edges at native pixel size, with a partial tile at the far end when
      /// the fill is not a whole number of tiles.
      /// </summary>
      Tile,
      // stretch edges, tile center, stretch fill empty space of center.
      StretchEdges,
      // Just stretch edges, tile the center. Like android.
      TileEdges,
      // Useful for teaching moment - "this is why you shouldn't crop"
      Crop,
      // This is android KeepZoom above aspect ratio.
      StretchKeepCenter,
    }
    [SerializeField] private Sprite sprite;
    [SerializeField] private DrawMode drawMode;
    /// <summary>
    /// Border widths are in sprite world units, not pixels; resetCoordinates multiplies them by
    /// unitsToPixels to find texture cut lines. Negative values are reset to zero before each
    /// rebuild.
    /// </summary>
    [SerializeField] private float topBorder;
    [SerializeField] private float leftBorder;
    [SerializeField] private float rightBorder;
    [SerializeField] private float bottomBorder;
    /// <summary>
    /// Mesh size in world units, laid out from the origin to this size and then shifted by
    /// pivotOffset; each rebuild raises it to at least the sprite's bounds.
    /// </summary>
    [SerializeField] private Vector2 desiredSize;
    /// <summary>
    /// Border sizes actually used for vertex positions; equal to the serialized borders except in
    /// StretchKeepCenter, where they grow to absorb the extra size.
    /// </summary>
    private float renderTopBorder;
    private float renderLeftBorder;
    private float renderRightBorder;
    private float renderBottomBorder;
    [SerializeField] private Color color;

    /// <summary>
    /// Set by markDirty and cleared only by a rebuild, which needs a sprite.
    /// </summary>
    private bool dirty;

    public Vector2 DesiredSize {
      get { return desiredSize;  } 
      set {
        desiredSize = value;
        markDirty();
      }
    }

    public DrawMode DrawingMode {
      get { return drawMode;  }
      set {
        drawMode = value;
        markDirty();
      }
    }

    public float TopBorder {
      get { return topBorder;  }
      set {
        topBorder = value;
        markDirty();
      }
    }

    public float LeftBorder {
      get { return leftBorder; }
      set {
        leftBorder = value;
        markDirty();
      }
    }

    public float BottomBorder {
      get { return bottomBorder; }
      set {
        bottomBorder = value;
        markDirty();
      }
    }

    public float RightBorder {
      get { return rightBorder; }
      set {
        rightBorder = value;
        markDirty();
      }
    }

    public Vector2 Pivot {
      get {
        // Recomputes while a rebuild is pending or the object is inactive, so the value follows
        // the current sprite and desiredSize; UpdatePivot does not clear dirty.
        if (this.dirty || !this.gameObject.activeSelf) {
          this.UpdatePivot();
        }
        return this.pivot;
      }
    }

    public Sprite Sprite {
      get { return sprite; }
      set {
        sprite = value;
        markDirty();
      }
    }

    public Color Color {
      get { return color; }
      set {
        color = value;
        markDirty();
      }
    }

    /// <summary>
    /// Runs every frame regardless of dirty.
    /// </summary>
    private void LateUpdate() {
      this.UpdateRendererTextureAndColor();
    }

    /// <summary>
    /// Invoke with zero delay defers the rebuild out of the setter; when several setters run in one
    /// frame, the first queued call rebuilds and clears dirty and the rest find nothing to do.
    /// </summary>
    private void markDirty() {
      dirty = true;
      Invoke("UpdateRendererIfNecessary", 0.0f);
    }

    public void UpdateRendererIfNecessary() {
      if (dirty) {
        updateRenderer();
      }
    }


    #region Private Functions

    void Awake() {
      // Both static IDs start at zero, so equality means no instance has looked them up yet;
      // afterwards they hold IDs for two different property names.
      if (ColorID == MainTexID) { // if the _ids have not been initialized
        ColorID = Shader.PropertyToID("_Color");
        MainTexID = Shader.PropertyToID("_MainTex");
      }
      this.UpdatePivot();
    }

    void Start() {
      // Builds a mesh only when the MeshFilter has none, keeping an existing one; a MeshFilter is
      // required here, as a Renderer is for UpdateRendererTextureAndColor.
      if (sprite != null && GetComponent<MeshFilter>().sharedMesh == null) {
        resetCoordinates();
      }
      UpdateRendererTextureAndColor();
    }

    /// <summary>
    /// Grows desiredSize and schedules a rebuild; a zero change schedules nothing. A shrink below
    /// the sprite's size is undone by correctInvalidSettings during the rebuild.
    /// </summary>
    public void Resize(Vector2 deltaSize, Vector2 deltaPosition) {
      if (deltaSize != Vector2.zero) {
        desiredSize += deltaSize;
        markDirty();
      }
    }

    private void UpdateRendererTextureAndColor() {
      // One block is created lazily and reused; Clear drops the previous texture, so with no
      // sprite only the color is set.
      if (myPropertyBlock == null) {
        myPropertyBlock = new MaterialPropertyBlock();
      }
      myPropertyBlock.Clear();
      if (sprite != null) {
        myPropertyBlock.SetTexture(MainTexID, sprite.texture);
      }
      myPropertyBlock.SetColor(ColorID, color);
      GetComponent<Renderer>().SetPropertyBlock(myPropertyBlock);
    }

    /// <summary>
    /// With a null sprite nothing is rebuilt and dirty stays true, so every later markDirty
    /// retries.
    /// </summary>
    private void updateRenderer() {
      if (sprite != null) {
        UpdateRendererTextureAndColor();
        // Clamping comes first because resetCoordinates needs non-negative borders that leave at
        // least one pixel of center, which the tile branch divides by, and a size no smaller than
        // the sprite.
        correctInvalidSettings();
        resetCoordinates();
        dirty = false;
      }
    }

    void correctInvalidSettings() {
      // World size of one sprite pixel, from the sprite's width: 1.28 units across 128 pixels
      // gives 0.01.
      pixelsToUnits = sprite.bounds.size.x / sprite.rect.width;
      if (bottomBorder < 0) {
        bottomBorder = 0;
      }
      if (leftBorder < 0) {
        leftBorder = 0;
      }
      if (rightBorder < 0) {
        rightBorder = 0;
      }
      if (topBorder < 0) {
        topBorder = 0;
      }

      // When opposite borders plus one pixel exceed the sprite, both shrink in proportion so one
      // pixel of center remains: height 1.0, pixelsToUnits 0.01 and borders 0.6 and 0.6 each
      // become 0.5 * 0.99 = 0.495. The second test avoids dividing when both are zero.
      if (bottomBorder + topBorder + pixelsToUnits > sprite.bounds.size.y && bottomBorder + topBorder > 0) {
        float scale = bottomBorder / (bottomBorder + topBorder);
        float scale2 = topBorder / (bottomBorder + topBorder);
        bottomBorder = scale * (sprite.bounds.size.y - pixelsToUnits);
        topBorder = scale2 * (sprite.bounds.size.y - pixelsToUnits);
      }

      if (leftBorder + rightBorder + pixelsToUnits > sprite.bounds.size.x && leftBorder + rightBorder > 0) {
        float scale = leftBorder / (leftBorder + rightBorder);
        float scale2 = rightBorder / (leftBorder + rightBorder);
        leftBorder = scale * (sprite.bounds.size.x - pixelsToUnits);
        rightBorder = scale2 * (sprite.bounds.size.x - pixelsToUnits);
      }

      // The mesh is never smaller than the sprite, and Crop always uses exactly the sprite's size.
      if (desiredSize.x < sprite.bounds.size.x || drawMode == DrawMode.Crop) {
        desiredSize.x = sprite.bounds.size.x;
      }
      if (desiredSize.y < sprite.bounds.size.y || drawMode == DrawMode.Crop) {
        desiredSize.y = sprite.bounds.size.y;
      }
    }

    /// <summary>
    /// Shader property IDs shared by all instances, filled once in Awake.
    /// </summary>
    private static System.Int32 ColorID;
    private static System.Int32 MainTexID;
    private Mesh mesh;
    private MaterialPropertyBlock myPropertyBlock;

    private Vector3[] vertices;
    private Vector2[] textureCoordinates;
    private int[] indices;
    /// <summary>
    /// U coordinates of the four vertical cut lines: the image's left edge, the inner sides of the
    /// left and right borders, and the image's right edge.
    /// </summary>
    private float texCoordX0;
    private float texCoordX1;
    private float texCoordX2;
    private float texCoordX3;
    /// <summary>
    /// Left edge of the sprite's image in texture pixels; zero unless the sprite is packed.
    /// </summary>
    private float imageX;
    private float texWidth;
    private float pixelsToUnits;
    private float unitsToPixels;
    /// <summary>
    /// Normalized pivot within the sprite bounds, and the world offset that puts that point of the
    /// desiredSize rectangle on the transform origin.
    /// </summary>
    private Vector2 pivot;
    private Vector2 pivotOffset;
    /// <summary>
    /// bounds.center is measured from the sprite's pivot, so a centered pivot gives 0.5 and a
    /// bottom-left pivot, whose center lies at half the size, gives 0. pivotOffset scales by
    /// desiredSize: pivot 0.5 and width 4 give -2, so the mesh spans -2 to 2. With no sprite the
    /// pivot resets and pivotOffset keeps its old value.
    /// </summary>
    private void UpdatePivot() {
      if (sprite == null) {
        this.pivot = new Vector2(0.5f, 0.5f);
      } else {
        this.pivot.x = 0.5f - sprite.bounds.center.x / sprite.bounds.size.x;
        this.pivot.y = 0.5f - sprite.bounds.center.y / sprite.bounds.size.y;
        this.pivotOffset = new Vector2(this.pivot.x * -this.desiredSize.x, this.pivot.y * -this.desiredSize.y);
      }
    }

    void resetCoordinates() {
      // UVs are worked out in texture pixels and positions in world units; the image starts as the
      // whole texture and narrows to textureRect for packed sprites. Other packing modes are
      // logged but handled the same way.
      var tex = this.sprite.texture;
      texWidth = tex.width;
      float texHeight = tex.height;
      imageX = 0;
      float imageY = 0;
      float imageWidth = texWidth;
      float imageHeight = texHeight;

      if (sprite.packed) {
        if (sprite.packingMode != UnityEngine.SpritePackingMode.Rectangle) {
          Debug.LogError("Unsupported packing mode");
        }
        imageX = sprite.textureRect.x;
        imageY = sprite.textureRect.y;
        imageWidth = sprite.textureRect.width;
        imageHeight = sprite.textureRect.height;
      }

      pixelsToUnits = sprite.bounds.size.x / sprite.rect.width;
      unitsToPixels = sprite.rect.width / sprite.bounds.size.x;
      // Refreshes pivotOffset against the desiredSize just clamped.
      UpdatePivot();

      // Texture 256 wide, sprite at x 64 and 128 wide, 0.01 units per pixel and leftBorder 0.2:
      // the cut is 20 pixels in, so texCoordX1 = 84 / 256 ≈ 0.328.
      texCoordX0 = imageX / texWidth;
      texCoordX1 = (imageX + leftBorder * unitsToPixels) / texWidth;
      texCoordX2 = (imageX + imageWidth - rightBorder * unitsToPixels) / texWidth;
      texCoordX3 = (imageX + imageWidth) / texWidth;
      var texCoordY0 = imageY / texHeight;
      var texCoordY1 = (imageY + bottomBorder * unitsToPixels) / texHeight;
      var texCoordY2 = (imageY + imageHeight - topBorder * unitsToPixels) / texHeight;
      var texCoordY3 = (imageY + imageHeight) / texHeight;

      // Extra size is split between opposite borders in proportion to their widths so the center
      // keeps its pixel size: image 1.0 units, borders 0.2 and 0.2 and desiredSize 2.0 give (2.0 -
      // 1.0 + 0.4) / 0.4 * 0.2 = 0.7 each, leaving the native 0.6 of center. An axis without
      // borders keeps them at zero and the center stretches.
      if (drawMode == DrawMode.StretchKeepCenter) {
        var centerWidth = imageWidth * pixelsToUnits;
        var centerHeight = imageHeight * pixelsToUnits;
        if (topBorder + bottomBorder > 0) {
          renderTopBorder = (desiredSize.y - centerHeight + topBorder + bottomBorder) / (topBorder + bottomBorder) * topBorder;
          renderBottomBorder = (desiredSize.y - centerHeight + topBorder + bottomBorder) / (topBorder + bottomBorder) * bottomBorder;
        } else {
          renderTopBorder = renderBottomBorder = 0;
        }
        if (leftBorder + rightBorder > 0) {
          renderLeftBorder = (desiredSize.x - centerWidth + leftBorder + rightBorder) / (leftBorder + rightBorder) * leftBorder;
          renderRightBorder = (desiredSize.x - centerWidth + leftBorder + rightBorder) / (leftBorder + rightBorder) * rightBorder;
        } else {
          renderLeftBorder = renderRightBorder = 0;
        }
      } else {
        renderTopBorder = topBorder;
        renderBottomBorder = bottomBorder;
        renderLeftBorder = leftBorder;
        renderRightBorder = rightBorder;
      }

      // One vertex line per outer edge and per nonzero border on each axis; with all four borders
      // that is a 4 by 4 grid, 16 vertices and 9 quads. Row indices must count up without gaps.
      if (drawMode == DrawMode.Stretch || drawMode == DrawMode.StretchEdges || drawMode == DrawMode.StretchKeepCenter) {
        // short mode: stretch and stretch edges.
        int vertRows = 2 +
          (bottomBorder == 0 ? 0 : 1) +
          (topBorder == 0 ? 0 : 1);
        int vertColumns = 2 +
          (leftBorder == 0 ? 0 : 1) +
          (rightBorder == 0 ? 0 : 1);
        int vertexCount = vertRows * vertColumns;
        ensureVertexCapacity(vertexCount);
        var extraEdges = drawMode == DrawMode.StretchEdges ?  true : false;

        // first rown along bottom.
        computeVertexRow(0, texCoordY0, 0, vertColumns, 0, vertColumns, 0, 1, false);
        int currentRow = 1;
        if (bottomBorder != 0) {
          // Passing repeatWidth 1 and no extra columns keeps computeVertexRow from adding seam or
          // remainder vertices, since any whole pixel count modulo 1 is zero.
          computeVertexRow(renderBottomBorder, texCoordY1, 1, vertColumns, 0, 
              vertColumns, 0, 1, false);
          ++currentRow;
        }

        // middle row has bottom and top borders;
        // top border has middle width.
        if (topBorder != 0) {
          computeVertexRow(desiredSize.y - renderTopBorder, texCoordY2, currentRow, vertColumns, 
              0, vertColumns, 0, 1, false);
          ++currentRow;
        }

        // last row along top;
        // top border has middle width.
        computeVertexRow(desiredSize.y, texCoordY3, currentRow, vertColumns, 
            0, vertColumns, 0, 1, false);

        // allocate the indices
        int indexRows = vertRows - 1;
        int indexColumns = vertColumns - 1;
        int indexSegments = indexRows * indexColumns;
        // StretchEdges drops the center quad: the middle band is marked short so computeIndexRow
        // skips its center, and later bands pass one short row so their index offsets move back by
        // that quad.
        if (extraEdges) {
          --indexSegments;
        }
        var indexCount = 6 * indexSegments;
        ensureIndexCapacity(indexCount);
        // Band between the two inner border lines: 1 when a bottom border line exists, else 0.
        var middleRow = 1 - (bottomBorder == 0 ? 1 : 0);
        var indexOffset = 0;
        for (int i = 0; i < indexRows; ++i) {
          var drawMiddle = i == middleRow && extraEdges;
          computeIndexRow(indexOffset, 
              i, 
              vertColumns,
              i > middleRow && extraEdges ? 1 : 0, 
              vertColumns,
              drawMiddle,
              false,
              false);
          // indexOffset holds the first vertex of the band's lower row; every row here has
          // vertColumns vertices.
          indexOffset += vertColumns;
        }
      } else if (drawMode == DrawMode.Tile || drawMode == DrawMode.TileEdges) {
        // long version: tile it
        var drawEdges = drawMode == DrawMode.TileEdges ? true : false;
        // Center height in whole texture pixels, the height of one vertical tile;
        // correctInvalidSettings keeps it at least one.
        var vertCenterTileInner = Mathf.RoundToInt(imageHeight - (bottomBorder + topBorder) * unitsToPixels);
        // Seam count: ceiling of fill pixels over tile pixels, minus one when the fill is exactly
        // one tile. Fill 120 and tile 50 give 3, with seams 0, 50 and 100 pixels above the bottom
        // border; the 20 leftover pixels get their own closing row.
        var vertCenterTileCount = Mathf.Max(
          (Mathf.RoundToInt( (desiredSize.y - bottomBorder - topBorder) * unitsToPixels) + 
          vertCenterTileInner - 1) / 
            vertCenterTileInner -
          (Mathf.RoundToInt( (desiredSize.y - bottomBorder - topBorder) * unitsToPixels) == vertCenterTileInner ? 1 : 0),
          0);
        // Each seam is two coincident rows, one ending a tile at texY2 and one starting the next
        // at texY1, so V can jump back without shared vertices.
        var vertRows = 
            2 + 
            (bottomBorder == 0 ? 0 : 1) +
            (topBorder == 0 ? 0 : 1) +
            vertCenterTileCount * 2;
        var vertColumns = 
            2 + 
            (leftBorder == 0 ? 0 : 1) +
            (rightBorder == 0 ? 0 : 1);
        if (Mathf.RoundToInt( (desiredSize.y - bottomBorder - topBorder) * unitsToPixels) % vertCenterTileInner != 0) {
          ++vertRows;
        }
        var horzCenterTileInner = Mathf.RoundToInt(imageWidth - (leftBorder + rightBorder) * unitsToPixels);
        // One more is subtracted because computeVertexRow places the first seam one tile in from
        // the left border rather than on it: fill 120 and tile 50 give 3 - 0 - 1 = 2 seams, at 50
        // and 100, plus a remainder vertex for the last 20 pixels.
        var horzCenterTileCount = Mathf.Max(
          (Mathf.RoundToInt( (desiredSize.x - leftBorder - rightBorder) * unitsToPixels) + 
          horzCenterTileInner - 1) /
            horzCenterTileInner -
          (Mathf.RoundToInt( (desiredSize.x - leftBorder - rightBorder) * unitsToPixels) == horzCenterTileInner ? 1 : 0) - 1,
          0);
        var horzColumns = 
          2 + 
          (leftBorder == 0 ? 0 : 1) +
          (rightBorder == 0 ? 0 : 1) +
          horzCenterTileCount * 2;
        if (Mathf.RoundToInt( (desiredSize.x - leftBorder - rightBorder) * unitsToPixels) % horzCenterTileInner != 0) {
          ++horzColumns;
        }
        // In TileEdges the center is cut from the middle rows, which keep only an outer and inner
        // vertex per nonzero side border.
        var shortRowWidth = 
          (leftBorder == 0 ? 0 : 2) +
          (rightBorder == 0 ? 0 : 2);

        // In TileEdges every row except the outer and inner lines of nonzero top and bottom
        // borders is short; in Tile none are.
        var shortRowsCount = drawEdges ? 
          vertRows - (bottomBorder != 0 ? 2 : 0) - (topBorder != 0 ? 2 : 0) : 0;
        var vertexCount = (
          vertRows - shortRowsCount) * horzColumns + 
          shortRowsCount * shortRowWidth;
        ensureVertexCapacity(vertexCount);

        // ROW at bottom.

        computeVertexRow(0, texCoordY0, 
            0, horzColumns, 0, shortRowWidth, 
            horzCenterTileCount, horzCenterTileInner,
            bottomBorder == 0 && drawEdges == true);
            
        var shortRow = (drawEdges == true && bottomBorder == 0) ? 1 : 0;

        var rowIndex = 1;
        if (bottomBorder != 0) {
          computeVertexRow(bottomBorder, texCoordY1, 
              rowIndex, horzColumns, shortRow, shortRowWidth, 
              horzCenterTileCount, horzCenterTileInner, 
              false);
          ++rowIndex;
        }

        for (int i = 0; i < vertCenterTileCount; ++i) {
          // The first seam's rows share their y with the bottom border row.
          computeVertexRow(bottomBorder + vertCenterTileInner * i * pixelsToUnits, texCoordY2, 
              rowIndex + i * 2, horzColumns, shortRow, shortRowWidth, 
              horzCenterTileCount, horzCenterTileInner,
              drawEdges);
          if (drawEdges == true ) {
            ++shortRow;
          }
          computeVertexRow(bottomBorder + vertCenterTileInner * i * pixelsToUnits, texCoordY1, 
              rowIndex + i * 2 + 1, horzColumns, shortRow, shortRowWidth, 
              horzCenterTileCount, horzCenterTileInner,
              drawEdges);
          if (drawEdges == true ) {
            ++shortRow;
          }
        }
        rowIndex += 2 * vertCenterTileCount;

        if (Mathf.RoundToInt( (desiredSize.y - bottomBorder - topBorder) * unitsToPixels) % vertCenterTileInner != 0) {
          // Closing row of the partial tile at the top of the fill; its V is the leftover pixel
          // count past the bottom of the center, e.g. 20 pixels when 120 are filled with 50-pixel
          // tiles.
          computeVertexRow(desiredSize.y - topBorder, 
              (
                (
                  Mathf.RoundToInt( (desiredSize.y - bottomBorder - topBorder) * unitsToPixels) % 
                vertCenterTileInner) + 
                imageY + bottomBorder * unitsToPixels) / texHeight, 
                  rowIndex, horzColumns, 
              shortRow, shortRowWidth, 
              horzCenterTileCount, horzCenterTileInner,
              drawEdges);
          ++rowIndex;
          if (drawEdges == true) {
            ++shortRow;
          }
        }
        if (topBorder != 0) {
          computeVertexRow(desiredSize.y - topBorder, texCoordY2, 
              rowIndex, horzColumns, shortRow, shortRowWidth, 
              horzCenterTileCount, horzCenterTileInner,
              false);
          ++rowIndex;
        }
        // Top row.
        computeVertexRow(desiredSize.y, texCoordY3,
            rowIndex, horzColumns, 
            shortRow, shortRowWidth, 
            horzCenterTileCount, horzCenterTileInner,
            topBorder == 0 && drawEdges == true);

        // Indices are next.
        // Need to count what kind we'll have.

        var indexRows = vertCenterTileCount +
            (Mathf.RoundToInt( (desiredSize.y - bottomBorder - topBorder) * unitsToPixels) % vertCenterTileInner != 0 ? 1 : 0);

        var indexRowsLong = vertCenterTileCount + 
            (vertCenterTileCount == indexRows ? 1 : 0);
        
        var indexColumns = 
            (leftBorder == 0 ? 0 : 1) + 
            (rightBorder == 0 ? 0 : 1) +
            horzCenterTileCount +
            1;

        var indexColumnsLong = 
            (leftBorder == 0 ? 0 : 1) + 
            (rightBorder == 0 ? 0 : 1);

        var fillCountFactor = 
            vertRows - (drawEdges ? shortRowsCount : indexRows) -
            (!drawEdges || bottomBorder != 0 || topBorder != 0 ? 1 : 0);
        if (drawEdges == true && bottomBorder != 0 && topBorder != 0) {
          --fillCountFactor;
        }

        // Segment counts must equal the quads computeIndexRow writes, since ensureIndexCapacity
        // sizes the array to exactly indexCount; fewer would overrun it and more would leave
        // trailing zero indices.
        var indexSegments =
            fillCountFactor * indexColumns +
            (drawEdges ? (Mathf.Max(indexRowsLong, indexRows) * indexColumnsLong) : 0);
        var indexCount = 6 * indexSegments;
        ensureIndexCapacity(indexCount);

        // vertexOffset follows the first vertex of each band's lower row, advancing by
        // shortRowWidth past short rows and horzColumns past full ones.
        shortRow = 0;
        var vertexOffset = 0;
        if (bottomBorder != 0) {
          computeIndexRow(
            0, 0, 
            horzColumns,
            0,
            shortRowWidth,
            drawEdges && bottomBorder == 0,
            false,
            indexRowsLong > 0);
          vertexOffset = horzColumns;
          rowIndex = 1;
        } else {
          rowIndex = 0;
          vertexOffset = 0;
        }
        // Each iteration steps the offset past two rows, matching the pair of rows written per
        // seam.
        for (int i = 0; i < indexRowsLong; ++i) {
          var isShortRow = drawEdges && (i > 0 || (bottomBorder == 0));
          var nextShortRow = !(i + 1 == indexRowsLong && indexRowsLong != vertCenterTileCount);
          computeIndexRow(
              vertexOffset,
              rowIndex + i,
              horzColumns,
              shortRow, 
              shortRowWidth,
              drawEdges, 
              isShortRow,
              nextShortRow);
          if (isShortRow) {
            vertexOffset += shortRowWidth;
          } else {
            vertexOffset += horzColumns;
          }
          if (drawEdges) {
            vertexOffset += shortRowWidth;
            ++shortRow;
          } else {
            vertexOffset += horzColumns;
          }
        }
        rowIndex += indexRowsLong;
        if (indexRowsLong != vertCenterTileCount) {
          if (drawEdges) {
            vertexOffset -= shortRowWidth;
          } else {
            vertexOffset -= horzColumns;
          }
        } else {
          var thisRowShort = drawEdges && indexRowsLong > 0;
          computeIndexRow(vertexOffset,
              rowIndex,
              horzColumns,
              shortRow, 
              shortRowWidth,
              drawEdges, 
              thisRowShort,
              true);
          ++rowIndex;
          if (thisRowShort) {
            vertexOffset += shortRowWidth;
          } else {
            vertexOffset += horzColumns;
          }
          if (drawEdges) {
            vertexOffset += shortRowWidth;
            ++shortRow;
          } else {
            vertexOffset += horzColumns;
          }
        }
        if (topBorder != 0) {
          computeIndexRow(vertexOffset,
              rowIndex,
              horzColumns,
              shortRow, 
              shortRowWidth,
              false, 
              false, false);
        }
      } else {
        // Crop draws one quad of the center region at native size, between the inner border lines
        // and shifted by pivotOffset; its size does not depend on desiredSize.
        ensureVertexCapacity(4);
        ensureIndexCapacity(6);

        vertices[0].x = leftBorder + pivotOffset.x;
        vertices[0].y = bottomBorder + pivotOffset.y;
        textureCoordinates[0].x = texCoordX1;
        textureCoordinates[0].y = texCoordY1;

        vertices[1].x = leftBorder + pivotOffset.x;
        vertices[1].y = imageHeight * pixelsToUnits - topBorder + pivotOffset.y;
        textureCoordinates[1].x = texCoordX1;
        textureCoordinates[1].y = texCoordY2;

        vertices[2].x = imageWidth * pixelsToUnits - rightBorder + pivotOffset.x;
        vertices[2].y = bottomBorder + pivotOffset.y;
        textureCoordinates[2].x = texCoordX2;
        textureCoordinates[2].y = texCoordY1;

        vertices[3].x = imageWidth * pixelsToUnits - rightBorder + pivotOffset.x;
        vertices[3].y = imageHeight * pixelsToUnits - topBorder + pivotOffset.y;
        textureCoordinates[3].x = texCoordX2;
        textureCoordinates[3].y = texCoordY2;

        // Vertices run bottom-left, top-left, bottom-right, top-right, so these triangles wind the
        // same way as makeRectIndices.
        indices[0] = 0;
        indices[1] = 1;
        indices[2] = 2;
        indices[3] = 2;
        indices[4] = 1;
        indices[5] = 3;
      }

      // Created once and reused; DontSave keeps the generated mesh out of saved scenes.
      if (mesh == null) {
        mesh = new Mesh();
        mesh.hideFlags = HideFlags.DontSave;
      }

      mesh.name = "Generated Nine Point Mesh (" + vertices.Length + " verts)";
      // Clear comes first because Mesh rejects fewer vertices while old triangles still refer to
      // higher indices.
      mesh.Clear();
      mesh.vertices = vertices;
      // No vertex colors; tint comes from the property block.
      mesh.colors = null;
      mesh.uv = textureCoordinates;
      mesh.triangles = indices;

      GetComponent<MeshFilter>().mesh = mesh;
    }

    /// <summary>
    /// Reallocates on any size change, not only growth, because the whole arrays go to the Mesh and
    /// extra entries would become vertices.
    /// </summary>
    void ensureVertexCapacity(int newVertexSize) {
      if (vertices == null || newVertexSize != vertices.Length) {
        vertices = new Vector3[newVertexSize];
        textureCoordinates = new Vector2[newVertexSize];
      }
    }

    void ensureIndexCapacity(int indexCount) {
      if (indices == null || indexCount != indices.Length) {
        indices = new int[indexCount];
      }
    }

    /// <summary>
    /// Writes the quads between a row and the row above. The index offset comes from rowIndex and
    /// shortRows alone, so each band lands in its own slot. isShort skips center quads,
    /// lastShortToo marks this row as short, nextShortToo the row above.
    /// </summary>
    void computeIndexRow(int vertexOffset, int rowIndex, int rowWidth, 
        int shortRows, int shortRowWidth,
        bool isShort, bool lastShortToo, bool nextShortToo) {
      var columnCount = (
          (leftBorder == 0 ? 0 : 1) +
          (rightBorder == 0 ? 0 : 1)
        );

      // Quads in a full band: side border quads plus one per tile, since tile vertices come in
      // pairs; 4 vertices with two borders give (4 - 2) / 2 + 2 = 3.
      var regularRowWidth = (rowWidth - columnCount) / 2 + columnCount;

      var indexOffset = ((rowIndex - shortRows) * regularRowWidth + 
          shortRows * columnCount) * 6;

      // The stride to the vertex above is this row's width for left-aligned vertices and the next
      // row's width for right-aligned ones, so the right quad may need a different stride.
      var currentRowWidth = isShort && lastShortToo ? shortRowWidth : rowWidth;
      if (leftBorder != 0) {
        makeRectIndices(currentRowWidth, vertexOffset, indexOffset);
        indexOffset += 6;
        ++vertexOffset;
      }
      // Steps two vertices per quad, skipping the zero-width gap between a seam's paired vertices.
      // Without a remainder column repeats is odd and the last step overshoots by one: 6 vertices
      // with two borders give repeats 3, quads at vertices 1 and 3, then offset 5 backs up to 4.
      if (!isShort) {
        var repeats = rowWidth - 1 - columnCount;
        for (int i = 0; i < repeats; i += 2) {
          makeRectIndices(currentRowWidth, vertexOffset, indexOffset);
          vertexOffset += 2;
          indexOffset += 6;
        }
        if (repeats % 2 == 1) {
          --vertexOffset;
        }
      } else {
        // A full row's center vertices are stepped over; a short row has none, so only the inner
        // left vertex is passed to reach the inner right one.
        if (!lastShortToo) {
          vertexOffset += rowWidth - 1 - columnCount;
        } else if (leftBorder != 0) {
          ++vertexOffset;
        }
        if (!nextShortToo) {
          currentRowWidth = rowWidth;
        } else {
          currentRowWidth = shortRowWidth;
        }
      }
      if (rightBorder != 0) {
        makeRectIndices(currentRowWidth, vertexOffset, indexOffset);
      }
    }

    /// <summary>
    /// Two triangles over the quad whose bottom-left is vertexOffset; rowWidth is the distance to
    /// the vertex directly above. Order is bottom-left, top-left, bottom-right, then bottom-right,
    /// top-left, top-right.
    /// </summary>
    void makeRectIndices(int rowWidth, int vertexOffset, int indexOffset) {
      indices[indexOffset] = vertexOffset ;
      indices[indexOffset + 1] = vertexOffset + rowWidth;
      indices[indexOffset + 2] = vertexOffset + 1;
      indices[indexOffset + 3] = indices[indexOffset + 2];
      indices[indexOffset + 4] = indices[indexOffset + 1];
      indices[indexOffset + 5] = vertexOffset + rowWidth + 1;
    }


    // Short rows means rows that have the center cut out
    // Repeat mode/count means vertical or horizontal tiling
    void computeVertexRow(float rowY, float texY, int rowIndex, int rowWidth, 
        int shortRows, int shortRowWidth, 
        int extraVertexColumns, int repeatWidth, bool isShort) {
      // Start of this row: all earlier rows, shortRows of them short and the rest full width.
      var vertexOffset = rowWidth * 
        (rowIndex - shortRows) + 
        shortRows * shortRowWidth;
      // Outer left vertex at x 0; a short row without a left border has no left vertices.
      if (leftBorder != 0 || !isShort) {
        vertices[vertexOffset].x = pivotOffset.x;
        vertices[vertexOffset].y = rowY + pivotOffset.y;
        textureCoordinates[vertexOffset].x = texCoordX0;
        textureCoordinates[vertexOffset].y = texY;
        ++vertexOffset;
      }
      if (leftBorder != 0) {
        vertices[vertexOffset].x = renderLeftBorder + pivotOffset.x;
        vertices[vertexOffset].y = rowY + pivotOffset.y;
        textureCoordinates[vertexOffset].x = texCoordX1;
        textureCoordinates[vertexOffset].y = texY;
        ++vertexOffset;
      }
      if (!isShort) {
        // Each seam writes two vertices at one x, ending the previous tile at texCoordX2 and
        // starting the next at texCoordX1; positions count whole tiles from the inner left border.
        for (int i = 0; i < extraVertexColumns; ++i) {
          vertices[vertexOffset].x = renderLeftBorder + 
              repeatWidth * (i + 1) * pixelsToUnits + 
              pivotOffset.x;
          vertices[vertexOffset].y = rowY + pivotOffset.y;
          textureCoordinates[vertexOffset].x = texCoordX2;
          textureCoordinates[vertexOffset].y = texY;
          ++vertexOffset;

          vertices[vertexOffset].x = renderLeftBorder + 
              repeatWidth * (i + 1) * pixelsToUnits + 
              pivotOffset.x;
          vertices[vertexOffset].y = rowY + pivotOffset.y;
          textureCoordinates[vertexOffset].x = texCoordX1;
          textureCoordinates[vertexOffset].y = texY;
          ++vertexOffset;
        }
        // When the fill is not a whole number of tiles, a vertex at the inner right border ends
        // the partial tile with U at the leftover pixels past the center's start.
        if (Mathf.RoundToInt((desiredSize.x - renderLeftBorder - renderRightBorder) * unitsToPixels) % repeatWidth != 0) {
          vertices[vertexOffset].x = desiredSize.x - renderRightBorder + pivotOffset.x;
          vertices[vertexOffset].y = rowY + pivotOffset.y;
          textureCoordinates[vertexOffset].x =
            (Mathf.RoundToInt((desiredSize.x - renderLeftBorder - renderRightBorder) * unitsToPixels) % repeatWidth + 
             imageX + renderLeftBorder * unitsToPixels) / texWidth;
          textureCoordinates[vertexOffset].y = texY;
          ++vertexOffset;
        }
      }
      if (rightBorder != 0) {
        vertices[vertexOffset].x = desiredSize.x - renderRightBorder + pivotOffset.x;
        vertices[vertexOffset].y = rowY + pivotOffset.y;
        textureCoordinates[vertexOffset].x = texCoordX2;
        textureCoordinates[vertexOffset].y = texY;
        ++vertexOffset;
      }

      // Outer right vertex; no increment follows because the row is complete.
      if (rightBorder != 0 || !isShort) {
        vertices[vertexOffset].x = desiredSize.x + pivotOffset.x;
        vertices[vertexOffset].y = rowY + pivotOffset.y;
        textureCoordinates[vertexOffset].x = texCoordX3;
        textureCoordinates[vertexOffset].y = texY;
      }
    }

    // This is helpful because the matrix will already be set to our transform location.
    public void OnDrawGizmosSelected() {
      // Local-space wire box matching the mesh extent: desiredSize shifted by pivotOffset.
      Gizmos.matrix = transform.localToWorldMatrix;
      Gizmos.DrawWireCube(new Vector3(
          desiredSize.x * 0.5f + pivotOffset.x, 
          desiredSize.y * 0.5f + pivotOffset.y, 0), 
        new Vector3(desiredSize.x, desiredSize.y));
    }

    #endregion Private Functions
  }
}
