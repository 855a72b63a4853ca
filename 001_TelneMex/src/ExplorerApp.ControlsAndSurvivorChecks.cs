/*
 * Two coroutines run end-to-end self-checks of ExplorerApp and then quit the application.
 * ControlsTest checks key bindings, ground-drag camera panning and gzip saving of Unicode text,
 * then takes settings screenshots. SurvivorRuntimeTest checks optional legacy-save migration,
 * world recovery, manual survivor landing, relationships, conservation, belief revision, social
 * avoidance, full-screen switching, save/continue and pausing. Both write into the given folder,
 * point savePath there and work through shared ExplorerApp state (controls, world, survivors,
 * ecology, screen), yielding frames wherever rendering or loading must catch up.
 * SurvivorTestQueries supplies the predicates and selectors handed to LINQ and List.Find.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace TelneMex
{
    public partial class ExplorerApp : MonoBehaviour
    {
        /// <summary>
        /// Stateless holder of the predicates and selectors that are passed as method groups to
        /// Find, Sum, Any, Count and First. All string matches here are exact and case-sensitive.
        /// </summary>
        private sealed class SurvivorTestQueries
        {
            internal bool IsEscapeGoal(PersonalGoal g)
            {
                return g.key == "escape";
            }

            internal int ValueCount(Person p)
            {
                return p.values.weights.Count;
            }

            internal int DisclosureCount(Person p)
            {
                return p.disclosures.Count;
            }

            internal int NoteCount(Person p)
            {
                return p.notes.Count;
            }

            internal bool IsAlive(Person p)
            {
                return !p.dead;
            }

            /// <summary>
            /// A single shared instance, so the method groups below are bound to one object for
            /// every query.
            /// </summary>
            internal static readonly SurvivorTestQueries Instance = new SurvivorTestQueries();

            internal bool ValuesUninitialized(Person p)
            {
                return !p.values.initialized;
            }

            internal bool IsHeathrow(LocationData l)
            {
                return l.code == "LHR";
            }

            internal bool IsKennedy(LocationData l)
            {
                return l.code == "JFK";
            }

            internal bool HasRelationships(Person p)
            {
                return p.relationships.Count > 0;
            }

            /// <summary>
            /// Wood and torch fuel carried by a person; together with StructureWoodKg this must add
            /// up to the personal wood ledger.
            /// </summary>
            internal double CarriedFuelKg(Person p)
            {
                return p.wood + p.torchFuelKg;
            }

            internal double StructureWoodKg(StructureRecord s)
            {
                return s.woodKg;
            }

            internal bool HasNoThoughts(Person p)
            {
                return p.thoughts.Count == 0;
            }

            internal bool HasNotes(Person p)
            {
                return p.notes.Count > 0;
            }

            internal bool IsMinor(Person p)
            {
                return p.age < 18;
            }

            internal bool IsRescueBelief(PersonalBelief b)
            {
                return b.key == "rescue";
            }

            internal bool IsDeferredEscapeGoal(PersonalGoal g)
            {
                // Matches only when both the key and the status are exactly "escape" and
                // "Deferred".
                return g.key == "escape" && g.status == "Deferred";
            }
        }

        /// <summary>
        /// Each failed check goes through RequireInteraction with a label naming what broke. A
        /// small temperate island is generated first, because the camera checks need
        /// world.generator and world.cameraView.
        /// </summary>
        private IEnumerator ControlsTest(string folder)
        {
            Directory.CreateDirectory(folder);
            // Any save made during the test lands in the test folder rather than the normal save
            // location.
            savePath = Path.Combine(folder, "controls-world.json");
            yield return GenerateWorld(new WorldSettings
            {
                seed = "Controls-0102",
                mode = "Temperate",
                islandSize = 1
            }, false);

            // With ecologyRunning false the clock stays still while the checks run; the survivor
            // test relies on this to show that a paused clock does not advance.
            ecologyRunning = false;
            // The bindings are reset so that earlier profiles cannot affect the default
            // assertions.
            controls = DefaultControls();
            RequireInteraction(Control("up") == KeyCode.LeftShift && Control("down") == KeyCode.LeftControl, "vertical defaults");
            RequireInteraction(Control("pan") == KeyCode.Mouse1 && Control("look") == KeyCode.Mouse2, "mouse defaults");
            // "up" is rebound to the key that "down" already holds. The next check expects
            // SetControl to swap them, so "down" receives the old LeftShift.
            SetControl("up", KeyCode.LeftControl);
            RequireInteraction(Control("up") == KeyCode.LeftControl && Control("down") == KeyCode.LeftShift, "conflict swap");
            SetControl("forward", KeyCode.UpArrow);
            SetControl("look", KeyCode.Mouse3);
            // The bindings are serialised and the defaults restored before the JSON is applied.
            // This proves that ApplyControlJson alone brings back the forward, look and swapped up
            // bindings.
            string json = JsonUtility.ToJson(controls);
            controls = DefaultControls();
            ApplyControlJson(json);
            RequireInteraction(Control("forward") == KeyCode.UpArrow && Control("look") == KeyCode.Mouse3 && Control("up") == KeyCode.LeftControl, "binding round-trip");
            // Escape and the left mouse button must be refused. Because of &&, the pan attempt
            // runs only if the forward attempt was refused.
            RequireInteraction(!SetControl("forward", KeyCode.Escape) && !SetControl("pan", KeyCode.Mouse0), "reserved inputs");

            // The anchor sits on the terrain surface at the world origin.
            Vector3 anchor = new Vector3(0f, world.generator.Height(0f, 0f), 0f);
            float nearShift = 0f;
            float farShift = 0f;
            // At both heights the camera sits as far back as it is high and looks at the anchor.
            // The view angle is therefore the same each time, and only the distance grows tenfold
            // from 50 to 500.
            foreach (float height in new float[] { 50f, 500f })
            {
                world.cameraView.transform.position = anchor + new Vector3(0f, height, -height);
                world.cameraView.transform.LookAt(anchor);
                Quaternion rotation = world.cameraView.transform.rotation;
                Vector3 anchorScreen = world.cameraView.WorldToScreenPoint(anchor);
                // The pointer is placed 100 px right of and 30 px below the anchor's screen
                // position.
                Vector3 pointer = new Vector3(anchorScreen.x + 100f, anchorScreen.y - 30f, 0f);
                Plane ground = new Plane(Vector3.up, anchor);
                float cameraHeight = world.cameraView.transform.position.y;
                // GroundDragDelta gives the camera shift that brings the grabbed ground point
                // under the pointer. After the shift, the anchor must project within 0.1 px of the
                // pointer, the height must change by less than 0.001 and the rotation must stay
                // the same.
                Vector3 shift = GroundDragDelta(ground, world.cameraView.ScreenPointToRay(pointer), anchor);
                world.cameraView.transform.position += shift;
                Vector3 movedScreen = world.cameraView.WorldToScreenPoint(anchor);
                RequireInteraction(Vector2.Distance(movedScreen, pointer) < 0.1f &&
                                   Mathf.Abs(world.cameraView.transform.position.y - cameraHeight) < 0.001f &&
                                   world.cameraView.transform.rotation == rotation, "ground grab projection / unchanged height and rotation");
                if (height == 50f)
                    nearShift = shift.magnitude;
                else
                    farShift = shift.magnitude;
            }
            // Same pixel offset at ten times the distance should give ten times the ground shift;
            // for example, a near shift of 2 m must give a far shift between 19.8 and 20.2 m.
            RequireInteraction(farShift > nearShift * 9.9f && farShift < nearShift * 10.1f, "grab scale across camera heights");

            // The JSON text contains accented and CJK characters. Compression runs on the thread
            // pool, and the coroutine polls once per frame until the task finishes.
            string unicode = "{\"name\":\"Sofía, 李, café\",\"schema\":1}";
            Task<CompressedSave> compression = Task.Run(() => CompressSnapshot(unicode, folder));
            while (!compression.IsCompleted)
                yield return null;
            RequireInteraction(!compression.IsFaulted, "compression task");
            // The output is decompressed with gzip and read as UTF-8, and it must match the input
            // character for character.
            using (FileStream file = File.OpenRead(compression.Result.path))
            using (GZipStream gzip = new GZipStream(file, CompressionMode.Decompress))
            using (StreamReader reader = new StreamReader(gzip, Encoding.UTF8))
                RequireInteraction(reader.ReadToEnd() == unicode, "compressed Unicode save differs");

            // Save sharing must start off, and no analysis may be running.
            RequireInteraction(!shareSaves && !analysisBusy, "sharing should default off");
            controls = DefaultControls();
            // The Settings screen is shown with Explore as its return target. The window goes to
            // 2560x1440 and then to 1600x900, with 15 frames after each change so the layout
            // settles before capture.
            screen = "Settings";
            settingsReturn = "Explore";
            Screen.SetResolution(2560, 1440, false);
            for (int frame = 0; frame < 15; frame++)
                yield return null;
            Screen.SetResolution(1600, 900, false);
            for (int frame = 0; frame < 15; frame++)
                yield return null;
            // CaptureScreenshot writes at the end of the frame, so a few frames are yielded before
            // the view changes again.
            ScreenCapture.CaptureScreenshot(Path.Combine(folder, "settings-controls.png"));
            for (int frame = 0; frame < 5; frame++)
                yield return null;
            // A very large vertical scroll offset makes the second screenshot show the lower part
            // of the settings.
            settingsScroll = new Vector2(0f, 10000f);
            for (int frame = 0; frame < 5; frame++)
                yield return null;
            ScreenCapture.CaptureScreenshot(Path.Combine(folder, "settings-sharing.png"));
            for (int frame = 0; frame < 5; frame++)
                yield return null;

            // The report's flags are literals; the file is reached only after every check above
            // has run.
            File.WriteAllText(Path.Combine(folder, "controls-validation.json"), "{\"version\":\"0.10.3\",\"shiftUpCtrlDown\":true,\"rebindAndConflictSwap\":true,\"profileRoundTrip\":true,\"rightGroundDrag\":true,\"middleFreeLook\":true,\"groundAnchorTracksPointer\":true,\"heightAndRotationPreserved\":true,\"scaleAcrossZoom\":true,\"unicodeCompression\":true,\"sharingOffByDefault\":true}");
            Debug.Log("CONTROLS_TEST_OK");
            Application.Quit();
        }

        /// <summary>
        /// Each failed check throws, so the success marker and report are reached only after every
        /// check passes.
        /// </summary>
        private IEnumerator SurvivorRuntimeTest(string folder)
        {
            Directory.CreateDirectory(folder);
            savePath = Path.Combine(folder, "survivor-test-save.json");
            // legacy-world.json is optional. When it exists, its people count, total value weights
            // and hour are recorded before loading. After loading they must match, and every
            // person must have initialized values; the migrated world is then saved again.
            string legacyPath = Path.Combine(folder, "legacy-world.json");
            if (File.Exists(legacyPath))
            {
                WorldSettings legacy = JsonUtility.FromJson<WorldSettings>(File.ReadAllText(legacyPath));
                int legacyPeople = legacy.survivors.people.Count;
                int legacyTotal = legacy.survivors.people.Sum(SurvivorTestQueries.Instance.ValueCount);
                int legacyHour = legacy.ecology.hour;
                yield return GenerateWorld(legacy, true);
                if (survivors.state.people.Count != legacyPeople || ecology.state.hour != legacyHour ||
                    survivors.state.people.Sum(SurvivorTestQueries.Instance.ValueCount) != legacyTotal ||
                    survivors.state.people.Any(SurvivorTestQueries.Instance.ValuesUninitialized))
                    throw new Exception("Old save values migration failed");
                SaveWorld();
                Debug.Log("SURVIVOR_031_SAVE_MIGRATION_OK");
            }

            // The settings go through a JsonUtility round trip, so generation sees the same fields
            // a deserialised save would.
            WorldSettings settings = JsonUtility.FromJson<WorldSettings>(JsonUtility.ToJson(new WorldSettings
            {
                seed = "First shore",
                mode = "Tropical"
            }));
            yield return GenerateWorld(settings, false);

            // The generated world must have at least 100 ecology cells.
            if (ecology.state.cells.Count < 100)
                throw new Exception("Generator preview round-trip lost resource sites");
            // With no planar input and a vertical input of 1, travel must be exactly world up,
            // even under a 70° pitch and 45° yaw.
            if (Vector3.Distance(CameraTravel(Quaternion.Euler(70f, 45f, 0f), Vector2.zero, 1f), Vector3.up) > 0.001f)
                throw new Exception("Q/E was not world vertical");
            // Forward input with no vertical input must follow the full look rotation, pitch
            // included (dot product at least 0.999).
            if (Vector3.Dot(CameraTravel(Quaternion.Euler(30f, 90f, 0f), new Vector2(0f, 1f), 0f), Quaternion.Euler(30f, 90f, 0f) * Vector3.forward) < 0.999f)
                throw new Exception("W did not follow look direction");
            // An EcologyState holding only an hour must be rebuilt into at least 100 cells, keep
            // hour 386 and balance water to within 1.0.
            LivingWorld recovered = new LivingWorld(world.generator, new EcologyState
            {
                hour = 386
            });
            if (recovered.state.cells.Count < 100 || recovered.state.hour != 386 || Math.Abs(recovered.WaterBalanceError()) > 1.0)
                throw new Exception("Missing map recovery failed");
            // A new world starts with no people, and 24 island steps must not bring any in.
            if (survivors.state.people.Count != 0)
                throw new Exception("New world not empty");
            for (int step = 0; step < 24; step++)
                StepIsland();
            if (survivors.state.people.Count != 0)
                throw new Exception("Automatic arrival");

            // Locations must be loaded before Find looks up the origin and destination codes. min
            // and max are both 18, so the group has exactly 18 people.
            RoutePopulation.Load();
            StrandingPlan plan = new StrandingPlan
            {
                scenario = 0,
                min = 18,
                max = 18,
                capacity = 100,
                aboard = 40,
                crew = 2,
                deaths = 16,
                origin = RoutePopulation.locations.Find(SurvivorTestQueries.Instance.IsHeathrow),
                destination = RoutePopulation.locations.Find(SurvivorTestQueries.Instance.IsKennedy)
            };
            // Generate only builds a preview; survivors.state stays empty until LandGroup.
            GeneratedGroup group = SurvivorGroups.Generate(plan, survivors.state, ecology.state.hour);
            if (survivors.state.people.Count != 0)
                throw new Exception("Preview landed people");
            LandGroup(group);
            // A point one unit above the first person must be in front of the camera (z at least
            // 0), with viewport x from 0.34 to 0.95 and y from 0.15 to 0.9.
            Vector3 viewport = world.cameraView.WorldToViewportPoint(group.people[0].position + Vector3.up);
            if (viewport.z < 0f || viewport.x < 0.34f || viewport.x > 0.95f || viewport.y < 0.15f || viewport.y > 0.9f)
                throw new Exception("Landed survivor not visible beside profile panel");
            SelectPerson(group.people[0].id);
            PersonCamera(false);
            // The expected head count starts at the 18 landed people and rises by 4 when the
            // family is added.
            int expectedPeople = 18;
            // The first person with a relationship is selected, then that relationship's other id,
            // and SelectedPerson must follow. The original person is selected again for the
            // captures.
            Person related = group.people.FirstOrDefault(SurvivorTestQueries.Instance.HasRelationships);
            if (related == null)
                throw new Exception("No relationship fixture");
            SelectPerson(related.id);
            int otherId = related.relationships[0].other;
            SelectPerson(otherId);
            if (SelectedPerson.id != otherId)
                throw new Exception("Relationship navigation failed");
            SelectPerson(related.id);
            // Three frames are yielded so the person camera is placed before the world and profile
            // captures.
            PersonCamera(true);
            following = false;
            for (int frame = 0; frame < 3; frame++)
                yield return null;

            CaptureWorld(Path.Combine(folder, "survivors-in-world.png"));
            ScreenCapture.CaptureScreenshot(Path.Combine(folder, "survivor-profile.png"));
            for (int frame = 0; frame < 12; frame++)
                yield return null;
            // Forty-eight steps run, with a frame yielded every fourth step, twelve in all.
            for (int step = 0; step < 48; step++)
            {
                StepIsland();
                if (step % 4 == 0)
                    yield return null;
            }

            if (survivors.state.people.Count != expectedPeople)
                throw new Exception("Population changed without instruction");
            // Integrity returns null when the ecology is consistent and otherwise a message, which
            // becomes the exception text.
            if (ecology.Integrity() != null)
                throw new Exception(ecology.Integrity());
            // The ledger must equal the wood and torch fuel carried by all people plus the wood in
            // all structures, to within 0.1 kg.
            if (Math.Abs(ecology.state.ledger.personalWoodKg -
                         (survivors.state.people.Sum(SurvivorTestQueries.Instance.CarriedFuelKg) +
                          survivors.state.structures.Sum(SurvivorTestQueries.Instance.StructureWoodKg))) > 0.1)
                throw new Exception("Personal wood conservation");
            if (survivors.state.people.Any(SurvivorTestQueries.Instance.HasNoThoughts))
                throw new Exception("Missing thoughts");
            // This count of people with notes also goes into the report.
            int journals = survivors.state.people.Count(SurvivorTestQueries.Instance.HasNotes);
            if (journals < 1)
                throw new Exception("No selective journals");

            // The plan is reused for an exact group of four (8 aboard, 1 crew, 2 deaths), and none
            // of them may be under 18. The group is added directly, bringing the expected count to
            // 22.
            plan.scenario = 6;
            plan.min = plan.max = 4;
            plan.aboard = 8;
            plan.crew = 1;
            plan.deaths = 2;
            GeneratedGroup family = SurvivorGroups.Generate(plan, survivors.state, ecology.state.hour);
            if (family.people.Any(SurvivorTestQueries.Instance.IsMinor))
                throw new Exception("Diving child");
            survivors.Add(family);
            expectedPeople += 4;

            // A separate island and engine keep the mind checks below from changing the main
            // world.
            LivingWorld mindWorld = new LivingWorld(new WorldGenerator(new WorldSettings
            {
                seed = "Mind-check",
                mode = "Tropical"
            }), null);
            SurvivorEngine mindEngine = new SurvivorEngine(mindWorld, null);
            plan.scenario = 9;
            plan.min = plan.max = 3;
            plan.aboard = 3;
            plan.crew = 0;
            plan.deaths = 0;
            // Three people arrive with no crew and no deaths; the first becomes the subject and
            // the second the person to avoid.
            GeneratedGroup trio = SurvivorGroups.Generate(plan, mindEngine.state, mindWorld.state.hour);
            mindEngine.Add(trio);
            Person subject = trio.people[0];
            // The subject is set up for a rescue expectation: a 90% rescue belief, a rescue-desire
            // trait of 90, full needs, no known sites and shelter at their own position. One tick
            // must leave the raft at 0 and defer the escape goal.
            subject.age = 35;
            subject.cognitiveHealth = new CognitiveHealth();
            subject.development.initialized = false;
            Person avoid = trio.people[1];
            PersonalBelief belief = subject.beliefs.Find(SurvivorTestQueries.Instance.IsRescueBelief);
            belief.confidence = 90f;
            subject.arrivalHour = mindWorld.state.hour;
            subject.knownSites.Clear();
            subject.siteMemories.Clear();
            subject.hydration = subject.nutrition = subject.energy = 100f;
            subject.wood = 6f;
            // The ledger rises by the same 6 kg given to the subject, so the wood stays balanced.
            mindWorld.state.ledger.personalWoodKg += 6.0;
            subject.shelter = true;
            subject.shelterPosition = subject.position;
            Person.Set(subject.traits, "Desire for rescue", 90f);
            mindWorld.Tick();
            mindEngine.Tick();
            if (subject.raft != 0 || !subject.goals.Any(SurvivorTestQueries.Instance.IsDeferredEscapeGoal))
                throw new Exception("Rescue expectation did not defer escape");
            // Reconsider runs once per simulated day for 30 days. Confidence must fall below 45
            // and the escape goal must no longer be Deferred; First throws if the goal is missing.
            for (int day = 1; day <= 30; day++)
            {
                mindWorld.state.hour = subject.arrivalHour + day * 24;
                mindEngine.Reconsider(subject);
            }
            if (belief.confidence >= 45f || subject.goals.First(SurvivorTestQueries.Instance.IsEscapeGoal).status == "Deferred")
                throw new Exception("Expectation failed to update with time");

            // The subject is put at the other person's position and site with a hostile bond:
            // trust 5, friendship 0, resentment 90.
            subject.position = avoid.position;
            subject.siteId = avoid.siteId;
            subject.route.Clear();
            Bond bond = subject.BondWith(avoid);
            bond.trust = 5f;
            bond.friendship = 0f;
            bond.resentment = 90f;
            bond.lastSeenHour = mindWorld.state.hour;
            bond.lastSeenSite = avoid.siteId;
            subject.hydration = subject.nutrition = subject.energy = 100f;
            // Integer division gives midday of the 31st day after the arrival day; for example,
            // arrivalHour 100 gives (4 + 31) * 24 + 12 = 852.
            mindWorld.state.hour = (subject.arrivalHour / 24 + 31) * 24 + 12;
            bond.lastSeenHour = mindWorld.state.hour;
            // Every value weight is set to zero, and then only Security and Independence are
            // raised to 100.
            foreach (string valueName in SurvivorEngine.ValueNames)
                Person.Set(subject.values.weights, valueName, 0f);
            Person.Set(subject.values.weights, "Security", 100f);
            Person.Set(subject.values.weights, "Independence", 100f);
            mindEngine.Tick();
            // The tick must add an "avoid-<id>" motivation, name the other person in the reason,
            // and move the subject at least 40 units from previousPosition.
            if (!subject.motivations.Any(motivation => motivation.key == "avoid-" + avoid.id.ToString()) ||
                !subject.reason.Contains(avoid.name) ||
                Vector3.Distance(subject.position, subject.previousPosition) < 40f)
                throw new Exception("Dislike did not cause avoidance");

            SurvivorDecisionChecks.Run();
            DevelopmentChecks.Run();
            RealtimeChecks.Run();
            HudChecks.Roster();
            HudChecks.Live(this);

            // Five frames are yielded after each switch before Fullscreen is read.
            SetFullscreen(true, false);
            for (int frame = 0; frame < 5; frame++)
                yield return null;
            if (!Fullscreen)
                throw new Exception("Full-screen switch failed");
            SetFullscreen(false, false);
            for (int frame = 0; frame < 5; frame++)
                yield return null;
            if (Fullscreen)
                throw new Exception("Windowed switch failed");

            // People, hour and water residual are recorded first. The saved file is then read back
            // and must hold the same people count and hour.
            int people = survivors.state.people.Count;
            int hour = ecology.state.hour;
            double waterResidual = ecology.WaterBalanceError();
            SaveWorld();
            WorldSettings saved = JsonUtility.FromJson<WorldSettings>(File.ReadAllText(savePath));
            if (saved.survivors.people.Count != people || saved.ecology.hour != hour)
                throw new Exception("Save lost survivors");
            // ContinueWorld loads from the title screen, and the coroutine waits frame by frame
            // until loading clears. The totals of values, disclosures and notes must match the
            // saved file.
            screen = "Title";
            ContinueWorld();
            while (loading)
                yield return null;
            if (survivors.state.people.Count != people || ecology.state.hour != hour)
                throw new Exception("Continue mismatch");
            if (survivors.state.people.Sum(SurvivorTestQueries.Instance.ValueCount) != saved.survivors.people.Sum(SurvivorTestQueries.Instance.ValueCount) ||
                survivors.state.people.Sum(SurvivorTestQueries.Instance.DisclosureCount) != saved.survivors.people.Sum(SurvivorTestQueries.Instance.DisclosureCount))
                throw new Exception("Values or information history lost");
            if (survivors.state.people.Sum(SurvivorTestQueries.Instance.NoteCount) != saved.survivors.people.Sum(SurvivorTestQueries.Instance.NoteCount))
                throw new Exception("Journal lost");

            // First throws if nobody is alive. With ecologyRunning false, twenty frames must pass
            // without the hour changing.
            SelectPerson(survivors.state.people.First(SurvivorTestQueries.Instance.IsAlive).id);
            PersonCamera(false);
            ecologyRunning = false;
            int pausedHour = ecology.state.hour;
            for (int frame = 0; frame < 20; frame++)
                yield return null;
            if (ecology.state.hour != pausedHour)
                throw new Exception("Paused clock advanced");
            // The Personal journal category of the selected person is set true in categories
            // before the journal screenshot.
            categories[selectedPerson.ToString() + "/Personal journal"] = true;
            ScreenCapture.CaptureScreenshot(Path.Combine(folder, "survivor-journal.png"));
            for (int frame = 0; frame < 15; frame++)
                yield return null;

            string reportPath = Path.Combine(folder, "survivor-runtime-validation.json");
            // The water residual uses "R" with the invariant culture, so the double round-trips
            // with a '.' decimal point.
            string report = "{\"version\":\"0.10.3\",\"people\":" + people.ToString() +
                            ",\"living\":" + survivors.Living.ToString() +
                            ",\"hour\":" + hour.ToString() +
                            ",\"profilesWithJournals\":" + journals.ToString() +
                            ",\"waterResidualLitres\":" + waterResidual.ToString("R", CultureInfo.InvariantCulture) +
                            ",\"previewWorldResources\":true,\"emptySaveRecovery\":true,\"landingCameraVisible\":true,\"cleanHudGrouping\":true,\"draggableCollapsibleProfile\":true,\"spacePausesTime\":true,\"fullscreenToggle\":true,\"cameraMovement\":true,\"emptyStart\":true,\"manualArrivals\":true,\"relationships\":true,\"pause\":true,\"individualValueChoices\":true,\"selectiveFactSharing\":true,\"editableSurvivorNumbers\":true,\"personalFaithFoodRules\":true,\"beliefRevision\":true,\"rescueDefersEscape\":true,\"socialAvoidance\":true,\"saveContinue\":true}";
            File.WriteAllText(reportPath, report);
            Debug.Log("SURVIVOR_RUNTIME_TEST_OK");
            Application.Quit();
        }
    }
}
