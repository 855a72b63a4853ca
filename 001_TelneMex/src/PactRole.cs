/*
 * Serializable role: title, description, and person and reportsTo integers defaulting to zero.
 */
using System;
using UnityEngine;
namespace TelneMex{
[Serializable]public class PactRole{public string title,description;public int person=0,reportsTo=0;}
}
