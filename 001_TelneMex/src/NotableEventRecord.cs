/*
 * Serializable record of an event: person, time, text, position, acknowledgement.
 */
using System;
using UnityEngine;
namespace TelneMex{
[Serializable]public class NotableEventRecord{public int id,person;public double seconds;public string key,text;public Vector3 position;public bool acknowledged;}
}
