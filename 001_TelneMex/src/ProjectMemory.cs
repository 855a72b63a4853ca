/*
 * Serializable state: LivingRoutine holds daily-needs counters and last-done times, starting at
 * hygiene 90 with bed -1. ProjectMemory records a project's status, reason and progress.
 */
using System;
using UnityEngine;
namespace TelneMex{
[Serializable]public class LivingRoutine{public bool initialized;public float awakeHours,bladder,hygiene=90f,wasteCarriedKg;public int bed=-1,washes,toilets,sleeps,meals,marketTrips,workSessions,cleanings;public double lastWash,lastToilet,lastSleep,lastMeal,lastMarket,lastWork,lastMedical;}
[Serializable]public class ProjectMemory{public string key,title,status,reason;public double changed;public float progress;}
}
