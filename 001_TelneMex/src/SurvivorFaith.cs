/*
 * Builds a random faith profile for a generated survivor. It draws a tradition from a list chosen
 * by home region, then fills denomination, practice, grief practice, diet and meaning. Every draw
 * uses the caller's random source, so results follow its seed.
 */
using System;
using UnityEngine;

namespace TelneMex {
/// <summary>
/// Religious is false only for Nonreligious and Agnostic, so Traditional / folk and Other spiritual
/// count as religious. The field defaults are what a nonreligious profile keeps.
/// </summary>
[Serializable] public class FaithProfile{public string tradition="Nonreligious",denomination="Unspecified",practice="Personal reflection",diet="No religious food restriction",meaning="I must act to protect life",griefPractice="Private remembrance";public float importance,observance,emergencyFlexibility=60;public int lastPracticeHour=-1000;public bool Religious=>tradition!="Nonreligious"&&tradition!="Agnostic";}
public static class SurvivorFaith{public static FaithProfile Generate(Person p,System.Random r){
 // Repeated entries weight the draw: Christian is two of six in the AF list, about one pick in
 // three. Regions other than AS, AF and SA share the last list.
 string[] allowed=p.homeRegion=="AS"?new[]{"Muslim","Hindu","Buddhist","Christian","Sikh","Nonreligious","Traditional / folk","Agnostic"}:p.homeRegion=="AF"?new[]{"Christian","Muslim","Christian","Traditional / folk","Nonreligious","Agnostic"}:p.homeRegion=="SA"?new[]{"Christian","Christian","Nonreligious","Agnostic","Other spiritual"}:new[]{"Christian","Nonreligious","Christian","Agnostic","Jewish","Muslim","Hindu","Buddhist","Other spiritual"};
 var f=new FaithProfile{tradition=allowed[r.Next(allowed.Length)],importance=r.Next(10,96),observance=r.Next(5,96),emergencyFlexibility=r.Next(10,96)};
 // Nonreligious profiles return here with importance 0 to 70 and no observance, keeping the
 // default diet, meaning and grief practice.
 if(!f.Religious){f.importance=r.Next(0,71);f.observance=0;f.practice="Quiet reflection";f.denomination="None";return f;}
 f.denomination=f.tradition=="Christian"?(new[]{"Catholic","Protestant","Orthodox","Nondenominational"})[r.Next(4)]:f.tradition=="Muslim"?(new[]{"Sunni","Shia","Unspecified"})[r.Next(3)]:f.tradition=="Jewish"?(new[]{"Reform","Conservative","Orthodox","Unspecified"})[r.Next(4)]:"Personal / unspecified tradition";
 f.practice=r.NextDouble()<.55?"Private prayer":"Meditation / spiritual reflection";f.griefPractice=r.NextDouble()<.5?"Prayer for the person who died":"Quiet remembrance and meaningful ritual";
 // The two diet checks can't both apply, since each needs a different tradition.
 if((f.tradition=="Hindu"||f.tradition=="Buddhist")&&r.NextDouble()<.55)f.diet="Personally vegetarian";
 if((f.tradition=="Muslim"||f.tradition=="Jewish")&&r.NextDouble()<.8)f.diet="Personally avoids pork";
 f.meaning=r.NextDouble()<.25?"My faith asks me to be patient while I also try to survive":"I must act to protect life";
 return f;
}}
}
