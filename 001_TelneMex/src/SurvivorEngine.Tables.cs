/*
 * Holds static lookup tables for shelter tiers and value names, plus two small nested record types
 * for fact offers and candidate choices.
 */
using System;
using UnityEngine;
namespace TelneMex
{
public partial class SurvivorEngine
{
    public static readonly string[] ShelterTiers={"","Lean-to","Improved shelter","Weatherproof hut","Large shared hut"};
    /// <summary>
    /// Parallel to ShelterTiers and TierWood by index, with index 0 as an empty placeholder; tier 3
    /// pairs 4 places with 30 wood.
    /// </summary>
    public static readonly int[] TierPlaces={0,1,2,4,6};
    public static readonly float[] TierWood={0,5,12,30,60};
    public static readonly string[] ValueNames={"Self-preservation","Comfort","Religious conviction","Family duty","Community welfare","Independence","Security","Rescue and home","Discovery","Reciprocity","Privacy"};
    class FactOffer{public string topic, text, reason;public int site, observedHour;public float amount, confidence, score;}
    class Choice{public ConsideredAction record;public Action execute;public bool movement;}
}
}
