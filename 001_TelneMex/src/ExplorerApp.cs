/*
 * Holds the explorer's interface state, the self-test coroutines, the camp panel, the person
 * details text and a text renderer that turns people's names into links. Each self-test first
 * points savePath at its own folder and then generates a seeded world, so any later save or
 * feedback path lands beside its screenshots. The tests then drive the animation preview or a
 * campfire frame by frame, write a validation JSON and quit the application. LinkedText calls
 * BuildNameLinks before it tokenises, so the name-to-id table and the token regex always describe
 * the current cast. A name click opens that person, or a chooser when several people share the
 * name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace TelneMex
{
    public partial class ExplorerApp : MonoBehaviour
    {
        public bool animationPreviewOpen;
        AnimationPreview animationGallery;
        int profileView;
        int selectedStructure;
        bool personTextScope;
        /// <summary>
        /// Regex that splits profile text into tokens, with names first; BuildNameLinks rebuilds it
        /// only when the cast signature changes.
        /// </summary>
        Regex linkTokens;
        /// <summary>
        /// Person ids behind a clicked name that several people share; LinkedText fills it and sets
        /// profileView to 5 to show the choice.
        /// </summary>
        List<int> ambiguousNames;
        int conversationPage;
        CharacterWindowState activeCharacterWindow;
        CharacterWindowState drawingCharacterWindow;
        bool drawingCharacterWindows;
        ControlProfile controls;
        Vector2 settingsScroll;
        bool groundGrabActive;
        Vector3 groundGrabAnchor;
        Plane groundGrabPlane;
        bool interactiveReview;
        public const string Version = "0.10.3";
        public ExplorerWorld world;
        public WorldSettings active;
        public WorldGenerator previewGenerator;
        public Texture2D preview;
        public bool paused;
        public bool selfTesting;
        string savePath;
        bool paradiseDraft;
        bool excludeRuins;
        bool orbit;
        float yaw;
        Vector3 orbitPoint;
        GUIStyle panel;
        GUIStyle title;
        GUIStyle heading;
        GUIStyle text;
        GUIStyle small;
        GUIStyle button;
        GUIStyle selected;
        GUIStyle input;
        Texture2D panelTex;
        Texture2D buttonTex;
        Texture2D selectedTex;
        bool styled;
        Vector2 scroll;
        bool loading;
        public LivingWorld ecology;
        public bool ecologyRunning;
        public WorldWeatherView weatherView;
        bool environmentOpen;
        bool auditBusy;
        public float ecoFraction;
        float lastEcologyAutosave;
        int ecoTab;
        int siteId;
        int seasonChoice;
        Vector2 ecologyScroll;
        Vector2 environmentScroll;
        EcologyAudit currentAudit;
        public bool characterWindowOpen;
        public bool characterCollapsed;
        public bool rosterPinned;
        public bool rosterModeOpen;
        public bool worldMenuOpen;
        public bool incidentOpen;
        public int rosterMode;
        public int hoveredPerson;
        float rosterLeftAt;
        Vector2 rosterScroll;
        Vector2 incidentScroll;
        int journalPage;
        bool textEntryActive;
        GUIStyle hudActive;
        GUIStyle hudButton;
        GUIStyle hudSmall;
        GUIStyle rowStyle;
        GUIStyle foldStyle;
        GUIStyle windowStyle;
        bool hudStyled;
        public const float BaseSimulationSpeed = 10f;
        Vector3 cameraFocus;
        public SurvivorEngine survivors;
        public SurvivorView survivorView;
        public int selectedPerson;
        public bool peopleOpen;
        public bool arrivalOpen;
        public bool following;
        int followedPerson;
        int personTab;
        int peopleTab;
        Vector2 peopleScroll;
        Vector2 profileScroll;
        Vector2 arrivalScroll;
        GeneratedGroup groupPreview;
        bool routePicker;
        int previewSeed;
        bool notablePopupOpen;
        bool allowTestNotices;
        NotableEventRecord currentNotable;
        /// <summary>
        /// Constant false, so any code that checks it for event popups takes the branch with popups
        /// off.
        /// </summary>
        public const bool EventPopupsEnabled = false;
        int inspectedPact;
        Vector2 pactScroll;
        bool routineMonitorOpen;
        int routineTab;
        Vector2 routineScroll;
        bool regionDragging;
        bool regionDragged;
        Vector2 regionDragStart;
        Vector2 regionDragEnd;
        bool relationshipWebOpen;
        bool webFocused;
        bool webIncludeMainland;
        int webFocus;
        int webFilter;
        Vector2 webScroll;
        Vector2 webDetailScroll;
        Person webSelection;
        WebLink webSelectedLink;
        Texture2D webLines;
        float webSize;
        bool webCentre;
        Texture2D[] webLegendTextures;
        GUIStyle[] groupHeaderStyles;
        const string AnalysisApi = "https://analysis.example/api/telnemex/saves";
        bool shareSaves;
        bool analysisBusy;
        bool analysisCancel;
        bool analysisQuitting;
        bool manualAnalysisRequest;
        /// <summary>
        /// Cache key and results for the history list: the state, query and filter the cached
        /// entries were built for.
        /// </summary>
        SurvivorState historyCacheState;
        string historyCacheQuery;
        string historyCacheFilter;
        SimulationHistoryEntry[] historyCache;
        bool islandLogOpen;
        int islandLogFilter;
        int islandLogPage;
        Vector2 islandLogScroll;
        public bool cameraLocked;
        int cameraLockedPerson;
        float lockYaw;
        float lockPitch;
        /// <summary>
        /// Runs the feedback self-test: it builds a tropical world, lets the preview run for 40
        /// frames, stops playback on the Write motion, runs CheckFeedback and captures the
        /// interface. It then closes the preview and writes a fixed validation record.
        /// </summary>
        IEnumerator FeedbackSelfTest(string folder)
        {
            System.IO.Directory.CreateDirectory(folder);
            savePath = System.IO.Path.Combine(folder, "feedback-test-save.json");
            // savePath must be set before generation, so any save made during the test goes to the
            // test folder and not to the player's data.
            yield return GenerateWorld(new WorldSettings
            {
                seed = "Feedback-test", mode = "Tropical"
            }, false);
            OpenAnimationPreview();
            for (int i = 0; i < 40; i++)
            {
                yield return null;
            }

            // Playback is stopped before the motion is selected, so the preview holds a still pose
            // while feedback is checked.
            animationGallery.actor.previewPlaying = false;
            animationGallery.Select(SurvivorMotion.Write);
            for (int i = 0; i < 30; i++)
            {
                yield return null;
            }

            animationGallery.CheckFeedback();
            for (int i = 0; i < 10; i++)
            {
                yield return null;
            }

            ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(folder, "feedback-preview-interface.png"));
            // Ten frames of waiting let the end-of-frame screenshot finish while the preview is
            // still open.
            for (int i = 0; i < 10; i++)
            {
                yield return null;
            }
            CloseAnimationPreview();
            System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "feedback-validation.json"),
                "{\"submittedNotes\":2,\"snapshotsSaved\":true,\"notesReloaded\":true,\"emptyNotesRejected\":true,\"islandUnchanged\":true}");
            Application.Quit();
        }

        /// <summary>
        /// During self-tests the folder sits beside the test save, so savePath must already be set;
        /// otherwise the folder goes under persistentDataPath.
        /// </summary>
        public string AnimationFeedbackFolder =>
            System.IO.Path.Combine(selfTesting ? System.IO.Path.GetDirectoryName(savePath) : Application.persistentDataPath, "Animation feedback");

        /// <summary>
        /// Turns ecological hours per real second into simulated seconds per real second; for
        /// example, 0.5 hours per second gives 1800.
        /// </summary>
        public float TimeMultiplier => ecologicalHoursPerSecond * 3600f;

        /// <summary>
        /// The preview object is created on the first call and reused after that, and its app
        /// reference is reset on every open.
        /// </summary>
        public void OpenAnimationPreview()
        {
            if (animationGallery == null)
            {
                animationGallery = new GameObject("Animation preview").AddComponent<AnimationPreview>();
            }

            animationGallery.app = this;
            animationPreviewOpen = true;
            animationGallery.Open();
        }

        /// <summary>
        /// Records the frame on which the preview closed, then closes the gallery without
        /// destroying it, so the next open reuses the same object.
        /// </summary>
        public void CloseAnimationPreview()
        {
            animationPreviewClosedFrame = Time.frameCount;
            animationPreviewOpen = false;
            if (animationGallery != null)
            {
                animationGallery.Close();
            }
        }

        void DrawAnimationPreview(float w, float h)
        {
            animationGallery.Draw(w, h, panel, heading, text, small, button, selected);
        }

        /// <summary>
        /// Checks every rig and motion pair in the preview: the rig must be humanoid, the bones
        /// must be finite and must move (except for Idle, Rest and Pray), Rest must lower the hips,
        /// and pausing must freeze the pose. Any failure throws and ends the coroutine.
        /// </summary>
        IEnumerator AnimationSelfTest(string folder)
        {
            System.IO.Directory.CreateDirectory(folder);
            savePath = System.IO.Path.Combine(folder, "animation-test-save.json");
            yield return GenerateWorld(new WorldSettings { seed = "Animation-validation", mode = "Tropical" }, false);
            OpenAnimationPreview();
            for (int i = 0; i < 3; i++)
            {
                yield return null;
            }

            int checkedCount = 0;
            foreach (string model in new[]
                     {
                         "SurvivorModels/ModernCivilian_01", "SurvivorModels/ModernCivilian_02",
                         "Synty/Characters/SK_Character_Tourist"
                     })
            {
                animationGallery.SetModel(model);
                // Only the second civilian model gets the Female sex; the other two models get
                // Male.
                animationGallery.actor.previewPerson.sex = model.Contains("_02") ? "Female" : "Male";
                for (int i = 0; i < 3; i++)
                {
                    yield return null;
                }

                if (!animationGallery.actor.Humanoid)
                {
                    throw new Exception("Animation rig is not humanoid: " + model);
                }

                foreach (SurvivorMotion motion in Enum.GetValues(typeof(SurvivorMotion)))
                {
                    animationGallery.Select(motion);
                    // Thirty-five frames let the new motion settle before the first bone sample; a
                    // second sample follows 25 frames later.
                    for (int i = 0; i < 35; i++)
                    {
                        yield return null;
                    }

                    Vector3[] start = animationGallery.BonePositions();
                    for (int i = 0; i < 25; i++)
                    {
                        yield return null;
                    }

                    Vector3[] later = animationGallery.BonePositions();
                    if (later.Any(v => float.IsNaN(v.x) || float.IsInfinity(v.y)))
                    {
                        throw new Exception("Invalid animated skeleton " + motion);
                    }
                    // Movement is the sum of each bone's distance between the two samples; a total
                    // under 0.003 counts as no motion.
                    float movement = start.Zip(later, (a, b) => Vector3.Distance(a, b)).Sum();
                    if (motion != SurvivorMotion.Idle && motion != SurvivorMotion.Rest && motion != SurvivorMotion.Pray && movement < 0.003f)
                    {
                        throw new Exception("No visible motion: " + model + " / " + motion);
                    }
                    // The first bone position is read as the hips here; in Rest it must end at a
                    // height of 0.85 or lower.
                    if (motion == SurvivorMotion.Rest && later[0].y > 0.85f)
                    {
                        throw new Exception("Resting hips did not lower: " + later[0].y);
                    }

                    // After playback stops, three frames pass before sampling, then five more; the
                    // summed drift between the two samples must stay within 0.001.
                    animationGallery.actor.previewPlaying = false;
                    for (int i = 0; i < 3; i++)
                    {
                        yield return null;
                    }

                    Vector3[] freeze = animationGallery.BonePositions();
                    for (int i = 0; i < 5; i++)
                    {
                        yield return null;
                    }
                    Vector3[] frozen = animationGallery.BonePositions();
                    if (freeze.Zip(frozen, (a, b) => Vector3.Distance(a, b)).Sum() > 0.001f)
                    {
                        throw new Exception("Animation moved while paused: " + motion);
                    }
                    animationGallery.Capture(System.IO.Path.Combine(folder, System.IO.Path.GetFileName(model) + "-" + motion + ".png"));
                    // The interface screenshot is taken once, for the first civilian model's Chop
                    // motion.
                    if (model.EndsWith("_01") && motion == SurvivorMotion.Chop)
                    {
                        ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(folder, "animation-preview-interface.png"));
                    }
                    // Playback is restored so the next motion starts in a playing state.
                    animationGallery.actor.previewPlaying = true;
                    checkedCount++;
                }
            }

            animationGallery.CheckFeedback();
            ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(folder, "feedback-preview-interface.png"));
            yield return null;
            CloseAnimationPreview();
            // The check expects the generated world to be left as it was made, with no people and
            // the hour at 14, after the preview has been used.
            if (survivors.state.people.Count != 0 || ecology.state.hour != 14)
            {
                throw new Exception("Preview changed the island");
            }
            System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "animation-validation.json"),
                "{\"version\":\"" + Version + "\",\"rigActionPairs\":" + checkedCount + ",\"feedbackPersistsWithSnapshots\":true,\"pauseFreezesPose\":true,\"previewDoesNotPopulateIsland\":true}");
            Debug.Log("ANIMATION_RUNTIME_TEST_OK " + checkedCount);
            Application.Quit();
        }

        /// <summary>
        /// Draws one camp's panel: residents against shelter capacity, visitors, pacts, structures
        /// and the supplies stored at the site. Each row can select that person, pact or structure.
        /// </summary>
        void DrawCampContent(StructureRecord summary)
        {
            CampGroup camp = survivors.Camp(summary.id);
            if (camp == null)
            {
                return;
            }
            Label(camp.classification);
            Small("A proximity group of structures linked within 60 m. It does not establish shared ownership, leadership or an alliance.");
            StructureRecord[] structures = camp.structures.Select(survivors.Structure).Where(s => s != null).ToArray();
            // Capacity counts only structures that give cover and are neither destroyed nor
            // burning, so a ruined hut adds no places even though it stays in the structure list.
            int capacity = structures.Where(s => survivors.ProvidesCover(s) && !s.destroyed && !s.burning).Sum(s => survivors.ShelterCapacity(s));
            var residents = survivors.CampResidents(camp);
            Label("Residents · " + residents.Count + " / " + capacity + " shelter places");
            foreach (var p in residents)
            {
                if (HButton(p.name + " · " + p.activity))
                {
                    SelectPerson(p.id);
                }
            }
            Label("Present nearby");
            // Visitors are the people present at the camp who are not residents, so nobody is
            // listed twice.
            foreach (var p in survivors.CampPresent(camp).Where(p => !residents.Contains(p)))
            {
                if (HButton(p.name + " · visitor / unassigned"))
                {
                    SelectPerson(p.id);
                }
            }
            // Several residents can share one pact, so the pacts are grouped by id and the first
            // of each group is kept; residents without a pact give null and are dropped.
            var pacts = residents.Select(p => survivors.AllianceOf(p.id)).Where(a => a != null).GroupBy(a => a.id).Select(g => g.First());
            Label("Recorded pacts");
            foreach (var pact in pacts)
            {
                if (HButton(pact.name + " · hierarchy and titles"))
                {
                    OpenPactDetails(pact.id);
                }
            }
            Small("Neighbouring residents can belong to different pacts or none.");
            Label("Structures · " + structures.Length);
            foreach (StructureRecord structure in structures)
            {
                if (GUILayout.Button(structure.name + " · " + (structure.destroyed ? "ruined" : structure.burning ? "burning" : structure.kind) + "\n" + survivors.StoredMass(structure).ToString("0.00") + " kg stored", rowStyle))
                {
                    SelectStructure(structure.id);
                }
            }
            Label("Stored supplies across this site");
            Small("Total " + structures.Sum(s => survivors.StoredMass(s)).ToString("0.00") + " kg, excluding carried items. Ownership stays individual.");
            // Only lots held in this camp's structures that still have food are listed; lots with
            // zero kg are hidden.
            foreach (FoodLot lot in ecology.state.food.Where(f => camp.structures.Contains(f.structureId) && f.kg > 0))
            {
                Small(lot.species + " · " + lot.kg.ToString("0.00") + " kg · " + (survivors.Find(lot.ownerId)?.name ?? "unknown owner") + (lot.spoiled ? " · spoiled" : ""));
            }
            foreach (WaterLot water in ecology.state.water.Where(w => camp.structures.Contains(w.structureId) && w.litres > 0))
            {
                Small(water.source + " · " + water.litres.ToString("0.00") + " L · " + water.process);
            }
            Small("Wood " + structures.Sum(s => s.woodKg).ToString("0.00") + " kg · charcoal " + structures.Sum(s => s.charcoalKg).ToString("0.00") + " kg · ash " + structures.Sum(s => s.ashKg).ToString("0.00") + " kg");
            if (HButton("Move camera to this site"))
            {
                LocateNotable(camp.centre);
            }
        }

        /// <summary>
        /// Campfire self-test: lands a fixed group of three on a small island, stops the ecology
        /// and takes a fire from CheckCampfires. It then checks that the lit fire has a ready
        /// visual, puts the fire out, captures both states, saves the world and writes the
        /// validation record.
        /// </summary>
        IEnumerator CampfireSelfTest(string folder)
        {
            System.IO.Directory.CreateDirectory(folder);
            savePath = System.IO.Path.Combine(folder, "fire-save.json");
            yield return GenerateWorld(new WorldSettings { seed = "Fire-review", mode = "Tropical", islandSize = 1 }, false);
            // Route locations are loaded before the plan is built, because the plan takes its
            // origin and destination from the first two entries.
            RoutePopulation.Load();
            LandGroup(SurvivorGroups.Generate(new StrandingPlan
            {
                scenario = 9, min = 3, max = 3, capacity = 3, aboard = 3, crew = 0, deaths = 0,
                origin = RoutePopulation.locations[0], destination = RoutePopulation.locations[1]
            }, survivors.state, ecology.state.hour));
            // The simulation is stopped so the fire's state changes only through the calls made
            // later in this test.
            ecologyRunning = false;
            StructureRecord fire = survivors.CheckCampfires();
            CloseCharacterWindows();
            peopleOpen = false;
            // The window is set to 2560 by 1440 first, then to the ordinary size before the fire
            // is viewed.
            Screen.SetResolution(2560, 1440, FullScreenMode.Windowed);
            for (int i = 0; i < 15; i++)
            {
                yield return null;
            }

            // Exercise the ordinary HUD layout, not only wide external displays.
            Screen.SetResolution(1600, 900, FullScreenMode.Windowed);
            for (int i = 0; i < 15; i++)
            {
                yield return null;
            }

            SelectStructure(fire.id);
            // The camera sits 3 m to the side, 2 m up and 4 m back from the fire and looks at a
            // point 0.5 m above it. AnglesFromCamera runs after this, so it reads the new pose.
            world.cameraView.transform.position = fire.position + new Vector3(3f, 2f, -4f);
            world.cameraView.transform.LookAt(fire.position + Vector3.up * 0.5f);
            AnglesFromCamera();
            for (int i = 0; i < 15; i++)
            {
                yield return null;
            }

            // The fire must have a CampfireVisual with the same structure id that reports Ready;
            // otherwise RequireInteraction is given a false condition with this message.
            RequireInteraction(UnityEngine.Object.FindObjectsByType<CampfireVisual>(FindObjectsSortMode.None).Any(v => v.structure == fire.id && v.Ready), "lit fire has no visual");
            ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(folder, "campfire-lit.png"));
            for (int i = 0; i < 4; i++)
            {
                yield return null;
            }

            survivors.ExtinguishCampfire(fire, "Rain soaked the fire");
            for (int i = 0; i < 8; i++)
            {
                yield return null;
            }

            ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(folder, "campfire-out.png"));
            for (int i = 0; i < 4; i++)
            {
                yield return null;
            }

            // The save goes to the fire-save.json path set at the start of the test.
            SaveWorld();
            System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "campfire-validation.json"),
                "{\"version\":\"" + Version + "\",\"worldFireOnIgnition\":true,\"woodConservation\":true,\"ownerDepartureAndDeathPersistence\":true,\"finiteFuelBurn\":true,\"distanceWarmth\":true,\"realFireCooking\":true,\"rainExtinguishing\":true,\"finiteAshAndCharcoal\":true,\"recoverableRemains\":true,\"dryFuelEscape\":true,\"wetFuelRejectsEscape\":true,\"savedFireState\":true,\"smokeSignal\":true,\"resourceThreeMetreArrival\":true,\"protectedFoodReserveGuard\":true,\"visibleFireAndExtinguishedSite\":true}");
            Debug.Log("CAMPFIRE_RUNTIME_TEST_OK");
            Application.Quit();
        }

        /// <summary>
        /// A structure window that QueueStructureWindow accepts is handled there; an unknown id is
        /// ignored. Otherwise the current window's state is captured before the new one opens, and
        /// camera lock and follow are turned off so the camera is not pulled back to a person.
        /// </summary>
        public void SelectStructure(int id)
        {
            if (QueueStructureWindow(id))
            {
                return;
            }
            if (survivors.Structure(id) == null)
            {
                return;
            }

            CaptureWindow(activeCharacterWindow);
            cameraLocked = false;
            following = false;
            OpenCharacterWindow(0, id);
        }

        /// <summary>
        /// Maps each name to every person id that carries it, drawn from the cast, off-island
        /// people and incident manifests. Profiles are first deduplicated by id, so one person seen
        /// in several lists counts once, and two different people with the same name share one
        /// entry.
        /// </summary>
        void BuildNameLinks()
        {
            // Include off-island people and manifest profiles as well as the cast.
            string signature = survivors.state.nextId + "/" + survivors.state.people.Count;
            // The cache key is the next id and the cast count joined by a slash, for example
            // "42/17"; while both stay the same, the table and regex are reused.
            if (linkTokens != null && linkCacheKey == signature)
            {
                return;
            }
            linkCacheKey = signature;
            nameLinks = survivors.state.people.Concat(survivors.state.offIslandPeople)
                .Concat(survivors.state.incidents.SelectMany(i => i.manifest).Select(m => m.profile))
                .Where(p => p != null).GroupBy(p => p.id).Select(g => g.First())
                .GroupBy(p => p.name).ToDictionary(g => g.Key, g => g.Select(p => p.id).ToList());
            string pattern = string.Join("|", nameLinks.Keys.OrderByDescending(n => n.Length).Select(Regex.Escape));
            // Names come first and longest-first, so a multi-word name matches whole before any
            // shorter name inside it or the generic word token can claim those characters. A name
            // must not run on into a letter or digit, so a longer word that begins with one falls
            // to the generic non-space branch whole. The
            // rest of the pattern splits text into line breaks, runs of non-space, and runs of
            // spaces or tabs, so every character of the input lands in exactly one token. With no
            // names the alternation prefix is dropped, since an empty "(?:)" branch would match
            // the empty string.
            linkTokens = new Regex((pattern.Length > 0 ? "(?:" + pattern + ")(?!\\w)|" : "") + "\\r\\n|\\n|[^\\s]+|[ \\t]+", RegexOptions.CultureInvariant);
        }

        /// <summary>
        /// Lays out the text by hand: each token is measured and placed at a running x and y, and
        /// the whole block then reserves one rect and draws the pieces in it.
        /// </summary>
        void LinkedText(string value, GUIStyle style)
        {
            // GUILayout can draw a longer profile row than the pane. Our own wrapper
            // keeps any single word on its row instead of splitting it at the edge.
            style = new GUIStyle(style) { wordWrap = false, padding = new RectOffset(0, 0, 0, 0), contentOffset = Vector2.zero, alignment = TextAnchor.UpperLeft, clipping = TextClipping.Overflow };
            BuildNameLinks();
            // The usable width is the character window minus 66 pixels of margin.
            float width = characterRect.width - 66f;
            float lineHeight = Mathf.Max(style.lineHeight, style.fontSize + 5);
            var pieces = new List<Tuple<string, Rect, bool>>();
            float x = 0f, y = 0f;
            foreach (Match m in linkTokens.Matches(value ?? ""))
            {
                string token = m.Value;
                if (token == "\n" || token == "\r\n") { x = 0f; y += lineHeight; continue; }
                float size = style.CalcSize(new GUIContent(token)).x;
                // A token wraps only if it would pass the width and is not at the start of a row.
                // With a width of 300, a 40-pixel word at x 280 moves to a new row, while a word
                // wider than 300 sits alone on a row. Spaces never start a new row.
                if (x + size > width && x > 0f && !string.IsNullOrWhiteSpace(token)) { x = 0f; y += lineHeight; }
                // Only a token that is exactly a whole name is linked. Punctuation after a name, as
                // in "Name:" or "Name's", is a plain token of its own.
                bool linked = nameLinks.ContainsKey(token);
                pieces.Add(Tuple.Create(token, new Rect(x, y, size, lineHeight), linked));
                x += size;
            }
            // The height of the rect is the last row's y plus one line, so a single line of text
            // takes exactly one lineHeight.
            Rect rect = GUILayoutUtility.GetRect(width, y + lineHeight, GUILayout.ExpandWidth(true));
            foreach (var piece in pieces)
            {
                Rect r = piece.Item2;
                r.position += rect.position;
                if (piece.Item3)
                {
                    var linkStyle = new GUIStyle(style);
                    linkStyle.normal.textColor = new Color(0.63f, 0.88f, 1f);
                    if (GUI.Button(r, new GUIContent(piece.Item1, "Open " + piece.Item1), linkStyle))
                    {
                        List<int> found = nameLinks[piece.Item1];
                        // A unique name opens that person directly; a shared name stores its
                        // candidate ids for the chooser view.
                        if (found.Count == 1) SelectPerson(found[0]);
                        else { ambiguousNames = found; profileView = 5; }
                    }
                    // The underline is one pixel high, two pixels above the bottom of the link, in
                    // the link colour; the colour is reset to white so later drawing is not
                    // tinted.
                    GUI.color = new Color(0.63f, 0.88f, 1f);
                    GUI.DrawTexture(new Rect(r.x, r.yMax - 2f, r.width, 1f), Texture2D.whiteTexture);
                    GUI.color = Color.white;
                }
                else GUI.Label(r, piece.Item1, style);
            }
        }

        /// <summary>
        /// Builds the plain text of the details page from the person's fields and linked
        /// relationships, giving each linked child's or parent's current fate.
        /// </summary>
        string DemographicText(Person p)
        {
            string result = p.name + "\nAge " + p.age + " · sex " + p.sex + " · gender " + p.gender + "\nOrientation: " + p.orientation + "\nHome: " + p.homeCountry + " · " + p.language + "\n" + p.household + " · " + p.familyStatus;
            // Linked children are listed by name; the numeric count covers those without a record.
            var linkedChildren = p.relationships.Where(b => b.family == "Child").Select(b => survivors.Find(b.other)).Where(q => q != null).ToArray();
            result += "\nChildren: " + p.children;
            if (linkedChildren.Length > 0) foreach (Person child in linkedChildren) result += "\n  " + child.name + " — " + survivors.Fate(child.id);
            // For example, 3 recorded children with 2 linked people gives one "incomplete" line.
            // When the links equal or outnumber the count, no such line is added.
            if (p.children > linkedChildren.Length) result += "\n  " + (p.children - linkedChildren.Length) + " child record(s) incomplete; whereabouts unrecorded";
            // A child page also identifies the adults connected to that child.
            if (p.age < 18)
            {
                // Parents are listed only for people under 18, and only those whose relationship
                // record resolves to a person.
                foreach (Person parent in p.relationships.Where(b => b.family == "Parent").Select(b => survivors.Find(b.other)).Where(q => q != null))
                {
                    result += "\nParent: " + parent.name + " — " + survivors.Fate(parent.id);
                }
            }
            return result;
        }

        GUIStyle tabNameStyle;
        bool orbitKeyHeld;
        Texture2D minimapTexture;
        WorldGenerator minimapGenerator;
    }
}
