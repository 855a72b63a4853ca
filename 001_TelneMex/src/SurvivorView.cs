/*
 * Builds and updates the scene objects for the survivor simulation held in app.survivors. While
 * the screen is "Explore", each Update gives any new person an actor and a carried torch, one time
 * each. It then moves every actor to its person's position on the terrain, turns it, and builds a
 * view for each structure id not yet built. The dictionaries keyed by id keep every object created
 * here. Objects are hidden rather than destroyed when their person is gone. OnGUI draws name
 * labels for the selected and hovered survivors, and a left click on a label selects that person.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TelneMex
{
    public class SurvivorView : MonoBehaviour
    {
        /// <summary>
        /// Every method reads app. Refresh and RefreshStructures use app.survivors.state without a
        /// null check, so app.survivors must be set before they run, and Update checks this before
        /// calling them.
        /// </summary>
        public ExplorerApp app;
        /// <summary>
        /// Maps a person id to the root object of that person's actor. Entries are added once per
        /// id and never removed, so an actor whose person is gone stays in the map and is only
        /// hidden.
        /// </summary>
        readonly Dictionary<int, GameObject> actors = new Dictionary<int, GameObject>();
        readonly HashSet<int> shelters = new HashSet<int>();
        /// <summary>
        /// Maps a person id to that person's carried torch instance, created the first time the
        /// person is alive and holds a torch.
        /// </summary>
        readonly Dictionary<int, GameObject> heldTorches = new Dictionary<int, GameObject>();
        /// <summary>
        /// Holds structure ids that already have a view. An id is added before its view is built,
        /// so each structure is processed at most once.
        /// </summary>
        readonly HashSet<int> builtStructures = new HashSet<int>();

        /// <summary>
        /// Returns the rendered position once an actor exists, or the simulation position before
        /// the first Refresh; OnGUI uses this to anchor labels.
        /// </summary>
        public Vector3 VisualPosition(Person p)
        {
            return actors.TryGetValue(p.id, out var actor) ? actor.transform.position : p.position;
        }

        public void Refresh()
        {
            foreach (var p in app.survivors.state.people)
            {
                // Refresh runs every frame from Update, so people who already have an actor are
                // skipped and only new ids are built.
                if (actors.ContainsKey(p.id)) continue;
                // A null modelKey falls back to the default character path. If the resource fails
                // to load, prefab is null and a capsule is used below.
                var prefab = Resources.Load<GameObject>(p.modelKey ?? "Synty/Characters/SK_Character_Tourist");
                var root = new GameObject(p.name);
                root.transform.SetParent(transform);
                // The capsule primitive is created at the scene root, so it is parented explicitly
                // and its local position is zeroed for both branches.
                var model = prefab == null ? GameObject.CreatePrimitive(PrimitiveType.Capsule) : Instantiate(prefab, root.transform);
                model.transform.SetParent(root.transform, false);
                model.transform.localPosition = Vector3.zero;
                var animator = model.GetComponent<Animator>();
                if (animator != null)
                {
                    // Root motion is turned off because Update sets the root's position itself.
                    // AlwaysAnimate keeps the pose updating when the actor is off camera.
                    // Update(0f) makes the controller evaluate at once, on the frame the model is
                    // created.
                    animator.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("SurvivorLocomotion");
                    var action = model.AddComponent<SurvivorActionAnimator>();
                    action.app = app;
                    action.person = p.id;
                    animator.applyRootMotion = false;
                    animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
                    animator.Update(0f);
                }
                var renderers = model.GetComponentsInChildren<Renderer>();
                // A null modelKey counts as empty here, so the default tourist model is recoloured
                // and only keys starting with "SurvivorModels" keep their own materials.
                if (!(p.modelKey ?? "").StartsWith("SurvivorModels"))
                {
                    // p.palette % 3 picks the suffix, for example palette 4 gives "CityPaletteB".
                    var palette = Resources.Load<Material>("CityPalette" + new[] { "A", "B", "C" }[p.palette % 3]);
                    // Every material slot gets the same palette material, and the slot count stays
                    // the same.
                    foreach (var r in renderers) r.sharedMaterials = r.sharedMaterials.Select(m => palette).ToArray();
                }
                foreach (var skinned in model.GetComponentsInChildren<SkinnedMeshRenderer>())
                {
                    // The local bounds are taken from the mesh, and the renderer keeps updating
                    // off screen, so the bounds measured below follow the mesh.
                    skinned.localBounds = skinned.sharedMesh.bounds;
                    skinned.updateWhenOffscreen = true;
                }
                if (renderers.Length > 0)
                {
                    // The bounds of all renderers are merged in world space, and the root still
                    // sits at the world origin here. Scaling makes the model's height equal
                    // bodyHeight, for example measured 1.8 with bodyHeight 1.62 gives a scale of
                    // 0.9. The 0.1 floor avoids dividing by a flat or zero height.
                    var bounds = renderers[0].bounds;
                    foreach (var r in renderers) bounds.Encapsulate(r.bounds);
                    var scale = p.bodyHeight / Mathf.Max(0.1f, bounds.size.y);
                    model.transform.localScale *= scale;
                    model.transform.localScale = Vector3.Scale(model.transform.localScale, new Vector3(p.bodyWidth, 1f, p.bodyWidth));
                    // The world bounds change after scaling, so they are measured again. The model
                    // is then shifted so its lowest point and horizontal centre sit on the root's
                    // origin. This has to happen before the root is moved to the person's
                    // position.
                    bounds = renderers[0].bounds;
                    foreach (var r in renderers) bounds.Encapsulate(r.bounds);
                    model.transform.localPosition -= new Vector3(bounds.center.x, bounds.min.y, bounds.center.z);
                }
                // Removes every collider under the model, the capsule primitive's own included, so
                // the single capsule on the root is the only hit target.
                foreach (var stale in model.GetComponentsInChildren<Collider>()) Destroy(stale);
                // The capsule spans from the feet to the head, for example bodyHeight 1.7 gives
                // its centre at 0.85.
                var actorCollider = root.AddComponent<CapsuleCollider>();
                actorCollider.height = p.bodyHeight;
                actorCollider.radius = 0.4f;
                actorCollider.center = Vector3.up * p.bodyHeight * .5f;
                var hit = root.AddComponent<SurvivorHit>();
                hit.personId = p.id;
                root.transform.position = p.position;
                actors[p.id] = root;
            }
        }

        public GameObject Actor(int id)
        {
            return actors.TryGetValue(id, out var a) ? a : null;
        }

        /// <summary>
        /// If the prefab is missing, no torch entry is stored, so creation is tried again on the
        /// next call. The second loop sets the visibility of every torch from the person's current
        /// state, and a torch whose person Find no longer returns is hidden.
        /// </summary>
        void RefreshHeldTorches()
        {
            foreach (var p in app.survivors.state.people)
            {
                if (!p.hasTorch || p.dead || heldTorches.ContainsKey(p.id)) continue;
                var prefab = Resources.Load<GameObject>("Torches/CarriedTorch");
                if (prefab == null) continue;
                var torch = Instantiate(prefab, transform);
                torch.name = p.name + "'s torch";
                var visual = torch.AddComponent<TorchVisual>();
                visual.app = app;
                visual.person = p.id;
                heldTorches[p.id] = torch;
            }
            foreach (var pair in heldTorches)
            {
                var p = app.survivors.Find(pair.Key);
                pair.Value.SetActive(p != null && p.hasTorch && !p.dead);
            }
        }

        void Update()
        {
            // Leaving the explore screen, or having no simulation, hides every actor.
            if (app.survivors == null || app.screen != "Explore")
            {
                foreach (var actor in actors.Values) actor.SetActive(false);
                return;
            }
            // Hides actors whose person id is no longer in the people list, because the loop below
            // only visits current people.
            foreach (var pair in actors)
                if (!app.survivors.state.people.Exists(p => p.id == pair.Key)) pair.Value.SetActive(false);
            Refresh();
            RefreshHeldTorches();
            foreach (var p in app.survivors.state.people)
            {
                // The indexer cannot miss here, because Refresh just gave every current person an
                // actor.
                var actor = actors[p.id];
                actor.SetActive(!p.dead);
                var moving = p.activeMovement && p.route.Count > 0;
                var target = p.position;
                // Only x and z come from the simulation; the height is read from the terrain
                // generator.
                target.y = app.world.generator.Height(target.x, target.z);
                // The turn uses the flat step from last frame's position to the new one, so the
                // rotation has to be applied before the position is set. The 0.0001 squared
                // threshold (0.01 units) stops LookRotation from getting a near-zero vector. The
                // turn speed uses unscaled time, so it ignores Time.timeScale.
                var step = target - actor.transform.position;
                step.y = 0f;
                if (step.sqrMagnitude > .0001f)
                    actor.transform.rotation = Quaternion.Slerp(actor.transform.rotation, Quaternion.LookRotation(step), Time.unscaledDeltaTime * 8f);
                actor.transform.position = target;
                if (!moving)
                {
                    // Actions keyed "tend-fire", "cook", "treat-water", or any key containing
                    // "fire" count as fire work.
                    var animatingFire = p.activeActionKey == "tend-fire" || p.activeActionKey.Contains("fire") || p.activeActionKey == "cook" || p.activeActionKey == "treat-water";
                    if (animatingFire)
                    {
                        // When a fire is found within 6 units, the actor faces it at once and the
                        // movement turn above is overridden. The 0.01 squared threshold skips
                        // fires that are almost directly underfoot.
                        var fire = app.survivors.NearbyFire(p, 6f);
                        if (fire != null)
                        {
                            var look = fire.position - target;
                            look.y = 0f;
                            if (look.sqrMagnitude > .01f) actor.transform.rotation = Quaternion.LookRotation(look);
                        }
                    }
                }
                var animator = actor.GetComponentInChildren<Animator>();
                // The animator speed is set back to 1 every frame for each actor that has an
                // Animator.
                if (animator != null) animator.speed = 1f;
            }
            // Structures are refreshed after people, on the same explore-only path.
            RefreshStructures();
        }

        void OnGUI()
        {
            // Labels are left out while any overlay, preview, arrival, incident or pause is
            // showing, or when world labels are turned off in settings.
            if (app.animationPreviewOpen || app.screen != "Explore" || app.arrivalOpen || app.paused ||
                app.incidentOpen || app.survivors == null || !CgSettings.Instance.showWorldLabels) return;
            var oldMatrix = GUI.matrix;
            // Labels are placed in raw screen pixels, so the GUI matrix is cleared here and put
            // back at the end.
            GUI.matrix = Matrix4x4.identity;
            // The scale is clamped to 0.6–1.8, for example a setting of 2.0 gives 1.8 and a font
            // size of 25.
            var labelScale = Mathf.Clamp(CgSettings.Instance.worldLabelScale, .6f, 1.8f);
            var style = new GUIStyle(GUI.skin.label)
            {
                fontSize = Mathf.RoundToInt(14 * labelScale),
                fontStyle = FontStyle.Bold,
                alignment = TextAnchor.MiddleCenter
            };
            var visible = app.survivors.state.people
                .Where(p => !p.dead && (p.id == app.selectedPerson || p.id == app.hoveredPerson));
            foreach (var p in visible)
            {
                // The anchor sits 0.7 units above the head. A negative z means the point is behind
                // the camera, and anything beyond 500 is treated as too far for a label.
                var screen = app.world.cameraView.WorldToScreenPoint(VisualPosition(p) + Vector3.up * (p.bodyHeight + .7f));
                if (screen.z < 0 || screen.z > 500) continue;
                // Width is estimated from the character count, for example 12 characters at font
                // 14 give 94, which is raised to the 110 minimum.
                var labelSize = new Vector2(Mathf.Max(110f, p.name.Length * style.fontSize * .56f),
                                            26f * labelScale);
                // The y value is flipped, because screen points count up from the bottom and GUI
                // rects count down from the top.
                var rect = new Rect(screen.x - labelSize.x * .5f, Screen.height - screen.y - labelSize.y * .5f,
                                    labelSize.x, labelSize.y);
                if (app.HudBlocksScreenPoint(rect.center)) continue;
                style.normal.textColor = new Color(.02f, .04f, .04f);
                // The dark copy, drawn one pixel down and right, works as a drop shadow behind the
                // name.
                GUI.Label(new Rect(rect.x + 1, rect.y + 1, rect.width, rect.height), p.name, style);
                style.normal.textColor = p.id == app.selectedPerson ? new Color(1f, .94f, .65f) : Color.white;
                GUI.Label(rect, p.name, style);
                // A left click inside the label selects the person and uses up the event, so other
                // GUI code does not also handle it.
                if (Event.current.type == EventType.MouseDown && Event.current.button == 0 && rect.Contains(Event.current.mousePosition))
                {
                    app.SelectPerson(p.id);
                    Event.current.Use();
                }
            }
            GUI.matrix = oldMatrix;
        }

        /// <summary>
        /// Every part is a cube with its collider removed, so the single box collider added at the
        /// end is the building's only hit volume. It covers the full footprint from the ground to
        /// 2.6 units high.
        /// </summary>
        GameObject BuildParadiseView(StructureRecord s)
        {
            var root = new GameObject(s.name);
            System.Action<string, Vector3, Vector3, Color> part = (name, pos, size, color) =>
            {
                var p = GameObject.CreatePrimitive(PrimitiveType.Cube);
                p.name = name;
                p.transform.SetParent(root.transform, false);
                p.transform.localPosition = pos;
                p.transform.localScale = size;
                Destroy(p.GetComponent<Collider>());
                p.GetComponent<Renderer>().sharedMaterial = ExplorerWorld.ColorMaterial(name, color);
            };
            var wall = new Color(.86f, .84f, .67f);
            var teal = new Color(.12f, .45f, .52f);
            var wood = new Color(.42f, .28f, .16f);
            // A House has a 12 by 12 footprint; the other kinds have 14 by 10.
            float w = s.kind == "House" ? 12 : 14, d = s.kind == "House" ? 12 : 10;
            part("Foundation", new Vector3(0, -.1f, 0), new Vector3(w, .2f, d), wall);
            if (s.kind == "House")
            {
                part("Back wall", new Vector3(0, 1.4f, 5.8f), new Vector3(12, 2.8f, .25f), wall);
                part("Side wall", new Vector3(-5.8f, 1.4f, 0), new Vector3(.25f, 2.8f, 12), wall);
                part("Side wall", new Vector3(5.8f, 1.4f, 0), new Vector3(.25f, 2.8f, 12), wall);
                // Places four beds in a 2 by 2 grid: i 0 gives (-3,-2), 1 gives (3,-2), 2 gives
                // (-3,2) and 3 gives (3,2).
                for (int i = 0; i < 4; i++)
                {
                    var x = i % 2 == 0 ? -3f : 3f;
                    var z = i < 2 ? -2f : 2f;
                    part("Bed frame " + (i + 1), new Vector3(x, .25f, z), new Vector3(1.4f, .5f, 2), wood);
                    part("Mattress " + (i + 1), new Vector3(x, .55f, z), new Vector3(1.35f, .2f, 1.95f), teal);
                    part("Pillow", new Vector3(x, .7f, z + .65f), new Vector3(1, .15f, .4f), Color.white);
                }
                part("Kitchen stove", new Vector3(0, .5f, 3), new Vector3(1.3f, 1, 1), Color.gray);
                part("Sink and tap", new Vector3(-1.5f, .5f, 3), new Vector3(1.2f, 1, 1), teal);
                part("Food cupboard", new Vector3(-3, .8f, 4.8f), new Vector3(1.5f, 1.6f, .8f), wood);
                part("Bathroom privacy wall", new Vector3(3, 1.2f, 0), new Vector3(.15f, 2.4f, 2), wall);
                part("Toilet", new Vector3(4, .35f, 0), new Vector3(.65f, .7f, 1), Color.white);
                part("Wash basin", new Vector3(4, .8f, 1.5f), new Vector3(.8f, .2f, .7f), teal);
                part("Shower", new Vector3(4, .1f, 3), new Vector3(1.4f, .2f, 1.4f), Color.white);
                part("Waste bin", new Vector3(-4.5f, .3f, -4.5f), new Vector3(.6f, .6f, .6f), Color.gray);
            }
            else if (s.kind == "Market")
            {
                for (int i = 0; i < 4; i++)
                {
                    // (i - 1.5) * 2.8 gives x offsets of -4.2, -1.4, 1.4 and 4.2, centred on the
                    // footprint. The first two shelves hold food and the last two hold water.
                    part("Stock shelf", new Vector3((i - 1.5f) * 2.8f, .6f, 1), new Vector3(2.2f, 1.2f, 2), wood);
                    part(i < 2 ? "Food crates" : "Drinking-water crates", new Vector3((i - 1.5f) * 2.8f, 1.5f, 1), new Vector3(1.8f, .5f, 1.5f), i < 2 ? new Color(.9f, .6f, .12f) : teal);
                }
                part("Market canopy", new Vector3(0, 3.6f, 0), new Vector3(w, .3f, d), teal);
            }
            else if (s.kind == "Workshop")
            {
                for (int i = 0; i < 4; i++)
                {
                    part("Work bench", new Vector3((i - 1.5f) * 2.8f, .6f, 0), new Vector3(2.2f, 1.2f, 2), wood);
                    part("Tool rack", new Vector3((i - 1.5f) * 2.8f, 1.6f, 1), new Vector3(1.8f, .2f, .5f), Color.gray);
                }
                part("First-aid cabinet", new Vector3(4, 1, 0), new Vector3(.8f, 2, .8f), Color.white);
                part("Workshop canopy", new Vector3(0, 3.6f, 0), new Vector3(w, .3f, d), wall);
            }
            else
            {
                // RefreshStructures only calls this method for House, Market, Workshop and
                // Commons, so this branch builds Commons. Its six seats sit at x -5 to 5 in steps
                // of 2.
                for (int i = 0; i < 6; i++) part("Shared seating", new Vector3((i - 2.5f) * 2, .3f, 0), new Vector3(1.5f, .6f, 1), wood);
                part("Shared table", new Vector3(0, .8f, 2), new Vector3(8, .2f, 2), wall);
            }
            var c = root.AddComponent<BoxCollider>();
            c.center = Vector3.up * 1.3f;
            c.size = new Vector3(w, 2.6f, d);
            return root;
        }

        /// <summary>
        /// Each call creates its own Standard material, so parts do not share a material.
        /// </summary>
        static GameObject ModelPart(Transform parent, PrimitiveType type, Vector3 position,
                                    Vector3 scale, Color color)
        {
            var go = GameObject.CreatePrimitive(type);
            Destroy(go.GetComponent<Collider>());
            go.transform.SetParent(parent, false);
            go.transform.localPosition = position;
            go.transform.localScale = scale;
            go.GetComponent<Renderer>().material = new Material(Shader.Find("Standard")) { color = color };
            return go;
        }

        /// <summary>
        /// The size grows with the square root of capacity, for example capacity 9 gives width 5
        /// and depth 6. Two side spheres and a wider roof sphere form the rock, and the dark cube
        /// at the front stands for the opening.
        /// </summary>
        GameObject BuildCaveView(StructureRecord cave)
        {
            var root = new GameObject(cave.name);
            float width = 2f + Mathf.Sqrt(cave.occupantCapacity);
            float depth = 3f + Mathf.Sqrt(cave.occupantCapacity);
            Color rock = new Color(.31f, .34f, .34f);
            ModelPart(root.transform, PrimitiveType.Sphere, new Vector3(-width * .5f, 1.2f, 1f),
                      new Vector3(1.5f, 3f, depth), rock);
            ModelPart(root.transform, PrimitiveType.Sphere, new Vector3(width * .5f, 1.2f, 1f),
                      new Vector3(1.5f, 3f, depth), rock);
            ModelPart(root.transform, PrimitiveType.Sphere, new Vector3(0, 2.65f, 1f),
                      new Vector3(width + 2f, 1.8f, depth + 1f), rock);
            ModelPart(root.transform, PrimitiveType.Cube, new Vector3(0, 1f, depth * .55f),
                      new Vector3(width, 2f, .2f), new Color(.05f, .06f, .06f));
            var col = root.AddComponent<BoxCollider>();
            col.center = new Vector3(0, 1.5f, 1f);
            col.size = new Vector3(width + 2f, 3f, depth);
            return root;
        }

        /// <summary>
        /// The capsule is rotated 90 degrees about x so the body lies flat. The head sphere is
        /// reparented under the torso while keeping its world position, so it sits at the torso's
        /// end and follows it.
        /// </summary>
        GameObject BuildRemainsView(StructureRecord body)
        {
            var root = new GameObject(body.name);
            var torso = ModelPart(root.transform, PrimitiveType.Capsule, new Vector3(0, .2f, 0),
                                  new Vector3(.45f, .8f, .4f), new Color(.25f, .29f, .32f));
            torso.name = "Clothed remains";
            torso.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            ModelPart(root.transform, PrimitiveType.Sphere, new Vector3(0, .2f, .85f),
                      Vector3.one * .25f, new Color(.5f, .43f, .36f)).transform.SetParent(torso.transform, true);
            var visual = root.AddComponent<RemainsVisual>();
            visual.app = app;
            visual.structure = body.id;
            var col = root.AddComponent<BoxCollider>();
            col.center = Vector3.up * .2f;
            col.size = new Vector3(.8f, .5f, 2f);
            return root;
        }

        /// <summary>
        /// The Baggage kind gets a case with a handle. Other wreckage picks its shape from a
        /// case-sensitive match of "wing" or "tail" in the name, and anything else becomes a
        /// fuselage.
        /// </summary>
        GameObject BuildWreckageView(StructureRecord wreck)
        {
            var root = new GameObject(wreck.name);
            var metal = new Color(.68f, .71f, .68f);
            if (wreck.kind == "Baggage")
            {
                ModelPart(root.transform, PrimitiveType.Cube, new Vector3(0, .3f, 0),
                          new Vector3(.7f, .6f, .35f), new Color(.21f, .28f, .36f));
                ModelPart(root.transform, PrimitiveType.Cube, new Vector3(0, .65f, 0),
                          new Vector3(.3f, .08f, .1f), Color.black);
                root.AddComponent<BoxCollider>().size = new Vector3(.8f, 1f, .5f);
            }
            else
            {
                if (wreck.name.Contains("wing"))
                {
                    ModelPart(root.transform, PrimitiveType.Cube, new Vector3(0, .4f, 0),
                              new Vector3(7f, .2f, 2f), metal).transform.localRotation =
                        Quaternion.Euler(0f, 18f, 8f);
                }
                else if (wreck.name.Contains("tail"))
                {
                    ModelPart(root.transform, PrimitiveType.Cube, new Vector3(0, 1.8f, 0),
                              new Vector3(.25f, 3.5f, 2f), new Color(.24f, .35f, .48f));
                    ModelPart(root.transform, PrimitiveType.Cube, new Vector3(0, .4f, 0),
                              new Vector3(4f, .2f, 1.5f), metal);
                }
                else
                {
                    ModelPart(root.transform, PrimitiveType.Cylinder, new Vector3(0, 1.2f, 0),
                              new Vector3(2.3f, 4f, 2.3f), metal).transform.localRotation =
                        Quaternion.Euler(90f, 0f, 12f);
                    // Five window panels run along the fuselage side at z from -2.2 to 2.2.
                    for (int i = -2; i <= 2; i++)
                        ModelPart(root.transform, PrimitiveType.Cube, new Vector3(.95f, 1.4f, i * 1.1f),
                                  new Vector3(.1f, .4f, .5f), new Color(.08f, .16f, .2f));
                    ModelPart(root.transform, PrimitiveType.Cube, new Vector3(1.8f, .4f, 0),
                              new Vector3(3f, .14f, 2f), metal);
                }
                // Every non-baggage shape gets the same 5 by 3 by 8 box, centred on the root.
                root.AddComponent<BoxCollider>().size = new Vector3(5f, 3f, 8f);
            }
            return root;
        }

        void RefreshStructures()
        {
            // Survivors flagged for shelter are passed to EnsureShelter every frame, before the
            // structure loop runs.
            foreach (var p in app.survivors.state.people.Where(p => p.shelter)) app.survivors.EnsureShelter(p);
            foreach (var s in app.survivors.state.structures)
            {
                if (builtStructures.Contains(s.id)) continue;
                builtStructures.Add(s.id);
                // Each branch below builds the object for one kind. The shared steps after the
                // chain place it on the terrain and attach its components.
                GameObject tile;
                if (s.kind == "House" || s.kind == "Market" || s.kind == "Workshop" || s.kind == "Commons") tile = BuildParadiseView(s);
                else if (s.kind == "Shelter")
                {
                    tile = new GameObject(s.name);
                    // Builds a triangular prism 2.8 wide, 1.7 high at the ridge and 3 long, from
                    // six vertices and eight triangles. The same mesh is used for the collider.
                    var mesh = new Mesh();
                    mesh.vertices = new[] { new Vector3(-1.4f, 0, -1.5f), new Vector3(1.4f, 0, -1.5f), new Vector3(0, 1.7f, -1.5f),
                                            new Vector3(-1.4f, 0, 1.5f), new Vector3(1.4f, 0, 1.5f), new Vector3(0, 1.7f, 1.5f) };
                    mesh.triangles = new[] { 0, 2, 5, 0, 5, 3, 2, 1, 4, 2, 4, 5, 5, 2, 0, 3, 5, 0, 4, 1, 2, 5, 4, 2 };
                    mesh.RecalculateNormals();
                    tile.AddComponent<MeshFilter>().sharedMesh = mesh;
                    tile.AddComponent<MeshRenderer>();
                    tile.AddComponent<MeshCollider>().sharedMesh = mesh;
                }
                else if (s.kind == "Human remains") tile = BuildRemainsView(s);
                else if (s.kind == "Baggage" || s.kind == "Aircraft wreckage" || s.kind == "Vessel wreckage") tile = BuildWreckageView(s);
                else if (s.kind == "Cave") tile = BuildCaveView(s);
                else if (s.kind == "Escape raft")
                {
                    tile = new GameObject(s.name);
                    // Six planks sit at x = (i - 2.5) * 0.27, from -0.675 to 0.675. A default
                    // cylinder is 2 units tall, so a y scale of 1.8 rotated onto z gives 3.6-unit
                    // planks, which matches the collider length.
                    for (int i = 0; i < 6; i++)
                    {
                        var plank = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                        Destroy(plank.GetComponent<Collider>());
                        plank.transform.SetParent(tile.transform, false);
                        plank.transform.localPosition = new Vector3((i - 2.5f) * .27f, .15f, 0);
                        plank.transform.localScale = new Vector3(.25f, 1.8f, .25f);
                        plank.transform.localRotation = Quaternion.Euler(90, 0, 0);
                        plank.GetComponent<Renderer>().material = new Material(Shader.Find("Standard")) { color = new Color(.35f, .25f, .12f) };
                    }
                    tile.AddComponent<BoxCollider>().size = new Vector3(2, .4f, 3.6f);
                }
                else if (s.kind == "Standing torch")
                {
                    tile = new GameObject(s.name);
                    // A missing prefab leaves an empty root, but the collider and TorchVisual are
                    // still added.
                    var prefab = Resources.Load<GameObject>("Torches/StandingTorch");
                    if (prefab != null) Instantiate(prefab, tile.transform);
                    var col = tile.AddComponent<BoxCollider>();
                    col.center = Vector3.up * .85f;
                    col.size = new Vector3(.35f, 1.8f, .35f);
                    var visual = tile.AddComponent<TorchVisual>();
                    visual.app = app;
                    visual.structure = s.id;
                }
                else if (s.kind == "Campfire")
                {
                    // The tile itself is only a flat cylinder. The logs and flames are separate
                    // children of this view, placed at s.position without the terrain height
                    // correction used for the tile.
                    tile = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                    tile.name = "Campfire site";
                    tile.transform.localScale = new Vector3(1f, .08f, 1f);
                    var logPrefab = Resources.Load<GameObject>("Synty/Nature/SM_Prop_CampFire_01");
                    if (logPrefab != null)
                    {
                        var logs = Instantiate(logPrefab);
                        logs.name = "Campfire logs";
                        logs.transform.SetParent(transform);
                        logs.transform.position = s.position;
                        foreach (var col in logs.GetComponentsInChildren<Collider>()) Destroy(col);
                        var renderers = logs.GetComponentsInChildren<Renderer>();
                        if (renderers.Length > 0)
                        {
                            var bounds = renderers[0].bounds;
                            foreach (var r in renderers) bounds.Encapsulate(r.bounds);
                            // The logs are scaled so their larger horizontal extent becomes about
                            // 1.2 units, for example a 3-unit prop is scaled by 0.4.
                            logs.transform.localScale *= 1.2f / Mathf.Max(.1f, Mathf.Max(bounds.size.x, bounds.size.z));
                        }
                    }
                    var fx = new GameObject("Campfire flames and smoke");
                    fx.transform.SetParent(transform);
                    fx.transform.position = s.position;
                    var visual = fx.AddComponent<CampfireVisual>();
                    visual.app = app;
                    visual.structure = s.id;
                    // Build is called only after app and structure are set.
                    visual.Build();
                }
                else
                {
                    // Any kind not named above becomes a 1.6 by 0.9 by 1 cube.
                    tile = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    tile.name = s.name;
                    tile.transform.localScale = new Vector3(1.6f, .9f, 1f);
                }
                tile.transform.SetParent(transform);
                // A cube is centred on its pivot, so the fallback Storage cube is raised by 0.45,
                // half its 0.9 height, to sit on the ground.
                tile.transform.position = new Vector3(s.position.x, app.world.generator.Height(s.position.x, s.position.z) + (s.kind == "Storage" ? .45f : 0), s.position.z);
                // Only roots that carry their own Renderer get this brown material: the shelter
                // mesh, the campfire cylinder and the fallback cube. Views built from empty roots
                // keep their part colours.
                if (tile.GetComponent<Renderer>() != null)
                    tile.GetComponent<Renderer>().material = new Material(Shader.Find("Standard")) { color = new Color(.38f, .29f, .16f) };
                // The fire visual is added only if the structure has material or fuel at the
                // moment it is built. Views are never rebuilt, so later changes do not add one.
                if (s.materialKg > 0f || s.flammableFuelKg > 0f)
                {
                    var fire = tile.AddComponent<StructureFireVisual>();
                    fire.app = app;
                    fire.structure = s.id;
                }
                if (s.kind == "Shelter")
                {
                    var tierVisual = tile.AddComponent<ShelterTierVisual>();
                    tierVisual.app = app;
                    tierVisual.structure = s.id;
                }
                // Every view, whatever its kind, gets a presence component and a hit component
                // tagged with the structure id.
                var presence = tile.AddComponent<StructurePresence>();
                presence.app = app;
                presence.structure = s.id;
                var hit = tile.AddComponent<StructureHit>();
                hit.structureId = s.id;
            }
        }
    }
}
