/*
 * Exercises the shared-maps screens and the server error path against a DynamoDB-compatible
 * server, reached through the endpoint variable the AWS SDK reads. Maps are uploaded and liked
 * through World.DB as the game does it, and rows are read straight from the tables with an SDK
 * client for checks the screen can't show. Server swaps that variable so later launches reach a
 * private node process or a closed port, then restores it on dispose, so it has to be created
 * before the launch it should affect. Tests on the shared server tag their map names to stay apart
 * from every other test's maps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using Amazon;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.Model;
using Amazon.Runtime;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Shared maps (job 10) and server errors (job 11). The suite's server keeps every test's maps,
    /// so those tests use their own names; tests needing an empty table or a stopped server run
    /// their own dynalite.
    /// </summary>
    public class OnlineTests : GameTest
    {
        // player 8_3 (20 of 30) against enemy1 8_17 (3 of 10), as the editor writes it
        const string MapJson = "{\"map_type\":0,\"m_t\":[],\"m_i\":[],\"b_t\":[\"8_3\",\"8_17\"],\"b_i\":[0,0],\"o\":[1,2],\"b_mh\":[30,10],\"b_h\":[20,3]}";
        /// <summary>
        /// Client sets no service URL, so the table checks read whichever server this variable
        /// names at that moment.
        /// </summary>
        const string Endpoint = "AWS_ENDPOINT_URL_DYNAMODB";

        /// <summary>
        /// Six hex characters of a new GUID make this instance's map names unique on the shared
        /// server, so list and search checks match only its own maps.
        /// </summary>
        readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        /// <summary>10 cleared stages, the shared maps opened and the policy agreed: a user is registered.</summary>
        void Register()
        {
            LaunchWithProgress(10);
            Run("press EveryOneMapButton", "wait 3", "press AgreePolicy", "wait 3");
        }

        /// <summary>A map sent by the game's upload code (the editor's), liked by its like code; returns its stage id.</summary>
        long Upload(string name, int likes = 0)
        {
            // The upload reports through GameData: the short wait lets the frame loop finish the
            // request, after which server_save_state must read map_save and share_id holds the new
            // stage id.
            World.DB.saveMap(name, MapJson);
            Run("wait 0.2");
            Assert.Equal(GameManager.ServerStatus.map_save, GameData.server_save_state);
            long id = GameData.share_id;
            // Each like is its own request with a wait after it; Upload("L3", 3) sends three, and
            // the list shows "L3 | 3".
            for (int i = 0; i < likes; i++) { World.DB.sendGood(id); Run("wait 0.1"); }
            return id;
        }

        /// <summary>The listed maps as shown, "NAME | LIKES", in page order.</summary>
        List<string> Listed() =>
            Regex.Matches(Run("screen"), "button OnlineMapButton\\(Clone\\) \"([^\"]*)\"").Select(m => m.Groups[1].Value).ToList();

        static AmazonDynamoDBClient Client() => new AmazonDynamoDBClient(new BasicAWSCredentials("test", "test"), RegionEndpoint.USEast1);

        static Dictionary<string, AttributeValue> Item(string table, string key, string value)
        {
            using var client = Client();
            // Blocks on the task's Result, with a new client disposed after the single call.
            return client.GetItemAsync(table, new Dictionary<string, AttributeValue> { [key] = new AttributeValue { S = value } }).Result.Item;
        }

        /// <summary>A map row written straight to the server (the game's own upload needs the list's status left alone).</summary>
        static void PutMap(int id, string user)
        {
            using var client = Client();
            // Rows carry del 0 and good 0 with the given stage id and owner, so they look like
            // fresh uploads.
            client.PutItemAsync("EncampmentGame", new Dictionary<string, AttributeValue> {
                ["del"] = new AttributeValue { N = "0" }, ["stage_id"] = new AttributeValue { N = id.ToString() },
                ["user_id"] = new AttributeValue { S = user }, ["name"] = new AttributeValue { S = "Map" + id },
                ["json"] = new AttributeValue { S = MapJson }, ["good"] = new AttributeValue { N = "0" } }).Wait();
        }

        /// <summary>The next launches talk to a dynalite of the test's own, or to a port where nothing listens.</summary>
        sealed class Server : IDisposable
        {
            /// <summary>
            /// Kept so Dispose can restore it and later tests reach the suite's server again.
            /// </summary>
            readonly string before = Environment.GetEnvironmentVariable(Endpoint);
            Process node;
            public int Port;

            public Server(bool running = true)
            {
                if (running) Start();
                else
                {
                    // Binding port 0 lets the system pick a free port, released at once so nothing
                    // listens there and every request fails to connect.
                    var free = new TcpListener(IPAddress.Loopback, 0);
                    free.Start();
                    Port = ((IPEndPoint)free.LocalEndpoint).Port;
                    free.Stop();
                }
                // Set only once the port is known.
                Environment.SetEnvironmentVariable(Endpoint, "http://127.0.0.1:" + Port);
            }

            /// <summary>
            /// CallerFilePath fills in this source file's path at compile time, so start.js is
            /// found beside the tests folder whatever the working directory.
            /// </summary>
            static string StartJs([CallerFilePath] string me = "") => Path.Combine(Path.GetDirectoryName(me), "..", "stubs", "dynamodb", "start.js");

            /// <summary>Starts it (again, on the same port, with empty tables) and waits for its ready line.</summary>
            public void Start()
            {
                // The first start passes Port 0; the real port comes from the ready line, so a
                // restart passes that same port and the endpoint variable stays right.
                node = Process.Start(new ProcessStartInfo("node", StartJs() + " " + Port) { RedirectStandardOutput = true });
                var ready = node.StandardOutput.ReadLine();
                // Takes the text after the last colon: a ready line ending ":41234" gives 41234.
                Port = int.Parse(ready.Substring(ready.LastIndexOf(':') + 1));
            }

            /// <summary>
            /// Waiting for exit makes sure the process is gone before a Start on the same port.
            /// </summary>
            public void Stop() { node.Kill(); node.WaitForExit(); }

            public void Dispose()
            {
                // Kills only a process still running, so a test that stopped it already doesn't
                // fail here.
                if (node != null && !node.HasExited) Stop();
                Environment.SetEnvironmentVariable(Endpoint, before);
            }
        }

        [Fact]
        public void FirstVisitAsksThePolicyRegistersAUserAndTheNextLaunchFindsIt()
        {
            LaunchWithProgress(10);
            var first = Run("press EveryOneMapButton", "wait 3", "screen");
            Assert.Contains("window PolicyWindow", first);
            var agreed = Run("press AgreePolicy", "wait 3", "screen");
            Assert.Contains("[save] SAVE", agreed);
            Assert.Contains("[save] DATAS", agreed);
            Assert.Contains("button SortButton \"New\"", agreed);
            string unique = UserData.unique_id, user = UserData.user_id;
            Assert.Contains(unique, File.ReadAllText(Path.Combine(SaveDir, "DATAS")));
            // The User table maps the unique id to the user id, and the TableCount row named
            // user_id holds a count equal to this user's id.
            Assert.Equal(user, Item("User", "ID", unique)["user_id"].S);
            Assert.Equal(user, Item("TableCount", "name", "user_id")["count"].N);

            // The relaunch finds the user in DATAS: no policy, no new save and the count
            // unchanged, so no second user is registered.
            Launch();
            var again = Run("press EveryOneMapButton", "wait 3", "screen");
            Assert.DoesNotContain("PolicyWindow", again);
            Assert.DoesNotContain("[save] DATAS", again);
            Assert.Equal((unique, user), (UserData.unique_id, UserData.user_id));
            Assert.Equal(user, Item("TableCount", "name", "user_id")["count"].N);
        }

        [Fact]
        public void MapsAreListedFourAPageByNewestOrLikesAndMorePagesLoadAsTheyGo()
        {
            // A private server starts with empty tables, so these ten maps are the only ones and
            // the order is exact.
            using var server = new Server();
            Register();
            var ids = Enumerable.Range(1, 9).Select(i => Upload("L" + i, i)).ToList();
            Thread.Sleep(1100);   // createTime has whole seconds
            Upload("Newest");

            Launch();
            Run("press EveryOneMapButton", "wait 3");
            var newest = Listed();
            // Newest first, four to a page.
            Assert.Equal(("Newest | 0", 4), (newest[0], newest.Count));
            var likes = Run("press SortButton", "wait 3", "screen");
            Assert.Contains("button SortButton \"Popular\"", likes);
            Assert.Contains("button NextPage", likes);
            Assert.DoesNotContain("button PrevPage", likes);
            Assert.Equal(new[] { "L9 | 9", "L8 | 8", "L7 | 7", "L6 | 6" }, Listed());
            Run("press NextPage", "wait 2");
            Assert.Equal(new[] { "L5 | 5", "L4 | 4", "L3 | 3", "L2 | 2" }, Listed());
            var last = Run("press NextPage", "wait 2", "screen");   // beyond the first load of eight
            // Ten maps make pages of four, four and two, the third read after a further load.
            Assert.Equal(new[] { "L1 | 1", "Newest | 0" }, Listed());
            Assert.DoesNotContain("button NextPage", last);
            // Going back and forward again shows the same last page, with no entry repeated.
            Run("press PrevPage", "wait 2", "press NextPage", "wait 2");
            Assert.Equal(new[] { "L1 | 1", "Newest | 0" }, Listed());

            // Typing an id searches at once; ids[4] is the stage id of L5.
            Run("type IdInput " + ids[4], "wait 2");
            Assert.Equal(new[] { "L5 | 5" }, Listed());
        }

        [Fact]
        public void SearchByIdShowsThatMapAnUnknownIdNoneAndAnEmptySearchTheListAgain()
        {
            Register();
            var name = "Find-" + tag;
            long id = Upload(name);
            Launch();
            Run("press EveryOneMapButton", "wait 3", "type IdInput " + id, "wait 2");
            Assert.Equal(new[] { name + " | 0" }, Listed());
            Assert.Contains("button SortButton \"Search ID\"", Run("screen"));
            Run("type IdInput 987654321", "wait 2");
            Assert.Empty(Listed());
            // An empty id ends the search and shows the newest list again, which includes the map
            // just uploaded.
            var back = Run("type IdInput", "wait 2", "screen");
            Assert.Contains("button SortButton \"New\"", back);
            Assert.Contains(name + " | 0", Listed());
        }

        [Fact]
        public void EditorModeListsOnlyTheUsersOwnMaps()
        {
            // A subfolder as the data path makes Register create a second user, whose map must not
            // be listed below.
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", Directory.CreateDirectory(Path.Combine(SaveDir, "other")).FullName);
            Register();
            Upload("Other-" + tag);
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", SaveDir);
            Register();
            // The names carry " | 0" as the list prints them; Split keeps only the name for the
            // upload.
            var mine = Enumerable.Range(1, 5).Select(i => "Mine" + i + "-" + tag + " | 0").ToList();
            foreach (var m in mine) Upload(m.Split(' ')[0]);

            Launch();
            var shown = Run("press MapEditorButton", "wait 3", "screen");
            Assert.Contains("button NewMapButton", shown);
            Assert.DoesNotContain("SortButton", shown);
            Assert.DoesNotContain("IdInput", shown);
            // Five own maps fill a page of four and a page of one; sorting before comparing leaves
            // page order unchecked.
            var pages = Listed();
            var last = Run("press NextPage", "wait 2", "screen");
            pages.AddRange(Listed());
            Assert.DoesNotContain("button NextPage", last);
            Assert.Equal(mine, pages.OrderBy(p => p));
        }

        [Fact]
        public void AMapsDetailPlaysItAndItsLikeAddsOneOnce()
        {
            Register();
            Upload("Spare-" + tag);   // a stage id other than 1, which has no like button
            var name = "Like-" + tag;
            long id = Upload(name);
            Launch();
            // Seeded so the battle plays the same way each run.
            UnityEngine.Random.InitState(5);
            // The steps from the list entry to the won battle; Skip(1) drops the entry press once
            // the detail is already open.
            string[] play = { "press OnlineMapButton(Clone)", "wait 3", "press PlayButton", "wait 6", "tap 8_3", "tap 8_17", "press Send100", "wait 20" };
            var detail = Run("press EveryOneMapButton", "wait 3", "type IdInput " + id, "wait 2", "press OnlineMapButton(Clone)", "wait 3", "screen");
            Assert.Contains("text StageName \"" + name + "\"", detail);
            Assert.Contains("text StageId \"StageID : " + id + "\"", detail);
            var result = Run(play.Skip(1).Append("screen").ToArray());
            Assert.Contains("mode: battle_end", result);
            // The trailing newline shows the button is not yet locked; carriage returns are
            // removed first so the text matches on any platform.
            Assert.Contains("button ResultLike \"Like\"\n", result.Replace("\r", ""));
            Assert.Contains("button ResultLike \"Like\" [locked]", Run("press ResultLike", "wait 2", "screen"));

            Run("press ResultBack", "wait 4", "type IdInput " + id, "wait 2");
            Assert.Equal(new[] { name + " | 1" }, Listed());
            // Played again, the like button starts locked, and after a relaunch the stage id is
            // still in good_stage_ids, so it was saved.
            Assert.Contains("button ResultLike \"Like\" [locked]", Run(play.Append("screen").ToArray()));
            Launch();
            Assert.Contains(id, GameData.good_stage_ids);
        }

        [Fact]
        public void AFailedStepShowsTheErrorWindowAndRetryRepeatsItOnceTheServerIsBack()
        {
            // Started and then stopped, the server leaves a known port where nothing listens until
            // Start runs again.
            using var server = new Server();
            server.Stop();
            LaunchWithProgress(10);
            var failed = Run("press EveryOneMapButton", "wait 3", "press AgreePolicy", "wait 3", "screen");
            Assert.Contains("window ErrorWindow", failed);
            Assert.Contains("window ErrorWindow", Run("press Retry", "wait 3", "screen"));

            server.Start();
            var retried = Run("press Retry", "wait 3", "screen");
            Assert.Contains("[save] DATAS", retried);
            Assert.DoesNotContain("ErrorWindow", retried);
            Assert.Contains("button SortButton \"New\"", retried);
            // The restarted tables are empty, so the retried registration gets user id 1.
            Assert.Equal("1", Item("User", "ID", UserData.unique_id)["user_id"].S);

            // a search, the first use of the maps table, fails; retried, it finds nothing in the new tables
            server.Stop();
            // The search fails while the server is down; the restart brings empty tables again, so
            // the retried search lists nothing.
            Assert.Contains("window ErrorWindow", Run("type IdInput 1", "wait 3", "screen"));
            server.Start();
            var found = Run("press Retry", "wait 3", "screen");
            Assert.DoesNotContain("ErrorWindow", found);
            Assert.Contains("button SortButton \"Search ID\"", found);
            Assert.Empty(Listed());
        }

        [Fact]
        public void RetryOfTheEditorsListStillListsOnlyOwnMaps()
        {
            using var server = new Server();
            LaunchWithProgress(10);
            Run("press MapEditorButton", "wait 3", "press AgreePolicy", "wait 3", "press MapsBackTitle", "wait 3");
            server.Stop();
            Assert.Contains("window ErrorWindow", Run("press MapEditorButton", "wait 3", "screen"));

            server.Start();
            // Written after the restart: one row for this user, whose id is still held locally,
            // and one for another user.
            PutMap(1, UserData.user_id);
            PutMap(2, "someone else");
            // The retried list keeps the own-user filter, so only Map1 shows.
            Run("press Retry", "wait 3");
            Assert.Equal(new[] { "Map1 | 0" }, Listed());
        }

        [Fact]
        public void BackToTitleFromTheErrorWindowEndsTheWaiting()
        {
            using var server = new Server(running: false);
            LaunchWithProgress(10);
            Assert.Contains("window ErrorWindow", Run("press EveryOneMapButton", "wait 3", "press AgreePolicy", "wait 3", "screen"));
            // Back to title from the error window lands on the title, not on the shared-maps
            // scene.
            var title = Run("press ErrorBackTitle", "wait 3", "screen");
            Assert.Contains("[Title]", title);
            Assert.Contains("button EveryOneMapButton \"Everyone's Maps\"\n", title.Replace("\r", ""));
            Assert.DoesNotContain("[EveryOneMap]", title);
            Assert.DoesNotContain("ErrorWindow", title);
            // Pressing the button again starts a new attempt that fails the same way, so nothing
            // was left waiting.
            Assert.Contains("window ErrorWindow", Run("press EveryOneMapButton", "wait 3", "screen"));
        }
    }
}
