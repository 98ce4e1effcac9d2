/*
 * Builds and places the procedural countryside vegetation: trees, shrubs, meadow grass, ferns and
 * lakeside reeds. Prepare runs once, creating the shared foliage materials and four tree mesh
 * variants, and later calls reuse these statics. Geometry collects vertex lists for leaf cards and
 * tapered cylinders, then turns them into meshes that Draw attaches to new objects. Cover sorts
 * grass into 20-unit chunks and registers each chunk with VegetationVisibility, which switches
 * chunk renderers on or off by their distance from the main camera.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
namespace Podkova {
 public static class Vegetation {
  /// <summary>
  /// A null trunks array marks that Prepare has not run yet. The only seasonal slot ever filled is
  /// index 1, the autumn leaf material.
  /// </summary>
  static Mesh[] trunks,crowns;static Material bark,leaves,pine,grass,ferns;static readonly Material[] seasonal=new Material[4];
  static readonly Rect full=new Rect(0,0,1,1);
  static readonly Rect leafUV=new Rect(0.06f,0.855f,0.147f,0.093f),fernUV=new Rect(0.08f,0.04f,0.16f,0.86f),grassUV=new Rect(0.194f,0.106f,0.294f,0.152f);
  sealed class Geometry{
   public readonly List<Vector3> v=new List<Vector3>(),n=new List<Vector3>();
   public readonly List<Vector2> uv=new List<Vector2>(),cardUV=new List<Vector2>();
   public readonly List<Color> c=new List<Color>();
   public readonly List<int> t=new List<int>();
   /// <summary>
   /// Adds one quad whose bottom edge is centred on bottom, spanning right by up. Vertex colour
   /// alpha is 0.78 on the bottom pair and 0.96 on the top pair. UV channel 1 always spans 0..1
   /// across the card, whatever atlas rect channel 0 uses. The normal is blended 45% toward world
   /// up rather than facing straight out of the card.
   /// </summary>
   public void Card(Vector3 bottom,Vector3 right,Vector3 up,Color color,Rect rect){
    int b=v.Count;v.Add(bottom-right*.5f);v.Add(bottom+right*.5f);v.Add(bottom+right*.5f+up);v.Add(bottom-right*.5f+up);
    Vector3 normal=Vector3.Slerp(Vector3.Cross(right,up).normalized,Vector3.up,.45f);
    for(int i=0;i<4;i++){n.Add(normal);Color col=color;col.a=i<2?.78f:.96f;c.Add(col);}
    uv.AddRange(new[]{new Vector2(rect.xMin,rect.yMin),new Vector2(rect.xMax,rect.yMin),new Vector2(rect.xMax,rect.yMax),new Vector2(rect.xMin,rect.yMax)});
    cardUV.AddRange(new[]{Vector2.zero,Vector2.right,Vector2.one,Vector2.up});
    t.AddRange(new[]{b,b+2,b+1,b,b+3,b+2});
   }
   /// <summary>
   /// Adds a tapered open tube with two rings of 7 vertices. The seventh vertex at angle 2π repeats
   /// the first, so U can run 0..1 without a seam. V at the top ring equals the segment length, so
   /// bark repeats by distance. If the axis is parallel to forward, the cross product is zero and
   /// side falls back to right.
   /// </summary>
   public void Branch(Vector3 a,Vector3 b,float radius,float tip){
    int start=v.Count;Vector3 axis=(b-a).normalized;Vector3 side=Vector3.Cross(axis,Vector3.forward).normalized;if(side.sqrMagnitude<.1f)side=Vector3.right;Vector3 top=Vector3.Cross(axis,side);
    for(int r=0;r<2;r++)for(int s=0;s<7;s++){float angle=s*Mathf.PI/3f;Vector3 d=side*Mathf.Cos(angle)+top*Mathf.Sin(angle);v.Add((r==0?a:b)+d*(r==0?radius:tip));n.Add(d);uv.Add(new Vector2(s/6f,r*Vector3.Distance(a,b)));cardUV.Add(Vector2.zero);c.Add(Color.white);}
    for(int s=0;s<6;s++)t.AddRange(new[]{start+s,start+7+s,start+s+1,start+s+1,start+7+s,start+8+s});
   }
   /// <summary>
   /// Vertex counts above 65535 switch to 32-bit indices.
   /// </summary>
   public Mesh Mesh(string name){Mesh m=new Mesh{name=name,indexFormat=v.Count>65535?IndexFormat.UInt32:IndexFormat.UInt16};m.SetVertices(v);m.SetNormals(n);m.SetUVs(0,uv);m.SetUVs(1,cardUV);m.SetColors(c);m.SetTriangles(t,0);m.RecalculateBounds();return m;}
  }
  /// <summary>
  /// Each variant is seeded 982+i*81, so the four trees come out the same every run. Saving and
  /// restoring Random.state keeps the caller's random sequence unchanged.
  /// </summary>
  static void Prepare(Countryside world){
   if(trunks!=null) return;
   bark=world.Mat("Texturovaná kůra",new Color(.83f,.81f,.76f),"TreeBark",.12f);NaturalMaterials.Detail(bark,"bark",.60f);
   leaves=Foliage("LeafAtlas",Color.white,"LeafAlpha",.30f,.045f,410f);leaves.SetFloat("_Edge",1f);
   pine=Foliage("PineFoliage",new Color(.95f,1f,.94f),null,.43f,.04f,410f);pine.SetFloat("_Edge",1f);
   grass=Foliage("MeadowGrassAtlas",new Color(1.12f,1.12f,1.06f),"MeadowGrassAlpha",.40f,.055f,120f);grass.SetFloat("_Edge",1f);
   ferns=Foliage("FernAtlas",new Color(1.15f,1.2f,1.08f),"FernAlpha",.36f,.035f,115f);
   trunks=new Mesh[4];crowns=new Mesh[4];Random.State old=Random.state;
   for(int i=0;i<4;i++){Random.InitState(982+i*81);BuildTree(i,out trunks[i],out crowns[i]);}
   Random.state=old;
  }
  /// <summary>
  /// Setting alpha loads a separate cutout mask and sets _SeparateAlpha; passing null keeps the
  /// main texture's own alpha.
  /// </summary>
  static Material Foliage(string texture,Color color,string alpha,float cutoff,float wind,float fade){
   Material m=new Material(Resources.Load<Shader>("Foliage")){name=texture,mainTexture=Resources.Load<Texture2D>("Art/"+texture),color=color,enableInstancing=true};
   m.SetFloat("_Cutoff",cutoff);m.SetFloat("_Wind",wind);m.SetFloat("_Fade",fade);
   if(alpha!=null){m.SetTexture("_AlphaTex",Resources.Load<Texture2D>("Art/"+alpha));m.SetFloat("_SeparateAlpha",1f);}
   return m;
  }
  static GameObject Draw(string name,Mesh mesh,Material m,Transform parent,bool shadows=true){
   GameObject o=new GameObject(name);o.transform.SetParent(parent,false);
   o.AddComponent<MeshFilter>().sharedMesh=mesh;MeshRenderer r=o.AddComponent<MeshRenderer>();r.sharedMaterial=m;
   r.shadowCastingMode=shadows?UnityEngine.Rendering.ShadowCastingMode.TwoSided:UnityEngine.Rendering.ShadowCastingMode.Off;
   return o;
  }
  /// <summary>
  /// Variant 3 is the pine. The trunk is six stacked segments tapering from radius 0.26 to 0.02.
  /// Branches are spaced by a 2.39996 rad turn, which spreads them evenly around the trunk. For
  /// broadleaf trees p=i/14 with 13 branches, so p stops at 12/14. Each branch gets six twig points
  /// with a left and a right child. A pine adds 3 needle cards per child, and a broadleaf adds 8
  /// jittered leaf cards from the leaf atlas.
  /// </summary>
  static void BuildTree(int variant,out Mesh trunk,out Mesh crown){
   Geometry wood=new Geometry(),fol=new Geometry();bool pine=variant==3;Vector3 top=new Vector3(Random.Range(-.4f,.4f),pine?10.5f:7.6f,Random.Range(-.3f,.3f));int i;
   for(i=0;i<6;i++)wood.Branch(Vector3.Lerp(Vector3.zero,top,i/6f),Vector3.Lerp(Vector3.zero,top,(i+1)/6f),Mathf.Lerp(.26f,.035f,i/6f),Mathf.Lerp(.26f,.02f,(i+1)/6f));
   int count=pine?44:13;for(i=0;i<count;i++){float p=pine?(float)i/count:i/14f,a=i*2.39996f+variant;Vector3 dir=new Vector3(Mathf.Sin(a),0,Mathf.Cos(a)),start=Vector3.Lerp(Vector3.zero,top,pine?.2f+p*.75f:.28f+p*.35f);float len=pine?3.1f*(1-p*.83f):Mathf.Lerp(3.4f,1.8f,p)*Random.Range(.85f,1.1f);Vector3 end=start+dir*len+Vector3.up*(pine?.28f:Random.Range(2,3.5f));wood.Branch(start,end,pine?.045f:.095f,.012f);
    for(int j=0;j<6;j++){float q=pine?.27f+j*.125f:.4f+j*.1f;Vector3 twig=Vector3.Lerp(start,end,q),side=Vector3.Cross(Vector3.up,dir);foreach(int sign in new[]{-1,1}){Vector3 childEnd=twig+(dir*.38f+side*sign*Random.Range(.45f,.9f)+Vector3.up*Random.Range(.3f,.9f))*(pine?.75f:1.25f);wood.Branch(twig,childEnd,.016f,.003f);if(pine){for(int g=0;g<3;g++){Vector3 c=Vector3.Lerp(twig,childEnd,g/3f);fol.Card(c,(side*sign*.6f+dir*.3f).normalized*.72f,(dir*.3f+Vector3.up).normalized*.95f,Color.white,new Rect(.06f,.22f,.85f,.76f));}}else{for(int g=0;g<8;g++){Vector3 center=Vector3.Lerp(twig,childEnd,(g+.5f)/8f)+Random.insideUnitSphere*.18f;float scale=Random.Range(.33f,.51f);Vector3 outward=new Vector3(Mathf.Cos(a+g*2.4f),Random.Range(-.4f,.4f),Mathf.Sin(a+g*2.4f)).normalized,up=new Vector3(-Mathf.Sin(a+g*2.4f)*.65f,Random.Range(.3f,.9f),Mathf.Cos(a+g*2.4f)*.65f).normalized;Color color=Color.Lerp(new Color(.76f,.85f,.64f),new Color(1.12f,1.12f,.94f),Random.value);fol.Card(center,outward*scale,up*scale*.72f,color,leafUV);}}}
   }}
   trunk=wood.Mesh("Větvený kmen "+variant);crown=fol.Mesh("Listy a průhledná koruna "+variant);
  }
  /// <summary>
  /// A variant below zero resolves to the pine for tier 3, otherwise to a random broadleaf 0–2.
  /// Tier-1 broadleaf trees use an orange-tinted clone of leaves, created on first use and cached
  /// in seasonal[1]. The LOD group culls the whole tree once it covers less than 1.8% of screen
  /// height. The capsule collider is in local units, so it scales with the tree.
  /// </summary>
  public static void Tree(Countryside world,Transform root,Vector3 p,int tier,float scale,int variant=-1){
   Prepare(world);if(variant<0)variant=tier==3?3:Random.Range(0,3);Transform tree=new GameObject(variant==3?"Borovice":"Listnatý strom").transform;tree.SetParent(root,false);tree.position=p;tree.localScale=Vector3.one*scale;tree.rotation=Quaternion.Euler(0,Random.Range(0,360),0);
   Material canopy=variant==3?pine:leaves;if(tier==1&&variant!=3){if(!seasonal[1])seasonal[1]=new Material(leaves){color=new Color(1.35f,.71f,.29f)};canopy=seasonal[1];}
   GameObject branches=Draw("Kmen a větve",trunks[variant],bark,tree);GameObject foliage=Draw("Jednotlivé listy",crowns[variant],canopy,tree);
   var lod=tree.gameObject.AddComponent<LODGroup>();lod.SetLODs(new[]{new LOD(.018f,new[]{branches.GetComponent<Renderer>(),foliage.GetComponent<Renderer>()})});lod.RecalculateBounds();
   tree.gameObject.layer=Countryside.SolidLayer;var collider=tree.gameObject.AddComponent<CapsuleCollider>();collider.center=Vector3.up*2;collider.radius=.25f;collider.height=4;
  }
  /// <summary>
  /// A negative tier keeps the venue's building, course and arena rectangles and the cross-country
  /// track clear. Other tiers exclude a central rectangle and one outer edge. Every tier rejects
  /// the pond ellipse centred at (18,108) with radii 17 by 13; for example (18,120) gives
  /// 12/13≈0.92, which is below 1, so that point is rejected.
  /// </summary>
  static bool ClearGround(Countryside world,float x,float z,int tier){
   if(tier<0){
    if(Countryside.BuildingZone(x,z)||(x>-84f&&x<-36f&&z<-5&&z>-84)||(x>27f&&x<103&&z<18&&z>-85)||(x>-28&&x<25&&z<16&&z>-30))return false;
    if(world.DistanceToCross(new Vector2(x,z))<2.8f)return false;
    if(x>-34f&&x<28&&z<40&&z>-50)return false;
   }else{
    if(z<33&&z>-145&&x>-120&&x<138)return false;if(tier==2&&x>142)return false;if(tier==0&&x<-148)return false;
    if(CourseLayouts.CrossDistance(new Vector2(x,z))<3.2f)return false;
   }
   return new Vector2((x-18)/17,(z-108)/13).magnitude>1;
  }
  /// <summary>
  /// Covers a 22 by 21 grid of 20-unit cells, x from -220 to 220 and z from -180 to 240. Each cell
  /// tries 500 random points, and every kept point becomes two crossed grass cards.
  /// </summary>
  static void Cover(Countryside world,Transform root,int tier){
   Prepare(world);VegetationVisibility visibility=root.gameObject.AddComponent<VegetationVisibility>();
   Material coverMaterial=grass;
   // Tiers 1 and 2 get a fresh tinted copy of the grass material on every call.
   if(tier==1||tier==2){coverMaterial=new Material(grass);coverMaterial.color=tier==1?new Color(1.17f,1.02f,.72f):new Color(1.2f,1.15f,.84f);}
   for(int z=0;z<21;z++)for(int x=0;x<22;x++){
    float cx=-220+x*20,cz=-180+z*20;Geometry blades=new Geometry(),tufts=new Geometry();
    for(int sample=0;sample<500;sample++){
     float wx=cx+Random.value*20,wz=cz+Random.value*20;if(!ClearGround(world,wx,wz,tier))continue;
     // Keep probability rises from 0.34 to 1 with Perlin noise, which makes the grass grow in
     // patches.
     float noise=Mathf.PerlinNoise(wx*.085f+33,wz*.085f+71);if(Random.value>Mathf.Lerp(.34f,1,noise))continue;
     float size=Random.Range(.16f,.46f)*Mathf.Lerp(.75f,1.3f,noise);Vector3 p=Countryside.At(wx,wz,-.035f);float angle=Random.value*Mathf.PI;
     Color color=Color.Lerp(new Color(.83f,.91f,.73f),new Color(1.2f,1.12f,.86f),Random.value);
     for(int blade=0;blade<2;blade++){float a=angle+blade*Mathf.PI*.5f;blades.Card(p,new Vector3(Mathf.Cos(a),0,Mathf.Sin(a))*size*2,Vector3.up*size,color,grassUV);}
     // Every 24th sample in dense noise becomes a seven-leaf fern rosette, except on tier 2.
     if(sample%24==0&&noise>.57f&&tier!=2)for(int leaf=0;leaf<7;leaf++){float turn=leaf*Mathf.PI*2/7,len=Random.Range(.55f,.95f);Vector3 d=new Vector3(Mathf.Sin(turn),0,Mathf.Cos(turn));tufts.Card(p,Vector3.Cross(Vector3.up,d)*len*.45f,(d*.7f+Vector3.up*.7f)*len,Color.white,fernUV);}
    }
    // Empty cells are skipped, so VegetationVisibility.Add always finds at least one renderer.
    if(blades.v.Count==0)continue;Transform chunk=new GameObject("Luční porost · "+x+"/"+z).transform;chunk.SetParent(root,false);Draw("Trávy",blades.Mesh("Trsy trávy"),coverMaterial,chunk,false);if(tufts.v.Count>0)Draw("Kapradiny",tufts.Mesh("Kapradinové růžice"),ferns,chunk,false);visibility.Add(chunk);
   }
   // Only 230 attempts are made, and Perlin noise below 0.56 rejects most of them.
   for(int i=0;i<230;i++){float x=Random.Range(-210,210),z=Random.Range(-155,220);if(!ClearGround(world,x,z,tier)||Mathf.PerlinNoise(x*.026f+81,z*.026f+24)<.56f)continue;Shrub(world,root,Countryside.At(x,z,0),Random.Range(.55f,1.5f),tier);}
  }
  /// <summary>
  /// Scatters 95 leaf cards through the upper half of a sphere of radius size around p. The autumn
  /// material appears only if a tier-1 tree has already created it.
  /// </summary>
  public static void Shrub(Countryside world,Transform root,Vector3 p,float size,int tier){
   Prepare(world);Geometry g=new Geometry();for(int j=0;j<95;j++){Vector3 random=Random.insideUnitSphere;random.y=Mathf.Abs(random.y);float a=j*2.4f;g.Card(p+random*size,new Vector3(Mathf.Cos(a),.2f,Mathf.Sin(a))*.28f*size,(Vector3.up+new Vector3(Mathf.Sin(a),0,Mathf.Cos(a))*.6f).normalized*.23f*size,Color.Lerp(new Color(.72f,.85f,.64f),Color.white,Random.value),leafUV);}
   Draw("Listnatý keř",g.Mesh("Větvičky keře"),tier==1&&seasonal[1]?seasonal[1]:leaves,root);
  }
  public static void BuildVenueGroundCover(Countryside world,Transform root,int tier){
   Cover(world,root,tier);
  }
  /// <summary>
  /// Makes 1200 random tree attempts outside the central block, the building zones, the track and a
  /// wider pond ellipse, keeping only points where noise is above 0.43. About a third of the kept
  /// trees are pines. Six fixed-position trees follow these.
  /// </summary>
  public static void Build(Countryside world){
   Prepare(world);Cover(world,world.transform,-1);
   for(int attempt=0;attempt<1200;attempt++){float x=Random.Range(-225,225),z=Random.Range(-175,235);if(z<65&&x>-112&&x<125){continue;}if(Countryside.BuildingZone(x,z)||world.DistanceToCross(new Vector2(x,z))<9||new Vector2((x-18)/19,(z-108)/15).magnitude<1||Mathf.PerlinNoise(x*.018f+46,z*.018f+15)<.43f){continue;}Tree(world,world.transform,Countryside.At(x,z,0),-1,Random.Range(.8f,1.5f),Random.value<.34f?3:Random.Range(0,3));}
   foreach(Vector2 p in new[]{new Vector2(-36,25),new Vector2(-42,36),new Vector2(39,28),new Vector2(50,35),new Vector2(-105,-94),new Vector2(121,-70)})Tree(world,world.transform,Countryside.At(p.x,p.y,0),-1,.9f);
   WaterMargin(world,world.transform);
  }
  /// <summary>
  /// Places 180 reeds in an elliptical band around the pond centre (18,108), skipping any within
  /// 3.8 of the cross-country track. Each reed is a thin stem with a thicker cattail head over its
  /// top 0.22 units, and all stems and heads go into two shared meshes.
  /// </summary>
  public static void WaterMargin(Countryside world,Transform root){
   Material rush=world.Mat("Stébla orobince",new Color(.31f,.36f,.16f),null,.12f),cattail=world.Mat("Orobinec",new Color(.17f,.11f,.065f),null,.12f);
   Geometry stems=new Geometry(),heads=new Geometry();
   for(int i=0;i<180;i++){
    float angle=Random.value*Mathf.PI*2,x=18+Mathf.Sin(angle)*Random.Range(13.2f,16.8f),z=108+Mathf.Cos(angle)*Random.Range(10f,12.7f);
    if(world.DistanceToCross(new Vector2(x,z))<3.8f)continue;Vector3 bottom=Countryside.At(x,z,0),top=bottom+new Vector3(.15f,Random.Range(.8f,1.65f),.08f);
    stems.Branch(bottom,top,.014f,.008f);heads.Branch(top-Vector3.up*.22f,top,.038f,.032f);
   }
   Draw("Pobřežní stébla",stems.Mesh("Rákos"),rush,root);Draw("Orobincové palice",heads.Mesh("Palice"),cattail,root);
  }
 }
 /// <summary>
 /// Stores each chunk's renderers and the centre of its first renderer's bounds at Add time. Chunks
 /// that move later keep their old centre.
 /// </summary>
 public sealed class VegetationVisibility:MonoBehaviour{
  public static bool High=true;readonly List<Renderer[]> chunks=new List<Renderer[]>();readonly List<Vector3> centers=new List<Vector3>();
  float next;public void Add(Transform chunk){var renderers=chunk.GetComponentsInChildren<Renderer>();chunks.Add(renderers);centers.Add(renderers[0].bounds.center);}
  /// <summary>
  /// Uses unscaled time, so the 0.3 s refresh still runs while the game is paused. Without a main
  /// camera nothing changes.
  /// </summary>
  void Update(){if(Time.unscaledTime<next||!Camera.main)return;next=Time.unscaledTime+.30f;Refresh(Camera.main.transform.position);}
  /// <summary>
  /// High quality shows chunks within 125 units, otherwise within 66. Squared distances are
  /// compared, so no square root is needed.
  /// </summary>
  public void Refresh(Vector3 camera){float limit=High?125f:66f;for(int i=0;i<chunks.Count;i++){bool show=(centers[i]-camera).sqrMagnitude<limit*limit;foreach(Renderer r in chunks[i])r.enabled=show;}}
 }
}
