/*
 * Serializable state for where a character thinks the island is: a position estimate with
 * confidence and distances, route progress, summary and evidence text, and dated reports with
 * source, claim and confidence.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace TelneMex{
[Serializable]public class LocationTheory{public bool initialized,routeKnown,analyzed,readRouteCard;public float rememberedHours,routeProgress;public string origin="",destination="";public float confidence,uncertaintyKm,departureKm,destinationKm,orientationConfidence;public int updatedHour,lastLookoutHour=-1000;public double latitude,longitude;public string summary="I have not worked out where this island is.",evidence="No geographic position verified.";public List<LocationReport> reports=new List<LocationReport>();}
[Serializable]public class LocationReport{public int source,hour;public string claim,response;public float confidence;}
}
