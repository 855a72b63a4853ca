using UnityEngine;

namespace TelneMex
{
    /// <summary>
    /// Marks a structure's clickable object with its structure id.
    /// </summary>
    public class StructureHit : MonoBehaviour
    {
        public int structureId;
    }
}
