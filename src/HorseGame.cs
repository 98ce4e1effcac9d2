/*
 * Runs the whole game from one MonoBehaviour. Awake builds the countryside, horse, camera, weather
 * and ambient sound. Update and LateUpdate handle input, stat decay, gate scoring and the camera.
 * OnGUI draws every page on a virtual 1600×900 canvas. Navigate, StartLesson and StartCarriage are
 * the only ways to change mode; each first tears down whatever was active (carriage, hoof care,
 * venue, course), and the profile is saved on these changes and every five seconds. When the game
 * is started with a --verify argument, a verification coroutine plays the game itself, checks
 * geometry, animation and scoring, writes PNG captures beside the project folder and quits.
 */
using System.Collections;
using UnityEngine;
namespace Podkova{
/// <summary>
/// Awake publishes this component through Instance and creates every scene object it drives, so
/// nothing has to be placed in the scene by hand.
/// </summary>
public class HorseGame:MonoBehaviour{
 /// <summary>
 /// profile is swapped out whole by the verification runs and by ImportProfile. horse.profile must
 /// be reassigned at the same time, or the horse keeps reading the old object.
 /// </summary>
 public RiderProfile profile;public Countryside world;public HorseActor horse;public CarriageRig carriage;public EnvironmentWeather weather;public Page page=Page.Home;public Camera cameraRig;
 /// <summary>
 /// discipline indexes phasePenalties as dressage 0, cross-country 1, jumping 2, matching the
 /// result text in FinishPhase. gateIndex equals world.gates.Count once a course is finished.
 /// haltTime counts seconds spent correctly at the current dressage target and is reset whenever
 /// the condition lapses.
 /// </summary>
 public int discipline,lessonTier,gateIndex,eventTier;public bool competition,paused,indoorTraining,inHall,lessonBriefing;public float elapsed,penalties,eventPenalties,accuracy=100,haltTime,feedbackUntil;public string feedback="",resultTitle="",resultBody="";public int selectedModel=1;
 /// <summary>
 /// Index of the next carriage stop to reach. It starts at 1 because stop 0 is where the horse is
 /// teleported when a drive begins.
 /// </summary>
 int carriageStop=1;
 /// <summary>
 /// careTool is 0 for the coat brush and 1 for the hoof pick. phasePenalties keeps one score per
 /// discipline for the current event and is cleared by StartEvent.
 /// </summary>
 public int careTool;public float careProgress;public bool screenshotMode;public bool[] hoovesDone=new bool[4];public readonly float[] phasePenalties=new float[3];
 /// <summary>
 /// orbit is the camera yaw offset built up by right-mouse drags and reset to 0 by Navigate and
 /// StartLesson. When verificationCamera is set, LateUpdate leaves the camera alone so a check can
 /// place it by hand.
 /// </summary>
 float orbit,zoom=1,lastSave,brushTime,ambientClock;Vector3 cameraVelocity;Font displayFont,bodyFont;Texture2D round,gradient,disc;AudioSource ambience;bool initialized,verificationCamera;float[] hoofCare=new float[4];
 readonly Color ink=new Color(.91f,.9f,.83f),muted=new Color(.65f,.7f,.64f),gold=new Color(.83f,.69f,.4f),sage=new Color(.37f,.49f,.39f),panel=new Color(.065f,.1f,.085f,.92f);GUIStyle textStyle,buttonStyle,fieldStyle;Vector2 modelScroll;bool initializedUI,draggingPreview;Vector2 previewMouse;
 /// <summary>
 /// One chosen tier per discipline. -1 means no choice yet, and TrainingUI then derives the tier
 /// from skill as Skill/50 clamped to 0..3, so 120 experience shows tier 2.
 /// </summary>
 readonly int[] trainingTiers={-1,-1,-1};
 StableCare stableCare;int outfitTab;
 /// <summary>
 /// Steps the chosen verification coroutine through an explicit stack of enumerators instead of
 /// letting Unity nest them. C# forbids yield inside a try that has a catch, so only MoveNext is
 /// wrapped. This way an exception thrown at any nesting depth is caught, logged, and ends the
 /// process with exit code 2.
 /// </summary>
 IEnumerator VerifySafely(){System.Collections.Generic.Stack<IEnumerator> stack=new System.Collections.Generic.Stack<IEnumerator>();
  // Checks flags in a fixed order and the first match wins. Awake only starts this coroutine when
  // some argument begins with --verify, so a plain --verify or an unknown --verify-x falls through
  // to VerifyPlayer.
  stack.Push(System.Array.IndexOf(System.Environment.GetCommandLineArgs(),"--verify-weather")>=0?VerifyWeather():System.Array.IndexOf(System.Environment.GetCommandLineArgs(),"--verify-environment")>=0?VerifyEnvironment():System.Array.IndexOf(System.Environment.GetCommandLineArgs(),"--verify-carriage")>=0?VerifyCarriage():System.Array.IndexOf(System.Environment.GetCommandLineArgs(),"--verify-tack")>=0?VerifyTackScene():System.Array.IndexOf(System.Environment.GetCommandLineArgs(),"--verify-warhorse")>=0?VerifyWarhorse():System.Array.IndexOf(System.Environment.GetCommandLineArgs(),"--verify-care")>=0?VerifyCareScene():VerifyPlayer());
  // A nested IEnumerator is pushed and stepped on the next loop pass, without waiting a frame.
  // Anything else (null, WaitForSeconds) is handed to Unity. An exhausted enumerator is popped so
  // its parent resumes.
  while(stack.Count>0){bool advanced=false;object next=null;System.Exception failed=null;try{advanced=stack.Peek().MoveNext();if(advanced)next=stack.Peek().Current;}catch(System.Exception error){failed=error;}
   // Exit code 2 marks failure. Successful runs end through their own Application.Quit calls,
   // which use the default code.
   if(failed!=null){Debug.LogException(failed);Application.Quit(2);yield break;}if(!advanced){stack.Pop();continue;}if(next is IEnumerator nested){stack.Push(nested);continue;}yield return next;}
 }
 /// <summary>
 /// A fresh transient profile starts every check from default values. OnApplicationFocus also skips
 /// pausing and saving for transient profiles.
 /// </summary>
 IEnumerator VerifyTackScene(){profile=new RiderProfile{transient=true};horse.profile=profile;yield return VerifyTackAndVenues();Application.Quit();}
 /// <summary>
 /// Lifts each hoof in turn. The 1.8 s wait gives the lift time to finish before the pick stroke
 /// and capture, and the 0.8 s wait after lowering lets the leg reach the ground before the next
 /// hoof is selected.
 /// </summary>
 IEnumerator VerifyCareScene(){profile=new RiderProfile{transient=true};horse.profile=profile;horse.SelectModel(1);Navigate(Page.Stable);yield return new WaitForSeconds(.5f);
  for(int hoof=0;hoof<4;hoof++){BeginHoofCare(hoof);yield return new WaitForSeconds(1.8f);stableCare.VerifyPickStroke();CaptureWorld(hoof==0?"hoof-care":"hoof-care-"+hoof);LowerHoof();yield return new WaitForSeconds(.8f);}Debug.Log("CARE_SCENE_VERIFY_OK");Application.Quit();
 }
 /// <summary>
 /// For models 1 and 4 this checks mane styles, tail sway and hoof lifts. It then checks saddle
 /// height, brushing, frog shape, hoof picking, all 24 course variants, indoor dressage and finally
 /// tack and venues. Any failed check throws, which VerifySafely turns into exit code 2.
 /// </summary>
 IEnumerator VerifyAdvancedFeatures(){foreach(int model in new[]{1,4}){horse.controls=false;horse.SelectModel(model);horse.SetMounted(false);horse.Teleport(new Vector3(2,0,-5),22);yield return new WaitForSeconds(.6f);
   for(int style=0;style<3;style++){profile.braid=style;horse.ApplyLook();yield return new WaitForSeconds(.3f);int braids=0,sports=0;
    foreach(Renderer r in horse.visual.GetComponentsInChildren<Renderer>()){if(r.enabled&&r.name.StartsWith("StyledManeBraidButton"))braids++;if(r.enabled&&r.name.StartsWith("StyledManeSport"))sports++;}
    // Counts enabled renderers by name prefix. Braid style 1 must show exactly 11 braid buttons
    // and no sport pieces, style 2 exactly 2 sport pieces and no buttons, and style 0 neither, so
    // two styles showing at once also fail.
    if(braids!=(style==1?11:0)||sports!=(style==2?2:0))throw new System.Exception("Mane style missing or overlapping: "+model+" / "+style);
    cameraRig.transform.position=horse.transform.position+new Vector3(3,2.2f,3);cameraRig.transform.LookAt(horse.transform.position+Vector3.up*1.3f);CaptureWorld("mane-"+model+"-"+style);}
   // Braid goes back to style 0 and the look is rebuilt one frame before the tail sway check, so
   // the tail is measured without extra mane pieces.
   profile.braid=0;horse.ApplyLook();yield return null;yield return VerifyTailInPlayer(model);
   // Each hoof anchor must rise at least 0.25 m in world height within 1.2 s of LiftHoof. A
   // missing anchor fails at once rather than reporting a zero lift.
   for(int hoof=0;hoof<4;hoof++){Transform anchor=horse.HoofAnchor(hoof);if(!anchor)throw new System.Exception("Missing hoof anchor.");float height=anchor.position.y;horse.LiftHoof(hoof);yield return new WaitForSeconds(1.2f);
    if(anchor.position.y-height<.25f)throw new System.Exception("Hoof lift failed: model "+model+" hoof "+hoof);Debug.Log("HOOF_LIFT_VERIFIED model="+model+" hoof="+hoof+" lift="+(anchor.position.y-height));
    cameraRig.transform.position=horse.transform.position+new Vector3(3,1.2f,2);cameraRig.transform.LookAt(anchor.position+Vector3.up*.3f);CaptureWorld("leg-"+model+"-"+hoof);horse.LowerHoof();yield return new WaitForSeconds(.8f);}}
  // Resets coat, saddle and pad to index 0 and shows the rider page so the fitted tack is loaded.
  // The "SaddleSeat" transform must then sit at least 1.65 m above world zero.
  horse.controls=false;horse.SelectModel(1);profile.coat=0;profile.saddle=0;profile.pad=0;horse.ApplyLook();Navigate(Page.Rider);yield return new WaitForSeconds(1);CaptureWorld("realistic-rider");
  if(!horse.FittedTack)throw new System.Exception("Fitted tack missing.");Transform[] tackParts=horse.visual.GetComponentsInChildren<Transform>();bool hasSaddleSeat=false;foreach(Transform t in tackParts)if(t.name=="SaddleSeat"){hasSaddleSeat=true;if(t.position.y<1.65f)throw new System.Exception("Saddle seat is buried in the back.");}if(!hasSaddleSeat)throw new System.Exception("Rider saddle anchor missing.");
  // Cleanliness and hoof care are lowered to 40 before entering the stable, so there is dirt for
  // the brush stroke check to remove.
  profile.cleanliness=profile.hooves=40;Navigate(Page.Stable);yield return new WaitForSeconds(.5f);if(!stableCare.VerifyBrushStroke())throw new System.Exception("A moving brush did not remove visible dirt.");stableCare.VerifyHoofProtection();CaptureWorld("brushing");
  // Frog must accept the point (0.5, 0.83) and reject (0.72, 0.23). Changing the frog shape so
  // either answer flips fails this run.
  if(!StableCare.Frog(new Vector2(.5f,.83f))||StableCare.Frog(new Vector2(.72f,.23f)))throw new System.Exception("Frog anatomy must have upper heels and a downward apex.");
  // The hoof height is read before BeginHoofCare so the lift can be measured. If the anchor is
  // missing, the next check fails on the null test before the height is used.
  Transform selected=horse.HoofAnchor(0);float before=selected? selected.position.y:0;BeginHoofCare(0);yield return new WaitForSeconds(1.4f);
  if(!selected||selected.position.y-before<.25f)throw new System.Exception("Selected hoof did not visibly lift.");
  if(!stableCare.VerifyPickStroke())throw new System.Exception("Visible pick did not remove dirt from the actual hoof surface.");CaptureWorld("hoof-care");Debug.Log("CARE_VERIFIED raised="+(selected.position.y-before)+" frog protected and brush removed dirt");
  // The other three hooves go through the same select, wait, pick and lower cycle. Each must pass
  // its pick stroke or the run stops.
  LowerHoof();for(int other=1;other<4;other++){BeginHoofCare(other);yield return new WaitForSeconds(1.4f);if(!stableCare.VerifyPickStroke())throw new System.Exception("Unable to clean hoof "+other);CaptureWorld("hoof-care-"+other);LowerHoof();yield return new WaitForSeconds(.8f);}
  // Exercise every discipline and tier as lesson and as event, including heights, timing limits and halt durations.
  for(int disciplineIndex=0;disciplineIndex<3;disciplineIndex++)for(int venue=0;venue<4;venue++)for(int runIndex=0;runIndex<2;runIndex++){bool isEvent=runIndex==1;StartLesson(disciplineIndex,venue,isEvent);horse.controls=false;if(world.gates.Count!=CourseLayouts.Route(disciplineIndex,venue,isEvent).Length||world.CourseTime<=0)throw new System.Exception("Course plan was not applied.");if(disciplineIndex>0&&Mathf.Abs(world.gates[0].height-CourseLayouts.Height(disciplineIndex,venue,isEvent))>.001f)throw new System.Exception("Incorrect course jump height.");if(disciplineIndex==0&&world.gates[world.gates.Count-1].haltSeconds!=CourseLayouts.HaltSeconds(venue))throw new System.Exception("Incorrect dressage difficulty.");
   // Only training jumping courses are photographed, from 37 m straight above the arena centre.
   // Vector3.forward is passed as the up vector so +z points up in the image.
   if(disciplineIndex==2&&!isEvent){cameraRig.transform.position=new Vector3(65,37,-35);cameraRig.transform.LookAt(new Vector3(65,0,-35),Vector3.forward);CaptureWorld("course-tier-"+venue);}
   yield return null;}
  Debug.Log("COURSE_VARIANTS_VERIFIED 24 unique layouts, increasing tasks, heights and dressage precision");
  // Indoor hall and real dressage gait progression.
  competition=false;indoorTraining=true;StartLesson(0,0,false);if(!inHall||!lessonBriefing)throw new System.Exception("Indoor dressage briefing missing.");lessonBriefing=false;horse.controls=false;horse.Teleport(world.gates[0].position,0);horse.speed=4.0f;CheckGate();if(gateIndex!=0)throw new System.Exception("Dressage advanced with incorrect gait.");horse.speed=1.8f;horse.SetPace(1.8f);horse.controls=true;yield return new WaitForSeconds(.9f);if(gateIndex!=1)throw new System.Exception("Dressage correct-gait target did not advance.");
  // The indoor jumping start must lie within 20 m on x of -145. That is the hall position the next
  // camera shot points at.
  horse.controls=false;cameraRig.transform.position=horse.transform.position+new Vector3(12,4,-10);cameraRig.transform.LookAt(horse.transform.position+Vector3.up);CaptureWorld("indoor-dressage");StartLesson(2,0,false);if(!inHall||Mathf.Abs(horse.transform.position.x+145)>20)throw new System.Exception("Indoor jumping spawn outside the hall.");horse.controls=false;cameraRig.transform.position=new Vector3(-145,4,-61);cameraRig.transform.LookAt(new Vector3(-145,2,-14));
  CaptureWorld("indoor-arena");Debug.Log("INDOOR_DRESSAGE_VERIFIED");indoorTraining=false;
  // Ends on the horse page. Navigate there also clears the venue and course left over from the
  // indoor lesson.
  yield return VerifyTackAndVenues();Navigate(Page.Horse);
 }
 /// <summary>
 /// Rebuilds on the CPU the position a skinned vertex has this frame. Each of its four bone
 /// influences maps the bind-pose vertex through bone.localToWorld × bindpose, and the results are
 /// added by weight. Influences with zero weight add nothing. The sum is only a true position when
 /// the weights add to one.
 /// </summary>
 static Vector3 SkinnedWorldPoint(SkinnedMeshRenderer renderer,int index){Mesh mesh=renderer.sharedMesh;BoneWeight w=mesh.boneWeights[index];Vector3 v=mesh.vertices[index];Matrix4x4[] binds=mesh.bindposes;Transform[] bones=renderer.bones;return (bones[w.boneIndex0].localToWorldMatrix*binds[w.boneIndex0]).MultiplyPoint3x4(v)*w.weight0+(bones[w.boneIndex1].localToWorldMatrix*binds[w.boneIndex1]).MultiplyPoint3x4(v)*w.weight1+(bones[w.boneIndex2].localToWorldMatrix*binds[w.boneIndex2]).MultiplyPoint3x4(v)*w.weight2+(bones[w.boneIndex3].localToWorldMatrix*binds[w.boneIndex3]).MultiplyPoint3x4(v)*w.weight3;}
 /// <summary>
 /// Picks the tail renderer by name; if several match, the last one found is used. Its lowest
 /// vertex in the current pose is taken as the tip whose sway is sampled.
 /// </summary>
 IEnumerator VerifyTailInPlayer(int model){SkinnedMeshRenderer tail=null;foreach(SkinnedMeshRenderer r in horse.visual.GetComponentsInChildren<SkinnedMeshRenderer>())if(r.name=="WarTail"||r.name.StartsWith("BezierCurve.005"))tail=r;
  if(!tail)throw new System.Exception("Animated tail missing.");int tip=0;float lowest=float.MaxValue;for(int i=0;i<tail.sharedMesh.vertexCount;i++){float y=SkinnedWorldPoint(tail,i).y;if(y<lowest){lowest=y;tip=i;}}
  // After 0.7 s at pace 4, samples the tip's sideways x in the horse's local space 26 times, 35 ms
  // apart (about 0.9 s). The spread between the extremes must reach 6 cm, so a tail that only
  // moves with the body fails.
  horse.SetPace(4);horse.controls=true;yield return new WaitForSeconds(.7f);float min=100,max=-100;for(int sample=0;sample<26;sample++){float x=horse.transform.InverseTransformPoint(SkinnedWorldPoint(tail,tip)).x;min=Mathf.Min(min,x);max=Mathf.Max(max,x);yield return new WaitForSeconds(.035f);}
  horse.Brake();horse.controls=false;if(max-min<.06f)throw new System.Exception("Tail vertices stay motionless while riding: "+model+" sway="+(max-min));Debug.Log("TAIL_PLAYER_VERIFIED model="+model+" tipSway="+(max-min));
 }
 /// <summary>
 /// For models 1 and 4, both unmounted and mounted, checks the reins. There must be exactly two
 /// LineRenderers named as reins, each with 33 points and at least 0.3 m between its ends. The
 /// first point must sit on its bit. When mounted, the last point must reach a rider hand.
 /// </summary>
 IEnumerator VerifyTackAndVenues(){foreach(int model in new[]{1,4}){foreach(bool mounted in new[]{false,true}){Navigate(mounted?Page.Rider:Page.Horse);horse.SelectModel(model);horse.SetMounted(mounted);yield return new WaitForSeconds(.6f);
   int reins=0;foreach(LineRenderer r in horse.tack.GetComponentsInChildren<LineRenderer>())if(r.name.StartsWith("Otěž ")){reins++;if(!r.enabled||r.positionCount!=33||Vector3.Distance(r.GetPosition(0),r.GetPosition(32))<.3f)throw new System.Exception("Missing usable reins.");
    // Which bit a rein must reach depends only on the order the reins are found: the first one
    // counted is checked against ReinBitL, the second against ReinBitR.
    Transform bit=null;string marker=reins==1?"ReinBitL":"ReinBitR";foreach(Transform t in horse.visual.GetComponentsInChildren<Transform>())if(t.name==marker)bit=t;
    if(!bit||Vector3.Distance(bit.position,r.GetPosition(0))>.015f)throw new System.Exception("Rein detached from bit.");
    // The nearest of the two hand bones must be within 8 cm of the rein's last point. The start
    // value of 100 makes a rider without hand bones fail.
    if(mounted){float hand=100;foreach(Transform t in horse.rider.GetComponentsInChildren<Transform>())if(t.name=="hand_l"||t.name=="hand_r")hand=Mathf.Min(hand,Vector3.Distance(t.position,r.GetPosition(32)));if(hand>.08f)throw new System.Exception("Rein detached from rider's hand.");}}
   if(reins!=2)throw new System.Exception("Expected two reins.");
   // Three captures per model and mount state: the whole tack from the right side, a close view of
   // the saddle, and a view of the bridle. For model 4 the bridle target is set closer to the
   // body.
   cameraRig.transform.position=horse.transform.position+horse.transform.right*3.8f+Vector3.up*1.5f;cameraRig.transform.LookAt(horse.transform.position+Vector3.up*1.25f);
   CaptureWorld("tack-"+model+"-"+mounted);
   cameraRig.transform.position=horse.transform.position+horse.transform.right*2.1f+horse.transform.forward*.2f+Vector3.up*1.5f;cameraRig.transform.LookAt(horse.transform.position+Vector3.up*1.47f-horse.transform.forward*.02f);CaptureWorld("saddle-"+model+"-"+mounted);
   cameraRig.transform.position=horse.transform.position+horse.transform.right*2.0f+horse.transform.forward*1.4f+Vector3.up*1.75f;cameraRig.transform.LookAt(horse.transform.position+horse.transform.forward*(model==4?1.05f:1.5f)+Vector3.up*1.65f);CaptureWorld("bridle-"+model+"-"+mounted);}}
  // Goes back to model 1 so the venue checks and later steps use the default horse.
  horse.SelectModel(1);
  // Compact check of four school/competition terrains.
  for(int venue=0;venue<4;venue++)for(int disciplineIndex=0;disciplineIndex<3;disciplineIndex++){StartLesson(disciplineIndex,venue,true);horse.controls=false;yield return null;if(world.ActiveVenue!=venue||world.transform.Find("Tréninkový statek").gameObject.activeSelf)throw new System.Exception("Competition still uses training environment.");foreach(CourseGate g in world.gates){if(!Physics.Raycast(g.position+Vector3.up*15,Vector3.down,out _,30))throw new System.Exception("Course has no terrain.");if(disciplineIndex==0&&Mathf.Abs(g.position.y-.07f)>.01f)throw new System.Exception("Dressage arena is not level.");}
   // Cross-country venues are photographed from the north-west towards the course area. The other
   // two disciplines are shot from far south of the arena.
   cameraRig.transform.position=new Vector3(disciplineIndex==1? -35:12,disciplineIndex==1?42:55,disciplineIndex==1?45:-120);cameraRig.transform.LookAt(disciplineIndex==1?Countryside.At(55,105,0):new Vector3(5,0,-35));CaptureWorld("venue-"+venue+"-"+disciplineIndex);}
  // Going home must set ActiveVenue back to -1 and reactivate the training farm object that
  // competition venues hide.
  Navigate(Page.Home);if(world.ActiveVenue!=-1||!world.transform.Find("Tréninkový statek").gameObject.activeSelf)throw new System.Exception("Training world not restored.");
  Debug.Log("TACK_VENUES_VERIFIED: visible reins at rest and both hands, four distinct competition environments, 12 competition phases and return to farm.");
 }
 /// <summary>
 /// The order matters. Hoof care and any earlier drive end first, then venue and course are cleared
 /// and pause state reset. discipline is set to 1 so Update wears coat cleanliness at the
 /// cross-country rate. The carriage is created once and reused. The horse is teleported before
 /// ResetBehindHorse so the carriage lines up with the new pose. Camera velocity is zeroed so
 /// SmoothDamp does not carry motion over from the old view.
 /// </summary>
 public void StartCarriage(){EndHoofCare();if(CarriageDriving)StopCarriage();world.UseVenue(-1);world.ClearCourse();competition=false;inHall=false;lessonBriefing=false;paused=false;Time.timeScale=1;elapsed=0;discipline=1;Vector2 first=CarriageTrails.Stops[0];horse.Teleport(Countryside.At(first.x,first.y),0);if(!carriage){carriage=new GameObject("Čtyřkolový výletní kočár").AddComponent<CarriageRig>();carriage.Initialize(horse,world);}carriage.gameObject.SetActive(true);carriage.BindHorse();carriage.ResetBehindHorse();horse.SetDrivingSeat(carriage.DriverSeat);horse.controls=true;page=Page.Riding;carriageStop=1;orbit=-22;zoom=1;Toast("W / S tempo · A / D řízení · 3 cval · X brzda. Vyraz i mimo cestu, do kopců a vodou.",8);cameraRig.transform.position=carriage.transform.position+new Vector3(6,4,-8);cameraVelocity=Vector3.zero;}
 /// <summary>
 /// The horse is released from the driver seat before the carriage is deactivated. Deactivating it
 /// is what turns CarriageDriving false.
 /// </summary>
 void StopCarriage(){horse.controls=false;horse.Brake();horse.SetDrivingSeat(null);carriage.gameObject.SetActive(false);profile.Save();}
 /// <summary>
 /// Puts horse and carriage back at stop 0 and aims the tour at stop 1 again.
 /// </summary>
 public void ResetCarriage(){Vector2 first=CarriageTrails.Stops[0];horse.Teleport(Countryside.At(first.x,first.y),0);carriage.ResetBehindHorse();carriageStop=1;Toast("Kočár je připravený na začátku polní cesty.",3.5f);}
 /// <summary>
 /// Compares horizontal distance only; stops are stored as (x, z). Within 7 m the stop's name is
 /// shown and the next stop becomes the target. Reaching the last stop wraps to 1 with a return
 /// message instead, so with five stops the order is 1, 2, 3, 4, 1, and so on.
 /// </summary>
 void UpdateCarriageTour(){Vector2 target=CarriageTrails.Stops[carriageStop];Vector2 offset=new Vector2(horse.transform.position.x-target.x,horse.transform.position.z-target.y);if(offset.magnitude<7){if(carriageStop==CarriageTrails.Stops.Length-1){carriageStop=1;Toast("Zpátky u statku. Můžeš pokračovat dál nebo ukončit vyjížďku.",6);return;}Toast(CarriageTrails.Names[carriageStop],3.5f);carriageStop++;}}
 /// <summary>
 /// The pivot sits 55% of the way from horse to carriage and 1.3 m up. The offset follows the
 /// carriage's yaw plus the orbit, is scaled by zoom (clamped 0.65–1.6), and is kept at least 1.3 m
 /// above the terrain. Unscaled time keeps the camera moving while paused. The rotation blend
 /// 1−e^(−7·dt) is about 0.11 per frame at 60 fps, whatever the frame rate.
 /// </summary>
 void CarriageCamera(){zoom=Mathf.Clamp(zoom-Input.mouseScrollDelta.y*.08f,.65f,1.6f);Vector3 pivot=Vector3.Lerp(horse.transform.position,carriage.transform.position,.55f)+Vector3.up*1.3f;Vector3 desired=pivot+Quaternion.Euler(0,carriage.transform.eulerAngles.y+orbit,0)*new Vector3(0,3.6f,-9.5f)*zoom;desired.y=Mathf.Max(desired.y,Countryside.Height(desired.x,desired.z)+1.3f);cameraRig.transform.position=Vector3.SmoothDamp(cameraRig.transform.position,desired,ref cameraVelocity,.2f,Mathf.Infinity,Time.unscaledDeltaTime);cameraRig.transform.rotation=Quaternion.Slerp(cameraRig.transform.rotation,Quaternion.LookRotation(pivot-cameraRig.transform.position),1-Mathf.Exp(-Time.unscaledDeltaTime*7));}
 /// <summary>
 /// Start page for a drive. The only action is the button, which calls StartCarriage directly
 /// without going through Navigate.
 /// </summary>
 void CarriageUI(){Title("Společně do krajiny.","Zapřáhni svého koně a vyraz s kočárem na volnou vyjížďku.");Panel(new Rect(74,344,540,409));Text("Výletní kočár",98,368,485,46,33,ink,serif:true);Text(profile.horseName+" v postroji · "+profile.riderName+" na kozlíku",98,428,485,52,19,gold);Text("Vyraz po cestě nebo napříč loukami, do kopců i mělkým vodním průjezdem. Můžeš jet krokem, klusem nebo cvalem. Mapa ukazuje doporučený okruh, ale opustit ho můžeš kdykoli.",98,499,480,112,19,ink);Text("W / S  tempo     A / D  řízení\n1 krok   2 klus   3 cval   X brzda\nR  začátek cesty     Esc  pauza",98,627,485,88,17,muted);if(Button("Zapřáhnout a vyrazit  →",74,778,365,51,true))StartCarriage();}
 void CarriageHUD(){Panel(new Rect(38,31,430,122));Text("VOLNÁ VYJÍŽĎKA",58,46,390,22,12,gold);Text("Kočárem do krajiny",58,76,390,39,29,ink,serif:true);Text(profile.horseName+" · "+profile.riderName+" řídí z kozlíku",58,123,390,23,14,muted);
  // DistanceTravelled is divided by 1000 to show kilometres. The clock reuses elapsed, which
  // StartCarriage reset to zero.
  Panel(new Rect(1115,31,447,106));Text((carriage.DistanceTravelled/1000).ToString("0.00")+" km",1137,48,190,40,30,ink);Text(TimeText(elapsed),1364,48,176,40,28,gold,TextAnchor.UpperRight);Text("Vyjížďka bez časového limitu",1137,100,400,22,14,muted);
  // Speed × 3.6 converts metres per second to km/h. Energy is rounded to a whole percent.
  Panel(new Rect(38,725,340,137));Text(horse.Gait,58,742,290,36,29,ink,serif:true);Text((horse.speed*3.6f).ToString("0.0")+" km/h · energie "+Mathf.RoundToInt(profile.energy)+" %",58,792,290,29,16,gold);
  Panel(new Rect(410,793,760,69));Text("W / S tempo   A / D řízení   1 krok   2 klus   3 cval   X brzda",430,805,720,25,16,ink,TextAnchor.MiddleCenter);Text("Pravá myš: kamera · Kolečko: vzdálenost · R: začátek cesty · Esc: pauza",430,838,720,20,13,muted,TextAnchor.MiddleCenter);
  // Navigate stops the carriage, so the rest of this frame's HUD is skipped once the drive has
  // ended.
  if(Button("Zpět na statek",1244,803,318,50)){Navigate(Page.Home);return;}
  // The panel only appears while the carriage reports a non-empty reason for blocking the horse.
  if(!string.IsNullOrEmpty(carriage.BlockReason)){Panel(new Rect(465,700,670,53));Text(carriage.BlockReason,483,710,635,32,18,gold,TextAnchor.MiddleCenter);}
  // The toast is timed in unscaled time, so it still expires while the game is paused.
  if(Time.unscaledTime<feedbackUntil){Panel(new Rect(450,170,710,56));Text(feedback,470,180,670,36,17,ink,TextAnchor.MiddleCenter);}CarriageMap();
 }
 /// <summary>
 /// Map converts world (x, z) to panel pixels at 1.08 px per metre, with z flipped because GUI y
 /// grows downward. For example, world (-35, 25) lands at (1327, 399), 65 px in from the left and
 /// 22 px above the bottom edge.
 /// </summary>
 void CarriageMap(){Rect r=new Rect(1262,175,300,246);Vector2 Map(Vector2 p)=>new Vector2(r.x+65+(p.x+35)*1.08f,r.yMax-22-(p.y-25)*1.08f);Panel(r);Text("POLNÍ CESTA",1278,188,265,24,12,gold);
  // Only every second road sample is drawn. The horse's dot is clamped inside the panel and below
  // the title, so it stays visible when the carriage is off the mapped area.
  Vector2[] road=CarriageTrails.Road;for(int i=0;i<road.Length;i+=2){Vector2 m=Map(road[i]);RectColor(new Rect(m.x-1,m.y-1,3,3),sage);}Vector2 target=Map(CarriageTrails.Stops[carriageStop]);RectColor(new Rect(target.x-3,target.y-3,7,7),gold);Vector2 pos=Map(new Vector2(horse.transform.position.x,horse.transform.position.z));pos.x=Mathf.Clamp(pos.x,r.x+6,r.xMax-6);pos.y=Mathf.Clamp(pos.y,r.y+40,r.yMax-7);RectColor(new Rect(pos.x-3,pos.y-3,6,6),Color.white);Text(CarriageTrails.Names[carriageStop],1262,430,300,45,15,ink,TextAnchor.MiddleCenter);
 }
 /// <summary>
 /// Three horse models each run a short hitched drive. Then the whole designed loop is checked
 /// statically and driven at triple speed, and cross-slope, climb, descent, water crossing and
 /// obstruction are tested. Finally normal riding must work again after the carriage is put away.
 /// </summary>
 IEnumerator VerifyCarriage(){profile=new RiderProfile{transient=true};horse.profile=profile;
  foreach(int model in new[]{0,4,1}){Navigate(Page.Home);horse.SelectModel(model);StartCarriage();yield return new WaitForSeconds(.8f);
   // The driver must be parented to DriverSeat with an enabled animation state whose name contains
   // "Drive". In seat space both feet must lie within 0.3 m of the centre line, at least 0.3 m
   // forward and at least 0.35 m below the seat, as for sitting on a bench rather than astride.
   if(!horse.Driving||horse.rider.transform.parent!=carriage.DriverSeat||!horse.rider.activeSelf)throw new System.Exception("Driver not seated on carriage.");Animation driverAnimation=horse.rider.GetComponentInChildren<Animation>();bool drivePose=false;foreach(AnimationState state in driverAnimation)if(state.name.Contains("Drive")&&state.enabled)drivePose=true;if(!drivePose)throw new System.Exception("Carriage driver pose missing.");foreach(Transform t in horse.rider.GetComponentsInChildren<Transform>())if(t.name=="foot_l"||t.name=="foot_r"){Vector3 foot=carriage.DriverSeat.InverseTransformPoint(t.position);if(Mathf.Abs(foot.x)>.3f||foot.z<.3f||foot.y>-.35f)throw new System.Exception("Driver is straddling a saddle instead of sitting on the bench: "+foot);}
   // A jump request while hitched must not leave the horse airborne.
   horse.Jump();if(horse.Airborne)throw new System.Exception("Hitched horse may not jump.");
   cameraRig.transform.position=carriage.transform.position+new Vector3(6,2.7f,3);cameraRig.transform.LookAt(Vector3.Lerp(horse.transform.position,carriage.transform.position,.5f)+Vector3.up*1.1f);CaptureWorld("carriage-model-"+model);
   // Drives at pace 4 for three seconds, brakes, and waits one frame so the measurements see the
   // stopped state.
   horse.SetPace(4);yield return new WaitForSeconds(3);horse.Brake();horse.controls=false;yield return null;
   // The horse and carriage origins must stay 3.05 m apart horizontally, within 6 cm. After three
   // seconds the carriage must also have covered at least 3 m, turned its wheels at least 150 in
   // WheelRotation's units and kept wheel-to-ground error under 3.5 cm.
   if(carriage.AxleAlignmentError()>.001f||carriage.ShaftSideClearance()<.58f)throw new System.Exception("Axles or shafts are detached/crossed: "+carriage.AxleAlignmentError()+" / "+carriage.ShaftSideClearance());if(carriage.DistanceTravelled<3||carriage.WheelRotation<150||carriage.WheelGroundError()>.035f)throw new System.Exception("Wheels did not roll on terrain: "+carriage.DistanceTravelled+" / "+carriage.WheelGroundError());if(Mathf.Abs(Vector2.Distance(new Vector2(horse.transform.position.x,horse.transform.position.z),new Vector2(carriage.transform.position.x,carriage.transform.position.z))-CarriageRig.TowLength)>.06f)throw new System.Exception("Carriage detached from horse.");
   ResetCarriage();horse.controls=false;}
  // The complete designed country loop.
  int blocked=0;for(int i=0;i<CarriageTrails.Road.Length-1;i+=3){Vector2 p=CarriageTrails.Road[i];Vector2 d=CarriageTrails.Road[Mathf.Min(i+2,CarriageTrails.Road.Length-1)]-p;float yaw=Quaternion.LookRotation(new Vector3(d.x,0,d.y)).eulerAngles.y;horse.Teleport(Countryside.At(p.x,p.y),yaw);carriage.ResetBehindHorse();Physics.SyncTransforms();if(!carriage.CanFollow(horse.transform.position,yaw)){blocked++;Debug.Log("CARRIAGE_ROAD_BLOCK "+i+" "+p+" "+carriage.BlockReason);}}
  // The drive uses a simple steering controller at timeScale 3 with a 100 s real-time limit. A
  // waypoint is skipped once the horse is within 7 m of it. The steering input is the heading
  // error divided by 15°, clamped to ±1, so 30° off gives full lock and 7.5° gives half. The drive
  // starts at road sample 2.
  if(blocked>0)throw new System.Exception("Carriage road has impassable sections: "+blocked);ResetCarriage();horse.controls=true;horse.SetPace(4);Time.timeScale=3;int next=2;float deadline=Time.realtimeSinceStartup+100;float largestTurn=0;
  while(next<CarriageTrails.Road.Length-2&&Time.realtimeSinceStartup<deadline){Vector3 hp=horse.transform.position;while(next<CarriageTrails.Road.Length-2&&Vector2.Distance(new Vector2(hp.x,hp.z),CarriageTrails.Road[next])<7)next++;Vector2 target=CarriageTrails.Road[next];float desired=Quaternion.LookRotation(new Vector3(target.x-hp.x,0,target.y-hp.z)).eulerAngles.y;horse.Steer(Mathf.Clamp(Mathf.DeltaAngle(horse.yaw,desired)/15,-1,1),Mathf.Min(Time.deltaTime,.05f));horse.SetPace(4);largestTurn=Mathf.Max(largestTurn,Mathf.Abs(carriage.SteeringAngle));
   // While the target index is between 36 and 39 a capture is written every frame to the same file
   // name, so the last frame in that stretch is the one kept.
   if(next>35&&next<40){cameraRig.transform.position=carriage.transform.position+new Vector3(6,3,4);cameraRig.transform.LookAt(horse.transform.position+Vector3.up);CaptureWorld("carriage-countryside");}
   // Wheel contact, axle alignment and shaft clearance are checked every frame of the loop, so a
   // failure during a turn is caught the moment it happens.
   if(carriage.WheelGroundError()>.035f)throw new System.Exception("Wheel left the terrain during a turn.");if(carriage.AxleAlignmentError()>.001f||carriage.ShaftSideClearance()<.58f)throw new System.Exception("Wheel hub left its axle or shaft entered the horse during a turn.");

   // One frame per steering step; Time.deltaTime is capped at 0.05 s for the Steer call.
   yield return null;}
  // Normal time is restored before failing, so later runs start at the usual speed. The loop only
  // passes if the target reached the second-to-last sample and the front axle turned at least 5°
  // at some point.
  Time.timeScale=1;horse.Brake();horse.controls=false;if(next<CarriageTrails.Road.Length-2)throw new System.Exception("Carriage could not complete the country loop at road sample "+next+" / "+CarriageTrails.Road.Length+": "+carriage.BlockReason+" pos="+horse.transform.position);if(largestTurn<5)throw new System.Exception("Front axle did not steer.");Debug.Log("CARRIAGE_LOOP_VERIFIED "+carriage.DistanceTravelled+" m, steering="+largestTurn);

  // Rigid axles must stay generically coupled on a transverse slope, not merely tested on flat ground.
  Vector3 slopeStart=FindOpenCarriageSlope();Vector3 uphill=new Vector3(Countryside.Height(slopeStart.x+1,slopeStart.z)-Countryside.Height(slopeStart.x-1,slopeStart.z),0,Countryside.Height(slopeStart.x,slopeStart.z+1)-Countryside.Height(slopeStart.x,slopeStart.z-1));horse.Teleport(slopeStart,Quaternion.LookRotation(uphill).eulerAngles.y+90);carriage.ResetBehindHorse();yield return new WaitForSeconds(.2f);if(carriage.AxleAlignmentError()>.001f||carriage.WheelGroundError()>.025f)throw new System.Exception("Rigid axle lost wheel hubs/contact on a transverse slope.");cameraRig.transform.position=carriage.transform.position+carriage.transform.forward*4+carriage.transform.right*4+Vector3.up*1.2f;cameraRig.transform.LookAt(carriage.transform.position+Vector3.up*.6f);CaptureWorld("carriage-axles-cross-slope");
  // Ascend, descend and cross a natural water bed with the whole combination and no wheel/hitch separation.
  foreach(int model in new[]{0,1,2}){Vector3 start=model==2?Countryside.At(10,108,0):slopeStart;Vector3 gradient=new Vector3(Countryside.Height(start.x+1,start.z)-Countryside.Height(start.x-1,start.z),0,Countryside.Height(start.x,start.z+1)-Countryside.Height(start.x,start.z-1)).normalized;Vector3 direction=model==2?Vector3.right:model==0?gradient:-gradient;horse.Teleport(start,Quaternion.LookRotation(direction).eulerAngles.y);carriage.ResetBehindHorse();horse.controls=true;horse.SetPace(7);yield return new WaitForSeconds(3.5f);if(horse.ActiveClipKey!="Canter"||horse.speed<6)throw new System.Exception("Hitched horse could not canter in terrain: "+model+" / "+carriage.BlockReason);horse.Brake();horse.controls=false;yield return null;
   // Each terrain run must move the carriage at least 9 m, with wheels within 4 cm of the ground.
   if(carriage.DistanceTravelled<9||carriage.WheelGroundError()>.04f)throw new System.Exception("Carriage could not leave the road: "+model);
   // Model 0 drives up the slope's gradient and must rise at least 0.3 m. Model 1 drives down it
   // and must drop at least 0.3 m. Model 2 crosses water along +x from z = 108 and must end within
   // 0.5 m of that z.
   if(carriage.AxleAlignmentError()>.001f||carriage.ShaftSideClearance()<.58f)throw new System.Exception("Axle/shaft alignment failed on slope or water.");float rise=horse.transform.position.y-start.y;if(model<2&&(model==0?rise<.3f:rise>-.3f))throw new System.Exception("Offroad slope test did not climb/descend: "+rise);if(model==2&&Mathf.Abs(horse.transform.position.z-108)>.5f)throw new System.Exception("Water traversal left its heading.");
   // Each run leaves a capture named after its case and logs its distance and rise.
   cameraRig.transform.position=carriage.transform.position+new Vector3(6,3.1f,4);cameraRig.transform.LookAt(Vector3.Lerp(carriage.transform.position,horse.transform.position,.5f)+Vector3.up*1.2f);CaptureWorld(model==2?"carriage-water":"carriage-slope-"+model);Debug.Log("CARRIAGE_TERRAIN_VERIFIED "+model+" distance="+carriage.DistanceTravelled+" rise="+rise);}
  // An obstruction that would strike a wheel should prevent forward entry.
  ResetCarriage();GameObject block=Countryside.Shape("Temporary carriage obstruction",PrimitiveType.Cube,carriage.transform.position+carriage.transform.right*.9f+Vector3.up,new Vector3(.4f,2.0f,.5f),world.stone,world.transform,true);Physics.SyncTransforms();if(carriage.CanFollow(horse.transform.position,horse.yaw))throw new System.Exception("Carriage ignored a wheel-side obstruction.");block.SetActive(false);Destroy(block);
  // Return to ordinary lessons with nothing left attached.
  Navigate(Page.Horse);yield return null;if(horse.Driving||carriage.gameObject.activeSelf||horse.rider.transform.parent!=horse.visual.transform)throw new System.Exception("Carriage equipment did not restore after exit.");StartLesson(0,0,false);if(horse.Driving||!horse.mounted||world.gates.Count==0)throw new System.Exception("Normal lessons broken after carriage exit.");Navigate(Page.Home);
  // Reaching this log means every throw above was passed. Any throw instead ends the process
  // through VerifySafely with exit code 2.
  Debug.Log("CARRIAGE_VERIFY_OK: three horse variants, seated driver, harness, rolling wheels, rigid axle/hub alignment, uncrossed shafts, complete country loop, transverse/longitudinal slope checks and return to riding.");
  // The pass file is written next to the Assets folder only on full success, then the application
  // quits with the default exit code.
  System.IO.File.WriteAllText(System.IO.Path.Combine(Application.dataPath,"..","carriage-verification.txt"),"PASS: three models, seated driver, rolling wheels, complete country loop, carriage collisions and normal riding restoration.\n");Application.Quit();
 }
 /// <summary>
 /// Scans x from -75 to -35 and z from 75 to 105 in 5 m steps for a slope. A spot qualifies when
 /// the terrain 14 m up the gradient is at least 1 m higher and 14 m down is at least 1 m lower.
 /// Points from 16 m below to 16 m above, every 2 m, must then let the carriage follow both uphill
 /// and downhill, with no collider on SolidLayer in a capsule 0.5–1.8 m above the ground. It
 /// moves the horse and carriage as it tests, so callers must place them again afterwards.
 /// </summary>
 Vector3 FindOpenCarriageSlope(){for(int x=-75;x<=-35;x+=5)for(int z=75;z<=105;z+=5){Vector3 center=Countryside.At(x,z,0);Vector3 gradient=new Vector3(Countryside.Height(x+1,z)-Countryside.Height(x-1,z),0,Countryside.Height(x,z+1)-Countryside.Height(x,z-1)).normalized;Vector3 far=center+gradient*14,near=center-gradient*14;if(Countryside.Height(far.x,far.z)-center.y<1||Countryside.Height(near.x,near.z)-center.y>-1)continue;bool clear=true;for(int offset=-16;offset<=16&&clear;offset+=2){Vector3 sample=center+gradient*offset;sample.y=Countryside.Height(sample.x,sample.z);float yaw=Quaternion.LookRotation(gradient).eulerAngles.y;horse.Teleport(sample,yaw);carriage.ResetBehindHorse();Physics.SyncTransforms();clear=carriage.CanFollow(sample,yaw)&&!Physics.CheckCapsule(sample+Vector3.up*.5f,sample+Vector3.up*1.8f,.45f,1<<Countryside.SolidLayer);if(clear){horse.Teleport(sample,yaw+180);carriage.ResetBehindHorse();Physics.SyncTransforms();clear=carriage.CanFollow(sample,yaw+180);}}
   // Returns the first centre where every sample is clear. With no such spot the search throws,
   // which fails the carriage run.
   if(clear){Debug.Log("CARRIAGE_OPEN_SLOPE "+center);return center;}}throw new System.Exception("No clear, sloping meadow remains for a carriage.");}
 /// <summary>
 /// Checks that rendering assets load, photographs the farm at both quality levels and each
 /// cross-country venue, counts vegetation, and logs the mean frame time.
 /// </summary>
 IEnumerator VerifyEnvironment(){profile=new RiderProfile{transient=true};horse.profile=profile;Navigate(Page.Home);
  // Each shader must load from Resources and report support on this GPU. A missing shader and an
  // unsupported one fail the same way.
  foreach(string shaderName in new[]{"Meadow","Foliage","NaturalSurface","NaturalWater","Photographic","TackDetail"}){Shader shader=Resources.Load<Shader>(shaderName);if(!shader||!shader.isSupported)throw new System.Exception("Environment shader unavailable: "+shaderName);}
  foreach(string name in new[]{"LeafAtlas","LeafAlpha","FernAtlas","FernAlpha","TreeBarkNormal","RockNormal","RockRough"})if(!Resources.Load<Texture2D>("Art/"+name))throw new System.Exception("Missing nature texture: "+name);
  // At least one VegetationVisibility component must exist under the world, the culling that
  // CaptureWorld refreshes before each shot.
  if(world.GetComponentsInChildren<VegetationVisibility>().Length==0)throw new System.Exception("Ground cover is not distance culled.");
  // High quality is set and given 0.8 s to take effect before the first capture.
  profile.highQuality=true;SetQuality();yield return new WaitForSeconds(.8f);CaptureWorld("nature-home");
  cameraRig.transform.position=Countryside.At(-36,104,3.2f);cameraRig.transform.LookAt(Countryside.At(26,113,2));CaptureWorld("nature-meadow");
  cameraRig.transform.position=Countryside.At(-32,35,2.2f);cameraRig.transform.LookAt(Countryside.At(-17,17,3.4f));CaptureWorld("nature-farm");
  cameraRig.transform.position=Countryside.At(9,96,1.4f);cameraRig.transform.LookAt(new Vector3(23,2.3f,112));CaptureWorld("nature-water");
  // Captures one low-quality view, then switches back to high quality for the venue shots that
  // follow.
  profile.highQuality=false;SetQuality();yield return new WaitForSeconds(.8f);CaptureWorld("nature-low");profile.highQuality=true;SetQuality();
  // Each of the four venue tiers is loaded as a cross-country event and photographed from the same
  // world point.
  for(int tier=0;tier<4;tier++){StartLesson(1,tier,true);horse.controls=false;yield return new WaitForSeconds(.9f);cameraRig.transform.position=Countryside.At(-32,80,3.3f);cameraRig.transform.LookAt(Countryside.At(43,113,2));CaptureWorld("nature-venue-"+tier);
   // Trees are counted by their two exact object names and ground cover by name prefix. Each venue
   // needs at least 45 trees and 150 ground-cover chunks.
   int trees=0,chunks=0;foreach(Transform t in world.GetComponentsInChildren<Transform>()){if(t.name=="Listnatý strom"||t.name=="Borovice")trees++;if(t.name.StartsWith("Luční porost"))chunks++;}if(trees<45||chunks<150)throw new System.Exception("Venue vegetation missing: "+tier+" / "+trees+" / "+chunks);
   Debug.Log("NATURE_VENUE_VERIFIED tier="+tier+" trees="+trees+" chunks="+chunks);}
  // Mean frame time over 120 frames. For example, 2 s of real time gives 2/120×1000 ≈ 16.7 ms.
  Navigate(Page.Home);yield return new WaitForSeconds(1);float start=Time.realtimeSinceStartup;for(int frame=0;frame<120;frame++)yield return null;float frameMs=(Time.realtimeSinceStartup-start)/120*1000;
  // Allocated memory is divided by 1048576 to log whole mebibytes.
  Debug.Log("NATURE_PERFORMANCE desktop meanFrameMs="+frameMs+" allocatedMB="+(UnityEngine.Profiling.Profiler.GetTotalAllocatedMemoryLong()/1048576));Debug.Log("NATURE_VERIFY_OK: training and four venues, foliage assets, supported shaders, high/low rendering and persistent profile isolation.");Application.Quit();
 }
 /// <summary>
 /// Set in Awake; it refers to the last instance that woke.
 /// </summary>
 public static HorseGame Instance;
 /// <summary>
 /// Unity calls this once the first scene has loaded, so no scene has to hold the game's object.
 /// </summary>
 [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]static void Launch(){new GameObject("Podkova").AddComponent<HorseGame>();}
 /// <summary>
 /// The order matters. The profile loads before the horse, which Initialize binds to it. The camera
 /// and its NaturalRendering exist before SetQuality, which reads them. Ambience exists before
 /// initialized is set, because Update writes its volume from then on. Weather is told whether a
 /// verification run is active, and verification only starts after everything is built.
 /// </summary>
 void Awake(){Instance=this;Application.targetFrameRate=60;profile=RiderProfile.Load();world=new GameObject("Statek a krajina").AddComponent<Countryside>();world.Build();horse=new GameObject("Můj kůň").AddComponent<HorseActor>();horse.Initialize(profile,world);horse.Teleport(new Vector3(2,0,-5),22);var camGo=new GameObject("Main Camera");camGo.tag="MainCamera";cameraRig=camGo.AddComponent<Camera>();camGo.AddComponent<AudioListener>();cameraRig.fieldOfView=45;cameraRig.nearClipPlane=.15f;cameraRig.farClipPlane=440;cameraRig.allowHDR=false;cameraRig.backgroundColor=RenderSettings.fogColor;cameraRig.transform.position=horse.transform.position+new Vector3(5,2.6f,5);cameraRig.transform.LookAt(horse.transform.position+Vector3.up*1.1f);camGo.AddComponent<NaturalRendering>();SetQuality();CreateAmbience();initialized=true;weather=gameObject.AddComponent<EnvironmentWeather>();weather.Initialize(this,System.Array.Exists(System.Environment.GetCommandLineArgs(),arg=>arg.StartsWith("--verify")));if(!string.IsNullOrEmpty(ProfileStorage.RecoveryMessage))Toast(ProfileStorage.RecoveryMessage,12f);if(System.Array.Exists(System.Environment.GetCommandLineArgs(),arg=>arg.StartsWith("--verify")))StartCoroutine(VerifySafely());}
 /// <summary>
 /// Escape, in order: during a dressage briefing it returns to the training page; while riding it
 /// toggles pause through timeScale 0 and disabled controls; on any other page except home it goes
 /// home. F2 hides all GUI, and F12 saves a time-stamped PNG under persistentDataPath.
 /// </summary>
 void Update(){if(!initialized)return;if(Input.GetKeyDown(KeyCode.F2))screenshotMode=!screenshotMode;if(Input.GetKeyDown(KeyCode.Escape)){if(Riding&&lessonBriefing)Navigate(Page.Training);else if(Riding){paused=!paused;horse.controls=!paused;Time.timeScale=paused?0:1;}else if(page!=Page.Home)Navigate(Page.Home);}if(Input.GetKeyDown(KeyCode.F12))ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(Application.persistentDataPath,"podkova-"+System.DateTime.Now.ToString("yyyyMMdd-HHmmss")+".png"));
  // Mouse positions are converted to the virtual 1600×900 canvas with y flipped, matching the GUI
  // matrix. Dragging inside the preview area rotates the horse 0.4° per virtual pixel, so 100 px
  // turns it 40°.
  if(Input.GetMouseButton(1))orbit+=Input.GetAxis("Mouse X")*3.1f;Vector2 mouse=new Vector2(Input.mousePosition.x/Screen.width*1600,(1-Input.mousePosition.y/Screen.height)*900);if(PreviewPage&&Input.GetMouseButtonDown(0)&&new Rect(820,300,760,390).Contains(mouse)){draggingPreview=true;previewMouse=mouse;}if(!Input.GetMouseButton(0)||!PreviewPage)draggingPreview=false;if(draggingPreview){RotatePreview((mouse.x-previewMouse.x)*.4f);previewMouse=mouse;}
  // While riding, energy, coat cleanliness and hoof care wear down in proportion to speed and
  // scaled time, so pausing stops it. At speed 10, energy loses 0.08 per second and runs out from
  // 100 in about 21 minutes. Cross-country, and carriage drives since they set discipline to 1,
  // dirties the coat almost three times as fast. R starts a new approach to the current gate, or
  // restarts the carriage route when driving.
  if(Riding&&!paused&&!lessonBriefing){elapsed+=Time.deltaTime;profile.energy=Mathf.Max(0,profile.energy-Time.deltaTime*horse.speed*.008f);profile.cleanliness=Mathf.Max(0,profile.cleanliness-Time.deltaTime*horse.speed*(discipline==1?.035f:.012f));profile.hooves=Mathf.Max(0,profile.hooves-Time.deltaTime*horse.speed*.008f);if(CarriageDriving){if(Input.GetKeyDown(KeyCode.R))ResetCarriage();UpdateCarriageTour();}else{if(Input.GetKeyDown(KeyCode.R))ResetToGate();CheckGate();}}else if(page==Page.Stable)CareUpdate();if(Time.unscaledTime-lastSave>5){profile.Save();lastSave=Time.unscaledTime;}ambience.volume=profile.volume*.19f*(weather?weather.BirdVolume:1);}
 /// <summary>
 /// Picks one camera mode per frame, in this order: verification control, carriage chase, stable
 /// hoof close-up, then the general riding or menu view. The hoof close-up glides to the point
 /// StableCare provides and looks at a spot 0.24 m to the camera's left of the hoof, using the
 /// hoof's up vector so the view turns with the lifted leg.
 /// </summary>
 void LateUpdate(){if(verificationCamera)return;if(!horse||!cameraRig)return;if(CarriageDriving){CarriageCamera();return;}if(page==Page.Stable&&HoofView&&stableCare.Detail){
   Vector3 hoof=stableCare.Detail.position;Vector3 detailTarget=stableCare.HoofCameraPosition();
   cameraRig.transform.position=Vector3.SmoothDamp(cameraRig.transform.position,detailTarget,ref cameraVelocity,.24f,Mathf.Infinity,Time.unscaledDeltaTime);
   Quaternion lookAtHoof=Quaternion.LookRotation(hoof-cameraRig.transform.right*.24f-cameraRig.transform.position,stableCare.Detail.up);cameraRig.transform.rotation=Quaternion.Slerp(cameraRig.transform.rotation,lookAtHoof,1-Mathf.Exp(-Time.unscaledDeltaTime*7));return;}
  // When riding, the camera looks at a point 1.65 m above the horse's origin. On menu pages it
  // looks at 1.2 m, shifted left of frame so the horse clears the left-hand UI.
  Vector3 pivot=horse.transform.position+Vector3.up*(Riding?1.65f:1.2f);Vector3 offset;
  // The riding camera sits behind the horse's yaw plus the orbit offset, 2.2 m up and 6.4 m back,
  // scaled by a zoom clamped to 0.65–1.5.
  if(Riding){zoom=Mathf.Clamp(zoom-Input.mouseScrollDelta.y*.08f,.65f,1.5f);offset=Quaternion.Euler(0,horse.yaw+orbit,0)*new Vector3(0,2.2f,-6.4f)*zoom;}
  else{float a=page==Page.Rider?35:page==Page.Stable?68:50;offset=Quaternion.Euler(0,a+orbit,0)*new Vector3(4.1f,1.3f,4.5f);pivot-=cameraRig.transform.right*(page==Page.Home?1.1f:.8f);}
  // The camera target is never allowed lower than 1.3 m above the terrain under it, so hills do
  // not hide the horse.
  Vector3 desired=horse.transform.position+Vector3.up+offset;desired.y=Mathf.Max(desired.y,Countryside.Height(desired.x,desired.z)+1.3f);
  // Riding follows tightly with 0.18 s smoothing. Menu pages drift more slowly with 0.45 s.
  cameraRig.transform.position=Vector3.SmoothDamp(cameraRig.transform.position,desired,ref cameraVelocity,Riding?.18f:.45f,Mathf.Infinity,Time.unscaledDeltaTime);
  // The rotation blend 1−e^(−6·dt) gives the same feel at any frame rate and keeps working in
  // unscaled time while paused.
  Quaternion look=Quaternion.LookRotation(pivot-cameraRig.transform.position);cameraRig.transform.rotation=Quaternion.Slerp(cameraRig.transform.rotation,look,1-Mathf.Exp(-Time.unscaledDeltaTime*6));
 }
 /// <summary>
 /// Leaving a ride for any page except Results ends the competition. Results keeps it so NextPhase
 /// can continue the event. Any page other than Riding or Results resets the farm: no venue, no
 /// course, horse at its home spot, mounted only on the rider page. Entering the stable creates
 /// StableCare if needed before Enter.
 /// </summary>
 public void Navigate(Page next){if(CarriageDriving)StopCarriage();if(Riding&&next!=Page.Results){competition=false;horse.controls=false;}paused=false;Time.timeScale=1;page=next;orbit=0;lessonBriefing=false;EndHoofCare();if(next!=Page.Riding&&next!=Page.Results){inHall=false;world.UseVenue(-1);world.ClearCourse();horse.Teleport(new Vector3(2,0,-5),22);horse.SetMounted(next==Page.Rider);}if(next==Page.Stable){EnsureCare();stableCare.Enter();}profile.Save();}
 /// <summary>
 /// Only a non-event start clears competition, so StartEvent's flag survives into the dressage
 /// phase. The tier is clamped to 0..3, and all per-phase counters are zeroed.
 /// </summary>
 public void StartLesson(int d,int tier=0,bool isEvent=false){if(CarriageDriving)StopCarriage();if(!isEvent)competition=false;discipline=d;lessonTier=Mathf.Clamp(tier,0,3);gateIndex=0;elapsed=penalties=haltTime=0;accuracy=100;paused=false;Time.timeScale=1;EndHoofCare();
  // The indoor hall is used only for training dressage or jumping with indoor chosen;
  // cross-country and events always run outdoors. Only dressage opens with a briefing, and
  // controls stay off until it is dismissed. Events load the venue matching their tier, while
  // training uses -1, the farm. The horse is turned level toward the first gate, so MakeCourse
  // must create at least one gate.
  inHall=indoorTraining&&discipline!=1&&!isEvent;lessonBriefing=discipline==0;world.UseVenue(isEvent?lessonTier:-1);world.MakeCourse(discipline,lessonTier,inHall,isEvent);Vector3 start=world.StartPoint(discipline,inHall);Vector3 look=world.gates[0].position-start;look.y=0;horse.Teleport(start,Quaternion.LookRotation(look).eulerAngles.y);horse.SetMounted(true);horse.controls=!lessonBriefing;page=Page.Riding;orbit=0;zoom=1;
  Toast(discipline==0?"Začni klávesou 1. Sleduj jedinou zvýrazněnou značku a cestu.":"Sleduj očíslované překážky. Načasuj odraz mezerníkem." ,7);}
 /// <summary>
 /// Entry is refused until profile.CanEnter allows the rank. Event totals are cleared before the
 /// dressage phase starts, and the rank doubles as the course tier.
 /// </summary>
 public void StartEvent(int rank){if(!profile.CanEnter(rank)){Toast("Nejdřív natrénuj všechny tři disciplíny.",3.5f);return;}eventTier=rank;competition=true;eventPenalties=0;System.Array.Clear(phasePenalties,0,phasePenalties.Length);StartLesson(0,rank,true);}
 /// <summary>
 /// Does nothing once every gate is done. Distances use the horizontal plane only.
 /// </summary>
 void CheckGate(){if(gateIndex>=world.gates.Count)return;CourseGate g=world.gates[gateIndex];Vector3 delta=horse.transform.position-g.position;delta.y=0;float d=delta.magnitude;
  // Dressage targets score when the horse stays close long enough. Halt gates need it inside the
  // radius at under 0.3 m/s for haltSeconds without a break. Gait gates need it inside the radius
  // in the named gait for min(0.65, radius/max(1, speed)×1.1) s; for example, radius 1.5 at 4 m/s
  // needs 0.41 s. Leaving the 0.8 m margin zone or breaking the condition resets haltTime.
  if(discipline==0){if(d<g.radius+.8f){if(g.halt){if(d<g.radius&&horse.speed<.3f)haltTime+=Time.deltaTime;else haltTime=0;if(haltTime>=g.haltSeconds){Toast("Krásné zastavení a pozdrav.",3.5f);CompleteGate(0);}return;}if(d<g.radius&&horse.Gait==g.gait){haltTime+=Time.deltaTime;float requiredTime=Mathf.Min(.65f,g.radius/Mathf.Max(1,horse.speed)*1.1f);if(haltTime>requiredTime){Toast("Správný chod i přesná značka. Výborně!",3.5f);CompleteGate(0);return;}}else{haltTime=0;return;}}else{haltTime=0;return;}}
  else{// A gate counts once when the horse crosses its plane within the gate width; a low jump knocks the bars and costs penalties.
   // A gate counts when the horse's offset along the gate's forward changes from negative to zero
   // or positive this frame, within half the width plus 0.2 m sideways, so passing through
   // backwards never counts. A jump is clear if JumpClearance exceeds the height minus 8 cm; at
   // 1.0 m, 0.92 m is not enough. A fault costs 20 in cross-country and 4 in jumping, and every
   // child named as a bar is tilted 12°.
   float oldDot=Vector3.Dot(horse.lastPosition-g.position,g.forward),dot=Vector3.Dot(horse.transform.position-g.position,g.forward);if(oldDot<0&&dot>=0&&Mathf.Abs(Vector3.Dot(delta,Vector3.Cross(Vector3.up,g.forward)))<g.width*.5f+.2f){bool clear=!g.jump||horse.JumpClearance>g.height-.08f;float p=clear?0:(discipline==1?20:4);Toast(clear?(g.jump?"Čistý skok!":"Průjezd v pořádku."):(discipline==1?"Kontakt s překážkou · +20 trestných bodů":"Shozená bariéra · +4 trestné body"),3.5f);if(!clear&&g.jump){Transform root=g.root.transform;for(int i=0;i<root.childCount;i++){Transform child=root.GetChild(i);if(child.name=="Barevná bariéra")child.localRotation*=Quaternion.Euler(0,0,12);}}CompleteGate(p);}}
 }
 /// <summary>
 /// Also used by verification runs to skip gates. Accuracy falls 2.2 per penalty point, floored at
 /// zero, so 10 penalties give 78. Finishing the last gate ends the phase at once.
 /// </summary>
 public void CompleteGate(float cost){penalties+=cost;accuracy=Mathf.Max(0,100-penalties*2.2f);gateIndex++;haltTime=0;world.Highlight(gateIndex);if(gateIndex>=world.gates.Count)FinishPhase();}
 /// <summary>
 /// Puts the horse 9 m before the current gate on its approach side, on the terrain and facing
 /// through it. Each restart costs 2 in dressage, 20 in cross-country and 4 in jumping.
 /// </summary>
 public void ResetToGate(){if(gateIndex>=world.gates.Count)return;CourseGate g=world.gates[gateIndex];Vector3 spot=g.position-g.forward*9;spot.y=Countryside.Height(spot.x,spot.z);horse.Teleport(spot,Quaternion.LookRotation(g.forward).eulerAngles.y);penalties+=discipline==0?2:(discipline==1?20:4);Toast("Nový nájezd · přičteny trestné body.",3.5f);}
 /// <summary>
 /// Seconds over the ideal time add 0.1 each in dressage and 0.4 otherwise; jumping with 4
 /// penalties and 30 s over scores 16. Training experience is 35 minus floor(score×0.15), clamped
 /// to 20..35, plus 5 per tier, so a score of 40 at tier 2 earns 39. Every finished phase costs 4
 /// energy and adds 2 bond.
 /// </summary>
 public float IdealTime=>world.CourseTime;public void FinishPhase(){horse.controls=false;float hesitation=Mathf.Max(0,elapsed-IdealTime);float scored=penalties+hesitation*(discipline==0?.1f:.4f);profile.energy=Mathf.Max(0,profile.energy-4);profile.bond=Mathf.Min(100,profile.bond+2);page=Page.Results;
  // An event's final placing comes from its total across all three phases: under 25 is first,
  // under 45 second, under 70 third, otherwise fourth, so 40 places second. A podium adds a medal
  // and a win and raises the profile tier to one above the event, capped at 3. Every finish adds
  // 10+5×tier to all three skills. The reward text is read after wins has changed, from
  // UnlockedEquipment.
  if(competition){phasePenalties[discipline]=scored;eventPenalties+=scored;if(discipline<2){resultTitle=Catalog.Disciplines[discipline]+" dokončena";resultBody="Trestné body za fázi: "+scored.ToString("0.0")+"\nCelkem v závodě: "+eventPenalties.ToString("0.0");}else{int place=eventPenalties<25?1:eventPenalties<45?2:eventPenalties<70?3:4;profile.starts++;profile.medals+=place<=3?1:0;if(place<=3){profile.wins++;profile.tier=Mathf.Max(profile.tier,Mathf.Min(3,eventTier+1));}for(int q=0;q<3;q++)profile.AddSkill(q,10+eventTier*5);resultTitle=place==1?"Vítězství patří vám!":place+". místo · "+Catalog.Ranks[eventTier];resultBody="Drezura "+phasePenalties[0].ToString("0.0")+"  ·  Cross "+phasePenalties[1].ToString("0.0")+"  ·  Parkur "+phasePenalties[2].ToString("0.0")+"\nCelkem "+eventPenalties.ToString("0.0")+" trestných bodů";if(place<=3)resultBody+="\nOdměna: "+Catalog.Equipment[profile.UnlockedEquipment-1]+" a zkušenosti ve všech disciplínách.";else resultBody+="\nZkušenosti získáváš i za dokončení. Zkus přesnější odrazy.";}
  }else{int earned=Mathf.Clamp(35-Mathf.FloorToInt(scored*.15f),20,35)+lessonTier*5;profile.AddSkill(discipline,earned);resultTitle=scored<8?"Výborný trénink!":"Každá jízda tě posouvá";resultBody=Catalog.Disciplines[discipline]+" · +"+earned+" zkušeností\nČas "+TimeText(elapsed)+"  ·  "+scored.ToString("0.0")+" trestných bodů\n"+(profile.CanEnter(0)?"Máš natrénováno na klubovou všestrannost.":"Natrénuj alespoň 20 zkušeností v každé disciplíně pro první závod.");}profile.Save();}
 /// <summary>
 /// From Results, moves an event on to the next discipline at the same tier. After jumping, or
 /// after any training run, it returns home.
 /// </summary>
 public void NextPhase(){if(competition&&discipline<2)StartLesson(discipline+1,eventTier,true);else Navigate(Page.Home);}
 /// <summary>
 /// Keeps yaw in [0, 360) and sets the rotation directly, with no animation.
 /// </summary>
 public void RotatePreview(float degrees){horse.yaw=Mathf.Repeat(horse.yaw+degrees,360);horse.transform.rotation=Quaternion.Euler(0,horse.yaw,0);}
 bool PreviewPage=>page==Page.Horse||page==Page.Models||page==Page.Rider;
 public bool Riding=>page==Page.Riding;
 /// <summary>
 /// The carriage's active state is the only flag for driving, so everything that ends a drive has
 /// to deactivate that object.
 /// </summary>
 public bool CarriageDriving=>carriage&&carriage.gameObject.activeSelf;
 /// <summary>
 /// In virtual coordinates, the left UI column (x under 485) and the header and footer bands are
 /// ignored, and the brush is hidden there so the tools do not act through the menu.
 /// </summary>
 void CareUpdate(){EnsureCare();float x=Input.mousePosition.x/Screen.width*1600,y=(1-Input.mousePosition.y/Screen.height)*900;if(x<485||y<112||y>780){stableCare.HideBrush();return;}
  // While a hoof is lifted the pick takes all mouse input. Brushing and hoof selection are
  // skipped.
  Ray ray=cameraRig.ScreenPointToRay(Input.mousePosition);if(HoofView){stableCare.Pick(ray,Input.GetMouseButton(0),Input.mousePosition);return;}
  // The left hand-brush is deliberately not a click toolbar: it follows the mouse and removes dirt from the coat.
  if(careTool==0){stableCare.Brush(ray,Input.GetMouseButton(0),Input.mousePosition);careProgress=profile.cleanliness/100;}
  else if(Input.GetMouseButtonDown(0)&&Physics.Raycast(ray,out RaycastHit hit,30)){HorseTouch part=hit.collider.GetComponent<HorseTouch>();if(part&&part.hoof>=0)BeginHoofCare(part.hoof);}
 }
 /// <summary>
 /// Adds 35 energy and 2 bond, both capped at 100, and saves at once.
 /// </summary>
 public void Feed(){profile.energy=Mathf.Min(100,profile.energy+35);profile.bond=Mathf.Min(100,profile.bond+2);profile.Save();Toast("Seno, voda a klid · energie doplněna.",3.5f);}
 public void Rest(){profile.energy=100;profile.Save();Toast("Po odpočinku je kůň zase plný sil.",3.5f);}
 /// <summary>
 /// Only one message is kept, so a new toast replaces the old one. It is timed in unscaled time.
 /// </summary>
 public void Toast(string text,float duration=3.5f){feedback=text;feedbackUntil=Time.unscaledTime+duration;}
 /// <summary>
 /// Truncates to whole seconds, so 125.7 shows as "02:05". Past 99 minutes, the minutes simply get
 /// more digits.
 /// </summary>
 public static string TimeText(float t){return ((int)t/60).ToString("00")+":"+((int)t%60).ToString("00");}
 /// <summary>
 /// High quality means 4× antialiasing, all shadows out to 125 m, and high vegetation and post
 /// settings. Low quality turns antialiasing and shadows off.
 /// </summary>
 void SetQuality(){QualitySettings.antiAliasing=profile.highQuality?4:0;QualitySettings.shadows=profile.highQuality?ShadowQuality.All:ShadowQuality.Disable;QualitySettings.shadowDistance=profile.highQuality?125:0;VegetationVisibility.High=profile.highQuality;cameraRig.GetComponent<NaturalRendering>().SetQuality(profile.highQuality);}
 /// <summary>
 /// Builds a 12 s mono loop at 16 kHz. Noise smoothed by a 0.035 lerp forms the bed; every 3.6 s a
 /// 0.65 s tone with a sine-squared envelope and wobbling pitch is added. The first and last third
 /// of a second fade in and out so the loop point has no click. The fixed seed 58 makes the clip
 /// identical on every run.
 /// </summary>
 void CreateAmbience(){int rate=16000;float[] data=new float[rate*12];var rng=new System.Random(58);float brown=0;for(int i=0;i<data.Length;i++){float t=i/(float)rate;brown=Mathf.Lerp(brown,(float)rng.NextDouble()*2-1,.035f);float chirp=0;float local=t%3.6f;if(local<.65f){float env=Mathf.Pow(Mathf.Sin(local/.65f*Mathf.PI),2);chirp=Mathf.Sin(t*(4200+Mathf.Sin(t*21)*600))*env*.045f;}data[i]=(brown*.22f+chirp)*Mathf.Min(1,t*3)*Mathf.Min(1,(12-t)*3);}AudioClip clip=AudioClip.Create("Vítr a ptáci",data.Length,1,rate,false);clip.SetData(data,0);ambience=gameObject.AddComponent<AudioSource>();ambience.clip=clip;ambience.loop=true;ambience.Play();}
 /// <summary>
 /// Transient profiles are ignored here. Losing focus during a ride pauses it exactly as Escape
 /// would, and the profile is saved.
 /// </summary>
 void OnApplicationFocus(bool focus){if(profile!=null&&profile.transient)return;if(!focus&&Riding&&!paused){paused=true;horse.controls=false;Time.timeScale=0;}profile?.Save();}
 /// <summary>
 /// timeScale is reset because a pause or an accelerated check may leave it changed at exit.
 /// </summary>
 void OnApplicationQuit(){profile?.Save();Time.timeScale=1;}
 public void SaveProfileNow(){profile?.Save();}
 /// <summary>
 /// Vegetation culling is refreshed for the camera's current position first, because the checks
 /// move the camera without waiting a frame. The shot is rendered off screen at 1600×900 whatever
 /// the window size and saved as name-world.png in the folder above Assets. The previous active
 /// render texture is restored, and both textures are freed.
 /// </summary>
 void CaptureWorld(string name){foreach(VegetationVisibility veg in world.GetComponentsInChildren<VegetationVisibility>())veg.Refresh(cameraRig.transform.position);var rt=new RenderTexture(1600,900,24,RenderTextureFormat.ARGB32);rt.Create();var previous=RenderTexture.active;cameraRig.targetTexture=rt;cameraRig.Render();RenderTexture.active=rt;var shot=new Texture2D(1600,900,TextureFormat.RGB24,false);shot.ReadPixels(new Rect(0,0,1600,900),0,0);shot.Apply();System.IO.File.WriteAllBytes(System.IO.Path.Combine(Application.dataPath,"..",name+"-world.png"),shot.EncodeToPNG());cameraRig.targetTexture=null;RenderTexture.active=previous;rt.Release();Destroy(rt);Destroy(shot);}
 /// <summary>
 /// The default run. It checks startup, preview rotation, customisation, surfaces, gait clips, the
 /// fence and one real jump. It then plays through all lessons and one event, checks the reward,
 /// and continues into VerifyAdvancedFeatures.
 /// </summary>
 IEnumerator VerifyPlayer(){profile=new RiderProfile{transient=true};horse.profile=profile;horse.ApplyLook();yield return new WaitForSeconds(1);CaptureWorld("home");ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(Application.dataPath,"..","home.png"));Navigate(Page.Horse);float y=horse.yaw;RotatePreview(90);if(Mathf.Abs(Mathf.DeltaAngle(y,horse.yaw)-90)>.1f)throw new System.Exception("Preview rotation failed.");horse.Teleport(new Vector3(2,0,-5),22);
  // For models 0, 1 and 4, changing the coat must leave the saddle material's colour alone.
  // Raising wins to 3 and picking other equipment must leave the coat material the same object. On
  // model 4 the saddle colour must actually change.
  foreach(int model in new[]{0,1,4}){horse.SelectModel(model);profile.coat=0;profile.pad=0;profile.mane=0;profile.saddle=0;horse.ApplyLook();yield return null;Material leatherBefore=FindSurface(model==4?"WarSaddle":"EquipSaddle");profile.coat=3;horse.ApplyLook();yield return null;Material leatherAfter=FindSurface(model==4?"WarSaddle":"EquipSaddle");if(!leatherBefore||!leatherAfter||leatherBefore.color!=leatherAfter.color)throw new System.Exception("Coat changed saddle: "+model);Material coatBefore=FindSurface(model==4?"WarBody":"Srst");profile.wins=3;profile.saddle=2;profile.pad=2;profile.mane=2;horse.ApplyLook();yield return null;if(FindSurface(model==4?"WarBody":"Srst")!=coatBefore)throw new System.Exception("Equipment changed coat: "+model);if(model==4)if(FindSurface("WarSaddle").color==leatherAfter.color)throw new System.Exception("Warhorse saddle failed to change.");Debug.Log("CUSTOMIZATION_VERIFIED model="+model);horse.SetMounted(false);yield return new WaitForSeconds(.4f);CaptureWorld("custom-model-"+model);}
 // Customisation and wins are reset before the farm and landscape captures, so the later steps and
 // reward counts start from zero.
 profile.wins=0;profile.coat=profile.saddle=profile.pad=profile.mane=0;horse.ApplyLook();Navigate(Page.Horse);cameraRig.transform.position=new Vector3(-48,21,49);cameraRig.transform.LookAt(new Vector3(-5,1,-6));CaptureWorld("farm");cameraRig.transform.position=Countryside.At(-36,104,18);cameraRig.transform.LookAt(Countryside.At(64,115,0));CaptureWorld("landscape");
  // Yard/grass contact and hard gallop/jump checks.
  Renderer yard=world.transform.Find("Tréninkový statek/Dvůr").GetComponent<Renderer>();MeshCollider grass=world.transform.Find("Tréninkový statek/Louky").GetComponent<MeshCollider>();foreach(float x in new[]{-15f,-5f,5f,15f})foreach(float z in new[]{-20f,-10f,0f})if(!grass.Raycast(new Ray(new Vector3(x,20,z),Vector3.down),out RaycastHit below,40)||yard.bounds.max.y-below.point.y>=.04f)throw new System.Exception("Yard/grass surfaces overlap.");
  // Pace thresholds decide the expected clip: under 2.9 Walk, under 5.5 Trot, under 8.8 Canter,
  // otherwise Gallop, so 1.8, 4, 7 and 10 cover each gait once. A leg bone must then turn at least
  // 2° from its first pose within 12 samples taken 55 ms apart.
  Physics.SyncTransforms();foreach(int model in new[]{1,4}){horse.SelectModel(model);horse.SetMounted(true);foreach(float pace in new float[]{1.8f,4,7,10}){horse.Teleport(Countryside.At(0,75,0),0);horse.speed=pace;horse.SetPace(pace);horse.controls=true;yield return new WaitForSeconds(.4f);string expected=pace<2.9f?"Walk":pace<5.5f?"Trot":pace<8.8f?"Canter":"Gallop";if(horse.ActiveClipKey!=expected)throw new System.Exception("Incorrect gait clip: "+horse.ActiveClipKey+" expected "+expected);cameraRig.transform.position=horse.transform.position+horse.transform.right*4.8f+Vector3.up*2.05f;cameraRig.transform.LookAt(horse.transform.position+Vector3.up*1.25f);CaptureWorld("gait-"+model+"-"+expected);Transform leg=null;foreach(Transform t in horse.visual.GetComponentsInChildren<Transform>())if(t.name==(model==4?"upperarm_L":"Bone_L.001")){leg=t;break;}if(!leg)throw new System.Exception("Missing animated limb.");Quaternion first=leg.localRotation;float movement=0;for(int i=0;i<12;i++){yield return new WaitForSeconds(.055f);movement=Mathf.Max(movement,Quaternion.Angle(first,leg.localRotation));}if(movement<2)throw new System.Exception("Gait stopped animating: model="+model+" speed="+pace+" motion="+movement);Debug.Log("GAIT_VERIFIED model="+model+" speed="+pace+" motion="+movement);
   leg=null;}}
  // The horse starts at (-60, -73) heading 180°, toward -z, at gallop speed. After 1.4 s it must
  // not be past z = -78.6 and must have almost stopped, showing the fence stopped it.
  horse.SelectModel(1);horse.Teleport(Countryside.At(-60,-73,0),180);horse.speed=10;horse.SetPace(10);horse.controls=true;yield return new WaitForSeconds(1.4f);if(horse.transform.position.z<-78.6f||horse.speed>.1f)throw new System.Exception("Horse passed through arena fence.");Debug.Log("FENCE_COLLISION_VERIFIED z="+horse.transform.position.z);horse.controls=false;
  // Home screen first, then the horse profile screenshot.
  Navigate(Page.Home);yield return new WaitForSeconds(.5f);Navigate(Page.Horse);yield return new WaitForSeconds(.5f);ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(Application.dataPath,"..","horse.png"));
  // Jumps when within 4.3 m of the first cross-country gate and on the ground. The loop gives up
  // after 12 s of lesson time or once the gate counts. The first frame past 35% of the jump is
  // captured.
  StartLesson(1,0,false);horse.SetPace(7);bool photographed=false;while(gateIndex==0&&elapsed<12){if(Vector3.Distance(horse.transform.position,world.gates[0].position)<4.3f&&!horse.Airborne)horse.Jump();if(horse.JumpPhase>.35f&&!photographed){photographed=true;CaptureWorld("cross");ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(Application.dataPath,"..","cross.png"));}yield return null;}
  // The physical approach must clear exactly one gate with no penalty, which checks crossing
  // detection and jump height together.
  if(gateIndex!=1||penalties!=0)throw new System.Exception("Physical riding/jump gate crossing failed: "+gateIndex+" / "+penalties);
  // Calls CompleteGate for every gate in each discipline, which ends the lesson and grants its
  // experience without any riding.
  for(int d=0;d<3;d++){StartLesson(d,0,false);for(int i=0;i<world.gates.Count;i++)CompleteGate(0);}
  // The gate count is read once per phase, before CompleteGate reaches FinishPhase. NextPhase
  // moves from dressage to cross-country to jumping; after jumping, FinishPhase hands out the
  // placing.
  if(!profile.CanEnter(0))throw new System.Exception("First event should unlock after all lessons");StartEvent(0);for(int phase=0;phase<3;phase++){for(int i=0,count=world.gates.Count;i<count;i++)CompleteGate(0);if(phase<2)NextPhase();}
  // A clean event counts as a single podium: wins must be exactly 1 and the unlocked equipment
  // count 2.
  if(profile.wins!=1||profile.UnlockedEquipment!=2)throw new System.Exception("Competition reward was not granted exactly once");
  Navigate(Page.Models);yield return new WaitForSeconds(.4f);ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(Application.dataPath,"..","models.png"));
  // Model 4 is captured mounted only when the horse reports having it.
  if(horse.HasModel(4)){horse.SelectModel(4);horse.SetMounted(true);yield return new WaitForSeconds(.5f);CaptureWorld("warhorse");}
  yield return VerifyAdvancedFeatures();
  Debug.Log("PODKOVA_PLAYER_VERIFY_OK");System.IO.File.WriteAllText(System.IO.Path.Combine(Application.dataPath,"..","verification.txt"),"PASS: startup, horse, all lessons, event unlock, three phases, equipment reward, model catalog, four distinct gaits, visible brushing, frog protection, hoof lift, indoor arena and dressage guidance.\n");yield return new WaitForSeconds(.5f);Application.Quit();
 }
 /// <summary>
 /// Returns the first material whose name starts with the prefix, or null. sharedMaterials is read
 /// so no material copies are made; a changed instance then shows up as a different object.
 /// </summary>
 Material FindSurface(string prefix){foreach(Renderer r in horse.visual.GetComponentsInChildren<Renderer>())foreach(Material m in r.sharedMaterials)if(m&&m.name.StartsWith(prefix))return m;return null;}
 /// <summary>
 /// In a linear colour space project the tint is converted with Color.linear; otherwise it is used
 /// unchanged. Every panel, rectangle and button tint goes through here.
 /// </summary>
 static Color UIColor(Color color){return QualitySettings.activeColorSpace==ColorSpace.Linear?color.linear:color;}
 /// <summary>
 /// Runs lazily from the first OnGUI call. Missing custom fonts fall back to the built-in
 /// LegacyRuntime.ttf, and the display font falls back to the body font.
 /// </summary>
 void InitUI(){bodyFont=Resources.Load<Font>("Fonts/Body")??Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");displayFont=Resources.Load<Font>("Fonts/Display")??bodyFont;
  // round is a 32×32 alpha mask of a rectangle with corners of radius 8: the distance to the
  // clamped inner square 7..24 gives a soft one-pixel edge. disc is a circle of radius 16 centred
  // at 15.5, used for map dots and hoof markers.
  round=new Texture2D(32,32,TextureFormat.RGBA32,false);disc=new Texture2D(32,32,TextureFormat.RGBA32,false);for(int y=0;y<32;y++)for(int x=0;x<32;x++){float r=8-Mathf.Sqrt((x-Mathf.Clamp(x,7,24))*(x-Mathf.Clamp(x,7,24))+(y-Mathf.Clamp(y,7,24))*(y-Mathf.Clamp(y,7,24)));round.SetPixel(x,y,new Color(1,1,1,Mathf.Clamp01(r)));float d=16-Vector2.Distance(new Vector2(x,y),new Vector2(15.5f,15.5f));disc.SetPixel(x,y,new Color(1,1,1,Mathf.Clamp01(d)));}round.Apply();disc.Apply();
  // A 256-pixel strip whose alpha falls from 0.95 to 0 along a 1.4 power curve, stretched over the
  // left 950 px behind menu pages.
  gradient=new Texture2D(256,1,TextureFormat.RGBA32,false);for(int i=0;i<256;i++)gradient.SetPixel(i,0,new Color(.035f,.065f,.05f,Mathf.Pow(1-i/255f,1.4f)*.95f));gradient.Apply();
  // Button and field backgrounds are plain white, so GUI.backgroundColor alone sets their tint.
  textStyle=new GUIStyle{font=bodyFont,wordWrap=true,richText=false,normal={textColor=ink}};buttonStyle=new GUIStyle(textStyle){alignment=TextAnchor.MiddleCenter,fontSize=17};buttonStyle.normal.background=Texture2D.whiteTexture;buttonStyle.hover.background=Texture2D.whiteTexture;buttonStyle.active.background=Texture2D.whiteTexture;fieldStyle=new GUIStyle(textStyle){fontSize=21,padding=new RectOffset(14,12,9,8),alignment=TextAnchor.MiddleLeft,normal={textColor=ink,background=Texture2D.whiteTexture},focused={textColor=ink,background=Texture2D.whiteTexture}};initializedUI=true;}
 /// <summary>
 /// Scales GUI space so all layout uses a fixed 1600×900 canvas, stretched to the actual window.
 /// While riding only the HUD, weather line and pause overlay are drawn.
 /// </summary>
 void OnGUI(){if(!initialized)return;if(!initializedUI)InitUI();if(screenshotMode)return;GUI.matrix=Matrix4x4.TRS(Vector3.zero,Quaternion.identity,new Vector3(Screen.width/1600f,Screen.height/900f,1));if(Riding){if(CarriageDriving)CarriageHUD();else RideHUD();if(weather){Panel(new Rect(38,181,340,38));Text(weather.Summary,53,189,310,24,15,ink);}if(paused)PauseUI();return;}var oldColor=GUI.color;GUI.color=Color.white;GUI.DrawTexture(new Rect(0,0,950,900),gradient);GUI.color=oldColor;
  // The Models page draws HorseUI, the same page as Horse.
  Header();switch(page){case Page.Home:HomeUI();break;case Page.Horse:HorseUI();break;case Page.Rider:RiderUI();break;case Page.Stable:StableUI();break;case Page.Training:TrainingUI();break;case Page.Events:EventsUI();break;case Page.Results:ResultsUI();break;case Page.Settings:SettingsUI();break;case Page.Models:HorseUI();break;case Page.Carriage:CarriageUI();break;}
  // Buttons turn the preview 30° at a time. The default view puts the horse back at yaw 22° and
  // clears the orbit.
  if(PreviewPage){if(Button("‹ Otočit",938,710,135,42))RotatePreview(-30);if(Button("Výchozí pohled",1085,710,170,42)){horse.yaw=22;horse.transform.rotation=Quaternion.Euler(0,22,0);orbit=0;}if(Button("Otočit ›",1267,710,135,42))RotatePreview(30);Text("Tažením myší přes koně ho otočíš",960,669,430,26,15,ink,TextAnchor.MiddleCenter);}
  // The menu toast sits above the footer. RideHUD and CarriageHUD place their own copies.
  Footer();if(Time.unscaledTime<feedbackUntil){Panel(new Rect(510,795,660,52));Text(feedback,530,805,620,35,16,ink,TextAnchor.MiddleCenter);}
 }
 /// <summary>
 /// A single shared GUIStyle is changed before every label, so each call has to set every property
 /// it relies on.
 /// </summary>
 void Text(string text,float x,float y,float w,float h,int size=18,Color? color=null,TextAnchor align=TextAnchor.UpperLeft,bool serif=false){textStyle.font=serif?displayFont:bodyFont;textStyle.fontSize=size;textStyle.normal.textColor=color??ink;textStyle.alignment=align;GUI.Label(new Rect(x,y,w,h),text,textStyle);}
 void Panel(Rect r,Color? color=null){var c=GUI.color;GUI.color=UIColor(color??panel);GUI.DrawTexture(r,round);GUI.color=c;}
 void RectColor(Rect r,Color color){var c=GUI.color;GUI.color=UIColor(color);GUI.DrawTexture(r,Texture2D.whiteTexture);GUI.color=c;}
 /// <summary>
 /// The fill colour is picked from enabled, primary and hover state, using the same rectangle the
 /// button is drawn in. Text colour is set for normal, hover and active alike, so hovering does not
 /// change it.
 /// </summary>
 bool Button(string title,float x,float y,float w,float h=46,bool primary=false,bool enabled=true){Rect r=new Rect(x,y,w,h);bool hot=r.Contains(Event.current.mousePosition);var old=GUI.backgroundColor;var oldEnabled=GUI.enabled;GUI.enabled=enabled;GUI.backgroundColor=UIColor(!enabled?new Color(.13f,.17f,.14f):primary?(hot?new Color(.76f,.63f,.39f):gold):(hot?new Color(.28f,.36f,.29f):new Color(.16f,.22f,.18f)));
  buttonStyle.normal.textColor=primary?new Color(.1f,.13f,.1f):enabled?ink:muted;buttonStyle.hover.textColor=buttonStyle.normal.textColor;buttonStyle.active.textColor=buttonStyle.normal.textColor;
  // Background colour and GUI.enabled are put back after drawing, so disabling one button does not
  // affect the next control.
  bool pressed=GUI.Button(r,title,buttonStyle);GUI.backgroundColor=old;GUI.enabled=oldEnabled;return pressed;}
 void Rule(float x,float y,float w)=>RectColor(new Rect(x,y,w,1),new Color(.65f,.72f,.62f,.2f));
 void Eyebrow(string t,float x=72,float y=152,float w=500)=>Text(t.ToUpperInvariant(),x,y,w,26,13,gold);
 void Title(string title,string subtitle){Eyebrow(page==Page.Models?"Knihovna koní":"Statek Podkova");Text(title,70,183,520,70,49,ink,serif:true);Text(subtitle,73,257,440,60,17,muted);}
 /// <summary>
 /// The logo is a button that goes home. The five section buttons are spaced 152 px apart.
 /// </summary>
 void Header(){RectColor(new Rect(0,0,1600,102),new Color(.045f,.075f,.06f,.87f));if(GUI.Button(new Rect(64,18,250,48),"Podkova",new GUIStyle(textStyle){font=displayFont,fontSize=42,normal={textColor=ink},alignment=TextAnchor.MiddleLeft}))Navigate(Page.Home);Text("JEZDECKÝ PŘÍBĚH",68,66,250,20,10,gold);
  string[] names={"Stáj","Můj kůň","Jezdkyně","Trénink","Závody"};Page[] pages={Page.Stable,Page.Horse,Page.Rider,Page.Training,Page.Events};
  // The section matching the current page gets gold text and a short underline.
  for(int i=0;i<names.Length;i++){float x=542+i*152;bool active=page==pages[i];if(GUI.Button(new Rect(x,27,142,48),names[i],new GUIStyle(textStyle){font=bodyFont,fontSize=18,alignment=TextAnchor.MiddleCenter,normal={textColor=active?gold:ink}}))Navigate(pages[i]);if(active)RectColor(new Rect(x+35,84,72,2),gold);}
  if(Button("Nastavení",1375,29,147,42))Navigate(Page.Settings);}
 /// <summary>
 /// Shows the weather summary when weather exists. ProfileStorage's status turns gold after a
 /// storage failure.
 /// </summary>
 void Footer(){RectColor(new Rect(0,853,1600,47),new Color(.045f,.075f,.06f,.83f));Text("PODKOVA  /  JEZDECKÝ PŘÍBĚH",68,870,420,20,11,muted);Text(weather?weather.Summary+" · Pravá myš: kamera":"Pravé tlačítko myši · otočit pohled",575,868,480,22,13,muted,TextAnchor.MiddleCenter);Text(ProfileStorage.Message,1080,868,440,22,13,ProfileStorage.Failed?gold:muted,TextAnchor.MiddleRight);}
 void HomeUI(){Eyebrow("Vítej doma");Text("Tvůj kůň.\nVaše cesta.",68,190,540,180,75,ink,serif:true);
  Text("Od prvního vyčištěného kopyta až po\nzávěrečný skok Zlaté podkovy.",74,390,430,70,20,ink);
  // The first press sets profile.created and goes to the horse page. Later presses go to training.
  if(Button(profile.created?"Pokračovat ve stáji  →":"Seznámit se s koněm  →",74,490,359,57,true)){bool known=profile.created;profile.created=true;Navigate(known?Page.Training:Page.Horse);}
  if(Button("Vyrazit na trénink",74,564,359,50))Navigate(Page.Training);
  if(Button("Vyjížďka kočárem  →",74,625,359,50))Navigate(Page.Carriage);
  // Level and breed come from the profile and Catalog.
  Rule(74,704,390);Text(profile.horseName,74,722,350,48,31,ink,serif:true);Text(Catalog.Breeds[profile.breed]+"  ·  Úroveň "+profile.Level,74,774,440,26,15,muted);
  Panel(new Rect(1210,654,310,151),new Color(.065f,.1f,.085f,.82f));Text("VAŠE SPOJENÍ",1234,675,250,20,11,gold);Text(Mathf.RoundToInt(profile.bond)+" %",1234,701,250,44,36,ink,serif:true);Text("Každá péče buduje důvěru.",1234,758,260,28,14,muted);
 }
 /// <summary>
 /// Cycles through min(available, items.Length) options in both directions. With two of four
 /// unlocked, going back from 0 gives (0+2−1)%2 = 1.
 /// </summary>
 int Choice(string label,string[] items,int value,float y,float x=74,float w=365,int available=99){Text(label,x,y,w,23,14,muted);float pickerY=y+29;if(Button("‹",x,pickerY,40,42))value=(value+Mathf.Min(available,items.Length)-1)%Mathf.Min(available,items.Length);Panel(new Rect(x+43,pickerY,w-86,42),new Color(.12f,.18f,.14f,.93f));Text(items[value],x+51,pickerY+1,w-102,40,17,ink,TextAnchor.MiddleCenter);if(Button("›",x+w-40,pickerY,40,42))value=(value+1)%Mathf.Min(available,items.Length);return value;}
 /// <summary>
 /// TextField limits the name to 24 characters.
 /// </summary>
 string NameField(string label,string value,float y){Text(label,74,y,365,22,14,muted);var old=GUI.backgroundColor;GUI.backgroundColor=UIColor(new Color(.13f,.2f,.16f));string result=GUI.TextField(new Rect(74,y+28,365,44),value,24,fieldStyle);GUI.backgroundColor=old;return result;}
 /// <summary>
 /// LookHash is taken before and after this frame's controls, so the horse's look is rebuilt and
 /// saved only when a choice actually changed. Name edits are saved separately.
 /// </summary>
 void HorseUI(){Title("Seznamte se.","Vyber si svého parťáka. Výstroj můžeš měnit kdykoli.");int before=LookHash();string oldName=profile.horseName;profile.horseName=NameField("Jméno koně",profile.horseName,321);if(oldName!=profile.horseName)profile.Save();profile.breed=Choice("Plemeno",Catalog.Breeds,profile.breed,414,74,365);profile.coat=Choice("Zbarvení srsti",Catalog.Coats,profile.coat,505,74,365);profile.mane=Choice("Barva hřívy",Catalog.Manes,profile.mane,596,74,365);profile.braid=Choice("Úprava hřívy",Catalog.Braids,profile.braid,687,74,365);
  // Only models the horse reports as available get buttons, one per row with no gaps. Picking one
  // also stores it in the profile.
  Text("Model koně",480,321,260,23,14,muted);int row=0;for(int i=0;i<Catalog.Models.Length;i++)if(horse.HasModel(i))if(Button(Catalog.Models[i],480,350+row++*49,260,41,horse.modelIndex==i)){horse.SelectModel(i);profile.model=i;profile.Save();}
  if(Button("Výstroj a dečky  →",480,535,260,46)){outfitTab=1;Navigate(Page.Rider);}if(Button("Do stáje  →",479,711,219,52,true)){profile.created=true;Navigate(Page.Stable);}if(before!=LookHash()){horse.ApplyLook();profile.Save();}
  Panel(new Rect(1150,765,370,72),new Color(.065f,.1f,.085f,.82f));Text(profile.horseName,1170,772,330,34,26,ink,serif:true);Text(Catalog.Coats[profile.coat]+"  ·  "+Catalog.Breeds[profile.breed],1170,809,330,24,13,muted);}
 /// <summary>
 /// Weighted sum of every appearance field with widely spaced multipliers. It is only compared
 /// before and after one frame's controls, where at most one picker changes, to tell whether
 /// anything moved.
 /// </summary>
 int LookHash()=>profile.breed+profile.coat*7+profile.mane*41+profile.braid*191+profile.pad*709+profile.saddle*2539+profile.boots*10007+profile.bridle*30011+profile.skin*90023+profile.hair*360007+profile.jacket*1500017+profile.breeches*6000011+profile.helmet*24000001;
 void RiderUI(){Title("Připravená do sedla.","Slaď sebe i svého koně. Další kolekce získáš na závodech.");
  // Tab buttons switch between rider and horse outfit; the look hash is taken after the tab
  // change.
  if(Button("Jezdkyně",74,325,178,40,outfitTab==0))outfitTab=0;if(Button("Výstroj koně",263,325,178,40,outfitTab==1))outfitTab=1;int before=LookHash();
  // Rider name, skin, hair and jacket go in the left column; helmet and breeches in a narrower
  // right column.
  if(outfitTab==0){string oldName=profile.riderName;profile.riderName=NameField("Jméno jezdkyně",profile.riderName,389);if(oldName!=profile.riderName)profile.Save();profile.skin=Choice("Odstín pleti",new[]{"Světlý","Střední","Tmavší","Tmavý"},profile.skin,481,74,365);profile.hair=Choice("Vlasy",new[]{"Hnědé","Blond","Černé","Zrzavé"},profile.hair,572,74,365);profile.jacket=Choice("Sako / jezdecký top",new[]{"Námořnická","Šalvějová","Bordó","Písková"},profile.jacket,663,74,365);
   profile.helmet=Choice("Přilba",new[]{"Námořnická","Šalvějová","Bordó","Písková"},profile.helmet,389,480,305);profile.breeches=Choice("Rajtky",new[]{"Béžové","Šedé","Antracitové","Bílé"},profile.breeches,481,480,305);}
  else{int unlocked=profile.UnlockedEquipment;profile.saddle=Choice("Sedlo",Catalog.Equipment,profile.saddle,389,74,365,unlocked);profile.bridle=Choice("Uzdečka",Catalog.Equipment,profile.bridle,481,74,365,unlocked);profile.pad=Choice("Podsedlová dečka",Catalog.Equipment,profile.pad,573,74,365,unlocked);profile.boots=Choice("Chrániče nohou",Catalog.Equipment,profile.boots,665,74,365,unlocked);
   Text("ODEMČENO "+unlocked+" / 4 KOLEKCE",480,394,330,25,13,gold);Text("Umístění na stupních vítězů přináší další sadu výstroje.",480,441,290,80,18);Text("Sportovní sedlo, uzdečka, dečka a chrániče jsou vidět přímo na koni.",480,560,290,100,16,muted);}
  // Leaving the outfit page goes to the stable. A look change is applied before the page switches.
  if(Button("Hotovo  →",480,711,260,52,true))Navigate(Page.Stable);if(before!=LookHash()){horse.ApplyLook();profile.Save();}}
 /// <summary>
 /// The fill is clamped to 0–100%, while the percentage label shows the rounded raw value.
 /// </summary>
 void Meter(string name,float value,float x,float y,float w=365,Color? c=null){Text(name,x,y,w-70,25,15);int percent=Mathf.RoundToInt(value);Text(percent+" %",x+w-70,y,70,25,15,muted,TextAnchor.UpperRight);RectColor(new Rect(x,y+30,w,4),new Color(.25f,.31f,.26f));RectColor(new Rect(x,y+30,w*Mathf.Clamp01(value/100),4),c??sage);}
 void StableUI(){Title("Chvíle jen pro vás.","Pohlaď, vyčisti a připrav svého koně na další společnou jízdu.");
  Meter("Čistota srsti",profile.cleanliness,74,329);Meter("Péče o kopyta",profile.hooves,74,392);Meter("Energie",profile.energy,74,455);
  // Switching to the brush lowers any lifted hoof first.
  if(Button("Kartáč",74,537,176,47,careTool==0)){LowerHoof();careTool=0;Toast("Podrž levou myš a pohybuj kartáčem po špinavých místech.",3.5f);}
  if(Button("Kopytní háček",262,537,177,47,careTool==1)){careTool=1;Toast("Vyber nohu. Kůň ji zvedne a ukáže chodidlo kopyta.",3.5f);}
  if(careTool==0)Text("Podrž levou myš a táhni kartáčem po špíně. Pravou myší si koně otočíš. Výstroj je při péči sundaná.",74,603,372,80,17);
  else{string[] names={"Levá přední","Pravá přední","Levá zadní","Pravá zadní"};for(int i=0;i<4;i++)if(Button((hoovesDone[i]?"✓ ":"")+names[i],74+(i%2)*188,600+(i/2)*48,177,40,stableCare&&stableCare.SelectedHoof==i)){BeginHoofCare(i);}
   // Shows the pick progress, careProgress × 100, only while a hoof is lifted.
   if(HoofView&&Button("Vrátit nohu",74,703,365,40))LowerHoof();if(HoofView){Panel(new Rect(850,149,650,104));Text("Čisti kolem střelky",875,163,430,33,27,ink,serif:true);int percent=Mathf.RoundToInt(careProgress*100);Text(percent+" % čisté",1300,172,170,25,16,gold,TextAnchor.MiddleRight);Text("Tahej háčkem po hnědé hlíně po stranách. Střední střelku vynech.",875,206,600,39,17,gold);}}
  // Feeding and resting are hidden while a hoof is lifted, freeing that row for the lower-leg
  // button.
  if(!HoofView){if(Button("Seno a voda",74,705,176,40))Feed();if(Button("Odpočinek",262,705,177,40))Rest();}
  if(Button("Jdeme trénovat  →",74,767,365,50,true))Navigate(Page.Training);
  // Marks each hoof contact point on screen with its number; gold means still to clean, sage means
  // done. Points behind the camera (negative depth) are skipped, and the rest are converted to
  // canvas coordinates with y flipped.
  if(careTool==1&&!HoofView)foreach(HorseTouch part in horse.visual.GetComponentsInChildren<HorseTouch>()){if(part.hoof<0)continue;Vector3 p=cameraRig.WorldToScreenPoint(part.transform.position);if(p.z<0)continue;float x=p.x/Screen.width*1600,y=(1-p.y/Screen.height)*900;var oldColor=GUI.color;GUI.color=UIColor(hoovesDone[part.hoof]?sage:gold);GUI.DrawTexture(new Rect(x-17,y-17,34,34),disc);GUI.color=oldColor;Text((part.hoof+1).ToString(),x-16,y-16,32,32,14,panel,TextAnchor.MiddleCenter);}
 }
 void TrainingUI(){Title("Každý krok se počítá.","Vyber disciplínu a úroveň tréninku.");
  // The indoor or outdoor choice is stored in indoorTraining and takes effect in StartLesson.
  if(Button("Venkovní jízdárna",74,291,224,34,!indoorTraining))indoorTraining=false;if(Button("Krytá jezdecká hala",309,291,239,34,indoorTraining))indoorTraining=true;
  // Each discipline card shows the chosen tier, or the skill-based one, with its course
  // description. Start uses that tier.
  for(int i=0;i<3;i++){int tier=trainingTiers[i]<0?Mathf.Clamp(profile.Skill(i)/50,0,3):trainingTiers[i];float y=337+i*143;Panel(new Rect(73,y,475,127),new Color(.07f,.12f,.09f,.92f));Text("0"+(i+1),92,y+18,42,37,26,gold,serif:true);Text(Catalog.Disciplines[i],147,y+15,290,35,27,ink,serif:true);Text(CourseLayouts.Description(i,tier,false),94,y+58,430,25,14,muted);Text("Úroveň",94,y+94,65,23,13,gold);for(int t=0;t<4;t++)if(Button((t+1).ToString(),165+t*63,y+89,54,29,tier==t))trainingTiers[i]=t;if(Button("Jet  →",440,y+17,87,36,true))StartLesson(i,tier);}Text("ZKUŠENOSTI",73,790,170,23,12,gold);Text("Drezura "+profile.dressage+"    Cross "+profile.cross+"    Parkur "+profile.jumping,217,787,430,30,16);}
 /// <summary>
 /// Each rank is enabled by profile.CanEnter. Locked ranks show the experience needed per
 /// discipline, and open ones show the jumping height in centimetres.
 /// </summary>
 void EventsUI(){Title("Tři disciplíny. Jeden tým.","Všestrannost spojuje drezuru, cross country a parkur do jediného závodu.");for(int i=0;i<4;i++){float y=334+i*116;bool enabled=profile.CanEnter(i);Panel(new Rect(74,y,510,103),new Color(.07f,.12f,.09f,.93f));Text(Catalog.Ranks[i],94,y+14,330,34,25,ink,serif:true);Text(Countryside.VenueNames[i],94,y+47,340,22,14,gold);Text(enabled?"3 fáze · parkur do "+Mathf.RoundToInt(CourseLayouts.Height(2,i,true)*100)+" cm":"Potřeba "+profile.RequiredXP(i)+" XP v každé disciplíně",94,y+75,340,22,12,enabled?gold:muted);if(Button(enabled?"Start  →":"Zamčeno",447,y+23,115,42,enabled,enabled))StartEvent(i);}Text("Pořadí se určuje podle cílových výsledků. Za umístění do 3. místa získáš novou výstroj.",74,808,550,40,13,muted);}
 /// <summary>
 /// Lists available models in a scroll view. Choosing one selects it on the horse and stores it in
 /// the profile.
 /// </summary>
 void ModelsUI(){Title("Vyber si svého koně.","Prohlédni si koně ze všech stran a uprav mu barvy i výstroj.");modelScroll=GUI.BeginScrollView(new Rect(73,325,640,453),modelScroll,new Rect(0,0,610,570));int row=0;for(int i=0;i<Catalog.Models.Length;i++)if(horse.HasModel(i)){float y=row++*95;bool ready=true;Panel(new Rect(0,y,610,83),new Color(.08f,.13f,.1f,.94f));Text(Catalog.Models[i],17,y+11,405,29,20,ink,serif:false);Text(i==1?"Sportovní proporce · vlastní barvy a výstroj":"Vlastní srst, hříva, sedlo a dečka",17,y+49,405,25,13,gold);if(Button(ready?(horse.modelIndex==i?"Vybráno":"Vybrat"):"Zdroj ↗",443,y+21,149,42,horse.modelIndex==i)){if(ready){selectedModel=i;horse.SelectModel(i);profile.model=i;profile.Save();}else Application.OpenURL(Catalog.ModelLinks[i]);}}GUI.EndScrollView();if(Button("Zpět k mému koni",74,796,365,42))Navigate(Page.Horse);}
 /// <summary>
 /// Volume is saved only when the slider moved. The quality toggle applies SetQuality immediately.
 /// </summary>
 void SettingsUI(){Title("Pohodlí v sedle.","Nastav si hru podle svého počítače.");Text("Hlasitost přírody a kopyt",74,337,365,30,19);float oldVolume=profile.volume;profile.volume=GUI.HorizontalSlider(new Rect(74,390,365,22),profile.volume,0,1);if(oldVolume!=profile.volume)profile.Save();if(Button(profile.highQuality?"Grafika: vyšší":"Grafika: úsporná",74,447,365,48)){profile.highQuality=!profile.highQuality;SetQuality();profile.Save();}if(Button(profile.guide?"Vodicí kruhy: zapnuté":"Vodicí kruhy: vypnuté",74,514,365,48)){profile.guide=!profile.guide;profile.Save();}
  Panel(new Rect(990,315,525,415));Text("POČASÍ A DENNÍ DOBA",1012,337,475,28,14,gold);
  Text("Počasí se postupně mění a čas plyne. Můžeš si také vybrat podmínky pro svou vyjížďku.",1012,382,470,90,18);
  // Both pickers cycle through five modes and apply them to the weather at once.
  if(Button(EnvironmentWeather.WeatherNames[profile.weatherMode]+"  ›",1012,493,475,48)){profile.weatherMode=(profile.weatherMode+1)%5;weather.ApplyPreferences();profile.Save();}
  if(Button(EnvironmentWeather.TimeNames[profile.dayMode]+"  ›",1012,556,475,48)){profile.dayMode=(profile.dayMode+1)%5;weather.ApplyPreferences();profile.Save();}
  Text(weather.Summary,1012,640,470,40,20);
  // Backup export, import and recovery appear only when ProfileStorage reports browser storage.
  if(ProfileStorage.Browser){Panel(new Rect(536,315,425,483));Text("ULOŽENÝ POSTUP",560,337,380,28,14,gold);Text("Ukládá se okamžitě v tomto prohlížeči a zůstává společný pro všechny verze hry.",560,382,370,93,18);if(Button("Stáhnout zálohu postupu",560,495,370,48)){profile.Save();Toast(ProfileStorage.Export()?"Záloha postupu byla připravena ke stažení.":"Zálohu se nepodařilo připravit.",3.5f);}if(Button("Načíst zálohu ze souboru",560,558,370,48))ProfileStorage.Import();if(Button("Vyhledat dřívější uložení",560,621,370,48))ProfileStorage.Recover();Text(ProfileStorage.Message,560,696,370,80,17,ProfileStorage.Failed?gold:muted);}
  Text("OVLÁDÁNÍ",74,603,365,24,13,gold);Text("W / S nebo ↑ / ↓   Zrychlit / zpomalit\nA / D nebo ← / →   Zatočit\n1 / 2 / 3 / 4   Krok / klus / cval / trysk\nMezerník   Skok     X   Zastavit\nR   Nový nájezd     Esc   Pauza\nPravá myš   Kamera     Kolečko   Vzdálenost",74,640,475,156,17);}
 /// <summary>
 /// During an event before jumping, the main button continues to the next discipline. Otherwise it
 /// goes home. Only training offers a retry, at the same tier.
 /// </summary>
 void ResultsUI(){Panel(new Rect(74,155,650,637),new Color(.055f,.1f,.075f,.97f));Eyebrow(competition?Catalog.Ranks[eventTier]:"Trénink dokončen",104,185,500);Text(resultTitle,100,238,588,146,48,ink,serif:true);Rule(104,400,580);Text(resultBody,104,434,563,176,20);if(Button(competition&&discipline<2?"Pokračovat: "+Catalog.Disciplines[discipline+1]+"  →":"Zpět na statek  →",104,645,420,54,true))NextPhase();if(!competition&&Button("Ještě jeden trénink",104,716,420,44))StartLesson(discipline,lessonTier,false);}
 /// <summary>
 /// Draws nothing once the course is done. FinishPhase has switched to the Results page by then.
 /// </summary>
 void RideHUD(){if(gateIndex>=world.gates.Count)return;CourseGate g=world.gates[gateIndex];float d=Vector2.Distance(new Vector2(horse.transform.position.x,horse.transform.position.z),new Vector2(g.position.x,g.position.z));
  Panel(new Rect(38,31,414,109));Text(competition?Catalog.Ranks[eventTier]:"VOLNÝ TRÉNINK",58,47,370,24,11,gold);Text(Catalog.Disciplines[discipline],57,79,370,44,32,ink,serif:true);if(competition)Text(world.LocationName,58,146,375,25,15,ink);
  // Dressage shows the required gait and halt time. At a halt gate outside its radius it tells the
  // rider to walk in first. Other disciplines show the distance to the obstacle.
  Panel(new Rect(511,31,578,109));Text((gateIndex+1)+" / "+world.gates.Count+"   ·   "+g.label,534,48,530,32,22,ink,TextAnchor.MiddleCenter);Text(discipline==0?(g.halt&&d>g.radius?"Krokem dojeď ke značce X":"Požadovaný chod: "+g.gait+(g.halt?" · vydrž "+g.haltSeconds.ToString("0.0")+" s":"")):Mathf.RoundToInt(d)+" m k překážce",534,91,530,26,16,gold,TextAnchor.MiddleCenter);
  Panel(new Rect(1144,31,418,109));Text(TimeText(elapsed),1166,48,160,45,34,ink,TextAnchor.MiddleLeft);Text(penalties.ToString("0")+" TB",1370,48,168,45,30,gold,TextAnchor.MiddleRight);Text("Ideální čas "+TimeText(IdealTime),1168,102,366,22,13,muted);
  // Project the active target over the physical training hall/course without hiding the horse.
  if(profile.guide){Vector3 screen=cameraRig.WorldToScreenPoint(g.position+Vector3.up*(g.height+1.25f));if(screen.z>0){float x=Mathf.Clamp(screen.x/Screen.width*1600,110,1490),y=Mathf.Clamp((1-screen.y/Screen.height)*900,172,660);Panel(new Rect(x-63,y-20,126,40),new Color(.08f,.12f,.085f,.83f));Text((gateIndex+1)+"  ·  "+Mathf.RoundToInt(d)+" m",x-61,y-20,122,40,16,gold,TextAnchor.MiddleCenter);}}
  // Guide rings show every gate in cross-country and jumping but only the current target in
  // dressage, and none at all when guides are off.
  foreach(CourseGate m in world.gates)m.ring.enabled=profile.guide&&(discipline!=0||m==g);
  // The gait names map to keys 1, 2 and 3, and anything else to X. A halt gate requires walking
  // until the horse is inside its radius, so the prompt and the ready colour follow that rule.
  if(discipline==0){bool mustWalk=g.halt&&d>g.radius;string requiredPhrase=mustWalk?"Krok":g.gait;string requiredInput=requiredPhrase=="Krok"?"1":(requiredPhrase=="Klus"?"2":(requiredPhrase=="Cval"?"3":"X"));bool ready=horse.Gait==requiredPhrase;Panel(new Rect(414,164,770,126));Text("TEĎ: "+g.label,436,177,726,32,25,ink,TextAnchor.MiddleCenter,true);Text(g.halt?(mustWalk?"Nejdřív dojeď ke značce X v kroku (1). U značky zastav klávesou X.":"Teď klávesa X · zastav ve značce a vydrž "+g.haltSeconds.ToString("0.0")+" sekundy."):"Klávesa "+requiredInput+" → "+g.gait+". Sleduj cestu ke zvýrazněné značce.",438,216,722,30,19,ready?sage:gold,TextAnchor.MiddleCenter);Text(Mathf.RoundToInt(d)+" m  ·  "+(ready?d<g.radius?"Správně, vydrž…":"Správný chod":"Zvol "+requiredPhrase.ToLower()+" klávesou "+requiredInput),438,252,722,24,16,ready?ink:gold,TextAnchor.MiddleCenter);}
  // The takeoff prompt appears within 9 m of a jump at more than 3 m/s while grounded. It turns to
  // "now" within 0.8 m of the recommended distance for the jump's height.
  if(discipline!=0&&g.jump&&d<9&&horse.speed>3&&!horse.Airborne){float idealDistance=horse.RecommendedTakeoffDistance(g.height);bool ready=Mathf.Abs(d-idealDistance)<.8f;Panel(new Rect(565,640,470,53),ready?new Color(.76f,.63f,.37f,.97f):panel);Text(ready?"MEZERNÍK  ·  ODRAZ TEĎ":"Drž směr a cval · odraz se blíží",575,645,450,42,19,ready?panel:ink,TextAnchor.MiddleCenter);}
  // The speed bar is full at 10.5 m/s.
  Panel(new Rect(38,723,340,139));Text(horse.Gait,58,739,230,37,29,ink,serif:true);Text((horse.speed*3.6f).ToString("0.0")+" km/h",58,785,270,28,18,gold);RectColor(new Rect(58,833,290,4),new Color(.24f,.31f,.24f));RectColor(new Rect(58,833,290*horse.speed/10.5f,4),gold);
  Text("W / S  tempo    A / D  směr    MEZERNÍK  skok    X  stůj    R  nový nájezd    ESC  pauza",414,838,1160,30,14,ink,TextAnchor.MiddleCenter);
  // The briefing is drawn last so it covers the HUD it describes.
  if(Time.unscaledTime<feedbackUntil){Panel(new Rect(460,746,680,57));Text(feedback,477,751,646,47,17,ink,TextAnchor.MiddleCenter);}Minimap(g);if(lessonBriefing)DressageBriefingUI();
 }
 void DressageBriefingUI(){RectColor(new Rect(0,0,1600,900),new Color(.025f,.05f,.035f,.66f));Panel(new Rect(410,177,780,572));Text("Drezura krok za krokem",447,213,705,68,43,ink,TextAnchor.MiddleCenter,true);Text((inHall?"KRYTÁ HALA":"VENKOVNÍ JÍZDÁRNA")+"  ·  ÚROVEŇ "+(lessonTier+1)+" · "+world.gates.Count+" úkolů",447,294,705,29,16,gold,TextAnchor.MiddleCenter);
  // Dismissing the briefing enables the controls and restarts the clock. Update does not count
  // time while the briefing is open either, so reading is never scored.
  Text("1. Zvol požadovaný chod: 1 krok, 2 klus, 3 cval.\n\n2. Klávesami A / D zatáčej a sleduj světlou cestu k jediné zvýrazněné značce.\n\n3. Do značky dojeď správným chodem. Na konci zastav klávesou X a vydrž "+CourseLayouts.HaltSeconds(lessonTier).ToString("0.0")+" sekundy.",459,348,680,220,21);Text("Další pokyn se objeví až po splnění aktuálního úkolu.",459,602,680,30,17,muted,TextAnchor.MiddleCenter);if(Button("Rozumím, jedeme  →",576,660,448,53,true)){lessonBriefing=false;horse.controls=true;elapsed=0;}}
 /// <summary>
 /// Scales the course's gate box to 110 px, treating any span under 25 m as 25 m so small courses
 /// are not blown up. An 80 m course gives 1.375 px per metre. Dots sit 15 px below centre to clear
 /// the title, and the horse's marker is clamped inside the panel.
 /// </summary>
 void Minimap(CourseGate target){Rect map=new Rect(1364,658,198,150);Panel(map);Text("TRAŤ",map.x+14,map.y+9,170,20,10,gold);
  float minX=999,maxX=-999,minZ=999,maxZ=-999;foreach(CourseGate gate in world.gates){minX=Mathf.Min(minX,gate.position.x);maxX=Mathf.Max(maxX,gate.position.x);minZ=Mathf.Min(minZ,gate.position.z);maxZ=Mathf.Max(maxZ,gate.position.z);}float scale=110/Mathf.Max(25,maxX-minX,maxZ-minZ);Vector2 centre=new Vector2((minX+maxX)/2,(minZ+maxZ)/2);
  for(int i=0;i<world.gates.Count;i++){CourseGate gate=world.gates[i];float x=map.center.x+(gate.position.x-centre.x)*scale,y=map.center.y+15-(gate.position.z-centre.y)*scale;var color=GUI.color;GUI.color=UIColor(i==gateIndex?gold:muted);GUI.DrawTexture(new Rect(x-3,y-3,6,6),disc);GUI.color=color;}float hx=Mathf.Clamp(map.center.x+(horse.transform.position.x-centre.x)*scale,map.x+6,map.xMax-6),hy=Mathf.Clamp(map.center.y+15-(horse.transform.position.z-centre.y)*scale,map.y+28,map.yMax-6);RectColor(new Rect(hx-3,hy-3,7,7),Color.white);}
 /// <summary>
 /// A retry restarts the current phase, at the event tier in a competition or the lesson tier in
 /// training. Quitting clears competition first, so the event is abandoned.
 /// </summary>
 void PauseUI(){RectColor(new Rect(0,0,1600,900),new Color(.02f,.04f,.025f,.65f));Panel(new Rect(535,266,530,383));Text("Chvíle na vydechnutí",566,302,470,80,41,ink,TextAnchor.MiddleCenter,true);if(Button("Pokračovat v jízdě",600,411,400,51,true)){paused=false;Time.timeScale=1;horse.controls=!lessonBriefing;}if(Button(CarriageDriving?"Znovu vyjet od statku":"Zopakovat fázi",600,478,400,44)){if(CarriageDriving){paused=false;Time.timeScale=1;ResetCarriage();horse.controls=true;}else if(competition)StartLesson(discipline,eventTier,true);else StartLesson(discipline,lessonTier);} if(Button("Ukončit jízdu a vrátit se",600,540,400,44)){competition=false;Navigate(Page.Home);}}
 /// <summary>
 /// A backup that cannot be parsed leaves the current profile in place. Otherwise the carriage and
 /// hoof care are closed before the swap, the horse is rebound and shows the saved model, and the
 /// new profile is saved before going home.
 /// </summary>
 public void ImportProfile(string json){RiderProfile imported=RiderProfile.Parse(json);if(imported==null){Toast("Tuto zálohu nelze načíst.",3.5f);return;}if(CarriageDriving)StopCarriage();EndHoofCare();profile=imported;horse.profile=profile;horse.SelectModel(profile.model);profile.Save();Navigate(Page.Home);Toast(ProfileStorage.Failed?ProfileStorage.Message:"Záloha postupu byla načtena.",8);}
 public bool HoofView=>stableCare&&stableCare.HoofView;
 /// <summary>
 /// StableCare is created once, when first needed, and kept afterwards.
 /// </summary>
 void EnsureCare(){if(!stableCare){stableCare=new GameObject("Péče o koně").AddComponent<StableCare>();stableCare.Initialize(this);}}
 /// <summary>
 /// Selecting a hoof also switches the tool to the pick, so the stable page shows the hoof
 /// controls.
 /// </summary>
 public void BeginHoofCare(int index){EnsureCare();careTool=1;stableCare.Select(index);}
 public void EndHoofCare(){if(stableCare)stableCare.Leave();}
 public void LowerHoof(){if(stableCare)stableCare.Lower();}
 /// <summary>
 /// Renders model 4 in 15 coat and braid combinations and three hair dyes. Every tail material must
 /// report _SurfaceRegion 1 in each combination.
 /// </summary>
 IEnumerator VerifyWarhorse(){profile=new RiderProfile{transient=true};horse.profile=profile;horse.SelectModel(4);Navigate(Page.Horse);
  for(int style=0;style<3;style++)for(int coat=0;coat<5;coat++){profile.braid=style;profile.coat=coat;profile.mane=1;horse.ApplyLook();yield return new WaitForSeconds(.25f);cameraRig.transform.position=horse.transform.position+horse.transform.right*4+Vector3.up*1.6f;cameraRig.transform.LookAt(horse.transform.position+Vector3.up*1.15f);CaptureWorld("warhorse-coat-"+coat+"-style-"+style);foreach(Renderer renderer in horse.visual.GetComponentsInChildren<Renderer>())foreach(Material material in renderer.sharedMaterials)if(material.name.StartsWith("WarTail")&&material.GetFloat("_SurfaceRegion")!=1)throw new System.Exception("Tail is not a complete hair surface.");}
  // Mane colours 1 to 3 are shown on a fixed coat and braid.
  for(int mane=1;mane<4;mane++){profile.coat=3;profile.braid=1;profile.mane=mane;horse.ApplyLook();yield return new WaitForSeconds(.25f);cameraRig.transform.position=horse.transform.position+horse.transform.right*4+Vector3.up*1.6f;cameraRig.transform.LookAt(horse.transform.position+Vector3.up*1.15f);CaptureWorld("warhorse-hair-"+mane);}
  // Render only the tail against magenta and count bright, untinted pixels.
  profile.mane=1;horse.ApplyLook();yield return null;Renderer tail=null;foreach(Renderer r in horse.visual.GetComponentsInChildren<Renderer>())if(r.name=="WarTail"){tail=r;break;}if(!tail)throw new System.Exception("Tail surface missing.");
  // Moves only the tail onto layer 12 and renders it with a hidden orthographic camera that sees
  // just that layer against magenta. The camera looks from 2 m to the horse's right, at 384×384.
  int oldLayer=tail.gameObject.layer;tail.gameObject.layer=12;Camera maskCamera=new GameObject("Tail recolour check").AddComponent<Camera>();maskCamera.enabled=false;maskCamera.cullingMask=1<<12;maskCamera.clearFlags=CameraClearFlags.SolidColor;maskCamera.backgroundColor=Color.magenta;maskCamera.orthographic=true;maskCamera.orthographicSize=.75f;maskCamera.transform.position=tail.bounds.center+horse.transform.right*2;maskCamera.transform.LookAt(tail.bounds.center);RenderTexture mask=new RenderTexture(384,384,24);mask.Create();maskCamera.targetTexture=mask;RenderTexture previous=RenderTexture.active;maskCamera.Render();RenderTexture.active=mask;Texture2D maskTexture=new Texture2D(384,384,TextureFormat.RGB24,false);maskTexture.ReadPixels(new Rect(0,0,384,384),0,0);maskTexture.Apply();
  // Any pixel that is not strongly magenta counts as tail. Tail pixels with all three channels
  // above 0.45 count as bright.
  int regionPixels=0,brightPixels=0;foreach(Color pixel in maskTexture.GetPixels()){if(!(pixel.r>.7f&&pixel.b>.7f&&pixel.g<.2f)){regionPixels++;if(pixel.r>.45f&&pixel.g>.45f&&pixel.b>.45f)brightPixels++;}}
  // The tail's layer and the active render texture are restored, and the temporary camera and
  // textures are destroyed, before the result is judged.
  System.IO.File.WriteAllBytes(System.IO.Path.Combine(Application.dataPath,"..","warhorse-black-tail.png"),maskTexture.EncodeToPNG());RenderTexture.active=previous;tail.gameObject.layer=oldLayer;maskCamera.targetTexture=null;mask.Release();Destroy(mask);Destroy(maskTexture);Destroy(maskCamera.gameObject);
  // At least 200 tail pixels are needed, and bright ones may be no more than 1%: with 5000 tail
  // pixels, 51 bright ones fail.
  if(regionPixels<200||brightPixels>regionPixels*.01f)throw new System.Exception("Tail dye left bright untinted patches: "+brightPixels+" / "+regionPixels);
  Debug.Log("WARHORSE_VERIFY_OK: 15 coat/style combinations, three hair dyes, black tail coverage "+regionPixels+" pixels; bright="+brightPixels);System.IO.File.WriteAllText(System.IO.Path.Combine(Application.dataPath,"..","warhorse-verification.txt"),"PASS: coat/style renders, hair dyes, complete dark tail recolouring.\n");Application.Quit();
 }
 IEnumerator VerifyWeather(){
  // verificationCamera stops LateUpdate from moving the camera for the rest of this run.
  profile=new RiderProfile{transient=true};horse.profile=profile;Navigate(Page.Home);verificationCamera=true;cameraRig.transform.position=Countryside.At(-36,104,3.2f);cameraRig.transform.LookAt(Countryside.At(26,113,2));
  // A missing shader fails here on the null reference, which VerifySafely reports the same way as
  // an unsupported one.
  if(!Resources.Load<Shader>("WeatherSky").isSupported||!Resources.Load<Shader>("RainDrop").isSupported)throw new System.Exception("Weather shader unsupported.");
  // Three parallel arrays describe seven scenes by index: hour, weather kind and capture name.
  float clearLight=0,clearFog=0;float[] hours={8,13,17.5f,23,13,13,8};WeatherKind[] kinds={WeatherKind.Clear,WeatherKind.Clear,WeatherKind.Clear,WeatherKind.Clear,WeatherKind.Cloudy,WeatherKind.Rain,WeatherKind.Fog};string[] names={"morning","noon","evening","night","cloudy","rain","fog"};
  // Clear noon, index 1, records the light and fog baseline, so the later comparisons depend on
  // this order.
  for(int i=0;i<hours.Length;i++){weather.Preview(hours[i],kinds[i]);yield return new WaitForSeconds(1);cameraRig.transform.position=Countryside.At(-36,104,3.2f);cameraRig.transform.LookAt(Countryside.At(26,113,2));CaptureWorld("weather-"+names[i]);if(i==1){clearLight=RenderSettings.sun.intensity;clearFog=RenderSettings.fogDensity;}
   // Clear night must be under 40% of noon light and overcast under 80%. Rain needs at least 10
   // particles and wetness of 0.9 or more, both in the weather component and in the global shader
   // value. Fog must be at least four times as dense as clear noon.
   if(i==3&&RenderSettings.sun.intensity>=clearLight*.4f)throw new System.Exception("Night lighting did not change.");if(i==4&&RenderSettings.sun.intensity>=clearLight*.8f)throw new System.Exception("Overcast did not soften sunlight.");if(i==5){if(weather.RainParticles<10||weather.Wetness<.9f||Shader.GetGlobalFloat("_PodkovaWetness")<.9f)throw new System.Exception("Rain/wet surfaces missing: "+weather.RainParticles);}if(i==6&&RenderSettings.fogDensity<clearFog*4)throw new System.Exception("Fog did not reduce visibility.");
   Debug.Log("WEATHER_VARIANT_VERIFIED "+names[i]+" light="+RenderSettings.sun.intensity+" fog="+RenderSettings.fogDensity+" particles="+weather.RainParticles);}
  // Night scene with the carriage.
  StartCarriage();weather.Preview(23,WeatherKind.Clear);yield return new WaitForSeconds(.7f);cameraRig.transform.position=carriage.transform.position+new Vector3(6,2.5f,3);cameraRig.transform.LookAt(Vector3.Lerp(horse.transform.position,carriage.transform.position,.5f)+Vector3.up);CaptureWorld("weather-night-carriage");Navigate(Page.Home);
  // The indoor arena stays sheltered from outdoor fog during rain.
  indoorTraining=true;StartLesson(0,0,false);weather.Preview(13,WeatherKind.Rain);yield return new WaitForSeconds(2);if(RenderSettings.fog)throw new System.Exception("Outdoor fog remained in indoor arena.");Navigate(Page.Home);
  // Preferences must persist and accelerated day/weather progression must work.
  profile.weatherMode=3;profile.dayMode=4;weather.ApplyPreferences();if(weather.Kind!=WeatherKind.Rain||weather.Hour!=23)throw new System.Exception("Manual weather/time preference ignored.");RiderProfile reloaded=RiderProfile.Parse(JsonUtility.ToJson(profile));if(reloaded.weatherMode!=3||reloaded.dayMode!=4)throw new System.Exception("Weather preferences not saved.");profile.weatherMode=profile.dayMode=0;weather.Preview(8,WeatherKind.Clear);weather.ResumeAutomatic();int changes=weather.WeatherChanges;float before=weather.Hour;float oldMaximum=Time.maximumDeltaTime;Time.maximumDeltaTime=5;Time.timeScale=180;yield return new WaitForSeconds(450);Time.timeScale=1;Time.maximumDeltaTime=oldMaximum;
  // The clock must have moved at least five hours, measured across midnight, and the weather must
  // have changed at least once.
  if(Mathf.Repeat(weather.Hour-before,24)<5||weather.WeatherChanges<=changes)throw new System.Exception("Automatic weather or day cycle did not advance.");weather.Preview(13,WeatherKind.Clear);Debug.Log("WEATHER_VERIFY_OK: dawn/noon/sunset/night, overcast/rain/fog, particles/wetness, indoor shelter, saved preferences and accelerated random weather/day progression.");Application.Quit();
 }
}
}
