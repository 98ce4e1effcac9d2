/*
 * Builds the whole riding world at runtime from primitives and generated meshes, and swaps between
 * a training farm and four competition venues. Build fixes the random seed and creates the shared
 * materials. It then lays the farm ground, lighting, arenas, buildings, paths and scatter, and
 * regroups everything under one training root beside an empty course root. UseVenue shows either
 * that root or one venue, building each venue once under its own seed, and retunes fog, sun and
 * skybox. All placement goes through the static Height, which follows the static activeVenue.
 * MakeCourse fills the course root with gates, and Highlight recolours them and redraws the
 * dressage guide line.
 */
namespace Podkova{
 using UnityEngine; using System.Collections.Generic; using Random=UnityEngine.Random;
 /// <summary>
 /// SolidLayer 8 marks the colliders that are meant to block riders: venue rails, farm fences and
 /// shapes built with solid set. The public materials are filled by Build before any section is
 /// built, and helpers such as Vegetation get this instance so they can reuse them. Every material
 /// made by Mat or MeadowMaterial is also recorded in materials. MakeCourse rebuilds gates, and
 /// Highlight indexes into it.
 /// </summary>
 public class Countryside:MonoBehaviour{public const int SolidLayer=8;public Material wood,cream,dark,sand,leaf,stone,metal;public Transform courseRoot;public readonly List<CourseGate>gates=new();readonly List<Material>materials=new();
  /// <summary>
  /// A closed polyline that starts and ends at (0,48). Ground measures each vertex's distance to
  /// its segments to paint the cross-country track into the vertex alpha. StartPoint's
  /// cross-country start at (0,49) sits on its first point.
  /// </summary>
  static readonly Vector2[]CrossPath={new(0,48),new(0,76),new(18,108),new(60,132),new(101,98),new(89,60),new(42,45),new(0,48)};
  /// <summary>
  /// -1 means the training farm and 0..3 select a venue. The field is static because the static
  /// Height and At read it, so every instance and every static caller sees the same terrain.
  /// </summary>
  static int activeVenue=-1;public int ActiveVenue=>activeVenue;public static readonly string[]VenueNames={"Říční louky","Podzimní zámecký park","Pobřežní areál","Horský stadion"};
  /// <summary>
  /// Venue roots start empty and are filled lazily by BuildVenue. LocationName shows the farm name
  /// while activeVenue is -1.
  /// </summary>
  readonly Transform[]venues=new Transform[4];Transform trainingRoot;public string LocationName=>activeVenue<0?"Statek Podkova":VenueNames[activeVenue];
  /// <summary>
  /// Children are deactivated before Destroy because Destroy only takes effect at the end of the
  /// frame. Until then they would still render and collide. Clearing gates keeps Highlight from
  /// touching destroyed objects.
  /// </summary>
  public void ClearCourse(){foreach(Transform c in courseRoot){c.gameObject.SetActive(false);Destroy(c.gameObject);}gates.Clear();}
  /// <summary>
  /// The tier is clamped to -1..3, and a repeat call returns early so lighting is not reapplied.
  /// activeVenue is set before BuildVenue, so every At inside the build samples that venue's
  /// terrain rather than the farm. trainingRoot must already exist, so Build has to run first. Only
  /// the chosen venue stays active.
  /// </summary>
  public void UseVenue(int tier){tier=Mathf.Clamp(tier,-1,3);if(tier==activeVenue)return;activeVenue=tier;trainingRoot.gameObject.SetActive(tier<0);for(int i=0;i<4;i++)if(venues[i])venues[i].gameObject.SetActive(i==tier);if(tier>=0&&!venues[tier])BuildVenue(tier);
   // Fog colour is picked per venue, with the farm's own value for -1. The mountain venue gets
   // thinner fog. Sun yaw is -38 - tier*17: -21° for the farm (tier -1) and -72° for tier 2, with
   // a lower 26° pitch only for tier 1. Skybox rotation is 65 + tier*12, so 53° on the farm and
   // 101° at tier 3. DynamicGI.UpdateEnvironment refreshes ambient lighting after these changes.
   RenderSettings.fogColor=tier<0?new Color(.65f,.73f,.73f):new[]{Catalog.Hex("#aebfc0"),Catalog.Hex("#c5bca8"),Catalog.Hex("#b0cbd5"),Catalog.Hex("#a9b7c6")}[tier];RenderSettings.fogDensity=tier==3?.0026f:.0037f;RenderSettings.ambientSkyColor=tier==1?new Color(.76f,.67f,.55f):new Color(.65f,.72f,.81f);if(RenderSettings.sun){RenderSettings.sun.color=tier==1?new Color(1,.87f,.7f):new Color(1,.96f,.88f);RenderSettings.sun.transform.rotation=Quaternion.Euler(tier==1?26:39,-38-tier*17,0);}if(RenderSettings.skybox)RenderSettings.skybox.SetFloat("_Rotation",65+tier*12);DynamicGI.UpdateEnvironment();}
  /// <summary>
  /// The arena factors are 0 inside rectangles around the arena centres (-60,-45) and (65,-35), and
  /// rise smoothly to 1 within 22 units outside them. Multiplying by both pins the arenas to height
  /// 0; for example, at (-60,-45) max(-22,-38)/22 clamps to 0. The base terrain is 1 plus Perlin
  /// noise up to 3.2 plus a ±1.5 wave. Tier 3 adds three Gaussian hills, and tier 2 sinks toward -2
  /// between x=145 and x=180 for the coast. The final lerp holds a height of exactly 2 inside an
  /// ellipse around (18,108), where p&lt;0.65, for the water crossing.
  /// </summary>
  static float VenueHeight(float x,float z,int tier){float dressageArena=Mathf.SmoothStep(0,1,Mathf.Clamp01((Mathf.Max(Mathf.Abs(x+60)-22,Mathf.Abs(z+45)-38))/22));float jumpingArena=Mathf.SmoothStep(0,1,Mathf.Clamp01((Mathf.Max(Mathf.Abs(x-65)-36,Mathf.Abs(z+35)-49))/22));float nz=Mathf.PerlinNoise(x*.012f+37+tier*13,z*.012f+26)*3.2f;float h=1+nz+Mathf.Sin(x*.021f+tier)*Mathf.Cos(z*.018f)*1.5f;if(tier==3)h+=Hill(x,z,-150,140,65,40)+Hill(x,z,175,170,60,48)+Hill(x,z,-170,-135,60,32);if(tier==2)h=Mathf.Lerp(h,-2,Mathf.SmoothStep(0,1,Mathf.Clamp01((x-145)/35)));h*=dressageArena*jumpingArena;float p=new Vector2((x-18)/16,(z-108)/12).magnitude;return Mathf.Lerp(2,h,Mathf.SmoothStep(0,1,Mathf.Clamp01((p-.65f)/.55f)));}
  /// <summary>
  /// Random.state is saved here and restored at the end. The fixed seed, 8123 + tier*417, therefore
  /// gives the same layout each time without disturbing any other random sequence. The root is
  /// stored in venues before anything is built under it.
  /// </summary>
  void BuildVenue(int tier){var rand=Random.state;Random.InitState(8123+tier*417);var root=new GameObject(VenueNames[tier]).transform;root.SetParent(transform,false);venues[tier]=root;
   Color tint=new[]{Catalog.Hex("#719151"),Catalog.Hex("#8b8548"),Catalog.Hex("#a4a46b"),Catalog.Hex("#657d60")}[tier];Color paint=new[]{Catalog.Hex("#3b725e"),Catalog.Hex("#854f33"),Catalog.Hex("#346f92"),Catalog.Hex("#793e4a")}[tier];
   // Tier is put into the material names so each venue's trim and footing are separate materials.
   // The grass is tinted only 18% of the way from white toward the venue colour.
   var grass=MeadowMaterial(Color.Lerp(Color.white,tint,.18f));var trim=Mat("Barvy pořadatele · "+tier,paint,null,.12f);var footing=Mat("Soutěžní písek · "+tier,new[]{Catalog.Hex("#d2c19e"),Catalog.Hex("#cbb89a"),Catalog.Hex("#e5d5b5"),Catalog.Hex("#c2bab0")}[tier],"ArenaFooting",.12f);
   // The grid is 129×129 vertices, 4 units apart, covering -256..256 on both axes. At samples
   // VenueHeight here because activeVenue already equals tier. The vertex alpha is left at 0,
   // whereas the farm ground stores its path mask there. 16,641 vertices fit the default 16-bit
   // index format. Each cell gets two triangles, 128*128*6 indices in all.
   const int g=129;var v=new Vector3[g*g];var uv=new Vector2[v.Length];var cols=new Color[v.Length];var tr=new int[(g-1)*(g-1)*6];int ti=0;for(int z=0;z<g;z++)for(int x=0;x<g;x++){int i=z*g+x;float wx=x*4-256,wz=z*4-256;v[i]=At(wx,wz);uv[i]=new Vector2(wx,wz)*.16f;float n=Mathf.PerlinNoise(wx*.035f+17,wz*.035f+9);cols[i]=Color.Lerp(new Color(.72f,.83f,.62f,0),new Color(.98f,.94f,.78f,0),n);if(z<g-1&&x<g-1){tr[ti++]=i;tr[ti++]=i+g;tr[ti++]=i+1;tr[ti++]=i+1;tr[ti++]=i+g;tr[ti++]=i+g+1;}}
   // The MeshCollider shares the render mesh, so riders walk on exactly the surface that is drawn.
   var mesh=new Mesh{name=VenueNames[tier]+" · terén",vertices=v,uv=uv,colors=cols,triangles=tr};mesh.RecalculateNormals();var ground=new GameObject("Soutěžní krajina");ground.transform.SetParent(root,false);ground.AddComponent<MeshFilter>().sharedMesh=mesh;ground.AddComponent<MeshRenderer>().sharedMaterial=grass;ground.AddComponent<MeshCollider>().sharedMesh=mesh;
   // The centres and sizes match the flattened rectangles in VenueHeight, so the footing slabs at
   // y .025 lie on flat ground. The first arena gets low rails and letters, the second tall rails.
   VenueArena(root,new Vector2(-60,-45),new Vector2(38,70),footing,trim,true);VenueArena(root,new Vector2(65,-35),new Vector2(66,92),footing,trim,false);
   // The stands sit at x -91 and 110, just outside the arenas' long sides. The flag makes one grow
   // toward -x and the other toward +x.
   VenueStand(root,new Vector3(-91f,0,-45),true,trim,tier);VenueStand(root,new Vector3(110f,0,-35),false,trim,tier);
   // Four tents stand at x -23, -8, 7 and 22 along z=-110. Each is placed on the terrain with At,
   // and the entrance panel sits just past the tent's +z face, which is 3 units out.
   for(int i=0;i<4;i++){var p=At(-23+i*15,-110);Shape("Stan pořadatele",PrimitiveType.Cube,p+Vector3.up*1.5f,new Vector3(9,3,6),cream,root);Shape("Střecha stanu",PrimitiveType.Cube,p+Vector3.up*3.1f,new Vector3(10,.25f,7),trim,root);Shape("Vstup stanu",PrimitiveType.Cube,p+new Vector3(0,1.2f,3.03f),new Vector3(3,2.4f,.08f),dark,root);}
   // The board's text is placed 0.15 toward -z so it renders in front of the board's face rather
   // than inside it.
   var gr=At(0,-84);foreach(int s in new[]{-1,1})Shape("Vstupní sloup",PrimitiveType.Cube,gr+new Vector3(s*9,3.2f,0),new Vector3(.4f,6.4f,.4f),cream,root);Shape("Vstupní tabule",PrimitiveType.Cube,gr+Vector3.up*6,new Vector3(18,1.5f,.25f),trim,root);Label(VenueNames[tier].ToUpperInvariant(),gr+new Vector3(0,6,-.15f),.65f,Color.white,root);
   // y 2.1 puts the thin disc just above the basin that VenueHeight holds at height 2.
   Shape("Vodní průjezd",PrimitiveType.Cylinder,new Vector3(18f,2.1f,108f),new Vector3(32,.05f,24),Mat("Voda · "+tier,Catalog.Hex(tier==2?"#65a5ac":"#638988"),null,.7f),root);
   // Random.Range with int arguments returns ints, so x is a whole number from -230 to 229 and z
   // from -170 to 224. Candidates are skipped when they fall in the central block (z<30 with x
   // between -110 and 130), when they lie within 11 of the cross-country course, or in the tier-2
   // sea east of x=145. Skips and draws all come from the seeded sequence, so adding a draw shifts
   // every later placement.
   for(int i=0;i<420;i++){float x=Random.Range(-230,230),z=Random.Range(-170,225);if(z<30&&x>-110&&x<130||CourseLayouts.CrossDistance(new Vector2(x,z))<11)continue;if(tier==2&&x>145)continue;VenueTree(root,At(x,z),tier,Random.Range(.8f,1.7f));}
   // This runs before Random.state is restored, so any UnityEngine.Random use inside follows the
   // venue seed.
   Vegetation.BuildVenueGroundCover(this,root,tier);
   // A flat river strip runs along x=-175 for 420 units. A row of 24 shrubs lines x=-147 every 15
   // units from z=-150.
   if(tier==0){Shape("Řeka za loukami",PrimitiveType.Cube,new Vector3(-175,.35f,25),new Vector3(38,.08f,420),Mat("Říční voda",Catalog.Hex("#6a9295"),null,.65f),root);for(int i=0;i<24;i++)Vegetation.Shrub(this,root,At(-147,-150+i*15),1.2f,tier);}
   // The 12×2 windows sit at z -9.08, just past the facade's half-depth of 9, so they show on its
   // -z face. The shrubs form a 6×4 block along z=30.
   if(tier==1){var ch=At(-155,98);Shape("Zámecké průčelí",PrimitiveType.Cube,ch+Vector3.up*9,new Vector3(52,18,18),Mat("Zámecká omítka",Catalog.Hex("#dfc897")),root);Shape("Valbová střecha",PrimitiveType.Cube,ch+Vector3.up*18.5f,new Vector3(56,2,22),dark,root);for(int i=0;i<12;i++)for(int j=0;j<2;j++)Shape("Zámecké okno",PrimitiveType.Cube,ch+new Vector3(-23+i*4.2f,5+j*7,-9.08f),new Vector3(1.7f,3,.15f),dark,root);for(int i=0;i<6;i++)for(int j=0;j<4;j++)Vegetation.Shrub(this,root,At(-128+i*12+j*1.5f,30),1.3f,tier);}
   // The sea spans x 162.5..307.5 at y -0.15. The terrain east of 145 dips toward -2 beneath it.
   // Sixteen footing-coloured dunes line x=141 every 23 units.
   if(tier==2){Shape("Moře",PrimitiveType.Cube,new Vector3(235,-.15f,0),new Vector3(145,.08f,700),Mat("Mořská hladina",Catalog.Hex("#4e9cb0"),null,.75f),root);var l=At(150,-105);Shape("Maják",PrimitiveType.Cylinder,l+Vector3.up*9,new Vector3(5,9,5),cream,root);Shape("Lucerna majáku",PrimitiveType.Cylinder,l+Vector3.up*18,new Vector3(6,1.5f,6),trim,root);for(int i=0;i<16;i++){var d=At(141,-150+i*23);Shape("Písečná duna",PrimitiveType.Sphere,d,new Vector3(21,3,15),footing,root);}}
   // Each hut roof is tilted 12° about z.
   if(tier==3){for(int i=0;i<5;i++){var h=At(-145+i*23,-100);Shape("Horská chata",PrimitiveType.Cube,h+Vector3.up*3,new Vector3(15,6,12),wood,root);Shape("Střecha chaty",PrimitiveType.Cube,h+Vector3.up*6.5f,new Vector3(18,.6f,15),dark,root).transform.localRotation=Quaternion.Euler(0,0,12);}}
   VenueHorizon(root,tier,grass);Random.state=rand;}
  /// <summary>
  /// Rail corners are inset 1 unit from the footing edge. The letter coordinates are absolute, so
  /// they line up only with the arena centred at (-60,-45). They follow the same A,K,E,H,C,M,B,F
  /// order as the farm arena.
  /// </summary>
  void VenueArena(Transform root,Vector2 center,Vector2 size,Material footing,Material trim,bool dressage){Shape("Soutěžní jízdárna",PrimitiveType.Cube,new Vector3(center.x,.025f,center.y),new Vector3(size.x,.05f,size.y),footing,root);float x0=center.x-size.x/2+1,x1=center.x+size.x/2-1,z0=center.y-size.y/2+1,z1=center.y+size.y/2-1;VenueRail(root,new Vector3(x0,0,z0),new Vector3(x1,0,z0),dressage);VenueRail(root,new Vector3(x0,0,z1),new Vector3(x1,0,z1),dressage);VenueRail(root,new Vector3(x0,0,z0),new Vector3(x0,0,z1),dressage);VenueRail(root,new Vector3(x1,0,z0),new Vector3(x1,0,z1),dressage);if(dressage){var letters=new[]{"A","K","E","H","C","M","B","F"};var markers=new[]{new Vector2(-60,-81),new Vector2(-80,-70),new Vector2(-80,-45),new Vector2(-80,-20),new Vector2(-60,-9),new Vector2(-40,-20),new Vector2(-40,-45),new Vector2(-40,-70)};for(int i=0;i<markers.Length;i++){Shape("Drezurní písmeno",PrimitiveType.Cube,At(markers[i].x,markers[i].y,.35f),new Vector3(.65f,.7f,.5f),cream,root);Label(letters[i],At(markers[i].x,markers[i].y,.85f),.55f,trim.color,root);}}
   // The judges' box stands 6 units beyond the far rail at z1, centred on the arena's x.
   Shape("Budka rozhodčích",PrimitiveType.Cube,At(center.x,z1+6,1.3f),new Vector3(5,2.6f,3),cream,root);Shape("Střecha rozhodčích",PrimitiveType.Cube,At(center.x,z1+6,2.7f),new Vector3(5.5f,.25f,3.5f),trim,root);}
  /// <summary>
  /// n = ceil(length/3), so posts are at most 3 apart; a 36-unit side gives 12 rails and 13 posts.
  /// Rails sit at h, 0.38 for dressage and 1.15 otherwise, and follow the y of a and b rather than
  /// the terrain. Collision comes from one BoxCollider per side on SolidLayer. LookRotation(b-a)
  /// aligns its z size with the side's length.
  /// </summary>
  void VenueRail(Transform root,Vector3 a,Vector3 b,bool low){int n=Mathf.CeilToInt(Vector3.Distance(a,b)/3);float h=low?.38f:1.15f;for(int i=0;i<=n;i++){var p=Vector3.Lerp(a,b,i/(float)n);Shape("Soutěžní ohrada",PrimitiveType.Cube,p+Vector3.up*h*.5f,new Vector3(.11f,h,.11f),cream,root);if(i>0)Beam("Bílá bariéra",Vector3.Lerp(a,b,(i-1)/(float)n)+Vector3.up*h,p+Vector3.up*h,.035f,cream,root);}var c=new GameObject("Hranice jízdárny"){layer=SolidLayer};c.transform.SetParent(root,false);c.transform.position=(a+b)*.5f+Vector3.up*h*.5f;c.transform.rotation=Quaternion.LookRotation(b-a);c.AddComponent<BoxCollider>().size=new Vector3(.12f,h,Vector3.Distance(a,b));}
  /// <summary>
  /// Each of the four rows steps 1.2 units outward along d, is 1.3 units taller and 0.65 higher
  /// than the last. The 12 seats per row run 3 apart from z -17 to 16. A spectator sits where
  /// (i+row)%3==0: seats 0, 3, 6 and 9 on row 0, and seats 2, 5, 8 and 11 on row 1.
  /// </summary>
  void VenueStand(Transform root,Vector3 p,bool left,Material trim,int tier){float d=left?-1:1;for(int row=0;row<4;row++){var v=At(p.x+d*row*1.2f,p.z,.4f+row*.65f);Shape("Stupně tribuny",PrimitiveType.Cube,v,new Vector3(1.3f,.8f+row*1.3f,38),stone,root);for(int i=0;i<12;i++){var s=v+new Vector3(0,.5f+row*.65f,-17+i*3);Shape("Sedadlo",PrimitiveType.Cube,s,new Vector3(.8f,.15f,1.6f),trim,root);if((i+row)%3==0){Shape("Divák",PrimitiveType.Capsule,s+Vector3.up*.5f,new Vector3(.42f,.45f,.42f),row%2==0?trim:cream,root);Shape("Hlava diváka",PrimitiveType.Sphere,s+Vector3.up*1.03f,Vector3.one*.26f,wood,root);}}}
   Shape("Zastřešení tribuny",PrimitiveType.Cube,At(p.x+d*2,p.z,6.5f),new Vector3(8,.3f,40),trim,root);foreach(int s in new[]{-1,1})Shape("Sloup tribuny",PrimitiveType.Cube,At(p.x+d*4,p.z+s*19,3.2f),new Vector3(.2f,6.4f,.2f),metal,root);}
  /// <summary>
  /// Tier 2 drops 35% of trees. Random.value is drawn only there, so the other tiers use one fewer
  /// random number per tree.
  /// </summary>
  void VenueTree(Transform root,Vector3 p,int tier,float scale){if(tier==2&&Random.value<.35f)return;Vegetation.Tree(this,root,p,tier,scale);}
  /// <summary>
  /// The horizon has three rings of 129 vertices at radii 250, 350 and 450. Vertex 128 repeats
  /// vertex 0 so the seam closes. The inner ring sits at y -5, below the terrain's edge. The outer
  /// two rings rise to 45–145 for mountains at tier 3, stay flat at 2 for the sea at tier 2, and
  /// reach 12–47 otherwise. Quads join ring r to r+1, and the mesh has no collider.
  /// </summary>
  void VenueHorizon(Transform root,int tier,Material grass){var v=new List<Vector3>();var tr=new List<int>();for(int r=0;r<3;r++)for(int i=0;i<=128;i++){float a=i*Mathf.PI*2/128,dist=250+r*100,x=Mathf.Sin(a)*dist,z=Mathf.Cos(a)*dist,y=r==0?-5:tier==3?45+Mathf.PerlinNoise(i*.11f,32)*100:tier==2?2:12+Mathf.PerlinNoise(i*.08f,11+tier)*35;v.Add(new Vector3(x,y,z));if(r<2&&i<128){int q=r*129+i;tr.AddRange(new[]{q,q+129,q+1,q+1,q+129,q+130});}}var m=new Mesh();m.SetVertices(v);m.SetTriangles(tr,0);m.RecalculateNormals();var h=new GameObject("Obzor závodiště");h.transform.SetParent(root,false);h.AddComponent<MeshFilter>().sharedMesh=m;h.AddComponent<MeshRenderer>().sharedMaterial=tier==3?Mat("Horské štíty",Catalog.Hex("#8c999c")):grass;}
  /// <summary>
  /// The result depends on activeVenue, so the same call places an object on the farm or on the
  /// current venue.
  /// </summary>
  public static Vector3 At(float x,float z,float y=0)=>new(x,Height(x,z)+y,z);
  /// <summary>
  /// Reproduces the exact surface of the farm ground mesh, not the smooth height function. The
  /// point is snapped to the 2-unit grid cell, and the cell is split along the same diagonal Ground
  /// uses. fx+fz&lt;=1 selects triangle (a,b,c); otherwise d is the base. For example, (3.5,-1)
  /// gives gx=2, gz=-2, fx=.75, fz=.5, and the sum 1.25 picks d+(c-d)*.25+(b-d)*.5. Inside the grid
  /// it reads heights cached by Ground. Outside it calls Height, which follows the active venue.
  /// </summary>
  static float[] trainingHeights;public static float TrainingMeshHeight(float x,float z){float gx=Mathf.Floor(x/2)*2,gz=Mathf.Floor(z/2)*2;float fx=(x-gx)*.5f,fz=(z-gz)*.5f;int x0=Mathf.RoundToInt((gx+256)*.5f),z0=Mathf.RoundToInt((gz+256)*.5f);float a,b,c,d;if(trainingHeights!=null&&x0>=0&&x0<256&&z0>=0&&z0<256){int i=z0*257+x0;a=trainingHeights[i];b=trainingHeights[i+1];c=trainingHeights[i+257];d=trainingHeights[i+258];}else{a=Height(gx,gz);b=Height(gx+2,gz);c=Height(gx,gz+2);d=Height(gx+2,gz+2);}return fx+fz<=1?a+(b-a)*fx+(c-a)*fz:d+(c-d)*(1-fx)+(b-d)*(1-fz);}
  /// <summary>
  /// On the farm, the raw height and the point go to CarriageTrails.GradeHeight to give the final
  /// height.
  /// </summary>
  public static float Height(float x,float z){if(activeVenue>=0)return VenueHeight(x,z,activeVenue);return CarriageTrails.GradeHeight(new Vector2(x,z),RawTrainingHeight(x,z));}
  public static float RawTrainingHeight(float x,float z){
   // The base is 2, plus a ±3 wave, plus Perlin noise up to 6, plus four Gaussian hills, plus fine
   // noise up to 0.65.
   float h=2+Mathf.Sin(x*.022f)*Mathf.Cos(z*.028f)*3+Mathf.PerlinNoise(x*.016f+41,z*.016f+17)*6
    +Hill(x,z,-88,105,42,13)+Hill(x,z,154,139,47,18)+Hill(x,z,-137,-104,51,12)+Hill(x,z,162,-107,56,15)+Mathf.PerlinNoise(x*.071f+7,z*.071f+31)*.65f;
   // A circular flat zone around (-3,-6), radius 30, blending out over 24 units. This is the yard
   // and stable area.
   float yard=Mathf.SmoothStep(0,1,Mathf.Clamp01((new Vector2(x+3,z+6).magnitude-30)/24));
   // The dressage arena rectangle, with half-sizes 21×37 around (-60,-45).
   float dressageArena=Mathf.SmoothStep(0,1,Mathf.Clamp01((Mathf.Max(Mathf.Abs(x+60)-21,Mathf.Abs(z+45)-37))/24));
   // The jumping arena rectangle, with half-sizes 35×48 around (65,-35).
   float jumpingArena=Mathf.SmoothStep(0,1,Mathf.Clamp01((Mathf.Max(Mathf.Abs(x-65)-35,Mathf.Abs(z+35)-48))/24));
   // Around the house at (-19,19).
   float house=Mathf.SmoothStep(0,1,Mathf.Clamp01((Mathf.Max(Mathf.Abs(x+19)-10,Mathf.Abs(z-19)-8))/20));
   // Around the barn at (19,-39).
   float barn=Mathf.SmoothStep(0,1,Mathf.Clamp01((Mathf.Max(Mathf.Abs(x-19)-9,Mathf.Abs(z+39)-12))/22));
   // Each factor is 0 inside its zone, so the product holds arenas and buildings at height 0. That
   // is why shapes placed with a fixed y such as 0.025 sit on the ground.
   h*=yard*dressageArena*jumpingArena*house*barn;
   // The indoor hall's zone around (-145,-30), with half-sizes 26×44. The hall itself is 44×76, so
   // the ground around it is also flat.
   float hall=Mathf.SmoothStep(0,1,Mathf.Clamp01((Mathf.Max(Mathf.Abs(x+145)-26,Mathf.Abs(z+30)-44))/22));h*=hall;
   // The same elliptical basin as in VenueHeight: a height of 2 for p below 0.65, blending to
   // terrain by p of 1.2.
   float p=new Vector2((x-18)/16,(z-108)/12).magnitude;
   return Mathf.Lerp(2,h,Mathf.SmoothStep(0,1,Mathf.Clamp01((p-.65f)/.55f)));}
  /// <summary>
  /// A Gaussian bump that is height at the centre and height/e, about 37%, at radius distance. For
  /// example, Hill(x,z,-88,105,42,13) gives about 4.8 at 42 units from (-88,105).
  /// </summary>
  static float Hill(float x,float z,float cx,float cz,float radius,float height)=>Mathf.Exp(-((x-cx)*(x-cx)+(z-cz)*(z-cz))/(radius*radius))*height;
  /// <summary>
  /// Rectangles a little larger than the house, barn and hall footprints. Scatter code uses it to
  /// keep flowers out of buildings.
  /// </summary>
  public static bool BuildingZone(float x,float z)=>(Mathf.Abs(x+19)<13&&Mathf.Abs(z-19)<11)||(Mathf.Abs(x-19)<12&&Mathf.Abs(z+39)<15)||(Mathf.Abs(x+145)<29&&Mathf.Abs(z+30)<47);
  /// <summary>
  /// Textures load from Resources under "Art/". A reddish wood tint (r above 1.35*b) is pulled
  /// toward white, so (.48,.36,.23) becomes about (.82,.78,.73). Only textured materials and a few
  /// named plain ones get NaturalMaterials.Detail. The name and texture choose the kind (stone,
  /// wood, bark, sand, texture or plaster) and the strength: 0.65 for roof tiles, 0.55 for masonry,
  /// 1.1 for wood, otherwise 0.75. Names mentioning water switch to the NaturalWater shader with a
  /// fixed dark colour.
  /// </summary>
  public Material Mat(string name,Color color,string tex=null,float gloss=.12f){var m=new Material(Shader.Find("Standard"));m.name=name;m.color=color;m.enableInstancing=true;m.SetFloat("_Glossiness",gloss);if(tex!=null)m.mainTexture=Resources.Load<Texture2D>("Art/"+tex);if(tex=="Wood"&&color.r>color.b*1.35f)m.color=Color.Lerp(Color.white,color,.35f);if(tex!=null||name=="Slonová kost"||name.Contains("omítka")||name=="Kámen"||name=="Střecha")NaturalMaterials.Detail(m,name=="Kámen"?"stone":tex=="Wood"||name=="Střecha"?"wood":tex=="PineBark"||tex=="TreeBark"?"bark":tex=="ArenaFooting"||(tex=="Grass"&&name.Contains("písek"))?"sand":tex!=null?"texture":"plaster",tex=="RoofTiles"?.65f:tex=="Masonry"?.55f:tex=="Wood"?1.1f:.75f);if(name.Contains("Voda")||name.Contains("voda")||name.Contains("hladina")||name.Contains("hladiny")){m.shader=Resources.Load<Shader>("NaturalWater");m.color=new Color(.1f,.22f,.21f);}if(name=="Kování")m.SetFloat("_Metallic",.8f);materials.Add(m);return m;}
  /// <summary>
  /// Position and scale are local to the parent, and a null parent puts the shape at the scene
  /// root. CreatePrimitive adds a collider, which is destroyed unless solid is set; Destroy leaves
  /// it in place until the end of the frame. Solid shapes go on SolidLayer. Spheres named "Kámen"
  /// or "Skalní výchoz" get their mesh swapped for NaturalMaterials.Rock().
  /// </summary>
  public static GameObject Shape(string name,PrimitiveType type,Vector3 p,Vector3 size,Material m,Transform parent=null,bool solid=false){var g=GameObject.CreatePrimitive(type);g.name=name;g.transform.SetParent(parent,false);g.transform.localPosition=p;g.transform.localScale=size;g.GetComponent<Renderer>().sharedMaterial=m;if(type==PrimitiveType.Sphere&&(name=="Kámen"||name=="Skalní výchoz"))g.GetComponent<MeshFilter>().sharedMesh=NaturalMaterials.Rock();var c=g.GetComponent<Collider>();if(c&&!solid)Destroy(c);if(solid)g.layer=SolidLayer;return g;}
  /// <summary>
  /// The cylinder primitive is 2 units tall along y, so its y scale is half the a–b distance; a
  /// 3-unit beam gets a y scale of 1.5. FromToRotation then turns its axis onto b-a in the parent's
  /// space.
  /// </summary>
  public static GameObject Beam(string name,Vector3 a,Vector3 b,float radius,Material m,Transform parent=null){var g=Shape(name,PrimitiveType.Cylinder,(a+b)*.5f,new Vector3(radius*2,Vector3.Distance(a,b)*.5f,radius*2),m,parent);g.transform.localRotation=Quaternion.FromToRotation(Vector3.up,b-a);return g;}
  /// <summary>
  /// activeVenue is reset so every At in the build samples farm terrain. The fixed seed makes all
  /// random farm placement repeat exactly.
  /// </summary>
  public void Build(){activeVenue=-1;Random.InitState(71426);
   // These materials are created before any section because every builder below uses them.
   wood=Mat("Dubové dřevo",new(.48f,.36f,.23f),"Wood");cream=Mat("Slonová kost",Catalog.Hex("#e4dfca"));dark=Mat("Střecha",Catalog.Hex("#334442"));sand=Mat("Jízdárenský písek",Catalog.Hex("#c6b38c"),"ArenaFooting");leaf=Mat("Zeleň",Catalog.Hex("#39472b"));stone=Mat("Kámen",Catalog.Hex("#818073"));metal=Mat("Kování",Catalog.Hex("#222b2b"),null,.45f);
   // Ground must run first. It fills trainingHeights, which CountryPath (called from Farmstead)
   // reads through TrainingMeshHeight. Lighting creates its sun and probe without a parent, so
   // they are not regrouped below and stay active in venues. Changing the order changes the random
   // draws, and with them every later scattered position.
   Ground();Lighting();Arenas();Stable();Farmstead();IndoorArena();CarriageRoad();Vegetation.Build(this);Scenery();CountryDetails();
   // The children are listed before any reparenting, because moving them while enumerating
   // transform would change the enumeration. trainingRoot is parented only after the list is made,
   // so it is not moved into itself. SetParent with worldPositionStays true keeps everything in
   // place. courseRoot is created last, outside trainingRoot, so courses stay visible when a venue
   // hides the farm.
   trainingRoot=new GameObject("Tréninkový statek").transform;var trainingChildren=new List<Transform>();foreach(Transform c in transform)trainingChildren.Add(c);trainingRoot.SetParent(transform,false);foreach(var c in trainingChildren)c.SetParent(trainingRoot,true);courseRoot=new GameObject("Aktuální trať").transform;courseRoot.SetParent(transform);}

