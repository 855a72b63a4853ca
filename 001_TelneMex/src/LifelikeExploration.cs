/*
 * Serializable records of one conversation: its id, kind, topic and time, the ids of those taking
 * part, and each spoken line with its speaker, time and text.
 */
using System;
using System.Collections.Generic;

namespace TelneMex {
[Serializable] public class SpokenLine { public int speaker; public double seconds; public string text; }
[Serializable] public class ConversationRecord {
    public int id; public string kind; public string topic; public double seconds;
    public List<int> participants = new List<int>(); public List<SpokenLine> lines = new List<SpokenLine>();
}
}
