/*
 * Builds a person's working background and checks whether they can attempt a repair. Generate
 * resolves the career, picks a specialty from Specialties, clears and refills qualifications,
 * practical experience and hobbies, and rolls every catalogue skill before raising some of them.
 * Career skills come from RelevantSkills and hobby skills from a fixed table. CanAttemptRepair is
 * separate and only reads skills, cognitive health and the tools passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TelneMex
{
/// <summary>
/// One skill claim, with the years behind it and a text saying where it came from, such as a career
/// and specialty or a hobby.
/// </summary>
[Serializable]
public class PracticalExperience
{
    public string skill;
    public int years;
    public string context;
}

public static class OccupationalSpecialties
{
    /// <summary>
    /// Specialty options per career. Generate treats a career missing from this table as "Office
    /// worker".
    /// </summary>
    readonly static Dictionary<string,string[]> Specialties=new Dictionary<string,string[]>{
        {"Engineer",new[]{"Electrical","Mechanical","Civil / structural","Software","Chemical"}},
        {"Mechanic",new[]{"Automotive","Aircraft maintenance","Marine engines","Industrial machinery"}},
        {"Carpenter",new[]{"Timber framing","Cabinetmaking","Finish carpentry"}},
        {"Nurse",new[]{"Emergency care","Pediatric care","Elder care","Surgical nursing"}},
        {"Teacher",new[]{"Primary school","Secondary science","Early childhood"}},
        {"Pilot",new[]{"Light aircraft","Airline transport"}},
        {"Sailor",new[]{"Deck operations","Navigation","Marine engineering"}},
        {"Fisher",new[]{"Coastal fishing","Offshore fishing"}},
        {"Cook",new[]{"Restaurant cooking","Pastry","Institutional catering"}},
        {"Hiking guide",new[]{"Day walks","Wilderness trekking","Mountain guiding"}},
        {"Office worker",new[]{"Administration","Accounts","IT support","Sales"}},
        {"Student",new[]{"School","College / university"}},
        {"Cabin crew",new[]{"Passenger safety"}},
        {"Unemployed",new[]{"Background not specified"}}
    };

    /// <summary>
    /// An Engineer with an unknown specialty falls to "Chemical processes". Nurse can return "First
    /// aid" twice, so callers should dedupe. Secondary science teachers, non-IT office workers and
    /// unlisted careers get an empty array.
    /// </summary>
    public static string[] RelevantSkills(string career,string specialty)
    {
        if(career=="Engineer")return specialty=="Electrical"?new[]{"Electrical systems","Electronics"}:specialty=="Mechanical"?new[]{"Mechanical repair","Structural design"}:specialty=="Civil / structural"?new[]{"Structural design"}:specialty=="Software"?new[]{"Software"}:new[]{"Chemical processes"};
        if(career=="Mechanic")return specialty=="Aircraft maintenance"?new[]{"Aircraft systems","Engine maintenance","Mechanical repair"}:specialty=="Marine engines"?new[]{"Marine systems","Engine maintenance","Mechanical repair"}:new[]{"Mechanical repair","Engine maintenance"};
        if(career=="Carpenter")return new[]{"Construction","Toolmaking"};
        if(career=="Nurse")return new[]{"First aid",specialty=="Pediatric care"?"Childcare":specialty=="Elder care"?"Elder care":"First aid"};
        if(career=="Cook")return new[]{"Cooking"};
        if(career=="Fisher")return new[]{"Fishing","Navigation"};
        if(career=="Hiking guide")return new[]{"Navigation","Foraging","Firecraft"};
        if(career=="Sailor")return specialty=="Marine engineering"?new[]{"Marine systems","Engine maintenance"}:new[]{"Navigation"};
        if(career=="Pilot")return new[]{"Navigation","Aircraft operation"};
        if(career=="Cabin crew")return new[]{"First aid"};
        if(career=="Teacher"&&specialty!="Secondary science")return new[]{"Childcare"};
        if(career=="Office worker"&&specialty=="IT support")return new[]{"Software"};
        return new string[0];
    }

    public static void Generate(Person p,System.Random random)
    {
        // A retired person is profiled from their previous career.
        string c = p.career=="Retired" ? p.previousCareer : p.career;
        if(string.IsNullOrEmpty(c))c="Office worker";
        if(!Specialties.ContainsKey(c))c="Office worker";
        string[] choices=Specialties[c];
        // Students get their specialty from age rather than at random, so the random generator is
        // not advanced for them.
        p.careerSpecialty=c=="Student"?(p.age<18?"School":"College / university"):choices[random.Next(choices.Length)];
        p.previousSpecialty=p.career=="Retired"?p.careerSpecialty:"";
        p.qualifications.Clear();
        p.practicalExperience.Clear();
        p.hobbies.Clear();

        // Every catalogue skill gets a base roll: 0–8 under 18, 0–15 otherwise. Career and hobby
        // skills below may replace it.
        foreach(string s in ProfileCatalog.SkillNames)Person.Set(p.skills,s,random.Next(0,p.age<18?9:16));
        if(c=="Engineer")p.education="Bachelor's";
        // The education must appear in ProfileCatalog.Educations, because its position is used to
        // index EducationAges.
        int minAge=ProfileCatalog.EducationAges[Array.IndexOf(ProfileCatalog.Educations,p.education)];
        int earliest=Math.Max(ProfileCatalog.CareerMinimum(c),minAge);
        // Experience is capped at years since the later of career minimum and education age. For
        // example, age 30 with earliest 22 caps 12 years to 8.
        p.experienceYears=p.age<18?0:Math.Min(p.experienceYears,Math.Max(0,p.age-earliest));
        // Retired people get a fresh roll. Next's upper bound is exclusive, so age 70 with
        // earliest 22 gives 1–47 years.
        if(p.career=="Retired")p.experienceYears=random.Next(1,Math.Max(2,p.age-earliest));
        if(p.education!="Primary"&&p.education!="Secondary")p.qualifications.Add(p.education+" · "+c+" / "+p.careerSpecialty);

        foreach(string skill in RelevantSkills(c,p.careerSpecialty).Distinct())
        {
            // Value is 35 plus 1.4 per year plus -10..10, clamped to 15–92. For example, 10 years
            // gives 39–59. This overwrites the base roll.
            float value=Mathf.Clamp(35f+p.experienceYears*1.4f+random.Next(-10,11),15f,92f);
            // Minors are capped at 1.3 per year of age, for example 20.8 at 16.
            if(p.age<18)value=Math.Min(value,p.age*1.3f);
            Person.Set(p.skills,skill,value);
            p.practicalExperience.Add(new PracticalExperience{skill=skill,years=p.experienceYears,context=c+" · "+p.careerSpecialty});
        }

        string[] hobbies={"Camping","Gardening","Amateur radio","Woodworking","Boating","Boat maintenance","Home cooking","Computers","Reading / art"};
        string hobby=hobbies[random.Next(hobbies.Length)];
        p.hobbies.Add(hobby);
        // "Reading / art" matches no branch and adds no skills.
        foreach(string skill in hobby=="Camping"?new[]{"Firecraft","Foraging"}:hobby=="Gardening"?new[]{"Farming"}:hobby=="Amateur radio"?new[]{"Electronics","Electrical systems"}:hobby=="Woodworking"?new[]{"Toolmaking"}:hobby=="Boating"?new[]{"Navigation"}:hobby=="Boat maintenance"?new[]{"Marine systems","Engine maintenance"}:hobby=="Home cooking"?new[]{"Cooking"}:hobby=="Computers"?new[]{"Software"}:new string[0])
        {
            int years=random.Next(1,Math.Max(2,p.age-5));
            // Value is 12 plus 1.4 per year plus 0–9, capped at 75 for adults or 1.5 × age for
            // minors.
            float value=Mathf.Min(p.age<18?p.age*1.5f:75f,12f+years*1.4f+random.Next(10));
            // Taking the maximum means a hobby never lowers a skill already set by the career.
            Person.Set(p.skills,skill,Mathf.Max(p.Skill(skill),value));
            p.practicalExperience.Add(new PracticalExperience{skill=skill,years=years,context="Hobby: "+hobby});
        }
        // With children, Childcare rises to at least 20–54. Years are age minus 18, capped at 15.
        if(p.children>0){Person.Set(p.skills,"Childcare",Mathf.Max(p.Skill("Childcare"),20+random.Next(35)));p.practicalExperience.Add(new PracticalExperience{skill="Childcare",years=Math.Min(p.age-18,15),context="Family caregiving experience"});}
    }

    /// <summary>
    /// Three checks run in order, and the first failure sets reason and returns false. Reason is
    /// also set on success.
    /// </summary>
    public static bool CanAttemptRepair(Person person,string task,IEnumerable<string> availableTools,out string reason)
    {
        // This is skipped entirely when cognitiveHealth is null.
        if(person.cognitiveHealth!=null&&person.cognitiveHealth.executiveFunction<40){reason="Complex repair planning needs appropriate assistance; retained professional knowledge alone is not enough.";return false;}
        // Any task not listed falls back to needing Construction and carpentry tools.
        string[] needed=task=="Inspect electronics"?new[]{"Electronics","Electrical systems"}:task=="Repair aircraft engine"?new[]{"Aircraft systems","Engine maintenance"}:task=="Repair boat engine"?new[]{"Marine systems","Engine maintenance"}:new[]{"Construction"};
        // Contains is case-sensitive, so both listed engine tasks need the mechanical kit.
        string tool=task=="Inspect electronics"?"Electrical test kit":task.Contains("engine")?"Mechanical tool kit":"Carpentry tools";
        // Each needed skill must be at least 50. A single one at 49 fails the check.
        if(needed.Any(s=>person.Skill(s)<50)){reason="Needs relevant practical skills: "+string.Join(", ",needed)+" (50+ each). Profession alone does not qualify.";return false;}
        if(!availableTools.Contains(tool)){reason="Needs "+tool+". Usable parts and materials must also be checked by a future repair action.";return false;}
        reason="Meets the preliminary skill/tool gate; this does not guarantee a repair or supply missing parts.";return true;
    }
}
}
