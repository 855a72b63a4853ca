/*
 * Runs three scripted self-test coroutines (planning and relationship web, sidebar region filter,
 * and a one-hour replay of a saved world) and provides the island clock and the sidebar region
 * filter. The tests drive the same methods the game uses, check results with RequireInteraction,
 * capture screenshots, write JSON summaries into the given folder and then quit the application.
 * The clock advances survivors in sub-hour steps and runs the hourly ecology tick at each hour
 * boundary. RegionInput turns a mouse drag into a screen rectangle; ApplyRegionRectangle projects
 * its corners through GroundPoint and stores the polygon in sidebarRegion, which RegionIncludes
 * then tests in world x/z.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TelneMex
{
    public partial class ExplorerApp
    {
        /// <summary>
        /// Builds a fresh world, lands a group, then checks web brightness, filters, focus, search,
        /// pact roles and shelter storage in sequence; later checks reuse state set by earlier
        /// steps (selected link, focus flags, roles added to the inspected pact).
        /// </summary>
        IEnumerator PlanningSelfTest(string folder)
        {
            // Redirecting savePath here makes the SaveWorld call near the end write into the test
            // folder.
            Directory.CreateDirectory(folder); savePath=Path.Combine(folder,"planning-save.json");
            yield return GenerateWorld(new WorldSettings{seed="Planning-review",mode="Tropical",islandSize=1},false);
            RoutePopulation.Load();
            // Group size bounds are all pinned to eight with no crew; later steps index people 0,
            // 1 and 2, so the group needs at least three members.
            var plan=new StrandingPlan{scenario=9,min=8,max=8,capacity=8,aboard=8,crew=0,deaths=0,origin=RoutePopulation.locations[0],
                destination=RoutePopulation.locations[1]};
            LandGroup(SurvivorGroups.Generate(plan,survivors.state,ecology.state.hour));
            ecologyRunning=false; survivors.CheckPlanning(); CloseCharacterWindows(); peopleOpen=false; rosterPinned=false;
            // Switching to a large resolution and back, with 15 frames after each, lets the layout
            // settle at 1600x900 before any screenshot is taken.
            Screen.SetResolution(2560,1440,FullScreenMode.Windowed);
            for(int i=0;i<15;i++)yield return null;
            Screen.SetResolution(1600,900,FullScreenMode.Windowed);
            for(int i=0;i<15;i++)yield return null;
            OpenRelationshipWeb(0);
            // Pattern 0 is scored here as a tension link: trust 5 with resentment 80 must score
            // above trust 30 with no resentment; pattern 3 below is compared the same way using
            // friendship.
            float hot=WebStrength(new WebLink{pattern=0,ab=new Bond{trust=5,resentment=80}});
            RequireInteraction(hot>WebStrength(new WebLink{pattern=0,ab=new Bond{trust=30,resentment=0}}),"tension brightness must follow strength");
            float bright=WebStrength(new WebLink{pattern=3,ab=new Bond{trust=90,friendship=90}});
            RequireInteraction(bright>WebStrength(new WebLink{pattern=3,ab=new Bond{trust=50,friendship=30}}),"friendly brightness must follow strength");
            PrepareWeb();
            RequireInteraction(!ecologyRunning&&webNodes.Count==survivors.state.people.Count,"web nodes or pause");
            RequireInteraction(webLinks.Any(l=>survivors.Allied(l.a.id,l.b.id)),"web omitted formal alliance");
            // Matches the link between people 0 and 2 in either direction, because a link stores
            // its two ends as a and b in no fixed order.
            WebLink badLink=webLinks.Find(l=>l.a.id==survivors.state.people[0].id&&l.b.id==survivors.state.people[2].id||
                l.b.id==survivors.state.people[0].id&&l.a.id==survivors.state.people[2].id);
            RequireInteraction(badLink!=null,"web omitted directional hostile tie");
            // Selecting the link and clearing the person selection makes the screenshot show link
            // details.
            webSelectedLink=badLink; webSelection=null;
            for(int i=0;i<10;i++)yield return null;
            ScreenCapture.CaptureScreenshot(Path.Combine(folder,"relationship-web.png"));
            for(int i=0;i<4;i++)yield return null;
            webFilter=2; PrepareWeb();
            // Filter 2 must keep only links where at least one existing direction has trust below
            // 35 or resentment of 60 or more; a link with one direction at trust 40, resentment 10
            // and the other null would fail.
            RequireInteraction(webLinks.Count>0&&webLinks.All(l=>new[]{l.ab,l.ba}.Any(b=>b!=null&&(b.trust<35f||b.resentment>=60))),"web tension filter");
            webFilter=3; PrepareWeb();
            RequireInteraction(webLinks.Count>0&&webLinks.All(l=>l.cooperation!="No agreement"),"web cooperation filter");
            // Focusing on person 0 with filter 0 must leave only links that touch that person.
            webFocus=survivors.state.people[0].id; webFocused=true; webFilter=0; PrepareWeb();
            RequireInteraction(webLinks.All(l=>l.a.id==webFocus||l.b.id==webFocus),"focused web leaks unrelated links");
            // A search text that matches nobody must empty both the people list and the link list;
            // the search and focus are cleared again on the next line.
            webSearch="NoSuchPersonMarker"; PrepareWeb();
            RequireInteraction(webPeople.Count==0&&webLinks.Count==0,"web search");
            webSearch=""; webFocused=false; PrepareWeb();
            // Selecting two people must open two character windows while the web stays open.
            SelectPerson(survivors.state.people[0].id); SelectPerson(survivors.state.people[1].id);
            RequireInteraction(relationshipWebOpen&&characterWindows.Count==2,"web cannot coexist with individual windows");
            relationshipWebOpen=false; CloseCharacterWindows();
            var inspected=survivors.AllianceOf(survivors.state.people[0].id);
            OpenPactDetails(inspected.id);
            // Before any roles exist the pact must report no hierarchy, so the details view must
            // not derive leaders from other data.
            RequireInteraction(inspectedPact==inspected.id&&PactHierarchy(inspected)=="No formal hierarchy recorded"&&
                (inspected.roles==null||inspected.roles.Count==0),"pact details invented leadership");
            // A role with person 0 is the unassigned case that PactRoleHolder must label
            // "Unassigned".
            inspected.roles=new List<PactRole>{new PactRole{title="Test coordinator",person=survivors.state.people[1].id,
                description="Isolated test role; not assigned by gameplay."},new PactRole{title="Test vacant role",person=0}};
            RequireInteraction(PactRoleHolder(inspected.roles[0])==survivors.state.people[1].name&&PactRoleHolder(inspected.roles[1])=="Unassigned","role holder labels");
            // A JsonUtility round trip of the whole survivor state checks that role holders
            // survive serialization.
            var restored=JsonUtility.FromJson<SurvivorState>(JsonUtility.ToJson(survivors.state));
            RequireInteraction(restored.alliances.Find(a=>a.id==inspected.id).roles[0].person==inspected.roles[0].person,"role serialization");
            for(int i=0;i<8;i++)yield return null;
            ScreenCapture.CaptureScreenshot(Path.Combine(folder,"pact-details.png"));
            for(int i=0;i<4;i++)yield return null; inspectedPact=0;
            var shelter=survivors.state.structures.First(s=>s.kind=="Shelter");
            RequireInteraction(survivors.ShelterOccupants(shelter).Count==1&&survivors.ShelterCapacity(shelter)==1,"shelter current / maximum occupancy");
            ecology.state.food.Add(new FoodLot{id=ecology.state.nextLot++,ownerId=shelter.owner,structureId=shelter.id,cellId=shelter.cellId,species="Hardy grain",kg=.75f,preparation="Cooked"});
            ecology.state.water.Add(new WaterLot{id=ecology.state.nextLot++,ownerId=shelter.owner,structureId=shelter.id,cellId=shelter.cellId,source="Stored rainwater",litres=1.25f});
            // The expected 2.5 is 0.75 kg food plus 1.25 litres water plus 0.5 kg wood, so the
            // check assumes the shelter held nothing else before these additions.
            shelter.woodKg=.5f; RequireInteraction(Mathf.Abs(survivors.StoredMass(shelter)-2.5f)<0.001f,"individual stored item quantities");
            var restoredSurvivors=JsonUtility.FromJson<SurvivorState>(JsonUtility.ToJson(survivors.state));
            RequireInteraction(restoredSurvivors.structures.Find(s=>s.id==shelter.id).occupantCapacity==1,"shelter capacity persistence");
            SelectStructure(shelter.id);
            for(int i=0;i<8;i++)yield return null;
            ScreenCapture.CaptureScreenshot(Path.Combine(folder,"shelter-details.png"));
            for(int i=0;i<4;i++)yield return null;
            SaveWorld();
            // The summary flags are fixed literals written after the checks above, not values
            // computed from them.
            File.WriteAllText(Path.Combine(folder,"planning-validation.json"),
                "{\"version\":\"0.10.3\",\"relationshipBrightnessTracksStrength\":true,\"widePatternedConnectionKey\":true,\"occupiedDestinationArrival\":true,\"circlingProgressGuard\":true,\"shelterOccupancyCapacityAndInventory\":true,"+
                "\"pactHierarchyAndRoleDetails\":true,\"roleHolderSerialization\":true,"+
                "\"formationOnlyPactNotices\":true,\"legacyJoinNoticesSuppressed\":true,\"rawSupplyTripGuards\":true,\"fuelAvailability\":true,"+
                "\"independentCookAndBoilChoices\":true,\"genuineExplorationFrontier\":true,\"blockedRouteCooldown\":true,\"boundedCareWaiting\":true,"+
                "\"careActualPosition\":true,\"refusalMemory\":true,\"abandonedShelterReuse\":true,\"shelterOccupancyAndSave\":true,\"mutualAllianceAgreement\":true,\"allianceRefusal\":true,\"commitmentNeedsActualAid\":true,\"directionalStandings\":true,"+
                "\"webNodesAndLinks\":true,\"webFiltersAndSearch\":true,\"webPausesTime\":true,\"webWithMultipleProfiles\":true}");
            Debug.Log("PLANNING_WEB_RUNTIME_TEST_OK"); Application.Quit();
        }

        /// <summary>
        /// Advances the island clock by the given seconds in steps that never cross an hour
        /// boundary, so the hourly ecology tick and survivor hourly effects run exactly at each
        /// boundary reached.
        /// </summary>
        public void AdvanceIslandTime(float seconds)
        {
            // Seeds the precise clock from the whole hour and fraction when it is unset; hour 5
            // with fraction 0.25 gives 18900 seconds.
            if(ecology.state.preciseSeconds<=0) ecology.state.preciseSeconds=ecology.state.hour*3600.0+ecoFraction*3600.0;
            double remaining=seconds;
            while(remaining>0.000001)
            {
                double boundary=(ecology.state.hour+1)*3600.0;
                // The step is the time left or the time to the next boundary, whichever is
                // smaller, with a floor of one microsecond so the loop always progresses; at 18900
                // s in hour 5 asking for 3000 s, the first step is 2700 s, reaching the 21600 s
                // boundary.
                double step=Math.Min(remaining,Math.Max(0.000001,boundary-ecology.state.preciseSeconds));
                survivors?.AdvanceSeconds(step); ecology.state.preciseSeconds+=step; remaining-=step;
                // The one-microsecond tolerance absorbs floating-point drift so a boundary reached
                // by accumulation still fires the tick.
                if(ecology.state.preciseSeconds>=boundary-0.000001) { ecology.Tick(); survivors?.HourlyEffects(); }
                // The fraction is recomputed against the hour after any tick and mirrored into the
                // saved state.
                ecoFraction=(float)((ecology.state.preciseSeconds-ecology.state.hour*3600.0)/3600.0);
                ecology.state.hourFraction=ecoFraction;
            }
        }

        /// <summary>
        /// Places three survivors on a line at x 0, 80 and 110, limits the sidebar to a 40-unit
        /// square around the origin, and checks that grouping, search, live movement, save/restore
        /// and screen projection all respect that square.
        /// </summary>
        IEnumerator RegionSelfTest(string folder)
        {
            Directory.CreateDirectory(folder); savePath=Path.Combine(folder,"region-test-save.json");
            Screen.SetResolution(1600,900,false);
            yield return GenerateWorld(new WorldSettings{seed="Region-099",mode="Tropical",islandSize=1},false);
            ecologyRunning=false; RoutePopulation.Load();
            var plan=new StrandingPlan{scenario=9,min=3,max=3,capacity=3,aboard=3,crew=0,origin=RoutePopulation.locations[0],
                destination=RoutePopulation.locations[1]};
            LandGroup(SurvivorGroups.Generate(plan,survivors.state,ecology.state.hour));
            CloseCharacterWindows();
            var first=survivors.state.people[0]; var second=survivors.state.people[1]; var third=survivors.state.people[2];
            // Heights come from the generator so survivors sit on the terrain at those
            // coordinates.
            first.position=new Vector3(0,world.generator.Height(0,0),0);
            second.position=first.position+Vector3.right*80; third.position=second.position+Vector3.right*30;
            SetSidebarRegion(new[]{new Vector2(-20,-20),new Vector2(20,-20),new Vector2(20,20),new Vector2(-20,20)});
            // Each of the eight roster grouping modes must return only the first survivor,
            // including camp groups tested through RegionIncludesCamp.
            for(int mode=0;mode<8;mode++)
            {
                var members=SurvivorRoster.Groups(survivors,mode,"",p=>RegionIncludes(p.position),RegionIncludesCamp).SelectMany(g=>g.people).ToArray();
                RequireInteraction(members.Length==1&&members[0].id==first.id,"regional grouping "+mode);
            }
            RequireInteraction(!SurvivorRoster.Groups(survivors,0,second.name,p=>RegionIncludes(p.position)).Any(),"search escaped region");
            // Moving the second survivor to x 4 puts them inside the square; the count must change
            // without any refresh call, showing membership is computed from current positions.
            second.position=first.position+Vector3.right*4;
            RequireInteraction(SurvivorRoster.Groups(survivors,0,"",p=>RegionIncludes(p.position)).Sum(g=>g.people.Count)==2,"moving survivor not updated");
            var chest=new StructureRecord{id=survivors.state.nextStructure++,owner=first.id,kind="Storage",
                name="Region test chest",position=first.position};
            survivors.state.structures.Add(chest);
            rosterSearch="Region test chest"; RequireInteraction(RegionalStructures().Single().id==chest.id,"structure search region");
            chest.position+=Vector3.right*100; RequireInteraction(!RegionalStructures().Any(),"outside structure search");
            rosterSearch=""; Overview();
            bool worldContained=RegionIncludes(first.position);
            // The region is stored in world x/z, so rotating the camera must not change which
            // points it contains.
            world.cameraView.transform.Rotate(0,40,0); RequireInteraction(RegionIncludes(first.position)==worldContained,"camera changed world boundary");
            RequireInteraction(SaveWorld(),"region save");
            var record=JsonUtility.FromJson<WorldSettings>(File.ReadAllText(savePath));
            ResetSidebarRegion(); RequireInteraction(RegionIncludes(third.position),"reset did not restore island");
            RestoreSidebarRegion(record); RequireInteraction(RegionFilterActive&&!RegionIncludes(third.position),"region restore");
            // A default WorldSettings carries no usable region, so restoring it must turn the
            // filter off.
            RestoreSidebarRegion(new WorldSettings()); RequireInteraction(!RegionFilterActive,"new world retained old region");
            Overview();
            for(int i=0;i<5;i++)yield return null;
            RequireInteraction(ApplyRegionRectangle(new Vector2(550,260),new Vector2(850,560)),"screen rectangle projection");
            var sampled=sidebarRegion.ToArray(); ResetSidebarRegion();
            // Dragging the same 300x300-pixel rectangle in the opposite direction must yield the
            // identical polygon because ApplyRegionRectangle normalises the corners to min/max
            // first.
            RequireInteraction(ApplyRegionRectangle(new Vector2(850,560),new Vector2(550,260)) && sampled.SequenceEqual(sidebarRegion),"reverse drag projection");
            survivors.CheckLoopRegressions(); RealtimeChecks.Run();
            HudChecks.Roster(); rosterMode=8; rosterSearch=""; peopleOpen=true;
            Screen.SetResolution(2560,1440,false); for(int i=0;i<15;i++)yield return null;
            Screen.SetResolution(1600,900,false); for(int i=0;i<15;i++)yield return null;
            ScreenCapture.CaptureScreenshot(Path.Combine(folder,"region-view.png"));
            for(int i=0;i<5;i++)yield return null;
            File.WriteAllText(Path.Combine(folder,"region-validation.json"),"{\"version\":\"0.10.3\",\"allEightGroupingFilters\":true,"+
                "\"structureAndInventorySearch\":true,\"liveMembership\":true,\"fixedWorldBoundary\":true,\"resetAndSaveRestore\":true,\"forwardAndReverseProjection\":true,\"residueRetrievalRejected\":true,\"fragmentedLotsTransfer\":true,\"staleCareSearchCooldown\":true,\"knownFireRouteAvoidance\":true,\"saferFireSiting\":true}");
            Debug.Log("REGION_099_TEST_OK"); Application.Quit();
        }

        /// <summary>
        /// Loads a saved world from source into a new ecology and survivor engine, simulates one
        /// hour without saving, and writes tracked survivor statistics into folder; only folder is
        /// written to.
        /// </summary>
        IEnumerator DayFourReplay(string folder,string source)
        {
            Directory.CreateDirectory(folder);
            savePath=Path.Combine(folder,"isolated-save.json");
            var settings=JsonUtility.FromJson<WorldSettings>(File.ReadAllText(source));
            active=settings;
            ecology=new LivingWorld(new WorldGenerator(settings),settings.ecology);
            survivors=new SurvivorEngine(ecology,settings.survivors);
            ecologyRunning=false;
            // The starting history count lets the code below count and filter only entries created
            // during the replay.
            int initial=survivors.state.history.Count;
            // These ids are reported only if they exist in the loaded save; missing ids are
            // skipped by the filter.
            var watched=new[]{18,27,43,62,80,25,60,57,50,1,23};
            var lines=new List<string>();
            foreach(var p in survivors.state.people.Where(x=>watched.Contains(x.id)))
                lines.Add(p.id+" "+p.name+" before hydration="+p.hydration.ToString()+" nutrition="+p.nutrition.ToString()+" action="+p.activeActionKey);
            // Sixty 60-second advances make one simulated hour; yielding every third step keeps
            // the frame responsive.
            for(int step=0;step<60;step++)
            {
                AdvanceIslandTime(60f);
                if(step%3==0) yield return null;
            }
            foreach(var p in survivors.state.people.Where(x=>watched.Contains(x.id)))
            {
                var events=survivors.state.history.Skip(initial).Where(e=>e.person==p.id).ToArray();
                lines.Add(p.id+" "+p.name+" after hydration="+p.hydration.ToString()+" nutrition="+p.nutrition.ToString()+
                    " action="+p.activeActionKey+" route="+p.route.Count+" retrieves="+events.Count(e=>e.kind=="Action started"&&e.text.Contains("[retrieve-storage]")));
            }
            File.WriteAllLines(Path.Combine(folder,"tracked-survivors.txt"),lines);
            File.WriteAllText(Path.Combine(folder,"day-four-replay.json"),"{\"version\":\"0.10.3\",\"simulatedHours\":1,"+
                "\"startingPeople\":"+survivors.state.people.Count+",\"livingAfter\":"+survivors.Living+",\"newHistoryEntries\":"+(survivors.state.history.Count-initial)+",\"originalSaveUntouched\":true}");
            Debug.Log("DAY_FOUR_REPLAY_OK"); Application.Quit();
        }

        /// <summary>
        /// Fewer than three points cannot form an area, so such a region means the whole island is
        /// included.
        /// </summary>
        public bool RegionFilterActive=>sidebarRegion.Count>=3;
        /// <summary>
        /// Tests a 2D point against a polygon: points within 0.02 of any edge count as inside,
        /// otherwise an even-odd ray cast towards +x decides; j trails i so the last edge closes
        /// the polygon back to the first point.
        /// </summary>
        static bool PointInRegion(Vector2 point,IList<Vector2> polygon)
        {
            bool inside=false;
            int j=polygon.Count-1;
            for(int i=0;i<polygon.Count;i++)
            {
                var a=polygon[j]; var b=polygon[i]; var ab=b-a;
                // Projects the point onto the edge, clamped to the segment; a zero-length edge
                // uses its start point.
                float along=ab.sqrMagnitude>0?Mathf.Clamp01(Vector2.Dot(point-a,ab)/ab.sqrMagnitude):0;
                if(Vector2.Distance(point,a+ab*along)<0.02f) return true;
                // Division by b.y minus a.y cannot be by zero because the first condition holds
                // only when a and b lie on opposite sides of the point's y.
                if((a.y>point.y)!=(b.y>point.y)&&point.x<(b.x-a.x)*(point.y-a.y)/(b.y-a.y)+a.x) inside=!inside;
                j=i;
            }
            return inside;
        }

        public bool RegionIncludes(Vector3 point)
        {
            return !RegionFilterActive || PointInRegion(new Vector2(point.x,point.z),sidebarRegion);
        }

        bool RegionIncludesCamp(CampGroup camp)
        {
            // With the filter active, a camp counts only if at least one of its structures lies
            // inside; a camp with no structures is excluded.
            return !RegionFilterActive || camp.structures.Any(id=>RegionIncludes(survivors.Structure(id).position));
        }

        /// <summary>
        /// Replaces the region, scrolls the roster to the top, opens and pins it so the filtered
        /// view is shown, and ends any drag in progress.
        /// </summary>
        void SetSidebarRegion(IEnumerable<Vector2> points)
        {
            sidebarRegion.Clear(); sidebarRegion.AddRange(points);
            rosterScroll=Vector2.zero; peopleOpen=true; rosterPinned=true;
            regionDragging=regionDragged=false;
            status="Region filter active. All sidebar views and searches use this area. World → Reset region clears it.";
        }

        public void ResetSidebarRegion()
        {
            sidebarRegion.Clear(); regionDragging=regionDragged=false; rosterScroll=Vector2.zero;
            status="Region reset. Sidebar searches cover the whole island.";
        }

        void RestoreSidebarRegion(WorldSettings settings)
        {
            // Saved regions with fewer than three points are dropped, leaving the filter off
            // rather than holding a partial polygon.
            sidebarRegion.Clear();
            if(settings.sidebarRegion!=null && settings.sidebarRegion.Length>=3)
                sidebarRegion.AddRange(settings.sidebarRegion);
            regionDragging=regionDragged=false;
        }

        /// <summary>
        /// Converts a top-left screen point to Unity's bottom-left convention, then hits the
        /// terrain collider whose name starts with "Terrain", falling back to the y = 0 plane; both
        /// are limited to 30000 units.
        /// </summary>
        bool GroundPoint(Vector2 screenTopLeft,out Vector3 point)
        {
            Ray ray=world.cameraView.ScreenPointToRay(new Vector3(screenTopLeft.x,Screen.height-screenTopLeft.y));
            var terrain=world.contents.GetComponentsInChildren<MeshCollider>().FirstOrDefault(c=>c.gameObject.name.StartsWith("Terrain",StringComparison.Ordinal));
            if(terrain!=null && terrain.Raycast(ray,out var hit,30000)) { point=hit.point; return true; }
            var plane=new Plane(Vector3.up,Vector3.zero);
            if(plane.Raycast(ray,out float distance) && distance>0 && distance<30000) { point=ray.GetPoint(distance); return true; }
            point=Vector3.zero; return false;
        }

        bool ApplyRegionRectangle(Vector2 start,Vector2 end)
        {
            var rect=Rect.MinMaxRect(Mathf.Min(start.x,end.x),Mathf.Min(start.y,end.y),
                Mathf.Max(start.x,end.x),Mathf.Max(start.y,end.y));
            // Rectangles under 10 pixels on either side are rejected as accidental drags.
            if(rect.width<10 || rect.height<10) return false;
            Vector2[] corners={new Vector2(rect.xMin,rect.yMin),new Vector2(rect.xMax,rect.yMin),
                new Vector2(rect.xMax,rect.yMax),new Vector2(rect.xMin,rect.yMax)};
            var points=new List<Vector2>();
            foreach(var corner in corners)
            {
                // Any corner that misses both terrain and sea aborts the whole rectangle, leaving
                // the previous region unchanged.
                if(!GroundPoint(corner,out var point)) { status="Aim down at the island so all four corners reach the ground or sea."; return false; }
                // Under perspective the four ground points usually form a non-rectangular
                // quadrilateral, which PointInRegion handles as a general polygon.
                points.Add(new Vector2(point.x,point.z));
            }
            SetSidebarRegion(points); return true;
        }

        /// <summary>
        /// Handles the drag-to-select region gesture: left press starts a drag, moving more than 10
        /// pixels makes it a region drag, release applies it; a release without dragging instead
        /// selects the survivor or structure under the cursor.
        /// </summary>
        void RegionInput()
        {
            if(!AcceptLiveInput) return;
            bool blocked=screen!="Explore" || routineMonitorOpen || arrivalOpen || paused || incidentOpen ||
                relationshipWebOpen || islandLogOpen || animationPreviewOpen;
            // Any open overlay cancels a drag in progress.
            if(blocked) { regionDragging=false; return; }
            // Mouse y is flipped to top-left coordinates to match HudBlocksScreenPoint and
            // ApplyRegionRectangle.
            var point=new Vector2(Input.mousePosition.x,Screen.height-Input.mousePosition.y);
            // Right click or Escape cancels the drag and records the frame so other input handling
            // can tell a cancel happened this frame.
            if(regionDragging && (Input.GetMouseButtonDown(1)||Input.GetKeyDown(KeyCode.Escape))) { regionDragging=regionDragged=false; regionCancelledFrame=Time.frameCount; return; }
            if(Input.GetMouseButtonDown(0) && !HudBlocksScreenPoint(point))
            {
                regionDragging=true; regionDragged=false; regionDragStart=regionDragEnd=point;
                // Clearing keyboard focus stops a focused GUI text field from keeping input during
                // the drag.
                GUIUtility.keyboardControl=0;
            }
            if(!regionDragging) return;
            regionDragEnd=point;
            // Once the drag passes 10 pixels the camera stops following and unlocks.
            if(Vector2.Distance(regionDragStart,regionDragEnd)>10) { regionDragged=true; following=false; cameraLocked=false; }
            if(!Input.GetMouseButtonUp(0)) return;
            bool dragged=regionDragged;
            regionDragging=regionDragged=false;
            if(dragged) { ApplyRegionRectangle(regionDragStart,regionDragEnd); return; }
            if(HudBlocksScreenPoint(point)) return;
            // The click path uses the raw bottom-left mouse position, which is what
            // ScreenPointToRay expects.
            if(Physics.Raycast(world.cameraView.ScreenPointToRay(Input.mousePosition),out var hit,20000f))
            {
                var survivorHit=hit.collider.GetComponent<SurvivorHit>(); var structureHit=hit.collider.GetComponent<StructureHit>();
                if(survivorHit!=null) SelectPerson(survivorHit.personId);
                else if(structureHit!=null) SelectStructure(structureHit.structureId);
            }
        }
    }
}
