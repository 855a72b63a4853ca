/*
 * Holds the serializable simulation state: island and off-island people, incidents, events,
 * alliances, structures, conversations and history, with next-number counters for the records that
 * carry ids.
 */
using System;
using System.Collections.Generic;

namespace TelneMex {
[Serializable] public class SurvivorState {
 /// <summary>
 /// SurvivorGroups.Generate seeds its random source from seed and nextIncident and numbers people
 /// from nextId, but it does not advance these counters.
 /// </summary>
 public bool cavesGenerated;public int nextId=1,nextIncident=1,seed=71357;public List<AllianceRecord> alliances=new();
 public List<Person> offIslandPeople=new();
 public List<Person> people=new(); public List<Incident> incidents=new(); public List<Entry> events=new();
 public int campfireVersion, historyVersion;public bool historyImported;public double historyStartSeconds;public double nextSocialSeconds;public int nextAlliance=1;public List<NotableEventRecord> notableEvents=new();public int nextNotableEvent=1;public double simulationSeconds;public List<SimulationHistoryEntry> history=new();public int nextHistory=1;
 public List<StructureRecord> structures=new();public int nextStructure=1;public List<ConversationRecord> conversations=new();public int nextConversation=1;
}
}
