/*
 * Serializable container pairing a schema number, which starts at 1, with a list of feedback notes
 * that starts out empty.
 */
using System;
using System.Collections.Generic;

namespace TelneMex {
    [Serializable]
    public class AnimationFeedbackFile {
        public int schema = 1;
        public List<AnimationFeedbackNote> notes = new List<AnimationFeedbackNote>();
    }
}
