/*
 * Serializable record for one animation feedback note, holding nine public string fields and two
 * public floats, phase and viewAngle, with no logic of its own.
 */
using System;
using UnityEngine;

namespace TelneMex {
    [Serializable]
    public class AnimationFeedbackNote {
        public string id;
        public string utc;
        public string gameVersion;
        public string motion;
        public string animation;
        public string model;
        public string sex;
        public string comment;
        public string snapshot;
        public float phase;
        public float viewAngle;
    }
}
