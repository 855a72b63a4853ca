using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace TelneMex
{
    /// The user mode: generated terrain, dynamic associations, and defined species.
    public partial class ExplorerApp : MonoBehaviour
    {
        private void DrawRegionOverlay()
        {
            // Drawn only on the repaint event. Frame-begin drawing and one-shot button
            // handling can resolve in different renderer passes and flicker.
            if (Event.current.type != EventType.Repaint) return;
            float HudScale = Mathf.Min(Screen.width / 1600f, Screen.height / 900f);
            if (regionDragging && regionDragged)
            {
                // Drag points are in screen pixels; dividing by HudScale converts them to the
                // scaled GUI space the strokes use.
                Rect screen=Rect.MinMaxRect(Mathf.Min(regionDragStart.x,regionDragEnd.x)/HudScale,Mathf.Min(regionDragStart.y,regionDragEnd.y)/HudScale,Mathf.Max(regionDragStart.x,regionDragEnd.x)/HudScale,Mathf.Max(regionDragStart.y,regionDragEnd.y)/HudScale);
                Color old=GUI.color;GUI.color=new Color(1,1,1,.08f);GUI.DrawTexture(screen,Texture2D.whiteTexture);GUI.color=old;
                UiStroke.Draw(new Vector2(screen.xMin,screen.yMin),new Vector2(screen.xMax,screen.yMin),Color.white,3); UiStroke.Draw(new Vector2(screen.xMax,screen.yMin),new Vector2(screen.xMax,screen.yMax),Color.white,3); UiStroke.Draw(new Vector2(screen.xMax,screen.yMax),new Vector2(screen.xMin,screen.yMax),Color.white,3); UiStroke.Draw(new Vector2(screen.xMin,screen.yMax),new Vector2(screen.xMin,screen.yMin),Color.white,3);
            }
            if (!RegionFilterActive) return;
            for (int i = 0; i < sidebarRegion.Count; i++)
            {
                // The modulo closes the polygon by joining the last corner back to the first.
                Vector2 a = sidebarRegion[i], b = sidebarRegion[(i + 1) % sidebarRegion.Count];
                // Each polygon edge is split into 16 pieces so the outline follows the terrain
                // between corners.
                for (int k = 0; k < 16; k++)
                {
                    Vector2 p = Vector2.Lerp(a, b, k / 16f), q = Vector2.Lerp(a, b, (k + 1) / 16f);
                    // Height is clamped at zero so boundaries over water sit on the surface; the
                    // 0.3 lift keeps the line above the ground.
                    Vector3 s = world.cameraView.WorldToScreenPoint(new Vector3(p.x, Mathf.Max(0, world.generator.Height(p.x, p.y)) + .3f, p.y));
                    Vector3 t = world.cameraView.WorldToScreenPoint(new Vector3(q.x, Mathf.Max(0, world.generator.Height(q.x, q.y)) + .3f, q.y));
                    // On a post-processed screenshot/video, a GUI line added by a later stage
                    // can be tone-cancelled in those same pixels. Draw the selection's ground
                    // boundary with 2D GUI strokes only. It is not a cached handle or a border
                    // description and is re-projected from the current map height each frame.
                    if (s.z > 0 && t.z > 0)
                        UiStroke.Draw(
                            new Vector2(s.x, Screen.height - s.y) / HudScale,
                            new Vector2(t.x, Screen.height - t.y) / HudScale,
                            new Color(1, .95f, .5f), 3);
                }
            }
            if (!peopleOpen) GUI.Box(new Rect(18, hudHeight + 8, 230, 32), "REGION FILTER ACTIVE", hudActive);
        }

        /// Physical structures grouped by function, filtered by the selected region.
        private List<StructureRecord> RegionalStructures()
        {
            // Departed structures never appear, even when they match a search.
            return survivors.state.structures.Where(s => !s.departed && RegionIncludes(s.position) &&
                (string.IsNullOrWhiteSpace(rosterSearch) || StructureSearchText(s).IndexOf(rosterSearch, StringComparison.OrdinalIgnoreCase) >= 0))
                .OrderBy(s => s.kind).ThenBy(s => s.name).ToList();
        }
        // Structure search must not mean "structure kind": only the footprint's
        // identity, occupant, burning/ruined/buried state and its physical holdings
        // are searched. Holdings are useful for reaching a store/granary without
        // making the roster an inventory browser or changing any physical record.
        private string StructureSearchText(StructureRecord s)
        {
            return s.name + " " + s.kind + " " + survivors.Find(s.owner)?.name + " " +
                (s.burning ? "burning fire " : "") + (s.destroyed ? "ruined destroyed " : "") +
                (s.buried ? "buried grave " : "") + string.Join(" ", s.items.Select(i => i.name)) + " " +
                // Edible and drinking-water quantities are recorded here, on the footprint,
                // not as simulated food/water actions.
                string.Join(" ", ecology.state.food.Where(f => f.structureId == s.id && f.kg > 0f).Select(f => f.species)) + " " +
                string.Join(" ", ecology.state.water.Where(w => w.structureId == s.id && w.litres > 0f).Select(w => w.source + " " + w.process));
        }

        private void DrawStructureRoster()
        {
            List<StructureRecord> all = RegionalStructures();
            // An empty list still leaves the group loop below running, which then draws nothing.
            if (all.Count == 0) Small(RegionFilterActive ? "No matching structures in this region." : "No matching structures.");
            foreach (IGrouping<string, StructureRecord> group in all.GroupBy(s => s.kind))
            {
                GUILayout.Space(10); Label(group.Key + " · " + group.Count());
                foreach (StructureRecord s in group)
                    if (GUILayout.Button(s.name + "\n" + (s.destroyed ? "Ruined" : s.burning ? "Burning" : s.lit ? "Lit" : "") + " · " + survivors.StoredMass(s).ToString("0.0") + " kg stored", rowStyle)) SelectStructure(s.id);
            }
        }

        /// Opens the read-only connection explorer. A positive person creates an
        /// explicit person-centred atlas; an explicit zero starts as a clutter-free
        /// settlement-wide picture. No setting is stored in the world state or used
        /// by a simulation decision.
        public void OpenRelationshipWeb(int person = 0)
        {
            relationshipWebOpen = true; ecologyRunning = false; worldMenuOpen = false;
            // With no explicit person, the selected person is used, then the first person, then 0
            // when nobody exists.
            webFocus = person > 0 ? person : SelectedPerson?.id ?? survivors.state.people.FirstOrDefault()?.id ?? 0;
            webFocused = person > 0;
            // Clearing the cache key forces the next PrepareWeb to rebuild.
            webSelection = survivors.Find(webFocus); webSelectedLink = null; webCacheKey = ""; webCentre = true;
            GUIUtility.keyboardControl = 0;
        }

        private bool WebMatches(WebLink l)
        {
            switch (webFilter)
            {
                case 1: return new[] { l.ab, l.ba }.Any(b => b != null && b.friendship >= 25f && b.trust >= 50f);
                case 2: return new[] { l.ab, l.ba }.Any(b => b != null && (b.trust < 35f || b.resentment >= 60f));
                case 3: return l.cooperation != "No agreement";
                case 4: return !string.IsNullOrEmpty(l.family) || !string.IsNullOrEmpty(l.care);
                default: return true;
            }
        }

        private List<WebLink> CollectWebLinks(List<Person> people)
        {
            var links = new List<WebLink>();
            for (int i = 0; i < people.Count; i++)
                for (int k = i + 1; k < people.Count; k++)
                {
                    Person a = people[i], b = people[k];
                    Bond ab = a.relationships.Find(r => r.other == b.id), ba = b.relationships.Find(r => r.other == a.id);
                    bool allied = survivors.Allied(a.id, b.id);
                    // Pairs with no bond in either direction and no alliance get no link at all,
                    // even before the filter.
                    if (ab == null && ba == null && !allied) continue;
                    string family = string.Join(" / ", new[] { ab?.family, ba?.family }.Where(t => !string.IsNullOrEmpty(t)).Distinct());
                    string care = string.Join(" / ", new[] { ab?.careRole, ba?.careRole }.Where(t => !string.IsNullOrEmpty(t)).Distinct());
                    string cooperation = survivors.CooperationStanding(a, b);
                    // Standing is asked in both orders because it may be directional; the reverse
                    // is used only when the forward reading has no agreement.
                    if (cooperation == "No agreement") cooperation = survivors.CooperationStanding(b, a);
                    var link = new WebLink { a = a, b = b, ab = ab, ba = ba, family = family, care = care, cooperation = cooperation };
                    bool conflict = new[] { ab, ba }.Any(r => r != null && (r.trust < 35f || r.resentment >= 60f));
                    bool affiliation = new[] { ab, ba }.Any(r => r != null && r.friendship >= 25f && r.trust >= 50f);
                    // Pattern, not colour, is the primary reading. Connection strength
                    // changes brightness; it is not agreement, a ranking, a loyalty fact,
                    // or a model input.
                    link.pattern = conflict ? 0 : allied ? 1 : family.Length > 0 || care.Length > 0 ? 2 : affiliation ? 3 : 4;
                    // Brightness scales between 55% and 100% of the base colour; alpha is then
                    // reset because multiplying the Color also scales alpha.
                    link.color = WebColors[link.pattern] * Mathf.Lerp(.55f, 1f, WebStrength(link));
                    link.color.a = 1f;
                    if (WebMatches(link)) links.Add(link);
                }
            return links;
        }

        private void PrepareWeb()
        {
            // The cache key is render state; explicit search/filter changes do not
            // change the underlying relationship evidence.
            string key = webFocus + "/" + webFocused + "/" + webFilter + "/" + webIncludeDead + "/" + webIncludeMainland + "/" + webSearch + "/" + survivors.state.people.Count + "/" + survivors.state.history.Count;
            // Head count and history length stand in for world changes, so edits that keep both
            // counts the same do not rebuild the texture until another key part changes.
            if (key == webCacheKey) return; webCacheKey = key;
            // Off-island relatives join only when requested; each person appears once.
            var baseSet = (IEnumerable<Person>)survivors.state.people;
            if (webIncludeMainland)
            {
                var related = new HashSet<int>(survivors.state.people.SelectMany(p => p.relationships).Where(b => !string.IsNullOrEmpty(b.family)).Select(b => b.other));
                baseSet = baseSet.Concat(survivors.state.offIslandPeople.Where(p => related.Contains(p.id)))
                    .Concat(survivors.state.incidents.SelectMany(e => e.manifest).Select(m => m.profile).Where(p => p != null && related.Contains(p.id)));
            }
            // Grouping by id removes duplicates between on-island, off-island and
            // incident-manifest people; the first occurrence wins, so on-island records take
            // priority.
            List<Person> people = baseSet.GroupBy(p => p.id).Select(g => g.First()).Where(p => webIncludeDead || !p.dead).OrderBy(p => p.name).ToList();
            var links = CollectWebLinks(people);
            if (webFocused)
            {
                // The focus person is added separately so they stay visible even with no links
                // after filtering.
                var ids = new HashSet<int>(links.Where(l => l.a.id == webFocus || l.b.id == webFocus).SelectMany(l => new[] { l.a.id, l.b.id }));
                ids.Add(webFocus);
                people = people.Where(p => ids.Contains(p.id)).ToList();
                // Preserve the chosen person's incoming views when the whole island is
                // reduced to their relationship atlas. Incoming regard can be the salient
                // fact even when this person has no outgoing mutual link visible.
                links = links.Where(l => l.a.id == webFocus || l.b.id == webFocus).ToList();
            }
            if (!string.IsNullOrWhiteSpace(webSearch))
            {
                HashSet<int> matches = new HashSet<int>(people.Where(p => p.name.IndexOf(webSearch, StringComparison.OrdinalIgnoreCase) >= 0).Select(p => p.id));
                people = people.Where(p => matches.Contains(p.id)).ToList();
                // A link survives search only when both ends match, since a link to a hidden node
                // has no position to draw.
                links = links.Where(l => matches.Contains(l.a.id) && matches.Contains(l.b.id)).ToList();
            }
            webPeople = people; webLinks = links; webNodes.Clear();
            int ring = 1;
            // Counts how many rings of 8, 16, 24… nodes are needed for everyone but the centre
            // person. Example: 30 people leave 29 to place; ring 1 takes 8 (21 left), ring 2 takes
            // 16 (5 left), so ring ends at 3.
            for (int left = Mathf.Max(0, people.Count - 1); left > 8 * ring; left -= 8 * ring, ring++) { }
            // Texture side covers the outermost ring radius (ring × 210) plus a 140 margin on each
            // side, never below 1000. Example: ring 3 gives 2 × (630 + 140) = 1540.
            webSize = Math.Max(1000f, 2f * (ring * 210f + 140f));
            Vector2 centre = Vector2.one * webSize * .5f;
            // The focus person sorts first so they take the centre position; without focus the
            // alphabetically first person does.
            Person[] ordered = people.OrderByDescending(p => p.id == webFocus).ThenBy(p => p.name).ToArray();
            if (ordered.Length > 0) webNodes[ordered[0].id] = centre;
            // Band b holds up to 8 × b people, matching the ring count above, so the texture
            // always contains every node; the last band takes only the remainder.
            for (int band = 1, done = 1; done < ordered.Length; band++)
                for (int slot = Math.Min(8 * band, ordered.Length - done), j = 0; j < slot; j++, done++)
                {
                    // The first slot of each band starts at the top (−π/2) and the rest are spaced
                    // evenly around the circle.
                    float a = Mathf.PI * 2f * j / slot - Mathf.PI * .5f;
                    webNodes[ordered[done].id] = centre + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * band * 210f;
                }
            // The old texture is destroyed before replacement so repeated rebuilds do not pile up
            // unreleased textures.
            if (webLines != null) Destroy(webLines);
            int size = Mathf.CeilToInt(webSize);
            webLines = new Texture2D(size, size, TextureFormat.RGBA32, false);
            var pixels = new Color32[size * size];
            foreach (var link in links) RasterWebLine(pixels, size, webNodes[link.a.id], webNodes[link.b.id], link.color, link.pattern);
            webLines.SetPixels32(pixels); webLines.Apply(false); webLines.filterMode = FilterMode.Bilinear;
        }

        private static float WebStrength(WebLink l)
        {
            var bonds = new[] { l.ab, l.ba }.Where(b => b != null).ToArray();
            // A link shown only because of an alliance has no bonds and gets the neutral value.
            if (bonds.Length == 0) return .3f;
            // Conflict strength rises as trust falls below 35 or as either direction's
            // resentment/rivalry grows.
            if (l.pattern == 0) return Mathf.Clamp01(bonds.Max(b => Mathf.Max(Mathf.Clamp01((35f - b.trust) / 35f), Mathf.Max(b.resentment, b.rivalry) / 100f)));
            // Friendship 60 and trust 80 give 140 × 0.005 = 0.7.
            if (l.pattern == 3) return Mathf.Clamp01(bonds.Max(b => (b.friendship + b.trust) * .005f));
            if (l.pattern == 1 || l.pattern == 2) return Mathf.Clamp01(bonds.Average(b => b.trust) / 100f);
            // Plain visibility is neutral only. It is not a rank for who is liked more,
            // who is more loyal, or whose standing an algorithm should favour.
            return .3f;
        }

        private static void RasterWebLine(Color32[] pixels, int size, Vector2 a, Vector2 b, Color c, int pattern)
        {
            int steps = Mathf.CeilToInt(Vector2.Distance(a, b)); Vector2 direction = (b - a).normalized, normal = new Vector2(-direction.y, direction.x);
            for (int i = 0; i <= steps; i++)
            {
                // Dash cycles in steps along the line: pattern 4 shows 5 of every 15, pattern 3
                // shows 22 then 4 of every 38 (dash-dot), pattern 0 shows 17 of 28; patterns 1 and
                // 2 are continuous.
                bool visible = pattern == 4 ? i % 15 < 5 : pattern == 3 ? i % 38 < 22 || (i % 38 >= 28 && i % 38 < 32) : pattern == 0 ? i % 28 < 17 : true;
                if (!visible) continue;
                // Math.Max keeps a zero-length line (both ends on one node) from dividing by zero.
                Vector2 p = Vector2.Lerp(a, b, i / (float)Math.Max(1, steps));
                for (int offset = -5; offset <= 5; offset++)
                {
                    // A family/care mark is its own double line, not a third
                    // copy of a neighbouring social line. Pattern changes identify it in
                    // greyscale without adding an explorer-only texture symbol.
                    bool stripe = pattern == 2 ? Mathf.Abs(offset) >= 3 && Mathf.Abs(offset) <= 5 : Mathf.Abs(offset) <= 3;
                    if (!stripe) continue;
                    Vector2 q = p + normal * offset;
                    int x = Mathf.RoundToInt(q.x), y = Mathf.RoundToInt(q.y);
                    // Rows are flipped because the pixel array starts at the bottom row while node
                    // positions use GUI coordinates with y growing downward. Points outside the
                    // texture are dropped, not clamped.
                    if (x >= 0 && x < size && y >= 0 && y < size) pixels[(size - 1 - y) * size + x] = c;
                }
            }
        }

        private void DrawWebLegend()
        {
            Label("Connection key");
            if (webLegendTextures == null) { webLegendTextures = new Texture2D[WebLegend.Length]; for (int i = 0; i < WebLegend.Length; i++) { var legend = new Texture2D(96, 96, TextureFormat.RGBA32, false); var pixels = new Color32[96 * 96]; RasterWebLine(pixels, 96, new Vector2(3, 48), new Vector2(93, 48), WebColors[i], i); legend.SetPixels32(pixels); legend.Apply(); webLegendTextures[i] = legend; } }
            // The texture coordinates sample a middle band (about rows 40 to 56 of 96) around the
            // line drawn at y = 48.
            for (int i = 0; i < WebLegend.Length; i++) { Rect r = GUILayoutUtility.GetRect(280, 23); GUI.DrawTextureWithTexCoords(new Rect(r.x, r.y + 3, 85, 16), webLegendTextures[i], new Rect(0, .4167f, 1, .1666f)); GUI.Label(new Rect(r.x + 92, r.y, r.width - 92, 23), WebLegend[i], new GUIStyle(hudSmall) { fontSize = 14 }); }
            Small("Brighter = stronger · darker = weaker. Patterns identify categories without colour. Select a line for both views.");
        }

        private static float WebLineDistance(Vector2 point, Vector2 a, Vector2 b)
        {
            // The projection factor is clamped to the segment, so the distance is to the nearest
            // point on it; the .001 floor handles a zero-length segment.
            Vector2 d = b - a; return Vector2.Distance(point, a + d * Mathf.Clamp01(Vector2.Dot(point - a, d) / Mathf.Max(.001f, d.sqrMagnitude)));
        }

        private void WebPersonActions(Person p)
        {
            if (p == null) return;
            if (HButton("Open " + p.name + "'s information")) SelectPerson(p.id);
            if (HButton("Focus web on " + p.name)) { webFocus = p.id; webFocused = true; webCacheKey = ""; webCentre = true; }
            // Going to a person is enabled only while their fate reads as on the island;
            // GUI.enabled is restored afterwards so later buttons stay clickable.
            GUI.enabled = survivors.Fate(p.id) == "On island"; if (HButton("Go to " + p.name)) { relationshipWebOpen = false; SelectPerson(p.id); PersonCamera(false); }
            GUI.enabled = true;
        }

        private void WebDirection(Person a, Person b, Bond bond)
        {
            Label(a.name + " → " + b.name); Small(survivors.SocialStanding(a, b));
            if (bond == null) { Small("No recorded personal view."); return; }
            // Trust and affection stay readable; resentment and gratitude are shown
            // on their own line.
            Small("Trust " + bond.trust.ToString("0") + " · affection " + bond.friendship.ToString("0") + "\n" +
                "Resentment " + bond.resentment.ToString("0") + " · gratitude " + bond.gratitude.ToString("0") + "\n" +
                "Help given " + bond.helpGiven + " · received " + bond.helpReceived);
            if (!string.IsNullOrEmpty(bond.family)) Small("Family: " + bond.family);
            if (!string.IsNullOrEmpty(bond.careRole)) Small("Care: " + bond.careRole);
        }
    }
}
