/*
 * Builds the grid when the object wakes: one LineRenderer polyline traces the screen border and
 * every tile line, then one collider tile is spawned per cell. All sizes come from GameManager's
 * static screen and tile values.
 */
using UnityEngine;

public class DrawGrid : MonoBehaviour
{
    public GameObject tile_col;
    public GameObject MapDatas_Object;
    private LineRenderer line;

    /// <summary>
    /// Built from GameManager on each read, so it follows any later change to the counts.
    /// </summary>
    public Vector2 tile_num
    {
        get
        {
            return new Vector2(GameManager.tile_num_x, GameManager.tile_num_y);
        }
    }
    void Awake()
    {
        line = this.GetComponent<LineRenderer>();

        line.sortingLayerName = "Grid";
        line.sortingOrder = 1;

        drawLine();
        createTile();
    }//Awake()

    private void drawLine()
    {
        // Five border points, two per vertical line, one joining point and two per horizontal
        // line; a 3 by 2 grid needs 16.
        line.positionCount = (GameManager.tile_num_x + GameManager.tile_num_y) * 2 + 5 + 1;

        float width = GameManager.screen_width / 2;
        float height = GameManager.screen_height / 2;

        //  _
        // |☆|
        //  -
        line.SetPosition(0, new Vector2(width, height));
        line.SetPosition(1, new Vector2(-width, height));
        line.SetPosition(2, new Vector2(-width, -height));
        line.SetPosition(3, new Vector2(width, -height));
        line.SetPosition(4, new Vector2(width, height));

        int cnt = 5;
        int j = -1;     //直線の始点を調整するための変数
        int side = -1;  //正負の向きを調整するための変数
        
        for(int i=1;i<=GameManager.tile_num_x;i++)
        {
            // j flips each pass so lines run top to bottom, then bottom to top, so each joining
            // segment lies on the border and the single polyline draws no diagonal.
            j *= -1;

            line.SetPosition(cnt++, new Vector2(width - GameManager.tile_size*i , height * j));
            line.SetPosition(cnt++, new Vector2(width - GameManager.tile_size*i , -1*height * j));
        }

        // Moves to the left edge at the y where the last vertical line ended.
        line.SetPosition(cnt++, new Vector2(-width, -1 * height * j));

        // Row 0 lies on the top border; side flips so the rows alternate direction like the
        // verticals.
        for (int i=0;i<GameManager.tile_num_y;i++)
        {
            line.SetPosition(cnt++, new Vector2(width * side, height - GameManager.tile_size * i));
            line.SetPosition(cnt++, new Vector2(-width * side, height - GameManager.tile_size * i));

            side *= -1;
        }
    }//drawLine()

    private void createTile()
    {
        MapDatas_Object.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);

        for (int i=0;i<GameManager.tile_num_y;i++)
        {
            for(int j=0;j<GameManager.tile_num_x;j++)
            {
                GameObject col;
                col =Instantiate(
                    tile_col,
                    new Vector2(GameManager.screen_width / 2 - GameManager.screen_width + j * GameManager.tile_size + GameManager.tile_size / 2,
                    GameManager.screen_height / 2 - GameManager.screen_height + i * GameManager.tile_size + GameManager.tile_size / 2),
                    Quaternion.identity);

                col.transform.SetParent(this.transform);
                col.GetComponent<BoxCollider2D>().size = new Vector2(GameManager.tile_size,GameManager.tile_size);
                // Named column_row, such as 2_0 for the third column of the bottom row.
                col.name = j.ToString() + "_" + i.ToString();
            }
        }

        MapDatas_Object.transform.localPosition = new Vector3(0.0f, 0.6f, 0.0f);
    }
    // Update is called once per frame
    void Update()
    {
        
    }
}
