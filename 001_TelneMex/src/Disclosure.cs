using System;
namespace TelneMex{
/// <summary>
/// Serialized note of one piece of information passed between two survivors, kept by each side:
/// the hour, the other person, the site and topic, the outcome (shared, withheld, received), the
/// hour the fact was observed and the confidence in it.
/// </summary>
[Serializable]public class Disclosure{public int hour,other,site,observedHour;public string topic,outcome,text,reason;public float confidence;}
}