  /// <summary>
  /// Signposts stand only at stops 0, 2, 4, 6, 9 and 12, 5 units west of each stop. The label is
  /// 0.07 in front of the board so it renders on its face.
  /// </summary>
  void CarriageRoad(){var sign=Mat("Směrovky vyjížďky",Catalog.Hex("#386458"));foreach(int s in new[]{0,2,4,6,9,12}){var stop=CarriageTrails.Stops[s];var p=At(stop.x-5,stop.y);Shape("Sloupek polní cesty",PrimitiveType.Cube,p+Vector3.up*.9f,new Vector3(.1f,1.8f,.1f),wood,transform);Shape("Směrovka kočár",PrimitiveType.Cube,p+Vector3.up*1.6f,new Vector3(2,.5f,.12f),sign,transform);Label(CarriageTrails.Names[s],p+new Vector3(0,1.6f,-.07f),.23f,Color.white,transform);}}

  /// <summary>
  /// These are the farm's fog, ambient and skybox values, and UseVenue reapplies most of them for
  /// tier -1. The skybox texture is loaded from Resources.
  /// </summary>
  static void Lighting(){RenderSettings.ambientMode=UnityEngine.Rendering.AmbientMode.Trilight;RenderSettings.ambientSkyColor=new(.65f,.72f,.81f);RenderSettings.ambientEquatorColor=new(.49f,.54f,.49f);RenderSettings.ambientGroundColor=new(.32f,.35f,.28f);RenderSettings.ambientIntensity=1.15f;RenderSettings.fog=true;RenderSettings.fogMode=FogMode.ExponentialSquared;RenderSettings.fogDensity=.0037f;RenderSettings.fogColor=new(.65f,.73f,.73f);var sky=new Material(Shader.Find("Skybox/Panoramic"));sky.SetTexture("_MainTex",Resources.Load<Texture2D>("Art/CountrySky"));sky.SetFloat("_Exposure",.85f);sky.SetFloat("_Rotation",65);RenderSettings.skybox=sky;
   // Registering the light as RenderSettings.sun is what lets UseVenue find it and rotate and
   // recolour it later.
   var sun=new GameObject("Odpolední slunce").AddComponent<Light>();sun.type=LightType.Directional;sun.color=new(1f,.96f,.88f);sun.intensity=1.2f;sun.transform.rotation=Quaternion.Euler(39,-38,0);sun.shadows=LightShadows.Soft;sun.shadowStrength=.88f;sun.shadowBias=.018f;sun.shadowNormalBias=.14f;RenderSettings.sun=sun;
   QualitySettings.shadowDistance=125;QualitySettings.shadowResolution=ShadowResolution.High;QualitySettings.shadowCascades=4;QualitySettings.antiAliasing=4;QualitySettings.anisotropicFiltering=AnisotropicFiltering.ForceEnable;
   // cullingMask 0 makes the probe capture only the skybox, once on awake. Its size of 1500 covers
   // both the farm and the venue horizons.
   var probe=new GameObject("Odraz oblohy").AddComponent<ReflectionProbe>();probe.mode=UnityEngine.Rendering.ReflectionProbeMode.Realtime;probe.refreshMode=UnityEngine.Rendering.ReflectionProbeRefreshMode.OnAwake;probe.timeSlicingMode=UnityEngine.Rendering.ReflectionProbeTimeSlicingMode.AllFacesAtOnce;probe.resolution=128;probe.cullingMask=0;probe.size=Vector3.one*1500;probe.clearFlags=UnityEngine.Rendering.ReflectionProbeClearFlags.Skybox;probe.intensity=.85f;DynamicGI.UpdateEnvironment();}

