/*
 * Serializable record of one supply item's name, weight in kilograms, condition and count.
 */
using System;

namespace TelneMex
{
    [Serializable] public class SupplyItem
    {
        public string name; public float kg; public string condition = "Usable"; public int count = 1;
    }
}
