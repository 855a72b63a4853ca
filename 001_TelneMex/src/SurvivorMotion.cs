/*
 * Enumerates the actions a survivor can be shown performing.
 */
using UnityEngine;

namespace TelneMex
{
    public enum SurvivorMotion { Idle, Walk, Rest, Eat, Drink, Gather, Fish, Build, Cook, Pray, Write, Talk, Chop, Dig, Mine, Run, Climb, Jump, CollectWater, LightFire }
}
