/*
 * Drives a humanoid survivor model each frame from simulation or preview state. Resolve turns a
 * person's movement and action key into a SurvivorMotion, ForMotion maps that to a Resources clip,
 * and Switch crossfades between two clip playables feeding a manually evaluated PlayableGraph
 * mixer. LateUpdate advances a phase, rebuilds the bone pose from the cached clip output,
 * evaluates the graph, and then grounds the body by its lower foot. It then hands the pose to a
 * SurvivorContactRig and places the torch. Start must succeed on a human avatar first; otherwise
 * handler stays null and LateUpdate does nothing. PoseSample builds muscle-space poses from a
 * phase alone, and SampleReview forces one frame at a chosen phase.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;

namespace TelneMex
{
    public class SurvivorActionAnimator : MonoBehaviour
    {
        public ExplorerApp app;
        /// <summary>
        /// Id looked up through app.survivors.Find when not in preview; also used in the graph's
        /// name.
        /// </summary>
        public int person;
        public Person previewPerson;
        /// <summary>
        /// In preview mode, previewPlaying gates whether time advances, and previewResample
        /// requests a one-shot jump to phase 0.2 and clip time 0.35 s.
        /// </summary>
        public bool previewMode, previewPlaying = true, previewResample;
        /// <summary>
        /// Multiplies the capped frame time in preview mode only.
        /// </summary>
        public float previewRate = 1f;
        public SurvivorMotion previewMotion;
        /// <summary>
        /// Negative means inactive; SampleReview sets it only for the length of one LateUpdate
        /// call.
        /// </summary>
        float reviewPhase = -1;
        /// <summary>
        /// Cache of every child transform's local pose as the graph last produced it, restored
        /// before each evaluation.
        /// </summary>
        Transform[] sampledBones;
        Quaternion[] sampledRotations;
        Vector3[] sampledPositions;
        SurvivorContactRig contactRig;
        Animator animator;
        HumanPoseHandler handler;
        HumanPose pose;
        PlayableGraph graph;
        AnimationMixerPlayable mixer;
        /// <summary>
        /// Two crossfade slots: index front is the incoming clip and 1 - front the outgoing one, so
        /// at most two clip playables exist.
        /// </summary>
        AnimationClipPlayable[] players = new AnimationClipPlayable[2];
        AnimationClip[] clips = new AnimationClip[2];
        /// <summary>
        /// Keyed by resource path; only successful loads are stored, so a missing path repeats
        /// LoadAll on every request.
        /// </summary>
        readonly Dictionary<string, AnimationClip> loaded = new Dictionary<string, AnimationClip>();
        /// <summary>
        /// Maps Unity muscle names to indices in HumanPose.muscles.
        /// </summary>
        readonly Dictionary<string, int> muscle = new Dictionary<string, int>();
        /// <summary>
        /// Starts outside the enum's valid values so the first resolved motion always counts as a
        /// change and resets Phase.
        /// </summary>
        SurvivorMotion prior = (SurvivorMotion)(-1);
        /// <summary>
        /// lower is the body drop in metres applied by PoseSample; weight is the mixer weight of
        /// the front input.
        /// </summary>
        float lower, weight;
        int front;
        /// <summary>
        /// Local position captured in Start; every frame's grounding and jump offsets are applied
        /// relative to it.
        /// </summary>
        Vector3 modelPosition;
        public Vector3 TorchGrip { get; private set; }
        public SurvivorMotion Motion { get; private set; }
        public float Phase { get; private set; }
        public bool Humanoid { get { return handler != null; } }

        // Deterministic advance of one clip for the standalone animation preview.
        public void SampleReview(SurvivorMotion motion, float phase)
        {
            previewMotion = motion;
            previewPlaying = false;
            previewResample = false;
            reviewPhase = phase;
            LateUpdate();
            reviewPhase = -1;
        }

        /// <summary>
        /// Allocates the arrays on first call. The loop starts at 1, leaving the first returned
        /// transform alone; the object's own localPosition is handled in LateUpdate.
        /// </summary>
        void RememberClipPose()
        {
            if (sampledBones == null)
            {
                sampledBones = GetComponentsInChildren<Transform>();
                sampledRotations = new Quaternion[sampledBones.Length];
                sampledPositions = new Vector3[sampledBones.Length];
            }
            for (int i = 1; i < sampledBones.Length; i++)
            {
                sampledRotations[i] = sampledBones[i].localRotation;
                sampledPositions[i] = sampledBones[i].localPosition;
            }
        }

        /// <summary>
        /// Does nothing before the first capture, which Start makes.
        /// </summary>
        void RestoreClipPose()
        {
            if (sampledBones == null) return;
            for (int i = 1; i < sampledBones.Length; i++)
            {
                sampledBones[i].localRotation = sampledRotations[i];
                sampledBones[i].localPosition = sampledPositions[i];
            }
        }
        public float ContactError { get { return contactRig == null ? 0 : contactRig.MaxContactError; } }

        public static readonly string[] Labels =
    {
        "Standing idle", "Walking", "Seated resting", "Eating", "Drinking",
        "Gathering food / branches", "Hand fishing", "Building / lashing", "Cooking / stirring",
        "Prayer / reflection", "Writing / drawing", "Talking / addressing a group",
        "Chopping a tree", "Digging", "Mining", "Running", "Climbing / scrambling",
        "Jumping", "Collecting water", "Lighting a fire"
    };

        /// <summary>
        /// Checks run in order and the first match wins. For example, "home-cook" returns Cook at
        /// the home check, and a dead person is Idle even while moving. With a route, a slope above
        /// 28 degrees means Climb.
        /// </summary>
        public static SurvivorMotion Resolve(Person p, double now, float slope = 0)
        {
            if (p.dead) return SurvivorMotion.Idle;
            if (p.activeMovement && p.route.Count > 0)
            {
                if (slope > 28) return SurvivorMotion.Climb;
                return SurvivorEngine.ShouldRun(p) ? SurvivorMotion.Run : SurvivorMotion.Walk;
            }
            // A null action key is treated as empty, which falls through every string test.
            string action = p.activeActionKey ?? "";
            if (action == "home-sleep" || action == "home-toilet") return SurvivorMotion.Rest;
            if (action == "home-wash" || action == "outdoor-wash" || action == "home-tap") return SurvivorMotion.CollectWater;
            if (action == "home-cook" || action == "home-boil") return SurvivorMotion.Cook;
            if (action=="home-clean" || action=="home-work" || action.StartsWith("experiment-")) return SurvivorMotion.Build;
            if (action.StartsWith("eat")) return SurvivorMotion.Eat;
            if (action == "drink" || action == "raw-water") return SurvivorMotion.Drink;
            if (action == "chop" || action == "chop-tree") return SurvivorMotion.Chop;
            if (action == "dig") return SurvivorMotion.Dig;
            if (action == "mine") return SurvivorMotion.Mine;
            if (action == "climb") return SurvivorMotion.Climb;
            if (action == "jump") return SurvivorMotion.Jump;
            if (action == "run") return SurvivorMotion.Run;
            // Placed before the fire test, so a key like "firewood" resolves to Gather rather than
            // LightFire.
            if (action == "forage" || action.Contains("wood") || action.Contains("fuel")) return SurvivorMotion.Gather;
            if (action == "fish") return SurvivorMotion.Fish;
            if (action == "shelter" || action == "build-storage" || action == "signal" || action == "raft") return SurvivorMotion.Build;
            if (action == "cook" || action == "treat-water") return SurvivorMotion.Cook;
            if (action == "collect-water" || action == "rain") return SurvivorMotion.CollectWater;
            if (action.Contains("fire") || action.StartsWith("relight-pit-")) return SurvivorMotion.LightFire;
            if (action.Contains("discussion") || action.Contains("speech")) return SurvivorMotion.Talk;
            // A talk or write visual only shows while the simulation clock is below
            // visualUntilSeconds, and only if no action test above matched. It still overrides
            // "faith" and "rest", which are checked after it.
            if (now < p.visualUntilSeconds)
            {
                if (p.visualAction == "talk") return SurvivorMotion.Talk;
                if (p.visualAction == "write" && p.hasNotebook) return SurvivorMotion.Write;
            }
            if (action == "faith") return SurvivorMotion.Pray;
            if (action == "rest") return SurvivorMotion.Rest;
            return SurvivorMotion.Idle;
        }

        /// <summary>
        /// LoadAll treats path as a Resources folder or asset. The first clip whose name lacks the
        /// "__preview__" prefix is returned and cached. If none qualifies, the result is null and
        /// nothing is cached.
        /// </summary>
        AnimationClip Clip(string path)
        {
            AnimationClip found;
            if (loaded.TryGetValue(path, out found)) return found;
            foreach (var candidate in Resources.LoadAll<AnimationClip>(path))
            {
                if (!candidate.name.StartsWith("__preview__"))
                {
                    loaded[path] = candidate;
                    return candidate;
                }
            }
            return null;
        }

        AnimationClip ForMotion(SurvivorMotion m, Person p)
        {
            // Clip names end in a sex suffix. For example, a Female survivor on a
            // "ModernCivilian_" object walking resolves to "SidekickActions/A_MOD_BL_Walk_F_Femn".
            string sex = p.sex == "Female" ? "Femn" : "Masc";
            bool modern = gameObject.name.StartsWith("ModernCivilian_");
            string idle = modern ? "SidekickActions/A_MOD_BL_Idle_Standing_" : "Synty/Animations/A_Idle_Standing_";
            if (m == SurvivorMotion.Jump) return Clip("ActionClips/A_Jump_Idle_" + sex);
            if (m == SurvivorMotion.Fish || m == SurvivorMotion.CollectWater || m == SurvivorMotion.LightFire) return Clip("AuthoredActions/Gather");
            // Prayer uses the seated Rest clip only when the faith practice mentions meditation;
            // other prayer falls to the idle clip.
            if (m == SurvivorMotion.Rest || (m == SurvivorMotion.Pray && p.faith.practice.ToLowerInvariant().Contains("meditat"))) return Clip("AuthoredActions/Rest");
            if (m == SurvivorMotion.Climb || m == SurvivorMotion.Talk) return Clip("AuthoredActions/" + m.ToString());
            string action = m == SurvivorMotion.Run ? (modern ? "SidekickActions/A_MOD_BL_Run_F_" : "ActionClips/A_Run_FwdStrafeF_")
                : m == SurvivorMotion.Walk ? (modern ? "SidekickActions/A_MOD_BL_Walk_F_" : "Synty/Animations/A_Walk_FwdStrafeF_")
                : m == SurvivorMotion.Drink ? (modern ? "SidekickActions/A_MOD_IDL_Drink_Sip_" : "ActionClips/A_POLY_IDL_Drink_Sip_")
                : m == SurvivorMotion.Eat ? (modern ? "SidekickActions/A_MOD_IDL_Eat_Small_" : "ActionClips/A_POLY_IDL_Eat_Small_")
                : idle;
            // Falls back to the masculine standing idle clip. If that is also missing, the null
            // result is ignored by Switch.
            return Clip(action + sex) ?? Clip("Synty/Animations/A_Idle_Standing_Masc");
        }

        void Start()
        {
            animator = GetComponent<Animator>();
            modelPosition = transform.localPosition;
            // Without a human avatar, handler stays null and every later LateUpdate returns
            // immediately.
            if (animator == null || animator.avatar == null || !animator.avatar.isHuman) return;
            animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            // Clearing the controller and root motion leaves the playable graph as the only source
            // of bone animation, with position handled by this script.
            animator.runtimeAnimatorController = null;
            animator.applyRootMotion = false;
            handler = new HumanPoseHandler(animator.avatar, transform);
            for (int i = 0; i < HumanTrait.MuscleCount; i++) muscle[HumanTrait.MuscleName[i]] = i;
            graph = PlayableGraph.Create("Survivor actions " + person);
            // In manual mode the graph only advances inside the Evaluate calls, so time follows
            // this script's dt rather than frame time.
            graph.SetTimeUpdateMode(DirectorUpdateMode.Manual);
            mixer = AnimationMixerPlayable.Create(graph, 2);
            AnimationPlayableOutput.Create(graph, "Humanoid", animator).SetSourcePlayable(mixer);
            graph.Play();
            var handTwists = SurvivorContactRig.BindFingers(animator);
            var first = previewMode ? previewPerson : app?.survivors?.Find(person);
            // On this first switch, front flips from 0 to 1 with no outgoing player, so the clip
            // starts at full weight.
            Switch(ForMotion(SurvivorMotion.Idle, first ?? new Person()));
            weight = 1;
            mixer.SetInputWeight(front, 1f);
            // Applies the idle pose to the bones before the contact rig is built and the pose is
            // first cached.
            graph.Evaluate(0f);
            contactRig = new SurvivorContactRig(animator, handTwists);
            RememberClipPose();
        }

        /// <summary>
        /// Does nothing for a null clip or the clip already in front. Otherwise it flips front to
        /// the older slot and destroys the clip from two switches ago. The weight restarts at 0 so
        /// LateUpdate can fade in.
        /// </summary>
        void Switch(AnimationClip clip)
        {
            if (clip == null || clips[front] == clip) return;
            front = 1 - front;
            if (players[front].IsValid())
            {
                graph.Disconnect(mixer, front);
                graph.DestroyPlayable(players[front]);
            }
            players[front] = AnimationClipPlayable.Create(graph, clip);
            players[front].SetApplyFootIK(false);
            players[front].SetTime(0);
            graph.Connect(players[front], 0, mixer, front);
            clips[front] = clip;
            weight = players[1 - front].IsValid() ? 0f : 1f;
        }

        /// <summary>
        /// Unknown names are ignored. Values are clamped to the muscle range -1 to 1 and written
        /// into the working pose.
        /// </summary>
        void Muscle(string name, float value)
        {
            // The spine's front axis is inverted relative to the limbs.
            if (name == "Spine Front-Back") value = -value;
            int index;
            if (muscle.TryGetValue(name, out index)) pose.muscles[index] = Mathf.Clamp(value, -1f, 1f);
        }

        /// <summary>
        /// frontBack is negated before writing, so callers pass positive values for a forward
        /// reach.
        /// </summary>
        void Arm(string side, float frontBack, float downUp, float bend)
        {
            Muscle(side + " Arm Front-Back", -frontBack);
            Muscle(side + " Arm Down-Up", downUp);
            Muscle(side + " Forearm Stretch", bend);
        }

        /// <summary>
        /// Only lower depends on amount; the leg bend is fixed. The spine value 0.3 is stored as
        /// -0.3 by Muscle, and later spine calls in the same case override it.
        /// </summary>
        void Crouch(float amount)
        {
            lower = amount;
            Muscle("Left Upper Leg Front-Back", -0.4f); Muscle("Right Upper Leg Front-Back", -0.4f);
            Muscle("Left Lower Leg Stretch", -0.85f); Muscle("Right Lower Leg Stretch", -0.85f);
            Muscle("Spine Front-Back", 0.3f);
        }

        /// <summary>
        /// Drops the body 0.46 m and folds both legs fully forward with arms hanging down.
        /// </summary>
        void Seated()
        {
            lower = 0.46f;
            Muscle("Left Upper Leg Front-Back", -1f); Muscle("Right Upper Leg Front-Back", -1f);
            Muscle("Left Lower Leg Stretch", -0.55f); Muscle("Right Lower Leg Stretch", -0.55f);
            Muscle("Left Upper Leg In-Out", 0.18f); Muscle("Right Upper Leg In-Out", 0.18f);
            Arm("Left", 0, -0.85f, 0.3f); Arm("Right", 0, -0.85f, 0.3f);
        }

        // Per-action pose from an explicit phase, with no clip or Playable involvement.
        public HumanPose PoseSample(SurvivorMotion motion, float phase, Person p, HumanPose baseline)
        {
            if (muscle.Count == 0) for (int i = 0; i < HumanTrait.MuscleCount; i++) muscle[HumanTrait.MuscleName[i]] = i;
            Motion = motion; Phase = phase;
            pose = baseline;
            pose.muscles = (float[])baseline.muscles.Clone();
            lower = 0f;
            float t = Phase * Mathf.PI * 2f;
            // strike is a sharpened pulse: sine 1 (phase 0.25) gives 1, sine 0 gives 0.125, and
            // sine -1 (phase 0.75) gives 0.
            float sine = Mathf.Sin(t), cosine = Mathf.Cos(t), strike = Mathf.Pow((sine + 1f) * .5f, 3f);
            switch (Motion)
            {
                case SurvivorMotion.Rest: Seated(); break;
                case SurvivorMotion.Gather: Crouch(.27f); Arm("Left", .25f, -.5f, .4f);
                    Arm("Right", .35f + .3f * sine, -.45f, .5f - .2f * strike);
                    Muscle("Spine Left-Right", .1f * sine); break;
                case SurvivorMotion.Fish: Crouch(.25f); Muscle("Spine Front-Back", .45f);
                    Arm("Left", .7f, -.35f, .65f); Arm("Right", .6f + .2f * sine, -.35f, .5f + .3f * strike); break;
                case SurvivorMotion.Build: Crouch(.22f); Arm("Left", .5f, -.4f, .35f);
                    Arm("Right", .4f + .15f * sine, -.25f, .4f + .2f * sine);
                    Muscle("Spine Front-Back", .35f); break;
                case SurvivorMotion.Cook: Crouch(.22f); Arm("Left", .3f, -.5f, .3f);
                    Arm("Right", .55f + .08f * sine, -.35f + .07f * cosine, .45f + .1f * cosine);
                    Muscle("Right Hand In-Out", .3f * sine); break;
                // Non-meditative prayer leaves the baseline pose unchanged.
                case SurvivorMotion.Pray: if (p.faith.practice.ToLowerInvariant().Contains("meditat")) { Seated(); Muscle("Spine Front-Back", 0); } break;
                case SurvivorMotion.Write: Arm("Left", .45f, -.5f, -.15f);
                    Arm("Right", .45f + .018f * sine, -.5f, -.1f + .035f * cosine);
                    Muscle("Head Nod Down-Up", -.28f); Muscle("Right Hand In-Out", .18f * sine); break;
                case SurvivorMotion.Talk: Arm("Left", .15f, -.48f + .1f * sine, -.5f);
                    Arm("Right", .35f + .18f * sine, -.22f + .16f * cosine, -.45f + .15f * sine);
                    Muscle("Head Nod Down-Up", .05f * sine); Muscle("Spine Twist Left-Right", .06f * cosine); break;
                case SurvivorMotion.Chop: Arm("Left", .55f, -.1f + .65f * strike, -.4f);
                    Arm("Right", .65f, 0 + .65f * strike, -.45f);
                    Muscle("Spine Twist Left-Right", -.25f + .5f * strike); Muscle("Spine Front-Back", .05f + .25f * (1f - strike)); break;
                case SurvivorMotion.Dig: Arm("Left", .55f, -.3f + .2f * sine, -.45f);
                    Arm("Right", .6f, -.25f + .2f * sine, -.4f);
                    Muscle("Spine Front-Back", .25f + .25f * strike); Muscle("Spine Twist Left-Right", .2f * sine); Muscle("Left Upper Leg Front-Back", .2f); break;
                case SurvivorMotion.Mine: Arm("Left", .65f, .15f + .65f * strike, -.4f);
                    Arm("Right", .7f, .2f + .65f * strike, -.4f);
                    Muscle("Spine Front-Back", .05f + .35f * (1f - strike)); break;
                case SurvivorMotion.Climb: lower = .12f; Muscle("Spine Front-Back", .3f);
                    Arm("Left", .7f, .4f + .3f * sine, -.2f - .3f * sine);
                    Arm("Right", .7f, .4f - .3f * sine, -.2f + .3f * sine);
                    Muscle("Left Upper Leg Front-Back", .1f - .55f * sine); Muscle("Right Upper Leg Front-Back", .1f + .55f * sine);
                    Muscle("Left Lower Leg Stretch", -.25f - .45f * sine); Muscle("Right Lower Leg Stretch", -.25f + .45f * sine); break;
                case SurvivorMotion.CollectWater: Crouch(.25f); Arm("Left", .55f, -.35f, -.4f);
                    Arm("Right", .65f + .12f * sine, -.4f, -.25f); break;
                case SurvivorMotion.LightFire: Crouch(.25f); Arm("Left", .55f, -.35f, -.5f);
                    Arm("Right", .6f, -.35f, -.4f + .12f * sine); Muscle("Spine Front-Back", .35f); break;
            }
            // Applies the crouch or seat drop straight down in body space.
            pose.bodyPosition -= Vector3.up * lower;
            return pose;
        }

        void LateUpdate()
        {
            if (handler == null) return;
            var p = previewMode ? previewPerson : app?.survivors?.Find(person);
            if (p == null) return;
            // dt is zero while the simulation is stopped, paused or the preview window is open,
            // and is capped at 0.1 s per frame. In simulation it is scaled by the square root of
            // TimeMultiplier, clamped to 1 to 3. A multiplier of 4 doubles speed, and 9 or more
            // triples it.
            float dt = (previewMode ? previewPlaying : app.ecologyRunning && !app.paused && !app.animationPreviewOpen)
                ? Mathf.Min(Time.unscaledDeltaTime, 0.1f) * (previewMode ? previewRate : Mathf.Clamp(Mathf.Sqrt(app.TimeMultiplier), 1f, 3f)) : 0f;
            float slope = 0f;
            // Samples terrain 5 units ahead toward the next waypoint, only when that waypoint is
            // more than 1 unit away horizontally. A rise of about 2.66 over 5 units gives 28
            // degrees, the Climb threshold in Resolve.
            if (!previewMode && p.activeMovement && p.route.Count > 0)
            {
                var horizontal = p.route[0] - p.position; horizontal.y = 0;
                if (horizontal.magnitude > 1f)
                {
                    var ahead = p.position + horizontal.normalized * 5f;
                    slope = Mathf.Abs(Mathf.Atan2(app.world.generator.Height(ahead.x, ahead.z) - app.world.generator.Height(p.position.x, p.position.z), 5f) * Mathf.Rad2Deg);
                }
            }
            Motion = previewMode ? previewMotion : Resolve(p, app.survivors.state.simulationSeconds, slope);
            if (Motion != prior) { Phase = 0; prior = Motion; }
            // Phase rates per second: 0.65 for chop and mine, 1.6 for writing, and 0.55 for the
            // rest.
            Phase += dt * (Motion == SurvivorMotion.Chop || Motion == SurvivorMotion.Mine ? 0.65f : Motion == SurvivorMotion.Write ? 1.6f : 0.55f);
            Switch(ForMotion(Motion, p));
            // At rate 1, the preview jump loops after about 2.9 s (1.6 / 0.55).
            if (previewMode && Motion == SurvivorMotion.Jump && Phase > 1.6f)
            {
                Phase = 0;
                players[front].SetTime(0);
            }
            if (previewResample)
            {
                weight = 1f;
                Phase = 0.2f;
                players[front].SetTime(0.35);
                previewResample = false;
            }
            // Treats reviewPhase as a fraction of the front clip's length and drops the outgoing
            // clip's blend entirely.
            if (reviewPhase >= 0)
            {
                weight = 1f;
                Phase = reviewPhase;
                players[front].SetTime(reviewPhase * clips[front].length);
            }
            // The weight rises 6 per second of dt, so a crossfade at full speed takes about 1/6 s.
            weight = Mathf.MoveTowards(weight, 1f, dt * 6f);
            mixer.SetInputWeight(front, weight);
            mixer.SetInputWeight(1 - front, 1f - weight);
            // Restoring the cached clip pose first means edits made after the last cache,
            // including contactRig.Update, are discarded. The graph then blends from its own
            // previous output.
            transform.localPosition = modelPosition;
            RestoreClipPose();
            graph.Evaluate(dt);
            RememberClipPose();
            // The hop height is sin(Phase / 0.55 × π) × 0.45. It peaks at 0.45 m when Phase is
            // 0.275 and stays grounded once Phase passes 0.55.
            if (Motion == SurvivorMotion.Jump)
                transform.localPosition = modelPosition + Vector3.up * Mathf.Sin(Mathf.Clamp01(Phase / .55f) * Mathf.PI) * .45f;
            else if (Motion != SurvivorMotion.Walk && Motion != SurvivorMotion.Run)
            {
                transform.localPosition = modelPosition;
                var a = animator.GetBoneTransform(HumanBodyBones.LeftFoot);
                var b = animator.GetBoneTransform(HumanBodyBones.RightFoot);
                float floor = transform.parent.position.y + (contactRig == null ? .065f : contactRig.GroundFootHeight);
                if (a != null && b != null)
                    transform.localPosition += Vector3.up * Mathf.Clamp(floor - Mathf.Min(a.position.y, b.position.y), -.6f, .6f) / transform.parent.lossyScale.y;
            }
            // Runs after grounding, so the rig works on the final body placement.
            if (contactRig != null) contactRig.Update(Motion, Phase, p, previewMode);
            // A survivor without a torch gets a point 1 unit above the parent. While idle,
            // walking, running or talking, the rig carries the torch in hand; during other motions
            // it is placed 0.7 units to the parent's right.
            TorchGrip = transform.parent.position + Vector3.up;
            if (p.hasTorch && (Motion == SurvivorMotion.Idle || Motion == SurvivorMotion.Walk || Motion == SurvivorMotion.Run || Motion == SurvivorMotion.Talk))
                TorchGrip = contactRig.CarryTorch();
            else if (p.hasTorch) TorchGrip = transform.parent.position + Vector3.up * .1f + transform.parent.right * .7f;
        }

        /// <summary>
        /// Each release is guarded because Start may have returned before creating the graph, the
        /// pose handler or the rig.
        /// </summary>
        void OnDestroy()
        {
            if (graph.IsValid()) graph.Destroy();
            if (handler != null) handler.Dispose();
            if (contactRig != null) contactRig.Dispose();
        }
    }
}
