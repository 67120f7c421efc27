/*
 * Plain holder for progress: coins, cleared stage, difficulty, play time, a policy flag, per-stage
 * flags by string key and liked stage IDs.
 */
using System.Collections.Generic;

public class SaveData{
    public int coin;
    public int clear_stage;
    public GameManager.Difficulty difficulty;
    public float play_time;
    public bool is_policy;
    public Dictionary<int, Dictionary<string, bool>> stage_state = new Dictionary<int, Dictionary<string, bool>>();
    public List<long> good_stage_ids = new List<long>();
}
