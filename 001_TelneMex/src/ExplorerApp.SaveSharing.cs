/*
 * Draws the relationship-web screen and the roster group headers, and runs the optional sharing of
 * saved worlds for analysis. LoadSaveSharing restores the opt-in flag, the time of the last
 * attempt and a per-install client id from PlayerPrefs. The settings panel toggles sharing, or
 * sets manualAnalysisRequest before calling SaveWorld; QueueAutomaticSaveUpload then reads and
 * clears that flag, builds metadata with a summary and starts the SubmitSavedWorld coroutine. The
 * coroutine compresses on a worker thread, gets a ticket from the endpoint, PUTs chunks with
 * retries and posts a completion request. analysisBusy keeps uploads from overlapping, and
 * analysisCancel is checked between steps.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Compression;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

namespace TelneMex
{
    public partial class ExplorerApp : MonoBehaviour
    {
        void DrawRelationshipWeb(float w, float h)
        {
            // PrepareWeb runs before webPeople, webNodes, webLinks and webLines are read below.
            PrepareWeb();
            GUI.Box(new Rect(12, hudHeight + 8, w - 24, h - hudHeight - 40), GUIContent.none, panel);
            GUILayout.BeginArea(new Rect(26, hudHeight + 16, w - 52, 124f));
            GUILayout.BeginHorizontal(); GUILayout.Label("Relationship web", heading); GUILayout.FlexibleSpace();
            Small("Time is paused"); if (HButton("Close", 72f)) relationshipWebOpen = false;
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            bool focus = GUILayout.Toggle(webFocused, "Selected person's ties", hudButton, GUILayout.Width(190f));
            // Changing the focus mode sets webCentre, so the map re-centres on the next pass.
            if (focus != webFocused) { webFocused = focus; webCentre = true; }
            webIncludeDead = GUILayout.Toggle(webIncludeDead, "Include deceased", hudButton, GUILayout.Width(155f));
            webIncludeMainland = GUILayout.Toggle(webIncludeMainland, "Include recorded family off island", hudButton, GUILayout.Width(290f));
            GUILayout.Label("Find", hudSmall, GUILayout.Width(32f));
            webSearch = GUILayout.TextField(webSearch, input, GUILayout.Width(210f));
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            for (int i = 0; i < WebFilters.Length; i++)
                if (GUILayout.Button(WebFilters[i], i == webFilter ? hudActive : hudButton)) { webFilter = i; webCentre = true; }
            GUILayout.EndHorizontal();
            GUILayout.EndArea();
            var map = new Rect(26, hudHeight + 154, w - 414, h - hudHeight - 212);
            var detail = new Rect(w - 374, hudHeight + 154, 346, h - hudHeight - 212);
            // The scroll offset is half of how much the square canvas exceeds the viewport,
            // clamped at zero: with webSize 2000 and a map 1200 wide, x becomes 400. Clearing
            // webCentre makes this a one-time jump rather than a lock.
            if (webCentre) { webScroll = new Vector2(Mathf.Max(0f, (webSize - map.width) * .5f), Mathf.Max(0f, (webSize - map.height) * .5f)); webCentre = false; }
            webScroll = GUI.BeginScrollView(map, webScroll, new Rect(0, 0, webSize, webSize));
            GUI.DrawTexture(new Rect(0, 0, webSize, webSize), webLines);
            // Mouse positions inside the scroll view are in canvas coordinates, so adding
            // map.position and subtracting webScroll turns them back into screen coordinates for
            // ProfileWindowsBlock. While a pact is inspected or that check is true, node buttons
            // are disabled and line clicks are ignored.
            bool detailsOpen = inspectedPact > 0 || ProfileWindowsBlock(Event.current.mousePosition + map.position - webScroll);
            var nodeStyle = new GUIStyle(hudButton) { fontSize = 14, wordWrap = true, alignment = TextAnchor.MiddleCenter, fixedHeight = 0f };
            foreach (var p in webPeople)
            {
                // webNodes holds each node's centre in canvas coordinates, and the 170 by 50
                // button is centred on it.
                var c = webNodes[p.id]; bool sel = webSelection?.id == p.id;
                var style = new GUIStyle(nodeStyle);
                style.normal.background = sel ? selectedTex : buttonTex;
                style.normal.textColor = sel ? new Color(.04f, .12f, .13f) : (p.dead ? new Color(.75f, .8f, .8f) : Color.white);
                GUI.enabled = !detailsOpen;
                // The label adds "Deceased" for dead people; for living people it adds their fate
                // only when that is not "On island".
                if (GUI.Button(new Rect(c.x - 85, c.y - 25, 170, 50), new GUIContent(p.name + (p.dead ? "\nDeceased" : (survivors.Fate(p.id) != "On island" ? "\n" + survivors.Fate(p.id) : "")), "Click to inspect; double-click for character information"), style))
                {
                    // A single click selects the person in the web and clears any selected tie. A
                    // second click in quick succession (clickCount of 2 or more) also opens the
                    // character view.
                    webSelection = p; webSelectedLink = null;
                    if (Event.current.clickCount >= 2) SelectPerson(p.id);
                }
                GUI.enabled = true;
            }
            // Line hit-testing runs after the node buttons. A button that takes a MouseDown uses
            // the event, so its type is no longer MouseDown here, and a click on a node does not
            // also select a line.
            if (!detailsOpen && Event.current.type == EventType.MouseDown && Event.current.button == 0)
            {
                Vector2 at = Event.current.mousePosition;
                // Picks the link whose segment is nearest the click. FirstOrDefault gives null
                // when there are no links, and the link is selected only within 7 pixels. Using
                // the event stops later controls from reacting to the same click.
                WebLink hit = webLinks.OrderBy(l => WebLineDistance(at, webNodes[l.a.id], webNodes[l.b.id])).FirstOrDefault();
                if (hit != null && WebLineDistance(at, webNodes[hit.a.id], webNodes[hit.b.id]) < 7f)
                { webSelectedLink = hit; webSelection = null; Event.current.Use(); }
            }
            GUI.EndScrollView();
            GUILayout.BeginArea(detail, panel);
            DrawWebLegend();
            webDetailScroll = GUILayout.BeginScrollView(webDetailScroll);
            Small(webPeople.Count + " people · " + webLinks.Count + " ties\nClick a person or connecting line. Scroll the map to explore larger groups.");
            Small("Tension includes low trust; it does not necessarily mean an argument. A line shows the main category; inspect both views for details.");
            if (webSelectedLink != null)
            {
                var link = webSelectedLink; Label("Cooperation"); Small(link.cooperation);
                var shared = survivors.AllianceOf(link.a.id);
                // The pact button appears only when a's alliance also lists b as a member.
                if (shared != null && shared.members.Contains(link.b.id) && HButton("Pact details: " + shared.name)) OpenPactDetails(shared.id);
                // Feelings are directional, so each tie shows a's view of b and then b's view of
                // a.
                WebDirection(link.a, link.b, link.ab); WebDirection(link.b, link.a, link.ba);
                WebPersonActions(link.a); WebPersonActions(link.b);
            }
            else if (webSelection != null)
            {
                Label(webSelection.name); Small(survivors.Fate(webSelection.id) + " · " + webSelection.age + " years\n" + webSelection.activity);
                WebPersonActions(webSelection);
                Small("Feelings are directional. Family and care roles are separate from friendship and voluntary alliances.");
            }
            else Small(webPeople.Count == 0 ? "No matching people. Add a stranding to populate an empty island." : "Select a person or tie to inspect it.");
            GUILayout.EndScrollView(); GUILayout.EndArea();
        }
        /// <summary>
        /// Returns true on the frame the header is clicked; the caller decides what open means. The
        /// styles are built lazily once, one for each accent colour.
        /// </summary>
        bool RosterGroupHeader(string key, string name, int count, bool open)
        {
            if (groupHeaderStyles == null)
            {
                groupHeaderStyles = new GUIStyle[rosterAccents.Length];
                for (int i = 0; i < groupHeaderStyles.Length; i++)
                {
                    var style = new GUIStyle(foldStyle) { fontStyle = FontStyle.Bold, fontSize = 17, padding = new RectOffset(16, 10, 12, 12), wordWrap = true };
                    style.normal.background = Tint(new Color(.10f, .18f, .22f));
                    style.normal.textColor = rosterAccents[i];
                    groupHeaderStyles[i] = style;
                }
            }
            // Masking with int.MaxValue clears the sign bit, so the modulo is never negative, and
            // the same key always maps to the same accent.
            int accent = (WorldGenerator.Hash(key) & int.MaxValue) % rosterAccents.Length;
            bool press = GUILayout.Button((open ? "▾ " : "▸ ") + name + " (" + count + ")", groupHeaderStyles[accent]);
            var rect = GUILayoutUtility.GetLastRect();
            // The accent stripe is drawn only during Repaint. The previous GUI.color is restored
            // so later controls are not tinted.
            if (Event.current.type == EventType.Repaint)
            {
                var oldColour = GUI.color; GUI.color = rosterAccents[accent];
                GUI.DrawTexture(new Rect(rect.x + 2, rect.y + 3, 4, rect.height - 6), Texture2D.whiteTexture);
                GUI.color = oldColour;
            }
            return press;
        }
        void LoadSaveSharing()
        {
            // Self-testing forces sharing off and uses a fresh id without reading or writing any
            // preferences.
            if (selfTesting) { shareSaves = false; analysisClient = Guid.NewGuid().ToString(); return; }
            shareSaves = PlayerPrefs.GetInt("TelneMex.ShareAnalysisSaves", 0) == 1;
            if (long.TryParse(PlayerPrefs.GetString("TelneMex.AnalysisLastAttemptUtc", "0"), out long lastUtc))
            {
                // Converts the stored Unix time into the realtimeSinceStartup timeline. Elapsed
                // time is clamped at zero for clocks that went backwards and capped at 1800. For
                // example, an attempt 600 s ago gives now - 600, so automatic sending waits
                // another 1200 s. The default "0" parses to a huge elapsed time, which is capped,
                // so sending is allowed at once.
                double elapsed = Math.Max(0, DateTimeOffset.UtcNow.ToUnixTimeSeconds() - lastUtc);
                lastAnalysisAttempt = Time.realtimeSinceStartup - (float)Math.Min(1800, elapsed);
            }
            analysisClient = PlayerPrefs.GetString("TelneMex.AnalysisClient", "");
            // A missing or malformed id is replaced with a new GUID and persisted, so the id stays
            // stable across sessions.
            if (!Guid.TryParse(analysisClient, out _))
            {
                analysisClient = Guid.NewGuid().ToString(); PlayerPrefs.SetString("TelneMex.AnalysisClient", analysisClient); PlayerPrefs.Save();
            }
        }
        void DrawSaveSharingSettings()
        {
            GUILayout.Space(15); Label("Save sharing for analysis · optional");
            Small("Send saved worlds, generated survivors, relationships, thoughts, journals and simulation logs privately to Brightfen Studio for development review. This does not send your other files or connect to a live chat. Submissions are retained for up to 30 days. Automatic sharing keeps the latest received snapshot for each island; manual submissions are kept separately.");
            bool enabled = GUILayout.Toggle(shareSaves, " Automatically send saved worlds · at most once every 30 minutes", text);
            if (enabled != shareSaves)
            {
                // Turning sharing off also sets analysisCancel, so an upload in progress stops at
                // its next check. Turning it on clears the flag.
                shareSaves = enabled; analysisCancel = !enabled;
                if (!selfTesting) { PlayerPrefs.SetInt("TelneMex.ShareAnalysisSaves", enabled ? 1 : 0); PlayerPrefs.Save(); }
                analysisStatus = enabled ? "Enabled. The next save will be submitted when the interval allows." : "Automatic sharing is off.";
            }
            Small("Sharing starts off on every new installation. It is saved as a local preference, not inside shared world files. You can turn it off at any time. Upload limits or network failures do not affect local saves.");
            // The one-off button is enabled only when no upload is running and a ready world is
            // active.
            GUI.enabled = !analysisBusy && active != null && world.ready;
            if (Btn("Save and send once for analysis"))
            {
                manualAnalysisRequest = true; analysisCancel = false;
                // When SaveWorld fails, the flag is cleared here so that a later ordinary save is
                // not treated as manual.
                if (!SaveWorld()) manualAnalysisRequest = false;
            }
            GUI.enabled = true;
            Label("Optional note for a manual submission"); analysisNotes = GUILayout.TextField(analysisNotes ?? "", input);
            // The note is cut to 4000 characters on every draw.
            if (analysisNotes.Length > 4000) analysisNotes = analysisNotes.Substring(0, 4000);
            Small(analysisStatus);
            // Cancelling only sets the flag; SubmitSavedWorld checks it before sending the request
            // and each chunk, and before the completion request.
            if (analysisBusy && Btn("Cancel upload")) analysisCancel = true;
        }
        string AnalysisIslandClient()
        {
            // Hashes the install id joined by "|" with the world run id using SHA-256, and turns
            // the first 16 bytes into a GUID. The same install and run always give the same id,
            // and different runs give different ids. The metadata carries this derived value
            // rather than analysisClient itself.
            using (var sha = SHA256.Create()) return new Guid(sha.ComputeHash(Encoding.UTF8.GetBytes(analysisClient + "|" + active.worldRunId)).Take(16).ToArray()).ToString();
        }
        AnalysisSummary SnapshotSummary()
        {
            AnalysisSummary summary = new AnalysisSummary { people = survivors.state.people.Count, living = survivors.Living, hour = ecology.state.hour, structures = survivors.state.structures.Count };
            var recentHistory = survivors.state.history;
            // Only the last 5000 history entries are scanned, and only "Action started" entries
            // are kept.
            var recentActions = recentHistory.Skip(Math.Max(0, recentHistory.Count - 5000)).Where(e => e.kind == "Action started").ToArray();
            // Takes up to 50 people: the living first, then those whose lower of hydration and
            // nutrition is smallest.
            foreach (var p in survivors.state.people.OrderBy(p => p.dead).ThenBy(p => Mathf.Min(p.hydration, p.nutrition)).Take(50))
            {
                var repeated = recentActions.Where(e => e.person == p.id).GroupBy(e =>
                {
                    // Groups actions by the text before the first '[', trimmed, so "Gather water
                    // [north]" and "Gather water [south]" count as one action.
                    return e.text.Split('[')[0].Trim();
                }).OrderByDescending(g => g.Count()).FirstOrDefault();
                // A person with no recent actions gets an empty action name and a count of 0.
                summary.observed.Add(new AnalysisPerson { id = p.id, age = p.age, name = p.name, dead = p.dead, health = p.health, hydration = p.hydration, nutrition = p.nutrition, energy = p.energy, action = p.activeActionKey, project = p.plan?.project ?? "", direction = p.plan?.direction ?? "", mostRepeatedAction = repeated?.Key ?? "", recentRepeats = repeated?.Count() ?? 0 });
            }
            return summary;
        }
        void QueueAutomaticSaveUpload(string savedJson)
        {
            // The manual flag is read and cleared first, so it is reset even when the upload is
            // then skipped.
            bool manual = manualAnalysisRequest; manualAnalysisRequest = false;
            // Nothing is sent while quitting or busy. During self-testing only manual requests go
            // through. Automatic sends also need sharing on and at least 1800 s since the last
            // attempt.
            if (analysisQuitting || analysisBusy || selfTesting && !manual || (!manual && (!shareSaves || Time.realtimeSinceStartup - lastAnalysisAttempt < 1800))) return;
            // The attempt time is recorded before sending, so failed or cancelled uploads also
            // start the 30-minute interval. It is also persisted as Unix seconds for
            // LoadSaveSharing.
            lastAnalysisAttempt = Time.realtimeSinceStartup;
            if (!selfTesting) { PlayerPrefs.SetString("TelneMex.AnalysisLastAttemptUtc", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture)); PlayerPrefs.Save(); }
            analysisBusy = true; analysisCancel = false;
            // The seed is cut to 120 characters. rawBytes is the current size of the file at
            // savePath.
            var metadata = new SaveSubmission { automatic = !manual, build = Version, world = (active.seed ?? "").Substring(0, Math.Min(120, (active.seed ?? "").Length)), notes = manual ? analysisNotes : "Automatic opt-in save", clientId = AnalysisIslandClient(), rawBytes = new FileInfo(savePath).Length, summary = SnapshotSummary() };
            StartCoroutine(SubmitSavedWorld(savedJson, metadata));
        }
        /// <summary>
        /// Runs on a worker thread. It first deletes every existing outbox archive except the
        /// newest. It then writes the JSON as UTF-8 without a byte-order mark through gzip, in
        /// slices of at most 65536 characters, so only one slice is copied into a char array at a
        /// time.
        /// </summary>
        static CompressedSave CompressSnapshot(string json, string folder)
        {
            Directory.CreateDirectory(folder);
            foreach (var old in new DirectoryInfo(folder).GetFiles("*.analysis.json.gz").OrderByDescending(f => f.CreationTimeUtc).Skip(1)) old.Delete();
            string path = Path.Combine(folder, Guid.NewGuid() + ".analysis.json.gz");
            using (var output = File.Create(path))
            using (var gzip = new GZipStream(output, CompressionLevel.Optimal))
            using (var writer = new StreamWriter(gzip, new UTF8Encoding(false), 65536))
                for (int i = 0; i < json.Length; i += 65536) writer.Write(json.ToCharArray(i, Math.Min(65536, json.Length - i)));
            // The file is reopened after the writer is disposed, so the gzip footer is on disk
            // before the hash and the compressed size are read.
            using (var check = File.OpenRead(path)) using (var sha = SHA256.Create())
                return new CompressedSave { path = path, hash = BitConverter.ToString(sha.ComputeHash(check)).Replace("-", "").ToLowerInvariant(), size = check.Length };
        }

        /// <summary>
        /// Every exit path clears analysisBusy. Any outbox files left by earlier steps stay on
        /// disk.
        /// </summary>
        System.Collections.IEnumerator SubmitSavedWorld(string snapshot, SaveSubmission metadata)
        {
            analysisStatus = "Preparing a compressed save for private review…";
            string folder = Path.Combine(Path.GetDirectoryName(savePath), "Analysis outbox");
            // The large world string is encoded off the main thread and released before sending.
            string pending = snapshot;
            // The coroutine polls the task once per frame, so the game keeps running during
            // compression.
            var task = Task.Run(() => CompressSnapshot(pending, folder));
            while (!task.IsCompleted) yield return null;
            pending = null;
            if (task.IsFaulted) { analysisStatus = "Could not prepare upload. Local save is safe."; analysisBusy = false; yield break; }
            var packed = task.Result;
            if (analysisCancel) { analysisStatus = "Upload cancelled. Local save is safe."; analysisBusy = false; yield break; }
            // The limits are 64 MiB compressed and 768 MiB for the raw save file.
            if (packed.size > 64L * 1024 * 1024 || metadata.rawBytes > 768L * 1024 * 1024)
            { analysisStatus = "Save exceeds the current analysis-upload limit. Local save is safe."; analysisBusy = false; yield break; }
            metadata.bytes = packed.size; metadata.sha256 = packed.hash;
            byte[] metadataBytes = Encoding.UTF8.GetBytes(JsonUtility.ToJson(metadata));
            UploadTicket ticket;
            // The first POST sends only the JSON metadata. The reply is a ticket with the upload
            // id, token, chunk size and chunk count used below.
            using (var start = new UnityWebRequest(analysisEndpoint, UnityWebRequest.kHttpVerbPOST))
            {
                start.uploadHandler = new UploadHandlerRaw(metadataBytes); start.downloadHandler = new DownloadHandlerBuffer();
                start.SetRequestHeader("Content-Type", "application/json"); start.timeout = 40;
                yield return start.SendWebRequest();
                if (start.result != UnityWebRequest.Result.Success)
                { analysisStatus = "Save was not submitted: " + SafeUploadError(start) + " Local save is safe."; analysisBusy = false; yield break; }
                // An unparsable body is an invalid response, handled below.
                try { ticket = JsonUtility.FromJson<UploadTicket>(start.downloadHandler.text); } catch (ArgumentException) { ticket = null; }
            }
            // A ticket is rejected when it is missing, has no id, or has a chunk size outside 1 to
            // 1048576 bytes.
            if (ticket == null || string.IsNullOrEmpty(ticket.id) || ticket.chunkSize < 1 || ticket.chunkSize > 1048576)
            { analysisStatus = "Upload service returned an invalid response. Local save is safe."; analysisBusy = false; yield break; }
            using (var input = File.OpenRead(packed.path))
                for (int part = 0; part < ticket.chunks; part++)
                {
                    if (analysisCancel) { analysisStatus = "Upload cancelled. Local save is safe."; analysisBusy = false; yield break; }
                    // Each chunk is the ticket size or whatever remains. For example, 2.5 MiB in 1
                    // MiB chunks gives 1, 1 and 0.5 MiB.
                    int length = (int)Math.Min(ticket.chunkSize, input.Length - input.Position);
                    byte[] chunk = new byte[length];
                    // Read may return fewer bytes than asked, so it loops until the buffer is full
                    // or the stream ends.
                    for (int filled = 0; filled < length;) { int n = input.Read(chunk, filled, length - filled); if (n == 0) break; filled += n; }
                    bool sent = false;
                    // Each chunk gets up to three attempts, with a 1-second real-time pause after
                    // each failure.
                    for (int attempt = 0; attempt < 3 && !sent; attempt++)
                    {
                        // The percentage counts the chunks finished before this one: part 3 of 8
                        // gives 37.5, which rounds to 38.
                        analysisStatus = "Sending save for private analysis: " + Mathf.RoundToInt(part * 100f / ticket.chunks) + "%";
                        using (var request = new UnityWebRequest(analysisEndpoint + "/" + ticket.id + "/" + part, UnityWebRequest.kHttpVerbPUT))
                        {
                            request.uploadHandler = new UploadHandlerRaw(chunk); request.downloadHandler = new DownloadHandlerBuffer();
                            request.SetRequestHeader("Content-Type", "application/octet-stream"); request.SetRequestHeader("X-Upload-Token", ticket.token); request.timeout = 45;
                            yield return request.SendWebRequest(); sent = request.result == UnityWebRequest.Result.Success;
                            if (!sent && attempt == 2) analysisStatus = "Save upload interrupted: " + SafeUploadError(request) + " Local save is safe.";
                        }
                        if (!sent) yield return new WaitForSecondsRealtime(1f);
                    }
                    // After three failures the upload stops. The last attempt has already set the
                    // status.
                    if (!sent) { analysisBusy = false; yield break; }
                }
            if (analysisCancel) { analysisStatus = "Upload cancelled. Local save is safe."; analysisBusy = false; yield break; }
            using (var complete = new UnityWebRequest(analysisEndpoint + "/" + ticket.id + "/complete", UnityWebRequest.kHttpVerbPOST))
            {
                // Completion sends an empty body and authenticates with the ticket token.
                complete.uploadHandler = new UploadHandlerRaw(new byte[0]); complete.downloadHandler = new DownloadHandlerBuffer(); complete.SetRequestHeader("X-Upload-Token", ticket.token); complete.timeout = 40;
                yield return complete.SendWebRequest();
                if (complete.result == UnityWebRequest.Result.Success)
                {
                    UploadReceipt receipt;
                    // An unparsable body confirms nothing.
                    try { receipt = JsonUtility.FromJson<UploadReceipt>(complete.downloadHandler.text); } catch (ArgumentException) { receipt = new UploadReceipt(); }
                    analysisStatus = receipt.saved ? "Submitted for private review. Reference: " + receipt.id : "Upload was not confirmed. Local save is safe.";
                    // Only a confirmed receipt is written to disk and trims the outbox to its two
                    // newest archives.
                    if (receipt.saved) { File.WriteAllText(Path.Combine(folder, "latest-receipt.json"), complete.downloadHandler.text); foreach (var old in new DirectoryInfo(folder).GetFiles("*.analysis.json.gz").OrderByDescending(f => f.CreationTimeUtc).Skip(2)) old.Delete(); }
                }
                else analysisStatus = "Upload was not confirmed: " + SafeUploadError(complete) + " Local save is safe.";
            }
            analysisBusy = false;
        }
        /// <summary>
        /// Prefers an error field from the server's JSON body. If there is none, it reports the
        /// HTTP status code, or Unity's transport error text when no response arrived. Any
        /// exception from parsing is swallowed.
        /// </summary>
        static string SafeUploadError(UnityWebRequest request)
        {
            try { var receipt = JsonUtility.FromJson<UploadReceipt>(request.downloadHandler.text); if (!string.IsNullOrEmpty(receipt.error)) return receipt.error; } catch { }
            return request.responseCode > 0 ? "server response " + request.responseCode : request.error;
        }
        SimulationHistoryEntry[] HistoryMatches()
        {
            string filter = HistoryFilters[islandLogFilter];
            // The cache is rebuilt when the state object, the history count, the query or the
            // filter label changes. The count check means newly appended entries invalidate it,
            // and a null history counts as 0.
            if (!ReferenceEquals(historyCacheState, survivors.state) || historyCacheCount != (survivors.state.history?.Count ?? 0) || historyCacheQuery != islandLogQuery || historyCacheFilter != filter)
            {
                historyCacheState = survivors.state; historyCacheCount = survivors.state.history?.Count ?? 0; historyCacheQuery = islandLogQuery; historyCacheFilter = filter;
                historyCache = survivors.SearchHistory(islandLogQuery, filter).ToArray();
            }
            return historyCache;
        }
        public void OpenIslandLog()
        {
            // Opens the log at the first page, scrolled to the top. It also stops the ecology run,
            // clears paused and closes the world menu.
            islandLogOpen = true; ecologyRunning = false; paused = false; worldMenuOpen = false; islandLogPage = 0; islandLogScroll = Vector2.zero;
        }
    }
}
