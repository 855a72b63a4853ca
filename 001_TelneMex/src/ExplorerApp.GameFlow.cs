/*
 * Runs the explorer's game flow: a title backdrop, a generator screen with a live 2D preview,
 * world generation and continuing from a JSON save, camera presets and free camera control, IMGUI
 * drawing, screenshot capture, a self-test pass, and the fullscreen preference. The `screen`
 * string moves from "Title" to "Generator" to "Generating" to "Explore", and both Update and OnGUI
 * branch on it every frame. The `loading` flag keeps generation runs from overlapping. `active`
 * holds the running world's settings, which SaveWorld writes and ContinueWorld feeds back into
 * GenerateWorld. The camera methods share yaw, pitch, orbitPoint and orbitDistance, and
 * AnglesFromCamera resyncs yaw and pitch after any direct change to the transform.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;


namespace TelneMex
{
    public partial class ExplorerApp : MonoBehaviour
    {

        /// <summary>
        /// Builds the title-screen world from a constant seed and mode, so every run passes the
        /// same settings, then frames it from the shore once generation has finished.
        /// </summary>
        IEnumerator TitleBackdrop() {
            var settings = new WorldSettings { seed = "Title-cove-2026", mode = "Tropical" };
            yield return world.Generate(new WorldGenerator(settings));
            CoastView();
        }

        /// <summary>
        /// Rebuilds `draft` from the editor fields. The JSON round trips give draft its own rules
        /// and environment objects, so later edits to rulesDraft or environmentOptions do not reach
        /// it. A blank or whitespace seed becomes "First shore". Setting previewAt to -1 cancels
        /// any pending debounced refresh scheduled by seed typing.
        /// </summary>
        public void RefreshPreview() {
            draft = new WorldSettings {
                paradise = paradiseDraft,
                rules = JsonUtility.FromJson<WorldRules>(JsonUtility.ToJson(rulesDraft)),
                seed = string.IsNullOrWhiteSpace(seedText) ? "First shore" : seedText,
                mode = mode, excludeRuins = excludeRuins,
                timeOfDay = timeOfDay, islandSize = islandSize, resourceBaseline = LivingWorld.ManagedTarget,
                environment = JsonUtility.FromJson<EnvironmentOptions>(JsonUtility.ToJson(environmentOptions))
            };
            previewGenerator = new WorldGenerator(draft);
            // The old preview texture is destroyed before its reference is overwritten, so
            // repeated refreshes do not pile up textures.
            if (preview != null) Destroy(preview);
            preview = previewGenerator.Preview(512);
            previewAt = -1f;
        }

        public void NewGame() {
            if (loading) return;
            screen = "Generator"; paused = false; RefreshPreview();
        }

        /// <summary>
        /// Coroutine that generates a world and enters Explore. It returns at once if a run is
        /// already loading. A run id is created only when the settings lack one. For continued
        /// saves, versions below 0.8.0 get island size 10 and baseline 40, and versions below 0.6.0
        /// also get terrainVersion 1. For example, "0.7.2" gets only the first change, while
        /// "0.5.0" gets both. A null or unparsable version skips both.
        /// </summary>
        public IEnumerator GenerateWorld(WorldSettings settings, bool continuing = false) {
            if (loading) yield break;
            if (string.IsNullOrEmpty(settings.worldRunId)) settings.worldRunId = Guid.NewGuid().ToString();
            Version parsed;
            if (continuing && System.Version.TryParse(settings.version, out parsed) && parsed < new Version(0, 8, 0)) {
                settings.islandSize = 10; settings.resourceBaseline = 40;
            }
            if (continuing && settings.version != null && System.Version.TryParse(settings.version, out parsed) && parsed < new Version(0, 6, 0)) settings.terrainVersion = 1;
            // The flag is set before the first yield, so NewGame, ContinueWorld or a second call
            // made during generation backs out.
            loading = true; screen = "Generating"; paused = false;
            yield return world.Generate(new WorldGenerator(settings));
            // `active` is replaced only after generation completes, so the new settings never sit
            // beside a half-built world.
            active = settings;
            timeOfDay = settings.timeOfDay;
            EcologyStart(settings); SurvivorsStart(settings);
            screen = "Explore"; loading = false; orbit = false;
            // A saved camera is restored only when its squared distance from the origin exceeds 1.
            // A zero vector from a save without camera data therefore falls through to the
            // paradise or overview preset.
            if (continuing && settings.cameraPosition.sqrMagnitude > 1f) { world.cameraView.transform.SetPositionAndRotation(settings.cameraPosition, Quaternion.Euler(settings.cameraAngles)); AnglesFromCamera(); }
            else if (settings.paradise) ParadiseCamera();
            else Overview();
            // Autosaves each freshly generated or continued world, except during self-test, which
            // saves explicitly.
            if (!selfTesting) SaveWorld();
        }

        /// <summary>
        /// Snapshots camera, time, ecology and survivor state into `active` and writes it as JSON.
        /// It returns false when no world is active or not ready, or when any step throws, and the
        /// error text goes to `status`. The existing save is first copied to ".bak", and the new
        /// JSON is written to ".tmp" before it replaces the save. A failure while writing therefore
        /// leaves the previous save in place. The upload is queued only after every file step
        /// succeeds.
        /// </summary>
        public bool SaveWorld() {
            if (active == null || !world.ready) return false;
            try {
                // The region selection is stored only while the filter is active. Otherwise null
                // is saved.
                active.sidebarRegion = RegionFilterActive ? sidebarRegion.ToArray() : null;
                active.cameraPosition = world.cameraView.transform.position;
                active.cameraAngles = world.cameraView.transform.eulerAngles;
                // The hour wraps into 0–24, so an ecology hour of 26.5 is saved as 2.5.
                active.timeOfDay = ecology == null ? timeOfDay : ecology.state.hour % 24;
                active.ecology = ecology?.state;
                active.survivors = survivors?.state; active.version = Version;
                string json = JsonUtility.ToJson(active, false);
                if (File.Exists(savePath)) File.Copy(savePath, savePath + ".bak", true);
                File.WriteAllText(savePath + ".tmp", json);
                File.Copy(savePath + ".tmp", savePath, true);
                File.Delete(savePath + ".tmp");
                status = "World and camera saved.";
                QueueAutomaticSaveUpload(json);
                return true;
            } catch (Exception e) { status = "Could not save: " + e.Message; return false; }
        }

        /// <summary>
        /// Reads the save and starts generation as a coroutine in continue mode. A missing file,
        /// unreadable JSON, a schema other than 1 or a mode not in Modes ends in a status message
        /// instead of a generation run.
        /// </summary>
        public void ContinueWorld() {
            if (loading) return;
            try {
                var saved = JsonUtility.FromJson<WorldSettings>(File.ReadAllText(savePath));
                if (saved == null || saved.schema != 1 || Array.IndexOf(Modes, saved.mode) < 0) throw new Exception("Unsupported world save.");
                StartCoroutine(GenerateWorld(saved, true));
            } catch (Exception e) { status = "Could not continue: " + e.Message; }
        }

        /// <summary>
        /// Orbits the island centre at terrain height. The fixed camera offset is multiplied by the
        /// generator's LinearScale, so a scale of 0.5 places the camera at (1200, 1100, -1350).
        /// orbitDistance is measured afterwards, so scroll zoom continues from the real distance.
        /// </summary>
        public void Overview() {
            cameraLocked = false;
            orbitPoint = new Vector3(0f, world.generator.Height(0f, 0f), 0f);
            world.cameraView.transform.position = new Vector3(2400f, 2200f, -2700f) * world.generator.LinearScale;
            world.cameraView.transform.LookAt(orbitPoint);
            AnglesFromCamera();
            orbitDistance = Vector3.Distance(world.cameraView.transform.position, orbitPoint);
        }

        /// <summary>
        /// Places the camera just inside the generator's boundary point: 87% of its x and z, and 65
        /// units above the terrain there. It looks toward a point 35% of the way out at height 80.
        /// For a boundary of (1000, -500), the camera sits at (870, h+65, -435) and looks at (350,
        /// 80, -175).
        /// </summary>
        public void CoastView() {
            cameraLocked = false;
            if (world.generator == null) return;
            Vector2 boundary = world.generator.Boundary(-1.05f);
            var pos = new Vector3(boundary.x * 0.87f, 0f, boundary.y * 0.87f);
            pos.y = world.generator.Height(pos.x, pos.z) + 65f;
            world.cameraView.transform.position = pos;
            Vector3 point = new Vector3(pos.x * 0.35f, 80f, pos.z * 0.35f);
            world.cameraView.transform.LookAt(point);
            AnglesFromCamera();
            orbit = false;
        }

        /// <summary>
        /// Scans a grid from -1100 to 980 in steps of 160, 14 positions per axis, for the first
        /// point where Biome returns 4. The inner break ends the row, and the outer condition on
        /// `found` stops the scan. If no point matches, p stays at the origin, and the camera is
        /// offset from y 0 rather than from terrain height.
        /// </summary>
        public void ForestView() {
            cameraLocked = false;
            if (world.generator == null) return;
            Vector3 p = Vector3.zero;
            bool found = false;
            for (int x = -1100; x <= 1100 && !found; x += 160) {
                for (int z = -1100; z <= 1100; z += 160) {
                    if (world.generator.Biome(x, z) == 4) {
                        p = new Vector3(x, world.generator.Height(x, z), z);
                        found = true;
                        break;
                    }
                }
            }
            world.cameraView.transform.position = p + new Vector3(70f, 45f, -100f);
            world.cameraView.transform.LookAt(p + Vector3.up * 12f);
            AnglesFromCamera();
            orbit = false;
        }

        /// <summary>
        /// The town's 2D position maps x to world x and y to world z. The camera is offset from the
        /// ground point there.
        /// </summary>
        public void RuinsView() {
            cameraLocked = false;
            if (world.generator == null) return;
            Vector2 town = world.generator.TownPosition;
            Vector3 p = new Vector3(town.x, world.generator.Height(town.x, town.y), town.y);
            world.cameraView.transform.position = p + new Vector3(280f, 170f, -330f);
            world.cameraView.transform.LookAt(p + Vector3.up * 10f);
            AnglesFromCamera();
            orbit = false;
        }

        /// <summary>
        /// eulerAngles reports x in [0, 360), so values above 180 are shifted to negative. For
        /// example, 350 becomes -10, which matches the ±85 pitch clamp used by mouse look.
        /// </summary>
        void AnglesFromCamera() {
            Vector3 e = world.cameraView.transform.eulerAngles;
            yaw = e.y;
            pitch = e.x > 180f ? e.x - 360f : e.x;
        }

        /// <summary>
        /// Per-frame input and simulation. The frame on which the animation preview closed is
        /// skipped, so its closing input is not handled a second time. HUD, ecology, survivor and
        /// notable updates run before the pause check, so they are still called while paused.
        /// Escape is handled in priority order: text focus, then the incident panel, then the world
        /// menu, and only then the pause toggle. Pausing triggers a save.
        /// </summary>
        void Update() {
            if (animationPreviewOpen || animationPreviewClosedFrame == Time.frameCount) return;
            if (AcceptLiveInput && BoundDown("fullscreen")) SetFullscreen(!Fullscreen);
            HudUpdate();
            EcologyUpdate(); SurvivorsUpdate(); NotableUpdate();
            if (notablePopupOpen) return;
            if (relationshipWebOpen) {
                if (AcceptLiveInput && Input.GetKeyDown(KeyCode.Escape)) relationshipWebOpen = false;
                return;
            }
            // Fires the refresh that GeneratorGUI delays by 0.25 s after each keystroke in the
            // seed field.
            if (previewAt > 0f && Time.unscaledTime > previewAt) RefreshPreview();
            if (screen != "Explore" || loading || arrivalOpen) return;
            // An Escape that already cancelled a region selection this frame does not also toggle
            // pause.
            if (AcceptLiveInput && regionCancelledFrame != Time.frameCount && Input.GetKeyDown(KeyCode.Escape)) {
                if (TextEntryFocused) { GUIUtility.keyboardControl = 0; return; }
                if (incidentOpen) { incidentOpen = false; return; }
                if (worldMenuOpen) { worldMenuOpen = false; return; }
                paused = !paused;
                if (paused && !selfTesting) SaveWorld();
            }
            if (paused) return;
            UpdateExplorerCamera();
        }

        /// <summary>
        /// Rotates the planar key input by the camera rotation, adds world-up movement, and clamps
        /// the length to 1, so diagonals are not faster. Keys (1,1) with identity rotation give
        /// (1,0,1), length 1.414, which is clamped to (0.707, 0, 0.707).
        /// </summary>
        public static Vector3 CameraTravel(Quaternion rotation, Vector2 keys, float vertical) {
            return Vector3.ClampMagnitude(rotation * new Vector3(keys.x, 0f, keys.y) + Vector3.up * vertical, 1f);
        }

        bool CameraPointerClear() {
            // Mouse coordinates start bottom-left and GUI coordinates start top-left, so y is
            // flipped before the HUD hit test.
            return !HudBlocksScreenPoint(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
        }

        /// <summary>
        /// Handles free and locked camera input. In locked mode, any movement key unlocks the
        /// camera. Otherwise, orbit keys turn it at 45°/s, mouse look adds to that, and the frame
        /// ends after ChangeLockedView. In free mode, each manual input clears `following`.
        /// </summary>
        void UpdateExplorerCamera() {
            if (!AcceptLiveInput || regionDragging) return;
            // Releasing pan always ends a ground grab, even when the pointer is over the HUD.
            if (!BoundHeld("pan")) groundGrabActive = false;
            bool pointerClear = CameraPointerClear();
            if (!pointerClear || TextEntryFocused) return;
            if (UpdateGroundGrab()) return;
            if (cameraLocked) {
                if (BoundAxis("right", "left") != 0f || BoundAxis("forward", "back") != 0f || BoundHeld("up") || BoundHeld("down")) cameraLocked = false;
                else {
                    float localOrbit = (BoundHeld("orbitRight") ? 1f : 0f) - (BoundHeld("orbitLeft") ? 1f : 0f);
                    localOrbit *= 45f * Time.unscaledDeltaTime;
                    float localTilt = 0f;
                    if (BoundHeld("look")) { localOrbit += Input.GetAxis("Mouse X") * 2.5f; localTilt = -Input.GetAxis("Mouse Y") * 2f; }
                    ChangeLockedView(localOrbit, localTilt, Input.mouseScrollDelta.y); return;
                }
            }
            if (BoundHeld("look") && pointerClear) { following = false;
                yaw += Input.GetAxis("Mouse X") * 2.5f; pitch = Mathf.Clamp(pitch - Input.GetAxis("Mouse Y") * 2f, -85f, 85f);
                world.cameraView.transform.rotation = Quaternion.Euler(pitch, yaw, 0f); }
            float scroll = pointerClear ? Input.mouseScrollDelta.y : 0f;
            if (Mathf.Abs(scroll) > 0.001f) { following = false;
                // Orbit zoom multiplies the distance by 0.82 per scroll unit, clamped to 5–6500.
                // With distance 1000, scroll 1 gives 820 and scroll -1 gives about 1220.
                if (orbit) { orbitDistance = Mathf.Clamp(orbitDistance * Mathf.Pow(0.82f, scroll), 5f, 6500f);
                    world.cameraView.transform.position = orbitPoint - world.cameraView.transform.forward * orbitDistance; }
                else { float scrollRange = 25f; if (Physics.Raycast(world.cameraView.ViewportPointToRay(new Vector3(0.5f, 0.5f)), out RaycastHit scrollHit, 10000f)) scrollRange = scrollHit.distance;
                    float scrollStep = Mathf.Clamp(scrollRange * 0.18f, 1f, 450f) * scroll;
                    world.cameraView.transform.position += world.cameraView.transform.forward * scrollStep; }
            }

            Vector2 keys = new Vector2(BoundAxis("right", "left"), BoundAxis("forward", "back"));
            float vertical = (BoundHeld("up") ? 1f : 0f) - (BoundHeld("down") ? 1f : 0f);
            Vector3 direction = CameraTravel(world.cameraView.transform.rotation, keys, vertical);
            if (direction.sqrMagnitude > 0f) { following = false;
                float speed = CameraMovementSpeed(ViewingDistance());
                // The frame time is capped at 0.1 s, so a long frame cannot fling the camera. In
                // orbit mode, the pivot moves with the camera to keep their offset.
                Vector3 move = direction * speed * Mathf.Min(Time.unscaledDeltaTime, 0.1f);
                if (orbit) orbitPoint += move;
                world.cameraView.transform.position += move;
                RefreshCameraFocus();
            }
            bool orbitKey = BoundHeld("orbitLeft") || BoundHeld("orbitRight");
            if (orbitKey) { following = false;
                // The focus is captured only on the first frame of an orbit-key press and then
                // held, so the camera circles a fixed point.
                if (!orbitKeyHeld) RefreshCameraFocus();
                float keyboardYaw = ((BoundHeld("orbitRight") ? 1f : 0f) - (BoundHeld("orbitLeft") ? 1f : 0f)) * 45f * Time.unscaledDeltaTime;
                OrbitFocus(keyboardYaw);
            }
            orbitKeyHeld = orbitKey;
            if (!orbitKey) RefreshCameraFocus();
            ConstrainCamera();
            // LookAt runs after ConstrainCamera, so the view aims at the focus from the clamped
            // position.
            if (orbitKey) { world.cameraView.transform.LookAt(cameraFocus); AnglesFromCamera(); }
        }

        /// <summary>
        /// Clamps x and z to ±6500, and y between max(2, terrain height + 0.6) and 4500. With a
        /// terrain height of -10 the floor is 2. With a height of 50 it is 50.6.
        /// </summary>
        void ConstrainCamera() {
            Vector3 p = world.cameraView.transform.position; p.x = Mathf.Clamp(p.x, -6500f, 6500f); p.z = Mathf.Clamp(p.z, -6500f, 6500f);
            p.y = Mathf.Clamp(p.y, Mathf.Max(2f, world.generator.Height(p.x, p.z) + 0.6f), 4500f);
            world.cameraView.transform.position = p;
        }

        /// <summary>
        /// Saves the active world on quit, except during self-test.
        /// </summary>
        void OnApplicationQuit() { analysisQuitting = true; if (!selfTesting && active != null) SaveWorld(); }
        Texture2D Tint(Color c) { var t = new Texture2D(1, 1); t.SetPixel(0, 0, c); t.Apply(); return t; }

        /// <summary>
        /// Builds every GUIStyle once. It is called from OnGUI because GUI.skin is only usable
        /// there. heading, small and selected copy their base style's values when created.
        /// </summary>
        private void Styles() {
            if (styled) return;
            styled = true;
            panelTex = Tint(new Color(0.045f, 0.12f, 0.145f, 0.96f));
            buttonTex = Tint(new Color(0.12f, 0.25f, 0.28f));
            selectedTex = Tint(new Color(0.75f, 0.83f, 0.64f));
            panel = new GUIStyle(GUI.skin.box) { padding = new RectOffset(26, 26, 23, 23) };
            panel.normal.background = panelTex;
            title = new GUIStyle(GUI.skin.label) { fontSize = 40, fontStyle = FontStyle.Bold, wordWrap = true };
            title.normal.textColor = new Color(0.95f, 0.96f, 0.87f);
            heading = new GUIStyle(title) { fontSize = 23 };
            text = new GUIStyle(GUI.skin.label) { fontSize = 17, wordWrap = true };
            text.normal.textColor = new Color(0.88f, 0.93f, 0.89f);
            small = new GUIStyle(text) { fontSize = 14 };
            small.normal.textColor = new Color(0.64f, 0.76f, 0.76f);
            button = new GUIStyle(GUI.skin.button) { fontSize = 17, padding = new RectOffset(16, 16, 12, 12), wordWrap = true };
            button.normal.background = buttonTex;
            button.normal.textColor = Color.white;
            selected = new GUIStyle(button);
            selected.normal.background = selectedTex;
            selected.normal.textColor = new Color(0.07f, 0.17f, 0.14f);
            input = new GUIStyle(GUI.skin.textField) { fontSize = 19, padding = new RectOffset(12, 12, 10, 10) };
        }
        bool Btn(string label, params GUILayoutOption[] options) { return GUILayout.Button(label, button, options); }
        /// <summary>
        /// Inside a person text scope, text goes through LinkedText instead of a plain label.
        /// </summary>
        void Label(string t) { if (personTextScope) LinkedText(t, text); else GUILayout.Label(t, text); }
        void Small(string t) { if (personTextScope) LinkedText(t, small); else GUILayout.Label(t, small); }

        /// <summary>
        /// Scales the GUI to a 1600×900 reference using the smaller ratio, so the whole layout
        /// fits. 1920×1080 gives 1.2 and a logical area of 1600×900. 2560×1080 also gives 1.2, with
        /// a logical area of about 2133×900. The animation preview, arrival and environment
        /// overlays replace the normal screen and return early.
        /// </summary>
        void OnGUI() {
            Styles();
            scale = Mathf.Min(Screen.width / 1600f, Screen.height / 900f);
            GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one * scale);
            float w = Screen.width / scale, h = Screen.height / scale;
            if (animationPreviewOpen) { DrawAnimationPreview(w, h); return; }
            if (screen == "Explore" && arrivalOpen) { ArrivalGUI(w, h); return; }
            if (screen == "Generator" && environmentOpen) { EcologyGUI(w, h); return; }
            if (screen == "Title") {
                GUILayout.BeginArea(new Rect(80f, h / 2f - 290f, 540f, 580f), panel);
                Small("HARBOR KITE  /  WORLD EXPLORER");
                GUILayout.Label("COMMON\nGROUND", title);
                Label("An island before the story.");
                GUILayout.Space(20f);
                // New Game needs an idle, ready world, and Continue also needs the save file. The
                // last GUI.enabled assignment turns controls back on for the remaining buttons.
                GUI.enabled = !loading && world.ready;
                if (Btn("New Game")) NewGame();
                GUI.enabled = world.ready && File.Exists(savePath);
                if (Btn("Continue")) ContinueWorld();
                GUI.enabled = true;
                if (Btn("Animation preview")) OpenAnimationPreview();
                if (Btn("Settings")) OpenSettings();
                if (Btn("Exit")) Application.Quit();
                Small("Survivor foundation · v0.10.3 · Starts uninhabited");
                Small(status);
                GUILayout.EndArea();
            } else if (screen == "Generator") {
                GeneratorGUI(w, h);
            } else if (screen == "Generating") {
                GUILayout.BeginArea(new Rect(w / 2f - 300f, h / 2f - 110f, 600f, 220f), panel);
                GUILayout.Label("Generating your island", heading);
                Label(Mathf.RoundToInt(world.progress * 100f) + "% · terrain, water, vegetation and landmarks");
                Small("The 3D world uses the same seed and biome map as your preview.");
                GUILayout.EndArea();
            } else if (screen == "Explore") {
                ExploreGUI(w, h);
            } else if (screen == "Settings") {
                DrawSettingsMenu(w, h);
            }
        }

        /// <summary>
        /// Draws the generator controls and the preview map. Typing in the seed field only
        /// schedules a refresh 0.25 s later. The size slider, mode buttons, exclusion toggle and
        /// Randomize button refresh at once.
        /// </summary>
        void GeneratorGUI(float w, float h) {
            GUILayout.BeginArea(new Rect(45f, 35f, 530f, h - 70f), panel);
            GUILayout.Label("Shape the island", title);
            Small(islandSize + " km² · Uninhabited · Deterministic world seed");
            scroll = GUILayout.BeginScrollView(scroll);
            GUILayout.Space(18f);
            Label("Seed");
            string typed = GUILayout.TextField(seedText, input);
            if (typed != seedText) { seedText = typed; previewAt = Time.unscaledTime + 0.25f; }
            // A random seed is the first 12 hex characters of a new GUID.
            if (Btn("Randomize seed")) { seedText = Guid.NewGuid().ToString("N").Substring(0, 12); RefreshPreview(); }
            GUILayout.Space(14f);
            Label("Island size: " + islandSize + " / 10");
            // The slider value is rounded to a whole size from 1 to 10. The managed target shown
            // is five people per unit, so size 10 reads 50.
            int wanted = Mathf.RoundToInt(GUILayout.HorizontalSlider(islandSize, 1f, 10f));
            if (wanted != islandSize) { islandSize = wanted; RefreshPreview(); }
            Small(islandSize + " km² · " + (islandSize * 5) + "-person managed resource target. 10 is the original island area.");
            GUILayout.Space(14f);

            DrawParadiseGenerator();
            Label("Island type");
            foreach (string value in Modes) {
                bool usable = !excludeRuins || value != "Ruined city";
                GUI.enabled = usable;
                if (GUILayout.Button(value, mode == value ? selected : button)) { mode = value; RefreshPreview(); }
            }
            GUI.enabled = true;
            GUILayout.Space(12f);
            bool newExcludeRuins = GUILayout.Toggle(excludeRuins, "  Exclude ruined islands entirely", text);
            // Turning exclusion on while "Ruined city" is chosen switches the mode to "Random", so
            // the draft never keeps a disabled choice.
            if (newExcludeRuins != excludeRuins) { excludeRuins = newExcludeRuins; if (excludeRuins && mode == "Ruined city") mode = "Random"; RefreshPreview(); }
            Small("Random: 2% ruined islands; the remaining seeds split among tropical, temperate and cold. Exclusion removes ruins from both random and manual choices.");
            if (Btn("World-system settings")) environmentOpen = true;
            GUILayout.EndScrollView();
            GUILayout.FlexibleSpace();
            GUILayout.Label("Preview: " + draft.resolved, heading);
            // Refreshes first, so a pending seed edit is applied. It then passes a JSON copy of
            // draft, so further editing cannot change the settings being generated.
            if (Btn("Generate World")) { RefreshPreview(); StartCoroutine(GenerateWorld(JsonUtility.FromJson<WorldSettings>(JsonUtility.ToJson(draft)))); }
            if (Btn("Back to title")) screen = "Title";
            GUILayout.EndArea();

            // The map is square, with a side of the smaller of the free width and height.
            // ScaleToFit keeps the preview undistorted.
            Rect mapRect = new Rect(615f, 55f, Mathf.Min(w - 655f, h - 170f), Mathf.Min(w - 655f, h - 170f));
            GUI.DrawTexture(mapRect, preview, ScaleMode.ScaleToFit);
            GUI.Label(new Rect(mapRect.x, mapRect.yMax + 8f, w - mapRect.x - 45f, 38f), "North ↑ · " + previewGenerator.Landform + " · " + previewGenerator.FreshwaterLayout, small);
            GUILayout.BeginArea(new Rect(mapRect.x, mapRect.yMax + 42f, w - mapRect.x - 45f, 60f));
            GUILayout.BeginHorizontal();
            foreach (string[] entry in new[] { new[] { "Shore", "sand" }, new[] { "Grassland", "grass" }, new[] { "Forest", "forest" }, new[] { "Rock / snow", "rock" }, new[] { "Freshwater", "water" }, new[] { "Ruins", "ruin" } })
                GUILayout.Label(entry[0], small);
            GUILayout.EndHorizontal();
            GUILayout.EndArea();
        }

        /// <summary>
        /// Draws the HUD and routine monitor, and the pause menu when paused. Returning to the
        /// title and exiting both save first.
        /// </summary>
        void ExploreGUI(float w, float h) {
            CleanHudGUI(w, h);
            DrawRoutineMonitor(w, h);
            if (paused) {
                GUILayout.BeginArea(new Rect(w / 2f - 280f, h / 2f - 215f, 560f, 430f), panel);
                GUILayout.Label("World paused", title);
                DisplayButton();
                if (Btn("Settings and controls")) OpenSettings();
                if (Btn("Resume exploring")) paused = false;
                if (Btn("Save world")) SaveWorld();
                if (Btn("Return to title")) { SaveWorld(); screen = "Title"; paused = false; }
                if (Btn("Exit")) { SaveWorld(); Application.Quit(); }
                GUILayout.EndArea();
            }
        }

        /// <summary>
        /// Renders the world camera into a 1600×900 render texture and writes it as PNG. The camera
        /// target and the active render texture are restored afterwards, and both textures are
        /// released.
        /// </summary>
        public void CaptureWorld(string path) {
            var camera = world.cameraView;
            var shot = new RenderTexture(1600, 900, 24);
            camera.targetTexture = shot; camera.Render();
            var old = RenderTexture.active; RenderTexture.active = shot;
            var png = new Texture2D(1600, 900, TextureFormat.RGB24, false);
            png.ReadPixels(new Rect(0, 0, 1600, 900), 0, 0); png.Apply();
            File.WriteAllBytes(path, png.EncodeToPNG());
            camera.targetTexture = null; RenderTexture.active = old; Destroy(png); shot.Release(); Destroy(shot);
        }

        /// <summary>
        /// Self-test coroutine. It redirects savePath into the output folder, so the regular save
        /// is not touched. For each of the four modes, it writes a 2D preview, generates the world,
        /// and captures an overview plus a coast or ruins view. It then requires a ready world with
        /// at least one tree and no Animator components. Finally it saves, reloads the file and
        /// compares generator fingerprints. Any failure throws and ends the coroutine, so the
        /// validation file is written and the app quits only after all four pass.
        /// </summary>
        IEnumerator SelfTest(string folder) {
            Directory.CreateDirectory(folder);
            savePath = Path.Combine(folder, "selftest-world.json");
            int completed = 0;
            foreach (string biome in new[] { "Tropical", "Temperate", "Cold", "Ruined city" }) {
                var settings = new WorldSettings { seed = "WorldReview-" + biome, mode = biome };
                var generator = new WorldGenerator(settings);
                File.WriteAllBytes(Path.Combine(folder, biome.Replace(' ', '-') + "-2d.png"), generator.Preview(512).EncodeToPNG());
                yield return GenerateWorld(settings, false);
                Overview(); yield return null;
                CaptureWorld(Path.Combine(folder, biome.Replace(' ', '-') + "-3d.png"));
                if (biome == "Ruined city") { RuinsView(); yield return null; CaptureWorld(Path.Combine(folder, "ruins-close.png")); }
                else { CoastView(); yield return null; CaptureWorld(Path.Combine(folder, biome + "-coast.png")); }
                if (!world.ready || world.trees < 1 || world.contents.GetComponentsInChildren<Animator>().Length != 0) throw new Exception("Environment validation failed");
                // GenerateWorld skips autosave while self-testing, so the save used for the
                // continue check is written here.
                SaveWorld();
                var continued = new WorldGenerator(JsonUtility.FromJson<WorldSettings>(File.ReadAllText(savePath)));
                if (continued.Fingerprint() != generator.Fingerprint()) throw new Exception("Save/continue seed mismatch");
                completed++;
            }
            var validation = new ExplorerValidation { worlds = completed, survivors = 0, saveContinue = true, ruinsWeightPercent = 2, version = Version };
            File.WriteAllText(Path.Combine(folder, "runtime-validation.json"), JsonUtility.ToJson(validation, true));
            Debug.Log("EXPLORER_RUNTIME_TEST_OK"); Application.Quit();
        }

        /// <summary>
        /// Any mode other than Windowed counts as fullscreen, including borderless full-screen
        /// window.
        /// </summary>
        public bool Fullscreen {
            get {
                return Screen.fullScreenMode != FullScreenMode.Windowed;
            }
        }

        /// <summary>
        /// Applies the stored window size and fullscreen flag, defaulting to a 1600×900 window.
        /// remember is false, so applying the preference does not rewrite it.
        /// </summary>
        void LoadDisplayPreference() {
            if (selfTesting) return;
            windowWidth = PlayerPrefs.GetInt("TelneMex.WindowWidth", 1600);
            windowHeight = PlayerPrefs.GetInt("TelneMex.WindowHeight", 900);
            SetFullscreen(PlayerPrefs.GetInt("TelneMex.Fullscreen", 0) == 1, false);
        }

        /// <summary>
        /// When entering fullscreen from a windowed state, the current window size is recorded so
        /// leaving fullscreen can restore it. Fullscreen uses the display's current resolution as a
        /// full-screen window. Windowed mode is at least 800×600. The choice is written to
        /// PlayerPrefs only when remember is true and no self-test is running.
        /// </summary>
        public void SetFullscreen(bool enabled, bool remember = true) {
            if (enabled) {
                if (!Fullscreen) { windowWidth = Screen.width; windowHeight = Screen.height; }
                Resolution display = Screen.currentResolution;
                Screen.SetResolution(display.width, display.height, FullScreenMode.FullScreenWindow);
            } else {
                Screen.SetResolution(Mathf.Max(800, windowWidth), Mathf.Max(600, windowHeight), FullScreenMode.Windowed);
            }
            if (remember && !selfTesting) {
                PlayerPrefs.SetInt("TelneMex.Fullscreen", enabled ? 1 : 0);
                PlayerPrefs.SetInt("TelneMex.WindowWidth", windowWidth);
                PlayerPrefs.SetInt("TelneMex.WindowHeight", windowHeight);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// The button label shows the opposite mode and the key bound to "fullscreen".
        /// </summary>
        void DisplayButton() {
            if (Btn(Fullscreen ? "Switch to windowed · " + KeyLabel("fullscreen") : "Switch to full screen · " + KeyLabel("fullscreen")))
                SetFullscreen(!Fullscreen);
        }
    }
}
