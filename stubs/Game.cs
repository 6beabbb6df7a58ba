// Stand-in for the game: the world runs each mod's world update every frame; the local player,
// its view and its animator.
using SonsSdk;
using TheForest.Utils;
using UnityEngine;
using UnityEngine.Rendering;

namespace TheForest {
    public class Game {
        const float FrameTime = 1 / 60f;

        const string PlayerForm = """
material skin Sons/HDRPLit
LocalPlayer
 RaceSystem
  WhiteHead
   Head skin
  WhiteArms
   LeftHandTrim skin
   RightHandTrim skin
 PlayerAnimator
  Root
   Hips
    Spine
     Spine1
      Spine2
       Neck
        Neck1
         Head
""";

        readonly SonsMod[] mods;

        public Game(params SonsMod[] mods) {
            this.mods = mods;
            LocalPlayer.GameObject = null;
        }

        public void Frame(KeyCode? keyDown = null) {
            (Time.deltaTime, Input.keyDown) = (FrameTime, keyDown);
            foreach (var mod in mods) {
                mod.OnWorldUpdatedCallback();
            }
            Input.keyDown = null;
        }

        // Frames until that much time has passed, at least one.
        public void Wait(float seconds) {
            for (var passed = 0f; passed == 0 || passed < seconds; passed += FrameTime) {
                Frame();
            }
        }

        public void Spawn() {
            var player = (GameObject)AssetBundle.Read(PlayerForm).LoadAsset("LocalPlayer", typeof(GameObject));
            for (var bone = player.transform.Find("PlayerAnimator/Root/Hips"); bone; bone = bone.childCount > 0 ? bone.GetChild(0) : null) {
                bone.localPosition = new Vector3(0, 0.1f, 0);
            }
            LocalPlayer.GameObject = player;
            SetView(false);
            foreach (var mod in mods) {
                mod.OnGameStart();
            }
        }

        public void SetView(bool thirdPerson) =>
            Player("RaceSystem/WhiteHead/Head").GetComponent<SkinnedMeshRenderer>().shadowCastingMode = thirdPerson ? ShadowCastingMode.On : ShadowCastingMode.ShadowsOnly;

        public void MoveHips(Vector3 by) => Player("PlayerAnimator/Root/Hips").position += by;

        public void TurnNeck(float degrees) {
            var neck = Player("PlayerAnimator/Root/Hips/Spine/Spine1/Spine2/Neck");
            neck.rotation = Quaternion.AngleAxis(degrees, Vector3.up) * neck.rotation;
        }

        static Transform Player(string path) => LocalPlayer.GameObject.transform.Find(path);
    }
}
