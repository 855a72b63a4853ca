using System;
using System.Collections.Generic;
using UnityEngine;
namespace TelneMex{[Serializable]public class HorizonPlan{public string immediate="Assessing my situation",projectKey="",project="No project chosen",direction="Stay alive while I assess my options",directionKey="survive",assumptions="",nextStep="",obstacle="",status="Considering";public float confidence=50f,progress;public int baseline;public double started,lastProgress,lastEvaluation,directionReview=-1;public List<ProjectMemory> remembered=new List<ProjectMemory>();}}
