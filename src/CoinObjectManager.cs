/*
 * Shows the current coin count in a UI text whenever the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class CoinObjectManager : MonoBehaviour
{
    public Text coin_text;

    private void OnEnable()
    {
        coin_text.text = GameData.coin.ToString();
    }
}
