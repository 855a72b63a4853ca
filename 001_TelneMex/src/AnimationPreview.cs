/*
 * Runs an isolated animation preview and collects per-motion notes about it. Open saves the world
 * camera's enabled flag and culling mask, then sets the mask to zero. The first time, it builds a
 * stage far from the island on layer 30, with its own ground, light, and a camera that renders
 * into a 1024×1024 RenderTexture, and loads a model driven by a preview-mode
 * SurvivorActionAnimator. Each GUI pass, Draw lays out the motion list, playback and appearance
 * controls, and the feedback panel, while Update handles keys and keeps the camera orbiting. Notes
 * are saved with a PNG snapshot to notes.json in the app's feedback folder, and Close restores the
 * saved camera state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using IO=System.IO;
namespace TelneMex{
public class AnimationPreview:MonoBehaviour{
 /// <summary>
 /// feedbackDrafts keeps unsent text per motion, so switching motions keeps each draft.
 /// feedbackLoadedFolder remembers which folder was read, so notes are reloaded only when the
 /// folder changes. FeedbackTyping is true while the note box has focus.
 /// </summary>
 public ExplorerApp app;public SurvivorActionAnimator actor;GameObject stage,model;Camera cameraView;RenderTexture texture;SurvivorMotion selectedMotion;Vector2 scroll,feedbackScroll;bool female,worldCameraEnabled;int worldCameraMask,modelIndex;readonly Dictionary<SurvivorMotion,string> feedbackDrafts=new Dictionary<SurvivorMotion,string>();AnimationFeedbackFile feedback=new AnimationFeedbackFile();string feedbackStatus="",modelKey="",feedbackLoadedFolder;float angle=25;bool feedbackLoadFailed;public bool FeedbackTyping{get;private set;}
string FeedbackFile{get{return System.IO.Path.Combine(app.AnimationFeedbackFolder,"notes.json");}}
/// <summary>
/// A missing notes file leaves the current in-memory notes as they are. A null result or null list
/// becomes an empty collection.
/// </summary>
void LoadFeedback(){if(feedbackLoadedFolder==app.AnimationFeedbackFolder)return;
 // The folder is recorded before the read, so a failing read is not retried on every GUI pass.
 // feedbackLoadFailed is only ever set here, never cleared, so every later save is refused.
 feedbackLoadedFolder=app.AnimationFeedbackFolder;try{if(IO.File.Exists(FeedbackFile))feedback=JsonUtility.FromJson<AnimationFeedbackFile>(IO.File.ReadAllText(FeedbackFile))??new AnimationFeedbackFile();
  if(feedback.notes==null)feedback.notes=new List<AnimationFeedbackNote>();
 }catch(Exception e){feedbackLoadFailed=true;feedbackStatus="Couldn't load previous notes: "+e.Message;}}
/// <summary>
/// When loading failed, this returns false and leaves the load error as the status. A blank or
/// whitespace-only comment is rejected.
/// </summary>
public bool SubmitFeedback(string comment){LoadFeedback();if(feedbackLoadFailed)return false;if(string.IsNullOrWhiteSpace(comment)){feedbackStatus="Write a note before submitting.";return false;}
 // The note stores the model key, sex, animator phase and view angle next to the text, so the pose
 // can be set up again. The id is a 32-digit hex GUID and the time is in round-trip "o" format.
 try{IO.Directory.CreateDirectory(app.AnimationFeedbackFolder);var note=new AnimationFeedbackNote{id=Guid.NewGuid().ToString("N"),utc=DateTime.UtcNow.ToString("o"),gameVersion=ExplorerApp.Version,motion=selectedMotion.ToString(),animation=SurvivorActionAnimator.Labels[(int)selectedMotion],model=modelKey,sex=actor.previewPerson.sex,comment=comment.Trim(),phase=actor.Phase,viewAngle=angle};
// The snapshot is written first, under the note's id. The notes list is copied, so the in-memory
// feedback stays untouched if writing fails.
note.snapshot=note.id+".png";Capture(IO.Path.Combine(app.AnimationFeedbackFolder,note.snapshot));var next=new AnimationFeedbackFile{schema=feedback.schema,notes=new List<AnimationFeedbackNote>(feedback.notes)};next.notes.Add(note);var temporary=FeedbackFile+".tmp";
 // The JSON goes to a .tmp file first. It then replaces notes.json, keeping the old file as .bak,
 // or is moved into place when no file exists yet. Only after that is the in-memory copy swapped
 // and the draft cleared, so a failure keeps the user's text.
 IO.File.WriteAllText(temporary,JsonUtility.ToJson(next,true));if(IO.File.Exists(FeedbackFile))IO.File.Replace(temporary,FeedbackFile,FeedbackFile+".bak");else IO.File.Move(temporary,FeedbackFile);feedback=next;feedbackDrafts[selectedMotion]="";
 feedbackStatus="Saved your note for "+note.animation+".";return true;}
 catch(Exception e){feedbackStatus="Couldn't save your note. Your text is still here. "+e.Message;return false;}}
/// <summary>
/// Called from Draw on every GUI pass. It lazily loads the notes first, so the list reflects the
/// current folder.
/// </summary>
void DrawFeedback(Rect rect,GUIStyle panel,GUIStyle heading,GUIStyle text,GUIStyle small,GUIStyle button){LoadFeedback();GUILayout.BeginArea(rect,panel);
 GUILayout.Label("Your animation notes",heading);GUILayout.Label("For: "+SurvivorActionAnimator.Labels[(int)selectedMotion],text);GUILayout.Label("Pause or rotate the preview to inspect a pose. Your note includes a snapshot and the character appearance.",small);
 // The control name lets the focus check below tell whether the note box is being typed in.
 string draft;if(!feedbackDrafts.TryGetValue(selectedMotion,out draft))draft="";GUI.SetNextControlName("animation-note");
 var noteStyle=new GUIStyle(GUI.skin.textArea){fontSize=16,wordWrap=true,padding=new RectOffset(10,10,10,10)};
 // The box is 26% of the panel height, clamped to 150–230. For example, a 700-high panel gives
 // 182.
 feedbackDrafts[selectedMotion]=GUILayout.TextArea(draft,noteStyle,GUILayout.Height(Mathf.Clamp(rect.height*.26f,150,230)));FeedbackTyping=GUI.GetNameOfFocusedControl()=="animation-note";
 // Submit is disabled while the draft is blank. GUI.enabled is restored afterwards so later
 // controls stay clickable.
 GUI.enabled=!string.IsNullOrWhiteSpace(feedbackDrafts[selectedMotion]);if(GUILayout.Button("Submit note",button))SubmitFeedback(feedbackDrafts[selectedMotion]);GUI.enabled=true;
 if(!string.IsNullOrEmpty(feedbackStatus))GUILayout.Label(feedbackStatus,small);GUILayout.Label("Notes stay on this computer. Tell me when you've submitted them so I can review them.",small);GUILayout.Space(12);
 // Notes are matched by the motion's enum name. Reversing them shows newest first, since saves
 // append.
 var submitted=feedback.notes.Where(n=>n.motion==selectedMotion.ToString()).Reverse().ToArray();
 // Only the last segment of the model key is shown, e.g. "SurvivorModels/ModernCivilian_01"
 // becomes "ModernCivilian_01".
 GUILayout.Label("Submitted for this action · "+submitted.Length,text);feedbackScroll=GUILayout.BeginScrollView(feedbackScroll);foreach(var note in submitted){GUILayout.Label(note.gameVersion+" · "+note.sex+" · "+note.model.Split('/').Last(),small);GUILayout.Label(note.comment,text);GUILayout.Space(10);}GUILayout.EndScrollView();if(GUILayout.Button("Copy notes folder location",button))
 {GUIUtility.systemCopyBuffer=app.AnimationFeedbackFolder;feedbackStatus="Notes folder location copied.";}GUILayout.EndArea();}
/// <summary>
/// Self-test that needs Open to have run, because Select and Capture use the actor and camera. It
/// also needs a notes folder with no earlier notes, since exactly two notes are expected
/// afterwards. The survivor count and ecology hour are recorded so the test can show that saving
/// left the island untouched.
/// </summary>
public void CheckFeedback(){var beforePeople=app.survivors.state.people.Count;var beforeHour=app.ecology.state.hour;if(SubmitFeedback("  "))throw new Exception("Empty note accepted");Select(SurvivorMotion.Write);
if(!SubmitFeedback("Test note: hands should meet the notebook.\nKeep this attached to Writing."))throw new Exception("Feedback save failed");Select(SurvivorMotion.Dig);if(!SubmitFeedback("Test note: check the digging motion."))throw new Exception("Second feedback save failed");
 // Clearing the remembered folder forces LoadFeedback to reread notes.json from disk. That way the
 // checks see what was persisted, not the in-memory copy.
 feedbackLoadedFolder=null;LoadFeedback();if(feedback.notes.Count!=2||!feedback.notes.Any(n=>n.motion=="Write"&&n.comment.Contains("\n"))||feedback.notes.Any(n=>!IO.File.Exists(IO.Path.Combine(app.AnimationFeedbackFolder,n.snapshot))))throw new Exception("Submitted feedback did not persist with screenshots");
  if(beforePeople!=app.survivors.state.people.Count||beforeHour!=app.ecology.state.hour)throw new Exception("Feedback changed island state");
  Debug.Log("ANIMATION_FEEDBACK_TEST_OK");}
/// <summary>
/// Zeroing the world camera's culling mask stops it drawing the island while the preview shows. On
/// later opens the stage is only reactivated, keeping the model, camera and texture.
/// </summary>
public void Open(){worldCameraEnabled=app.world.cameraView.enabled;worldCameraMask=app.world.cameraView.cullingMask;app.world.cameraView.cullingMask=0;if(stage!=null){stage.SetActive(true);return;}
 // The stage sits 12000 units out on x and z, away from the island. The flattened cylinder (0.08
 // high, centred at −0.04) puts its top surface at the stage's height.
 stage=new GameObject("Isolated animation stage");stage.transform.position=new Vector3(12000,0,12000);var ground=GameObject.CreatePrimitive(PrimitiveType.Cylinder);ground.transform.SetParent(stage.transform,false);ground.transform.localScale=new Vector3(5,.04f,5);ground.transform.localPosition=new Vector3(0,-.04f,0);
 ground.GetComponent<Renderer>().material.color=new Color(.32f,.38f,.36f);var lightObject=new GameObject("Preview lighting");lightObject.transform.SetParent(stage.transform,false);lightObject.transform.rotation=Quaternion.Euler(40,-30,0);
 // The light and camera both use only layer 30, so the preview lights and sees only stage objects.
 var light=lightObject.AddComponent<Light>();light.type=LightType.Directional;light.intensity=1.25f;light.cullingMask=1<<30;
 var c=new GameObject("Preview camera");c.transform.SetParent(stage.transform,false);cameraView=c.AddComponent<Camera>();cameraView.clearFlags=CameraClearFlags.SolidColor;cameraView.backgroundColor=new Color(.16f,.24f,.27f);cameraView.cullingMask=1<<30;cameraView.fieldOfView=34;cameraView.nearClipPlane=.1f;cameraView.farClipPlane=30;
 // The default model is loaded last, because SetModel parents the instance under the stage and
 // layers it.
 texture=new RenderTexture(1024,1024,24);cameraView.targetTexture=texture;Layer(stage.transform);app.world.cameraView.cullingMask&=~(1<<30);SetModel("SurvivorModels/ModernCivilian_01");}
void Layer(Transform t){t.gameObject.layer=30;foreach(Transform child in t)Layer(child);}
/// <summary>
/// Only deactivates the stage; the stage and RenderTexture are released in OnDestroy.
/// </summary>
public void Close(){if(stage!=null)stage.SetActive(false);app.world.cameraView.enabled=worldCameraEnabled;app.world.cameraView.cullingMask=worldCameraMask;}
/// <summary>
/// Needs the stage from Open. The female flag comes from the key: it must start with
/// "SurvivorModels" and not end in "_04" or "_06". The model is scaled so its combined renderer
/// bounds are 1.75 tall, e.g. 1.4 high becomes ×1.25. The 0.1 floor avoids a huge scale for tiny
/// bounds, and the bounds are recomputed after scaling.
/// </summary>
public void SetModel(string key){modelKey=key;female=key.StartsWith("SurvivorModels")&&!key.EndsWith("_04")&&!key.EndsWith("_06");if(model!=null)Destroy(model);var asset=Resources.Load<GameObject>(key);if(asset==null)throw new Exception("Missing preview model: "+key);model=Instantiate(asset,stage.transform);model.transform.localPosition=Vector3.zero;foreach(var animated in model.GetComponentsInChildren<SkinnedMeshRenderer>())animated.updateWhenOffscreen=true;var renderers=model.GetComponentsInChildren<Renderer>();var bounds=renderers[0].bounds;foreach(var r in renderers)bounds.Encapsulate(r.bounds);model.transform.localScale*=1.75f/Mathf.Max(.1f,bounds.size.y);bounds=renderers[0].bounds;foreach(var r in renderers)bounds.Encapsulate(r.bounds);
 // Shifts the model so its bounds centre sits over the stage origin and its lowest point rests on
 // the ground top. A fresh preview-mode animator keeps the currently selected motion. The new
 // instance is layered to 30 so the preview camera sees it.
 model.transform.localPosition-=new Vector3(bounds.center.x-stage.transform.position.x,bounds.min.y-stage.transform.position.y,bounds.center.z-stage.transform.position.z);foreach(var collider in model.GetComponentsInChildren<Collider>())Destroy(collider);actor=model.AddComponent<SurvivorActionAnimator>();actor.previewMode=true;actor.previewPerson=new Person{sex=female?"Female":"Male",faith=new FaithProfile{practice="Private prayer"}};actor.previewMotion=selectedMotion;Layer(model.transform);}
/// <summary>
/// The camera orbits at radius 4.7 and height 1.9, aimed 0.9 above the stage origin. For example,
/// angle 90 places it at about (4.7, 1.9, 0).
/// </summary>
public void SetReviewAngle(float value){angle=value;cameraView.transform.localPosition=Quaternion.Euler(0,angle,0)*new Vector3(0,1.9f,4.7f);cameraView.transform.LookAt(stage.transform.position+Vector3.up*.9f);}
/// <summary>
/// previewResample is set true only while playback is paused.
/// </summary>
public void Select(SurvivorMotion motion){selectedMotion=motion;actor.previewMotion=motion;actor.previewResample=!actor.previewPlaying;}
void Update(){if(!app.animationPreviewOpen)return;
 // While typing, the first Escape only removes focus from the note and a second Escape closes the
 // preview. Space toggles playback only when not typing, so spaces reach the note.
 if(Input.GetKeyDown(KeyCode.Escape)){if(FeedbackTyping){GUIUtility.keyboardControl=0;FeedbackTyping=false;return;}app.CloseAnimationPreview();return;}if(!FeedbackTyping&&Input.GetKeyDown(KeyCode.Space))actor.previewPlaying=!actor.previewPlaying;
 // The camera is repositioned every frame from angle, so moving the Rotate slider in Draw takes
 // effect.
 cameraView.transform.localPosition=Quaternion.Euler(0,angle,0)*new Vector3(0,1.9f,4.7f);cameraView.transform.LookAt(stage.transform.position+Vector3.up*.9f);}
/// <summary>
/// Returns six positions relative to the stage origin, in order: hips, head, left and right hand,
/// left and right foot.
/// </summary>
public Vector3[] BonePositions(){var animator=model.GetComponent<Animator>();return new[]{HumanBodyBones.Hips,HumanBodyBones.Head,HumanBodyBones.LeftHand,HumanBodyBones.RightHand,HumanBodyBones.LeftFoot,HumanBodyBones.RightFoot}.Select(b=>animator.GetBoneTransform(b).position-stage.transform.position).ToArray();}
/// <summary>
/// Renders the preview camera once on demand and reads the RenderTexture into an RGB24 image.
/// </summary>
public void Capture(string path){cameraView.Render();var previous=RenderTexture.active;RenderTexture.active=texture;var image=new Texture2D(texture.width,texture.height,TextureFormat.RGB24,false);image.ReadPixels(new Rect(0,0,texture.width,texture.height),0,0);image.Apply();
 // The finally block restores the previously active RenderTexture and frees the temporary image
 // even if the PNG write throws.
 try{IO.File.WriteAllBytes(path,image.EncodeToPNG());}finally{Destroy(image);RenderTexture.active=previous;}}
public void Draw(float w,float h,GUIStyle panel,GUIStyle heading,GUIStyle text,GUIStyle small,GUIStyle button,GUIStyle active){GUI.Box(new Rect(0,0,w,h),GUIContent.none,panel);GUILayout.BeginArea(new Rect(24,20,350,h-40));GUILayout.Label("Animation preview",heading);GUILayout.Label("An isolated preview. Your island is paused and no survivors or supplies are added.",small);scroll=GUILayout.BeginScrollView(scroll);
 foreach(SurvivorMotion motion in Enum.GetValues(typeof(SurvivorMotion)))if(GUILayout.Button(SurvivorActionAnimator.Labels[(int)motion],selectedMotion==motion?active:button))Select(motion);
 GUILayout.EndScrollView();if(GUILayout.Button("Return to game",button))app.CloseAnimationPreview();GUILayout.EndArea();
 // The preview square is min(h−180, w−850), e.g. 900 at 1920×1080. Change appearance steps
 // modelIndex through 0–5, so keys cycle "_01" to "_06" and wrap.
 var previewSize=Mathf.Min(h-180,w-850);GUI.DrawTexture(new Rect(410,30,previewSize,previewSize),texture,ScaleMode.ScaleToFit);GUILayout.BeginArea(new Rect(410,h-135,w-860,120));GUILayout.Label(SurvivorActionAnimator.Labels[(int)selectedMotion],heading);GUILayout.BeginHorizontal();if(GUILayout.Button(actor.previewPlaying?"Pause animation":"Play animation",button))actor.previewPlaying=!actor.previewPlaying;if(GUILayout.Button("Change appearance",button)){modelIndex=(modelIndex+1)%6;female=!female;SetModel("SurvivorModels/ModernCivilian_"+(modelIndex+1).ToString("00"));}GUILayout.Label("Rotate",small,GUILayout.Width(60));angle=GUILayout.HorizontalSlider(angle,-180,180,GUILayout.Width(150));GUILayout.EndHorizontal();GUILayout.Label(selectedMotion==SurvivorMotion.Chop||selectedMotion==SurvivorMotion.Dig||selectedMotion==SurvivorMotion.Mine?"Animation and sample tool only. Tool ownership and extraction mechanics are not implemented yet.":selectedMotion==SurvivorMotion.Jump?"Jump animation is ready; obstacle jumping is not yet part of autonomous navigation.":"Space pauses the preview. Escape returns to the game.",small);GUILayout.EndArea();
 // The feedback panel takes a 406-wide column at the right edge.
 DrawFeedback(new Rect(w-430,20,406,h-40),panel,heading,text,small,button);}
/// <summary>
/// Destroying the stage also removes the model, ground, light and camera built under it.
/// </summary>
void OnDestroy(){if(texture!=null){texture.Release();Destroy(texture);}if(stage!=null)Destroy(stage);}
}}
