/*
 * Simulates an island ecosystem hour by hour over a 25×25 grid of land sites, keeping water,
 * plants, fruit, wood, fish, fire and harvested food lots in one shared EcologyState. The
 * constructor seeds or restores that state, and Initialize sizes each site's yield so the yearly
 * food supply matches the map's managed capacity. Each Tick applies rule overrides, advances the
 * hour, rolls new daily weather at midnight, derives hourly weather, then moves water and biomass
 * through every site and ages stored food. Harvest, Prepare, GatherWood, Salvage, Ignite and
 * collector placement take from the same stocks and record each flow in state.ledger, which
 * WaterBalanceError and Integrity audit. Weather and ecology draw from separate seeds, so extra
 * draws in one stream never shift the other.
 */
using System;using System.Collections.Generic;using System.Linq;using UnityEngine;
namespace TelneMex {
public partial class LivingWorld {
 /// <summary>
 /// Receives each message Log writes, before it is stored in the journal.
 /// </summary>
 public Action<string> logObserver;
 /// <summary>
 /// KcalPerPersonDay sets the total food energy Initialize spreads across sites.
 /// </summary>
 public const float KcalPerPersonDay=2400f, ProteinPerPersonDay=0.05f, FatPerPersonDay=0.05f;
 public const int ManagedTarget=50;
 public readonly WorldGenerator map;public EcologyState state;
 /// <summary>
 /// seasonNormalization holds the mean of SeasonRaw over a 365-day year, so dividing by it makes
 /// the hourly growth multiplier average 1 across a year.
 /// </summary>
 readonly EnvironmentOptions options;float seasonNormalization;int sitesInitialized;
 /// <summary>
 /// Cell and lot species strings are used as keys into this table everywhere, so any species
 /// assigned in code must match one of these names exactly.
 /// </summary>
 public static readonly Dictionary<string,PlantProfile> Species=new(){
  {"Human remains",new PlantProfile("Human remains",1000,.15f,.05f,0,"Cook",.5f,"Human remains; extreme survival choice with residual health risks")},{"Banana fruit",new PlantProfile("Banana fruit",890,.011f,.003f,0,"None",4,"Tropical fruit grove")},{"Bramble berries",new PlantProfile("Bramble berries",430,.014f,.005f,0,"None",2,"Temperate thicket")},{"Crowberry-type fruit",new PlantProfile("Crowberry-type fruit",450,.01f,.003f,0,"None",3,"Cold heath")},
  {"Wild starchy roots",new PlantProfile("Wild starchy roots",800,.02f,.002f,.25f,"Cook",12,"Potential root-growing ground")},{"Bitter-root analogue",new PlantProfile("Bitter-root analogue",1200,.015f,.003f,.85f,"Verified detoxification",8,"Tropical roots; fictional toxicity abstraction")},
  {"Hardy grain",new PlantProfile("Hardy grain",3400,.12f,.025f,0,"Cook",100,"Potential cultivation ground")},{"Oak-type nuts",new PlantProfile("Oak-type nuts",3800,.07f,.24f,.4f,"Verified detoxification",30,"Temperate woodland; fictional processing abstraction")},{"Coastal nuts",new PlantProfile("Coastal nuts",4200,.08f,.36f,0,"None",30,"Tropical woodland")},{"Hazel-type nuts",new PlantProfile("Hazel-type nuts",6200,.15f,.6f,0,"None",45,"Cool sheltered woodland")},{"Unknown toxic berries",new PlantProfile("Unknown toxic berries",400,.01f,.005f,1,"Not food",3,"Toxic look-alike; never included in capacity")},
  {"Coastal fish",new PlantProfile("Coastal fish",1200,.2f,.04f,0,"Cook",.6f,"Nearshore marine food web")},{"Oily coastal fish",new PlantProfile("Oily coastal fish",1800,.2f,.11f,0,"Cook",.6f,"Seasonal cool-water fish")},{"Intertidal shellfish",new PlantProfile("Intertidal shellfish",850,.13f,.015f,0,"Cook",.5f,"Intertidal beds")}};
 /// <summary>
 /// Shortest travel-time arrays from RouteHours, keyed by the rounded start position and reused by
 /// later calls from the same point.
 /// </summary>
 readonly Dictionary<string,float[]> routes=new();
 public LivingWorld(WorldGenerator map,EcologyState saved=null){
  // A save with no cells counts as missing: only its hour (clamped to at least 0) is kept and
  // everything else is rebuilt. New seeds come from the map hash, so one island always gets the
  // same weather and ecology.
  bool missingMap=saved!=null&&(saved.cells==null||saved.cells.Count==0);int requestedHour=missingMap?Math.Max(0,saved.hour):0;if(missingMap)saved=null;this.map=map;options=map.settings.environment??new EnvironmentOptions();state=saved??new EcologyState{weatherSeed=map.hash^87319,ecologySeed=map.hash^97127};seasonNormalization=0;for(int d=0;d<365;d++)seasonNormalization+=SeasonRaw(d);seasonNormalization/=365;
  // Initialize must run before DailyWeather, whose lightning check reads the cells, and
  // initialWaterL is recorded afterwards so the water audit baseline includes the starting soil
  // water and snow.
  if(saved==null){state.aquiferL*=map.AreaFraction;state.springL*=map.AreaFraction;state.hour=requestedHour>0?requestedHour:(int)map.settings.timeOfDay;Initialize();DailyWeather();Weather();state.ledger.initialWaterL=WaterStored();
   Log("A mature, uninhabited ecosystem. No people or automatic harvesters.");if(missingMap&&requestedHour>0)Log("Recovered missing resource map from this island seed; ecological stocks initialized at the saved time.");}
  else sitesInitialized=state.cells.Count;}
 /// <summary>
 /// Linear congruential step in wrapping int arithmetic; the +.5 offset keeps the result strictly
 /// between 0 and 1, which the Log of WeatherRandom() relies on.
 /// </summary>
 static float Next(ref int seed){seed=seed*1664525+1013904223;return((uint)seed+.5f)/4294967296f;}
 /// <summary>
 /// Each stream advances only its own seed.
 /// </summary>
 float EcologyRandom()=>Next(ref state.ecologySeed);float WeatherRandom()=>Next(ref state.weatherSeed);
 /// <summary>
 /// Example: startDay 300 at hour 2400 gives (300 + 100) % 365 = day 35; Year counts 8760-hour
 /// years starting from 1.
 /// </summary>
 public int Day=>(options.startDay+state.hour/24)%365;public int Year=>state.hour/8760+1;
 void Initialize(){
  // Samples run from -2100 to 2100 in steps of 175 (scaled) and ocean points are skipped. Slope is
  // the gradient from central differences 15 units either side, in degrees; a 15-unit rise across
  // 30 units gives atan(0.5) ≈ 26.6°.
  for(int y=0;y<25;y++)for(int x=0;x<25;x++){float px=(-2100+x*4200f/24)*map.LinearScale,pz=(-2100+y*4200f/24)*map.LinearScale;if(!map.Land(px,pz))continue;int b=map.Biome(px,pz);float h=map.Height(px,pz),slope=Mathf.Atan(Mathf.Sqrt(Mathf.Pow(map.Height(px+15*map.LinearScale,pz)-map.Height(px-15*map.LinearScale,pz),2)+Mathf.Pow(map.Height(px,pz+15*map.LinearScale)-map.Height(px,pz-15*map.LinearScale),2))/(30*map.LinearScale))*Mathf.Rad2Deg;
   // Fertility is drawn between 0.35 and 0.95 and then copied into initialFertility, the reference
   // later growth compares against; soilL is litres per m² until it is multiplied by area below.
   var c=new EcologyCell{id=state.cells.Count,x=px,z=pz,biome=b,height=h,slope=slope,exposure=Mathf.Clamp01(.25f+h/250f+slope/70f),fertility=.35f+EcologyRandom()*.6f,initialFertility=.7f,coastal=map.Fraction(px,pz)>.78f};c.initialFertility=c.fertility;c.soilL=70;c.snowL=0;
   // The toxic-berry draw happens for every cell before the biome test, so the ecology stream
   // advances the same amount whatever the biome.
   c.species=b==4?(map.Climate=="Tropical"?"Coastal nuts":map.Climate=="Cold"?"Hazel-type nuts":c.id%2==0?"Hazel-type nuts":"Oak-type nuts"):(map.Climate=="Tropical"?"Banana fruit":map.Climate=="Cold"?"Crowberry-type fruit":"Bramble berries");if(EcologyRandom()<.08f && b!=1&&b!=2&&b!=5&&b!=6&&b!=7)c.species="Unknown toxic berries";
   c.soilDepthCm=15+EcologyRandom()*35;c.pollinators=.5f+EcologyRandom()*.5f;c.liveWoodKg=b==4?8000+EcologyRandom()*8000:b==3?500+EcologyRandom()*1000:0;c.fallenWoodKg=c.liveWoodKg*.025f;c.litterKg=100;c.wildlifeKg=b==4?15:4;
   // Ruin salvage shrinks exponentially with ruinAge (age 150 leaves e^-1 ≈ 37%), and integrity
   // falls linearly to zero by about age 180 before the random loss.
   if(b==7){c.salvageKg=(400+EcologyRandom()*1000)*Mathf.Exp(-options.ruinAge/150f);c.contamination=.1f+EcologyRandom()*.5f;c.structuralIntegrity=Mathf.Clamp01(1-options.ruinAge/180f-EcologyRandom()*.2f);}
   state.cells.Add(c);}
  // This second pass needs the final cell count, since each site gets an equal share of the map
  // area. In Cold climates the starting snow depends on where the start day falls in the season,
  // up to 35 L/m² at midwinter.
  float area=map.AreaM2/state.cells.Count;foreach(var c in state.cells){c.areaM2=area;c.litterKg*=map.AreaFraction;c.wildlifeKg*=map.AreaFraction;c.salvageKg*=map.AreaFraction;c.soilL*=area;float seasonSine=Mathf.Sin(2*Mathf.PI*(Day-81)/365)*(options.southernHemisphere?-1:1),seasonCos=Mathf.Cos(2*Mathf.PI*(Day-81)/365)*(options.southernHemisphere?-1:1);if(map.Climate=="Cold")c.snowL=area*(Mathf.Max(0,-seasonSine)*35+(seasonCos>0?Mathf.Max(0,1-Mathf.Abs(seasonSine))*15:0));
   // Wood figures were per 30,000 m² and are rescaled to the cell's area; live wood may regrow to
   // 125% of its starting amount.
   c.liveWoodKg*=area/30000;c.fallenWoodKg*=area/30000;c.woodCapacityKg=c.liveWoodKg*1.25f;}
  // StableRank gives a fixed order from id and map hash, so the same cells are picked without
  // drawing from the ecology stream. If fewer than 8 flat inland biome-3 cells exist, any cell
  // outside biomes 1, 2, 6 and 7 may be used.
  var arable=state.cells.Where(c=>c.biome==3&&c.slope<14&&!c.coastal).OrderBy(c=>StableRank(c.id)).Take(16).ToArray();if(arable.Length<8)arable=state.cells.Where(c=>c.biome!=1&&c.biome!=2&&c.biome!=6&&!(c.biome==7)).OrderBy(c=>StableRank(c.id)).Take(16).ToArray();
  // Example: Temperate, AreaFraction 1, resourceBaseline 40 and 16 cells gives 5 / 16 = 0.3125 ha
  // each; even ids grow roots and odd ids grain.
  foreach(var c in arable){c.arableHa=(map.Climate=="Cold"?8:map.Climate=="Tropical"?4:5)*map.AreaFraction*(map.settings.resourceBaseline/40f)/Mathf.Max(1,arable.Length);c.species=c.id%2==0?(map.Climate=="Tropical"?"Bitter-root analogue":"Wild starchy roots"):"Hardy grain";}
  // Yearly energy for ManagedCapacity people, divided by 0.72 so production exceeds consumption:
  // 50 people need 50 × 2400 × 365 / 0.72 ≈ 60.8 million kcal. Shares go to wild land (cat 0),
  // arable (cat 1) and woodland (cat 2); the last 0.22 matches the coastal fishing share below.
  double requiredKcal=map.ManagedCapacity*KcalPerPersonDay*365/.72;float[] split={.12f,.44f,.22f,.22f};
  // Each cell's weight is compared only with other non-toxic cells of its own category.
  foreach(var c in state.cells){var sp=Species[c.species];int cat=c.arableHa>0?1:(c.biome==4?2:0);float w=ResourceWeight(c);double total=state.cells.Where(q=>(q.arableHa>0?1:(q.biome==4?2:0))==cat&&q.species!="Unknown toxic berries").Sum(q=>ResourceWeight(q));
   // Kilograms follow from the category's energy share times the cell's weight fraction, divided
   // by the species kcal figure: an arable grain cell weighing 0.3125 of 5.0 gets 60.8M × 0.44 ×
   // 0.0625 / 3400 ≈ 492 kg. Barren biomes are then forced to zero.
   c.annualProduceKg=c.species=="Unknown toxic berries"?2*map.AreaFraction:(float)(requiredKcal*split[cat]*w/Math.Max(.1,total)/sp.kcal);if(c.biome==1||c.biome==2||c.biome==5||c.biome==6||c.biome==7)c.annualProduceKg=0;
   // Standing capacity is 70% of annual yield on arable land and 20% elsewhere, never below
   // AreaFraction; plants start at 55–95% of capacity.
   c.plantCapacityKg=Mathf.Max(map.AreaFraction,c.annualProduceKg*(c.arableHa>0?.7f:.2f));c.plantKg=c.plantCapacityKg*(.55f+EcologyRandom()*.4f);c.ripeKg=c.plantKg*.12f;c.fallenFruitKg=c.ripeKg*.05f;c.seedBankKg=c.plantCapacityKg*.015f;
   // Every third id gets shellfish, other even ids outside the tropics get oily fish, and the rest
   // get coastal fish. The 0.22 marine energy share is split evenly over coastal cells, and stocks
   // start at 60–80% of capacity.
   if(c.coastal){int n=state.cells.Count(q=>q.coastal);c.marineSpecies=c.id%3==0?"Intertidal shellfish":map.Climate!="Tropical"&&c.id%2==0?"Oily coastal fish":"Coastal fish";c.annualMarineKg=(float)(requiredKcal*.22/Math.Max(1,n)/Species[c.marineSpecies].kcal);c.fishCapacityKg=c.annualMarineKg/2.28125f;c.fishKg=c.fishCapacityKg*(.6f+EcologyRandom()*.2f);c.juvenileFishKg=c.fishCapacityKg*.05f;c.fishFeedKg=c.fishCapacityKg*.2f;}
  }
  sitesInitialized=state.cells.Count;}
 float StableRank(int id)=>Mathf.Abs(Mathf.Sin(id*19.193f+map.hash*.0001f));
 /// <summary>
 /// Barren biomes weigh nothing. The Perlin noise is sampled at a coarse scale, so neighbouring
 /// cells get similar values and yields cluster.
 /// </summary>
 float ResourceWeight(EcologyCell c){if(c.biome==1||c.biome==2||c.biome==5||c.biome==6||c.biome==7)return 0;float clusters=Mathf.PerlinNoise(c.x/map.LinearScale*.001f+map.offset,c.z/map.LinearScale*.001f+map.offset);
  // Arable cells weigh by hectares. Other cells blend from 1 toward 0.2 + 2 × noise by
  // resourceClustering; with clustering 0.5 and noise 0.5 this gives Lerp(1, 1.2, 0.5) = 1.1, then
  // ×1.2 for woodland and × initial fertility.
  if(c.arableHa>0)return c.arableHa;return Mathf.Lerp(1,.2f+clusters*2,options.resourceClustering)*(c.biome==4?1.2f:1)*c.initialFertility;}
 void DailyWeather(){
  float prob=map.Climate=="Tropical"?.46f:map.Climate=="Cold"?.34f:.36f;bool wet=WeatherRandom()<prob;float annual=map.Climate=="Tropical"?1800:map.Climate=="Cold"?700:950;
  // Wet-day rain is exponentially distributed with mean annual / 365 / prob, so the expected
  // yearly total is about annual × rainfall before the 140 mm cap; Temperate gives a 7.2 mm mean.
  // The window lasts 2–12 h and always ends by hour 24.
  state.dailyRainMm=wet?Mathf.Min(140,-Mathf.Log(Mathf.Max(.001f,WeatherRandom()))*annual/365/prob*options.rainfall):0;state.rainDuration=2+WeatherRandom()*10;state.rainStart=WeatherRandom()*(24-state.rainDuration);
  state.dailyAnomaly=(WeatherRandom()-.5f)*6*options.weatherVariability;state.dailyWind=1.5f+WeatherRandom()*6+Mathf.Max(0,state.dailyRainMm-12)*.15f*options.weatherVariability;state.dailyCloud=wet?.65f+WeatherRandom()*.3f:WeatherRandom()*.35f;state.windDirection=WeatherRandom()*360;
  // Because of short-circuiting, the lightning draw only consumes a weather number on days with
  // more than 20 mm of rain.
  if(Rules.weather&&Rules.fireSpread&&state.dailyRainMm>20&&WeatherRandom()<.01f*options.weatherVariability){
  // The target is chosen with the ecology stream from dry woodland cells (under 25 L/m² of soil
  // water, over 20 kg fallen wood); the index is clamped in case the draw rounds up.
  var dry=state.cells.Where(c=>c.biome==4&&c.soilL/c.areaM2<25&&c.fallenWoodKg>20).ToArray();if(dry.Length>0){var ign=dry[Mathf.Min(dry.Length-1,(int)(EcologyRandom()*dry.Length))];ign.burningKg=15;ign.wildfire=true;Log("Lightning ignited dry fuel; approaching rain may extinguish it.");}}}
 void Weather(){
  // Fixed values replace the weather, but DailyWeather still draws from the weather stream each
  // day.
  if(!Rules.weather){state.temperatureC=23;state.rainMmHour=0;state.windMS=2;state.cloud=.15f;state.humidity=.55f;state.daylightHours=12;state.weather="Mild test weather";state.tideM=0;return;}
  float seasonalSine=Mathf.Sin(2*Mathf.PI*(Day-81)/365f),seasonalSign=(options.southernHemisphere?-1:1);float seasonalMean=map.Climate=="Tropical"?26:map.Climate=="Cold"?3:12,amplitude=map.Climate=="Tropical"?2:map.Climate=="Cold"?14:11;
  // The daily term peaks at hour 14 (+3 °C). A day's rain falls evenly across its window: 12 mm
  // over 4 h gives 3 mm per hour.
  state.temperatureC=seasonalMean+amplitude*seasonalSine*seasonalSign+Mathf.Sin((state.hour%24-8f)/24*Mathf.PI*2)*3+state.dailyAnomaly;state.rainMmHour=state.hour%24>=state.rainStart&&state.hour%24<state.rainStart+state.rainDuration?state.dailyRainMm/state.rainDuration:0;
  state.windMS=state.dailyWind;state.cloud=state.dailyCloud;state.humidity=state.rainMmHour>0?.92f:.55f+state.cloud*.25f;
  // Tide swings around 0 with an amplitude that varies between 0.7 and 1.5 m.
  state.daylightHours=Daylight(Day);state.tideM=Mathf.Sin(state.hour/12.42f*Mathf.PI*2)*(1.1f+.4f*Mathf.Sin(state.hour/354.48f*Mathf.PI*2));
  state.weather=state.rainMmHour>0?(state.temperatureC<0?"Snow":(state.windMS>12?"Storm":"Rain")):(state.cloud>.55f?"Overcast":"Fair");}
 public void Tick(){
  // ApplyTestRules runs before the hour advances; new daily weather is drawn each time the hour
  // reaches a multiple of 24.
  ApplyTestRules();state.hour++;if(state.hour%24==0)DailyWeather();Weather();
  // The 0.1 floor keeps the divisor positive; cloud can cut light by at most 15%.
  float cadenceSeason=SeasonRaw(Day)/Mathf.Max(.1f,seasonNormalization),daylightIntensity=1-state.cloud*.15f;
  // A 3 °C daily anomaly reduces growth to 1 − 0.105 = 0.895.
  float anomalyCondition=Mathf.Clamp01(1-Mathf.Abs(state.dailyAnomaly)*.035f);
  double captured=0;
  foreach(var collector in state.collectors){
   if(state.temperatureC<0)continue; // frozen collection/storage
   // Collectors catch 85% of the rain on their area, limited by free capacity.
   float rain=Mathf.Min(collector.capacityL-collector.storedL,state.rainMmHour*collector.areaM2*.85f);collector.storedL+=rain;captured+=rain;
  }
  foreach(var c in state.cells){
   // Rain captured by collectors is taken out of cell 0's share, so each litre in rainInL ends up
   // in exactly one store and the water audit still balances.
   float rain=state.rainMmHour*c.areaM2;state.ledger.rainInL+=rain;if(c.id==0)rain=Mathf.Max(0,rain-(float)captured);
   // Temperature falls 0.0065° per unit of cell height.
   float shelteredTemp=state.temperatureC-c.height*.0065f;
   // Rain wets fuel; each dry hour dries it faster in heat and wind.
   c.fuelMoisture=Mathf.Clamp01(c.fuelMoisture+state.rainMmHour*.025f-(state.rainMmHour<=0?.003f+.0003f*Mathf.Max(0,shelteredTemp)+state.windMS*.0002f:0));
   float runoff=rain;
   // Below freezing, rain is stored as snow; above it, snow melts at 0.04 L per m² per
   // degree-hour.
   if(shelteredTemp<0){c.snowL+=rain;runoff=0;}else{float melt=Mathf.Min(c.snowL,shelteredTemp*.04f*c.areaM2);c.snowL-=melt;runoff+=melt;}
   float erosion=runoff*2.0E-06f*c.slope/30;c.soilDepthCm=Mathf.Max(1,c.soilDepthCm-erosion/c.areaM2*.06f);c.fertility=Mathf.Max(.05f,c.fertility-erosion/c.areaM2*.0001f);state.ledger.soilExportKg+=erosion;
   // Infiltration is 0.85 − 0.008 × slope, clamped to 0.35–0.9: a 20° slope keeps 69% and sends
   // the rest to the ocean.
   float soilToAquifer=runoff*Mathf.Clamp(.85f-c.slope*.008f,.35f,.9f);state.ledger.oceanOutL+=runoff-soilToAquifer;c.soilL+=soilToAquifer;
   // Soil holds at most 140 L/m²; overflow goes 80% to the aquifer and 20% to the ocean.
   float soilMax=c.areaM2*140;if(c.soilL>soilMax){float over=c.soilL-soilMax;c.soilL=soilMax;state.aquiferL+=over*.8f;state.ledger.oceanOutL+=over*.2f;}
   // Daytime is the daylight window centred on noon.
   float dayFraction=state.hour%24>12-state.daylightHours/2&&state.hour%24<12+state.daylightHours/2?1:0;
   // Daily evaporation per m² is spread over 24 h, weighted 0.1 at night and 1.9 in daylight,
   // scaled by cloud, wind and temperature, and limited to the water in the soil.
   float et=Mathf.Max(.002f,(map.Climate=="Tropical"?2.8f:map.Climate=="Cold"?1.3f:2)/24*(.1f+dayFraction*1.8f)*(1-state.cloud*.6f)*(1+state.windMS*.015f)*Mathf.Clamp((shelteredTemp+5)/20,.03f,1.2f))*c.areaM2;et=Mathf.Min(c.soilL,et);c.soilL-=et;state.ledger.evaporationOutL+=et;
   // Condition reaches 1 at 32 L/m² of soil water; fertility can lift growth up to 15% above its
   // starting level.
   float condition=Mathf.Clamp01(c.soilL/(c.areaM2*32));float fertilityFactor=Mathf.Clamp(c.fertility/Mathf.Max(.1f,c.initialFertility),0,1.15f);float fieldDaylight=condition*fertilityFactor*daylightIntensity*anomalyCondition;
   float tech=c.arableHa>0?Mathf.Lerp(.28f,1,c.cultivatedFraction):1;
   // Logistic growth: the 4p(1 − p) term is 1 at half capacity, so the cell then gains
   // annualProduceKg / 8760 per hour. At p = 0 or full capacity growth stops, and only seed
   // germination can restart an empty cell.
   float foodIncrement=(c.arableHa>0?1:.65f+.35f*c.pollinators)*c.annualProduceKg/8760*cadenceSeason*fieldDaylight*tech*4*Mathf.Clamp01(c.plantKg/c.plantCapacityKg)*(1-Mathf.Clamp01(c.plantKg/c.plantCapacityKg));
   c.plantKg+=foodIncrement;c.totalProducedKg+=foodIncrement;state.ledger.solarFoodKg+=foodIncrement;
   // Pollinators rise only while condition × season exceeds 0.5.
   float seedGermination=Mathf.Min(c.seedBankKg,c.seedBankKg*.0002f*cadenceSeason*condition);c.seedBankKg-=seedGermination;c.plantKg+=seedGermination;c.pollinators=Mathf.Clamp01(c.pollinators+(condition*cadenceSeason-.5f)*.00005f);
   // Ripening never pushes ripe stock above the total plant mass.
   float ripe=Mathf.Min(c.plantKg-c.ripeKg,c.plantKg*.0015f*cadenceSeason);ripe=Mathf.Max(0,ripe);c.ripeKg+=ripe;
   bool roots=c.species=="Wild starchy roots"||c.species=="Bitter-root analogue";
   // Roots never drop; arable crops shed far more slowly than wild plants.
   float detach=roots?0:(c.arableHa>0?4E-06f:8E-05f),wind=roots?0:(c.arableHa>0?1E-06f:8E-05f);
   // Wind above 6 m/s and hourly rain add to the fall.
   float fall=Mathf.Min(c.ripeKg,c.ripeKg*(detach+Mathf.Max(0,state.windMS-6)*wind+state.rainMmHour*wind*.3f));c.ripeKg-=fall;c.plantKg-=fall;c.fallenFruitKg+=fall;
   // The half-life in hours is at least 12 and doubles for every 10 °C below 20 (at 10 °C it is
   // twice as long).
   float halfLife=Mathf.Max(12,Species[c.species].qualityHalfLifeDays*24)*Mathf.Pow(2,(20-shelteredTemp)/10);
   // Exponential decay per hour; rotted fruit becomes litter.
   float decayed=Mathf.Min(c.fallenFruitKg,c.fallenFruitKg*(1-Mathf.Exp(-.693f/halfLife)));c.fallenFruitKg-=decayed;c.litterKg+=decayed;state.ledger.foodDecayKg+=decayed;
   float eaten=Mathf.Min(c.fallenFruitKg,c.fallenFruitKg*2E-05f);c.fallenFruitKg-=eaten;c.seedBankKg+=eaten;
   // Wildlife gains a tenth of what it eats, shrinks slowly otherwise, and never drops below 0.1
   // kg.
   float predation=Mathf.Min(c.fallenFruitKg,c.wildlifeKg*8E-05f);c.fallenFruitKg-=predation;state.ledger.wildlifeEatenKg+=predation;c.wildlifeKg=Mathf.Max(.1f,c.wildlifeKg+predation*.1f-c.wildlifeKg*.000005f);
   // Wood growth is logistic and stops at woodCapacityKg.
   float wood=c.liveWoodKg*7.5E-06f*Mathf.Clamp01(1-c.liveWoodKg/Mathf.Max(1,c.woodCapacityKg))*condition*cadenceSeason;c.liveWoodKg+=wood;state.ledger.woodGrowthKg+=wood;
   // Branches break faster in winds above 8 m/s.
   float breakBranch=Mathf.Min(c.liveWoodKg,c.liveWoodKg*(1E-06f+Mathf.Max(0,state.windMS-8)*4E-06f));c.liveWoodKg-=breakBranch;c.fallenWoodKg+=breakBranch;
   float woodDecay=Mathf.Min(c.fallenWoodKg,c.fallenWoodKg*2.5E-05f*Mathf.Pow(2,(shelteredTemp-15)/10)*condition);c.fallenWoodKg-=woodDecay;c.litterKg+=woodDecay;
   // Decomposed litter raises fertility, up to 1.
   float restored=Mathf.Min(c.litterKg,c.litterKg*2E-04f*condition*Mathf.Pow(2,(shelteredTemp-15)/10));c.litterKg-=restored;c.fertility=Mathf.Clamp01(c.fertility+restored/c.areaM2*.01f);
   if(c.fishCapacityKg>0){
    // autonomous marine food web: recruitment, feeding and maturation continue without player action
    float larvalRecruitment=c.annualMarineKg*10f/8760f*(.65f+.35f*state.daylightHours/12);c.fishFeedKg=Mathf.Min(c.fishCapacityKg,c.fishFeedKg+larvalRecruitment);
    // Feeding follows logistic growth of about 2.5% a day toward capacity, is limited to 10% of
    // the pool, and uses 10 kg of feed per kg of juvenile gain.
    float total=c.fishKg+c.juvenileFishKg;float feeding=Mathf.Max(0,total*.025f/24*(1-total/c.fishCapacityKg));feeding=Mathf.Min(feeding,c.fishFeedKg*.1f);c.fishFeedKg-=feeding*10;c.juvenileFishKg+=feeding;
    float matured=c.juvenileFishKg*.0007f;c.juvenileFishKg-=matured;c.fishKg+=matured;state.ledger.marineFoodKg+=feeding;}
   // Fires stop as soon as the fireSpread rule is turned off.
   if(c.burningKg>0&&!Rules.fireSpread){c.burningKg=0;c.wildfire=false;}
   if(c.burningKg>0){
    // A wildfire turns 1 + 0.15 × wind kg of canopy per hour into fallen wood and fuel, and burns
    // plants in proportion to the fire's size.
    if(c.wildfire){float canopyBurn=Mathf.Min(c.liveWoodKg,1+state.windMS*.15f);c.liveWoodKg-=canopyBurn;c.fallenWoodKg+=canopyBurn;c.burningKg+=canopyBurn;c.pollinators=Mathf.Max(0,c.pollinators-.005f);float vegetationBurn=Mathf.Min(c.plantKg,.005f*c.burningKg);c.plantKg-=vegetationBurn;c.ripeKg=Mathf.Min(c.ripeKg,c.plantKg);c.litterKg+=vegetationBurn;state.ledger.foodDecayKg+=vegetationBurn;}
    // Each mm/h of rain takes 0.4 kg off the fire, so 5 mm/h removes 2 kg per hour.
    float used=Mathf.Min(c.fallenWoodKg,Mathf.Min(c.burningKg,.8f*(1+state.windMS*.03f)));c.fallenWoodKg-=used;c.burningKg=Mathf.Max(0,c.burningKg-used-state.rainMmHour*.4f);state.ledger.burnedKg+=used;c.litterKg+=used*.025f;
    // Spread needs wind above 10 m/s and dry soil, with a 3% chance per hour; it reaches the first
    // cell in list order within 200 units, not necessarily the closest.
    if(state.windMS>10&&condition<.25f&&EcologyRandom()<.03f){var near=state.cells.FirstOrDefault(q=>q.id!=c.id&&Vector2.Distance(new Vector2(q.x,q.z),new Vector2(c.x,c.z))<200&&q.fallenWoodKg>2);if(near!=null){near.burningKg=Mathf.Min(5,near.fallenWoodKg);near.wildfire=true;}}}
   if(c.biome==7){c.structuralIntegrity=Mathf.Max(0,c.structuralIntegrity-1E-07f*(1+Mathf.Max(0,state.windMS-10)));c.salvageKg=Mathf.Max(0,c.salvageKg-c.salvageKg*3E-08f);}}
  // The aquifer drains 0.0012% per hour into the spring, which then overflows to the ocean above
  // its cap.
  float spring=Mathf.Min(state.aquiferL,state.aquiferL*1.2E-05f);state.aquiferL-=spring;state.springL+=spring;
  if(state.springL>60000*map.AreaFraction){state.ledger.oceanOutL+=state.springL-60000*map.AreaFraction;state.springL=60000*map.AreaFraction;}
  // Every 720 hours (30 days) the seasonal message is logged.
  AgeFood();if(state.hour%24==0){state.food.RemoveAll(f=>f.kg<.0001f);if(state.dailyRainMm>35)Log("Strong rain and wind moved existing fruit and branches to the ground.");if(state.hour%720==0)Log("Seasonal cycle continues: growth, feeding, decay and water movement.");}
 }
 /// <summary>
 /// Cellar and sealed storage lower the effective temperature before decay and drying are computed.
 /// </summary>
 void AgeFood(){foreach(var f in state.food){if(f.kg<=0)continue;float t=state.temperatureC;if(f.storage=="Cool cellar")t-=6;if(f.storage=="Sealed dry")t-=1;bool dehydrated=f.storage=="Dried"||f.storage=="Sealed dry";
  if(f.storage=="Air drying"&&state.rainMmHour<=0&&state.humidity<.75f&&t>8&&state.cloud<.55f){
   // Drying needs a dry, calm-humidity, warm, mostly clear hour and gains 0.5–2 drying-hours by
   // wind; after 36 the lot becomes Dried.
   f.dryingHours+=Mathf.Clamp(state.windMS/3,.5f,2);if(f.dryingHours>=36){Dehydrate(f,.9f);f.storage="Dried";dehydrated=true;}}
  // Dried stock decays twelve times more slowly, and the rate doubles for every 10 °C above 20;
  // quality drops with the same exponential as mass.
  float half=Species[f.species].qualityHalfLifeDays*24*(dehydrated?12:1),rate=.693f/Mathf.Max(1,half)*Mathf.Pow(2,(t-20)/10),loss=f.kg*(1-Mathf.Exp(-rate));f.kg-=loss;f.quality*=Mathf.Exp(-rate);state.ledger.foodDecayKg+=loss;
  // Lost mass returns to its source cell's litter only when the cell id is in range.
  EcologyCell site=f.cellId>=0&&f.cellId<state.cells.Count?state.cells[f.cellId]:null;if(site!=null)site.litterKg+=loss;
  // Fish or cooked food that is not dried and sits above 4 °C spoils once it has been exposed for
  // more than 2 hours.
  if(f.species.Contains("fish")||f.preparation=="Cooked"){if(t>4&&!dehydrated)f.unsafeExposureHours++;
  if(f.unsafeExposureHours>2)f.spoiled=true;}
  if(f.quality<.2f)f.spoiled=true;}}
 public FoodLot Harvest(int id,float requestedKg,bool marine=false,bool lowTideScheduled=false,int ownerId=0){
  // Rules are applied first, so in unlimited mode the stock is topped up before picking.
  var c=state.cells.Find(q=>q.id==id);if(c==null||requestedKg<=0)return null;ApplyTestRules();
  // Shellfish cannot be taken while the tide is above 0.2 m unless a low tide was scheduled.
  if(marine&&c.marineSpecies=="Intertidal shellfish"&&state.tideM>.2f&&!lowTideScheduled){
   return null;}
  // Land picking keeps a reserve of 2% of plant capacity on the plant: with 30 kg ripe and
  // capacity 500, 20 kg plus fallen fruit is available.
  string species=marine?c.marineSpecies:c.species;float stock=marine?c.fishKg:Mathf.Max(0,c.ripeKg-c.plantCapacityKg*.02f)+c.fallenFruitKg;float actual=Mathf.Min(requestedKg,stock);
  if(actual<=0)return null;
  if(marine){c.fishKg-=actual;c.totalMarineHarvestKg+=actual;}
  else{
   // Fallen fruit is taken first; only the rest comes off the plant and costs fertility.
   c.totalHarvestedKg+=actual;float picked=Mathf.Min(actual,c.fallenFruitKg);c.fallenFruitKg-=picked;float removed=actual-picked;c.ripeKg-=removed;c.plantKg-=removed;c.fertility=Mathf.Max(.05f,c.fertility-removed/c.areaM2*.001f);
  }
  state.ledger.harvestedKg+=actual;var lot=new FoodLot{ownerId=ownerId,id=state.nextLot++,cellId=id,hour=state.hour,species=species,kg=actual,toxin=Species[species].toxin};state.food.Add(lot);
  if(ownerId==0)Log("Observer test harvested "+actual.ToString("0.0")+" kg "+species+" from site "+id+". Stock was removed locally.");return lot;}
 public bool Prepare(FoodLot lot,string process){
  // Damp fuel costs more wood, from 1× to 2× the base amount.
  if(lot==null||lot.spoiled)return false;var site=state.cells.Find(q=>q.id==lot.cellId);if(site==null)return false;float burnFactor=1+site.fuelMoisture;
  if(process=="Air dry"){if(lot.species.Contains("fish")||lot.preparation=="Cooked"||lot.storage=="Dried"||lot.storage=="Sealed dry")return false;lot.storage="Air drying";return true;}
  // Only raw grain or nuts other than oak-type nuts can be sealed dry.
  if(process=="Dry storage"){if(lot.species!="Hardy grain"&&!lot.species.Contains("nuts"))return false;if(lot.preparation=="Raw"&&lot.species!="Oak-type nuts"){lot.storage="Sealed dry";lot.waterActivity=.55f;return true;}return false;}
  // Fire drying burns wood equal to half the lot's weight times burnFactor.
  if(process=="Dried"){if(lot.storage=="Dried")return false;float fuel=lot.kg*.5f*burnFactor;if(site.fallenWoodKg<fuel)return false;site.fallenWoodKg-=fuel;state.ledger.burnedKg+=fuel;lot.storage="Dried";Dehydrate(lot,.9f);return true;}
  // Cooking clears toxin only for species whose profile preparation is Cook.
  if(process=="Cook"&&site.fallenWoodKg>=.5f*burnFactor){site.fallenWoodKg-=.5f*burnFactor;state.ledger.burnedKg+=.5f*burnFactor;lot.preparation="Cooked";if(Species[lot.species].preparation=="Cook")lot.toxin=0;return true;}
  // Detoxification also uses 10 L of spring water, booked as exported so the water audit still
  // balances.
  if(process=="Verified detoxification"&&Species[lot.species].preparation==process&&site.fallenWoodKg>=burnFactor&&state.springL>=10){site.fallenWoodKg-=burnFactor;state.ledger.burnedKg+=burnFactor;state.springL-=10;state.ledger.waterExportedL+=10;lot.toxin=0;lot.preparation=process;return true;}
  // Unknown processes and unmet conditions leave the lot unchanged.
  return false;}
 void Dehydrate(FoodLot lot,float retainedNutrition){
  float edibleYield=lot.species=="Hardy grain"?.9f:lot.species=="Hazel-type nuts"?.95f:lot.species=="Oak-type nuts"?.75f:lot.species=="Coastal nuts"?.6f:lot.species=="Oily coastal fish"?.45f:.3f;
  // Per-kg nutrition rises while total nutrition falls to the retained share: fish at 0.3 yield
  // and 0.9 retained gets ×3 per kg on 30% of the mass, so 0.9 of the original overall.
  float old=lot.kg;lot.kg*=edibleYield;lot.nutritionScale*=retainedNutrition/edibleYield;lot.waterActivity=.55f;state.ledger.processingLossKg+=old-lot.kg;
 }
 /// <summary>
 /// One collector per cell; its 2 kg of wood comes from fallen wood.
 /// </summary>
 public void PlaceTestCollector(int id){if(state.collectors.Any(c=>c.cellId==id))return;var cell=state.cells.Find(c=>c.id==id);if(cell==null||cell.fallenWoodKg<2)return;cell.fallenWoodKg-=2;state.ledger.constructionWoodKg+=2;state.collectors.Add(new RainCollector{cellId=id});Log("Observer placed a 2 m² collection test rig; 2 kg fallen wood transferred into it.");}
 public float GatherWood(int id,float kg){var c=state.cells.Find(q=>q.id==id);if(c==null)return 0;float actual=Mathf.Min(kg,c.fallenWoodKg);c.fallenWoodKg-=actual;state.ledger.woodExportedKg+=actual;return actual;}
 public float Salvage(int id,float kg){var c=state.cells.Find(q=>q.id==id);if(c==null)return 0;float actual=Mathf.Min(kg,c.salvageKg);c.salvageKg-=actual;state.ledger.salvageExportedKg+=actual;return actual;}
 /// <summary>
 /// Ignition is refused in rain above 1 mm/h or when fuel moisture is over 0.65.
 /// </summary>
 public bool Ignite(int id){var c=state.cells.Find(q=>q.id==id);if(!Rules.fireSpread||c==null||c.fallenWoodKg<1||state.rainMmHour>1||c.fuelMoisture>.65f)return false;c.burningKg=Mathf.Min(5,c.fallenWoodKg);Log("Observer introduced an ignition at site "+id+".");return true;}
 public double WaterStored()=>state.aquiferL+state.springL+state.cells.Sum(c=>(double)c.soilL+c.snowL)+state.collectors.Sum(c=>(double)c.storedL)+state.water.Sum(c=>(double)c.litres);
 /// <summary>
 /// Zero when every inflow and outflow was booked: stock plus losses, minus the initial store and
 /// every arrival.
 /// </summary>
 public double WaterBalanceError()=>WaterStored()+state.ledger.evaporationOutL+state.ledger.oceanOutL+state.ledger.waterExportedL-state.ledger.initialWaterL-state.ledger.rainInL-state.ledger.seaInL-state.ledger.arrivalWaterL;
 public string CapacityDescription=>map.ManagedCapacity.ToString("0.#")+"-person managed resource target · "+map.Size+"/10 size · "+(map.AreaM2/1000000f).ToString("0.#")+" km². Survival still depends on access, work, sharing, preparation, storage and seasons.";
 /// <summary>
 /// Stores default rules on the map settings the first time they are read.
 /// </summary>
 public WorldRules Rules=>map.settings.rules??=new WorldRules();
 public void ApplyTestRules(){
  if(!Rules.finiteResources){
   // Continuous external supply, budgeted so the water conservation audit continues to explain every litre.
   float targetAquifer=3E+08f*map.AreaFraction,aquiferTopUp=Mathf.Max(0,targetAquifer-state.aquiferL);state.aquiferL+=aquiferTopUp;state.ledger.arrivalWaterL+=aquiferTopUp;
   float targetSprings=40000*map.AreaFraction,springTopUp=Mathf.Max(0,targetSprings-state.springL);state.springL+=springTopUp;state.ledger.arrivalWaterL+=springTopUp;
  }
  foreach(var c in state.cells){
   // Any species with a toxin above zero is swapped for the climate's fruit, permanently for that
   // cell.
   if(!Rules.poisonousFood&&Species[c.species].toxin>0)c.species=map.Climate=="Tropical"?"Banana fruit":map.Climate=="Cold"?"Crowberry-type fruit":"Bramble berries";
   if(!Rules.fireSpread){c.burningKg=0;c.wildfire=false;}
   if(!Rules.finiteResources){
    // A rolling, non-accumulating food/wood source. Every trickle is logged as arrival of stock.
    float foodToAdd=Mathf.Max(0,c.plantCapacityKg*.5f-c.ripeKg);c.ripeKg+=foodToAdd;c.plantKg=Mathf.Max(c.plantKg,c.ripeKg);state.ledger.arrivalFoodKg+=foodToAdd;
        float fishToAdd=Mathf.Max(0,c.fishCapacityKg*.8f-c.fishKg);c.fishKg+=fishToAdd;state.ledger.arrivalFoodKg+=fishToAdd;
    float woodToAdd=Mathf.Max(0,10-c.fallenWoodKg);c.fallenWoodKg+=woodToAdd;state.ledger.arrivalWoodKg+=woodToAdd;
   }
  }
 }
 public float RouteHours(Vector2 from,EcologyCell to,float carriedKg=0){
  // Start points that round to the same whole units share one cached result.
  string key=from.x.ToString("0")+"/"+from.y.ToString("0");
  // Dijkstra's algorithm over all cells, starting from the cell nearest the start point.
  if(!routes.TryGetValue(key,out var dist)){int n=state.cells.Count;dist=Enumerable.Repeat(float.PositiveInfinity,n).ToArray();var done=new bool[n];var start=state.cells.OrderBy(c=>(new Vector2(c.x,c.z)-from).sqrMagnitude).First();dist[start.id]=0;
   // Cells between 1 and 250 units apart are linked. Time is distance / 4000 per hour, slowed by
   // slope down to 15% speed, plus 0.05 h when either end is biome 1; 175 flat units take about
   // 0.044 h.
   for(int it=0;it<n;it++){int u=-1;float best=float.PositiveInfinity;for(int i=0;i<n;i++)if(!done[i]&&dist[i]<best){u=i;best=dist[i];}if(u<0)break;done[u]=true;var cu=state.cells[u];foreach(var c in state.cells){float d=Vector2.Distance(new Vector2(cu.x,cu.z),new Vector2(c.x,c.z));if(d<1||d>250*map.LinearScale)continue;float slopePenalty=Mathf.Abs(c.height-cu.height)/d;float h=d/(4000*Mathf.Clamp(1-slopePenalty*2,.15f,1))+((cu.biome==1||c.biome==1)?.05f:0);if(best+h<dist[c.id])dist[c.id]=best+h;}}
   routes[key]=dist;}
  // A load of 25 kg or more doubles the time; rain and frost add more. Cells that cannot be
  // reached return infinity.
  float weatherPenalty=1+state.rainMmHour*.02f+(state.temperatureC<0?.2f:0);return dist[to.id]*(1+Mathf.Clamp01(carriedKg/25))*weatherPenalty;}
 /// <summary>
 /// At most 0.8 kg/h of fuel: 0.8 × 18e6 / 3600 × 0.25 = 1000 W spread over a sphere, about 3.2
 /// W/m² at 5 units.
 /// </summary>
 public float RadiantHeatWm2(int cellId,float distanceM){var c=state.cells.Find(q=>q.id==cellId);if(c==null||c.burningKg<=0)return 0;float flameKgS=Mathf.Min(c.fallenWoodKg,.8f);return flameKgS*18E+06f/3600*.25f/(4*Mathf.PI*Mathf.Max(1,distanceM*distanceM));}
 /// <summary>
 /// The journal keeps the 100 newest entries, newest first.
 /// </summary>
 public void Log(string text){logObserver?.Invoke(text);state.journal.Insert(0,new Entry(state.hour,text));if(state.journal.Count>100)state.journal.RemoveAt(100);}
 /// <summary>
 /// Hours until quality decays to 0.2, solving q·e^(−rate·t) = 0.2; unsafe fish or cooked food is
 /// also limited to its remaining 2-hour exposure.
 /// </summary>
 public static float RemainingFoodHours(FoodLot f,float temperature){float half=Species[f.species].qualityHalfLifeDays*24*(f.storage=="Dried"||f.storage=="Sealed dry"?12:1);float rate=.693f/Mathf.Max(1,half)*Mathf.Pow(2,(temperature-20)/10);float hours=Mathf.Max(0,Mathf.Log(Mathf.Max(.2f,f.quality)/.2f)/Mathf.Max(.000001f,rate));if((f.species.Contains("fish")||f.preparation=="Cooked")&&f.storage!="Dried"&&f.storage!="Sealed dry"&&temperature>4)hours=Mathf.Min(hours,Mathf.Max(0,2-f.unsafeExposureHours));return hours;}
 /// <summary>
 /// A lot is edible only with stock, not spoiled, toxin at most 0.01, and any preparation its
 /// species requires already done.
 /// </summary>
 public static bool IsEdible(FoodLot lot)=>lot!=null&&lot.kg>0&&!lot.spoiled&&lot.toxin<=.01f&&(Species[lot.species].preparation=="None"||(Species[lot.species].preparation=="Cook"&&lot.preparation=="Cooked")||(Species[lot.species].preparation=="Verified detoxification"&&lot.preparation==Species[lot.species].preparation));
 public string Integrity(){
  // Returns the first negative (below −0.01), NaN or infinite stock found.
  foreach(var c in state.cells)foreach(float v in new[]{c.soilL,c.snowL,c.liveWoodKg,c.fallenWoodKg,c.plantKg,c.ripeKg,c.fallenFruitKg,c.fishKg,c.fishFeedKg,c.salvageKg})if(float.IsNaN(v)||float.IsInfinity(v)||v<-.01f)return"Invalid stock at "+c.id;
  // Tolerance is 1000 L or 0.005% of total rain, whichever is larger.
  if(Math.Abs(WaterBalanceError())>Math.Max(1000,state.ledger.rainInL*.00005))return"Water accounting residual too large: "+WaterBalanceError();
  return null;}
}}
