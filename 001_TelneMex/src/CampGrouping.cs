using System;using System.Collections.Generic;using System.Linq;using UnityEngine;
namespace TelneMex{public class CampGroup{public int id;public string name,classification;public Vector3 centre;public List<int> structures=new List<int>();}
}
