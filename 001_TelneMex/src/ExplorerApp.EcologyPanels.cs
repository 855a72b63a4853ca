/*
 * Runs the live island ecology inside the explorer and draws its IMGUI panels: EcologyStart builds
 * the LivingWorld model from the world settings, EcologyUpdate advances its clock and picks sites
 * from clicks, and EcologyGUI shows the settings, stocks, site, stores and audit views. The same
 * partial class also owns HUD geometry. Screen pixels are mapped to a virtual 1600×900 space so
 * that HudBlocksPoint can keep clicks on panels from reaching the 3D view. It also clamps the
 * character window and opens or closes the roster drawer on hover. The update and draw paths
 * return early until EcologyStart has set `ecology`. RunAudit is a coroutine that stops live time
 * and runs three fresh audits a few days per frame.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TelneMex
{
public partial class ExplorerApp : MonoBehaviour
{
    void EcologyStart(WorldSettings settings)
    {
        // A missing environment block is replaced by default options before the model is built.
        if (settings.environment == null) settings.environment = new EnvironmentOptions();
        ecology = new LivingWorld(world.generator, settings.ecology);
        // After construction the settings carry the model's own state object rather than the value
        // that was passed in.
        settings.ecology = ecology.state;
        ecologyRunning = false;
        ecoFraction = ecology.state.hourFraction;
        // FindIndex returns -1 when no cell has arable land, so the fallback below selects the
        // first cell instead.
        siteId = ecology.state.cells.FindIndex(c => c.arableHa > 0);
        if (siteId < 0) siteId = 0;
        // The weather view is created only once and reused on later starts. The model it reads is
        // rebound on every start.
        if (weatherView == null)
        {
            weatherView = new GameObject("Live weather").AddComponent<WorldWeatherView>();
            weatherView.app = this;
        }
        weatherView.model = ecology;
        weatherView.Refresh();
    }
    void EcologyUpdate()
    {
        // Live time and site picking stop while the Explore screen is not shown, while paused or
        // loading, and while an audit is running.
        if (ecology == null || screen != "Explore" || paused || loading || auditBusy) return;
        if (ecologyRunning)
        {
            // Unscaled time keeps the island clock independent of Time.timeScale. Simulated
            // seconds equal real seconds × hours-per-second × 3600. For example, a 1/60 s frame at
            // 0.5 h/s advances 30 simulated seconds.
            AdvanceIslandTime(Time.unscaledDeltaTime * ecologicalHoursPerSecond * 3600f);
            // The world is autosaved at most once per 60 real seconds while the clock runs, and
            // never during self-tests.
            if (!selfTesting && Time.unscaledTime - lastEcologyAutosave > 60f)
            {
                SaveWorld();
                lastEcologyAutosave = Time.unscaledTime;
            }
        }
        // Input.mousePosition has a bottom-left origin. Flipping Y gives GUI-style top-left
        // coordinates, which HudBlocksScreenPoint then scales to virtual units.
        if (!HudBlocksScreenPoint(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y)) && Input.GetMouseButtonDown(0))
        {
            RaycastHit hit;
            if (Physics.Raycast(world.cameraView.ScreenPointToRay(Input.mousePosition), out hit, 20000f))
            {
                // The nearest cell is chosen by squared XZ distance to the hit point, with height
                // ignored. OrderBy sorts every cell on each click.
                siteId = ecology.state.cells.OrderBy(c => (new Vector2(c.x, c.z) - new Vector2(hit.point.x, hit.point.z)).sqrMagnitude).First().id;
                showEcology = true;
            }
        }
    }
    /// <summary>
    /// Draws the label with the current value to two decimals and returns the slider's new value.
    /// Callers must assign the result back.
    /// </summary>
    float SettingSlider(string name, float value, float min, float max, string suffix = "")
    {
        Label(name + ": " + value.ToString("0.00") + suffix);
        return GUILayout.HorizontalSlider(value, min, max);
    }
    void EnvironmentGUI(float w, float h)
    {
        GUILayout.BeginArea(new Rect(w / 2f - 420f, 30f, 840f, h - 60f), panel);
        GUILayout.Label("World systems", title);
        environmentScroll = GUILayout.BeginScrollView(environmentScroll);
        DrawRuleOptions();
        Small("Stable physical rules; bounded seeded weather and resource placement. Controls change climate and access, not an automatic survival outcome.");
        environmentOptions.rainfall = SettingSlider("Rainfall relative to climate", environmentOptions.rainfall, 0.75f, 1.25f, "×");
        environmentOptions.weatherVariability = SettingSlider("Weather variability", environmentOptions.weatherVariability, 0.25f, 1.75f, "×");
        environmentOptions.resourceClustering = SettingSlider("Resource clustering", environmentOptions.resourceClustering, 0.05f, 0.95f, "");
        environmentOptions.terrainRuggedness = SettingSlider("Terrain ruggedness", environmentOptions.terrainRuggedness, 0.75f, 1.35f, "×");
        // The slider works in floats, so the age is rounded back to whole years on every frame.
        environmentOptions.ruinAge = Mathf.RoundToInt(SettingSlider("Ruin age", environmentOptions.ruinAge, 20, 150, " years"));
        environmentOptions.southernHemisphere = GUILayout.Toggle(environmentOptions.southernHemisphere, " Southern hemisphere seasons", text);
        Label("Starting season");
        seasonChoice = GUILayout.SelectionGrid(seasonChoice, new[] { "Spring", "Summer", "Autumn", "Winter" }, 4, button);
        // The southern hemisphere shifts the start by 182 days and wraps with % 365. Winter in the
        // south gives 355 + 182 = 537, and 537 % 365 = 172, which is the same day as northern
        // Summer.
        int offset = environmentOptions.southernHemisphere ? 182 : 0;
        environmentOptions.startDay = (new[] { 80, 172, 264, 355 }[seasonChoice] + offset) % 365;
        GUILayout.Space(15f);
        Label("The standard scenario targets fifty people under distributed, careful management. Wild food alone is not guaranteed to support fifty. Cultivation, marine food, preparation and storage matter. Bad weather or access can lower realized production.");
        Small("Advanced sliders are stress-test choices. They can make an island harder; generation does not secretly refill resources or adjust yields to rescue a population. Physical conversion, toxicity and spoilage rules are not difficulty sliders.");
        GUILayout.EndScrollView();
        GUILayout.BeginHorizontal();
        // Only the environment options are reset here. seasonChoice keeps its current index, so
        // the next frame writes that season back into startDay.
        if (Btn("Restore balanced defaults")) environmentOptions = new EnvironmentOptions();
        // Closing the panel also rebuilds the generator preview, so the new settings take effect
        // there.
        if (Btn("Use settings")) { environmentOpen = false; RefreshPreview(); }
        GUILayout.EndHorizontal();
        GUILayout.EndArea();
    }
    void EcologyGUI(float w, float h)
    {
        // On the Generator screen the environment panel replaces the ecology panel entirely.
        if (screen == "Generator" && environmentOpen) { EnvironmentGUI(w, h); return; }
        if (screen != "Explore" || ecology == null) return;
        if (!showEcology) return;
        // This rectangle must match the one HudBlocksPoint tests. Otherwise clicks on the panel
        // would also select sites in the world.
        GUILayout.BeginArea(new Rect(w - 430f, hudHeight + 8f, 418f, h - hudHeight - 40f), panel);
        GUILayout.BeginHorizontal();
        GUILayout.Label("Living island", heading);
        if (Btn("×", GUILayout.Width(40f))) showEcology = false;
        GUILayout.EndHorizontal();
        EcologyState state = ecology.state;
        Small(state.weather + " · " + state.temperatureC.ToString("0.0") + "°C · wind " + state.windMS.ToString("0.0") + " m/s");
        Small("Rain " + state.rainMmHour.ToString("0.0") + " mm/h · daylight " + state.daylightHours.ToString("0.0") +
            " h · tide " + state.tideM.ToString("0.00") + " m");
        ecoTab = GUILayout.SelectionGrid(ecoTab, new[] { "Stocks", "Site", "Stores", "Audit" }, 4, button);
        ecologyScroll = GUILayout.BeginScrollView(ecologyScroll);
        if (ecoTab == 0)
        {
            Label("Water and habitat");
            // The aquifer value is divided by 10^6 so it shows in millions of litres.
            Small("Spring pool: " + state.springL.ToString("N0") + " L · aquifer " +
                (state.aquiferL / 1000000f).ToString("0.0") + " million L");
            // Litres spread over square metres give a depth in millimetres, because 1 L over 1 m²
            // is 1 mm. Summing all cells and dividing by the island area gives the mean depth.
            Small("Soil water: " + (state.cells.Sum(c => c.soilL) / world.generator.AreaM2).ToString("0.0") +
                " mm equivalent · snow " + (state.cells.Sum(c => c.snowL) / world.generator.AreaM2).ToString("0.0") + " mm");
            Label("Finite food stocks");
            // Cells holding the species labelled as toxic berries are left out of the edible
            // total.
            Small("Standing edible biomass: " + state.cells.Where(c => c.species != "Unknown toxic berries").Sum(c => c.plantKg).ToString("N0") + " kg");
            Small("Ripe produce: " + state.cells.Sum(c => c.ripeKg).ToString("N0") + " kg · fallen " + state.cells.Sum(c => c.fallenFruitKg).ToString("N0") + " kg");
            Small("Nearshore fish: " + state.cells.Sum(c => c.fishKg).ToString("N0") + " kg · renewable through a bounded food web");
            Small("Fallen wood: " + state.cells.Sum(c => c.fallenWoodKg).ToString("N0") + " kg · finite ruin salvage " +
                state.cells.Sum(c => c.salvageKg).ToString("N0") + " kg");
            Small("Potential cultivation: " + state.cells.Sum(c => c.arableHa).ToString("0.0") + " ha, dispersed across " +
                state.cells.Count(c => c.arableHa > 0).ToString() + " sites");
            Small(ecology.CapacityDescription);
            Label("Accounting");
            // The ledger totals are in litres and are shown in megalitres, ÷ 10^6.
            Small("Rain input: " + (state.ledger.rainInL / 1000000.0).ToString("0.0") + " ML · evaporation " +
                (state.ledger.evaporationOutL / 1000000.0).ToString("0.0") + " ML · sea outflow " +
                (state.ledger.oceanOutL / 1000000.0).ToString("0.0") + " ML");
            Small("Water ledger rounding residual: " + ecology.WaterBalanceError().ToString("N0") + " L");
            // Only the first eight journal entries are listed.
            foreach (Entry e in state.journal.Take(8))
                Small("Hour " + e.hour.ToString() + ": " + e.text);
        }
        if (ecoTab == 1) SiteGUI();
        if (ecoTab == 2) StoresGUI();
        if (ecoTab == 3) AuditGUI();
        GUILayout.EndScrollView();
        GUILayout.EndArea();
    }
    void SiteGUI()
    {
        List<EcologyCell> cells = ecology.state.cells;
        // The index is clamped each frame because the stored value can be out of range after a
        // world change.
        siteId = Mathf.Clamp(siteId, 0, cells.Count - 1);
        GUILayout.BeginHorizontal();
        // Count is added before subtracting so the dividend never goes negative. With 10 cells,
        // stepping back from 0 gives (0 + 9) % 10 = 9.
        if (Btn("‹")) siteId = (siteId + cells.Count - 1) % cells.Count;
        Label("Site " + siteId.ToString());
        if (Btn("›")) siteId = (siteId + 1) % cells.Count;
        GUILayout.EndHorizontal();
        EcologyCell c = cells[siteId];
        Label(c.species);
        Small("Click land in the 3D view to inspect a different area.");
        Small("Position " + c.x.ToString("0") + ", " + c.z.ToString("0") + " m · slope " + c.slope.ToString("0.0") +
            "° · elevation " + c.height.ToString("0") + " m");
        Small("Ripe " + c.ripeKg.ToString("0.0") + " kg · fallen " + c.fallenFruitKg.ToString("0.0") +
            " kg · marine " + c.fishKg.ToString("0.0") + " kg");
        Small("Wood " + c.fallenWoodKg.ToString("0.0") + " kg · soil fertility " + c.fertility.ToString("0.00") +
            " · soil moisture " + (c.soilL / c.areaM2).ToString("0.0") + " mm");
        // Looks up the species table by the cell's label to show the preparation it needs.
        Small("Plant requirement: " + LivingWorld.Species[c.species].preparation +
            " · observer knows toxicity; people do not automatically know it.");
        // RouteHours gives the one-way time from a fixed beach point, with 20 passed as its third
        // argument. It is doubled here for the return trip.
        Small("Loaded return travel from one beach: " + (ecology.RouteHours(
            new Vector2(1100f, -800f), c, 20f) * 2f).ToString("0.0") + " h");
        if (Btn("Move camera to this site"))
        {
            // The terrain height places the camera target on the ground. The camera sits at a
            // fixed offset from that point and looks 2 m above it, and orbit is turned off so the
            // view stays put.
            Vector3 p = new Vector3(c.x, world.generator.Height(c.x, c.z), c.z);
            world.cameraView.transform.position = p + new Vector3(55f, 30f, -65f);
            world.cameraView.transform.LookAt(p + Vector3.up * 2f);
            AnglesFromCamera();
            orbit = false;
        }
        Small("Fuel moisture: " + (c.fuelMoisture * 100f).ToString("0") + "% · biomass wildlife " +
            c.wildlifeKg.ToString("0.0") + " kg · pollinator index " + c.pollinators.ToString("0.00"));
        Label("Observer experiments");
        Small("These alter real stocks for testing. No people, autonomous gatherers or free material spawns.");
        // The third argument selects marine stock, so this call harvests plants and the coastal
        // button below catches fish.
        if (Btn("Harvest 2 kg")) ecology.Harvest(c.id, 2f, false, false);
        if (c.coastal && Btn("Catch 1 kg fish")) ecology.Harvest(c.id, 1f, true, false);
        if (Btn("Collect 2 kg fallen wood")) status = "Removed " + ecology.GatherWood(c.id, 2f).ToString("0.0") + " kg to an explicit test export.";
        if (Btn("Place rain test rig (2 kg wood)")) ecology.PlaceTestCollector(c.id);
        // The cultivation button only appears on cells with arable land. It flips the fraction
        // between 0 and 1 and writes an entry to the journal.
        if (c.arableHa > 0f && Btn(c.cultivatedFraction > 0f ? "Stop cultivation experiment" : "Enable cultivation experiment"))
        { c.cultivatedFraction = c.cultivatedFraction > 0f ? 0f : 1f; ecology.Log("Observer changed cultivation at site " + c.id.ToString() + "; no people were created."); }
        // Ignite reports whether fire started, and the status text is chosen from that result.
        if (Btn("Introduce test ignition")) status = ecology.Ignite(c.id) ?
            "Ignition introduced; finite fuel, moisture and wind govern it." : "Too wet or no available fuel.";
        if (c.salvageKg > 0f && Btn("Export 5 kg salvage")) ecology.Salvage(c.id, 5f);
        if (Btn("Sample 1 L spring water")) WaterOperations.Collect(ecology, c.id, "Spring");
        if (c.coastal && Btn("Sample 1 L seawater")) WaterOperations.Collect(ecology, c.id, "Sea");
        if (Btn("Take 1 L from rain rig")) WaterOperations.Collect(ecology, c.id, "Rain collector");
        // Find returns null when no rig stands on this cell, and the stored-water line is then
        // skipped.
        RainCollector rc = ecology.state.collectors.Find(q => q.cellId == c.id);
        if (rc != null) Small("Rain rig: " + rc.storedL.ToString("0.0") + " / " + rc.capacityL.ToString() + " L");
        // The radiant heat estimate is shown only while the cell is burning.
        if (c.burningKg > 0f) Small("Fire radiant estimate at 1 m: " + ecology.RadiantHeatWm2(c.id, 1f).ToString("0") + " W/m²");
    }
    void StoresGUI()
    {
        Label("Individual harvested batches");
        Small("Temperature, processing, storage and age matter. Unsafe seafood can be hazardous before it looks spoiled. Generic operations are model tests, not species preparation instructions.");
        // Only lots with owner 0 are listed, newest 12 by id. ToArray freezes that list, so the
        // loop walks a fixed array even if a button handler changes state.food.
        foreach (FoodLot f in ecology.state.food.Where(f => f.ownerId == 0).OrderByDescending(f => f.id).Take(12).ToArray())
        {
            Label("#" + f.id.ToString() + " " + f.species + " · " + f.kg.ToString("0.00") + " kg");
            // The labels are checked in order: spoiled first, then toxic, then needs-preparation,
            // then model-eligible.
            Small((ecology.state.hour - f.hour).ToString() + " h old · " + f.storage +
                " · quality " + (f.quality * 100f).ToString("0") + "% · " + (f.spoiled ? "Spoiled / unsafe" :
                (f.toxin > .01f ? "Toxic; cooking is not universal treatment" : (!LivingWorld.IsEdible(f) ? "Requires preparation" : "Model-eligible"))));
            GUILayout.BeginHorizontal();
            if (Btn("Cook")) ecology.Prepare(f, "Cook");
            if (Btn("Heat dry")) ecology.Prepare(f, "Dried");
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            if (Btn("Air / sun dry")) ecology.Prepare(f, "Air dry");
            if (Btn("Dry storage")) ecology.Prepare(f, "Dry storage");
            GUILayout.EndHorizontal();
            if (LivingWorld.Species[f.species].preparation == "Verified detoxification" && Btn("Verified species-specific processing")) ecology.Prepare(f, "Verified detoxification");
        }
        Label("Collected water");
        // Lists the last ten unowned water lots, copied into an array for the same reason as the
        // food list.
        foreach (WaterLot w in ecology.state.water.Where(f => f.ownerId == 0).TakeLast(10).ToArray())
        {
            Label(w.source + " · " + w.litres.ToString("0.00") + " L");
            Small("Salt " + w.saltGPerL.ToString("0.0") + " g/L · " + w.process);
            GUILayout.BeginHorizontal();
            if (Btn("Boil")) WaterOperations.Treat(ecology, w, "Boil");
            if (Btn("Distill")) WaterOperations.Treat(ecology, w, "Distill");
            GUILayout.EndHorizontal();
            Small(w.Eligible ? "Meets this model's simplified water criteria" : "Not eligible as drinking water in this model");
        }
    }
    void AuditGUI()
    {
        Label("Independent resource-budget test");
        Small("Runs fresh copies of this seed and settings. It does not audit or refill the live, possibly depleted world. Actual stocks, time and population are unchanged. The benchmark assumes cultivation, tools, correct preparation, storage and a selectable work allowance per adult-equivalent daily; it does not assign goals to future people.");
        Label("Benchmark work hours: " + auditWorkAllowance.ToString("0"));
        // Rounding snaps the work allowance to whole hours between 4 and 8.
        auditWorkAllowance = Mathf.Round(GUILayout.HorizontalSlider(auditWorkAllowance, 4f, 8f));
        // The button is greyed out while an audit runs. GUI.enabled is reset afterwards so the
        // controls below stay active.
        GUI.enabled = !auditBusy;
        if (Btn("Run 3-year comparative audit")) StartCoroutine(RunAudit());
        GUI.enabled = true;
        Small(auditStatus);
        foreach (EcologyAuditResult r in auditResults)
        {
            // Slots stay null until their audit finishes.
            if (r == null) continue;
            Label(r.people.ToString() + " people · " + r.strategy);
            Small("Final-year gathered energy equivalent: " + r.finalYearSupportedPeople.ToString("0.0") + " people · remaining stock ratio " + r.renewalRatio.ToString("0.00"));
            Small("Final-year energy-short days " + r.lastYearEnergyShortDays.ToString() + " / 365 · protein/fat-short days " + r.lastYearNutritionShortDays.ToString());
            Small("Harvest/processing/travel work: " + r.workHours.ToString("N0") + " h");
        }
        Small("The forty-person target is scenario calibration. This audit can expose shortfalls; it does not secretly refill or balance the live world.");
    }
    IEnumerator RunAudit()
    {
        // auditBusy also halts EcologyUpdate. The live clock is stopped here and is not restarted
        // when the audit ends.
        auditBusy = true;
        ecologyRunning = false;
        for (int index = 0; index < 3; index++)
        {
            // The population is ManagedCapacity × 1, × 0.4 or × 1.4, rounded and at least 1, so a
            // capacity of 50 gives 50, 20 and 70. The second and third runs each set one of the
            // two flags.
            currentAudit = new EcologyAudit(world.generator,
                Mathf.Max(1, Mathf.RoundToInt(world.generator.ManagedCapacity * (index == 1 ? 0.4f : index == 2 ? 1.4f : 1f))),
                3, index == 1, index == 2, auditWorkAllowance);
            while (!currentAudit.Done)
            {
                // Three simulated days run per frame before yielding, so the UI keeps drawing. The
                // status counts up to 1095 days, which is three 365-day years.
                for (int i = 0; i < 3 && !currentAudit.Done; i++) currentAudit.Day();
                auditStatus = "Audit " + (index + 1).ToString() + "/3 · day " + currentAudit.result.testedDays.ToString() + "/1095";
                yield return null;
            }
            // Each run's result goes into the slot matching its loop index, which AuditGUI lists.
            auditResults[index] = currentAudit.result;
        }
        auditStatus = "Comparative audit complete. No inhabitants added.";
        auditBusy = false;
    }
    /// <summary>
    /// The roster drawer is 360 wide, running from below the HUD bar to 24 units above the bottom
    /// edge.
    /// </summary>
    public Rect DrawerRect { get { return new Rect(0f, hudHeight, 360f, viewportH - hudHeight - 24f); } }
    public Rect CharacterDisplayRect
    {
        get
        {
            // The null-conditional chain yields a null name when there is no roster, structure or
            // person. That name only sizes the collapsed tab.
            string tabName = selectedStructure > 0 ? survivors?.Structure(selectedStructure)?.name : SelectedPerson?.name;
            return new Rect(characterRect.x, characterRect.y,
                characterCollapsed ? NameTabWidth(tabName) : characterRect.width,
                characterCollapsed ? 32f : characterRect.height);
        }
    }
    public bool TextEntryFocused { get { return textEntryActive; } }
    /// <summary>
    /// Takes a point in virtual top-left units. Off the Explore screen, or with any modal open,
    /// every point counts as blocked.
    /// </summary>
    public bool HudBlocksPoint(Vector2 point)
    {
        if (screen != "Explore") return true;
        if (routineMonitorOpen || arrivalOpen || paused || incidentOpen || islandLogOpen || relationshipWebOpen || notablePopupOpen) return true;
        if (MinimapRect.Contains(point)) return true;
        if (point.y < hudHeight || point.y > viewportH - 24f) return true;
        // With the drawer closed, the 14-unit left strip that opens it on hover also blocks
        // clicks.
        if ((peopleOpen && DrawerRect.Contains(point)) || (!peopleOpen && point.x < 14f)) return true;
        if (PactBlocks(point) || ProfileWindowsBlock(point)) return true;
        if (showEcology)
        {
            // Must match the ecology panel rectangle drawn in EcologyGUI.
            Rect ecological = new Rect(viewportW - 430f, hudHeight + 8f, 418f, viewportH - hudHeight - 40f);
            if (ecological.Contains(point)) return true;
        }
        if (worldMenuOpen)
        {
            Rect menu = new Rect(260f, hudHeight, 270f, 720f);
            if (menu.Contains(point)) return true;
        }
        return false;
    }
    public bool HudBlocksScreenPoint(Vector2 screenTopLeft)
    {
        // The scale is the smaller of width/1600 and height/900. At 1920×1080 it is 1.2, so the
        // pixel (960, 540) becomes (800, 450).
        float virtualScale = Mathf.Min(Screen.width / 1600f, Screen.height / 900f);
        return HudBlocksPoint(screenTopLeft / virtualScale);
    }
    public void ToggleIslandTime()
    {
        // Toggling is ignored while modals are open or text is being typed, so the pause key
        // doesn't fire during typing.
        if (screen != "Explore" || arrivalOpen || paused || islandLogOpen || relationshipWebOpen || notablePopupOpen || TextEntryFocused) return;
        ecologyRunning = !ecologyRunning;
    }
    public void SetTimeMultiplier(float multiplier)
    {
        if (islandLogOpen || relationshipWebOpen || notablePopupOpen) return;
        // A zero or negative multiplier stops the clock instead of setting a rate.
        if (multiplier <= 0f) { ecologyRunning = false; return; }
        // Stored as hours per real second, and EcologyUpdate multiplies by 3600 again. The net
        // result is multiplier × BaseSimulationSpeed simulated seconds per real second.
        ecologicalHoursPerSecond = multiplier * BaseSimulationSpeed / 3600f;
        ecologyRunning = true;
    }
    public void MoveCharacterWindow(Vector2 at)
    {
        // Every move is followed by a clamp so the window stays on screen.
        characterRect.position = at;
        ClampCharacterWindow();
    }
    public void ClampCharacterWindow()
    {
        // The size is capped at 520 × 670 and shrinks to fit a smaller viewport.
        characterRect.width = Mathf.Min(520f, viewportW - 24f);
        characterRect.height = Mathf.Min(670f, viewportH - hudHeight - 42f);
        // The clamp uses the displayed width, so a collapsed tab can reach further right.
        // Mathf.Max keeps the upper bound at or above the lower bound when the viewport is narrow.
        characterRect.x = Mathf.Clamp(characterRect.x, 12f, Mathf.Max(12f, viewportW - CharacterDisplayRect.width - 12f));
        characterRect.y = Mathf.Clamp(characterRect.y, hudHeight + 8f, Mathf.Max(hudHeight + 8f, viewportH - (characterCollapsed ? 32f : characterRect.height) - 28f));
    }
    void HudUpdate()
    {
        // Viewport size in virtual units. At 2560×1080 the scale is min(1.6, 1.2) = 1.2, giving
        // about 2133×900, so wider screens gain virtual width.
        viewportW = Screen.width / Mathf.Min(Screen.width / 1600f, Screen.height / 900f);
        viewportH = Screen.height / Mathf.Min(Screen.width / 1600f, Screen.height / 900f);
        // The pause binding is checked before the early return below, so it still works while an
        // incident is open.
        if (AcceptLiveInput && screen == "Explore" && BoundDown("pause")) ToggleIslandTime();
        if (screen != "Explore" || arrivalOpen || paused || incidentOpen) return;
        Vector2 mouse = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y) / Mathf.Min(Screen.width / 1600f, Screen.height / 900f);
        // Hover tracking is skipped while a region drag is in progress.
        if (AcceptLiveInput && !regionDragging) UpdateRosterHover(mouse, Time.unscaledTime);
        ClampCharacterWindow();
    }
    public void UpdateRosterHover(Vector2 at, float now)
    {
        // Entering the 14-unit left strip between the HUD bar and the bottom 24 units opens the
        // drawer and stamps the time.
        if (at.x <= 14f && at.y > hudHeight && at.y < viewportH - 24f) { peopleOpen = true; rosterLeftAt = now; }
        if (peopleOpen)
        {
            // The timestamp is refreshed while the pointer is on the drawer, or while the drawer
            // is pinned, in roster mode or taking text. The drawer closes 0.65 s after none of
            // these hold.
            if (DrawerRect.Contains(at) || rosterModeOpen || rosterPinned || TextEntryFocused) rosterLeftAt = now;
            else if (now - rosterLeftAt > 0.65f) peopleOpen = false;
        }
    }
    void HudStyles()
    {
        // The styles are built once because they copy heading, button, small and panel, so those
        // base styles must already exist.
        if (hudStyled) return;
        hudStyled = true;
        tabNameStyle = new GUIStyle(heading) { fontSize = 16, wordWrap = false };
        hudButton = new GUIStyle(button) { fontSize = 15, padding = new RectOffset(9, 9, 8, 8), fixedHeight = 36f };
        hudButton.hover.background = Tint(new Color(.17f, .32f, .34f)); hudButton.hover.textColor = Color.white;
        hudButton.active.background = selectedTex; hudButton.active.textColor = selected.normal.textColor;
        hudButton.focused.background = buttonTex; hudButton.focused.textColor = Color.white;
        hudActive = new GUIStyle(hudButton); hudActive.normal.background = selectedTex; hudActive.normal.textColor = selected.normal.textColor;
        hudSmall = new GUIStyle(small) { fontSize = 13, wordWrap = false, alignment = TextAnchor.MiddleLeft };
        rowStyle = new GUIStyle(hudButton) { fontSize = 16, alignment = TextAnchor.MiddleLeft, padding = new RectOffset(12, 10, 9, 9), fixedHeight = 74f };
        foldStyle = new GUIStyle(hudButton) { fixedHeight = 0f, alignment = TextAnchor.MiddleLeft, fontSize = 17, padding = new RectOffset(10, 10, 9, 9) };
        // A padding-free copy of the panel style with its own dark background.
        windowStyle = new GUIStyle(panel) { padding = new RectOffset() };
        windowStyle.normal.background = Tint(new Color(.035f, .09f, .105f, 1f));
    }
    bool HButton(string label, float width = 0f)
    { return width > 0f ? GUILayout.Button(label, hudButton, GUILayout.Width(width)) : GUILayout.Button(label, hudButton); }
}
}
