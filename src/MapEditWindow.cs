/*
 * Drives the map editor's palette panel. changeMode builds a row of icon buttons for the current
 * edit mode, and OnButton routes each press by map_manager.editor_type to map switching, chip
 * selection or the save, test play, upload and exit actions. Buttons are pooled in a dictionary
 * keyed by slot index, named by that index, and hidden or reused between modes; OnDisable destroys
 * them and OnEnable clears the dictionary. The chosen chip is written into the MapChipData
 * component. Switching map while map_manager.is_special_chip is set goes through a coroutine that
 * waits for confChangeMapButton.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class MapEditWindow : MonoBehaviour
{
    public GameObject MapEditButton_prefab;
    public GameObject ScrollContents;

    /// <summary>
    /// Supplies the map sprites, map icons, save icons and the delete and remove slot icons; maps
    /// is indexed by the same number as GameManager.MapType.
    /// </summary>
    public SpriteData spriteData;
    public SpriteRenderer Map_Sprite;

    public MapManager map_manager;
    public GameManager game_manager;
	public mapEditMainButtons menu_manager;
    /// <summary>
    /// Receives the chosen chip: num -1 after DeselectChip, 0 for object removal, otherwise a
    /// master-data id, with x and y set to its footprint in tiles.
    /// </summary>
    public MapChipData map_chip_data;

    public GameObject PowerText;
    public GameObject confChangeMapWindw;   //マップ作成中にマップ変更する時のやつ

    private int select_button_num;
    /// <summary>
    /// Pooled palette buttons keyed by slot index; each button's GameObject name is that index as
    /// text, which selectButton and OnButton rely on.
    /// </summary>
    Dictionary<int, Button> buttons = new Dictionary<int, Button>();
    public MessageWindowManager message_window;
    public MapNameWindowManager map_name_window;
    public GameObject power_error_window;  //マップ作成画面から動ける物体num003を設置してない時のウィンドウ
    public GameObject none_save_window;     //マップが作成かセーブ中に作り直そうとしていた時のウィンドウ
    public GameObject game_main_object;
    public GameObject check_test_play_window;
    public FadeOut fade;

    /// <summary>
    /// Handshake with _checkChangeMap: the first flag turns true once the confirmation is answered,
    /// the second holds whether the answer was yes.
    /// </summary>
    private bool is_check_change_map;  //マップ作成中にマップ変更するやつのやつ
    private bool is_change_map_button; //マップ作成中にマップ変更するやつのやつ

    void OnEnable()
    {
        // OnDisable destroyed the pooled buttons but left their entries here; without clearing,
        // createButton would find the keys and reuse destroyed objects.
        buttons.Clear();
        this.changeMap("0");
        this.changeMode((MapManager.EditorType.MapSelect));
		this.menu_manager.ChangeButtons (MapManager.EditorType.MapSelect);
		// Cleared after the initial changeMap, so the exit and upload checks start from false.
		this.map_manager.is_change_map = false;
    }

    void Update()
    {
    }

    public void changeMode(MapManager.EditorType type)
    {
        // The palette builders below read map_manager.editor_type to decide slot 0 and the size
        // labels, so the type is handed to the manager before building.
        this.map_manager.changeEditType((type));
        this.PowerText.SetActive(false);
        // Drops any chip from the previous mode, leaving num at -1 so the first press in the new
        // mode never counts as a repeat.
        this.DeselectChip();
        switch (type)
        {
            case MapManager.EditorType.MapSelect:
                this.editMap();
                break;
            case MapManager.EditorType.MapPaint:
                this.editPaint();
                break;
            // The delete modes build nothing, so the buttons from the previous mode stay as they
            // are.
            case MapManager.EditorType.MapDelete:
                this.editDelete();
                break;
            case MapManager.EditorType.ObjectPaint:
                this.editBuild();
                break;
            case MapManager.EditorType.ObjectDelete:
                this.editRemove();
                break;
            case MapManager.EditorType.Power:
                this.editPower();
                break;
            case MapManager.EditorType.Other:
                this.editOther();
                break;
            default:
                this.editMap();
                break;
        }
    }

    private void editMap()
    {
        this.changeButton(spriteData.map_chip);
    }

    private void editPaint()
    {
        this.changeButton(this.getMapChipSprite());
    }

    /// <summary>
    /// Hides every pooled button and shows only PowerText, leaving nothing to press in this mode.
    /// </summary>
    private void editPower()
    {
        foreach (KeyValuePair<int, Button> pair in this.buttons)
        {
            pair.Value.gameObject.SetActive(false);
        }
        PowerText.SetActive(true);
    }

    private void editDelete()
    {
    }

    private void editBuild()
    {
        this.changeButton(this.getBuildChipSprite());
    }

    private void editRemove()
    {
    }

    private void editOther()
    {
        this.changeButton(spriteData.save_icons);
    }

    /// <summary>
    /// Hides all pooled buttons, then reactivates only the slots needed; higher slots stay hidden
    /// for reuse. In MapPaint and ObjectPaint slot 0 holds the delete or remove icon and the
    /// sprites shift up by one, e.g. three chips fill slots 1 to 3; changeChip undoes this with
    /// slot - 1.
    /// </summary>
    private void changeButton(Sprite[] sprites)
    {
        foreach (KeyValuePair<int, Button> pair in this.buttons)
        {
            pair.Value.gameObject.SetActive(false);
        }

        int slot_offset = 0;
        if (this.map_manager.editor_type == MapManager.EditorType.MapPaint)
        {
            this.createButton(spriteData.deleteButton, slot_offset);
            slot_offset++;
        }
        else if (this.map_manager.editor_type == MapManager.EditorType.ObjectPaint)
        {
            this.createButton(spriteData.removeButton, slot_offset);
            slot_offset++;
        }

        for (int i = 0; i < sprites.Length; i++)
        {
            this.createButton(sprites[i], i + slot_offset);
        }
    }

    private void createButton(Sprite sprite, int i)
    {
        if (!this.buttons.ContainsKey(i))
        {
            var new_button = Instantiate(MapEditButton_prefab);
            // The slot index as name is what selectButton compares and OnButton parses with
            // int.Parse.
            new_button.name = i.ToString();
            new_button.transform.SetParent(ScrollContents.transform);
            new_button.GetComponent<RectTransform>().localPosition = new Vector3(1f, 1f, 1f);
            // SetParent keeps the world transform by default, so the local scale is reset to 1
            // under the scroll content.
            new_button.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
            buttons.Add(i, new_button.GetComponent<Button>());
        }
        buttons[i].gameObject.SetActive(true);
        buttons[i].transform.GetChild(0).GetComponent<Image>().sprite = sprite;
        buttons[i].transform.GetChild(0).GetComponent<Image>().SetNativeSize();

        Vector2 icon_size = buttons[i].transform.GetChild(0).GetComponent<RectTransform>().sizeDelta;
        // Icons up to 32 (0.1 slack for float sizes) become 64x64 whatever their aspect, those up
        // to 64 keep their native size, and larger ones shrink so the longer side is 64: 128x96
        // becomes 64x48, 40x100 becomes 25.6x64.
        if (icon_size.x <= 32.1f && icon_size.y <= 32.1f)
        {
            buttons[i].transform.GetChild(0).GetComponent<RectTransform>().sizeDelta = new Vector2(64f, 64f);
        }
        else if (icon_size.x <= 64.1f && icon_size.y <= 64.1f)
        {

        }
        else if(icon_size.x >= icon_size.y)
        {
            buttons[i].transform.GetChild(0).GetComponent<RectTransform>().sizeDelta = icon_size * (64f / icon_size.x);
        }
        else
        {
            buttons[i].transform.GetChild(0).GetComponent<RectTransform>().sizeDelta = icon_size * (64f / icon_size.y);
        }

        if (map_manager.editor_type == MapManager.EditorType.ObjectPaint)
        {
            // In object mode slot 0 is the remove button, which gets no size label.
            if (i == 0)
            {
                buttons[i].transform.GetChild(1).gameObject.SetActive(false);
            }
            else
            {
                buttons[i].transform.GetChild(1).gameObject.SetActive(true);
                Vector2 tile_footprint = new Vector2(0f, 0f);
                // Footprint in tiles is world size times 100 over 32, rounded: a sprite 0.64 units
                // square gives 2, so the label reads 2*2.
                tile_footprint.x = Mathf.RoundToInt(sprite.bounds.size.x * 100f / 32f);
                tile_footprint.y = Mathf.RoundToInt(sprite.bounds.size.y * 100f / 32f);
                buttons[i].transform.GetChild(1).transform.GetChild(0).GetComponent<Text>().text = tile_footprint.x.ToString() + "*" + tile_footprint.y.ToString();

            }
        }
        else
        {
            buttons[i].transform.GetChild(1).gameObject.SetActive(false);
        }

		this.buttons [i].gameObject.GetComponent<Image> ().enabled = false;//仕様でみえなくする
    }

    /// <summary>
    /// Power mode and unknown types ignore presses.
    /// </summary>
    public void OnButton(string name)
    {
        switch (this.map_manager.editor_type)
        {
            case MapManager.EditorType.MapSelect:
                // The pressed index is cast to MapType without a range check; pressing the map
                // already shown does nothing.
                if (map_manager.map_type == ((GameManager.MapType)System.Enum.ToObject(typeof(GameManager.MapType), int.Parse(name))))
                {
                    break;
                }
				else if (!map_manager.is_special_chip)
					{
						// Without is_special_chip the switch happens at once; otherwise the
						// coroutine asks for confirmation first.
						this.selectButton(name);
						this.changeMap(name);
					}
				else
					{//現在ステージと交換するのはちょっと
						StartCoroutine ("_checkChangeMap",name);
					}
                break;
            case MapManager.EditorType.MapPaint:
            case MapManager.EditorType.MapDelete:
            case MapManager.EditorType.ObjectPaint:
            case MapManager.EditorType.ObjectDelete:
                // Highlighting comes first, so when changeChip cancels on a repeat press, its
                // DeselectChip clears the highlight just set.
                this.selectButton(name);
                this.changeChip(name);
                break;
            case MapManager.EditorType.Other:
                this.otherButtons(name);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Since button names are always slot numbers, passing string.Empty clears every highlight.
    /// </summary>
    private void selectButton(string name)
    {
        foreach (KeyValuePair<int, Button> pair in this.buttons)
        {
            if (pair.Value.name == name)
            {
                pair.Value.GetComponent<MapEditButton>().drawSelectWindow(true);
            }
            else
            {
                pair.Value.GetComponent<MapEditButton>().drawSelectWindow(false);
            }
        }
    }

    public void changeMap(string name)
    {
        // One index picks both the sprite from spriteData.maps and the MapType value, so both must
        // list maps in the same order; an index past maps throws.
        int map_index = int.Parse(name);
        this.Map_Sprite.sprite = spriteData.maps[map_index];
        this.map_manager.map_type = ((GameManager.MapType)System.Enum.ToObject(typeof(GameManager.MapType), map_index));
        this.map_manager.changeMapToAdapt();
    }

    private void changeChip(string name)
    {
        int slot = int.Parse(name);

        if (this.map_manager.editor_type == MapManager.EditorType.MapPaint || this.map_manager.editor_type == MapManager.EditorType.MapDelete)
        {
            // Slot 0 switches to MapDelete and returns before x and y are recomputed, keeping the
            // earlier chip data.
            if (slot == 0)
            {
                this.map_manager.editor_type = MapManager.EditorType.MapDelete;
                return;
            }
            else
            {
                this.map_manager.editor_type = MapManager.EditorType.MapPaint;
                // Example: slot 2 reads map_chip_order[type][1] as the key into map_chip and
                // copies that entry's sprite and id.
                map_chip_data.sprite = MapChipMasterData.map_chip[map_manager.map_type][MapChipMasterData.map_chip_order[map_manager.map_type][slot - 1]].sprite;
                map_chip_data.num = MapChipMasterData.map_chip[map_manager.map_type][MapChipMasterData.map_chip_order[map_manager.map_type][slot - 1]].id;
            }
        }
        else if (this.map_manager.editor_type == MapManager.EditorType.ObjectPaint || this.map_manager.editor_type == MapManager.EditorType.ObjectDelete)
        {
            // If the slot's order entry, or 0 for slot 0, equals the current num, selection is
            // cancelled and the mode returns to ObjectPaint; since removal sets num to 0, a second
            // press on the remove button cancels removal.
            if ((slot == 0 ? 0 : MapChipMasterData.build_chip_order[map_manager.map_type][slot - 1]) == map_chip_data.num)
            {
                this.DeselectChip();
                this.map_manager.editor_type = MapManager.EditorType.ObjectPaint;
                return;
            }
            if (slot == 0)
            {
                this.map_manager.editor_type = MapManager.EditorType.ObjectDelete;
                // num 0 marks removal; the early return skips the footprint update.
                this.map_chip_data.num = 0;
                return;
            }
            else
            {
                this.map_manager.editor_type = MapManager.EditorType.ObjectPaint;
                map_chip_data.sprite = MapChipMasterData.build_chip[map_manager.map_type][MapChipMasterData.build_chip_order[map_manager.map_type][slot - 1]].sprite;
                map_chip_data.num = MapChipMasterData.build_chip[map_manager.map_type][MapChipMasterData.build_chip_order[map_manager.map_type][slot - 1]].id;
            }
        }

        map_chip_data.x = Mathf.RoundToInt(map_chip_data.sprite.bounds.size.x * 100f / 32f);
        map_chip_data.y = Mathf.RoundToInt(map_chip_data.sprite.bounds.size.y * 100f / 32f);
    }

    /// <summary>
    /// Slots follow the order of spriteData.save_icons; indices past 3 do nothing.
    /// </summary>
    private void otherButtons(string name)
    {
        switch (int.Parse(name))
        {
            case 0: //保存のやつ
                this.map_manager.saveMapToTemporary(this.map_manager.CreateJsonData());
                message_window.gameObject.SetActive(true);
                message_window.init(TextData.text_data[TextData.TextType.local_save_success][TextData.language]);
                break;
            case 1: //マップテストプレイ
                if (map_manager.checkPowerSetting())
                {
                    // Marks a plain test play, unlike the one requested before uploading in case
                    // 2.
                    GameData.is_share_test_play = false;
                    startTestPlay();
                }
                else
                {
                    power_error_window.SetActive(true);
                }
                break;
            case 2: //マップ保存＆みんなのマップにアップロードのやつ
                if (map_manager.checkPowerSetting())
                {
                    // Upload needs a cleared test play and is_change_map false; otherwise a share
                    // test play is flagged and the window asking for one is shown.
                    if (GameData.is_test_play_clear && !this.map_manager.is_change_map)
                    {
                        string map_json = this.map_manager.CreateJsonData();
                        this.map_manager.saveMapToTemporary(map_json);
                        map_name_window.gameObject.SetActive(true);
                        map_name_window.Init(map_json);
                    }
                    else
                    {
                        GameData.is_share_test_play = true;
                        check_test_play_window.SetActive(true);
                    }
                }
                else
                {
                    power_error_window.SetActive(true);
                }
                break;

            case 3: //終了
                if (this.map_manager.is_change_map)
                {
                    none_save_window.SetActive(true);
                }
                else
                {
                    this.game_manager.backTitle();
                }
                break;
        }
    }

    public void startTestPlay()
    {
        GameData.share_json = this.map_manager.CreateJsonData();	//フォーマット化したマップデータを保存
        this.map_manager.saveMapToTemporary(GameData.share_json);		//一時保存
        GameData.game_mode = GameManager.GameMode.test_play;
        // Reset so uploading requires this test play to be cleared again.
        GameData.is_test_play_clear = false;

        fade.gameObject.SetActive(true);
        fade.changeScene(this.map_manager.gameObject, game_main_object);
    }

    /// <summary>
    /// 名前画面開けるよ
    /// </summary>
    public void onMapNameWindow()
    {
        // Reuses the JSON stored by startTestPlay instead of building it again.
        map_name_window.gameObject.SetActive(true);
        map_name_window.Init(GameData.share_json);
    }


    public void DeselectChip()
    {
        // num -1 marks no chip chosen, distinct from 0 used for removal.
        this.map_chip_data.sprite = null;
        this.map_chip_data.num = -1;
        this.selectButton(string.Empty);
    }

    private Sprite[] getMapChipSprite()
    { //MapChipMasterDateの配列をMapEditButtonに渡す用
        // Filled in map_chip_order, so palette slot i + 1 in MapPaint shows order entry i;
        // map_chip_order must have at least Count entries for this map type.
        var sprites = new Sprite[MapChipMasterData.map_chip[this.map_manager.map_type].Count];
        for (var i = 0; i < sprites.Length; i++)
        {
            sprites[i] = MapChipMasterData.map_chip[this.map_manager.map_type][MapChipMasterData.map_chip_order[this.map_manager.map_type][i]].sprite;
        }
        return sprites;
    }
    private Sprite[] getBuildChipSprite()
    { //MapChipMasterDateの配列をMapEditButtonに渡す用
        var sprites = new Sprite[MapChipMasterData.build_chip[this.map_manager.map_type].Count];
        for (var i = 0; i < sprites.Length; i++)
        {
            sprites[i] = MapChipMasterData.build_chip[this.map_manager.map_type][MapChipMasterData.build_chip_order[this.map_manager.map_type][i]].sprite;
        }
        return sprites;
    }

    /// <summary>
    /// Polls once per frame until confChangeMapButton reports an answer; only a yes highlights and
    /// switches the map. The flag is cleared first so an answer to an earlier prompt does not end
    /// this wait at once.
    /// </summary>
    IEnumerator _checkChangeMap(string name)
	{
		//確認画面開けるよ
        confChangeMapWindw.SetActive(true);
        is_check_change_map = false;
		//ずっと待つよ
		while(true)
		{
			//なんらかのボタン押されたら
			if (is_check_change_map) {
				break;//おしまいだよ
			}
			yield return new WaitForEndOfFrame ();
		}

		if (is_change_map_button) {
			this.selectButton (name);
			this.changeMap (name);
		}
		yield return null;
	}

    /// <summary>
    /// 確認用
    /// </summary>
    /// <param name="flag">If set to <c>true</c> flag.</param>
	public void confChangeMapButton(bool flag)
    {	//フラグ変更
        // Both fields are set in one call, so the coroutine reads the answer together with the
        // flag when it next checks.
        is_check_change_map = true;
        is_change_map_button= flag;
	}


    void OnDisable()
    {
        foreach (KeyValuePair<int, Button> pair in this.buttons)
        {
            Destroy(pair.Value.gameObject);
        }
    }
}