  /// <summary>
  /// 257×257 vertices, 2 units apart, span -256..256. That is 66,049 vertices, more than 16-bit
  /// indices can address, hence the UInt32 format below.
  /// </summary>
  void Ground(){const int size=257;float step=2;var v=new Vector3[size*size];trainingHeights=new float[v.Length];var uv=new Vector2[v.Length];var c=new Color[v.Length];
   // Slope comes from central differences 1 unit either side; the vector built is the surface
   // normal, and its angle from up is the slope. Colour blends toward pale from 20° to 44°, capped
   // at 70%, so 32° gives 0.5*0.7 = 0.35. Alpha is a path mask: d is the distance to the carriage
   // trails or the nearest CrossPath segment, found by clamped projection. Alpha is 1 within 1.7
   // units and 0 beyond 3.3; d=2.5 gives 0.5.
   for(int z=0;z<size;z++)for(int x=0;x<size;x++){int i=z*size+x;float wx=x*step-256,wz=z*step-256;v[i]=At(wx,wz,0);trainingHeights[i]=v[i].y;uv[i]=new Vector2(wx,wz)*.18f;float n=Mathf.PerlinNoise(wx*.035f+17,wz*.035f+9);c[i]=Color.Lerp(new(.72f,.83f,.62f),new(.98f,.94f,.78f),n);float slope=Vector3.Angle(Vector3.up,new Vector3(Height(wx-1,wz)-Height(wx+1,wz),2,Height(wx,wz-1)-Height(wx,wz+1)));c[i]=Color.Lerp(c[i],new(.84f,.83f,.73f),Mathf.Clamp01((slope-20)/24)*.7f);float d=CarriageTrails.Distance(new Vector2(wx,wz));for(int s=0;s<CrossPath.Length-1;s++){Vector2 a=CrossPath[s],bb=CrossPath[s+1]-a;float t=Mathf.Clamp01(Vector2.Dot(new Vector2(wx,wz)-a,bb)/bb.sqrMagnitude);d=Mathf.Min(d,Vector2.Distance(new Vector2(wx,wz),a+bb*t));}c[i].a=1-Mathf.SmoothStep(0,1,Mathf.Clamp01((d-1.7f)/1.6f));}
   // Both triangles share the edge from (x+1,z) to (x,z+1). TrainingMeshHeight assumes exactly
   // this diagonal, so the two must change together.
   var tr=new int[256*256*6];int ti=0;for(int z=0;z<256;z++)for(int x=0;x<256;x++){int a=z*size+x;tr[ti++]=a;tr[ti++]=a+size;tr[ti++]=a+1;tr[ti++]=a+1;tr[ti++]=a+size;tr[ti++]=a+size+1;}
   var mesh=new Mesh{name="Zvlněná krajina",indexFormat=UnityEngine.Rendering.IndexFormat.UInt32,vertices=v,uv=uv,colors=c,triangles=tr};mesh.RecalculateNormals();var ground=new GameObject("Louky");ground.transform.SetParent(transform);ground.AddComponent<MeshFilter>().sharedMesh=mesh;ground.AddComponent<MeshRenderer>().sharedMaterial=MeadowMaterial(Color.white);ground.AddComponent<MeshCollider>().sharedMesh=mesh;
   // Six rings of 129 vertices run at radius 225 to 550 in 65-unit steps. The inner ring sits at y
   // -2. Ridge height fades in through SmoothStep(r/3) and reaches full strength from ring 3:
   // noise*50, plus an 8-unit five-lobed wave, plus 15. The mesh has no collider.
   var ridge=new List<Vector3>();var ridgeTriangles=new List<int>();int segments=128;for(int r=0;r<6;r++)for(int s=0;s<=segments;s++){float a=s*Mathf.PI*2/segments,distance=225+r*65,x=Mathf.Sin(a)*distance,z=Mathf.Cos(a)*distance;float y=r==0?-2:(Mathf.PerlinNoise(x*.009f+11,z*.009f+18)*50+Mathf.Sin(a*5)*8+15)*Mathf.SmoothStep(0,1,r/3f);ridge.Add(new Vector3(x,y,z));if(r<5&&s<segments){int q=r*(segments+1)+s;ridgeTriangles.AddRange(new[]{q,q+segments+1,q+1,q+1,q+segments+1,q+segments+2});}}
   var ridgeMesh=new Mesh();ridgeMesh.SetVertices(ridge);ridgeMesh.SetTriangles(ridgeTriangles,0);ridgeMesh.RecalculateNormals();var hills=new GameObject("Vzdálené zalesněné hřebeny");hills.transform.SetParent(transform);hills.AddComponent<MeshFilter>().sharedMesh=ridgeMesh;hills.AddComponent<MeshRenderer>().sharedMaterial=Mat("Lesnatý obzor",new(.46f,.57f,.40f),"Meadow");}

