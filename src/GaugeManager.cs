/*
 * Sets up to six fill gauges, one per owner, and five number labels, one per owner except none, to
 * show how hit points split. Each public setter first hides every gauge and label, and getGauge or
 * getText shows only the one it returns. setGaugeBattleEnemy stacks owners' shares as cumulative
 * fills and places each label by angle with setTextPos.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class GaugeManager : MonoBehaviour {

    public Image gauge_0;
    public Image gauge_1;
    public Image gauge_2;
    public Image gauge_3;
    public Image gauge_4;
    public Image gauge_5;

    public Text text_1;
    public Text text_2;
    public Text text_3;
    public Text text_4;
    public Text text_5;


    // Update is called once per frame
    void Update() {

    }

    private void OnEnable() {
        this.initSetGauge();
    }

    void initSetGauge() {
        gauge_0.gameObject.SetActive(false);
        gauge_1.gameObject.SetActive(false);
        gauge_2.gameObject.SetActive(false);
        gauge_3.gameObject.SetActive(false);
        gauge_4.gameObject.SetActive(false);
        gauge_5.gameObject.SetActive(false);
        text_1.gameObject.SetActive(false);
        text_2.gameObject.SetActive(false);
        text_3.gameObject.SetActive(false);
        text_4.gameObject.SetActive(false);
        text_5.gameObject.SetActive(false);
    }

    public void setGaugeBattleEnemyTower( float total_hp, float tower_hp, OwnerDatas.Owner owner ) {
        this.initSetGauge();
        Image gauge = this.getGauge(owner);
        // One gauge for the owner, filled by total_hp over tower_hp; the occupation version shows
        // the rest, so 30 of 100 gives 0.3 here and 0.7 there.
        gauge.fillAmount = total_hp / tower_hp;
    }

    public void setGaugeOccupationTower( float total_hp, float tower_hp, OwnerDatas.Owner owner ) {
        this.initSetGauge();
        Image gauge = this.getGauge(owner);
        gauge.fillAmount =  1.0f - total_hp / tower_hp;
    }

    /// <summary>
    /// Owners are walked in Enum.GetValues order, sorted by value; each present owner's fill is its
    /// hp plus all earlier ones over total_hp. With total 100 and none 20, player 30, enemy1 50,
    /// the fills are 0.2, 0.5 and 1.0.
    /// </summary>
    public void setGaugeBattleEnemy( Dictionary<OwnerDatas.Owner, float> hps, float total_hp ) {
        this.initSetGauge();

        Image gauge;
        Text text;
        float rest_hp = total_hp;
        float bef_fill = 0f;
        foreach( OwnerDatas.Owner k in System.Enum.GetValues(typeof(OwnerDatas.Owner)) ) {
            if ( hps.ContainsKey(k) ) {
                gauge = this.getGauge(k);
                rest_hp -= hps[k];
                gauge.fillAmount = 1.0f - rest_hp / total_hp;
                // none has no label; its band still moves the next label's start.
                if ( k == OwnerDatas.Owner.none ) {
                    bef_fill = gauge.fillAmount;
                    continue;
                }
                text = this.getText(k);
                // The label sits in the middle of this owner's band, between the previous fill and
                // its own.
                text.GetComponent<RectTransform>().localPosition = this.setTextPos( gauge.fillAmount, bef_fill );
                bef_fill = gauge.fillAmount;
                int text_i = Mathf.CeilToInt(hps[k]);
                // A share that rounds up to 0 or less hides its label.
                if ( text_i <= 0 ) {
                   text.gameObject.SetActive(false);
                }
                else {
                    text.text = Mathf.CeilToInt( hps[k] ).ToString();
                }
            }
        }
    }

    Vector2 setTextPos( float fill, float bef_fill ) {
        // Converts both fills to angles counter-clockwise from the top (fill 1 is -360°) and
        // returns the point 45 units out at their average. A band from 0.2 to 0.5 averages -126°,
        // giving about (-36.4, -26.5).
        float per_deg = -360 * fill;
        float bef_per_deg = -360 * bef_fill;
        float length = 45;
        float res_rad = ((per_deg + bef_per_deg) / 2) * Mathf.Deg2Rad;
        float px = Mathf.Sin(res_rad) * length;
        float py = Mathf.Cos(res_rad) * length;
        // NaN comes from a NaN fill, such as total_hp 0 with nothing left; the label then goes to
        // (45, 45).
        if ( float.IsNaN(px) ) {
            px = length;
        }
        if ( float.IsNaN(py) ) {
            py = length;
        }
        return new Vector2( px, py );
    }

    Image getGauge(OwnerDatas.Owner owner) {
        // Unknown owners fall back to gauge_0, and the gauge returned is also made visible.
        Image gauge;
        switch ( owner ) {
            case OwnerDatas.Owner.none:
                gauge = this.gauge_0;
                break;
            case OwnerDatas.Owner.player:
                gauge = this.gauge_1;
                break;
            case OwnerDatas.Owner.enemy1:
                gauge = this.gauge_2;
                break;
            case OwnerDatas.Owner.enemy2:
                gauge = this.gauge_3;
                break;
            case OwnerDatas.Owner.enemy3:
                gauge = this.gauge_4;
                break;
            case OwnerDatas.Owner.enemy4:
                gauge = this.gauge_5;
                break;
            default:
                gauge = this.gauge_0;
                break;
        }
        gauge.gameObject.SetActive(true);
        return gauge;
    }

    Text getText( OwnerDatas.Owner owner ) {
        // none and unknown owners fall back to text_1, and the label returned is also made
        // visible.
        Text text;
        switch ( owner ) {
            case OwnerDatas.Owner.player:
                text = this.text_1;
                break;
            case OwnerDatas.Owner.enemy1:
                text = this.text_2;
                break;
            case OwnerDatas.Owner.enemy2:
                text = this.text_3;
                break;
            case OwnerDatas.Owner.enemy3:
                text = this.text_4;
                break;
            case OwnerDatas.Owner.enemy4:
                text = this.text_5;
                break;
            default:
                text = this.text_1;
                break;
        }
        text.gameObject.SetActive(true);
        return text;
    }
}
