/*
 * Plain serializable records hold the island's ecology for saving: environment options, per-cell
 * habitat values, food lots, rain collectors and a ledger of totals. EcologyState gathers them,
 * with the current weather, tide, water reserves, seeds and the lists of cells, food, water,
 * collectors and journal entries. Collection fields start as empty lists, so a new state has no
 * null collections. PlantProfile is the one class here without [Serializable], so Unity's
 * serializer does not store its values.
 */
using System; using System.Collections.Generic; using System.Linq; using UnityEngine;
namespace TelneMex {
/// <summary>
/// Field defaults are the values used when no options are given: rainfall, variability and
/// ruggedness at 1, clustering at 0.5, start day 80.
/// </summary>
[Serializable] public class EnvironmentOptions { public bool southernHemisphere; public float rainfall=1,weatherVariability=1,resourceClustering=.5f,terrainRuggedness=1; public int startDay=80,ruinAge=70; }
// Survivors need habitats, not just coordinates. Cells carry physical land, water, wood, soil, fertility, fish and wildlife.
[Serializable] public class EcologyCell { public int id, biome; public float x,z,areaM2,height,slope,exposure,fertility,initialFertility,soilL,juvenileFishKg,snowL,woodCapacityKg,liveWoodKg,fallenWoodKg,litterKg,ripeKg,fallenFruitKg,plantKg,plantCapacityKg,annualProduceKg,fishKg,fishCapacityKg,fishFeedKg; public float arableHa,cultivatedFraction,totalProducedKg,totalHarvestedKg; public string species; public float fuelMoisture=.30f,seedBankKg,totalMarineHarvestKg,annualMarineKg; public string marineSpecies="Coastal fish"; public float pollinators=.8f,soilDepthCm=35,structuralIntegrity=1;
 public bool wildfire,coastal; public float wildlifeKg,burningKg,salvageKg,contamination; }
/// <summary>
/// Each lot starts raw, in ambient storage, at full quality and nutrition scale, with water
/// activity 0.95. Spoilage and toxin build from zero.
/// </summary>
[Serializable] public class FoodLot { public int id,ownerId,cellId,hour,structureId; public string species; public float kg,unsafeExposureHours,toxin,dryingHours,biologicalRisk=0; public bool spoiled; public string storage="Ambient",preparation="Raw"; public float quality=1,nutritionScale=1,waterActivity=.95f; }
[Serializable] public class RainCollector { public int cellId; public float areaM2=2,capacityL=40,storedL; }
/// <summary>
/// Doubles keep the running flow totals, in litres and kilograms, from losing precision as small
/// hourly amounts are added over long runs.
/// </summary>
[Serializable] public class EcologyLedger { public double initialHumanRemainsKg,rainInL,seaInL,arrivalWaterL,initialWaterL,evaporationOutL,oceanOutL,humanRemainsDecayKg,waterExportedL,arrivalFoodKg,arrivalWoodKg,personalWoodKg,soilExportKg,solarFoodKg,marineFoodKg,harvestedKg,foodDecayKg,wildlifeEatenKg,burnedKg,woodGrowthKg,salvageExportedKg,woodExportedKg,constructionWoodKg,humanRemainsProcessedKg,foodExportedKg,processingLossKg; }
/// <summary>
/// nextLot starts at 1, which fits its use as the next food lot id. The aquifer starts at
/// 300,000,000 L and the spring at 40,000 L.
/// </summary>
[Serializable] public class EcologyState { public float hourFraction,dailyRainMm; public string weather="Fair"; public float dailyAnomaly; public int version=1; public int nextLot=1; public double preciseSeconds; public float temperatureC,rainMmHour,windMS,windDirection,cloud,humidity,tideM,aquiferL=300000000f,springL=40000,rainStart,rainDuration; public int hour,weatherSeed,ecologySeed; public float daylightHours; public float dailyWind,dailyCloud; public List<EcologyCell> cells=new List<EcologyCell>(); public List<FoodLot> food=new List<FoodLot>(); public List<WaterLot> water=new List<WaterLot>(); public List<RainCollector> collectors=new List<RainCollector>(); public List<Entry> journal=new List<Entry>(); public EcologyLedger ledger=new EcologyLedger(); }
public class PlantProfile { public string name,habitat,preparation; public float kcal,protein,fat,toxin,qualityHalfLifeDays;
 /// <summary>
 /// Arguments come in the order name, kcal, protein, fat, toxin, preparation, half-life days,
 /// habitat, which differs from the field declaration order.
 /// </summary>
 public PlantProfile(string n,float k,float p,float f,float t,string prep,float days,string habitat){name=n;kcal=k;protein=p;fat=f;toxin=t;preparation=prep;qualityHalfLifeDays=days;this.habitat=habitat;} }
}