  /// <summary>
  /// A custom shader is loaded from Resources, and ground, normal, gravel and rock textures are
  /// bound by property name. The shader must declare those properties for them to take effect.
  /// </summary>
  Material MeadowMaterial(Color tint){var m=new Material(Resources.Load<Shader>("Meadow")){color=tint};m.mainTexture=Resources.Load<Texture2D>("Art/MeadowDense");m.SetTexture("_GroundNormal",Resources.Load<Texture2D>("Art/MeadowDenseNormal"));m.SetTexture("_RoadTex",Resources.Load<Texture2D>("Art/Gravel"));m.SetTexture("_RockTex",Resources.Load<Texture2D>("Art/RockAlbedo"));m.SetTexture("_RockNormal",Resources.Load<Texture2D>("Art/RockNormal"));materials.Add(m);return m;}
  /// <summary>
  /// One BoxCollider on SolidLayer covers the whole run. It is centred 0.68 above the ground at the
  /// midpoint, is 1.36 tall, and reaches 0.15 beyond the ends to cover the end posts. count is the
  /// number of spans, so there are count+1 posts, each dropped onto the terrain with two rails at
  /// 0.55 and 1.08 between neighbours. For example, 36 units with 12 spans puts posts 3 apart.
  /// </summary>
  void Fence(Vector3 a,Vector3 b,int count,bool white=false){var m=white?cream:wood;var co=new GameObject("Fence collision"){layer=SolidLayer};co.transform.SetParent(transform);Vector3 mid=(a+b)*.5f;mid.y=Height(mid.x,mid.z)+.68f;co.transform.position=mid;co.transform.rotation=Quaternion.LookRotation(b-a);co.AddComponent<BoxCollider>().size=new Vector3(.16f,1.36f,Vector3.Distance(a,b)+.15f);for(int i=0;i<=count;i++){var p=Vector3.Lerp(a,b,i/(float)count);p.y=Height(p.x,p.z);Shape("Ohradník",PrimitiveType.Cube,p+Vector3.up*.65f,new Vector3(.13f,1.3f,.13f),m,transform);if(i>0){var q=Vector3.Lerp(a,b,(i-1)/(float)count);q.y=Height(q.x,q.z);Beam("Břevno",q+Vector3.up*.55f,p+Vector3.up*.55f,.045f,m,transform);Beam("Břevno",q+Vector3.up*1.08f,p+Vector3.up*1.08f,.045f,m,transform);}}}

