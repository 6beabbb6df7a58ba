/*
 * Turns the local player into a collie. It hides the game's own first-person head, puts collie arm
 * materials on the arms, and attaches a collie head and tail loaded from an asset bundle. Every
 * world update it first copies the game skeleton's bone poses onto the collie bones. F6 rebuilds
 * the model. About every two seconds the update either retries the setup when no player has been
 * captured yet, or gives the collie head the same shadow mode the hidden game head currently has.
 * Config creates a file-backed settings category when the mod initializes.
 */
using System;
using System.IO;
using RedLoader;
using SonsSdk;
using SonsSdk.Attributes;
using SUI;
using TheForest;
using TheForest.Utils;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace ColliePlayerMod {
    /// <summary>
    /// Static holders that the SonsSdk attributes fill from the "colliefps" bundle, each by the
    /// asset name in its AssetReference; Collify reads them on every rebuild.
    /// </summary>
    [AssetBundle("colliefps")]
    public class ColliePrefab
    {
        [AssetReference("armleft")]
        public static Material ArmLeftMat { get; set; }

        [AssetReference("armright")]
        public static Material ArmRightMat { get; set; }

        [AssetReference("collie_forest_fps_tail")]
        public static GameObject CollieTail { get; set; }

        [AssetReference("collie_forest_fps")]
        public static GameObject CollieHead { get; set; }
    }

    public class ColliePlayerMod : SonsMod
    {
        /// <summary>
        /// Player captured by the last Collify call; OnWorldUpdate treats null as not yet set up
        /// and retries on the timer.
        /// </summary>
        GameObject playerObj;

        GameObject dummyHead;
        GameObject dummyArmL;
        GameObject dummyArmR;

        Material armLeftMat;
        Material armRightMat;

        SkinnedMeshRenderer dummyHeadMesh;
        Transform dummyHips;
        Transform dummySpine;
        Transform dummySpine2;
        Transform dummyNeck;
        Transform dummyNeck1;
        Transform dummyHeadBone;

        Transform tailHips;
        Transform tailSpine;

        Transform headSpine2;
        Transform headNeck;
        Transform headNeck1;
        Transform headHead;

        GameObject collieTail;
        GameObject collieHead;

        /// <summary>
        /// headVisible is the game head's shadow mode as read on this tick; lastHeadVisible is the
        /// value read on the previous tick, so SetHeadVisible runs only when the mode changes.
        /// </summary>
        bool headVisible = false;
        bool lastHeadVisible = false;

        /// <summary>
        /// Seconds between visibility checks; tickTime adds Time.deltaTime each update until it
        /// reaches this.
        /// </summary>
        float tickTimeMax = 2f;
        float tickTime = 0f;

        public ColliePlayerMod()
        {
            // Registers OnWorldUpdate as the per-update callback, which drives both bone copying
            // and the timed checks.
            this.OnWorldUpdatedCallback = new RedLoader.LemonAction(OnWorldUpdate);
        }

        protected override void OnInitializeMod()
        {
            Config.Init();
        }
        protected override void OnSdkInitialized()
        {
			ColliePlayerModUi.Create();
		}

        protected override void OnGameStart()
        {

        }

        /// <summary>
        /// ShadowsOnly keeps the collie head's shadow but leaves the mesh out of normal rendering,
        /// so it doesn't fill the first-person view; On renders it fully. Only children that carry
        /// a SkinnedMeshRenderer are changed, and nothing happens before a head exists.
        /// </summary>
        void SetHeadVisible(bool visible) {
            ShadowCastingMode shadowMode = ShadowCastingMode.ShadowsOnly;

            if (visible) {
                shadowMode = ShadowCastingMode.On;
            }

            if (collieHead) {
                collieHead.GetChildren().ForEach(child => {
                    SkinnedMeshRenderer smr = child.GetComponent<SkinnedMeshRenderer>();
                    if (smr) {
                        smr.shadowCastingMode = shadowMode;
                    }
                });
            }
        }

        /// <summary>
        /// Builds or rebuilds the collie model on the current local player, caching the game bone
        /// transforms that ImitateSkeleton copies from.
        /// </summary>
        void Collify() {

            // Destroying earlier instances first lets repeated F6 presses rebuild without stacking
            // duplicate heads and tails.
            if (collieTail != null) {
                UnityEngine.Object.Destroy(collieTail);
            }

            if (collieHead != null) {
                UnityEngine.Object.Destroy(collieHead);
            }

            playerObj = LocalPlayer.GameObject;
            // With no local player yet, playerObj stays null, so the timer in OnWorldUpdate calls
            // this again later.
            if (playerObj == null) {
                return;
            }

            // Both flags start false to match the SetHeadVisible(false) call at the end, so the
            // first timed check compares against the state actually applied.
            headVisible = false;
            lastHeadVisible = false;

            armLeftMat = ColliePrefab.ArmLeftMat;
            armRightMat = ColliePrefab.ArmRightMat;

            dummyHead = playerObj.transform.Find("RaceSystem/WhiteHead").gameObject;
            dummyArmL = playerObj.transform.Find("RaceSystem/WhiteArms/LeftHandTrim").gameObject;
            dummyArmR = playerObj.transform.Find("RaceSystem/WhiteArms/RightHandTrim").gameObject;

            dummyHips = playerObj.transform.Find("PlayerAnimator/Root/Hips");
            dummySpine = playerObj.transform.Find("PlayerAnimator/Root/Hips/Spine");
            dummySpine2 = playerObj.transform.Find("PlayerAnimator/Root/Hips/Spine/Spine1/Spine2");
            dummyNeck = playerObj.transform.Find("PlayerAnimator/Root/Hips/Spine/Spine1/Spine2/Neck");
            dummyNeck1 =  playerObj.transform.Find("PlayerAnimator/Root/Hips/Spine/Spine1/Spine2/Neck/Neck1");
            dummyHeadBone = playerObj.transform.Find("PlayerAnimator/Root/Hips/Spine/Spine1/Spine2/Neck/Neck1/Head");

            // The bundle materials get the game's lit shader, found by name, before they are put
            // on the existing arm renderers.
            armLeftMat.shader = Shader.Find("Sons/HDRPLit");
            armRightMat.shader = Shader.Find("Sons/HDRPLit");

            dummyArmL.GetComponent<SkinnedMeshRenderer>().material = armLeftMat;
            dummyArmR.GetComponent<SkinnedMeshRenderer>().material = armRightMat;

            // Hides the game's head so only the collie head shows; its renderer is still read
            // later for its shadow mode.
            dummyHead.SetActive(false);

            // The copy is created at the player position, then parented to RaceSystem with zero
            // local offset and rotation, so it ends up at RaceSystem's origin whatever the spawn
            // point was.
            collieTail = UnityEngine.Object.Instantiate(ColliePrefab.CollieTail, playerObj.transform.position, Quaternion.identity);
            collieTail.transform.SetParent(playerObj.transform.Find("RaceSystem"));
            collieTail.transform.localPosition = Vector3.zero;
            collieTail.transform.localRotation = Quaternion.identity;
            collieTail.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

            tailHips = collieTail.transform.Find("tail_skeleton/Root/Hips");
            tailSpine = collieTail.transform.Find("tail_skeleton/Root/Hips/Spine");

            // Gives each mesh child the game shader. When a renderer has more than one material,
            // every slot is changed, not just the first.
            collieTail.GetChildren().ForEach(child => {
                var smr = child.GetComponent<SkinnedMeshRenderer>();
                if (smr) {
                    smr.sharedMaterial.shader = Shader.Find("Sons/HDRPLit");
                    if(smr.sharedMaterials.Count > 1) {
                        for (int i = 0; i < smr.sharedMaterials.Count; i++) {
                            smr.sharedMaterials[i].shader = Shader.Find("Sons/HDRPLit");
                        }
                    }

                    // Enables only the two rendering-layer bits set in this literal; with
                    // updateWhenOffscreen, the bounds follow the animated bones even when they
                    // move away from the mesh's rest position.
                    smr.renderingLayerMask = 0b_00000000_00000000_00000001_00000001;
                    smr.updateWhenOffscreen = true;
                }
            });

            collieHead = UnityEngine.Object.Instantiate(ColliePrefab.CollieHead, playerObj.transform.position, Quaternion.identity);
            collieHead.transform.SetParent(playerObj.transform.Find("RaceSystem"));
            collieHead.transform.localPosition = Vector3.zero;
            collieHead.transform.localRotation = Quaternion.identity;
            // The head is scaled larger than the tail (1.4 against 1.2).
            collieHead.transform.localScale = new Vector3(1.4f, 1.4f, 1.4f);

            // The head chain runs from Spine2 down to Head, the same bones ImitateSkeleton copies
            // from the game skeleton.
            headSpine2 = collieHead.transform.Find("collie_skeleton/Spine2");
            headNeck = collieHead.transform.Find("collie_skeleton/Spine2/Neck");
            headNeck1 =  collieHead.transform.Find("collie_skeleton/Spine2/Neck/Neck1");
            headHead = collieHead.transform.Find("collie_skeleton/Spine2/Neck/Neck1/Head");

            collieHead.GetChildren().ForEach(child => {
                var smr = child.GetComponent<SkinnedMeshRenderer>();
                if (smr) {
                    smr.sharedMaterial.shader = Shader.Find("Sons/HDRPLit");
                    if(smr.sharedMaterials.Count > 1) {
                        for (int i = 0; i < smr.sharedMaterials.Count; i++) {
                            smr.sharedMaterials[i].shader = Shader.Find("Sons/HDRPLit");
                        }
                    }

                    smr.renderingLayerMask = 0b_00000000_00000000_00000001_00000001;
                    smr.updateWhenOffscreen = true;
                }
            });

            // Passing true includes inactive objects, which is needed because WhiteHead was just
            // deactivated above.
            dummyHeadMesh = playerObj.transform.Find("RaceSystem/WhiteHead/Head").GetComponentInChildren<SkinnedMeshRenderer>(true);
            SetHeadVisible(false);
        }

        /// <summary>
        /// Copies world positions and rotations bone by bone, so the collie meshes follow the
        /// player's animation without their own animator; the tail and head are updated only if
        /// they exist.
        /// </summary>
        void ImitateSkeleton() {

            if(collieTail != null) {
                if (dummyHips != null) {
                    // Hips is written before its child Spine, parent first like the head's chain,
                    // so moving Hips can't carry Spine off the player's pose.
                    tailHips.transform.position = dummyHips.position;
                    tailHips.transform.rotation = dummyHips.rotation;
                    tailSpine.transform.rotation = dummySpine.rotation;
                    tailSpine.transform.position = dummySpine.position;
                }
            }

            if (collieHead != null) {
                // Spine2, Neck, Neck1 and Head are written parent first, so moving a parent can't
                // shift a child already placed.
                headSpine2.transform.rotation = dummySpine2.rotation;
                headSpine2.transform.position = dummySpine2.position;
                headNeck.transform.rotation = dummyNeck.rotation;
                headNeck.transform.position = dummyNeck.position;
                headNeck1.transform.rotation = dummyNeck1.rotation;
                headNeck1.transform.position = dummyNeck1.position;
                headHead.transform.rotation = dummyHeadBone.rotation;
                headHead.transform.position = dummyHeadBone.position;
            }
        }

        /// <summary>
        /// Bones are copied before anything else on every update. F6 forces a rebuild; the
        /// remaining work runs once per timer period.
        /// </summary>
        public void OnWorldUpdate() {

            ImitateSkeleton();

            if (Input.GetKeyDown(KeyCode.F6)) {
                Collify();
            }

            // At 60 frames per second, deltaTime is about 0.0167, so this branch fires roughly
            // every 120 updates.
            if (tickTime >= tickTimeMax) {
                tickTime = 0f;

                if (playerObj == null) {

                    // Setup is retried only while no player has been captured and no collie head
                    // exists.
                    if (collieHead == null) {
                        Collify();
                    }
                }
                else {

                    if (collieHead) {
                        // The game switches its own hidden head's shadow mode, and the collie head
                        // follows it: On shows the collie head, and any other mode hides it.
                        if (dummyHeadMesh.shadowCastingMode == ShadowCastingMode.On) {
                            headVisible = true;
                        }
                        else {
                            headVisible = false;
                        }

                        if (headVisible != lastHeadVisible) {
                            SetHeadVisible(headVisible);
                        }


                        // Records this tick's reading so the next tick can detect a change.
                        if (dummyHeadMesh.shadowCastingMode == ShadowCastingMode.On) {
                            lastHeadVisible = true;
                        }
                        else {
                            lastHeadVisible = false;

                        }
                    }
                }


            }
            // The time is added after the check, so a reset to zero counts the current frame's
            // delta toward the next period.
            tickTime += Time.deltaTime;
        }

    }

    public class ColliePlayerModUi
    {
        public static void Create()
        {

		}
	}

    public static class Config
    {
        private static SUI.SettingsRegistry.SettingsEntry _settingsEntry;
        public static RedLoader.ConfigCategory Category { get; private set; }

        public static void Init()
        {
            // Creates the mod's config category, backed by the file ColliePlayerMod.cfg.
            Category = RedLoader.ConfigSystem.CreateFileCategory("ColliePlayerMod", "ColliePlayerMod", "ColliePlayerMod.cfg");
        }

        public static void OnSettingsUiClosed()
        {

        }

    }
}
