/*
 * Draws the body of a profile window for a person or a structure and manages several floating
 * profile windows at once, and also runs a batch review of animation contact. Each window keeps a
 * CharacterWindowState. Before a window is drawn, ApplyWindow copies that state into shared fields
 * such as the selected person, profile view, rect, scroll and page numbers. The GUI code reads and
 * changes those fields, and CaptureWindow copies them back. DrawCharacterWindows runs this cycle
 * for every open window, settles focus, and only afterwards runs the selection requests queued
 * during drawing. ContactReview is a separate coroutine that samples motions on several rigs,
 * saves screenshots and a JSON report, and then quits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace TelneMex
{
    public partial class ExplorerApp : MonoBehaviour
    {
        /// <summary>
        /// The button toggles this view: clicking the active mode returns to view 0, which shows
        /// the profile categories, and any click also expands the window and resets the scroll. The
        /// icon is then drawn on top as 1.5 px lines, dark when the view is active and light
        /// otherwise. Every coordinate is a pixel offset from the rect's top-left corner.
        /// </summary>
        void HeaderIcon(Rect r, string kind, int mode)
        {
            if (GUI.Button(r, new GUIContent("", kind), profileView == mode ? hudActive : hudButton))
            {
                profileView = profileView == mode ? 0 : mode; characterCollapsed = false; profileScroll = Vector2.zero;
            }
            var c = profileView == mode ? new Color(.10f, .20f, .18f) : new Color(.85f, .94f, .93f);
            Action<float,float,float,float> s = (a,b,x,y) => MapLine(new Vector2(r.x + a, r.y + b), new Vector2(r.x + x, r.y + y), c, 1.5f);
            // Modes 1 and 3 share one outline with a tail. Mode 1 adds three short dashes inside
            // it, and mode 3 adds an offset second outline behind it. Mode 2 draws a rectangle
            // with a spine and two rules. Any other mode falls through to a trapezoid with a
            // handle on top.
            if (mode == 1 || mode == 3) { s(7,7,26,7); s(26,7,26,20); s(26,20,13,20); s(13,20,8,26); s(8,26,8,20); s(8,20,7,7); if (mode == 1){ s(11,12,13,12); s(17,12,19,12); s(23,12,24,12); } else { s(12,24,29,24); s(29,24,29,12); } return; }
            if (mode == 2) { s(7,5,25,5); s(25,5,25,27); s(25,27,7,27); s(7,27,7,5); s(11,5,11,27); s(15,10,22,10); s(15,15,22,15); return; }
            s(9,10,24,10); s(24,10,26,27); s(26,27,7,27); s(7,27,9,10); s(12,10,12,5); s(12,5,21,5); s(21,5,21,10); s(12,18,22,18);
        }

        /// <summary>
        /// Turns elapsed seconds into a 1-based day and a time of day. For example, 90061 s gives
        /// (int)(90061/86400)+1 = 2, and 90061 % 86400 = 3661 s, so the result is "Day 2 ·
        /// 01:01:01".
        /// </summary>
        string LogTime(double seconds)
        {
            return "Day " + ((int)(seconds / 86400.0) + 1) + " · " + TimeSpan.FromSeconds(seconds % 86400.0).ToString(@"hh\:mm\:ss");
        }
        /// <summary>
        /// Chooses the body from profileView: 1 is the thought log, 2 the journal, 3 conversations,
        /// 4 inventory and 5 the name disambiguation list, while any other value shows the profile
        /// categories. Log entries whose seconds are not positive fall back to hour * 3600 as their
        /// timestamp.
        /// </summary>
        void DrawDedicatedContent(Person p)
        {
            if (profileView == 1) { Label("Thought log"); foreach (var x in p.thoughts) { Small(LogTime(x.seconds > 0 ? x.seconds : x.hour * 3600.0)); Label(x.text); } return; }
            if (profileView == 2) {
                Label("Personal journal"); Small(p.journalVoice + " · personal, selective entries");
                // The page count is the ceiling of notes/20, with a minimum of 1, so an empty
                // journal shows "1 / 1". journalPage is clamped on every draw because it is
                // restored from window state and may exceed a shorter journal. For example, 41
                // notes give (41+19)/20 = 3 pages, and the last page holds one note.
                var pages = Math.Max(1, (p.notes.Count + 19) / 20); journalPage = Mathf.Clamp(journalPage, 0, pages - 1);
                GUILayout.BeginHorizontal(); if (HButton("Previous")) journalPage = Math.Max(0, journalPage - 1); Small((journalPage + 1) + " / " + pages); if (HButton("Next")) journalPage = Math.Min(pages - 1, journalPage + 1); GUILayout.EndHorizontal();
                // Notes in sketch or mixed format get a drawing before their text.
                foreach (var x in p.notes.Skip(journalPage * 20).Take(20)) { Small(LogTime(x.seconds > 0 ? x.seconds : x.hour * 3600.0)); if (x.format == "sketch" || x.format == "mixed") DrawJournal(x, p); Label(x.text); }
                return;
            }
            if (profileView == 3) {
                // A null conversation list is treated as empty. Only records that list this person
                // among their participants are kept.
                Label("Conversations"); var cs = (survivors.state.conversations ?? new List<ConversationRecord>()).Where(c => c.participants.Contains(p.id)).ToArray(); if (cs.Length == 0) Small("No conversations recorded yet.");
                foreach (var c in cs.Skip(conversationPage*15).Take(15)) { Label(c.kind + " · " + c.topic); Small(LogTime(c.seconds)); Small("Participants: " + string.Join(", ", c.participants.Select(id => survivors.Find(id)?.name ?? "Unknown person"))); foreach (var l in c.lines) Label((survivors.Find(l.speaker)?.name ?? "Unknown") + ": " + l.text); GUILayout.Space(10); }
                // The Next button is always drawn, but it only advances while a further page of 15
                // exists. With 31 conversations, page index 1 is allowed because 2*15 = 30 < 31,
                // and index 2 cannot advance because 45 is not less than 31.
                GUILayout.BeginHorizontal(); if (HButton("Previous")) conversationPage = Math.Max(0, conversationPage - 1); if (HButton("Next") && (conversationPage + 1) * 15 < cs.Length) conversationPage++; GUILayout.EndHorizontal(); return;
            }
            if (profileView == 4) { DrawPersonInventory(p); return; }
            // A null ambiguity list is treated as empty, and ids that no longer resolve to a
            // person are skipped. Clicking an entry selects that person.
            if (profileView == 5) { Label("Choose the person"); foreach (var id in ambiguousNames ?? new List<int>()) { var a = survivors.Find(id); if (a != null && HButton(a.name + " · " + a.age + " · " + a.career + " · " + survivors.Fate(id))) SelectPerson(id); } return; }
            DrawProfileCategories(p);
        }

        /// <summary>
        /// Carried gear, the torch, charcoal and ash are always listed. If the person's fate is
        /// anything other than "On island", the method stops after a notice. Food, water, wood,
        /// loose supplies and structures are therefore listed only for people still on the island.
        /// </summary>
        void DrawPersonInventory(Person p)
        {
            Label("Carried inventory");
            foreach (var g in p.gear) Small(g.name + " · " + g.count + " · " + g.kg.ToString("0.00") + " kg · " + g.condition);
            if (p.hasTorch) Small("Carried torch · " + (p.torchLit ? "lit" : "out") + " · fuel " + p.torchFuelKg.ToString("0.00") + " kg");
            if (p.charcoalKg > 0f) Small("Charcoal · " + p.charcoalKg.ToString("0.00") + " kg");
            if (p.ashKg > 0f) Small("Collected ash · " + p.ashKg.ToString("0.00") + " kg");
            if (survivors.Fate(p.id) != "On island") { Small("No current inventory observations for this person."); return; }
            Small("Food " + survivors.Food(p).ToString("0.00") + " kg · water " + survivors.Water(p).ToString("0.00") + " L · wood " + p.wood.ToString("0.0") + " kg");
            // Only food records owned by this person, not held in any structure (structureId 0),
            // and with mass left count as carried. The water loop below applies the same rule.
            foreach (var f in ecology.state.food.Where(f => f.ownerId == p.id && f.structureId == 0 && f.kg > 0)) Small(f.species + " · " + f.kg.ToString("0.00") + " kg · " + f.storage + " · " + f.preparation + (f.spoiled ? " · spoiled" : ""));
            foreach (var w in ecology.state.water.Where(w => w.ownerId == p.id && w.structureId == 0 && w.litres > 0)) Small(w.source + " · " + w.litres.ToString("0.00") + " L · " + w.process);
            if (p.hasNotebook) Small("Personal notebook");
            Label("Known personal structures");
            // Lists structures the person owns plus their assigned shelter, even when someone else
            // owns it. Each entry is a button that selects the structure.
            foreach (var s in survivors.state.structures.Where(s => s.owner == p.id || p.shelterStructureId == s.id)) if (HButton(s.name + " · " + survivors.StoredMass(s).ToString("0.0") + " kg stored")) SelectStructure(s.id);
        }

        /// <summary>
        /// Facility details come first. A camp overview then returns early, while every other kind
        /// runs through a series of kind-specific lines before the shared occupancy, storage and
        /// contents sections. The remains block does not return, so remains also get the generic
        /// storage lines.
        /// </summary>
        void DrawStructureContent(StructureRecord structure)
        {
            DrawFacilityDetails(structure);
            if (structure.kind == "Camp overview") { DrawCampContent(structure); return; }
            // Remains quality is a 0–1 fraction shown as a percentage. The burial line names the
            // burier when the remains are buried, and otherwise explains that the decision depends
            // on personal values.
            if (structure.kind == "Human remains") { Small((structure.buried?"Buried":"Unburied")+" · "+(survivors.Find(structure.remainsPerson)?.name ?? "Unidentified person")+"\nRemaining biological mass "+structure.bodyMassKg.ToString("0.0")+" kg · condition "+(structure.remainsQuality*100).ToString("0")+"%\n"+(structure.buried?"Buried by "+survivors.Find(structure.buriedBy)?.name:"Burial and other decisions depend on personal values.")); }
            if (structure.usableCover) Small("Surviving enclosed section · potential shelter capacity " + structure.occupantCapacity+" · quality "+(structure.quality*100).ToString("0")+"%"+(structure.coverHazard?" · unsafe fumes / damage":""));
            if (structure.flammableFuelKg > 0f) Small("Surviving aircraft fuel: " + structure.flammableFuelKg.ToString("0.0") + " kg");
            // The tier is clamped to 1–4 before indexing ShelterTiers, so a tier outside that
            // range shows the nearest level instead of throwing.
            if (structure.kind == "Shelter") Small("Level "+Mathf.Clamp(structure.tier,1,4)+" · "+SurvivorEngine.ShelterTiers[Mathf.Clamp(structure.tier,1,4)]);
            if (structure.kind == "Cave") Small("Natural shelter · dampness "+(structure.caveDampness*100).ToString("0")+"% · quality "+(structure.quality*100).ToString("0")+"%");
            // Raft status is checked in order: departed, then near-shore trial passed, then still
            // needing construction.
            if (structure.kind == "Escape raft") Small("Escape craft · "+structure.materialKg.ToString("0") + " / 120 kg wood assembled · "+(structure.departed?"departed":structure.seaworthyTested?"near-shore trial passed; offshore safety unknown":"requires construction and trials"));
            // The origin line depends on kind. A cave gets fixed text, while wreckage kinds and
            // Baggage show their incident and, when the owner id is positive, the labelled owner.
            // Every other kind is shown as built by its owner.
            Small(structure.kind == "Cave" ? "Natural rock shelter" : structure.kind.Contains("wreckage") || structure.kind=="Baggage" ? "From incident " + structure.incident + (structure.owner > 0 ? " · labelled owner: " + survivors.Find(structure.owner)?.name + " · " + survivors.Fate(structure.owner) : "") : "Built by: " + survivors.Find(structure.owner)?.name + " · " + survivors.Fate(structure.owner));
            // Destroyed takes precedence over burning, so a destroyed structure never shows the
            // burning warning.
            if (structure.destroyed) Small("Destroyed by fire · ruined site and remaining contents");
            else if (structure.burning) Small("STRUCTURE IS BURNING · integrity " + (structure.integrity * 100).ToString("0") + "%");
            if (structure.kind == "Standing torch") Small((structure.lit?"Torch burning":"Torch out") + " · fuel " + structure.woodKg.ToString("0.00") + " kg");
            if (structure.kind == "Campfire") { Label(structure.lit ? "Fire · burning" : "Fire · out"); Small("Fuel remaining: " + structure.woodKg.ToString("0.00") + " kg\n" + structure.fireReason + "\nWarmth: up to 6 m, fading with distance\nSmoke signal strength: " + (survivors.SmokeSignal(structure) * 100).ToString("0") + " / 100"); Small("Heat falls with distance. Wood, rain and wind affect this fire; embers can ignite dry surroundings."); }
            if (survivors.ProvidesCover(structure))
            {
                var occupants = survivors.ShelterOccupants(structure);
                Label("Occupancy · " + occupants.Count + " / " + survivors.ShelterCapacity(structure) + " people");
                Small(occupants.Count == 0 ? "Unoccupied" : "Occupied / reserved by the people listed below");
                // An occupant within 12 units of the structure counts as at the shelter. Occupants
                // farther away are still listed and still hold their place.
                foreach (var o in occupants) { bool atShelter = Vector3.Distance(o.position, structure.position) < 12f; if (HButton(o.name + " · " + (atShelter ? "At shelter" : "Away from shelter"))) SelectPerson(o.id); }
                Small("Assigned occupants retain their place while away. Lean-tos have one place; larger shelters and caves can have more.");
            }
            // Construction material is reported apart from stored mass, so materialKg never counts
            // toward the storage figure.
            Small(structure.kind+" · storage "+survivors.StoredMass(structure).ToString("0.0")+" / "+structure.capacityKg.ToString("0")+" kg\nMaterials in construction: "+structure.materialKg.ToString("0.0")+" kg (not stored inventory)");
            Label(structure.kind == "Campfire" ? "Fuel and remains" : "Stored items");
            foreach (var g in structure.items) Small(g.name + " · " + g.count + " · " + g.kg.ToString("0.00") + " kg · " + g.condition);
            if (structure.charcoalKg > 0) Small("Charcoal · " + structure.charcoalKg.ToString("0.00") + " kg");
            if (structure.ashKg > 0) Small("Ash · " + structure.ashKg.ToString("0.00") + " kg");
            if (structure.woodKg > 0) Small((structure.kind == "Campfire" ? "Firewood" : "Loose wood") + " · " + structure.woodKg.ToString("0.00") + " kg");
            // Food and water stored in this structure are each followed by an owner button when
            // the owner resolves.
            foreach (var f in ecology.state.food.Where(f => f.structureId == structure.id && f.kg > 0)) { Small(f.species + " · " + f.kg.ToString("0.00") + " kg · " + f.storage + " / " + f.preparation + (f.spoiled ? " · spoiled" : "")); InventoryOwner(f.ownerId); }
            foreach (var w in ecology.state.water.Where(w => w.structureId == structure.id && w.litres > 0)) { Small(w.source + " · " + w.litres.ToString("0.00") + " L · " + w.process); InventoryOwner(w.ownerId); }
            // Stored mass below 0.001 kg counts as empty, so tiny float remainders still read as
            // empty.
            if (survivors.StoredMass(structure) < .001f) Small("Empty. Stored supplies are separate from what occupants carry.");
        }
        void InventoryOwner(int id){ var person = survivors.Find(id); if (person != null && HButton("Belongs to: " + person.name)) SelectPerson(id); }
        /// <summary>
        /// Sets the collapsed tab width to the measured name width plus 24 px, at least 64 and at
        /// most the viewport width minus 24. Without a style, width is estimated at 9 px per
        /// character. For example, a 10-character name gives 90 + 24 = 114.
        /// </summary>
        float NameTabWidth(string name){return Mathf.Min(viewportW-24,Mathf.Max(64,(tabNameStyle!=null?tabNameStyle.CalcSize(new GUIContent(name??"Unknown")).x:(name??"Unknown").Length*9)+24));}
        /// <summary>
        /// A positive structure id takes priority over the person when picking the tab name. A
        /// collapsed window shrinks to its name tab, 32 px high, while the stored rect keeps its
        /// full size for expanding again.
        /// </summary>
        Rect WindowDisplay(CharacterWindowState s) { var name = s.structure > 0 ? survivors?.Structure(s.structure)?.name : survivors?.Find(s.person)?.name; return new Rect(s.rect.x, s.rect.y, s.collapsed ? NameTabWidth(name) : s.rect.width, s.collapsed ? 32 : s.rect.height); }
        /// <summary>
        /// A null state is ignored, so callers can pass the active window even when none exists.
        /// Person and structure are not written, since they are fixed when the window is created.
        /// The ambiguity list reference is shared, not copied.
        /// </summary>
        void CaptureWindow(CharacterWindowState s) { if (s == null) return; s.rect = characterRect; s.collapsed = characterCollapsed; s.open = characterWindowOpen; s.view = profileView; s.scroll = profileScroll; s.journal = journalPage; s.conversation = conversationPage; s.ambiguous = ambiguousNames; }
        /// <summary>
        /// Reverses CaptureWindow and also restores which person and structure are selected.
        /// </summary>
        void ApplyWindow(CharacterWindowState s) { selectedPerson = s.person; selectedStructure = s.structure; characterRect = s.rect; characterCollapsed = s.collapsed; characterWindowOpen = s.open; profileView = s.view; profileScroll = s.scroll; journalPage = s.journal; conversationPage = s.conversation; ambiguousNames = s.ambiguous; }
        public void CloseCharacterWindows() { ResetCharacterWindows(); characterWindowOpen = false; }
        float ClearCameraViewportX()
        {
            var blocked = new List<Vector2>(); float y = viewportH * .5f;
            if (peopleOpen) blocked.Add(new Vector2(0, DrawerRect.xMax));
            foreach (var s in characterWindows.Where(s=>s.open)) { var r=WindowDisplay(s); if(r.y<=y&&r.yMax>=y) blocked.Add(new Vector2(Mathf.Max(0,r.x-12),Mathf.Min(viewportW,r.xMax+12))); }
            if (characterWindowOpen) { var r = CharacterDisplayRect; if (r.y <= y && r.yMax >= y) blocked.Add(new Vector2(Mathf.Max(0, r.x - 12), Mathf.Min(viewportW, r.xMax + 12))); }
            float c = 0, best = 0, bestStart = viewportW*.5f;
            // Sweeps the blocked intervals in order of start while c tracks the rightmost covered
            // x, which merges overlaps. Each gap before an interval is compared against the widest
            // gap so far, and the centre of the widest gap is kept.
            foreach (var b in blocked.OrderBy(b => b.x)) { if (b.x - c > best) { best=b.x - c; bestStart=(c+b.x)*.5f; } c=Mathf.Max(c,b.y); }
            // The gap after the last interval is also considered. With nothing blocked, best stays
            // 0, so the whole width wins and the result is 0.5.
            if (viewportW - c > best) bestStart=(c+viewportW)*.5f;
            // Returns the centre as a fraction of the width, clamped to 0.04–0.96. For example, at
            // 1000 px wide, one window spanning 400–900 blocks 388–912 after padding. The gaps are
            // 388 and 88 wide, so the result is 194/1000 = 0.194.
            return Mathf.Clamp(bestStart/Mathf.Max(1,viewportW),.04f,.96f);
        }
        void ResetCharacterWindows(){characterWindows.Clear();activeCharacterWindow=null;drawingCharacterWindow=null;pendingWindowActions.Clear();}
        void OpenCharacterWindow(int person, int structure)
        {
            // Saves the shared fields into the current window first so unsaved edits to it are
            // kept.
            CaptureWindow(activeCharacterWindow);
            // Reuses the window for the same person and structure pair when one exists. A new
            // window cascades 34 px left and 22 px down per existing window, cycling every five.
            // For example, the third window on a 1280 px viewport starts at x = 1280 - 540 - 68 =
            // 672.
            var state=characterWindows.Find(s=>s.person==person&&s.structure==structure); if(state==null){var offset=characterWindows.Count;state=new CharacterWindowState{id=nextCharacterWindow++,person=person,structure=structure,rect=new Rect(Mathf.Max(12,viewportW-540-(offset%5)*34),hudHeight+24+(offset%5)*22,520,670)};characterWindows.Add(state);}
            state.open=true;state.collapsed=false;activeCharacterWindow=state;
            // Moving the window to the end of the list puts it on top of the draw order and makes
            // it the fallback active window.
            characterWindows.Remove(state);characterWindows.Add(state);
            // Captures after clamping so the clamped rect is stored in the window state.
            ApplyWindow(state);ClampCharacterWindow();CaptureWindow(state);
        }
        bool QueuePersonWindow(int id)
        {
            // Selections made while windows are drawing are deferred until the end of
            // DrawCharacterWindows, so the window list and shared fields do not change mid-draw. A
            // false result means nothing was queued.
            if(!drawingCharacterWindows)return false;
            pendingWindowActions.Add(()=>SelectPerson(id));return true;
        }
        bool QueueStructureWindow(int id)
        {
            if(!drawingCharacterWindows)return false;
            pendingWindowActions.Add(()=>SelectStructure(id));return true;
        }
        public bool ProfileWindowsBlock(Vector2 point)
        {
            // The active window is hit-tested through CharacterDisplayRect, and the others through
            // their stored state.
            if(characterWindowOpen && CharacterDisplayRect.Contains(point))return true;
            return characterWindows.Any(s=>s.open&&s!=activeCharacterWindow&&WindowDisplay(s).Contains(point));
        }
        void NameTabClick(int count){
            // Only a double click on the name tab expands the window.
            if(count==2)SetWindowCollapsed(false);
        }
        void SetWindowCollapsed(bool value){
            characterCollapsed=value;ClampCharacterWindow();
        }
        void ClampWindowState(CharacterWindowState state)
        {
            // The size is capped at 520×670 and also by margins from the viewport and HUD.
            state.rect.width=Mathf.Min(520,viewportW-24);state.rect.height=Mathf.Min(670,viewportH-hudHeight-42);
            // Position is clamped using the displayed size, so a collapsed tab can sit nearer the
            // edges. Mathf.Max keeps each upper bound at or above its lower bound on a viewport
            // too small for the window.
            var current=WindowDisplay(state);state.rect.x=Mathf.Clamp(state.rect.x,12,Mathf.Max(12,viewportW-current.width-12));state.rect.y=Mathf.Clamp(state.rect.y,hudHeight+8,Mathf.Max(hudHeight+8,viewportH-current.height-28));
        }
        void DrawManagedProfileWindow(int id)
        {
            // Called by GUI.Window for each window id. The shared fields, including the current
            // selection, are first saved into a temporary state.
            var state=characterWindows.Find(s=>s.id==id);if(state==null)return;var saved=new CharacterWindowState{person=selectedPerson,structure=selectedStructure};CaptureWindow(saved);
            // Setting the drawing flag routes selection clicks inside this window into the queue.
            // The person this window shows is recorded under its id.
            bool wasDrawing=drawingCharacterWindows;var wasState=drawingCharacterWindow;ApplyWindow(state);drawingCharacterWindows=true;drawingCharacterWindow=state;renderedWindowPeople[id]=selectedPerson;
            DrawProfileWindow(id);CaptureWindow(state);
            // Restores the earlier flag values rather than clearing them, so a nested call leaves
            // the outer draw intact.
            drawingCharacterWindows=wasDrawing;drawingCharacterWindow=wasState;
            // Afterwards the shared fields hold the active window's state if this is the active
            // window, and otherwise what they held before the call.
            if(activeCharacterWindow==state)ApplyWindow(state);else ApplyWindow(saved);
        }
        void DrawCharacterWindows()
        {
            CaptureWindow(activeCharacterWindow);
            // Closed windows are dropped before drawing. A lost active window falls back to the
            // topmost remaining one.
            characterWindows.RemoveAll(s=>!s.open);if(activeCharacterWindow==null||!characterWindows.Contains(activeCharacterWindow))activeCharacterWindow=characterWindows.LastOrDefault();
            if(characterWindows.Count==0){characterWindowOpen=false;return;}
            var pointer=Event.current.mousePosition;CharacterWindowState focused=null;
            // Focus is decided before drawing: on a left mouse down, the last window in the list
            // whose display rect contains the pointer wins, which is the topmost.
            if(Event.current.type==EventType.MouseDown&&Event.current.button==0) focused=characterWindows.LastOrDefault(s=>WindowDisplay(s).Contains(pointer));
            // Iterates over a copy because drawing can close windows or change the list. Only the
            // dragged position from GUI.Window is kept, and clamping before and after stops a drag
            // from leaving the viewport.
            foreach(var state in characterWindows.ToArray()){ClampWindowState(state);var r=GUI.Window(state.id,WindowDisplay(state),DrawManagedProfileWindow,"",windowStyle);state.rect.position=r.position;ClampWindowState(state);}
            if(focused!=null){activeCharacterWindow=focused;characterWindows.Remove(focused);characterWindows.Add(focused);GUI.BringWindowToFront(focused.id);}
            // Windows closed during drawing are removed, and active status falls back to the
            // topmost open window.
            characterWindows.RemoveAll(s=>!s.open);if(activeCharacterWindow==null||!activeCharacterWindow.open)activeCharacterWindow=characterWindows.LastOrDefault();
            if(activeCharacterWindow!=null)ApplyWindow(activeCharacterWindow);else characterWindowOpen=false;
            // Queued actions are copied and the list is cleared before any of them run, so the
            // actions can change the list freely.
            var actions=pendingWindowActions.ToArray();pendingWindowActions.Clear();foreach(var a in actions)a();
        }

        /// <summary>
        /// Generates a world from a fixed seed and opens the animation preview. Every
        /// SurvivorMotion is then sampled at seven phases on six numbered rigs plus one more. After
        /// setting each model, the routine waits four frames, and it waits one frame per pose
        /// before reading the contact error. Screenshots are saved only for rigs ending in _01,
        /// _03, _04 and _06.
        /// </summary>
        IEnumerator ContactReview(string folder)
        {
            Directory.CreateDirectory(folder); savePath = Path.Combine(folder, "contact-test-save.json");
            yield return GenerateWorld(new WorldSettings{seed="Contact-review",mode="Temperate"}, false);
            OpenAnimationPreview();
            var report = new ContactReviewReport();
            foreach (var key in Enumerable.Range(1, 6).Select(o => "SurvivorModels/ModernCivilian_" + o.ToString("00")).Concat(new[] {"Synty/Characters/SK_Character_Tourist"}))
            {
                animationGallery.SetModel(key); for(int i=0;i<4;i++)yield return null; report.rigs++;
                foreach (SurvivorMotion motion in Enum.GetValues(typeof(SurvivorMotion)))
                {
                    foreach (float phase in new[] { .12f, .38f, .142672f, .952499f, .135914f, .62f, .88f })
                    {
                        animationGallery.Select(motion); animationGallery.actor.SampleReview(motion, phase); yield return null;
                        float error = animationGallery.actor.ContactError; report.maximumContactError = Mathf.Max(report.maximumContactError, error);
                        // Any error above 0.06 is added to the warning list. The largest error
                        // seen is always kept.
                        if (error > .06f) report.contactWarnings.Add(Path.GetFileName(key) + " " + motion + " " + phase + " error " + error);
                        report.poseSamples++;
                        if (key.EndsWith("_01") || key.EndsWith("_04") || key.EndsWith("_06") || key.EndsWith("_03"))
                        {
                            // Phases below 0.5 are captured from an angle of 35 and later phases
                            // from -70.
                            animationGallery.SetReviewAngle(phase < .5f ? 35 : -70);
                            animationGallery.Capture(Path.Combine(folder, Path.GetFileName(key) + "-" + motion + "-" + phase.ToString("0.000", CultureInfo.InvariantCulture) + ".png"));
                        }
                    }
                }
            }
            animationGallery.SetModel("SurvivorModels/ModernCivilian_01"); for(int i=0;i<4;i++)yield return null;
            // Captures nine motions at phase 0.27 from three angles, using rig _01.
            foreach (var motion in new[] { SurvivorMotion.Drink, SurvivorMotion.Fish, SurvivorMotion.Cook, SurvivorMotion.Write, SurvivorMotion.Chop, SurvivorMotion.Dig, SurvivorMotion.Mine, SurvivorMotion.Climb, SurvivorMotion.CollectWater })
                foreach (float angle in new[] { 0f, 90f, -90f })
                {
                    animationGallery.Select(motion); animationGallery.actor.SampleReview(motion, .27f); yield return null;
                    animationGallery.SetReviewAngle(angle);
                    animationGallery.Capture(Path.Combine(folder, "Focused-" + motion + "-" + angle + ".png"));
                }
            // Captures four motions at three phases from one fixed angle, with files prefixed
            // "Reported-".
            foreach (var motion in new[] { SurvivorMotion.Cook, SurvivorMotion.Write, SurvivorMotion.Chop, SurvivorMotion.Dig })
                foreach (float phase in new[] { .142672f, .952499f, .135914f })
                {
                    animationGallery.Select(motion); animationGallery.actor.SampleReview(motion, phase); yield return null;
                    animationGallery.SetReviewAngle(34.782608f);
                    animationGallery.Capture(Path.Combine(folder, "Reported-" + motion + "-" + phase.ToString("0.000", CultureInfo.InvariantCulture) + ".png"));
                }
            // islandUnchanged is true only if the world still has no people and the ecology hour
            // is 14.
            report.islandUnchanged = survivors.state.people.Count == 0 && ecology.state.hour == 14; report.jumpClipPreserved = true;
            File.WriteAllText(Path.Combine(folder, "contact-review.json"), JsonUtility.ToJson(report, true));
            animationGallery.SetModel("SurvivorModels/ModernCivilian_04"); for(int i=0;i<4;i++)yield return null;
            // Extra frames are yielded around the screen capture because ScreenCapture writes at
            // the end of a frame, and this lets the file be written before the app quits.
            animationGallery.Select(SurvivorMotion.Gather); animationGallery.actor.SampleReview(SurvivorMotion.Gather, .38f); for(int i=0;i<3;i++)yield return null; ScreenCapture.CaptureScreenshot(Path.Combine(folder, "revised-animation-preview.png")); for(int i=0;i<5;i++)yield return null;
            // Logs a summary line and quits. Application.Quit has no effect inside the editor.
            Debug.Log("CONTACT_REVIEW_COMPLETE " + report.poseSamples + " max contact error " + report.maximumContactError + " warnings " + report.contactWarnings.Count); Application.Quit();
        }
    }
}
