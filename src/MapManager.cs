/*
 * Runs a touch-driven map editor in which the tool chosen by editor_type paints or erases ground
 * chips under MapParent, or places, moves, removes or sets up buildings under BuildingParent. Each
 * piece is a child object named after its tile as "x_y". usedTileForBuilding maps every tile
 * covered by a put-down building to that building's name, and the placing, deleting and ground
 * painting methods consult it. A building being placed or moved is held in selected_map_chip and
 * enters the dictionary only through completeBuild. CreateJsonData serialises the layout to JSON,
 * which can be stored locally, kept as the temporary copy that OnEnable restores, or sent to the
 * server through db_manager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class MapManager : MonoBehaviour {

	public GameObject MapParent;
	public GameObject BuildingParent;

	//マップチップのプレハブ
	public GameObject map_chip_prefab;
 
	//複製するチップ
	public MapChipData map_chip_data;			

	//作るマップのマス
	public DrawGrid grid;

	//マップエディットのウィンドウ
	public MapEditWindow map_edit_window;
 
	public GameObject PowerWindow;
	public GameObject ServerSaveCompleteWindow;
 
	//キャラクターの色
	public ColorData color_data;

	//マップチップのマスター
	public MapChipMasterData map_chip_master;

	//マップが変わるタイプ
	public GameManager.MapType map_type;

    Sprite paint_sprite;

    //ステージに特殊チップが含まれているかを判定する
    public bool is_special_chip = false;

    /// <summary>
    /// Set true by the editing methods and cleared by the save methods and after the temporary map
    /// is restored.
    /// </summary>
    public bool is_change_map = false;

    public GameObject CheckLocalDataWindow;

	public GameObject circle_sprite;

	public GameManager game_manager;

    public AudioClip edit_bgm;
    
    public admob ad;

	public enum EditorType { MapSelect, MapPaint, MapDelete, ObjectPaint, ObjectDelete, Power, Other };
	/// <summary>
	/// OnEnable resets this to MapSelect, which has no case in the touch handlers, so taps do
	/// nothing until changeEditType picks a tool.
	/// </summary>
	public EditorType editor_type = EditorType.MapPaint;

	/// <summary>
	/// Result of the last checkBuid. It is false when the held building runs off the grid or
	/// overlaps a tile already in usedTileForBuilding, and completeBuild then discards the
	/// building.
	/// </summary>
	bool is_building_check = true;

	/// <summary>
	/// Last screen position handled, so a Moved touch that reports the same position is ignored.
	/// </summary>
	Vector2 old_tap_pos = new Vector2();
	
	/// <summary>
	/// Tile last painted in the current touch; _paintMapObject and deleteMap skip it until
	/// onEndProccess clears it on release.
	/// </summary>
	GameObject old_selected = null;
	/// <summary>
	/// Building currently held for placing, moving or power setup; its tiles are not in
	/// usedTileForBuilding while it is held.
	/// </summary>
	GameObject selected_map_chip = null;

	/// <summary>
	/// True while the power window is open; a tap outside any Window collider then closes it
	/// instead of selecting a building.
	/// </summary>
	bool is_power_window = false;

	/// <summary>
	/// Key is a tile name covered by a placed building, value is that building's name, which is its
	/// origin tile. Example: a 2 by 2 building at 3_4 adds 3_4, 4_4, 3_5 and 4_5, all mapped to
	/// 3_4.
	/// </summary>
	Dictionary<string, string> usedTileForBuilding = new Dictionary<string, string>();

	public DBManager db_manager;
	public MessageWindowManager message_window;
	public MessageWindowManager message_window_back_title;

	public GameObject Loading;

    /// <summary>
    /// Each opening starts from a clean state. The dictionary is cleared because OnDisable
    /// destroyed all tiles and buildings, and loadTempFile may then rebuild them.
    /// </summary>
    void OnEnable()
    {
        editor_type = EditorType.MapSelect;
        is_building_check = true;
        is_special_chip = false;
        is_change_map = false;
        ServerSaveCompleteWindow.SetActive(false);
        usedTileForBuilding.Clear();

        game_manager.OnBGM(edit_bgm);
        loadTempFile();
        ad.bannerHide();
    }

    /// <summary>
    /// Restores the temporary stage only when returning from a test play; otherwise
    /// CheckLocalDataWindow is shown. After a shared test play that was cleared, the map name
    /// window opens next. is_share_test_play is reset on every path, so it applies to one return
    /// only.
    /// </summary>
    void loadTempFile() {
      
		
        if (ES2.Exists("STAGES?tag=" + "temporary"))
        {
            if (GameData.old_game_mode == GameManager.GameMode.test_play)
            {
				createTempMap();
				// createTempMap repaints through the editing methods, which mark the map changed,
				// but the result matches what is stored, so the flag is cleared.
				is_change_map = false;
                if (GameData.is_share_test_play && GameData.is_test_play_clear)
                {
                    map_edit_window.onMapNameWindow();
                }
            }
            else {
                CheckLocalDataWindow.SetActive(true);
                GameData.is_test_play_clear = false;
            }
        }
        else {
            GameData.is_test_play_clear = false;
        }

        GameData.is_share_test_play = false;
    }

	/// <summary>
	/// Only the first touch is read, and each phase is dispatched with Input.mousePosition rather
	/// than touch.position.
	/// </summary>
	void Update () {

		if (Input.touchCount > 0) {
			
			Touch touch = Input.GetTouch (0);

			if (touch.phase == TouchPhase.Began) {
				onTapProccess (Input.mousePosition);
			}
			else if (touch.phase == TouchPhase.Moved) {
				onMoveProccess (Input.mousePosition);
			}
			else if (touch.phase == TouchPhase.Ended) {
				onEndProccess (Input.mousePosition);
			}
		}
	}

	/// <summary>
	/// On touch start the current tool acts on the tapped point. In ObjectPaint, selectBuild runs
	/// first so a tap on a placed building picks it up, and paintBuilding then creates a new one
	/// only when nothing is held.
	/// </summary>
	void onTapProccess(Vector2 tap_pos){

		switch (editor_type) {
		case EditorType.MapPaint:
			paintMap (tap_pos);
			break;
		case EditorType.MapDelete:
			deleteMap (tap_pos, MapParent);
			break;
		case EditorType.ObjectPaint:
			selectBuild (tap_pos);
			paintBuilding (tap_pos);
			break;
		case EditorType.ObjectDelete:
			deleteBuild (tap_pos);
			break;
		case EditorType.Power:
			tapPowerBuilding (tap_pos);
			break;
		}

		old_tap_pos = tap_pos;
	}

	/// <summary>
	/// Dragging paints or erases tile by tile and drags a held building; the delete and power tools
	/// ignore movement.
	/// </summary>
	void onMoveProccess(Vector2 tap_pos){

		if (old_tap_pos == tap_pos) {
			return;
		}

		old_tap_pos = tap_pos;

		switch (editor_type) {
		case EditorType.MapPaint:
			paintMap (tap_pos);
			break;
		case EditorType.MapDelete:
			deleteMap (tap_pos, MapParent);
			break;
		case EditorType.ObjectPaint:
			moveBuilding (tap_pos);
			break;
		case EditorType.ObjectDelete:
			break;
		}
	
	}

	/// <summary>
	/// Clearing old_selected lets the same tile be painted again on the next touch; the tool cases
	/// do nothing.
	/// </summary>
	void onEndProccess(Vector2 tap_pos){

		old_selected = null;

		switch (editor_type) {
		case EditorType.MapPaint:
			break;
		case EditorType.MapDelete:
			break;
		case EditorType.ObjectPaint:
			break;
		case EditorType.ObjectDelete:
			break;
		}
	

	}

	/// <summary>
	/// Paints the chosen ground chip on the tapped tile. A tile inside a building's footprint is
	/// hidden instead when it lies in the building's first two rows from its origin, the same rule
	/// deleteMapChipUnderBuilding applies.
	/// </summary>
	void paintMap(Vector2 pos){
		var map = 	_paintMapObject (pos, MapParent);
	
		if (map == null) {
			return;
		}

		if (usedTileForBuilding.ContainsKey (map.name)) {
			var building_chip = BuildingParent.transform.Find (usedTileForBuilding [map.name]).gameObject.GetComponent<MapChipData> ();
		
			var map_tile_pos = getTileNameToVector (map.name);
			var old_tile_pos = getTileNameToVector (building_chip.name);
			// Example: for a building at 3_4, a tile in row 4 gives 4.1 < 6 and row 5 gives 5.1 <
			// 6, so both stay hidden; row 6 gives 6.1 < 6, false, so it is painted.
			if (map_tile_pos.y + 0.1f < old_tile_pos.y + 2) {
				map.SetActive (false);
				return;
			}
		}
		map.SetActive (true);
		map.GetComponent<SpriteRenderer> ().sprite = map_chip_data.sprite;
		// Ground chips are always stored as one tile by one, whatever the sprite size.
		map.GetComponent<MapChipData> ().init (map_chip_data.num, map_chip_data.sprite, 1, 1);
		//ステージに特殊チップがあるのかを保存する
		if (map_chip_data.num % 1000 >= map_chip_master.special_number) {
			is_special_chip = true;
		}
        is_change_map = true;
	}

	/// <summary>
	/// Hides the ground chip named after the tapped tile instead of destroying it, so
	/// _paintMapObject can reuse it.
	/// </summary>
	void deleteMap(Vector2 pos, GameObject Parent){
		GameObject map_tile = getTapTarget (pos, "Tiles");

		if (map_tile == null || map_tile == old_selected) {
			return;
		}

		var pos_num = getTileNameToVector (map_tile.name);

		if (!Parent.transform.Find(map_tile.name)) {
			return;
		}
		Parent.transform.Find(map_tile.name).gameObject.SetActive (false);
        is_change_map = true;

	}

	/// <summary>
	/// Creates a building from the chosen chip on the tapped tile and holds it in
	/// selected_map_chip; it does nothing while another building is held. The new building starts
	/// at hp 0 with max_hp taken from the master entry's min_hp, and DeselectChip clears the
	/// palette choice. It is then aligned, outlined, sized and checked for fit, but it is committed
	/// to usedTileForBuilding only by completeBuild.
	/// </summary>
	void paintBuilding(Vector2 pos){
		if (selected_map_chip != null) {
			return;
		}
		selected_map_chip = _paintMapObject (pos, BuildingParent);

		if (selected_map_chip == null) {
			return;
		}

		selected_map_chip.GetComponent<MapChipData> ().init (map_chip_data.num, map_chip_data.sprite, map_chip_data.x, map_chip_data.y);
		selected_map_chip.GetComponent<SpriteRenderer>().sprite = map_chip_data.sprite;
		selected_map_chip.GetComponent<SpriteRenderer>().sortingOrder = 10;


		var num = map_chip_data.num % 1000;

		if (num >= map_chip_master.special_number) {
			is_special_chip = true;
		}

		selected_map_chip.GetComponent<MapChipData> ().max_hp = MapChipMasterData.build_chip [map_type] [map_chip_data.num].min_hp;
		selected_map_chip.GetComponent<MapChipData> ().hp = 0;
		map_edit_window.DeselectChip ();


		adjustPivot ();
		enableSelectLine ();
		changeBuildCollider ();
		checkBuid ();
		enableCircleSprite ();

	}
	/// <summary>
	/// Moves the held building to the tile under the finger and renames it after that tile, so its
	/// name stays its origin; checkBuid then tints it dark red if it no longer fits.
	/// </summary>
	void moveBuilding(Vector2 pos){
		GameObject map_tile = getTapTarget (pos, "Tiles");

		if (map_tile == null || selected_map_chip == null) {
			return;
		}
		selected_map_chip.transform.localPosition = map_tile.transform.localPosition;
		selected_map_chip.name = map_tile.name;
		adjustPivot ();
		checkBuid ();
	}

	/// <summary>
	/// Shifts the building by its sprite pivot minus 16 pixels, at 100 pixels per unit. Example: a
	/// pivot of (16, 16) leaves it in place, while (32, 16) moves it 0.16 units right. The offset
	/// is added to the current position, so it must run once after each reposition.
	/// </summary>
	void adjustPivot(){
		Vector3 offset = selected_map_chip.GetComponent<SpriteRenderer> ().sprite.pivot;
		offset.x -= 16;
		offset.y -= 16;
		offset.z = 0;
		selected_map_chip.transform.localPosition += offset / 100;
	}

	/// <summary>
	/// Sizes the box collider to the sprite's bounds so a tap anywhere on the sprite hits it.
	/// </summary>
	void changeBuildCollider () {
		selected_map_chip.GetComponent<BoxCollider2D> ().size = selected_map_chip.GetComponent<SpriteRenderer> ().sprite.bounds.size;

	}

	/// <summary>
	/// Puts down the held building. If checkBuid finds it off the grid or overlapping, it is hidden
	/// and dropped. Otherwise each of its tiles is recorded in usedTileForBuilding, the ground
	/// under its first two rows is hidden, and the selection outline and any circle are turned off.
	/// </summary>
	void completeBuild(){

		if (selected_map_chip == null) {
			return;
		}

		var tile_list = checkBuid ();

		// checkBuid returns null in this case, so the flag must be tested before the list is used.
		if (!is_building_check) {
			selected_map_chip.SetActive (false);
			selected_map_chip = null;
			return;
		}

		foreach (string tile in tile_list) {
			// Add meets no existing key here, because checkBuid has just rejected any overlap.
			usedTileForBuilding.Add (tile, selected_map_chip.name);
			deleteMapChipUnderBuilding (selected_map_chip.name, tile);
		}

		selected_map_chip.transform.Find ("Line").gameObject.SetActive (false);

		if (selected_map_chip.transform.Find ("circle")) {
			selected_map_chip.transform.Find ("circle").gameObject.SetActive (false);
		}
		selected_map_chip = null;
        is_change_map = true;


	}
	/// <summary>
	/// Hides the ground tile when it is less than two rows above the building's origin row.
	/// Example: with origin 3_4, tile 3_5 gives 1 and is hidden, while tile 3_6 gives 2 and is
	/// kept.
	/// </summary>
	void deleteMapChipUnderBuilding (string map_chip, string tile) {
		var chip_num = getTileNameToVector (map_chip);
		var tile_num = getTileNameToVector (tile);

		if (MapParent.transform.Find (tile) && tile_num.y - chip_num.y < 2) {
			MapParent.transform.Find (tile).gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// Tints the held building in its owner's color, then tests whether its x by y footprint from
	/// its origin fits inside grid.tile_num and avoids every tile in usedTileForBuilding. It
	/// returns the footprint tile names, or null with is_building_check false and a dark red tint.
	/// </summary>
	List<string> checkBuid(){
		selected_map_chip.GetComponent<SpriteRenderer> ().color = color_data.character_color[(int)selected_map_chip.GetComponent<MapChipData>().owner];
		is_building_check = true;
		MapChipData chipdata = selected_map_chip.GetComponent<MapChipData> ();
		var origin_pos = getTileNameToVector (selected_map_chip.name);
		var tiles_num = grid.tile_num;
		List<string> name_list = new List<string> ();

		// Example: with tile_num.x of 10, a 2-wide building at x 8 passes because 8 + 2 is not
		// above 10, while one at x 9 fails.
		if (origin_pos.x + chipdata.x > tiles_num.x || origin_pos.y + chipdata.y > tiles_num.y) {
			is_building_check = false;
			selected_map_chip.GetComponent<SpriteRenderer> ().color = new Color (0.5f, 0f, 0f, 1);
			return null;
		}

		for (int i = 0; i < chipdata.y; i++) {
			for (int j = 0; j < chipdata.x; j++) {
				// Names are built in the same "x_y" form as the tile objects, x first.
				string name = (origin_pos.x + j).ToString () + "_" + (origin_pos.y + i).ToString ();

				if (usedTileForBuilding.ContainsKey (name)) {
					is_building_check = false;
					selected_map_chip.GetComponent<SpriteRenderer> ().color = new Color (0.5f, 0f, 0f, 1);
					break;
				}
				name_list.Add (name);
			}
		}

		if (!is_building_check) {
			return null;
		}
		return name_list;
	}

	/// <summary>
	/// Picks up the placed building under the tap. A tap on the held building itself changes
	/// nothing, and a tap off the grid or on a free tile puts the held building down. Otherwise any
	/// other held building is put down first, and the tapped one is shown again as the held
	/// building with its outline and circle.
	/// </summary>
	void selectBuild(Vector2 pos){

		GameObject map_tile = getTapTarget (pos, "Tiles");


		if (getTapTarget (pos, "Building") == selected_map_chip) {
			return;
		}
		if (map_tile == null) {
			completeBuild ();
			return;
		}

		if (!usedTileForBuilding.ContainsKey(map_tile.name)) {
			completeBuild ();
			return;
		}

		string build_name = usedTileForBuilding [map_tile.name];

		if (selected_map_chip != null && selected_map_chip.name != build_name) {
			completeBuild ();
		}

		// deleteBuild frees the tapped building's tiles, hides it and clears selected_map_chip;
		// the next lines bring it back as the held building, so it can be moved over its own
		// former tiles.
		deleteBuild (pos);

		selected_map_chip = BuildingParent.transform.Find (build_name).gameObject;
		selected_map_chip.SetActive (true);
		is_building_check = true;
		enableSelectLine ();
		enableCircleSprite ();
	}

	/// <summary>
	/// Frees every tile of the building under the tap and hides it. The footprint is worked out
	/// again from the sprite size at 32 pixels per tile and 100 pixels per unit: a 0.64 by 0.32
	/// unit sprite is 2 by 1 tiles. A tap on a free tile puts down the building in hand.
	/// </summary>
	void deleteBuild(Vector2 pos){

		// A tap that hits no tile does nothing here, whereas selectBuild would put the held
		// building down.
		GameObject map_tile = getTapTarget (pos, "Tiles");
		if (map_tile == null) {
			return;
		}

		if (!usedTileForBuilding.ContainsKey (map_tile.name)) {
			completeBuild ();
			return;
		}

		string build_name = usedTileForBuilding [map_tile.name];

		selected_map_chip = BuildingParent.transform.Find (build_name).gameObject;

		var size = new Vector2 (0, 0);
		size.x = Mathf.RoundToInt ( selected_map_chip.GetComponent<SpriteRenderer>().sprite.bounds.size.x * 100 / 32) ;
		size.y = Mathf.RoundToInt ( selected_map_chip.GetComponent<SpriteRenderer>().sprite.bounds.size.y * 100 / 32) ;

		var origin_pos = getTileNameToVector (selected_map_chip.name);

		for (int i = 0; i < Mathf.RoundToInt (size.y); i++) {
			for (int j = 0; j < Mathf.RoundToInt (size.x); j++) {
				string key = (origin_pos.x + j).ToString () + "_" + (origin_pos.y + i).ToString ();
				if (usedTileForBuilding.ContainsKey (key)) {
					usedTileForBuilding.Remove (key);
				}
			}
		}

		selected_map_chip.SetActive (false);
		selected_map_chip = null;
        is_change_map = true;
    }

	/// <summary>
	/// With the power window open, a tap outside any Window collider closes it and goes no further.
	/// Otherwise the tapped building is picked up; if there is none, power setting ends, and if
	/// there is one the window opens on it.
	/// </summary>
	void tapPowerBuilding(Vector2 pos){
		if(is_power_window){
			if (getTapTarget (pos, "Window") == null) {
				endPowerSetting ();
			}
			return;
		}

		selectBuild (pos);

		if (selected_map_chip == null) {
			endPowerSetting ();
			return;
		}

		is_power_window = true;
		PowerWindow.SetActive (true);
		PowerWindow.GetComponent<PowerWindowManager> ().init (selected_map_chip);
        is_change_map = true;

    }

	/// <summary>
	/// Puts down any held building and closes the power window through its WindowAnimation if the
	/// window is active.
	/// </summary>
	public void endPowerSetting(){
		is_power_window = false;
		if(selected_map_chip != null){
			completeBuild ();
		}
		if (PowerWindow.activeSelf) {
			PowerWindow.GetComponent<WindowAnimation> ().closeWindow ();		
		}
	}

	/// <summary>
	/// Draws the outline as a closed rectangle of five points, the fifth repeating the first, at
	/// 0.32 units per tile of the sprite's size in each direction. Example: a sprite 2 tiles wide
	/// and 1 tall gives corners at x of plus or minus 0.64 and y of plus or minus 0.32.
	/// </summary>
	void enableSelectLine(){

		var size = new Vector2 (0, 0);
		size.x = Mathf.RoundToInt ( selected_map_chip.GetComponent<SpriteRenderer>().sprite.bounds.size.x * 100 / 32) ;
		size.y = Mathf.RoundToInt ( selected_map_chip.GetComponent<SpriteRenderer>().sprite.bounds.size.y * 100 / 32) ;
		var Line = selected_map_chip.transform.Find ("Line").GetComponent<LineRenderer> ();
		var tmp_size = 0.32f;
		Line.gameObject.SetActive (true);
		Line.SetPosition (0, new Vector3 (tmp_size * size.x, tmp_size * size.y, 0));
		Line.SetPosition (1, new Vector3 (-tmp_size * size.x, tmp_size * size.y, 0));
		Line.SetPosition (2, new Vector3 (-tmp_size * size.x, -tmp_size * size.y, 0));
		Line.SetPosition (3, new Vector3 (tmp_size * size.x, -tmp_size * size.y, 0));
		Line.SetPosition (4, new Vector3 (tmp_size * size.x, tmp_size * size.y, 0));
		Line.sortingLayerName = "Select";
		Line.sortingOrder = 10;

	}

	/// <summary>
	/// A building whose id has 4 or 6 as its last two digits gets a pooled circle sprite as a child
	/// named circle; others hide any circle they have. completeBuild looks the child up by that
	/// name to hide it.
	/// </summary>
	void enableCircleSprite(){
		var type_num = selected_map_chip.GetComponent<MapChipData>().num % 100;
		if(type_num == 4 || type_num == 6) {
			var circle = ObjectPool.instance.GetGameObject (circle_sprite,selected_map_chip.transform.position,Quaternion.identity);

			circle.transform.SetParent (selected_map_chip.transform);
			circle.name = "circle";
		} else {
			if (selected_map_chip.transform.Find ("circle")) {
				selected_map_chip.transform.Find ("circle").gameObject.SetActive (false);
			} 

		}
	}

	/// <summary>
	/// Returns the object to draw on the tapped tile under Parent, or null when no chip is chosen,
	/// no tile was hit, or the tile was just painted in this touch. It reuses the child already
	/// named after the tile, else the first inactive child, and instantiates the prefab only when
	/// neither exists. The object is then renamed after the tile, activated and put on the layer
	/// named like Parent.
	/// </summary>
	GameObject _paintMapObject(Vector2 pos, GameObject Parent){

		GameObject map_tile = getTapTarget (pos, "Tiles");

		if (map_chip_data.sprite == null) {
			return null;
		}

		if (map_tile == null || map_tile == old_selected) {
			return null;
		}

		GameObject map = null;
		bool pull = false;
		if (Parent.transform.Find (map_tile.name)) {
			map = Parent.transform.Find (map_tile.name).gameObject;	
			map.transform.position = new Vector2 (map_tile.transform.position.x, map_tile.transform.position.y);
		} else {

			foreach (Transform child in Parent.transform) {

				if (child.gameObject.activeInHierarchy == false) {
					map = child.gameObject;
					pull = true;
					break;
				}
			}

			if (!pull) {
				map = Instantiate (map_chip_prefab, new Vector2 (map_tile.transform.position.x, map_tile.transform.position.y), Quaternion.identity);
				map.transform.SetParent (Parent.transform);
			} else {
				map.transform.position = new Vector2 (map_tile.transform.position.x, map_tile.transform.position.y);
			}
		}
		map.name = map_tile.name;

		map.SetActive(true);
		old_selected = map_tile;


		map.layer = LayerMask.NameToLayer (Parent.name);
		return map;
	}

	/// <summary>
	/// Parses "x_y" into a vector, so "3_4" gives (3, 4); a name without an underscore or with
	/// non-numeric parts throws.
	/// </summary>
	Vector2 getTileNameToVector(string name){
		string [] buf = name.Split ('_');
		return new Vector2(int.Parse(buf[0]),int.Parse(buf[1]));
	}

	/// <summary>
	/// Converts the screen point to world space and returns the collider of the named layer at that
	/// point, or null. OverlapPoint first requires some collider there on any layer, and the
	/// zero-length raycast with a layer mask then picks the one on the requested layer.
	/// </summary>
	GameObject getTapTarget (Vector2 pos,string layer) {
		//layerMaskを取得して、タップ座標から検索する
		Vector2 worldObjectPosition = Camera.main.ScreenToWorldPoint (pos);
		Collider2D hit = Physics2D.OverlapPoint (worldObjectPosition);

		if (hit) {
			RaycastHit2D raycastHit = Physics2D.Raycast (
				worldObjectPosition,
				-Vector2.up, 
				0, 
				1 << LayerMask.NameToLayer (layer)
			);
			if (raycastHit) {
				return raycastHit.collider.gameObject;
			}
		}
		return null;
	}



	public void changeEditType(EditorType type){
		editor_type = type;
	}

	/// <summary>
	/// Converts the current map to map_type. Every active chip with a special id is hidden. Every
	/// other chip keeps the last two digits of its id but gets the id, sprite and tile size for the
	/// new type: with last digits 5, a ground chip becomes map_number + getMapNumber(map_type) + 5.
	/// Buildings are handled the same way using build_number.
	/// </summary>
	public void changeMapToAdapt() {
		foreach(Transform child in MapParent.transform) {
			if (child.gameObject.activeSelf) {
				if (child.GetComponent<MapChipData> ().num % 1000 >= map_chip_master.special_number) {
					child.gameObject.SetActive (false);
				} else {
					
					//ここに入るという事は、テクスチャを変えなければならないという事
					var type_num = child.GetComponent<MapChipData> ().num % 100;
					var now_num = map_chip_master.map_number + map_chip_master.getMapNumber (map_type) + type_num;
					child.GetComponent<MapChipData> ().num = now_num;
					child.GetComponent<MapChipData> ().sprite = MapChipMasterData.map_chip [map_type] [now_num].sprite;
					child.GetComponent<SpriteRenderer>().sprite = child.GetComponent<MapChipData> ().sprite;
					var size = child.GetComponent<MapChipData> ().sprite.bounds.size;
					child.GetComponent<MapChipData> ().x = Mathf.RoundToInt (size.x * 100 / 32);
					child.GetComponent<MapChipData> ().y = Mathf.RoundToInt (size.y * 100 / 32);
				}
			}
		}

		foreach(Transform child in BuildingParent.transform) {
			if (child.gameObject.activeSelf) {
				if (child.GetComponent<MapChipData> ().num % 1000 >= map_chip_master.special_number) {
					child.gameObject.SetActive (false);
					// Its tiles are freed, as deleteBuild does.
					foreach (string key in new List<string> (usedTileForBuilding.Keys)) {
						if (usedTileForBuilding [key] == child.name) {
							usedTileForBuilding.Remove (key);
						}
					}
				} else {

					//ここに入るという事は、テクスチャを変えなければならないという事
					var type_num = child.GetComponent<MapChipData> ().num % 100;
					var now_num = map_chip_master.build_number + map_chip_master.getMapNumber (map_type) + type_num;
					child.GetComponent<MapChipData> ().num = now_num;
					child.GetComponent<MapChipData> ().sprite = MapChipMasterData.build_chip [map_type] [now_num].sprite;
					child.GetComponent<SpriteRenderer>().sprite = child.GetComponent<MapChipData> ().sprite;
					var size = child.GetComponent<MapChipData> ().sprite.bounds.size;
					child.GetComponent<MapChipData> ().x = Mathf.RoundToInt (size.x * 100 / 32);
					child.GetComponent<MapChipData> ().y = Mathf.RoundToInt (size.y * 100 / 32);
				}
			}
		}

        // No special chips remain after both passes, so the flag is cleared.
        is_special_chip = false;
        is_change_map = true;
    }

    /// <summary>
    /// True only when at least one active building belongs to the player and at least one belongs
    /// to an owner other than the player and none; unowned buildings count toward neither.
    /// </summary>
    public bool checkPowerSetting()
    {
        bool is_our_chip = false;
        bool is_enemy_chip = false;
        //チェックする項目は２つ、設定ありで自分の物とそうでないものがあるか
        //もう一つはエネミーカラーの物が一つあるか
        foreach (Transform child in BuildingParent.transform) {
            if (child.gameObject.activeSelf)
            {

                if(child.GetComponent<MapChipData>().owner == OwnerDatas.Owner.player)
                {
                    is_our_chip = true;
                }
                else if(child.GetComponent<MapChipData>().owner != OwnerDatas.Owner.none)
                {
                    is_enemy_chip = true;
                }

            }
		}

        if(is_our_chip && is_enemy_chip)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Counts the active chips first to size the arrays, then fills them in the same child order.
    /// Each piece is stored by tile name with its id reduced to its last three digits, and
    /// buildings also carry owner, max_hp and hp; createTempMap rebuilds full ids by adding the
    /// type offsets again.
    /// </summary>
    public string CreateJsonData()
    {
        MapJsonData data = new MapJsonData();
        data.map_type = map_type;

        int mapchip_num = 0;
        int building_num = 0;

        foreach (Transform child in MapParent.transform)
        {
            if (child.gameObject.activeSelf)
            {
                mapchip_num++;
            }
        }

        foreach (Transform child in BuildingParent.transform)
        {
            if (child.gameObject.activeSelf)
            {
                building_num++;
            }
        }

        data.setMapchipArrayNum(mapchip_num);
        data.setBuildingArrayNum(building_num);


        //ここから書き出し
        var forP = 0; 
        foreach (Transform child in MapParent.transform)
        {
            if (child.gameObject.activeSelf)
            {
                // Example: an id of 1205 is written as 1205 % 1000, which is 205.
                data.m_i[forP] = child.GetComponent<MapChipData>().num % 1000;
                data.m_t[forP] = child.name;
                forP++;
            }
        }
        forP = 0;

        foreach (Transform child in BuildingParent.transform)
        {
            if (child.gameObject.activeSelf)
            {
                data.b_i[forP] = child.GetComponent<MapChipData>().num % 1000;
                data.b_t[forP] = child.name;
                data.o[forP] = child.GetComponent<MapChipData>().owner;
                data.b_mh[forP] = child.GetComponent<MapChipData>().max_hp;
                data.b_h[forP] = child.GetComponent<MapChipData>().hp;
                forP++;
            }
        }

        return JsonUtility.ToJson(data);
    }

    /// <summary>
    /// Stores the stage under the next number of the saved counter, which starts from 0 when
    /// absent, then saves the counter. Example: a counter of 3 stores the stage as tag 4 and saves
    /// 4.
    /// </summary>
    public void saveMapToLocal(string json)
    {
        int count = 0;
        if (ES2.Exists("DATAS?tag=" + "save_stage_count"))
        {
            count = ES2.Load<int>("DATAS?tag=" + "save_stage_count");
        }

        count++;

        ES2.Save(json, "STAGES?tag=" + count.ToString());

        ES2.Save(count, "DATAS?tag=" + "save_stage_count");

        is_change_map = false;

    }


    /// <summary>
    /// There is only one temporary stage; each save overwrites it, and loadTempFile restores it
    /// when the editor opens.
    /// </summary>
    public void saveMapToTemporary(string json)
    {
        ES2.Save(json, "STAGES?tag=" + "temporary");
        is_change_map = false;

    }

    public void deleteMapToTemporary()
    {
        ES2.Delete("STAGES?tag=" + "temporary");
    }

	/// <summary>
	/// サーバーにステージセーブをする関数
	/// </summary>
    public void saveMapToSerever(string name,string json)
    {

        // An upload starts only while no server operation is running; the loading screen stays up
        // until _saveMap sees the result.
        if (GameData.server_save_state == GameManager.ServerStatus.none)
        {
			Loading.SetActive (true);
            db_manager.saveMap(name,json);
            GameData.share_json = json;
            StartCoroutine(_saveMap()); 
        }
    }

    /// <summary>
    /// Polls once per frame until the state becomes map_save, which shows the completion window and
    /// deletes the temporary stage, or back_title. It then hides loading and resets the state to
    /// none so another save or sendGood can run; any other state keeps it waiting.
    /// </summary>
    IEnumerator _saveMap() {

        while (true) {

            if (GameData.server_save_state == GameManager.ServerStatus.map_save) {
                ServerSaveCompleteWindow.SetActive(true);
				deleteMapToTemporary ();
                break;
            }else if (GameData.server_save_state == GameManager.ServerStatus.back_title) {
                break;
            }

            yield return new WaitForEndOfFrame();
        }

		Loading.SetActive (false);
        is_change_map = false;
        GameData.server_save_state = GameManager.ServerStatus.none;

    }

    public void sendGood() {
        // Like a save, it is skipped while a server operation is in progress.
        if (GameData.server_save_state == GameManager.ServerStatus.none) {
            db_manager._sendGood();
        }
    }

    public void loadMaps() {
        db_manager.loadMapByID(1);
    }


	/// <summary>
	/// Rebuilds the temporary stage by replaying edits: for each saved piece, map_chip_data is set
	/// from the master entry and paintMap or paintBuilding is called at that tile's screen
	/// position, so the same hit tests, reuse of hidden children and footprint rules apply. Every
	/// saved tile name must exist as a child of the grid, and those tiles must be hittable on
	/// screen.
	/// </summary>
	public void createTempMap(){

		var json = ES2.Load<string> ("STAGES?tag=" + "temporary");

		MapJsonData data = JsonUtility.FromJson<MapJsonData>(json);

		GameObject tile_parent = grid.gameObject;

		map_edit_window.changeMap (((int)data.map_type).ToString());

		for (int i = 0; i < data.m_i.Length; i++) {

			var position = tile_parent.transform.Find (data.m_t [i]).transform.position;
			// The full id is rebuilt from the stored last three digits plus the type and ground
			// offsets, reversing the % 1000 in CreateJsonData.
			var num = map_chip_master.getMapNumber (map_type) + map_chip_master.map_number + data.m_i [i];

			map_chip_data.sprite = MapChipMasterData.map_chip [map_type] [num].sprite;
			map_chip_data.num = MapChipMasterData.map_chip [map_type] [num].id;
			var size = map_chip_data.sprite.bounds.size;
			map_chip_data.x = Mathf.RoundToInt (size.x * 100 / 32);;
			map_chip_data.y = Mathf.RoundToInt (size.y * 100 / 32);;


			paintMap (Camera.main.WorldToScreenPoint(position));

		}

		for (int i = 0; i < data.b_i.Length; i++) {

			var position = tile_parent.transform.Find (data.b_t [i]).transform.position;
			var num = map_chip_master.getMapNumber (map_type) +map_chip_master.build_number + data.b_i [i];

			map_chip_data.sprite = MapChipMasterData.build_chip [map_type] [num].sprite;
			map_chip_data.num = MapChipMasterData.build_chip [map_type] [num].id;

			var size = map_chip_data.sprite.bounds.size;

			map_chip_data.x = Mathf.RoundToInt (size.x * 100 / 32);;
			map_chip_data.y = Mathf.RoundToInt (size.y * 100 / 32);;


			// paintBuilding does nothing while a building is held, so the selection is cleared
			// before each one; completeBuild at the end records its tiles.
			selected_map_chip = null;
			paintBuilding (Camera.main.WorldToScreenPoint(position));
			var building_data = selected_map_chip.GetComponent<MapChipData> ();
			building_data.max_hp = data.b_mh [i];
			building_data.hp = data.b_h [i];
			building_data.owner = data.o [i];
			selected_map_chip.GetComponent<SpriteRenderer> ().color = color_data.character_color[(int)data.o[i]];
			completeBuild ();
		}

	}

	/// <summary>
	/// Destroys every tile and building when the editor closes; OnEnable clears usedTileForBuilding
	/// to match, and the stage can come back only from saved JSON.
	/// </summary>
	void OnDisable(){
        ad.bannerShow();
		foreach (Transform map in MapParent.transform) {
			Destroy (map.gameObject);
		}

		foreach (Transform map in BuildingParent.transform) {
			Destroy (map.gameObject);
		}
	} 

}
