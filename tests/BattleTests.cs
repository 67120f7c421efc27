using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class BattleTests : GameTest
    {
        TowerManager Tower(string tile) => World.BattleMapDatas.transform.Find("BuildParent/" + tile).GetComponent<TowerManager>();

        List<CharacterManager> Marching(OwnerDatas.Owner owner) =>
            World.BattleCharacters.GetComponentsInChildren<CharacterManager>().Where(c => c.owner == owner && c.state == 1).ToList();

        /// <summary>Stage 1 from the title, up to the battle's first moments (tutorial closed).</summary>
        void StartStageOne()
        {
            Launch();
            Random.InitState(5);
            Run("press GameStartOK", "press StageSelectButton", "wait 3", "press Stage1", "wait 2", "press PlayButton", "wait 6", "press Tutorial1Close");
            Assert.Equal(GameManager.GameMode.battle, GameData.game_mode);
        }

        [Fact]
        public void PlayerWinsStageOneByTappingOwnTowerTargetAndSend()
        {
            StartStageOne();
            Run("tap 8_3", "tap 8_19");
            var sent = Run("press Send100", "screen");
            Assert.Contains("soldiers:", sent);
            Assert.True(Marching(OwnerDatas.Owner.player).Count > 0);
            var end = Run("wait 30", "screen");
            Assert.Contains("text Clear \"Clear\"", end);
            Assert.Contains("building 8_19 player", end);
            Assert.Contains("[music] win", end);
        }
    }
}
