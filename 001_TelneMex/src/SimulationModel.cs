/*
 * Age-banded factors, simulated dementia, and sorting of an incident manifest into arrivals,
 * confirmed deaths and missing people.
 */
using System;
using System.Linq;
using UnityEngine;

namespace TelneMex
{
 [Serializable] public class CognitiveHealth
 {
  public string condition = "None modeled"; public string stage = "None";
  public float recall = 100, orientation = 100, executiveFunction = 100, communication = 100, insight = 100;
  public float supportNeed;
  public bool PreExisting => stage != "None";
 }
 public static class AgeRules
 {
  public static string Band(int age)=> age<6?"0–5":age<15?"6–14":age<26?"15–25":age<45?"26–44":age<65?"45–64":age<75?"65–74":"75+";
  public static float MobilityBase(int age)=> age<6?.35f:age<15?.85f:age<45?1:age<65?.92f:age<75?.7f:.45f;
  public static float InjuryFactor(int age)=> age<6?1.5f:age<15?1.15f:age<45?1:age<65?1.3f:age<75?1.8f:2.6f;
  public static float IllnessFactor(int age)=> age<6?1.7f:age<65?1:age<75?1.4f:2.2f;
  public static CognitiveHealth GenerateCognition(int age,System.Random random)
  {
   var h=new CognitiveHealth();
   double prevalence= age<65?0:age<75?.04:age<85?.12:.25;
   // With probability 1 − prevalence the defaults are kept, so stage stays "None" and PreExisting
   // is false.
   if(random.NextDouble()>=prevalence)return h;
   h.condition=random.NextDouble()<.7?"Alzheimer-type dementia (simulation)":"Dementia, unspecified type (simulation)";
   double r=random.NextDouble(); h.stage=r<.6?"Mild":r<.9?"Moderate":"Severe";
   float loss= h.stage=="Mild"?1:h.stage=="Moderate"?2:3;
   // Each stage lowers the scores by a fixed multiple; Moderate (loss 2) gives recall 52 and
   // supportNeed 56.
   h.recall=100-loss*24; h.orientation=100-loss*20; h.executiveFunction=100-loss*22; h.communication=100-loss*15; h.insight=100-loss*18;
   h.supportNeed=loss*28;
   return h;
  }
  public static float ArrivalWeight(Person p,string method,float severity)
  {
   float mobility=(InjuryFactor(p.age)-1)*.3f+(1-MobilityBase(p.age))*.5f;
   float cognitive=p.cognitiveHealth.supportNeed/150f;
   float children= p.age<15 && p.relationships.Any(b=>b.family=="Parent")?.2f:0;
   // Example: age 80, Mild stage, Fitness 50, severity 0.5 gives mobility 0.755 and cognitive
   // ≈0.187, so the weight is 1 − 0.5×0.942 ≈ 0.53.
   return Mathf.Clamp(1-severity*(mobility+cognitive)+children+(p.Trait("Fitness")-50)/300f,.08f,1.5f);
  }
  public static void AllocateOutcomes(GeneratedGroup group,System.Random random)
  {
   var incident=group.incident;
   float severity=Mathf.Clamp01((incident.deaths+incident.missing*.4f)/Math.Max(1,incident.passengers+incident.crew));
   // Each key is an exponential draw divided by the weight, so people with a higher weight tend to
   // sort earlier and arrive; Max keeps Log away from zero.
   var order=incident.manifest.OrderBy(m=>-Math.Log(Math.Max(.00001,random.NextDouble()))/ArrivalWeight(m.profile,incident.transport,severity)).ToArray();
   var arrived=order.Take(incident.survivors).ToArray();
   // Anyone outside the arrivals is ranked by inverse weight with noise, so low-weight people tend
   // to come first.
   var missing=incident.manifest.Except(arrived).OrderByDescending(m=>(1f/ArrivalWeight(m.profile,incident.transport,severity))*(.5+random.NextDouble())).ToArray();
   group.people.Clear(); foreach(var m in arrived){m.fate="Reached island"; group.people.Add(m.profile);}
   // The first incident.deaths entries are marked dead and the rest missing; if deaths exceeds the
   // count, everyone left is dead.
   for(int i=0;i<missing.Length;i++)missing[i].fate=i<incident.deaths?"Confirmed dead":"Missing — fate unknown";
  }
 }
}
