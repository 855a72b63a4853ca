using System;
using System.Collections.Generic;
namespace TelneMex{
/// <summary>
/// Serialized record of one option a survivor weighed: its action key, title and reason, the
/// weighted score with the per-value factors behind it, and whether it was the one chosen.
/// </summary>
[Serializable]public class ConsideredAction{public string key,title,reason;public float score;public bool selected;public List<Score> factors=new List<Score>();}
}