  void Arenas(){
   // One larger dressage arena and a separate large show-jumping arena.
   Shape("Prostorná drezurní jízdárna 36 × 68",PrimitiveType.Cube,new Vector3(-60,.025f,-45),new Vector3(38,.05f,70),sand,transform);
   // The fence runs x -78..-42 and z -79..-11, 1 unit inside the footing edges. 12 spans across 36
   // units and 23 along 68 keep posts about 3 apart.
   Fence(new Vector3(-78,0,-79),new Vector3(-42,0,-79),12,true);Fence(new Vector3(-78,0,-11),new Vector3(-42,0,-11),12,true);Fence(new Vector3(-78,0,-79),new Vector3(-78,0,-11),23,true);Fence(new Vector3(-42,0,-79),new Vector3(-42,0,-11),23,true);
   // The letter positions lie about 2 units outside the fence line, all round the arena.
   var letters=new[]{"A","K","E","H","C","M","B","F"};var markers=new[]{new Vector2(-60,-81),new Vector2(-80,-70),new Vector2(-80,-45),new Vector2(-80,-20),new Vector2(-60,-9),new Vector2(-40,-20),new Vector2(-40,-45),new Vector2(-40,-70)};
   // The label's y of 0.88 sits just above the marker block's top at 0.8.
   for(int i=0;i<markers.Length;i++){Shape("Písmeno",PrimitiveType.Cube,At(markers[i].x,markers[i].y,.4f),new Vector3(.7f,.8f,.6f),cream,transform);Label(letters[i],At(markers[i].x,markers[i].y,.88f),.65f,Catalog.Hex("#293d35"),transform);}
   Shape("Prostorná parkurová jízdárna",PrimitiveType.Cube,new Vector3(65,.025f,-35),new Vector3(66,.05f,92),sand,transform);
   // The jumping fence follows the same inset: 64 units in 22 spans and 90 in 30.
   Fence(new Vector3(33,0,-80),new Vector3(97,0,-80),22,true);Fence(new Vector3(33,0,10),new Vector3(97,0,10),22,true);Fence(new Vector3(33,0,-80),new Vector3(33,0,10),30,true);Fence(new Vector3(97,0,-80),new Vector3(97,0,10),30,true);
  }
  /// <summary>
  /// The stable block is solid so riders can't pass through it. The roof is tilted 8° about x.
  /// </summary>
  void Stable(){Shape("Dvůr",PrimitiveType.Cube,new Vector3(0,.025f,-9),new Vector3(34,.08f,27),Mat("Dlažba",new(.48f,.47f,.4f),"Grass"),transform);var plaster=Mat("Vápenná omítka",Catalog.Hex("#c5bca5"));Shape("Stáj",PrimitiveType.Cube,new Vector3(0,2,-23),new Vector3(25,4,8),plaster,transform,true);Shape("Střecha",PrimitiveType.Cube,new Vector3(0,4.4f,-23),new Vector3(27,.24f,10),dark,transform).transform.rotation=Quaternion.Euler(8,0,0);
   // Five box doors run 4.5 apart from x -9 to 9, on the stable's front face at z about -19. The
   // door, grille and brace layers step outward in z so each shows in front of the one behind.
   for(int i=0;i<5;i++){float x=-9+i*4.5f;Shape("Box",PrimitiveType.Cube,new Vector3(x,1.22f,-18.93f),new Vector3(3.4f,2.44f,.14f),wood,transform);Shape("Okénko",PrimitiveType.Cube,new Vector3(x,2.8f,-18.82f),new Vector3(2,.65f,.12f),metal,transform);for(int j=0;j<6;j++)Shape("Mříž",PrimitiveType.Cube,new Vector3(x-.9f+j*.36f,2.8f,-18.7f),new Vector3(.035f,.66f,.04f),cream,transform);Beam("Křížová výztuha",new Vector3(x-1.5f,.3f,-18.81f),new Vector3(x+1.5f,2.1f,-18.81f),.045f,cream,transform);}
   // The label is turned 180° so it reads from the yard side, where the sign faces.
   Shape("Cedule",PrimitiveType.Cube,new Vector3(0,3.6f,-18.6f),new Vector3(6,.65f,.12f),dark,transform);Label("STATEK PODKOVA",new Vector3(0,3.6f,-18.48f),.31f,Color.white,transform,180);
   // The loop runs only for i=-15 and i=15: two planters. Each lavender sphere gets its own
   // material with a random colour, and all of these draws come from the Build seed.
   for(int i=-15;i<=15;i+=30){Shape("Květináč",PrimitiveType.Cylinder,new Vector3(i,.3f,-17),new Vector3(.75f,.6f,.75f),Mat("Terakota",Catalog.Hex("#86634e")),transform);for(int j=0;j<9;j++)Shape("Levandule",PrimitiveType.Sphere,new Vector3(i+Random.Range(-.3f,.3f),.8f+Random.value*.25f,-17+Random.Range(-.25f,.25f)),new Vector3(.17f,.42f,.17f),Mat("Levandule"+j,Color.Lerp(Catalog.Hex("#5a617f"),Catalog.Hex("#877c96"),Random.value)),transform);}
   // The hay bale cylinder is turned 90° about z so it lies on its side.
   Shape("Balík sena",PrimitiveType.Cylinder,new Vector3(-13,.7f,-11),new Vector3(1.5f,1,1.5f),Mat("Seno",Catalog.Hex("#aa9559")),transform).transform.rotation=Quaternion.Euler(0,0,90);Fence(new Vector3(-22,0,-12),new Vector3(-22,0,6),6);Fence(new Vector3(15,0,-12),new Vector3(15,0,5),6);
  }

  /// <summary>
  /// characterSize is scaled by 0.35 against a fixed fontSize of 56, and the anchor is centred.
  /// Callers pass yaw 180 or ±90 to turn the text toward the reader.
  /// </summary>
  public static TextMesh Label(string text,Vector3 pos,float size,Color color,Transform parent,float yaw=0)
  {var o=new GameObject(text);o.transform.SetParent(parent,false);o.transform.localPosition=pos;o.transform.localRotation=Quaternion.Euler(0,yaw,0);var t=o.AddComponent<TextMesh>();t.text=text;t.characterSize=size*.35f;t.fontSize=56;t.anchor=TextAnchor.MiddleCenter;t.color=color;return t;}
  /// <summary>
  /// Each part's localToWorldMatrix is baked in, so the result is in world space and belongs on an
  /// object at the origin with no rotation or scale. The parts are destroyed as they are read.
  /// </summary>
  Mesh Merge(List<GameObject>parts){var instances=new List<CombineInstance>();foreach(var p in parts){instances.Add(new CombineInstance{mesh=p.GetComponent<MeshFilter>().sharedMesh,transform=p.transform.localToWorldMatrix});Destroy(p);}var m=new Mesh();m.CombineMeshes(instances.ToArray());return m;}

