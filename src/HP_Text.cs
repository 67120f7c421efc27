/*
 * Shows an HP value as a whole number on the Text component of the same object, and colors it by
 * owner, pairing each fill color with a white or grey outline. Awake caches the Text, so
 * changeText and changeColor work only after Awake has run.
 */
using UnityEngine;
using UnityEngine.UI;

public class HP_Text : MonoBehaviour
{

    private Text hp_text;

    void Awake()
    {
        hp_text = GetComponent<Text>();
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void changeText(float hp)
    {
        // Mathf.RoundToInt sends a .5 value to the even integer, so an hp of 2.5 shows 2 and 3.5
        // shows 4.
        hp_text.text = Mathf.RoundToInt(hp).ToString();

    }

    public void changeColor(OwnerDatas.Owner owner)
    {
        Color white_outline = new Color(1, 1, 1, 1);
        Color grey_outline = new Color(0.29411766f, 0.29411766f, 0.29411766f, 1);


        switch (owner)
        {
            case OwnerDatas.Owner.none:
                hp_text.color = new Color(1, 1, 1, 1);
                // Each case expects an Outline component on the same object as the Text.
                hp_text.GetComponent<Outline>().effectColor = grey_outline;
                break;
            case OwnerDatas.Owner.player:
                hp_text.color = new Color(0, 0, 1, 1);
                hp_text.GetComponent<Outline>().effectColor = white_outline;
                break;
            case OwnerDatas.Owner.enemy1:
                hp_text.color = new Color(1, 0, 0, 1);
                hp_text.GetComponent<Outline>().effectColor = white_outline;
                break;
            case OwnerDatas.Owner.enemy2:
                hp_text.color = new Color(0, 1, 0, 1);
                hp_text.GetComponent<Outline>().effectColor = grey_outline;
                break;
            case OwnerDatas.Owner.enemy3:
                hp_text.color = new Color(1, 1, 0, 1);
                hp_text.GetComponent<Outline>().effectColor = grey_outline;
                break;
            case OwnerDatas.Owner.enemy4:
                hp_text.color = new Color(1, 0, 1, 1);
                hp_text.GetComponent<Outline>().effectColor = white_outline;
                break;
            // Any other owner value leaves the current colors unchanged.
            default:
                break;
        }
    }
}
