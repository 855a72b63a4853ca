using System;
using System.Collections.Generic;
using UnityEngine;
namespace TelneMex{
/// <summary>
/// Serialized record of one thing built or found on the island: shelters, caves, campfires,
/// torches, storage, rafts, wreckage, baggage, houses and human remains, told apart by kind. owner
/// is the builder or the person the remains belong to, 0 for none. Unless set, a record holds one
/// occupant and 80 kg like a storage chest (fires, torches and remains set their own, often 0);
/// integrity starts whole at 1 and only fire lowers it. Every mass is in kilograms.
/// </summary>
[Serializable]public class StructureRecord{public int id,owner,cellId,tier,incident,occupantCapacity=1,remainsPerson,buriedBy,bathroomUser,lastModifiedBy,toolsIssued;public string kind="",name="",fireReason="";public Vector3 position;public bool lit,burning,destroyed,departed,buried,escaped,coverHazard,publicAccess,usableCover,seaworthyTested;public float woodKg,ashKg,charcoalKg,materialKg,originalMaterialKg,capacityKg=80,quality,integrity=1,caveDampness,flammableFuelKg,fireWetness,dirt,bodyMassKg,initialBoneMass,edibleRemainsKg,remainsQuality;public double bathroomUntil;public List<SupplyItem> items=new List<SupplyItem>();}
}
