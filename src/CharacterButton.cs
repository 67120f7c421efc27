/*
 * Passes its set owner to the power window manager when pressed.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterButton :MonoBehaviour
{

    public OwnerDatas.Owner owner;

    public PowerWindowManager manager;

    public void onButton() {
        manager.changeOwner(owner);
    }
}
