/*
 * Plays the battle through the game's own scene objects: a test either starts a stage or saves a
 * custom map as JSON and enters test play, then taps, drags and steps frames one by one. Towers
 * are looked up by their "x_y" tile name under BuildParent. Soldiers count as marching while their
 * state is 1. Send and MarchUntilArrived compare the scene before and after, so they depend on
 * soldiers staying the same objects while they march.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The battle (job 5) and the rules it rests on, played through the start's objects.</summary>
    public class BattleTests : GameTest
    {
        /// <summary>
        /// Find returns null for a tile with no building, and GetComponent on that null then
        /// throws.
        /// </summary>
        TowerManager Tower(string tile) => World.BattleMapDatas.transform.Find("BuildParent/" + tile).GetComponent<TowerManager>();

        /// <summary>
        /// Gathers soldiers from the whole scene, so the result depends on the moment it is called.
        /// </summary>
        List<CharacterManager> Marching(OwnerDatas.Owner owner = OwnerDatas.Owner.player) =>
            World.BattleCharacters.GetComponentsInChildren<CharacterManager>().Where(c => c.owner == owner && c.state == 1).ToList();

        /// <summary>Presses a send button and returns the soldiers that set out.</summary>
        List<CharacterManager> Send(string button)
        {
            // Soldiers already on their way are subtracted, so only those this press sent out are
            // returned.
            var before = Marching();
            Run("press " + button);
            return Marching().Except(before).ToList();
        }

        /// <summary>Runs frames until the soldiers have all arrived or fallen; returns the frames each marched.</summary>
        static List<int> MarchUntilArrived(List<CharacterManager> group)
        {
            // A zero means still marching; a soldier still marching after 900 frames keeps zero,
            // which pulls any average down.
            var frames = group.Select(_ => 0).ToList();
            for (int f = 1; f < 900 && group.Any(c => c.gameObject.activeSelf && c.state == 1); f++)
            {
                EngineLoop.Frame();
                // Records the first frame on which a soldier is inactive or no longer marching.
                for (int i = 0; i < group.Count; i++)
                    if (frames[i] == 0 && !(group[i].gameObject.activeSelf && group[i].state == 1)) frames[i] = f;
            }
            return frames;
        }

        void StartStageOne()
        {
            Launch();
            Run("press GameStartOK");
            // The first stage opens with a tutorial that must be closed before any tap counts.
            StartStage(1);
            Run("press Tutorial1Close");
        }

        /// <summary>An own map (MapJsonData as the editor writes it), played as the editor's test play starts it.</summary>
        void PlayMap(int mapType, string chips, string chipIds, string buildings, string ids, string owners, string maxHps, string hps)
        {
            Launch();
            // A fixed seed makes the map's random draws repeat from run to run.
            Random.InitState(1);
            // The lists are matched by position: chips with chip ids, and buildings with ids,
            // owners, max strengths and strengths.
            ES2.Save("{\"map_type\":" + mapType + ",\"m_t\":[" + chips + "],\"m_i\":[" + chipIds + "],\"b_t\":[" + buildings + "],\"b_i\":[" + ids
                     + "],\"o\":[" + owners + "],\"b_mh\":[" + maxHps + "],\"b_h\":[" + hps + "]}", "STAGES?tag=temporary");
            // Setting the mode and turning on GameMain starts the saved map the way test play
            // does; once it has started, the mode is battle.
            GameData.game_mode = GameManager.GameMode.test_play;
            World.Title.SetActive(false);
            World.GameMain.SetActive(true);
            Run("wait 5");
            Assert.Equal(GameManager.GameMode.battle, GameData.game_mode);
        }

        /// <summary>Tile names of a block of map chips, and as many copies of one chip id.</summary>
        static (string tiles, string ids) Block(int x0, int x1, int y0, int y1, int id)
        {
            var tiles = new List<string>();
            // Example: Block(0, 1, 6, 6, 1) gives tiles "0_6","1_6" and ids "1,1"; x is the outer
            // loop.
            for (int x = x0; x <= x1; x++)
                for (int y = y0; y <= y1; y++) tiles.Add("\"" + x + "_" + y + "\"");
            return (string.Join(",", tiles), string.Join(",", tiles.Select(_ => id)));
        }

        [Fact]
        public void PlayerWinsStageOneByTappingOwnTowerTargetAndSend()
        {
            StartStageOne();
            // A tap on an own tower and then a tap on a target pick the route; the send button
            // then picks the share.
            Run("tap 8_3", "tap 8_11", "press Send25", "tap 8_3", "tap 8_19");
            var sent = Run("press Send100", "screen");
            Assert.Contains("soldiers:", sent);
            Assert.NotEmpty(Marching());
            var end = Run("wait 45", "screen");
            Assert.Contains("[music] win", end);
            Assert.Contains("text Clear \"Clear\"", end);
            Assert.Contains("building 8_11 player", end);
            Assert.Contains("building 8_19 player", end);

            // the clips' events: the start banner hid itself, the tapped towers show again, the effects went back to the pool
            Assert.False(World.Battle.BattleStatrtSprite.activeSelf);
            foreach (var tile in new[] { "8_3", "8_11", "8_19" }) Assert.True(Tower(tile).GetComponent<SpriteRenderer>().enabled);
            var effects = ObjectPool.instance.GetComponentsInChildren<EffectManager>(true);
            // After calling attackEffect once more the count must not grow, so the pool reused an
            // inactive effect.
            Assert.Contains(effects, e => e.name == "EffectAttack(Clone)");
            Assert.All(effects, e => Assert.False(e.gameObject.activeSelf));
            World.Battle.attackEffect(Vector2.zero, OwnerDatas.Owner.player);
            Assert.Equal(effects.Length, ObjectPool.instance.GetComponentsInChildren<EffectManager>(true).Length);
        }

        [Fact]
        public void EnemyTowerTurnsNeutralThenMineWhenItsStrengthRunsOut()
        {
            StartStageOne();
            var tower = Tower("8_19");
            Run("tap 8_3", "tap 8_19", "press Send100");
            // Keeps each owner the tower has had, in order, starting with its owner before the
            // attack.
            var owners = new List<OwnerDatas.Owner> { tower.owner };
            float lastHp = tower.hp;
            for (int f = 0; f < 1200 && tower.owner != OwnerDatas.Owner.player; f++)
            {
                EngineLoop.Frame();
                if (tower.owner != owners[owners.Count - 1])
                {
                    owners.Add(tower.owner);
                    // Each change of owner must come only once the strength has nearly run out.
                    Assert.True(lastHp < 1f, "strength left when the owner changed: " + lastHp);
                }
                lastHp = tower.hp;
            }
            Assert.Equal(new[] { OwnerDatas.Owner.enemy1, OwnerDatas.Owner.none, OwnerDatas.Owner.player }, owners);
        }

        [Fact]
        public void SendButtonsSendTheirShareOfTheTowersStrength()
        {
            StartStageOne();
            var tower = Tower("8_3");
            foreach (var per in new[] { 25, 50, 75, 100 })
            {
                // The wait lets the tower grow between sends, so each share is taken from a new
                // strength.
                Run("wait 2", "tap 8_3", "tap 8_11");
                float hp = tower.hp;
                var group = Send("Send" + per);
                float sent = group.Sum(c => c.hp);
                // Example: a strength of 40 and Send25 send 10 points in all.
                Assert.Equal(Mathf.RoundToInt(hp * (per / 100f)), sent);
                Assert.InRange(tower.hp, hp - sent, hp - sent + 1);   // a point may grow back meanwhile
            }
        }

        [Fact]
        public void SwipeSendsHalfAndHoldingOnTheTargetRaisesTheShareToAll()
        {
            StartStageOne();
            GameData.play_style = 1;
            var tower = Tower("8_3");
            Run("wait 12");   // the side's strength has reached its cap: the tower no longer grows
            float hp = tower.hp;
            var before = Marching();
            Run("drag 8_3 8_11");
            var half = Marching().Except(before).ToList();
            // Example: a strength of 30 sends 15 points.
            Assert.Equal(Mathf.RoundToInt(hp * 0.5f), half.Sum(c => c.hp));

            hp = tower.hp;
            Run("drag 8_3 8_19 hold 3");
            // Both earlier groups are removed, so only the soldiers of the held drag are summed;
            // together they carry all the strength that was left.
            Assert.Equal(hp, Marching().Except(before).Except(half).Sum(c => c.hp));
            Assert.Equal(0f, tower.hp);
        }

        [Fact]
        public void AQuarterOfTheOnlySoldierAtAContestedTowerStillGoesBack()
        {
            StartStageOne();
            var tower = Tower("8_19");
            Run("tap 8_3", "tap 8_19", "press Send25");
            // Waits until the player's soldiers are listed in the tower's battle strengths, which
            // means the tower is contested.
            for (int f = 0; f < 600 && !tower.battle_hps.ContainsKey(OwnerDatas.Owner.player); f++) EngineLoop.Frame();
            // The taps are reversed: the contested tower is now the source and the own tower is
            // the target.
            Run("tap 8_19", "tap 8_3");
            var back = Send("Send25");
            // A quarter of a single soldier still sends that one soldier.
            Assert.Single(back);
            Assert.Equal(Tower("8_3").gameObject, back[0].target_tower);
        }

        [Fact]
        public void TheComputerReinforcesItsNearestEmbattledTower()
        {
            // enemy1's 2_15 (listed first) and 14_15 come under attack together; its 14_21 lies nearer 14_15
            PlayMap(0, "", "", "\"2_15\",\"14_15\",\"14_21\",\"2_3\",\"14_3\"", "0,0,0,0,0", "2,2,2,1,1", "20,20,60,200,200", "20,20,60,200,200");
            World.Battle.GetComponent<AIManager>().difficulty = GameManager.Difficulty.hard;   // thinks every 0.3 to 0.5 s, not the test play's 5 to 10
            // The short wait puts the two attacks almost together, so both towers are under attack
            // when the computer picks one.
            Run("tap 2_3", "tap 2_15", "press Send25", "wait 0.2", "tap 14_3", "tap 14_15", "press Send25");
            var sent = new List<CharacterManager>();
            for (int f = 0; f < 900 && sent.Count == 0; f++)
            {
                EngineLoop.Frame();
                sent = Marching(OwnerDatas.Owner.enemy1);
            }
            Assert.True(Tower("2_15").is_attacked && Tower("14_15").is_attacked);
            // Every soldier enemy1 sends heads for 14_15, even though 2_15 is listed first.
            Assert.All(sent, c => Assert.Equal(Tower("14_15").gameObject, c.target_tower));
        }

        [Fact]
        public void TheStartZoomsToTheUsedTilesAndARetryListsEachWarpTowerOnce()
        {
            // chips from the left edge (0_6 to 3_6) need the whole width, zoom 1; the towers near the middle and a warp tower
            PlayMap(0, "\"0_6\",\"1_6\",\"2_6\",\"3_6\"", "0,0,0,0", "\"8_3\",\"8_19\",\"14_10\"", "0,0,7", "1,2,0", "30,10,10", "20,1,0");
            // A local scale of one on BattleMain means zoom 1.
            Assert.Equal(Vector3.one, World.GameMain.transform.Find("BattleMain").localScale);
            Run("tap 8_3", "tap 8_19", "press Send100", "wait 20", "press ResultRetry", "wait 8");
            Assert.Equal(GameManager.GameMode.battle, GameData.game_mode);
            // After the retry, the warp tower must appear once, not once more for each start.
            Assert.Equal(new[] { Tower("14_10").gameObject }, World.Battle.warp_towers);
        }

        [Fact]
        public void MountainBetweenTowersBlocksTheSendAlsoAfterRetargetingAndAClearLineSends()
        {
            // own tower at 8_3, a mountain row at 6 in front of it, two enemies behind the same
            // mountain chip and a neutral tower beside it
            var wall = Block(0, 17, 6, 6, 1);
            // The wall fills row 6 from x 0 to 17; the own tower is on one side and the enemies at
            // 5_18 and 7_20 and the neutral 14_3 are on the other.
            PlayMap(0, wall.tiles, wall.ids, "\"8_3\",\"5_18\",\"7_20\",\"14_3\"", "0,0,0,0", "1,2,2,0", "30,10,10,10", "20,5,5,0");
            var tower = Tower("8_3");
            float hp = tower.hp;
            Run("tap 8_3", "tap 5_18");
            Assert.Empty(Send("Send100"));
            // A third tap picks a new target with the same source; the mountain must still block
            // the send.
            Run("tap 8_3", "tap 5_18", "tap 7_20");
            Assert.Empty(Send("Send100"));
            // A blocked send must not take any strength from the tower.
            Assert.True(tower.hp >= hp);

            Run("tap 8_3", "tap 14_3");
            Assert.NotEmpty(Send("Send100"));
        }

        [Fact]
        public void ForestSlowsTheMarch()
        {
            // two equal marches side by side, forest on the left one's way
            var forest = Block(0, 6, 6, 15, 0);
            // The forest covers x 0 to 6 and rows 6 to 15, so the march from 2_3 to 2_18 crosses
            // it and the one from 12_3 to 12_18 does not.
            PlayMap(0, forest.tiles, forest.ids, "\"2_3\",\"12_3\",\"2_18\",\"12_18\",\"16_21\"", "0,0,0,0,0", "1,1,0,0,2", "30,30,50,50,10", "20,20,0,0,1");
            Run("tap 2_3", "tap 2_18");
            var left = Send("Send100");
            Run("tap 12_3", "tap 12_18");
            var right = Send("Send100");
            var frames = MarchUntilArrived(left.Concat(right).ToList());
            // The first soldiers in the list are the left group, since the right group was joined
            // after it.
            double slow = frames.Take(left.Count).Average(), fast = frames.Skip(left.Count).Average();
            Assert.True(slow > fast * 1.15, "forest " + slow + " frames, plain " + fast);
        }

        [Fact]
        public void VolcanoAndSandHurtMarchingSoldiers()
        {
            // Each stage is launched afresh with the same progress.
            foreach (var stage in new[] { 13, 16 })
            {
                LaunchWithProgress(19);
                StartStage(stage);
                if (stage == 13) Run("press Tutorial13Close");
                Run("tap 8_2", "tap 8_11");
                var group = Send("Send100");
                float sent = group.Sum(c => c.hp);
                MarchUntilArrived(group);
                // Each stage's floor must leave the group with less strength than it had when
                // sent.
                Assert.True(group.Sum(c => c.hp) < sent, "stage " + stage + ": " + sent + " sent, " + group.Sum(c => c.hp) + " arrived");
            }
        }

        [Fact]
        public void SnowFloorMakesMarchingSoldiersSlipBack()
        {
            // Map type 2 with chip 100 lays snow over rows 6 to 15 along the whole width.
            var snow = Block(0, 17, 6, 15, 100);
            PlayMap(2, snow.tiles, snow.ids, "\"8_3\",\"8_19\",\"16_21\"", "0,0,0", "1,0,2", "80,50,10", "75,0,1");
            Run("tap 8_3", "tap 8_19");
            var group = Send("Send100");
            // Progress is measured along the unit direction from the source tower to the target
            // tower.
            Vector2 from = Tower("8_3").transform.position, dir = ((Vector2)Tower("8_19").transform.position - from).normalized;
            var best = group.Select(c => Vector2.Dot((Vector2)c.transform.position - from, dir)).ToList();
            bool slipped = false;
            for (int f = 0; f < 900 && !slipped && group.Any(c => c.state == 1); f++)
            {
                EngineLoop.Frame();
                for (int i = 0; i < group.Count; i++)
                {
                    float p = Vector2.Dot((Vector2)group[i].transform.position - from, dir);
                    // A drop of more than 0.05 below the best progress so far counts as a slip;
                    // smaller wobble does not.
                    if (group[i].state == 1 && p < best[i] - 0.05f) slipped = true;
                    best[i] = Mathf.Max(best[i], p);
                }
            }
            Assert.True(slipped);
        }

        [Fact]
        public void PlayerWithoutTowerStrengthAndSoldiersLoses()
        {
            LaunchWithProgress(5);
            // The difficulty is set through the options window before the stage starts.
            Run("press OptionButton", "press Hard", "press OptionClose");
            StartStage(6);
            var end = Run("wait 200", "screen");
            Assert.Contains("[music] lose", end);
            Assert.Contains("text Failed \"Failed\"", end);
            // Only the part after the last GameMain heading is checked; no building there may be
            // listed as the player's.
            Assert.DoesNotContain(" player ", end.Substring(end.LastIndexOf("[GameMain]")));
            Assert.Equal(0, Mathf.RoundToInt(World.Battle.now_hps[OwnerDatas.Owner.player]));
        }
    }
}
