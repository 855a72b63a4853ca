// Stand-in for the Unity engine: Animator, Avatar, HumanPose and the clips animate nothing; a placeholder model has no humanoid avatar.
using System;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate = 0 }

    public enum HumanBodyBones
    {
        Hips = 0, LeftLowerLeg = 3, RightLowerLeg = 4, LeftFoot = 5, RightFoot = 6, Spine = 7, Chest = 8, Head = 10,
        LeftUpperArm = 13, RightUpperArm = 14, LeftLowerArm = 15, RightLowerArm = 16, LeftHand = 17, RightHand = 18,
        LeftToes = 19, RightToes = 20, LeftThumbProximal = 24, LeftThumbIntermediate = 25, LeftIndexProximal = 27,
        LeftIndexDistal = 29, LeftMiddleProximal = 30, LeftMiddleDistal = 32, LeftLittleProximal = 36,
        RightThumbProximal = 39, RightThumbIntermediate = 40, RightThumbDistal = 41, RightIndexProximal = 42,
        RightIndexDistal = 44, RightMiddleProximal = 45, RightMiddleDistal = 47, RightLittleProximal = 51,
        RightLittleDistal = 53, UpperChest = 54
    }

    public class AnimationClip : Object
    {
        public float length { get; internal set; }
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public class Avatar : Object
    {
        internal Avatar() { }

        public bool isHuman { get; internal set; }
    }

    public class Animator : Behaviour
    {
        public bool applyRootMotion { get; set; }

        public Avatar avatar { get; set; }

        public AnimatorCullingMode cullingMode { get; set; }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public float speed { get; set; } = 1;

        // Without a humanoid avatar there are no bones to find.
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) { return null; }

        public void SetFloat(string name, float value) { }

        public void Update(float deltaTime) { }
    }

    public struct HumanPose
    {
        public Vector3 bodyPosition;
        public Quaternion bodyRotation;
        public float[] muscles;
    }

    public sealed class HumanPoseHandler : IDisposable
    {
        HumanPose held;

        public HumanPoseHandler(Avatar avatar, Transform root)
        {
            held.bodyRotation = Quaternion.identity;
            held.muscles = new float[HumanTrait.MuscleCount];
        }

        public void GetHumanPose(ref HumanPose humanPose)
        {
            humanPose.bodyPosition = held.bodyPosition;
            humanPose.bodyRotation = held.bodyRotation;
            humanPose.muscles = (float[])held.muscles.Clone();
        }

        public void SetHumanPose(ref HumanPose humanPose)
        {
            held.bodyPosition = humanPose.bodyPosition;
            held.bodyRotation = humanPose.bodyRotation;
            if (humanPose.muscles != null) held.muscles = (float[])humanPose.muscles.Clone();
        }

        public void Dispose() { }
    }

    public static class HumanTrait
    {
        // The muscles the scripts name.
        static readonly string[] names =
        {
            "Spine Front-Back", "Spine Left-Right", "Spine Twist Left-Right", "Head Nod Down-Up",
            "Left Upper Leg Front-Back", "Left Upper Leg In-Out", "Left Lower Leg Stretch",
            "Right Upper Leg Front-Back", "Right Upper Leg In-Out", "Right Lower Leg Stretch",
            "Left Forearm Stretch", "Right Forearm Stretch", "Right Hand In-Out"
        };

        public static int MuscleCount { get { return names.Length; } }

        public static string[] MuscleName { get { return (string[])names.Clone(); } }
    }
}
