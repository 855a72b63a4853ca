using System; using System.Collections; using System.Collections.Generic; using System.IO; using System.Linq; using System.Text; using System.Reflection; using System.Threading; using System.Net; using System.Net.Sockets; using System.Net.WebSockets; using UnityEngine; using Random=UnityEngine.Random;

namespace TelneMex {
public partial class SurvivorEngine {
}
}
