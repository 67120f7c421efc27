/*
 * Tracks enemy characters inside a tower's aiming circle. Trigger callbacks add characters on the
 * Character layer that belong to another owner and are not moving through a cave. Exit callbacks
 * remove them. `Update` prunes entries that stopped qualifying. `setTower` must be called before
 * any trigger or `Update`, since both read the tower's owner.
 */
using System.Collections.Generic;
using UnityEngine;

public class AimCircleManager : MonoBehaviour {
    public SpriteRenderer sprite;
    /// <summary>
    /// このサークルを作成した主
    /// </summary>
    TowerManager tower;
    /// <summary>
    /// 衝突判定の状態保存
    /// </summary>
    public List<CharacterManager> targets = new List<CharacterManager>();

    private void Awake() {
        sprite = GetComponent<SpriteRenderer>();
    }

    public void setTower(TowerManager t) {
        tower = t;
    }

    private void Update() {
        for (int i = targets.Count - 1; i >= 0; i--) {
            // Iterates backwards so removals do not skip entries; drops characters whose state is
            // not 1, that are inactive, or that now share the tower's owner.
            if (targets[i].state != 1 || !targets[i].gameObject.activeSelf || targets[i].owner == tower.owner) {
                targets.Remove(targets[i]);
            }
        }
    }

    void OnTriggerEnter2D(Collider2D collider) {
        if (collider.gameObject.layer != LayerMask.NameToLayer("Character")) {
            return;
        }
        if (tower.owner == collider.GetComponent<CharacterManager>().owner) {
            return;
        }
        // 穴移動中の場合は、ターゲットから外す
        if (collider.gameObject.GetComponent<CharacterManager>().is_cave_move) {
            return;
        }
        // Prevents the same character appearing twice when it re-enters.
        if (!targets.Contains(collider.gameObject.GetComponent<CharacterManager>())) {
            targets.Add(collider.gameObject.GetComponent<CharacterManager>());
        }
    }
    void OnTriggerExit2D(Collider2D collider) {
        if (collider.gameObject.layer != LayerMask.NameToLayer("Character")) {
            return;
        }
        if (targets.Contains(collider.gameObject.GetComponent<CharacterManager>())) {
            targets.Remove(collider.gameObject.GetComponent<CharacterManager>());
        }
    }
}
