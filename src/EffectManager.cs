/*
 * Lets an effect object hide itself by deactivating its GameObject through endAnimation.
 */
using UnityEngine;

public class EffectManager : MonoBehaviour
{
    public void endAnimation()
    {
        gameObject.SetActive(false);
    }
}