  /// <summary>
  /// The nearer of the cross-country course and the carriage trails. Scatter code uses it to keep
  /// rocks and flowers off any route.
  /// </summary>
  public float DistanceToCross(Vector2 p)=>Mathf.Min(CourseLayouts.CrossDistance(p),CarriageTrails.Distance(p));

  void Scenery(){
   // y 2.14 puts the disc on the basin that RawTrainingHeight holds at 2. The name makes Mat
   // switch it to the water shader.
   var water=Mat("Voda",new(.10f,.22f,.21f),null,.91f);Shape("Vodní průjezd",PrimitiveType.Cylinder,new Vector3(18f,2.14f,108f),new Vector3(32,.05f,24),water,transform);
   for(int i=0;i<75;i++){
    // These are integer Random.Range draws, so rocks fall on whole-number coordinates.
    float x=Random.Range(-180,180),z=Random.Range(55,190);
    // A rejected candidate skips its size and rotation draws, so the random sequence after it
    // depends on which candidates pass.
    if(DistanceToCross(new Vector2(x,z))<7)continue;
    // Spheres named "Kámen" get the rock mesh in Shape, and a random rotation breaks up their
    // shape.
    Shape("Kámen",PrimitiveType.Sphere,At(x,z,.15f),new Vector3(Random.Range(.6f,2.3f),Random.Range(.4f,1.4f),Random.Range(.7f,2)),stone,transform).transform.rotation=Random.rotation;
   }
  }
  /// <summary>
  /// Discipline 0 starts near A in the dressage arena, 1 at the head of the cross-country loop, and
  /// 2 in the jumping arena. Indoor starts are mapped into the hall.
  /// </summary>
  public Vector3 StartPoint(int discipline,bool indoor=false){Vector3 start=discipline==0?At(-60,-76,.08f):discipline==1?At(0,49):At(48,-64,.08f);return indoor?InHall(start,discipline):start;}
  /// <summary>
  /// An estimated total in seconds, rebuilt by MakeCourse from leg distances, gait speeds and fixed
  /// allowances per gate.
  /// </summary>
  public float CourseTime{get;private set;}
  public void MakeCourse(int discipline,int tier,bool indoor=false,bool competition=false){
   // Tier is clamped to 0..3 here, so the farm's -1 never reaches CourseLayouts. previous starts
   // at the start point, so the first gate faces away from the start.
   foreach(Transform c in courseRoot){c.gameObject.SetActive(false);Destroy(c.gameObject);}gates.Clear();tier=Mathf.Clamp(tier,0,3);var route=CourseLayouts.Route(discipline,tier,competition);CourseTime=0;Vector3 previous=StartPoint(discipline,indoor);
   for(int i=0;i<route.Length;i++){
    Vector2 point=route[i];
    // Only cross-country points within 3 units of the water centre count as the water crossing.
    bool waterJump=discipline==1&&Vector2.Distance(point,new Vector2(18,108))<3;
    // Heading is horizontal, from the previous gate. If two gates coincide, Normalize leaves a
    // zero vector and the fallback points it forward.
    Vector3 p=At(point.x,point.y,.07f);if(indoor)p=InHall(p,discipline);var dir=(p-previous);dir.y=0;dir.Normalize();if(dir.sqrMagnitude<.1f)dir=Vector3.forward;
    // Width is 6 for dressage, 5.2 indoors, 7.5 for jumping and 6 for cross-country, less 0.35 per
    // tier; jumping at tier 3 gives 6.45. Heights cycle 0, 0.04 and 0.08 below the course height.
    // Every non-dressage gate but the last is a jump, and only dressage's last gate is the halt.
    var gate=new CourseGate{position=p,forward=dir,width=discipline==0?6:(indoor?5.2f:(discipline==2?7.5f:6))-tier*.35f,height=CourseLayouts.Height(discipline,tier,competition)-i%3*.04f,jump=discipline!=0&&i!=route.Length-1,halt=discipline==0&&i==route.Length-1,dressage=discipline==0,radius=CourseLayouts.Radius(tier),haltSeconds=CourseLayouts.HaltSeconds(tier)};
    gate.gait=discipline==0?CourseLayouts.Gait(tier,i):"Cval";
    // Dressage labels carry the number, gait and a tier theme, and the halt has its own text.
    // Otherwise the last gate is the finish, the water crossing is named, and cross-country jumps
    // cycle through four names while jumping gates are numbered.
    gate.label=discipline==0?(gate.halt?"X · zastavení a pozdrav":(i+1)+" · "+gate.gait+" · "+new[]{"přechody","diagonála","vlnovka","kruh a přechody"}[tier]):i==route.Length-1?"Cíl":waterJump?"Vodní průjezd":discipline==1?new[]{"Kmen","Přírodní lavice","Proutěná překážka","Dvojice kmenů"}[i%4]:"Překážka "+(i+1);
    // Each leg is its distance divided by a speed, plus an allowance: the halt seconds or 1.5 in
    // dressage, 2.2 per jump. For example, a 20-unit jumping leg at tier 2 is 20/6.2 + 2.2, about
    // 5.4 s. Unknown gaits fall back to walking speed.
    float speed=discipline==0?(gate.gait=="Krok"?1.8f:gate.gait=="Klus"?4f:gate.gait=="Cval"?7f:1.8f):(discipline==1?6.4f+tier*.5f:5.5f+tier*.35f);CourseTime+=Vector3.Distance(p,previous)/speed+(discipline==0?(gate.halt?gate.haltSeconds:1.5f):2.2f);
    gate.root=new GameObject(gate.label);gate.root.transform.SetParent(courseRoot);gate.root.transform.position=p;gate.root.transform.rotation=Quaternion.LookRotation(dir);
    // This runs after the gate is built, so the water crossing never gets a jump.
    if(waterJump)gate.jump=false;
    if(gate.jump)BuildJump(gate,discipline==1,i);
    // The ring is drawn in the gate's local space, with 48 points just above the ground. Dressage
    // rings use the tier's radius and all others 2.2. All rings share the guide line's material.
    var ring=new GameObject("Vodicí kruh").AddComponent<LineRenderer>();ring.transform.SetParent(gate.root.transform,false);ring.useWorldSpace=false;ring.loop=true;ring.positionCount=48;ring.widthMultiplier=.065f;ring.sharedMaterial=LineMaterial;for(int s=0;s<48;s++){float a=s*Mathf.PI*2/48,r=discipline==0?gate.radius:2.2f;ring.SetPosition(s,new Vector3(Mathf.Sin(a)*r,.08f,Mathf.Cos(a)*r));}gate.ring=ring;
    // The number floats 1.1 above a jump's top rail, or at 1.3 otherwise, and turns toward the
    // camera.
    Label((i+1).ToString(),new Vector3(0,gate.jump?gate.height+1.1f:1.3f,0),.52f,new Color(1,.84f,.45f),gate.root.transform,180).gameObject.AddComponent<FaceCamera>();
    gates.Add(gate);previous=p;
   }CourseTime+=discipline==0?20:12;Highlight(0);}
  void BuildJump(CourseGate g,bool natural,int index){
   // The standards sit at ±width/2. Natural ones are thinner wood, and only painted ones get feet.
   // The left flag is cream and the right red.
   var root=g.root.transform;foreach(int sign in new[]{-1,1}){float x=sign*g.width*.5f;Shape("Stojan",PrimitiveType.Cube,new Vector3(x,.7f,0),new Vector3(natural?.14f:.27f,1.4f,.2f),natural?wood:cream,root);Shape("Vlajka",PrimitiveType.Cube,new Vector3(x,1.5f,0),new Vector3(.32f,.25f,.035f),sign<0?cream:CourseMat("Červená vlajka",Catalog.Hex("#923e35")),root);if(!natural)Shape("Patka",PrimitiveType.Cube,new Vector3(x,.08f,0),new Vector3(.8f,.16f,1),cream,root);}
   // Natural jumps get a log whose top sits near the gate height. Painted jumps get up to three
   // rails, 0.23 apart, each split into eight alternating segments. Rails below 0.15 are skipped.
   if(natural){
    Beam("Kmen",new Vector3(-g.width*.5f,g.height-.13f,0),new Vector3(g.width*.5f,g.height-.13f,0),.22f,wood,root);
    // Fillers are added only at indices 2, 4 and 5; index 2 gets foliage and the others wood.
    if(index is 2 or 4 or 5)Shape("Výplň",PrimitiveType.Cube,new Vector3(0,g.height*.42f,0),new Vector3(g.width,g.height*.82f,.6f),index==2?leaf:wood,root);
   }else{for(int row=0;row<3;row++){float h=g.height-row*.23f;if(h<.15f)continue;for(int i=0;i<8;i++){float x=-g.width*.5f+i*g.width/8;Beam("Barevná bariéra",new Vector3(x,h,0),new Vector3(x+g.width/8,h,0),.055f,(i+row)%2==0?cream:RailMaterial(index),root);}}}
  }
  /// <summary>
  /// Index parity picks one of two colours. Each index's material is made once and reused by every
  /// rail segment of every course.
  /// </summary>
  Material RailMaterial(int i)=>CourseMat("Bariéra"+i,i%2==0?Catalog.Hex("#31566a"):Catalog.Hex("#735143"));
  /// <summary>
  /// The current gate is gold, earlier ones a faded green and later ones a faded pale tone.
  /// Dressage shows only the current gate's ring and labels. An index equal to gates.Count marks
  /// all gates as done and hides every dressage ring.
  /// </summary>
  public void Highlight(int index){for(int i=0;i<gates.Count;i++){var c=i==index?new Color(1,.79f,.36f):i<index?new Color(.38f,.67f,.49f,.25f):new Color(.95f,.93f,.81f,.2f);gates[i].ring.startColor=gates[i].ring.endColor=c;}foreach(var g in gates)if(g.dressage){g.ring.enabled=gates.IndexOf(g)==index;foreach(var t in g.root.GetComponentsInChildren<TextMesh>())t.gameObject.SetActive(gates.IndexOf(g)==index);}UpdateDressageRoute(index);}

