/*
 * Self-checks for the survivor roster and the HUD that throw on the first failed condition and log
 * a marker string when all pass. Roster builds a small world with three island survivors (Maya and
 * Robin linked as parent and child in group 1, Luis alone in group 2), one off-island person and
 * one alliance, then checks groupings, search and row text against that data. Live drives an
 * existing ExplorerApp through drawer hover, window dragging and collapsing, input capture and
 * time speed, then leaves it in a fixed final state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TelneMex
{
 public static class HudChecks
 {
 /// <summary>
 /// Throws instead of logging, so one failed check ends the rest of the run.
 /// </summary>
 static void Check(bool value,string text)
 {
 if(!value)throw new Exception("HUD check: "+text);
 }

 public static void Roster()
 {
 var world=new LivingWorld(new WorldGenerator(new WorldSettings{seed="Roster-check",mode="Tropical"}),null);
 var engine=new SurvivorEngine(world,null);
 var parent=ProfileCatalog.Generate(1,0,3,false);var child=ProfileCatalog.Generate(2,0,4,false);var stranger=ProfileCatalog.Generate(3,0,5,false);
 parent.name="Maya";child.name="Robin";stranger.name="Luis";parent.age=10;child.age=40;stranger.age=70;
 parent.group=child.group=1;stranger.group=2;parent.gender="Girl";parent.activity="Asking for help";
 parent.relationships.Add(new Bond{other=child.id,family="Parent"});child.relationships.Add(new Bond{other=parent.id,family="Child"});
 engine.state.people.AddRange(new[]{parent,child,stranger});
 // Id 4 is off-island, yet every grouping must total three people, so groupings have to leave
 // off-island people out.
 engine.state.offIslandPeople.Add(new Person{id=4,name="Parent at home",offIslandStatus="Last known at home"});
 engine.state.alliances=new List<AllianceRecord>{new AllianceRecord{id=1,name="Harbor group",members=new List<int>{2,3}}};

 // Runs once for each index of SurvivorRoster.Modes.
 foreach(int mode in Enumerable.Range(0,SurvivorRoster.Modes.Length)){
 var groups=SurvivorRoster.Groups(engine,mode,"",null,null);
 Check(groups.Sum(g=>g.people.Count)==3 && groups.SelectMany(g=>g.people).Select(p=>p.id).Distinct().Count()==3,
 "each grouping lists every island survivor exactly once");
 }
 // Only the Bond pair (ids 1 and 2) can form a group of two here, since Luis sits in another
 // group.
 Check(SurvivorRoster.Groups(engine,1,"",null,null).Any(g=>g.people.Count==2),"family grouping joins actual family links");
 // Members 2 and 3 are in different groups, so a two-person "Harbor group" can only come from the
 // alliance record.
 Check(SurvivorRoster.Groups(engine,5,"",null,null).Any(g=>g.name=="Harbor group" && g.people.Count==2),"alliances come from actual records");
 Check(SurvivorRoster.Groups(engine,0,"Maya",null,null).Single().people.Single().id==1,"search narrows the roster");
 string row=SurvivorRoster.Row(parent,false);
 Check(row.Contains("Maya")&&row.Contains("Girl")&&row.Contains("10")&&row.Contains("Asking for help"),"row includes name, gender, age and activity");
 Debug.Log("HUD_ROSTER_CHECK_OK");
 }

 public static void Live(ExplorerApp app)
 {
 app.CloseCharacterWindows();app.arrivalOpen=false;app.paused=false;app.incidentOpen=false;app.worldMenuOpen=false;app.peopleOpen=false;app.rosterPinned=false;
 // The rising last argument (10, 11, 12) is passed with each pointer position: x=4 opens the
 // drawer, x=170 keeps it open, x=700 closes it.
 app.UpdateRosterHover(new Vector2(4,200),10);Check(app.peopleOpen,"left edge opens roster");
 app.UpdateRosterHover(new Vector2(170,400),11);Check(app.peopleOpen,"drawer stays open over list");
 app.UpdateRosterHover(new Vector2(700,400),12);Check(!app.peopleOpen,"drawer retracts after pointer leaves");
 app.rosterPinned=true;app.peopleOpen=true;app.UpdateRosterHover(new Vector2(700,400),20);Check(app.peopleOpen,"pin keeps list open");app.rosterPinned=false;app.peopleOpen=false;

 // A target y of -1000 checks that the window is clamped below the top bar.
 app.characterWindowOpen=true;app.characterCollapsed=false;app.MoveCharacterWindow(new Vector2(900,-1000));Check(app.characterRect.y>=app.hudHeight,"drag stays below top bar");
 Check(app.HudBlocksPoint(app.CharacterDisplayRect.center),"profile captures input");
 app.characterCollapsed=true;Check(app.CharacterDisplayRect.height==32,"collapse leaves compact header");
 Check(!app.HudBlocksPoint(new Vector2(app.characterRect.x+30,app.characterRect.y+100)),"collapsed body releases camera input");
 app.characterWindowOpen=false;Check(!app.HudBlocksPoint(new Vector2(app.characterRect.x+30,app.characterRect.y+100)),"closed window releases camera input");
 // Speed is ten simulated seconds per multiplier step: 3x gives 30 seconds, or 30/3600 hours per
 // real second.
 app.SetTimeMultiplier(3);Check(Mathf.Abs(app.ecologicalHoursPerSecond*3600f-30)<.001f&&app.ecologyRunning,"3x uses correct simulated seconds");
 app.ToggleIslandTime();Check(!app.ecologyRunning,"Space action pauses time");app.ToggleIslandTime();Check(app.ecologyRunning&&Mathf.Abs(app.ecologicalHoursPerSecond*3600f-30)<.001f,"Space action resumes previous speed");
 app.SetTimeMultiplier(1);Check(Mathf.Abs(app.ecologicalHoursPerSecond-1f/360f)<.000001f,"1x is ten simulated seconds per real second");
 app.SetTimeMultiplier(36);app.ecologyRunning=false;app.characterWindowOpen=true;app.characterCollapsed=false;app.MoveCharacterWindow(new Vector2(1060,100));Debug.Log("HUD_INTERACTION_CHECK_OK");
 }
 }
}
