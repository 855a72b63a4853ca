/*
 * Turns the climate and hemisphere into a latitude, then into day length and a seasonal growth
 * weight.
 */
using UnityEngine;
namespace TelneMex {
public partial class LivingWorld {
 public float Latitude=>(map.Climate=="Tropical"?15:map.Climate=="Cold"?60:45)*(options.southernHemisphere?-1:1);
 /// <summary>
 /// The standard sunrise hour-angle formula, clamped to give polar day or night.
 /// </summary>
 public float Daylight(int day){float decl=0.40910518f*Mathf.Sin(2*Mathf.PI*(day-81)/365f);float ha=-Mathf.Tan(Latitude*Mathf.Deg2Rad)*Mathf.Tan(decl);return 24/Mathf.PI*Mathf.Acos(Mathf.Clamp(ha,-1,1));}
 float SeasonRaw(int day){float s=Mathf.Sin(2*Mathf.PI*(day-81)/365f)*(options.southernHemisphere?-1:1);return(map.Climate=="Tropical"?1+0.16f*s:map.Climate=="Cold"?Mathf.Max(0,s):Mathf.Max(0,0.5f+s))*Daylight(day)/12;}
}}
