/*
 * Drives the plug-in through Host. Each test types lines as the local player and checks the
 * returned chat and command output, the world's Characters and, where needed, the console. The
 * static constructor builds one world with four players: Ragnar is local, and two players share
 * the name Bjorn. The instance constructor destroys every training dummy. Unity finishes that
 * destruction during the next frame a test runs, so dummies from earlier tests are gone before
 * anything is counted. Tests that swap shared state, such as the local player, the scene instance,
 * a named prefab or the removal flag, put it back before they finish.
 */
using System;
using System.IO;
using System.Linq;
using RandomBullshit;
using UnityEngine;
using Xunit;

// The plug-in patches with Harmony once per process, so every test shares one loaded plug-in and world.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RandomBullshit.Tests
{
    public sealed class PluginTests
    {
        static PluginTests()
        {
            Host.Start(new[] { "Ragnar", "Lagertha", "Bjorn", "Bjorn" });
        }

        /// <summary>
        /// Runs before every test, so each one starts without dummies once its first frame passes.
        /// </summary>
        public PluginTests()
        {
            foreach (Character dummy in Dummies())
            {
                UnityEngine.Object.Destroy(dummy.gameObject);
            }
        }

        private static Character[] Dummies()
        {
            return UnityEngine.Object.FindObjectsByType<Character>(FindObjectsSortMode.None).Where(TrainingDummyDpsDisplayPatch.IsTrainingDummy).ToArray();
        }

        /// <summary>
        /// Returns the last dummy the search finds after the command; Last throws if nothing was
        /// spawned.
        /// </summary>
        private static Character Spawn(string line = "/spawndummy")
        {
            Host.Enter(line);
            return Dummies().Last();
        }

        // The label is rebuilt every 0.1 s, so it is read once that has passed.
        private static string Label(Character dummy)
        {
            Host.Enter("wait 0.1");
            // Null when no active TextMesh remains, which is how a hidden label shows up.
            return dummy.GetComponentsInChildren<TextMesh>().FirstOrDefault()?.text;
        }

        /// <summary>
        /// Throws when no player has the name; for a shared name it returns whichever one it finds
        /// first.
        /// </summary>
        private static Player Named(string name) => Player.GetAllPlayers().First(player => player.GetPlayerName() == name);

        /// <summary>
        /// Console.Out is swapped to capture writes and is restored in finally, so a failing action
        /// cannot leave later output redirected.
        /// </summary>
        private static string Log(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }

            return log.ToString();
        }

        [Fact]
        public void LoadRegistersTwmOnTheHammer()
        {
            GameObject prefab = ZNetScene.instance.GetPrefab(TrainingWithMexicanitoPiece.PrefabName);

            Assert.NotNull(prefab.GetComponent<TwmTrainingDummyMarker>());
            Assert.NotNull(prefab.GetComponent<TrainingDummyRegeneration>());
            // Passing true includes inactive children, so every AI anywhere in the prefab must be
            // disabled.
            Assert.All(prefab.GetComponentsInChildren<BaseAI>(true), ai => Assert.False(ai.enabled));
            Assert.True(prefab.GetComponent<Piece>().m_canBeRemoved);
            Assert.Equal("T.W.M", Localization.instance.Localize(prefab.GetComponent<Character>().m_name));
        }

        [Fact]
        public void KillCommandKillsTheNamedPlayerWhateverTheCase()
        {
            // The name matches whatever its case, and the reply echoes it as typed.
            Assert.Contains("Joke-killed LAGERTHA.", Host.Enter("/kill LAGERTHA"));
            Assert.True(Named("Lagertha").IsDead());
            Assert.False(Named("Ragnar").IsDead());
        }

        [Fact]
        public void KillCommandRefusesWhatItCannotKill()
        {
            Assert.Contains("Usage: /kill <player name>", Host.Enter("/kill"));
            Assert.Contains("No online player found named 'Nobody'.", Host.Enter("/kill Nobody"));
            Assert.Contains("More than one online player is named 'Bjorn'; use a unique name.", Host.Enter("/kill Bjorn"));
            Assert.All(Player.GetAllPlayers().Where(player => player.GetPlayerName() == "Bjorn"), bjorn => Assert.False(bjorn.IsDead()));
            // "/killer" is not the command, so it appears only as Ragnar's plain chat line.
            Assert.Equal(new[] { "Ragnar: /killer" }, Host.Enter("/killer"));
        }

        [Fact]
        public void SpawnDummyPutsTwmThreeMetresAheadAtFullHealth()
        {
            Assert.Contains("Spawned T.W.M. for testing.", Host.Enter("/spawndummy"));

            Character dummy = Assert.Single(Dummies());
            // The local player stands at the origin facing +z, so 3 m ahead is z = 3, compared to
            // three decimals.
            Assert.Equal(3f, dummy.transform.position.z, 3);
            Assert.Equal("T.W.M", Localization.instance.Localize(dummy.m_name));
            Assert.Equal(500000f, dummy.GetHealth());
            Assert.Equal(500000f, dummy.GetMaxHealth());
        }

        [Fact]
        public void SpawnDummyChoosesThePrefabOrPrintsUsage()
        {
            Assert.Contains("Spawned T.W.I.G. for testing.", Host.Enter("/spawndummy twig"));
            Assert.Equal(500000f, Assert.Single(Dummies()).GetMaxHealth());
            Assert.Contains("Spawned T.W.M. for testing.", Host.Enter("/spawndummy TWM"));
            Assert.Contains("Usage: /spawndummy [twig|twm]", Host.Enter("/spawndummy foo"));
            Assert.Equal(new[] { "Ragnar: /spawndummyx hi" }, Host.Enter("/spawndummyx hi"));
            // Only the twig and TWM commands spawned; the usage line and the chat line added
            // nothing.
            Assert.Equal(2, Dummies().Length);

            GameObject twig = ZNetScene.instance.m_namedPrefabs["piece_TrainingDummy"];
            // Taking the entry out of the name lookup forces the unavailable-prefab path; it is
            // put back afterwards so later tests can spawn twig.
            ZNetScene.instance.m_namedPrefabs.Remove("piece_TrainingDummy");
            Assert.Contains("Cannot spawn training dummy: prefab 'piece_TrainingDummy' is unavailable.", Host.Enter("/spawndummy twig"));
            ZNetScene.instance.m_namedPrefabs["piece_TrainingDummy"] = twig;
        }

        [Fact]
        public void CommandsNeedAPlayerAndANetworkScene()
        {
            Player player = Player.m_localPlayer;
            Player.m_localPlayer = null;
            Assert.Contains("Cannot spawn a training dummy because no local player is available.", Host.Enter("/spawndummy"));
            Assert.Contains("Cannot remove a training dummy because no local player is available.", Host.Enter("/removedummy"));
            Player.m_localPlayer = player;

            ZNetScene scene = ZNetScene.instance;
            ZNetScene.instance = null;
            Assert.Contains("Cannot spawn a training dummy because the network scene is unavailable.", Host.Enter("/spawndummy"));
            Assert.Contains("Cannot remove a training dummy because the network scene is unavailable.", Host.Enter("/removedummy"));
            ZNetScene.instance = scene;
            // Neither failing spawn created a dummy.
            Assert.Empty(Dummies());
        }

        [Fact]
        public void DummiesNeverDieOfDamage()
        {
            foreach (Character dummy in new[] { Spawn(), Spawn("/spawndummy twig") })
            {
                // A hit of 1,000,000 is twice the dummy's 500,000 health, yet it leaves the dummy
                // at 1.
                Host.Enter("hit 1000000");

                // Unity's overloaded comparison treats a destroyed object as null, so this proves
                // the dummy still exists.
                Assert.True(dummy != null);
                Assert.False(dummy.IsDead());
                Assert.Equal(1f, dummy.GetHealth());
                UnityEngine.Object.Destroy(dummy.gameObject);
            }
        }

        [Fact]
        public void HitsShowTheDpsOverTheDummyCountedOnce()
        {
            Character dummy = Spawn();

            Host.Enter("hit 120");
            Host.Enter("hit 80");

            // 120 + 80 = 200: each hit adds to the total exactly once.
            Assert.Equal("200", Label(dummy));
        }

        [Fact]
        public void DpsKeepsToItsWindowResetsWhenIdleAndHides()
        {
            Character dummy = Spawn();

            // Hits 2 s apart never idle out, so the 5 s window drops the first and divides by 5.
            foreach (string line in new[] { "hit 100", "wait 1.95", "hit 100", "wait 1.95", "hit 100", "wait 1.95", "hit 100" })
            {
                Host.Enter(line);
            }

            Assert.Equal("60", Label(dummy));
            // After a 3 s pause the next hit reads 50 alone, so the earlier hits no longer count.
            Host.Enter("wait 3");
            Host.Enter("hit 50");
            Assert.Equal("50", Label(dummy));
            Host.Enter("wait 5");
            // Five idle seconds hide the label, so Label returns null.
            Assert.Null(Label(dummy));
        }

        [Fact]
        public void DummyHealsOnceFiveSecondsAfterTheLastHit()
        {
            Character dummy = Spawn("/spawndummy twig");

            Host.Enter("hit 100");
            Host.Enter("wait 4.5");
            // 100 damage leaves 499,900 at 4.5 s, and the dummy is back at full health by 5 s.
            Assert.Equal(499900f, dummy.GetHealth());
            Host.Enter("wait 0.5");
            Assert.Equal(500000f, dummy.GetHealth());

            // Lowering health without a hit starts no heal, even after 6 s.
            dummy.SetHealth(10f);
            Host.Enter("wait 6");
            Assert.Equal(10f, dummy.GetHealth());
        }

        [Fact]
        public void NonOwnerAttackerRecordsItsOwnHit()
        {
            Character dummy = Spawn();
            // Ownership moves to peer 2, so this client is only the attacker.
            dummy.GetComponent<ZNetView>().GetZDO().m_owner = 2;

            Host.Enter("hit 120");

            // The damage RPC goes to the owner, so only the attacker's label moves here.
            Assert.Equal(500000f, dummy.GetHealth());
            Assert.Equal("120", Label(dummy));
        }

        [Fact]
        public void RemoveDummyRemovesTheNearest()
        {
            Character dummy = Spawn();

            Assert.Contains("Removed the nearest training dummy.", Host.Enter("/removedummy"));
            Assert.True(dummy == null);
        }

        [Fact]
        public void RemoveDummyKeepsToRangeAndOwnership()
        {
            Character near = Spawn();
            Character far = Spawn("/spawndummy twig");
            // The twig dummy moves to 8.5 m, beyond the 8 m removal range, while the TWM dummy
            // stays at 3 m.
            far.transform.position = new Vector3(0f, 0f, 8.5f);
            Assert.Contains("Usage: /removedummy", Host.Enter("/removedummy now"));
            near.GetComponent<ZNetView>().GetZDO().m_owner = 2;
            // The nearest dummy belongs to peer 2, so it is refused and the farther one is not
            // tried instead.
            Assert.Contains("Cannot remove the training dummy because your player does not own it.", Host.Enter("/removedummy"));
            near.GetComponent<ZNetView>().GetZDO().m_owner = ZNetView.s_localPeer;

            Host.Enter("/removedummy");

            Assert.True(near == null);
            Assert.Contains("No training dummy found within 8 meters.", Host.Enter("/removedummy"));
            Assert.True(far != null);
        }

        [Fact]
        public void HammerTakesADummyDownWithItsResources()
        {
            Character dummy = Spawn();

            // Console output is captured to see the resource drop that happens on the hammer path.
            string log = Log(() => Host.Enter("remove"));

            Assert.True(dummy == null);
            Assert.Contains("piece_TWMTrainingDummy(Clone) drops its resources.", log);
            // The removal flag is cleared once the hammer removal ends.
            Assert.False(TrainingDummyRemovalContext.IsRemovingPiece);
        }

        [Fact]
        public void DestructionAndDropsWaitForARemoval()
        {
            Character dummy = Spawn();
            Destructible destructible = dummy.gameObject.AddComponent<Destructible>();
            HitData hit = new HitData();

            string log = Log(() =>
            {
                // Outside a removal, destroying and dropping resources do nothing: the dummy
                // survives and nothing is logged.
                destructible.Destroy(hit);
                dummy.GetComponent<WearNTear>().Destroy(hit, false);
                dummy.GetComponent<Piece>().DropResources(hit);
            });

            Assert.True(dummy != null);
            Assert.Empty(log);
            // With the flag set, drops and destruction go through; it is cleared again for the
            // tests that follow.
            TrainingDummyRemovalContext.IsRemovingPiece = true;
            Assert.NotEmpty(Log(() => dummy.GetComponent<Piece>().DropResources(hit)));
            destructible.Destroy(hit);
            TrainingDummyRemovalContext.IsRemovingPiece = false;
            Assert.True(dummy == null);
        }
    }
}
