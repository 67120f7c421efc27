/*
 * Edits one building chip: init loads its MapChipData, sprite, description and slider ranges, then
 * selects its owner. changeOwner writes the owner into the data at once and shows the
 * starting-value slider and power text only for an owned building. Slider values reach max_hp and
 * hp only in endEdit, which also recolors the building and notifies the map manager.
 */
using UnityEngine;
using UnityEngine.UI;

public class PowerWindowManager : MonoBehaviour
{
	private MapChipData data;
	private GameObject building;
	public Image building_image;
	public Slider limit_slider;
	public Slider init_slider;
	public ColorData color_data;
	public MapManager map_manager;
	public Button[] buttons;
	public Text build_detail;
	public Text power_detail;

	/// <summary>
	/// g must carry a MapChipData; the data and building stored here are used by setSliderParam,
	/// changeOwner and endEdit, so init has to come first.
	/// </summary>
	public void init(GameObject g)
	{
		building = g;
		data = g.GetComponent<MapChipData>();
		building_image.sprite = data.sprite;
		building_image.SetNativeSize();
		// num % 1000 keeps the last three digits as the building kind: a num of 1004 gives 4, the
		// castle description.
		setBuildDescription(data.num % 1000);
		setSliderParam();
		changeOwner(data.owner);
	}

	/// <summary>
	/// Ids 0 to 7 each pick one text; any other id leaves build_detail with whatever it showed
	/// before.
	/// </summary>
	private void setBuildDescription(int id)
	{
		if (id == 0)
		{
			build_detail.text = TextData.text_data[TextData.TextType.text_build_normal_1][TextData.language];
		}
		if (id == 1)
		{
			build_detail.text = TextData.text_data[TextData.TextType.text_build_normal_2][TextData.language];
		}
		if (id == 2)
		{
			build_detail.text = TextData.text_data[TextData.TextType.text_build_normal_3][TextData.language];
		}
		if (id == 3)
		{
			build_detail.text = TextData.text_data[TextData.TextType.text_build_normal_4][TextData.language];
		}
		if (id == 4)
		{
			build_detail.text = TextData.text_data[TextData.TextType.text_build_castle][TextData.language];
		}
		if (id == 5)
		{
			build_detail.text = TextData.text_data[TextData.TextType.text_build_cave][TextData.language];
		}
		if (id == 6)
		{
			build_detail.text = TextData.text_data[TextData.TextType.text_build_summon][TextData.language];
		}
		if (id == 7)
		{
			build_detail.text = TextData.text_data[TextData.TextType.text_build_warp][TextData.language];
		}
	}

	public void changeOwner(OwnerDatas.Owner o)
	{
		for (int i = 0; i < buttons.Length; i++)
		{
			// A button's first child is its selection mark, and only buttons whose owner equals o
			// show it.
			if (buttons[i].GetComponent<CharacterButton>().owner == o)
			{
				buttons[i].transform.GetChild(0).gameObject.SetActive(true);
			}
			else
			{
				buttons[i].transform.GetChild(0).gameObject.SetActive(false);
			}
		}
		// No owner means no starting value, so its slider group and the power text are hidden;
		// endEdit stores hp 0 in this case.
		if (o == OwnerDatas.Owner.none)
		{
			init_slider.transform.parent.gameObject.SetActive(false);
			power_detail.gameObject.SetActive(false);
		}
		else
		{
			init_slider.transform.parent.gameObject.SetActive(true);
			power_detail.gameObject.SetActive(true);
			if (o == OwnerDatas.Owner.player)
			{
				power_detail.text = TextData.text_data[TextData.TextType.player_power_text][TextData.language];
			}
			else if (o == OwnerDatas.Owner.enemy1)
			{
				power_detail.text = TextData.text_data[TextData.TextType.enemy1_power_text][TextData.language];
			}
			else if (o == OwnerDatas.Owner.enemy2)
			{
				power_detail.text = TextData.text_data[TextData.TextType.enemy2_power_text][TextData.language];
			}
			else if (o == OwnerDatas.Owner.enemy3)
			{
				power_detail.text = TextData.text_data[TextData.TextType.enemy3_power_text][TextData.language];
			}
			else if (o == OwnerDatas.Owner.enemy4)
			{
				power_detail.text = TextData.text_data[TextData.TextType.enemy4_power_text][TextData.language];
			}
			init_slider.maxValue = limit_slider.value;
		}
		// The enum value is the color index (none is 0, player 1, enemy1 2), so character_color
		// must follow that order.
		building_image.color = color_data.character_color[(int)o];
		data.owner = o;
	}

	public void endEdit()
	{
		data.max_hp = Mathf.RoundToInt(limit_slider.value);
		if (data.owner == OwnerDatas.Owner.none)
		{
			data.hp = 0;
		}
		else
		{
			data.hp = Mathf.RoundToInt(init_slider.value);
		}
		building.GetComponent<SpriteRenderer>().color = color_data.character_color[(int)data.owner];
		map_manager.endPowerSetting();
	}

	private void setSliderParam()
	{
		limit_slider.maxValue = MapChipMasterData.build_chip[map_manager.map_type][data.num].max_hp;
		limit_slider.minValue = MapChipMasterData.build_chip[map_manager.map_type][data.num].min_hp;
		// A max_hp of 0 or below counts as unset, so the limit starts at the master table's
		// min_hp.
		if (data.max_hp <= 0)
		{
			limit_slider.value = MapChipMasterData.build_chip[map_manager.map_type][data.num].min_hp;
		}
		else
		{
			limit_slider.value = data.max_hp;
		}
		// The limit is set first, so the starting value is clamped to this building's limit and not
		// the previous one's: hp 80 with a limit of 50 shows 50.
		init_slider.maxValue = limit_slider.value;
		init_slider.value = data.hp;
	}
}