  void Farmstead(){
   var plaster=Mat("Omítka statku",Catalog.Hex("#e6d4ae"),"Plaster");var roofing=Mat("Pálené tašky",Color.white,"RoofTiles");var masonry=Mat("Kamenná podezdívka",Color.white,"Masonry");var glass=Mat("Okenní sklo",Catalog.Hex("#263e42"),null,.75f);var shutter=Mat("Zelené okenice",Catalog.Hex("#405549"),"Wood");
   // The house stands in a zone RawTrainingHeight holds at 0, so the local y values below are
   // heights above ground.
   var house=new GameObject("Obytný dům statku").transform;house.SetParent(transform,false);house.position=At(-19,19);
   // The eaves height of 5.6 puts the roof at the top of the 5.3-tall wall centred at 3.
   Shape("Kamenné základy",PrimitiveType.Cube,new Vector3(0,.4f,0),new Vector3(18,.8f,12),masonry,house,true);Shape("Dům",PrimitiveType.Cube,new Vector3(0,3,0),new Vector3(17,5.3f,11),plaster,house,true);PitchedRoof(house,18.6f,12.8f,5.6f,3.1f,roofing,plaster);
   // Windows run on both long faces, z ±5.56, just past the wall's half-depth of 5.5: four per row
   // and two rows. Glass and glazing bars are pushed outward by side*0.08 and side*0.14 so each
   // layer shows in front of the frame.
   foreach(float side in new[]{-1f,1f})for(int row=0;row<2;row++)foreach(float x in new[]{-5.7f,-2.2f,2.2f,5.7f}){float y=1.8f+row*2.5f,z=side*5.56f;Shape("Rám okna",PrimitiveType.Cube,new Vector3(x,y,z),new Vector3(1.6f,1.8f,.12f),cream,house);Shape("Sklo okna",PrimitiveType.Cube,new Vector3(x,y,z+side*.08f),new Vector3(1.32f,1.52f,.08f),glass,house);Shape("Příčka okna",PrimitiveType.Cube,new Vector3(x,y,z+side*.14f),new Vector3(.07f,1.54f,.08f),cream,house);Shape("Příčka okna",PrimitiveType.Cube,new Vector3(x,y,z+side*.14f),new Vector3(1.34f,.07f,.08f),cream,house);foreach(float hx in new[]{-1f,1f})Shape("Okenice",PrimitiveType.Cube,new Vector3(x+hx*1.03f,y,z),new Vector3(.43f,1.82f,.13f),shutter,house);
    // Only the ground-floor windows get flower boxes.
    if(row==0)Shape("Truhlík pod oknem",PrimitiveType.Cube,new Vector3(x,y-.96f,z+side*.22f),new Vector3(1.7f,.23f,.44f),wood,house);}
   Shape("Vchod",PrimitiveType.Cube,new Vector3(0,1.6f,-5.6f),new Vector3(1.8f,2.5f,.13f),wood,house);
   // Three steps rise and step back toward the -z door.
   for(int step=0;step<3;step++)Shape("Kamenné schody",PrimitiveType.Cube,new Vector3(0,.12f+step*.16f,-6.7f+step*.35f),new Vector3(2.4f,.24f,.6f),masonry,house,true);
   Shape("Komín",PrimitiveType.Cube,new Vector3(4.8f,8,1),new Vector3(1,3,1),masonry,house);Shape("Hlavice komínu",PrimitiveType.Cube,new Vector3(4.8f,9.5f,1),new Vector3(1.3f,.25f,1.3f),dark,house);

   var barn=new GameObject("Stodola a seník").transform;barn.SetParent(transform,false);barn.position=At(19,-39);var timber=Mat("Prkna stodoly",Catalog.Hex("#70513c"),"Wood");
   // The plinth and walls are solid, like the house.
   Shape("Podezdívka stodoly",PrimitiveType.Cube,new Vector3(0,.45f,0),new Vector3(14,.9f,20),masonry,barn,true);Shape("Stodola",PrimitiveType.Cube,new Vector3(0,2.7f,0),new Vector3(14,4.7f,20),timber,barn,true);PitchedRoof(barn,15.3f,21.5f,5.1f,3,roofing,timber);
   Shape("Vrata seníku",PrimitiveType.Cube,new Vector3(0,2.1f,10.05f),new Vector3(5.5f,3.8f,.15f),metal,barn);
   foreach(int side in new[]{-1,1}){Shape("Vrata s výztuhou",PrimitiveType.Cube,new Vector3(side*3.9f,2.1f,10.2f),new Vector3(2,3.8f,.2f),wood,barn);Beam("Výztuha vrat",new Vector3(side*3.9f-.85f,.4f,10.34f),new Vector3(side*3.9f+.85f,3.7f,10.34f),.065f,cream,barn);}
   // The bales stack three per layer, with i%3 as the column and i/3 as the layer, so seven bales
   // form layers of 3, 3 and 1.
   var bale=Mat("Slaměné balíky",Catalog.Hex("#baa15d"),"Grass");for(int i=0;i<7;i++)Shape("Uložené seno",PrimitiveType.Cube,new Vector3(-4+i%3*2,1+i/3*1.15f,11.8f),new Vector3(1.85f,1.05f,1.1f),bale,barn,true);

   // The well's stone ring is solid, and its water disc reuses the glass material.
   Shape("Studna",PrimitiveType.Cylinder,At(-10,7,.6f),new Vector3(1.7f,.6f,1.7f),masonry,transform,true);Shape("Hladina studny",PrimitiveType.Cylinder,At(-10,7,1.22f),new Vector3(1.3f,.015f,1.3f),glass,transform);foreach(int side in new[]{-1,1})Beam("Sloupek studny",At(-10+side*.9f,7,.5f),At(-10+side*.9f,7,2.8f),.075f,wood,transform);Beam("Naviják",At(-11,7,2.35f),At(-9,7,2.35f),.1f,wood,transform);
   var bench=new GameObject("Lavička u domu").transform;bench.SetParent(transform,false);bench.position=At(-30,13);Shape("Sedák lavičky",PrimitiveType.Cube,new Vector3(0,.65f,0),new Vector3(2.8f,.15f,.65f),wood,bench);Shape("Opěradlo",PrimitiveType.Cube,new Vector3(0,1.1f,.3f),new Vector3(2.8f,.65f,.12f),wood,bench);foreach(int side in new[]{-1,1})Shape("Noha lavičky",PrimitiveType.Cube,new Vector3(side,.3f,0),new Vector3(.18f,.6f,.5f),metal,bench,true);
   // Both paths pass through CountryPath, which sits them on the exact ground mesh.
   CountryPath("Cesta od domu",new[]{new Vector2(-19,12),new Vector2(-9,5),new Vector2(0,1),new Vector2(2,17),new Vector2(-2,32),new Vector2(0,48)},2.4f);
   CountryPath("Příjezd ke statku",new[]{new Vector2(4,-16),new Vector2(20,-20),new Vector2(24,-9),new Vector2(24,24),new Vector2(32,35)},2.6f);
  }
  void PitchedRoof(Transform parent,float width,float depth,float eaves,float rise,Material roofing,Material gable){
   // A thin slab just under the eaves closes the roof overhang from below.
   Shape("Podhled přesahu střechy",PrimitiveType.Cube,new Vector3(0,eaves-.04f,0),new Vector3(width,.12f,depth),gable,parent);
   // Three vertices make the front gable at -depth/2 and three the back, with the ridge running
   // along z at x=0 and eaves+rise.
   var v=new[]{new Vector3(-width/2,eaves,-depth/2),new Vector3(width/2,eaves,-depth/2),new Vector3(0,eaves+rise,-depth/2),new Vector3(-width/2,eaves,depth/2),new Vector3(width/2,eaves,depth/2),new Vector3(0,eaves+rise,depth/2)};
   // Each slope is two triangles. The UVs repeat the tiles 3 times from eave to ridge and 5 times
   // along the depth.
   var roofMesh=new Mesh{vertices=v,triangles=new[]{0,3,2,3,5,2,2,5,1,5,4,1},uv=new[]{new Vector2(0,0),new Vector2(0,0),new Vector2(3,0),new Vector2(0,5),new Vector2(0,5),new Vector2(3,5)}};roofMesh.RecalculateNormals();
   var roof=new GameObject("Sedlová tašková střecha");roof.transform.SetParent(parent,false);roof.AddComponent<MeshFilter>().sharedMesh=roofMesh;roof.AddComponent<MeshRenderer>().sharedMaterial=roofing;
   // The same six vertices are reused, and only the two end triangles are drawn, in the gable
   // material.
   var gableMesh=new Mesh{vertices=v,triangles=new[]{0,2,1,3,4,5}};gableMesh.RecalculateNormals();var gables=new GameObject("Štíty budovy");gables.transform.SetParent(parent,false);gables.AddComponent<MeshFilter>().sharedMesh=gableMesh;gables.AddComponent<MeshRenderer>().sharedMaterial=gable;
  }
  /// <summary>
  /// Each segment is cut into slices about 1 unit long, and both edges are offset by width along
  /// the normal. The path is therefore 2*width wide: 4.8 for width 2.4. Edge heights come from
  /// TrainingMeshHeight plus the offset, so Ground must have run. V advances 0.2 per slice, so the
  /// gravel repeats every 5 slices. The mesh has no collider.
  /// </summary>
  void CountryPath(string name,Vector2[] points,float width,float surfaceOffset=.08f){var v=new List<Vector3>();var uv=new List<Vector2>();var tri=new List<int>();float u=0;for(int s=0;s<points.Length-1;s++){var a=points[s];var b=points[s+1];int steps=Mathf.CeilToInt(Vector2.Distance(a,b));var normal=new Vector2(-(b-a).y,(b-a).x).normalized;for(int i=0;i<=steps;i++){var p=Vector2.Lerp(a,b,i/(float)steps);int start=v.Count;for(int side=-1;side<=1;side+=2){var q=p+normal*side*width;v.Add(new Vector3(q.x,TrainingMeshHeight(q.x,q.y)+surfaceOffset,q.y));uv.Add(new Vector2((side+1)*.5f,u*.2f));}if(i<steps)tri.AddRange(new[]{start,start+1,start+2,start+1,start+3,start+2});u++;}}var mesh=new Mesh();mesh.SetVertices(v);mesh.SetUVs(0,uv);mesh.SetTriangles(tri,0);mesh.RecalculateNormals();var path=new GameObject(name);path.transform.SetParent(transform,false);path.AddComponent<MeshFilter>().sharedMesh=mesh;path.AddComponent<MeshRenderer>().sharedMaterial=Mat(name,Catalog.Hex("#8d8369"),"Gravel");}

