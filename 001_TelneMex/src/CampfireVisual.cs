/*
 * Draws a campfire as children of its object: an ash disc, five flame cones, seven smoke quads and
 * an orange light. Build must run before Update does anything, as Ready checks. Each frame, Update
 * reads an ecology cell when cell is non-negative, otherwise a survivor structure. It toggles the
 * parts and animates them with a phase that advances only while ecology runs unpaused. OnDestroy
 * frees the created materials, texture and meshes.
 */
using System;using UnityEngine;
namespace TelneMex{public class CampfireVisual:MonoBehaviour{
 public ExplorerApp app;public int structure,cell=-1;GameObject flames,smoke,ash;Light glow;float phase;Material flameMat,smokeMat,ashMat;Texture2D smokeTexture;readonly Mesh[] flameMeshes=new Mesh[5];
 public bool Ready=>flames!=null&&smoke!=null&&ash!=null&&glow!=null;
 public void Build(){flameMat=new Material(Resources.Load<Shader>("CampfireUnlit"))
   {color=new Color(1.00f,.65f,.025f)};flameMat.EnableKeyword("_EMISSION");flameMat.SetColor("_EmissionColor",new Color(3,.70f,.03f));smokeTexture=new Texture2D(32,32,TextureFormat.RGBA32,false);
  // The puff alpha is (1−d)²×0.45, where d is the distance from the centre over 15.5. That gives
  // about 0.45 at the centre and 0 at the edge.
  for(int y=0;y<32;y++)for(int x=0;x<32;x++){float d=Vector2.Distance(new Vector2(x,y),new Vector2(15.5f,15.5f))/15.5f;smokeTexture.SetPixel(x,y,new Color(.65f,.67f,.69f,Mathf.Pow(Mathf.Clamp01(1-d),2)*.45f));}smokeTexture.Apply();
  smokeMat=new Material(Resources.Load<Shader>("CampfireSmoke")){mainTexture=smokeTexture};
  ash=GameObject.CreatePrimitive(PrimitiveType.Cylinder);Destroy(ash.GetComponent<Collider>());ash.transform.SetParent(transform,false);ash.transform.localPosition=Vector3.up*.03f;ash.transform.localScale=new Vector3(1.05f,.012f,1.05f);
  ashMat=new Material(Resources.Load<Shader>("CampfireUnlit")){color=new Color(.42f,.43f,.41f)};ash.GetComponent<Renderer>().sharedMaterial=ashMat;
  flames=new GameObject("Animated flames");flames.transform.SetParent(transform,false);smoke=new GameObject("Rising smoke");smoke.transform.SetParent(transform,false);
  // Each flame is a cone: an apex at height 1 plus nine rim points at 45° steps, where the ninth
  // repeats the first to close the eight-triangle fan.
  for(int i=0;i<5;i++){var flame=new GameObject("Flame tongue");var mesh=flameMeshes[i]=new Mesh();var v=new Vector3[10];v[0]=Vector3.up;for(int k=0;k<9;k++)v[k+1]=new Vector3(Mathf.Cos(k*Mathf.PI/4),0,Mathf.Sin(k*Mathf.PI/4));
    int[] tr=new int[24];for(int k=0;k<8;k++){tr[k*3+0]=0;tr[k*3+1]=k+1;tr[k*3+2]=k+2;}mesh.vertices=v;mesh.triangles=tr;mesh.RecalculateNormals();flame.AddComponent<MeshFilter>().sharedMesh=mesh;flame.AddComponent<MeshRenderer>();flame.transform.SetParent(flames.transform,false);flame.GetComponent<Renderer>().sharedMaterial=flameMat;}
  for(int i=0;i<7;i++){var puff=GameObject.CreatePrimitive(PrimitiveType.Quad);Destroy(puff.GetComponent<Collider>());puff.transform.SetParent(smoke.transform,false);puff.GetComponent<Renderer>().sharedMaterial=smokeMat;}
  glow=gameObject.AddComponent<Light>();glow.color=new Color(1,.45f,.12f);glow.range=9;glow.shadows=LightShadows.None;
 }
 /// <summary>
 /// In cell mode, the fire is lit only if fireSpread is on and the cell has burning mass, and ash
 /// shows for wildfire cells. A missing structure returns early and leaves the parts as they were.
 /// </summary>
 void Update(){if(app==null||!Ready)return;bool lit;float ashKg;if(cell>=0){var node=app.ecology?.state.cells.Find(c=>c.id==cell);lit=node!=null&&app.ecology.Rules.fireSpread&&node.burningKg>0;ashKg=node!=null&&node.wildfire?1:0;}else{var record=app.survivors?.Structure(structure);if(record==null)return;lit=record.lit;ashKg=record.ashKg;}ash.SetActive(ashKg>.001f);flames.SetActive(lit);smoke.SetActive(lit);glow.enabled=lit;if(!lit)return;
  if(app.ecologyRunning&&!app.paused)phase+=Time.unscaledDeltaTime;
  // Tongues are spaced 2.4 radians apart on a 0.17 radius. Each height (0.60+0.06i) is scaled by a
  // flicker of 0.70–1.0.
  for(int i=0;i<flames.transform.childCount;i++){var child=flames.transform.GetChild(i);float angle=i*2.4f;float lick=.85f+.15f*Mathf.Sin(phase*12+i*3);child.localPosition=new Vector3(Mathf.Cos(angle)*.17f,.12f,Mathf.Sin(angle)*.17f);child.localScale=new Vector3(.16f,(.60f+i*.06f)*lick,.16f);} 
  // Each puff's life loops 0→1 every 5 seconds of phase, staggered by i/7. It rises from 0.7 to
  // 4.7, grows from 0.4 to 2.2, drifts with wind by life squared, and faces the camera.
  for(int i=0;i<smoke.transform.childCount;i++){float life=Mathf.Repeat(phase*.2f+i/7f,1);var p=smoke.transform.GetChild(i);p.localPosition=new Vector3(life*life*app.ecology.state.windMS*.2f,.7f+life*4,Mathf.Sin(i+phase)*.12f);p.localScale=Vector3.one*(.4f+life*1.8f);p.rotation=app.world.cameraView.transform.rotation;}
  glow.intensity=1.4f+.2f*Mathf.Sin(phase*12);}
 void OnDestroy(){if(flameMat!=null)Destroy(flameMat);if(smokeMat!=null)Destroy(smokeMat);if(ashMat!=null)Destroy(ashMat);if(smokeTexture!=null)Destroy(smokeTexture);foreach(var mesh in flameMeshes)if(mesh!=null)Destroy(mesh);}
}}
