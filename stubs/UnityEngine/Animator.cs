// Stand-in for the Unity engine: Animator, Avatar, HumanPose and the clips animate nothing. Nothing makes an Avatar, so no model is
// humanoid: the pose handler keeps no pose and HumanTrait names no muscles.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unity also offers CullUpdateTransforms and CullCompletely. Here only AlwaysAnimate exists,
    /// with Unity's value 0.
    /// </summary>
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

        /// <summary>
        /// The value is dropped here, while Unity sets the named float parameter of the animator's
        /// controller.
        /// </summary>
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
        public HumanPoseHandler(Avatar avatar, Transform root) { }

        public void GetHumanPose(ref HumanPose humanPose) { }

        public void SetHumanPose(ref HumanPose humanPose) { }

        public void Dispose() { }
    }

    public static class HumanTrait
    {
        public static int MuscleCount { get { return 0; } }

        public static string[] MuscleName { get { return new string[0]; } }
    }
}
