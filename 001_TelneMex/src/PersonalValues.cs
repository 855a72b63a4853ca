using System;
using System.Collections.Generic;
namespace TelneMex{
/// <summary>
/// Serialized weights, 0–100, of a survivor's values, keyed by SurvivorEngine.ValueNames; Get
/// reads a missing value as 50, like Person.Get.
/// </summary>
[Serializable]public class PersonalValues{public bool initialized;public List<Score> weights=new List<Score>();public float Get(string key)=>Person.Get(weights,key);}
}