  void CountryDetails(){
   var rock=Mat("Světlý pískovec",Catalog.Hex("#969284"),"Masonry");
   // Eighteen integer-placed cluster centres are tried, and any within 12 of a route is skipped.
   // The loop bound is drawn again at every test, so the number of rocks per cluster varies. Each
   // rock is solid and tilted up to 20°.
   for(int r=0;r<18;r++){float x=Random.Range(-165,175),z=Random.Range(40,183);if(DistanceToCross(new Vector2(x,z))<12)continue;for(int i=0;i<Random.Range(3,7);i++){var p=At(x+Random.Range(-5,5),z+Random.Range(-5,5));Shape("Skalní výchoz",PrimitiveType.Sphere,p,new Vector3(Random.Range(2,5),Random.Range(1,3),Random.Range(2,4)),rock,transform,true).transform.rotation=Quaternion.Euler(Random.Range(-20,20),Random.Range(0,360),Random.Range(-20,20));}}
   // Flowers avoid routes, buildings and a slightly widened water basin, with p below 1.1. Each
   // sphere is created only to copy its mesh and world matrix, then destroyed.
   var flower=Mat("Luční květy",Catalog.Hex("#c3b989"));var meadow=new List<CombineInstance>();for(int i=0;i<360;i++){float x=Random.Range(-115,155),z=Random.Range(25,175);if(DistanceToCross(new Vector2(x,z))<4||BuildingZone(x,z))continue;if(new Vector2((x-18)/16,(z-108)/12).magnitude<1.1f)continue;var part=Shape("Květ",PrimitiveType.Sphere,At(x,z,.28f),new Vector3(.12f,.08f,.12f),flower);meadow.Add(new CombineInstance{mesh=part.GetComponent<MeshFilter>().sharedMesh,transform=part.transform.localToWorldMatrix});Destroy(part);}
   // UInt32 indices let the hundreds of combined spheres exceed the 16-bit vertex limit.
   var m=new Mesh{indexFormat=UnityEngine.Rendering.IndexFormat.UInt32};m.CombineMeshes(meadow.ToArray());var f=new GameObject("Květnatá louka");f.transform.SetParent(transform,false);f.AddComponent<MeshFilter>().sharedMesh=m;f.AddComponent<MeshRenderer>().sharedMaterial=flower;
  }

  /// <summary>
  /// Dressage points shift by (-85, +15), moving the arena centre (-60,-45) to the hall centre
  /// (-145,-30). Jumping points are scaled 0.55 in x and 0.72 in z about (65,-35); for example,
  /// corner (97,10) maps to (-127.4, 2.4). y is fixed at 0.08 because the hall floor is flat.
  /// </summary>
  public Vector3 InHall(Vector3 point,int discipline)=>discipline==0?new(point.x-85,.08f,point.z+15):new(-145+(point.x-65)*.55f,.08f,-30+(point.z+35)*.72f);

  void IndoorArena(){
   // The hall is placed at y 0 without At, relying on the flat zone that RawTrainingHeight keeps
   // around it.
   var hall=new GameObject("Krytá jezdecká hala 44 × 76").transform;hall.SetParent(transform,false);hall.position=new Vector3(-145,0,-30);var beam=Mat("Ocelové vazníky",Catalog.Hex("#5b6562"),null,.35f);var roof=Mat("Plech haly",Catalog.Hex("#596c65"),"RoofTiles");var wall=Mat("Dřevěná odkopová stěna",Catalog.Hex("#947355"),"Wood");
   Shape("Jízdárenský povrch haly",PrimitiveType.Cube,new Vector3(0,.025f,0),new Vector3(44,.05f,76),Mat("Jemný povrch haly",Color.white,"ArenaFooting"),hall);
   foreach(int side in new[]{-1,1}){
    // The solid kick walls at x ±22 keep riders inside along the long sides.
    Shape("Odkopová stěna",PrimitiveType.Cube,new Vector3(side*22,1,0),new Vector3(.25f,2,77),wall,hall,true);
    Shape("Světlá horní stěna",PrimitiveType.Cube,new Vector3(side*22,5.3f,0),new Vector3(.22f,3,77),cream,hall);
    Shape("Podélné světlíky",PrimitiveType.Cube,new Vector3(side*22,3.2f,0),new Vector3(.12f,1.3f,77),Mat("Matné sklo haly",Catalog.Hex("#8da8a5"),null,.4f),hall);
    // Running only when side is 1 builds the end walls once. The 19-wide panels at x ±12.5 leave a
    // 6-unit opening centred at each end.
    if(side==1)foreach(int end in new[]{-1,1})foreach(int g in new[]{-1,1})Shape("Čelní stěna u vrat",PrimitiveType.Cube,new Vector3(g*12.5f,3.5f,end*38),new Vector3(19,7,.3f),cream,hall,true);
   }
   // The roof eaves sit at 7, the top of the walls, with the ridge 3.2 above.
   PitchedRoof(hall,46,80,7,3.2f,roof,cream);
   var innerRoof=Mat("Světlý vnitřní strop",Catalog.Hex("#b8b6a2"));
   // The roof and gables are found by the names PitchedRoof gives them. Reversing each triangle's
   // winding on a copy makes a second surface that faces inward, so the ceiling is seen from
   // inside the hall. The children array is taken before the copies are added, so they are not
   // visited.
   foreach(var mesh in hall.GetComponentsInChildren<MeshFilter>())
    if(mesh.name=="Sedlová tašková střecha"||mesh.name=="Štíty budovy")
    {var underside=Object.Instantiate(mesh.sharedMesh);var triangles=underside.triangles;for(int i=0;i<triangles.Length;i+=3)(triangles[i],triangles[i+2])=(triangles[i+2],triangles[i]);underside.triangles=triangles;underside.RecalculateNormals();var ceil=new GameObject("Vnitřní strana střechy");ceil.transform.SetParent(hall,false);ceil.AddComponent<MeshFilter>().sharedMesh=underside;ceil.AddComponent<MeshRenderer>().sharedMaterial=innerRoof;}
   // The lintel spans 5..7 over each 6-wide opening.
   foreach(int end in new[]{-1,1})Shape("Nadpraží vrat",PrimitiveType.Cube,new Vector3(0,6,end*38),new Vector3(6,2,.3f),cream,hall,true);
   // Seven frames stand every 12 units from z -36 to 36.
   for(int i=-36;i<=36;i+=12){
    // Each frame has a column up to 7 and a rafter to the ridge at 10, on both sides.
    foreach(int side in new[]{-1,1}){Beam("Sloup haly",new Vector3(side*21.6f,0,i),new Vector3(side*21.6f,7,i),.13f,beam,hall);Beam("Šikmý vazník",new Vector3(side*21.6f,7,i),new Vector3(0,10,i),.1f,beam,hall);}
    Beam("Příčný vazník",new Vector3(-21.6f,7,i),new Vector3(21.6f,7,i),.075f,beam,hall);
    // Per-vertex lighting keeps the seven lamps cheap.
    var lamp=new GameObject("Světlo nad jízdárnou");lamp.transform.SetParent(hall,false);lamp.transform.localPosition=new Vector3(0,7.6f,i);var l=lamp.AddComponent<Light>();l.type=LightType.Point;l.range=25;l.intensity=1.1f;l.color=new Color(1,.91f,.77f);l.renderMode=LightRenderMode.ForceVertex;
    Shape("Závěsné svítidlo",PrimitiveType.Cube,new Vector3(0,7.5f,i),new Vector3(2.2f,.12f,.45f),cream,hall);
   }
   // Letters sit on the long walls at z -29, 0 and 29: K, E and H on the -x wall, F, B and M on
   // the +x wall. They are turned ±90° to face inward.
   foreach(var side in new[]{-21.6f,21.6f})foreach(var z in new[]{-29f,0,29})Label(z==0?(side<0?"E":"B"):(side<0?(z<0?"K":"H"):(z<0?"F":"M")),new Vector3(side,1.8f,z),.5f,cream.color,hall,side<0?-90:90).gameObject.AddComponent<FrontTextOnly>();
   // The same text is placed on the outside of the +z end wall, turned 180°, and on its inside
   // face below.
   Label("JEZDECKÁ HALA · PODKOVA",new Vector3(0,5.5f,38.3f),.45f,wood.color,hall,180).gameObject.AddComponent<FrontTextOnly>();
   Label("JEZDECKÁ HALA · PODKOVA",new Vector3(0,5.5f,37.7f),.45f,wood.color,hall).gameObject.AddComponent<FrontTextOnly>();
  }

  /// <summary>
  /// Only one guide line exists at a time. UpdateDressageRoute destroys and recreates it under
  /// courseRoot.
  /// </summary>
  LineRenderer dressageRoute;
  /// <summary>
  /// Made once, so the guide line and the rings of every course share it; Highlight only sets
  /// their colours.
  /// </summary>
  Material lineMaterial;Material LineMaterial=>lineMaterial?lineMaterial:lineMaterial=new Material(Shader.Find("Sprites/Default"));
  /// <summary>
  /// Course materials by name, made once so that rebuilt courses reuse them.
  /// </summary>
  readonly Dictionary<string,Material>courseMaterials=new();
  Material CourseMat(string name,Color color)=>courseMaterials.TryGetValue(name,out var m)?m:courseMaterials[name]=Mat(name,color);
  void UpdateDressageRoute(int index)
  {
   // The line is hidden at once, since Destroy waits for the end of the frame.
   if(dressageRoute){dressageRoute.gameObject.SetActive(false);Destroy(dressageRoute.gameObject);}
   // No line is drawn once the course is finished or when the course is not dressage.
   if(index>=gates.Count||gates.Count==0||!gates[0].dressage)return;
   // The first gate has no predecessor, so the line starts 9 units behind it along -z.
   Vector3 target=gates[index].position,from=index==0?target-Vector3.forward*9:gates[index-1].position;
   var g=new GameObject("Aktuální drezurní cesta");g.transform.SetParent(courseRoot,false);dressageRoute=g.AddComponent<LineRenderer>();
   // Both ends are lifted 0.09 above the gate positions so the line clears the ground.
   dressageRoute.positionCount=2;dressageRoute.SetPosition(0,from+Vector3.up*.09f);dressageRoute.SetPosition(1,target+Vector3.up*.09f);
   dressageRoute.widthMultiplier=.18f;dressageRoute.sharedMaterial=LineMaterial;dressageRoute.startColor=dressageRoute.endColor=new Color(.72f,.91f,.72f,.8f);
  }
 }
}
