/*
 * Layers contact poses over a humanoid animator's current frame so the hands, fingers, feet and
 * spine touch tools and targets for each survivor motion, and builds the simple props and preview
 * scenery those motions show. The constructor measures the skeleton once: a scale from body
 * height, the resting foot height, the torso depth in front of the body, and per-arm frames that
 * link bone rotations to palm, socket and bone directions. Later solves depend on those cached
 * frames. Each Update call rebuilds props when the motion changes, picks contact points in root
 * space scaled by body size, and drives each arm through a two-bone solve that records the worst
 * contact miss. Created materials and meshes are kept in lists so they can be destroyed on a
 * motion change and in Dispose.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelneMex
{
    public sealed class SurvivorContactRig : System.IDisposable
    {
        /// <summary>
        /// Rest local rotations of finger bones, keyed by bone, as produced by BindFingers. MakeArm
        /// prefers these over the live pose when it records each finger's rest rotation.
        /// </summary>
        private readonly Dictionary<HumanBodyBones, Quaternion> bind;
        private readonly Animator animator;
        private readonly Transform model;
        private readonly Transform root;
        /// <summary>
        /// Body-size factor from the constructor, at least 0.45. Every root-space offset passed to
        /// Point is multiplied by it, so the numbers in Update read as proportions of a figure
        /// whose head stands 1.5 units above its feet.
        /// </summary>
        private readonly float scale;
        private readonly Arm left, right;
        private readonly Foot leftFoot, rightFoot;
        private readonly List<Material> materials = new List<Material>();
        private readonly List<Mesh> meshes = new List<Mesh>();
        private GameObject prop;
        private GameObject context;
        private Transform pencil;
        /// <summary>
        /// Starts as a value outside the enum so the first Update always sees a changed motion and
        /// builds props. Solve also reads it to choose the elbow pole.
        /// </summary>
        private SurvivorMotion previous = (SurvivorMotion)(-1);
        /// <summary>
        /// groundFoot is the lower foot's height above the root at construction. bodyClearance is
        /// extra forward distance, from 0 to 0.17 in scaled units, that pushes tools clear of a
        /// deep torso.
        /// </summary>
        private float groundFoot, bodyClearance;
        /// <summary>
        /// Largest distance in world units between a solved hand contact and its target since the
        /// last Update reset it. It grows when a target is out of reach.
        /// </summary>
        public float MaxContactError { get; private set; }
        /// <summary>
        /// Forward work distance that the active motion declares, in scaled root units. Update
        /// resets it to 100, and that value remains for motions that do not set it.
        /// </summary>
        public float MinimumWorkForward { get; private set; }

        /// <summary>
        /// Captures the current local rotation of every finger bone, covering the HumanBodyBones
        /// range from the left thumb's first joint to the right little finger's last joint. Bones
        /// the avatar lacks are skipped, so the dictionary can be partial or empty.
        /// </summary>
        public static Dictionary<HumanBodyBones, Quaternion> BindFingers(Animator a)
        {
            Dictionary<HumanBodyBones, Quaternion> b = new Dictionary<HumanBodyBones, Quaternion>();
            for (int i = (int)HumanBodyBones.LeftThumbProximal; i <= (int)HumanBodyBones.RightLittleDistal; i++)
            {
                HumanBodyBones h = (HumanBodyBones)i; Transform t = a.GetBoneTransform(h);
                if (t != null) b[h] = t.localRotation;
            }
            return b;
        }
        public SurvivorContactRig(Animator animator, Dictionary<HumanBodyBones, Quaternion> bind)
        {
            // The root is the model's parent, and all work-space points, the ground height and the
            // torso measurement are taken relative to it. A model with no parent therefore cannot
            // be used here.
            this.bind = bind; this.animator = animator; model = animator.transform; root = model.parent;
            Transform head = animator.GetBoneTransform(HumanBodyBones.Head), footL = animator.GetBoneTransform(HumanBodyBones.LeftFoot), footR = animator.GetBoneTransform(HumanBodyBones.RightFoot);
            // Example: a head at 1.6 and feet averaging 0.1 give (1.6 - 0.1) / 1.5 = 1.0. A very
            // short or crouched bind pose is held at 0.45 so that offsets do not collapse.
            scale = Mathf.Max(0.45f, ((head.position.y - (footL.position.y + footR.position.y) * .5f) / 1.5f));
            groundFoot = Mathf.Min(footL.position.y, footR.position.y) - root.position.y;
            // The order matters: MeasureBodyClearance reads left.upper and right.upper, so both
            // arms must be built before it runs.
            left = MakeArm(true); right = MakeArm(false); leftFoot = MakeFoot(true); rightFoot = MakeFoot(false); MeasureBodyClearance();
        }
        /// <summary>
        /// Treats a vertex as torso skin when more than 0.7 of its skin weight goes to the hips,
        /// spine, chest or upper chest. Influences whose bone index falls outside the renderer's
        /// bone array add nothing.
        /// </summary>
        private bool TorsoWeighted(SkinnedMeshRenderer renderer, BoneWeight w)
        {
            float total = 0; Transform[] bones = renderer.bones;
            int[] idx = { w.boneIndex0, w.boneIndex1, w.boneIndex2, w.boneIndex3 }; float[] wt = { w.weight0, w.weight1, w.weight2, w.weight3 };
            foreach (int i in new[] { 0, 1, 2, 3 }) if (idx[i] < bones.Length) { Transform t = bones[idx[i]]; if (t == Bone(HumanBodyBones.Hips) || t == Bone(HumanBodyBones.Spine) || t == Bone(HumanBodyBones.Chest) || t == Bone(HumanBodyBones.UpperChest)) total += wt[i]; }
            return total > .7f;
        }
        private void MeasureBodyClearance()
        {
            // depth starts at 0.12, so a torso no deeper than that yields zero clearance. low sits
            // 0.14 above the hips and high at the shoulder midpoint, both in scaled units along
            // root up, which restricts the search to the belly and chest band.
            float depth = .12f, low = Vector3.Dot(Bone(HumanBodyBones.Hips).position - root.position, Up) / scale + 0.14f, high = Vector3.Dot((left.upper.position + right.upper.position) * .5f - root.position, Up) / scale;
            foreach (SkinnedMeshRenderer renderer in model.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                // BakeMesh captures the current skinned pose. Bone weights are used only when the
                // shared mesh is readable; otherwise every vertex is tested.
                Mesh baked = new Mesh(); renderer.BakeMesh(baked); Vector3[] vertices = baked.vertices; BoneWeight[] weights = renderer.sharedMesh.isReadable ? renderer.sharedMesh.boneWeights : null;
                for (int i = 0; i < vertices.Length; i++)
                {
                    // The weight filter applies only when there is exactly one weight per vertex.
                    // With a mismatched count, all vertices count.
                    if (weights != null && weights.Length == vertices.Length && !TorsoWeighted(renderer, weights[i])) continue;
                    // Converts the vertex into root-local space divided by scale, so the box test
                    // below uses the same proportions as Point.
                    Vector3 p = Quaternion.Inverse(root.rotation) * (renderer.transform.TransformPoint(vertices[i]) - root.position) / scale;
                    // Only vertices within 0.16 of the center line and between 0 and 0.5 in front
                    // of the root can raise depth. Arms and loose items further out do not.
                    if (Mathf.Abs(p.x) < .16f && p.y > low && p.y < high && p.z > 0 && p.z < .50f) depth = Mathf.Max(depth, p.z);
                }
                Object.Destroy(baked);
            }
            // Example: the furthest belly vertex at z = 0.22 gives 0.22 - 0.12 = 0.10. A depth of
            // 0.35 gives 0.23, which is clamped to 0.17.
            bodyClearance = Mathf.Clamp(depth - 0.12f, 0f, 0.17f);
        }
        /// <summary>
        /// Hand pose for gripping a pole. The contact point is the average of the index base,
        /// middle base and middle tip, so the shaft runs through the curled fingers rather than the
        /// palm center. If any of those bones is missing, palmLocal is used instead.
        /// </summary>
        private void Shaft(Arm a, Vector3 position, Vector3 fingers, Vector3 normal, float curl = .9f)
        {
            Fingers(a, curl); Transform index = Bone(a.left ? HumanBodyBones.LeftIndexProximal : HumanBodyBones.RightIndexProximal), middle = Bone(a.left ? HumanBodyBones.LeftMiddleProximal : HumanBodyBones.RightMiddleProximal), middleTip = Bone(a.left ? HumanBodyBones.LeftMiddleDistal : HumanBodyBones.RightMiddleDistal);
            Vector3 local = index != null && middle != null && middleTip != null ? a.hand.InverseTransformPoint((index.position + middle.position + middleTip.position) / 3f) : a.palmLocal;
            Solve(a, position, PalmRotation(a, fingers, normal), local);
        }
        /// <summary>
        /// Turns the thumb's first two joints toward the index fingertip. RotateTowards from
        /// identity limits each correction to 35 degrees, so a far-off thumb moves only partly. A
        /// joint with no child aims from the hand's forward axis.
        /// </summary>
        private void PenThumb(Arm a)
        {
            Transform indexTip = Bone(a.left ? HumanBodyBones.LeftIndexDistal : HumanBodyBones.RightIndexDistal);
            if (indexTip == null) return;
            foreach (HumanBodyBones id in new[] { a.left ? HumanBodyBones.LeftThumbProximal : HumanBodyBones.RightThumbProximal, a.left ? HumanBodyBones.LeftThumbIntermediate : HumanBodyBones.RightThumbIntermediate })
            {
                Transform bone = Bone(id); if (bone == null) continue;
                // The correction must be measured after Fingers has reset and curled the thumb,
                // which is why WritingGrip calls this second.
                Quaternion correction = Quaternion.FromToRotation(bone.childCount > 0 ? bone.GetChild(0).position - bone.position : a.hand.forward, indexTip.position - bone.position);
                bone.rotation = Quaternion.RotateTowards(Quaternion.identity, correction, 35f) * bone.rotation;
            }
        }
        private void WritingGrip(Vector3 point)
        {
            Fingers(right, .9f, true); PenThumb(right);
            Transform index = Bone(HumanBodyBones.RightIndexDistal), thumb = Bone(HumanBodyBones.RightThumbDistal);
            // The pen contact lies midway between the index and thumb tips, so the pinch, not the
            // palm, lands on the writing point.
            Vector3 local = index != null && thumb != null ? right.hand.InverseTransformPoint((index.position + thumb.position) * .5f) : right.palmLocal;
            Solve(right, point, PalmRotation(right, -Right, Forward), local);
        }
        /// <summary>
        /// Maps a root-local offset, in proportions of body size, to a world position. Example:
        /// with scale 1.2, (0, 1, 0.5) lands 1.2 up and 0.6 forward of the root.
        /// </summary>
        private Vector3 Point(float x, float y, float z) { return root.position + root.rotation * new Vector3(x, y, z) * scale; }
        private Vector3 Up { get { return root.up; } }
        private Vector3 Forward { get { return root.forward; } }
        private Vector3 Right { get { return root.right; } }
        private Transform Bone(HumanBodyBones b) { return animator.GetBoneTransform(b); }
        /// <summary>
        /// Depth-first search that checks each child's name and then its whole subtree before
        /// moving to the next sibling. It returns the first match or null.
        /// </summary>
        private Transform Find(Transform t, string name)
        { foreach (Transform child in t) { if (child.name == name) return child; Transform found = Find(child, name); if (found != null) return found; } return null; }
        private Arm MakeArm(bool isLeft)
        {
            Arm a = new Arm { left = isLeft, upper = Bone(isLeft ? HumanBodyBones.LeftUpperArm : HumanBodyBones.RightUpperArm), elbow = Bone(isLeft ? HumanBodyBones.LeftLowerArm : HumanBodyBones.RightLowerArm), hand = Bone(isLeft ? HumanBodyBones.LeftHand : HumanBodyBones.RightHand) };
            // An optional child named for the prop socket. When it is absent, the socket frame and
            // offset fall back to the palm frame and offset below.
            a.socket = Find(a.hand, isLeft ? "prop_l" : "prop_r");
            Transform middle = Bone(isLeft ? HumanBodyBones.LeftMiddleProximal : HumanBodyBones.RightMiddleProximal), index = Bone(isLeft ? HumanBodyBones.LeftIndexProximal : HumanBodyBones.RightIndexProximal), little = Bone(isLeft ? HumanBodyBones.LeftLittleProximal : HumanBodyBones.RightLittleProximal);
            // The finger direction runs from the wrist to the middle finger's base. Without that
            // bone, the forearm direction is used instead.
            Vector3 fingerAxis = middle != null ? (middle.position - a.hand.position).normalized : (a.hand.position - a.elbow.position).normalized;
            // The cross product of the index and little offsets gives a palm normal, and its sign
            // is flipped for the right hand so that both hands use the same palm side.
            Vector3 normal = index != null && little != null ? Vector3.Cross(index.position - a.hand.position, little.position - a.hand.position).normalized * (isLeft ? 1f : -1f) : Forward;
            // If the normal is almost parallel to the finger axis, LookRotation would be
            // ill-defined, so root up is used instead.
            if (Mathf.Abs(Vector3.Dot(fingerAxis, normal)) > .95f) normal = Up;
            // Stores the palm frame relative to the hand bone. PalmRotation inverts it to turn a
            // desired finger direction and palm normal back into a hand rotation.
            a.handToPalm = Quaternion.Inverse(a.hand.rotation) * Quaternion.LookRotation(fingerAxis, normal);
            // The palm center is halfway from the wrist to the middle finger's base, or 0.04 world
            // units along the finger axis when that bone is missing.
            a.palmLocal = a.hand.InverseTransformPoint(middle != null ? (middle.position + a.hand.position) * 0.5f : a.hand.position + fingerAxis * 0.04f);
            a.handToSocket = a.socket != null ? Quaternion.Inverse(a.hand.rotation) * a.socket.rotation : a.handToPalm;
            a.socketLocal = a.socket != null ? a.hand.InverseTransformPoint(a.socket.position) : a.palmLocal;
            // The bend axis is the normal of the plane through shoulder, elbow and wrist. A nearly
            // straight arm gives a tiny vector, so the shoulder-to-elbow direction crossed with
            // root forward is used instead.
            Vector3 bend = Vector3.Cross(a.elbow.position - a.upper.position, a.hand.position - a.elbow.position).normalized;
            if (bend.sqrMagnitude < 0.1f) bend = Vector3.Cross(a.elbow.position - a.upper.position, Forward).normalized;
            // upperFrame and lowerFrame record the offset from each bone's rotation to a frame
            // that looks along the bone with the bend axis as up. Solve builds those look frames
            // for new positions and removes the offset again.
            a.upperFrame = Quaternion.Inverse(a.upper.rotation) * Quaternion.LookRotation(a.elbow.position - a.upper.position, bend);
            a.lowerFrame = Quaternion.Inverse(a.elbow.rotation) * Quaternion.LookRotation(a.hand.position - a.elbow.position, bend);
            // Hand rotation relative to the forearm. Solve uses it to predict where the wrist
            // would face before twisting the forearm.
            a.restHand = Quaternion.Inverse(a.elbow.rotation) * a.hand.rotation;
            int start = isLeft ? (int)HumanBodyBones.LeftThumbProximal : (int)HumanBodyBones.RightThumbProximal;
            // Each side has 15 finger bones in enum order: five fingers of three joints each,
            // starting at the thumb. Bones the avatar lacks are left out of the dictionary.
            for (int i = 0; i < 15; i++) { HumanBodyBones id = (HumanBodyBones)(start + i); Transform t = Bone(id); if (t != null) a.fingers[id] = bind.TryGetValue(id, out Quaternion rest) ? rest : t.localRotation; }
            return a;
        }
        private Foot MakeFoot(bool isLeft)
        {
            Foot f = new Foot { bone = Bone(isLeft ? HumanBodyBones.LeftFoot : HumanBodyBones.RightFoot), toe = Bone(isLeft ? HumanBodyBones.LeftToes : HumanBodyBones.RightToes) };
            // The foot direction is the foot-to-toe vector flattened onto the ground plane, or
            // root forward when the toe bone is missing.
            Vector3 axis = f.toe != null ? Vector3.ProjectOnPlane(f.toe.position - f.bone.position, Up).normalized : Forward;
            f.localFrame = Quaternion.Inverse(f.bone.rotation) * Quaternion.LookRotation(axis, Up); return f;
        }
        /// <summary>
        /// Returns the hand rotation that makes the palm frame look along fingers with palmNormal
        /// as its up.
        /// </summary>
        private Quaternion PalmRotation(Arm a, Vector3 fingers, Vector3 palmNormal) { return Quaternion.LookRotation(fingers, palmNormal) * Quaternion.Inverse(a.handToPalm); }
        /// <summary>
        /// Each bone is first reset to its rest rotation and then curled, so repeated calls do not
        /// add up. curl 0 leaves the rest pose.
        /// </summary>
        private void Fingers(Arm a, float curl, bool pinch = false)
        {
            foreach (KeyValuePair<HumanBodyBones, Quaternion> pair in a.fingers)
            {
                Transform bone = Bone(pair.Key); bone.localRotation = pair.Value;
                // local counts from the side's thumb base: finger = local / 3 (0 thumb, 1 index, 2
                // middle, and so on) and joint = local % 3 (base, middle, tip).
                int local = (int)pair.Key - (a.left ? (int)HumanBodyBones.LeftThumbProximal : (int)HumanBodyBones.RightThumbProximal), finger = local / 3, joint = local % 3;
                // Example: curl 0.9 bends a middle finger's middle joint by 0.9 × 48 = 43.2
                // degrees, or 64.8 with pinch, which only applies to the middle, ring and little
                // fingers. The thumb gets 45 percent of the base amount.
                float angle = curl * (joint == 0 ? 28f : joint == 1 ? 48f : 30f); if (pinch && finger > 1) angle *= 1.5f; if (finger == 0) angle *= .45f;
                Vector3 palmAxis = a.hand.rotation * a.handToPalm * Vector3.up;
                Transform child = bone.childCount > 0 ? bone.GetChild(0) : null;
                // Bends about the axis perpendicular to both the bone's direction and the palm
                // normal. A bone with no child uses the palm's forward direction.
                Vector3 fingerAxis = Vector3.Cross(child != null ? child.position - bone.position : a.hand.rotation * a.handToPalm * Vector3.forward, palmAxis).normalized;
                // Skips the bend when the axis is degenerate, that is when the bone runs along the
                // palm normal.
                if (fingerAxis.sqrMagnitude > .5f) bone.rotation = Quaternion.AngleAxis(angle, fingerAxis) * bone.rotation;
            }
        }
        /// <summary>
        /// Analytic two-bone solve for one arm. It places the wrist so that localContact on the
        /// hand reaches contact under handRotation, then sets upper arm, forearm and hand
        /// rotations, and records the remaining miss in MaxContactError.
        /// </summary>
        private void Solve(Arm a, Vector3 contact, Quaternion handRotation, Vector3 localContact)
        {
            // Scaling the local contact by the hand's lossy scale turns it into a world offset,
            // which gives the wrist target.
            Vector3 lossy = Vector3.Scale(localContact, a.hand.lossyScale), wrist = contact - handRotation * lossy;
            Vector3 shoulder = a.upper.position, delta = wrist - shoulder; float upper = Vector3.Distance(shoulder, a.elbow.position), lower = Vector3.Distance(a.elbow.position, a.hand.position);
            // The reach is clamped just inside the two-bone range so the law of cosines below
            // stays defined. A target beyond reach leaves the hand short, and that gap shows up as
            // contact error.
            float clampedDistance = Mathf.Clamp(delta.magnitude, Mathf.Abs(upper - lower) + .002f, upper + lower - .003f);
            // The elbow pole depends on the current motion: for dig, mine and chop the elbows
            // point out, down and back; for other motions, out, down and forward. Left and right
            // are mirrored.
            Vector3 direction = delta.normalized, outward = previous == SurvivorMotion.Dig || previous == SurvivorMotion.Mine || previous == SurvivorMotion.Chop ? Right * (a.left ? -1 : 1) - Up * .65f - Forward * .30f : Right * (a.left ? -.7f : .7f) - Up * .35f + Forward * .35f;
            // Removes the reach-direction part so the pole is perpendicular to the
            // shoulder-to-wrist line.
            Vector3 pole = (outward - direction * Vector3.Dot(outward, direction)).normalized;
            // Law of cosines for the shoulder angle. Example: upper 0.30, lower 0.25, reach 0.40
            // gives (0.09 + 0.16 - 0.0625) / 0.24 = 0.781, so the elbow sits 0.234 along the reach
            // and 0.187 toward the pole.
            float along = Mathf.Clamp((upper * upper + clampedDistance * clampedDistance - lower * lower) / (2 * upper * clampedDistance), -1f, 1f);
            Vector3 elbowPoint = shoulder + direction * (upper * along) + pole * (upper * Mathf.Sqrt(1 - along * along)), handPoint = shoulder + direction * clampedDistance;
            Vector3 bendPlane = Vector3.Cross(elbowPoint - shoulder, handPoint - elbowPoint).normalized;
            if (bendPlane.sqrMagnitude < .1f) bendPlane = Vector3.Cross(direction, pole).normalized;
            a.upper.rotation = Quaternion.LookRotation(elbowPoint - shoulder, bendPlane) * Quaternion.Inverse(a.upperFrame);
            // Uses the elbow's actual position after the upper arm was rotated, so the forearm
            // aims from where the elbow really is.
            a.elbow.rotation = Quaternion.LookRotation(handPoint - a.elbow.position, bendPlane) * Quaternion.Inverse(a.lowerFrame);
            Vector3 fold = (handPoint - a.elbow.position).normalized;
            // Both vectors are palm normals projected across the forearm axis: the one the hand
            // would have at rest on the new forearm, and the one wanted.
            Vector3 wristAxis = Vector3.ProjectOnPlane(a.elbow.rotation * a.restHand * a.handToPalm * Vector3.up, fold), desiredAxis = Vector3.ProjectOnPlane(handRotation * a.handToPalm * Vector3.up, fold);
            if (wristAxis.sqrMagnitude > .001f && desiredAxis.sqrMagnitude > .001f)
                a.elbow.rotation = Quaternion.AngleAxis(Mathf.Clamp(Vector3.SignedAngle(wristAxis, desiredAxis, fold), -85f, 85f), fold) * a.elbow.rotation;
            // Setting the hand rotation last guarantees the requested orientation. The error
            // measures how far the contact point landed from its target.
            a.hand.rotation = handRotation; float error = Vector3.Distance(a.hand.TransformPoint(localContact), contact); MaxContactError = Mathf.Max(MaxContactError, error);
        }
        /// <summary>
        /// Flat-hand contact at the palm center. curl defaults to 0, which gives an open hand.
        /// </summary>
        private void Palm(Arm a, Vector3 position, Vector3 fingers, Vector3 normal, float curl = 0f)
        { Fingers(a, curl); Solve(a, position, PalmRotation(a, fingers, normal), a.palmLocal); }
        /// <summary>
        /// Places the prop socket, rather than the palm, at position with rotation gripRotation.
        /// Removing handToSocket gives the hand rotation that yields that socket frame.
        /// </summary>
        private void Grip(Arm a, Vector3 position, Quaternion gripRotation, float curl = .8f)
        { Fingers(a, curl); Solve(a, position, gripRotation * Quaternion.Inverse(a.handToSocket), a.socketLocal); }
        /// <summary>
        /// Rotates the spine about root right by the given degrees. Positive values pitch the
        /// chest, and the arms attached to it, toward Forward.
        /// </summary>
        private void Lean(float degrees) { Transform spine = Bone(HumanBodyBones.Spine); spine.rotation = Quaternion.AngleAxis(degrees, Right) * spine.rotation; }
        /// <summary>
        /// Swing curve over one cycle: from 1 down to 0 by t = 0.40 (wind-up), back up to 1 by t =
        /// 0.62 (strike), then held at 1. Example: t = 0.2 gives 0.5, and t = 0.51 gives 0.5 on the
        /// way down.
        /// </summary>
        private float Strike(float t) { if (t < .40f) return 1 - Mathf.SmoothStep(0, 1, t / .40f); if (t < .62f) return Mathf.SmoothStep(0, 1, (t - .40f) / .22f); return 1; }
        /// <summary>
        /// Adjusts the feet only for walk and run. For other motions the animator's foot pose is
        /// left unchanged.
        /// </summary>
        private void Feet(bool moving)
        {
            if (!moving) return;
            foreach (Foot f in new[] { leftFoot, rightFoot })
            {
                Quaternion rotation = f.bone.rotation * f.localFrame;
                Vector3 srcAxis = Vector3.ProjectOnPlane(rotation * Vector3.forward, Up).normalized;
                // The reference frame is root forward turned toward the foot's heading, with the
                // turn limited to ±12 degrees, so toes cannot splay further than that.
                Quaternion sourceFrame = Quaternion.LookRotation(Quaternion.AngleAxis(Mathf.Clamp(Vector3.SignedAngle(Forward, srcAxis, Up), -12f, 12f), Up) * Forward, Up);
                Vector3 e = (Quaternion.Inverse(sourceFrame) * rotation).eulerAngles;
                // Euler angles come back in 0 to 360, so values above 180 are shifted into a
                // signed range before clamping. Pitch is limited to ±40 degrees and roll to ±12.
                float pitch = e.x > 180 ? e.x - 360 : e.x, roll = e.z > 180 ? e.z - 360 : e.z;
                rotation = sourceFrame * Quaternion.Euler(Mathf.Clamp(pitch, -40, 40), 0, Mathf.Clamp(roll, -12, 12));
                f.bone.rotation = rotation * Quaternion.Inverse(f.localFrame);
                // contact is 1 when the foot is at or below the measured ground height and falls
                // to 0 at 0.045 × scale above it. Example, with scale 1: 0.0225 above the ground
                // gives 0.5.
                float height = f.bone.position.y - root.position.y, contact = Mathf.Clamp01((groundFoot + .045f * scale - height) / (.045f * scale));
                Quaternion level = Quaternion.LookRotation(Forward, Up) * Quaternion.Inverse(f.localFrame);
                // Blends the foot toward a level, forward-facing pose by contact, flattening
                // planted feet while leaving raised feet as clamped.
                f.bone.rotation = Quaternion.Slerp(f.bone.rotation, level, contact);
            }
        }
        public float GroundFootHeight { get { return groundFoot; } }
        /// <summary>
        /// Applies one frame of contact posing. phase is treated as cyclic, preview adds scenery,
        /// and person is read only for the prayer style. Call it after the animator has posed the
        /// skeleton, because everything here is layered on that pose.
        /// </summary>
        public void Update(SurvivorMotion motion, float phase, Person person, bool preview)
        {
            MaxContactError = 0; MinimumWorkForward = 100;
            // Props, the preview context and every material and vessel mesh made for them are
            // rebuilt only when the motion changes. Materials and meshes are destroyed explicitly,
            // because destroying their objects does not free them.
            if (motion != previous)
            {
                ClearProps(); if (context != null) Object.Destroy(context);
                foreach (Material m in materials) Object.Destroy(m); materials.Clear(); foreach (Mesh m in meshes) Object.Destroy(m); meshes.Clear(); previous = motion; CreateProps(motion); if (preview) CreateContext(motion);
            }
            // Only the fractional part of phase is used, so 2.25 acts as 0.25. wave and cycle are
            // sine and cosine over one loop, and together they trace circular motions.
            float t = phase - Mathf.Floor(phase), wave = Mathf.Sin(t * Mathf.PI * 2), cycle = Mathf.Cos(t * Mathf.PI * 2); Quaternion face = Quaternion.LookRotation(Forward, Up);
            Feet(motion == SurvivorMotion.Walk || motion == SurvivorMotion.Run);
            switch (motion)
            {
                case SurvivorMotion.Rest:
                    // Hands rest on the lower legs, 0.075 out to each side and 0.07 up, in scaled
                    // units.
                    Vector3 lPosition = Bone(HumanBodyBones.LeftLowerLeg).position - Right * .075f * scale + Up * .07f * scale;
                    Vector3 rPosition = Bone(HumanBodyBones.RightLowerLeg).position + Right * .075f * scale + Up * .07f * scale;
                    Palm(left, lPosition, Forward, -Up); Palm(right, rPosition, Forward, -Up); break;
                case SurvivorMotion.Eat: case SurvivorMotion.Drink:
                    // The hands stay as animated here, and the food or cup follows the right
                    // socket. Drink shifts the cup slightly along the palm frame.
                    if (prop != null)
                    {
                        prop.transform.position = right.hand.TransformPoint(right.socketLocal); prop.transform.rotation = right.hand.rotation * right.handToSocket;
                        if (motion == SurvivorMotion.Drink) prop.transform.position += right.hand.rotation * right.handToPalm * new Vector3(0, 0.015f, 0.015f) * scale;
                    } break;
                case SurvivorMotion.Gather:
                {
                    // open runs from 0 to 1. The right hand reaches out as it opens and curls to
                    // 0.7 while open is below 0.4, as if grasping.
                    Lean(10); float open = (wave + 1) * .5f;
                    Palm(left, Point(-.30f, 1.00f, .35f), Forward, Up, .25f);
                    Palm(right, Point(.2f + open * .12f, 1.03f + open * .12f, 0.4f + open * 0.22f), Forward, -Up, open < .4f ? .7f : .05f);
                    MinimumWorkForward = 0.48f; break;
                }
                case SurvivorMotion.Fish:
                { Lean(50); float cast = (wave + 1) * .5f; Palm(left, Point(-.055f, .14f + cast * .22f, .54f + cast * .10f), Forward, Up, .15f); Palm(right, Point(.055f, .14f + cast * .22f, .54f + cast * .10f), Forward, Up, .15f); MinimumWorkForward = 0.7f; break; }
                case SurvivorMotion.Build:
                    Lean(10); Palm(left, Point(-.12f, 1.00f, .48f), Forward, -Up, .25f); Palm(right, Point(.12f + .05f * cycle, 1.03f + .05f * wave, .49f), Forward, -Up, .5f); MinimumWorkForward = 0.6f; break;
                case SurvivorMotion.Cook:
                {
                    // The stick's foot moves around a circle of radius 0.09 in scaled units, and
                    // its top leans back 12 degrees. The right hand holds the stick 0.32 × scale
                    // up its length.
                    Lean(8); Vector3 wood = Point(.1f + .09f * cycle, .85f, .52f + .09f * wave); Quaternion rotation = face * Quaternion.Euler(-12, 0, 0);
                    SetProp(wood, rotation); Shaft(right, wood + rotation * Vector3.up * .32f * scale, Forward, -Right);
                    Palm(left, Point(-.15f, 1f, .44f), Forward, -Up, .4f); MinimumWorkForward = 0.53f; break;
                }
                case SurvivorMotion.Pray:
                // Any practice containing the letters "meditat" in any case puts the palms up on
                // the knees; every other practice puts the palms together in front of the chest.
                if (person.faith.practice.ToLowerInvariant().Contains("meditat"))
                { Palm(left, Bone(HumanBodyBones.LeftLowerLeg).position - Right * .07f * scale + Up * .07f * scale, Forward, Up); Palm(right, Bone(HumanBodyBones.RightLowerLeg).position + Right * .07f * scale + Up * .07f * scale, Forward, Up); }
                    else { Palm(left, Point(-.014f, 1.22f, .35f), Up, Right); Palm(right, Point(.014f, 1.22f, .35f), Up, -Right); } break;
                case SurvivorMotion.Write:
                {
                    // The left hand rests flat at anchor, and the board sits just above and to the
                    // right of it.
                    Vector3 anchor = Point(-.1f, 1.1f, .46f); Palm(left, anchor, Forward, Up, .05f); Vector3 table = anchor + Up * .025f * scale + Right * .055f * scale; SetProp(table, face);
                    // The tip traces a small loop on the page, driven by wave sideways and cycle
                    // forward.
                    Vector3 tip = table + Right * (.025f + .025f * wave) * scale + Forward * (.02f + .025f * cycle) * scale + Up * .017f * scale;
                    Vector3 slope = (Up - Right * .25f).normalized;
                    // The grip is placed 0.065 × scale back up the tilted pencil axis from the
                    // tip, so the fingers hold the pencil rather than the point.
                    WritingGrip(tip + slope * .065f * scale);
                    // The pencil is positioned independently of the hand solve, so its tip stays
                    // on the page even when the hand misses.
                    if (pencil != null) { pencil.position = tip; pencil.rotation = Quaternion.FromToRotation(Vector3.up, slope); } break;
                }
                case SurvivorMotion.Mine:
                {
                    // The pick head pitches from -12 to 65 degrees and its reference point moves
                    // from above the head to forward and low as s rises. hilt is the handle end,
                    // 0.78 × scale down the shaft from that point.
                    float s = Strike(t); Lean(12 * s); Quaternion r = face * Quaternion.Euler(Mathf.Lerp(-12, 65, s), 0, 0); Vector3 hilt = Vector3.Lerp(Point(.1f, 1.72f, .28f), Point(.1f, 1.3f, .87f), s) - r * Vector3.up * .78f * scale;
                    // The right hand grips 0.18 along the handle and the left 0.45, with palm
                    // normals facing opposite sides of the handle.
                    SetProp(hilt, r); Palm(right, hilt + r * new Vector3(.035f, .18f, 0) * scale, r * Vector3.forward, -(r * Vector3.right), .9f); Palm(left, hilt + r * new Vector3(-.035f, .45f, 0) * scale, r * Vector3.forward, r * Vector3.right, .9f); break;
                }
                case SurvivorMotion.Chop:
                {
                    // The chop arc is pushed forward by bodyClearance so the axe swings clear of
                    // the torso.
                    float s = Strike(t); Lean(6 * s); Vector3 shoulder = Vector3.Lerp(Point(.1f, 1.72f, .28f + bodyClearance), Point(0, 1.42f, .88f + bodyClearance), s); Quaternion r = face * Quaternion.Euler(Mathf.Lerp(-12, 65, s), 0, 0); Vector3 hilt = shoulder - r * new Vector3(0, .76f, .13f) * scale;
                    SetProp(hilt, r); Shaft(right, hilt + r * new Vector3(.025f, .18f, 0) * scale, r * Vector3.forward, -(r * Vector3.right), .9f); Shaft(left, hilt + r * new Vector3(-.025f, .45f, 0) * scale, r * Vector3.forward, r * Vector3.right, .9f); break;
                }
                case SurvivorMotion.Dig:
                {
                    // The blade moves in a short up-and-forward cycle in front of the feet.
                    // bodyClearance keeps it ahead of the body.
                    Lean(24); float z = (wave + 1) * .5f; Vector3 head = Point(.06f, .04f + .18f * z, .80f + .04f * z + bodyClearance);
                    // The hands hold the shovel near the top of the shaft, at 1.12 and 1.0 × scale
                    // along it.
                    Quaternion r = face * Quaternion.Euler(-12 - 10 * z, 0, 0); SetProp(head, r); Shaft(right, head + r * new Vector3(.025f, 1.12f, 0) * scale, r * Vector3.forward, -(r * Vector3.right), .9f); Shaft(left, head + r * new Vector3(-.025f, 1.0f, 0) * scale, r * Vector3.forward, r * Vector3.right, .9f); MinimumWorkForward = 0.5f; break;
                }
                case SurvivorMotion.Climb:
                    // Opposite signs on wave make the hands alternate up and down by 0.30.
                    Lean(5); Palm(left, Point(-.23f, 1.4f + .30f * wave, .42f), Up, Forward, .15f); Palm(right, Point(.23f, 1.4f - .30f * wave, .42f), Up, Forward, .15f); break;
                case SurvivorMotion.CollectWater:
                {
                    Lean(50);
                    float v = (wave + 1) * .5f;
                    // The bucket rises 0.42 and draws back 0.04 as v goes from 0 to 1, and the
                    // left hand stays on its side.
                    Vector3 bucket = Point(-.12f, .08f + .42f * v, .54f - .04f * v);
                    SetProp(bucket, face);
                    Palm(left, bucket - Right * .045f * scale, Forward, Right, .80f);
                    Palm(right, Point(.35f, 0.42f, 0.45f), Forward, -Up, .10f);
                    MinimumWorkForward = 0.62f;
                    break;
                }
                // The right hand rubs side to side by 0.055 above the kindling while the left
                // holds still.
                case SurvivorMotion.LightFire: Lean(25); Palm(left, Point(-.1f, .43f, .60f), Forward, -Up, .4f); Palm(right, Point(.08f + .055f * wave, .47f, .62f), Forward, -Up, .65f); MinimumWorkForward = 0.6f; break;
            }
        }
        /// <summary>
        /// Each material is registered in materials so it can be destroyed on a motion change or in
        /// Dispose. Glossiness is set low.
        /// </summary>
        private Material Material(Color color) { Material m = new Material(Shader.Find("Standard")); m.color = color; m.SetFloat("_Glossiness", .12f); materials.Add(m); return m; }
        /// <summary>
        /// Places the primitive in parent's local space on the model's layer and removes its
        /// collider.
        /// </summary>
        private GameObject Primitive(PrimitiveType type, Transform parent, Vector3 position, Vector3 dimensions, Color color)
        { GameObject o = GameObject.CreatePrimitive(type); o.transform.SetParent(parent, false); o.transform.localPosition = position; o.transform.localScale = dimensions; o.layer = model.gameObject.layer; o.GetComponent<Renderer>().sharedMaterial = Material(color); Object.Destroy(o.GetComponent<Collider>()); return o; }
        /// <summary>
        /// Draws a polyline in parent's local space with a tracked material, used for handles and
        /// rims.
        /// </summary>
        private void Line(Transform parent, Vector3[] points, float width, Color color)
        { GameObject o = new GameObject("Visible grip or rim"); o.transform.SetParent(parent, false); o.layer = model.gameObject.layer; LineRenderer lr = o.AddComponent<LineRenderer>(); lr.useWorldSpace = false; lr.widthMultiplier = width; lr.positionCount = points.Length; lr.SetPositions(points); lr.sharedMaterial = Material(color); }
        private Color Wood { get { return new Color(.36f, .21f, .09f); } }
        private Color Steel { get { return new Color(.53f, .6f, .62f); } }
        /// <summary>
        /// Builds an open cylinder from 25 rings, with the seam repeated so the first and last
        /// rings meet. Each ring has four points: outer bottom, outer top, inner top 0.006 further
        /// in, and inner bottom at 35 percent of height below center. The mesh is registered in
        /// meshes for later destruction.
        /// </summary>
        private void Cup(Transform parent, float radius = .045f, float height = .12f)
        {
            int sides = 24; List<Vector3> vertices = new List<Vector3>(); List<int> triangles = new List<int>();
            for (int i = 0; i <= sides; i++)
            {
                float a = i * Mathf.PI * 2 / sides;
                vertices.Add(new Vector3(Mathf.Cos(a) * radius, -height * .5f, Mathf.Sin(a) * radius));
                vertices.Add(new Vector3(Mathf.Cos(a) * radius, height * .5f, Mathf.Sin(a) * radius));
                vertices.Add(new Vector3(Mathf.Cos(a) * (radius - .006f), height * .5f, Mathf.Sin(a) * (radius - .006f)));
                vertices.Add(new Vector3(Mathf.Cos(a) * (radius - .006f), -height * .35f, Mathf.Sin(a) * (radius - .006f)));
                if (i > 0)
                {
                    // b is ring i's first index. Each j joins a point pair on the previous ring
                    // with the next, making the outer wall, the rim and the inner wall in turn.
                    int b = i * 4;
                    for (int j = 0; j < 3; j++) triangles.AddRange(new[] { b - 4 + j, b + j, b - 3 + j, b - 3 + j, b + j, b + 1 + j });
                }
            }
            Mesh mesh = new Mesh(); meshes.Add(mesh); mesh.SetVertices(vertices); mesh.SetTriangles(triangles, 0); mesh.RecalculateNormals();
            GameObject o = new GameObject("Open vessel") { layer = model.gameObject.layer }; o.transform.SetParent(parent, false);
            o.AddComponent<MeshFilter>().sharedMesh = mesh;
            o.AddComponent<MeshRenderer>().sharedMaterial = Material(Steel);
        }
        private void CreateProps(SurvivorMotion motion)
        {
            // Only these eight motions carry a hand-held prop. For every other motion prop stays
            // null, and SetProp does nothing.
            if (motion != SurvivorMotion.Eat && motion != SurvivorMotion.Drink && motion != SurvivorMotion.Write && motion != SurvivorMotion.Cook && motion != SurvivorMotion.Chop && motion != SurvivorMotion.Dig && motion != SurvivorMotion.Mine && motion != SurvivorMotion.CollectWater) return;
            // The prop is parented to the root at body scale, so its piece sizes are in the same
            // proportions as Point offsets.
            prop = new GameObject("Contact-aligned action visual"); prop.layer = model.gameObject.layer; prop.transform.SetParent(root, false); prop.transform.localScale = Vector3.one * scale;
            if (motion == SurvivorMotion.Eat)
                Primitive(PrimitiveType.Sphere, prop.transform, Vector3.zero, Vector3.one * .075f, new Color(.9f, .42f, .10f));
            else if (motion == SurvivorMotion.Drink || motion == SurvivorMotion.CollectWater)
            {
                Cup(prop.transform);
            }
            else if (motion == SurvivorMotion.Write)
            {
                Primitive(PrimitiveType.Cube, prop.transform, Vector3.zero, new Vector3(.19f, .015f, .23f), Wood);
                Primitive(PrimitiveType.Cube, prop.transform, Vector3.up * .009f, new Vector3(.175f, .008f, .215f), new Color(.94f, .90f, .74f));
                // The pencil is a separate object under the root, not part of prop, so Write can
                // place it apart from the board.
                pencil = new GameObject("Pencil touching page").transform; pencil.SetParent(root, false); pencil.gameObject.layer = model.gameObject.layer; pencil.localScale = Vector3.one * scale;
                Primitive(PrimitiveType.Cylinder, pencil, new Vector3(0, .08f, 0), new Vector3(.007f, .08f, .007f), Wood);
            }
            else if (motion == SurvivorMotion.Cook)
            {
                Primitive(PrimitiveType.Cylinder, prop.transform, new Vector3(0, .24f, 0), new Vector3(.018f, .24f, .018f), Wood);
            }
            else if (motion == SurvivorMotion.Dig)
            {
                Primitive(PrimitiveType.Cylinder, prop.transform, new Vector3(0, .64f, 0), new Vector3(.03f, .47f, .03f), Wood);
                Primitive(PrimitiveType.Cube, prop.transform, new Vector3(0, .12f, 0), new Vector3(.20f, .26f, .035f), Steel);
                Primitive(PrimitiveType.Cube, prop.transform, new Vector3(0, 1.13f, 0), new Vector3(.16f, .035f, .04f), Steel);
            }
            else
            {
                Primitive(PrimitiveType.Cylinder, prop.transform, new Vector3(0, .40f, 0), new Vector3(.032f, .4f, .032f), Wood);
                if (motion == SurvivorMotion.Chop) Primitive(PrimitiveType.Cube, prop.transform, new Vector3(0, .76f, .12f), new Vector3(.035f, .19f, .25f), Steel);
                else Primitive(PrimitiveType.Cube, prop.transform, new Vector3(0, .78f, 0), new Vector3(.055f, .045f, .46f), Steel);
            }
        }
        /// <summary>
        /// Moves the prop in world space, and does nothing when the current motion has no prop.
        /// </summary>
        private void SetProp(Vector3 position, Quaternion rotation) { if (prop == null) return; prop.transform.SetPositionAndRotation(position, rotation); }
        /// <summary>
        /// Builds a static scene piece for the motion, made only when Update is called with
        /// preview. It is scaled to the body and sits in root space at the same proportions as the
        /// contact points.
        /// </summary>
        private void CreateContext(SurvivorMotion motion)
        {
            context = new GameObject("Preview-only action target"); context.layer = model.gameObject.layer; context.transform.SetParent(root, false); context.transform.localScale = Vector3.one * scale;
            Color rock = new Color(.35f, .39f, .36f);
            if (motion == SurvivorMotion.Chop)
            {
                Primitive(PrimitiveType.Cylinder, context.transform, new Vector3(0, .85f, .98f), new Vector3(.28f, .85f, .28f), Wood);
            }
            else if (motion == SurvivorMotion.Mine)
            {
                Primitive(PrimitiveType.Sphere, context.transform, new Vector3(0, .50f, .85f), new Vector3(.8f, 1f, .7f), rock);
            }
            else if (motion == SurvivorMotion.Climb)
            {
                for (int side = -1; side <= 1; side += 2) Primitive(PrimitiveType.Cube, context.transform, new Vector3(side * .5f, 1.30f, .45f), new Vector3(.07f, 2.6f, .07f), rock);
                for (int rung = 0; rung < 6; rung++) Primitive(PrimitiveType.Cube, context.transform, new Vector3(0, .3f + rung * .4f, .45f), new Vector3(1, .05f, .06f), rock);
            }
            else if (motion == SurvivorMotion.Fish || motion == SurvivorMotion.CollectWater)
            {
                Primitive(PrimitiveType.Cylinder, context.transform, new Vector3(0, .01f, .80f), new Vector3(1, .008f, .7f), new Color(.15f, .5f, .65f));
            }
            else if (motion == SurvivorMotion.Gather)
            {
                Primitive(PrimitiveType.Cylinder, context.transform, new Vector3(.25f, .5f, .65f), new Vector3(.04f, .5f, .04f), Wood);
                Primitive(PrimitiveType.Sphere, context.transform, new Vector3(.25f, 1.1f, .65f), new Vector3(.45f, .55f, .35f), new Color(.22f, .43f, .15f));
                Primitive(PrimitiveType.Cylinder, context.transform, new Vector3(-.3f, .8f, .35f), new Vector3(.25f, .09f, .25f), Wood);
                Line(context.transform, new[] { new Vector3(-.41f, .87f, .35f), new Vector3(-.38f, .98f, .35f), new Vector3(-.3f, 1f, .35f), new Vector3(-.22f, .98f, .35f), new Vector3(-.19f, .87f, .35f) }, .018f, Wood);
            }
            else if (motion == SurvivorMotion.Cook)
            {
                GameObject pot = new GameObject("Cooking pot on stone support"); pot.transform.SetParent(context.transform, false); pot.transform.localPosition = new Vector3(.1f, .8f, .52f);
                Cup(pot.transform, .20f, .24f);
                Line(pot.transform, new[] { new Vector3(-.2f, .1f, -.08f), new Vector3(-.25f, .2f, -.08f), new Vector3(-.3f, .2f, -.08f), new Vector3(-.29f, .11f, -.08f) }, .018f, Steel);
                // Three stone legs spaced 120 degrees apart on a 0.17 circle under the pot.
                for (int i = 0; i < 3; i++) Primitive(PrimitiveType.Cylinder, context.transform, new Vector3(.1f + Mathf.Cos(i * Mathf.PI * 2 / 3) * .17f, .35f, .52f + Mathf.Sin(i * Mathf.PI * 2 / 3) * .17f), new Vector3(.035f, .35f, .035f), rock);
            }
            else if (motion == SurvivorMotion.Dig)
            {
                Primitive(PrimitiveType.Cylinder, context.transform, new Vector3(.08f, .008f, .80f), new Vector3(.6f, .008f, .5f), Wood);
            }
            else if (motion == SurvivorMotion.LightFire)
            {
                // Three sticks tilted 80 degrees and fanned 15 degrees apart over a flat stone
                // base.
                for (int i = 0; i < 3; i++) Primitive(PrimitiveType.Cylinder, context.transform, new Vector3((i - 1) * .08f, .35f, .62f), new Vector3(.04f, .18f, .04f), Wood).transform.localRotation = Quaternion.Euler(80, 15 * i, 0);
                Primitive(PrimitiveType.Cylinder, context.transform, new Vector3(0, .17f, .62f), new Vector3(.42f, .17f, .35f), rock);
            }
            else if (motion == SurvivorMotion.Build)
            {
                Primitive(PrimitiveType.Cube, context.transform, new Vector3(0, .95f, .50f), new Vector3(.65f, .1f, .15f), Wood);
            }
        }
        private void ClearProps()
        { if (prop != null) Object.Destroy(prop); if (pencil != null) Object.Destroy(pencil.gameObject); prop = null; pencil = null; }
        /// <summary>
        /// Poses the right hand around a pole at a fixed point at the side, pushed forward by
        /// bodyClearance, and returns that point so the caller can place the torch. It does not
        /// reset MaxContactError, so its miss adds to the current frame's value.
        /// </summary>
        public Vector3 CarryTorch()
        {
            Vector3 hilt = Point(.34f, 1.12f, .38f + bodyClearance);
            Shaft(right, hilt, Forward, -Right); return hilt;
        }
        /// <summary>
        /// Destroys the props, the preview context and every tracked material and mesh, the same
        /// cleanup Update performs on a motion change.
        /// </summary>
        public void Dispose()
        {
            ClearProps(); if (context != null) Object.Destroy(context);
            foreach (Material m in materials) Object.Destroy(m); materials.Clear(); foreach (Mesh m in meshes) Object.Destroy(m); meshes.Clear();
        }
        private class Arm
        {
            /// <summary>
            /// Per-arm cached bones and rest frames from MakeArm. Solve reads the frames, and
            /// Fingers reads the rest rotations.
            /// </summary>
            public bool left; public Transform upper, elbow, hand, socket; public Quaternion upperFrame, lowerFrame, handToPalm, handToSocket, restHand;
            public Vector3 palmLocal, socketLocal; public readonly Dictionary<HumanBodyBones, Quaternion> fingers = new Dictionary<HumanBodyBones, Quaternion>();
        }
        private class Foot { public Transform bone, toe; public Quaternion localFrame; }
    }
}
