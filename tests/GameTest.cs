using System;
using System.Collections.Generic;
using System.IO;
using Play;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the game as the start does (World.Create, then a Shell) with its own save folder,
    /// and runs typed commands, collecting everything printed.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly StringWriter Output = new StringWriter();
        protected readonly string SaveDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        protected World World;
        protected Shell Shell;

        protected GameTest()
        {
            Directory.CreateDirectory(SaveDir);
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", SaveDir);
            Environment.SetEnvironmentVariable("LANG", "en_US.UTF-8");
            EngineLoop.Log = line => Output.WriteLine(line);
        }

        /// <summary>A launch of the game: the scene is built anew and its first frame runs.</summary>
        protected void Launch()
        {
            World = World.Create();
            Shell = new Shell(World, Output);
        }

        /// <summary>Runs the commands and returns what they printed.</summary>
        protected string Run(params string[] commands)
        {
            int start = Output.GetStringBuilder().Length;
            foreach (var c in commands) Shell.Execute(c);
            return Output.ToString().Substring(start);
        }

        /// <summary>Progress as if played: set by the test (more: anything else, after the first launch), saved by the game, then a new launch.</summary>
        protected void LaunchWithProgress(int clearStage, int coin = 1, Action more = null)
        {
            Launch();
            GameData.clear_stage = clearStage;
            GameData.coin = coin;
            more?.Invoke();
            World.GameManager.saveData();
            Launch();
        }

        /// <summary>
        /// The map editor on a new map, reached as the scripts route it: 10 cleared stages, the
        /// title's editor button, the policy agreed (a user is registered online), "new map".
        /// Random is seeded after the launch.
        /// </summary>
        protected void OpenEditor(int seed = 5)
        {
            LaunchWithProgress(10);
            UnityEngine.Random.InitState(seed);
            Run("press MapEditorButton", "wait 3", "press AgreePolicy", "wait 3", "press NewMapButton", "wait 3");
        }

        /// <summary>A stage from the stage list into its battle, Random seeded with the stage's number.</summary>
        protected void StartStage(int stage)
        {
            UnityEngine.Random.InitState(stage);
            var page = stage > 10 ? "press NextPage" : "wait 0";
            Run("press StageSelectButton", "wait 3", page, "wait 1", "press Stage" + stage, "wait 2", "press PlayButton", "wait 6");
            Assert.Equal(GameManager.GameMode.battle, GameData.game_mode);
        }

        /// <summary>Stars won on a stage (0 is stage 1), as the result window keeps them; the stages before it get entries too, as the stage list makes them.</summary>
        protected static void Stars(int stage, bool easy, bool normal, bool hard)
        {
            for (int i = 0; i <= stage; i++)
                if (!GameData.stage_state.ContainsKey(i))
                    GameData.stage_state[i] = new Dictionary<string, bool> { { "Easy", false }, { "Normal", false }, { "Hard", false } };
            GameData.stage_state[stage] = new Dictionary<string, bool> { { "Easy", easy }, { "Normal", normal }, { "Hard", hard } };
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            try { Directory.Delete(SaveDir, true); } catch (IOException) { }
        }
    }
}
