using RedLoader;
using SonsSdk;
using TheForest;
using TheForest.Utils;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

namespace ColliePlayerMod.Tests {
    // One class: the tests share the game's static state, so they run one after another.
    public class ColliePlayerTests {
        const string Tail = "RaceSystem/collie_forest_fps_tail(Clone)";
        const string Head = "RaceSystem/collie_forest_fps(Clone)";

        static Game Start() => new Game(Loader.Load(typeof(ColliePlayerMod).Assembly));

        static Game Spawned() {
            var game = Start();
            game.Spawn();
            game.Wait(3);
            return game;
        }

        static Transform Player(string path) => LocalPlayer.GameObject.transform.Find(path);

        static IEnumerable<SkinnedMeshRenderer> Renderers(string part) =>
            Player(part).gameObject.GetChildren().Select(child => child.GetComponent<SkinnedMeshRenderer>()).OfType<SkinnedMeshRenderer>();

        /// <summary>
        /// Follows the first child from a start bone down to a leaf; for the player's Hips this
        /// gives Hips, Spine, Spine1, Spine2, Neck, Neck1, Head.
        /// </summary>
        static IEnumerable<Transform> Chain(string first) {
            for (var bone = Player(first); bone; bone = bone.childCount > 0 ? bone.GetChild(0) : null) {
                yield return bone;
            }
        }

        static void AssertHeadShadows(ShadowCastingMode mode) => Assert.All(Renderers(Head), renderer => Assert.Equal(mode, renderer.shadowCastingMode));

        /// <summary>
        /// Skip(2) passes over WhiteHead and WhiteArms from the spawn form, so exactly one tail and
        /// then one head must follow them; a leftover or duplicate copy fails.
        /// </summary>
        static void AssertOneOfEach() =>
            Assert.Equal([Tail, Head], Player("RaceSystem").gameObject.GetChildren().Skip(2).Select(child => "RaceSystem/" + child.name));

        [Fact]
        public void LoadFillsTheAssetsThenWritesTheConfig() {
            var config = Path.Combine(AppContext.BaseDirectory, "UserData", "ColliePlayerMod.cfg");
            // Deleting the file first makes the StartsWith check prove that this load wrote it.
            File.Delete(config);
            Start();
            Assert.Equal("armleft armright collie_forest_fps_tail collie_forest_fps",
                $"{ColliePrefab.ArmLeftMat.name} {ColliePrefab.ArmRightMat.name} {ColliePrefab.CollieTail.name} {ColliePrefab.CollieHead.name}");
            Assert.StartsWith("[ColliePlayerMod]", File.ReadAllText(config));
        }

        [Fact]
        public void TheDogIsBuiltWithinOneTickOfTheSpawn() {
            var game = Start();
            game.Wait(3);
            // F6 is pressed before any player exists, then the player spawns; 2.1 seconds later,
            // past one two-second tick, a single dog must still be built.
            game.Frame(KeyCode.F6);
            game.Spawn();
            game.Wait(2.1f);

            AssertOneOfEach();
            Assert.Equal((1.2f, 1.4f), (Player(Tail).localScale.x, Player(Head).localScale.x));
            var arms = new[] { "Left", "Right" }.Select(arm => Player($"RaceSystem/WhiteArms/{arm}HandTrim").GetComponent<SkinnedMeshRenderer>().material);
            Assert.Equal(["armleft Sons/HDRPLit", "armright Sons/HDRPLit"], arms.Select(material => $"{material.name} {material.shader?.name}"));
            var dog = Renderers(Tail).Concat(Renderers(Head)).ToList();
            Assert.Equal(3, dog.SelectMany(renderer => renderer.sharedMaterials).Count(material => material.shader?.name == "Sons/HDRPLit"));
            Assert.All(dog, renderer => Assert.True(renderer.renderingLayerMask == 257 && renderer.updateWhenOffscreen));
            Assert.False(Player("RaceSystem/WhiteHead").gameObject.activeSelf);
            AssertHeadShadows(ShadowCastingMode.ShadowsOnly);
        }

        [Fact]
        public void EachF6RebuildsTheDog() {
            var game = Spawned();
            var (oldTail, oldHead) = (Player(Tail), Player(Head));
            game.Frame(KeyCode.F6);
            game.Frame(KeyCode.F6);
            // Destroyed transforms compare equal to null through Object's == operator, even though
            // the test still holds the references.
            Assert.True(oldTail == null && oldHead == null);
            AssertOneOfEach();
        }

        [Fact]
        public void TheDogBonesTakeThePlayerBonePosesInTheSameFrame() {
            var game = Spawned();
            game.MoveHips(new Vector3(0.2f, 0.3f, 0));
            game.TurnNeck(40);
            game.Frame();

            var playerBones = Chain("PlayerAnimator/Root/Hips").ToDictionary(bone => bone.name);
            // The dog bones come from two skeletons and have no Spine1, so each is matched to the
            // player's bone by name rather than by place.
            var dogBones = Chain(Tail + "/tail_skeleton/Root/Hips").Concat(Chain(Head + "/collie_skeleton/Spine2"));
            Assert.Equal(["Hips", "Spine", "Spine2", "Neck", "Neck1", "Head"], dogBones.Select(bone => bone.name));
            foreach (var dog in dogBones) {
                var player = playerBones[dog.name];
                // Equal rotations make this product the identity, whose w is 1, or -1 for the same
                // rotation written negated; hence the absolute value.
                var turn = Quaternion.Inverse(dog.rotation) * player.rotation;
                Assert.True(Vector3.Distance(dog.position, player.position) < 1e-4f && MathF.Abs(turn.w) > 1 - 1e-6f, dog.name);
            }
        }

        [Fact]
        public void TheDogHeadCopiesTheViewAtTheTwoSecondTick() {
            var game = Spawned();
            // The last tick was about a second ago: half a second more doesn't reach the next.
            game.SetView(true);
            game.Wait(0.5f);
            AssertHeadShadows(ShadowCastingMode.ShadowsOnly);
            // Two more seconds cross the next tick, so the head takes On; switching back then
            // needs one more tick, reached within 2.1 seconds.
            game.Wait(2);
            AssertHeadShadows(ShadowCastingMode.On);
            game.SetView(false);
            game.Wait(2.1f);
            AssertHeadShadows(ShadowCastingMode.ShadowsOnly);
        }
    }
}
