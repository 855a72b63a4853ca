/*
 * Serializable results of a contact review: counts, largest contact error, warnings and two
 * boolean checks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace TelneMex{
[Serializable]public class ContactReviewReport{public int rigs;public int poseSamples;public float maximumContactError;public List<string>contactWarnings=new List<string>();public bool islandUnchanged;public bool jumpClipPreserved;}
}
