/*
 * Toggles one skill, selected by the type string "attack", "speed", "hp" or "barrier".
 */
using UnityEngine;

public class SkillButton : MonoBehaviour
{
  public string type;
  public StageDetailManager stage_detail;
  SpriteData spriteData;
  bool use = false;
  public SkillDetail skill_detail;

  void Awake()
  {
    spriteData = GameObject.FindGameObjectWithTag("Sprites").GetComponent<SpriteData>();
  }

  void OnEnable()
  {
    // Clearing use here makes the first press after enabling always switch the skill on.
    // resetState also clears this button's flag in GameData and its icon.
    use = false;
    resetState();

    // The coin cost is recomputed after the flag is cleared.
    stage_detail.changeUseCoin();
  }

  public void OnButton()
  {
    // The detail panel is activated before the toggle, because changeStatus calls one of its tap
    // methods.
    skill_detail.gameObject.SetActive(true);

    changeUse();
  }

  void changeUse()
  {
    if (use)
    {
      use = false;
      transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().sprite = spriteData.skill_off;
    }
    else
    {
      use = true;
      transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().sprite = spriteData.skill_on;
    }

    // The GameData flag and the detail tap follow the new value of use, and then stage_detail
    // recounts the coin cost.
    changeStatus();

    stage_detail.changeUseCoin();
  }

  /*ステータスをONにしたりOFFにしたりする*/
  void changeStatus()
  {
    // For a type outside the four cases, only the icon changes and no GameData flag is written.
    switch (type)
    {
      case "attack":
        GameData.is_skill_attack = use;
        skill_detail.tapATK();
        break;
      case "speed":
        GameData.is_skill_spd = use;
        skill_detail.tapSPD();
        break;
      case "hp":
        GameData.is_skill_hp = use;
        skill_detail.tapHP();
        break;
      case "barrier":
        GameData.is_skill_effect = use;
        skill_detail.tapBarrier();
        break;
      default:
        break;
    }
  }

  void getState()
  {
    switch (type)
    {
      case "attack":
        use = GameData.is_skill_attack;
        break;
      case "speed":
        use = GameData.is_skill_spd;
        break;
      case "hp":
        use = GameData.is_skill_hp;
        break;
      case "barrier":
        use = GameData.is_skill_effect;
        break;
      default:
        break;
    }
  }

  void resetState()
  {
    transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().sprite = spriteData.skill_off;
    switch (type)
    {
      case "attack":
        GameData.is_skill_attack = false;
        break;
      case "speed":
        GameData.is_skill_spd = false;
        break;
      case "hp":
        GameData.is_skill_hp = false;
        break;
      case "barrier":
        GameData.is_skill_effect = false;
        break;
      default:
        break;
    }
  }
}
