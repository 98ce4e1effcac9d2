/*
 * Runs a grooming step: a dirt mask painted in the coat's UV space is erased where a ray hits a
 * skinned horse body, and an oval sole overlay is placed over a lifted hoof whose own mud mask is
 * erased with a pick. EnsureBody finds the coat mesh and builds a CPU-skinned MeshCollider that
 * BakeBody refreshes on a timer, so ray hits and texture coordinates follow the animated pose.
 * Enter comes before Brush; Select lifts a hoof, binds its sole vertices and builds the overlay,
 * which LateUpdate keeps aligned each frame until Lower removes it. Both tools call Erase and turn
 * the dirt that is left into the profile's cleanliness, hooves and bond values.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Podkova
{
	public sealed class StableCare: MonoBehaviour
	{
		/// <summary>
		/// Side length in pixels of both dirt masks; coatPixels and each hoofPixels entry hold
		/// Size*Size colours, indexed y*Size+x.
		/// </summary>
		private const int Size=256;
		private HorseGame game;
		/// <summary>
		/// Index 0 to 3 of the lifted hoof, or -1 when no hoof is lifted; HoofView is derived from
		/// it.
		/// </summary>
		private int selected=-1;
		/// <summary>
		/// Renderers this component switched off and must switch back on: tack while in care mode,
		/// and the tail and similar parts while a hoof is up.
		/// </summary>
		private readonly List<Renderer> hiddenTack=new List<Renderer>();
		private readonly List<Renderer> closeOccluders=new List<Renderer>();
		/// <summary>
		/// Meshes and materials CreateHoof made for the overlay and the pick; Lower destroys them.
		/// </summary>
		private readonly List<Object> hoofAssets=new List<Object>();
		private MeshCollider bodyCollider;
		private MeshCollider soleCollider;
		private SkinnedMeshRenderer bodyRenderer;
		private Mesh bakedBody;
		/// <summary>
		/// Bind-pose vertex data of the coat mesh, copied once so BakeBody can skin it on the CPU
		/// without reading the mesh again.
		/// </summary>
		private Vector3[] skinVertices;
		private Vector3[] skinNormals;
		private BoneWeight[] skinWeights;
		private Matrix4x4[] skinBindposes,skinMatrices,normalMatrices;
		private Texture2D coatDirt,hoofDirt;
		/// <summary>
		/// Coat dirt kept in the red channel (0 clean, 1 fully dirty); green and blue mirror it and
		/// alpha stays 1.
		/// </summary>
		private Color[] coatPixels;
		/// <summary>
		/// One mud mask per hoof, dirt kept in alpha. It is created the first time that hoof is
		/// selected and kept when the hoof is lowered, so progress on each hoof carries over
		/// between selections.
		/// </summary>
		private readonly Color[][] hoofPixels=new Color[4][];
		private readonly float[] hoofInitial=new float[4];
		/// <summary>
		/// coatInitial and hoofInitial are the starting dirt totals that progress is measured
		/// against; coatStart and hoofStart are the profile values at the start, so progress runs
		/// from those values up to 100 or 1.
		/// </summary>
		private float coatInitial,coatStart,lastBake,hoofStart;
		/// <summary>
		/// Pointer position from the previous call; a stroke erases only once the pointer has moved
		/// past a small threshold.
		/// </summary>
		private Vector2 previousBrush,previousPick;
		private bool brushing,picking;
		private GameObject brush,pick,hoofDetail;
		private Light careLight;
		private Transform selectedAnchor;
		private int[] soleVertices;
		private Vector3[] soleRest;
		private ParticleSystem dust;
		public int SelectedHoof{get{return selected;}}
		public bool HoofView{get{return selected>=0;}}
		public Transform Detail{get{return hoofDetail?hoofDetail.transform:null;}}
		/// <summary>
		/// The horse's right or left axis, whichever points from the horse toward the lifted hoof's
		/// anchor; falls back to the right axis when no hoof is selected.
		/// </summary>
		public Vector3 CameraSide{get{return selectedAnchor&&Vector3.Dot(selectedAnchor.position-game.horse.transform.position,game.horse.transform.right)<0?-game.horse.transform.right:game.horse.transform.right;}}
		public float LastRemoved { get; private set; }
		/// <summary>
		/// Needs a selected hoof, since it reads hoofDetail and bodyCollider.
		/// </summary>
		public Vector3 HoofCameraPosition()
		{
			// back is the sole overlay's -forward; LateUpdate turns that to face outward from the
			// sole, so candidates sit 0.68 in front of the sole.
			Vector3 target=hoofDetail.transform.position,back=-hoofDetail.transform.forward,result=target+back*0.68f+Vector3.up*0.1f;
			// Tries 4 heights by 5 side offsets and returns the first spot with a clear line of
			// sight. If all 20 are blocked, the last one tried (height 0.30, side 0) is returned.
			foreach(float height in new[]{0.10f,-0.15f,-0.30f,0.30f})
			{
				foreach(float side in new[]{0.45f,0.65f,0.85f,0.25f,0f})
				{
					result=target+back*0.68f+CameraSide*side+Vector3.up*height;
					// Keeps the camera at least 0.16 above the terrain under it.
					result.y=Mathf.Max(result.y,Countryside.Height(result.x,result.z)+0.16f);
					Ray ray=new Ray(result,(target-result).normalized);float length=Vector3.Distance(result,target);
					// The ray stops 0.025 short of the target, so a hit on the surface right at
					// the target does not count as blocking.
					if(!bodyCollider.Raycast(ray,out RaycastHit hit,length-0.025f))return result;
				}
			}
			return result;
		}
		public void Initialize(HorseGame owner)
		{
			game=owner;
			// Profile hooves are 0 to 100; stored as 0 to 1 to match per-hoof progress.
			hoofStart=owner.profile.hooves/100f;
		}
		// The frog and central groove of any central and lateral hoof remain intact.
		public static bool Frog(Vector2 uv)
		{
			float x=(uv.x-.5f)*2,y=(.5f-uv.y)*2;
			bool triangle=y>-.8f&&y<.78f&&Mathf.Abs(x)<.74f*(.78f-y)/1.58f,lower=y<-.6f&&Mathf.Abs(x)<.65f;
			return triangle||lower;
		}
		
		private Material Mat(string name,Color color,float gloss=0.15f){Material m=new Material(Shader.Find("Standard"));m.name=name;m.color=color;m.SetFloat("_Glossiness",gloss);return m;}
		private GameObject Shape(string name,PrimitiveType type,Vector3 p,Vector3 size,Material material,Transform parent){return Countryside.Shape(name,type,p,size,material,parent,false);}
		/// <summary>
		/// Lazily finds the coat mesh, builds its skinned collider and the coat dirt mask. Brush,
		/// Select and VerifyBrushStroke all call it first.
		/// </summary>
		private void EnsureBody()
		{
			// Rebuilds only if the horse's visual was swapped and the cached renderer no longer
			// sits under it.
			if(bodyRenderer&&bodyRenderer.transform.IsChildOf(game.horse.visual.transform))return;
			// Picks the skinned renderer with the most vertices among those that use a material
			// named "Srst" or one whose name starts with "WarBody".
			bodyRenderer=null;int best=0;foreach(var r in game.horse.visual.GetComponentsInChildren<SkinnedMeshRenderer>()){bool coat=false;foreach(var m in r.sharedMaterials){if(m&&(m.name=="Srst"||m.name.StartsWith("WarBody")))coat=true;}if(coat&&r.sharedMesh.vertexCount>best){bodyRenderer=r;best=r.sharedMesh.vertexCount;}}
			// The collider sits on a new child of the visual with identity local transform,
			// because BakeBody writes vertices in the visual's local space. bakedBody is a copy,
			// so the shared source mesh is never overwritten.
			if(!bodyRenderer)return;var helper=new GameObject("Přesný povrch pro kartáč");helper.transform.SetParent(game.horse.visual.transform,false);bodyCollider=helper.AddComponent<MeshCollider>();var sourceMesh=bodyRenderer.sharedMesh;skinVertices=sourceMesh.vertices;skinNormals=sourceMesh.normals;skinWeights=sourceMesh.boneWeights;skinBindposes=sourceMesh.bindposes;skinMatrices=new Matrix4x4[skinBindposes.Length];normalMatrices=new Matrix4x4[skinBindposes.Length];bakedBody=Object.Instantiate(sourceMesh);BakeBody();
			coatDirt=new Texture2D(Size,Size,TextureFormat.RGBA32,false,true);coatPixels=new Color[Size*Size];var coatMesh=bodyRenderer.sharedMesh;var verts=coatMesh.vertices;var uvs=coatMesh.uv;var tris=coatMesh.triangles;
			// Exact UV raster of the body's coat (not the head, mane, tail or legs).
			var isCoat=new bool[Size*Size];
			for(int t=0;t<tris.Length;t+=3)
			{
				int i0=tris[t],i1=tris[t+1],i2=tris[t+2];
				var lp=game.horse.visual.transform.InverseTransformPoint(bodyRenderer.transform.TransformPoint((verts[i0]+verts[i1]+verts[i2])/3));
				// Skips triangles whose centroid, in the visual's local space, falls outside a box
				// around the torso or within 0.16 of the centre plane.
				if(lp.y<0.7f||lp.y>1.6f||lp.z<-0.9f||lp.z>0.55f||Mathf.Abs(lp.x)<0.16f)continue;
				Vector2 a=uvs[i0]*Size,b=uvs[i1]*Size,c=uvs[i2]*Size;
				int minx=Mathf.Clamp(Mathf.FloorToInt(Mathf.Min(a.x,b.x,c.x)),0,Size-1),maxx=Mathf.Clamp(Mathf.CeilToInt(Mathf.Max(a.x,b.x,c.x)),0,Size-1);
				int miny=Mathf.Clamp(Mathf.FloorToInt(Mathf.Min(a.y,b.y,c.y)),0,Size-1),maxy=Mathf.Clamp(Mathf.CeilToInt(Mathf.Max(a.y,b.y,c.y)),0,Size-1);
				// Twice the signed area of the UV triangle, used as the barycentric denominator;
				// near-zero triangles are skipped so the division cannot blow up.
				float denominator=(b.y-c.y)*(a.x-c.x)+(c.x-b.x)*(a.y-c.y);
				if(Mathf.Abs(denominator)<0.0001f)continue;
				for(int y=miny;y<=maxy;y++)for(int x=minx;x<=maxx;x++)
				{
					// Barycentric weights of the pixel centre; a pixel is coat when u, v and 1-u-v
					// are all non-negative.
					float u=((b.y-c.y)*(x+0.5f-c.x)+(c.x-b.x)*(y+0.5f-c.y))/denominator;
					float v=((c.y-a.y)*(x+0.5f-c.x)+(a.x-c.x)*(y+0.5f-c.y))/denominator;
					if(u>=0&&v>=0&&u+v<=1)isCoat[y*Size+x]=true;
				}
			}
			coatInitial=0;coatStart=game.profile.cleanliness;
			for(int y=0;y<Size;y++)for(int x=0;x<Size;x++)
			{
				int index=y*Size+x;
				float noise=Mathf.PerlinNoise(x*.052f+17,y*.052f+43);
				// Perlin noise under 0.36 stays clean. The result is scaled by how dirty the
				// profile says the horse is. Example: noise 0.61 gives (0.25*4)=1; at cleanliness
				// 60 that is 1*40/40=1; at cleanliness 80 it is 0.5. At cleanliness 100 the coat
				// starts clean.
				float t=isCoat[index]?Mathf.Clamp01((noise-.36f)*4)*(100-coatStart)/40:0;
				t=Mathf.Clamp01(t);
				coatPixels[index]=new Color(t,t,t,1);coatInitial+=t;
			}
			// The texture is only updated with Apply after SetPixels; the brush stays hidden until
			// Brush activates it.
			coatDirt.SetPixels(coatPixels);coatDirt.Apply(false);game.horse.SetDirtMask(coatDirt);CreateBrush();
		}
		/// <summary>
		/// Skins the mesh on the CPU with up to four bone weights per vertex and pushes the result
		/// into the collider, so raycasts match the pose currently shown.
		/// </summary>
		private void BakeBody()
		{
			if(!bodyRenderer)return;var bones=bodyRenderer.bones;var toLocal=game.horse.visual.transform.worldToLocalMatrix;
			// Each matrix takes a bind-pose vertex to the bone's current pose, then into the
			// visual's local space. Normals use the inverse-transpose so non-uniform bone scale
			// does not skew them.
			for(int i=0;i<skinMatrices.Length;i++){skinMatrices[i]=toLocal*bones[i].localToWorldMatrix*skinBindposes[i];normalMatrices[i]=skinMatrices[i].inverse.transpose;}
			var v=new Vector3[skinVertices.Length];var n=new Vector3[v.Length];
			for(int i=0;i<v.Length;i++)
			{
				var w=skinWeights[i];Vector3 point=skinVertices[i],normal=skinNormals[i];
				v[i]=skinMatrices[w.boneIndex0].MultiplyPoint3x4(point)*w.weight0+skinMatrices[w.boneIndex1].MultiplyPoint3x4(point)*w.weight1+skinMatrices[w.boneIndex2].MultiplyPoint3x4(point)*w.weight2+skinMatrices[w.boneIndex3].MultiplyPoint3x4(point)*w.weight3;
				n[i]=(normalMatrices[w.boneIndex0].MultiplyVector(normal)*w.weight0+normalMatrices[w.boneIndex1].MultiplyVector(normal)*w.weight1+normalMatrices[w.boneIndex2].MultiplyVector(normal)*w.weight2+normalMatrices[w.boneIndex3].MultiplyVector(normal)*w.weight3).normalized;
			}
			// Setting sharedMesh to null and then back makes the collider rebuild from the changed
			// vertices instead of keeping its old shape.
			bakedBody.vertices=v;bakedBody.normals=n;bakedBody.RecalculateBounds();bodyCollider.sharedMesh=null;bodyCollider.sharedMesh=bakedBody;lastBake=Time.time;
		}
		
		public void Enter()
		{
			EnsureBody();if(bodyCollider)bodyCollider.enabled=true;hiddenTack.Clear();
			// Hides only renderers that are named with the "Fitted" prefix and are enabled, and
			// records them, so Leave restores exactly what was hidden.
			foreach(var r in game.horse.visual.GetComponentsInChildren<Renderer>())if(r.name.StartsWith("Fitted")&&r.enabled){r.enabled=false;hiddenTack.Add(r);}
		}
		public void Leave()
		{
			// Lower goes first, so a lifted hoof, its overlay and any hidden tail are restored
			// before care mode ends.
			Lower();if(bodyCollider)bodyCollider.enabled=false;if(brush)brush.SetActive(false);
			foreach(var r in hiddenTack)if(r)r.enabled=true;hiddenTack.Clear();
		}
		private void CreateBrush()
		{
			// Built once and reused; it starts inactive until Brush gets a hit.
			if(brush)return;brush=new GameObject("Viditelný kartáč");brush.SetActive(false);
			var wood=Mat("Bukový kartáč",Catalog.Hex("#ba945b"),0.15f);var bristle=Mat("Žíně kartáče",Catalog.Hex("#433b2e"),0.15f);
			Shape("Dřevěné tělo kartáče",PrimitiveType.Sphere,new Vector3(0,0.034f,0),new Vector3(0.17f,0.052f,0.11f),wood,brush.transform);
			Shape("Poutko",PrimitiveType.Cube,new Vector3(0,0.068f,0),new Vector3(0.05f,0.018f,0.09f),Mat("Kožené poutko",Catalog.Hex("#39291d"),0.15f),brush.transform);
			var bristles=new List<CombineInstance>();
			// Bristle tufts sit on an 11 by 7 grid 12 mm apart and are kept only inside an ellipse
			// with semi-axes 0.08 and 0.05, matching the wooden back.
			for(int y=0;y<7;y++)for(int x=0;x<11;x++)
			{
				float px=(x-5)*0.012f,pz=(y-3)*0.012f;
				if((px*px)/(0.08f*0.08f)+(pz*pz)/(0.05f*0.05f)>1)continue;
				var hair=Shape("Žíně",PrimitiveType.Cylinder,new Vector3(px,0.003f,pz),new Vector3(0.004f,0.025f,0.004f),bristle,brush.transform);
				// Each tuft's mesh and local transform go into one combined mesh, and the
				// temporary primitive is destroyed, so the brush draws as one renderer instead of
				// dozens.
				bristles.Add(new CombineInstance{mesh=hair.GetComponent<MeshFilter>().sharedMesh,transform=Matrix4x4.TRS(hair.transform.localPosition,hair.transform.localRotation,hair.transform.localScale)});Object.Destroy(hair);
			}
			var combined=new Mesh();combined.CombineMeshes(bristles.ToArray());var hairsObject=new GameObject("Svazky žíní");hairsObject.transform.SetParent(brush.transform,false);hairsObject.AddComponent<MeshFilter>().sharedMesh=combined;hairsObject.AddComponent<MeshRenderer>().sharedMaterial=bristle;
			// Emission is off, so dust appears only through the explicit Emit calls in Brush.
			// World simulation lets puffs stay behind as the brush moves.
			var dustObject=new GameObject("Prach při kartáčování");dust=dustObject.AddComponent<ParticleSystem>();var main=dust.main;main.startLifetime=.65f;main.startSpeed=.2f;main.startSize=.055f;main.startColor=new Color(.48f,.39f,.24f,.42f);main.maxParticles=100;main.gravityModifier=-.05f;main.simulationSpace=ParticleSystemSimulationSpace.World;var emission=dust.emission;emission.enabled=false;var shape=dust.shape;shape.shapeType=ParticleSystemShapeType.Sphere;shape.radius=.04f;
			// A soft round sprite: alpha falls as exp(-5d^2) from the centre, about 0.007 at the
			// edge.
			var dustTexture=new Texture2D(32,32,TextureFormat.RGBA32,false);for(int y=0;y<32;y++)for(int x=0;x<32;x++){float d=Vector2.Distance(new Vector2(x,y),new Vector2(15.5f,15.5f))/15.5f;dustTexture.SetPixel(x,y,new Color(1,1,1,Mathf.Exp(-d*d*5)));}dustTexture.Apply();Material dustMaterial=new Material(Shader.Find("Sprites/Default"));dustMaterial.mainTexture=dustTexture;dust.GetComponent<ParticleSystemRenderer>().sharedMaterial=dustMaterial;
		}
		public void Brush(Ray ray,bool held,Vector2 pointer)
		{
			// The collider is rebaked at most every 0.14 s while brushing, which keeps it near the
			// animated pose without skinning every frame.
			EnsureBody();if(!bodyRenderer)return;if(Time.time-lastBake>.14f)BakeBody();
			if(!bodyCollider.Raycast(ray,out RaycastHit hit,30f)){brushing=false;if(brush)brush.SetActive(false);return;}
			brush.SetActive(true);brush.transform.position=hit.point+hit.normal*.027f;brush.transform.rotation=Quaternion.FromToRotation(Vector3.up,hit.normal);
			// Erases only when the button was already held on the previous call and the pointer
			// moved more than 1.5 pixels. The first frame of a press only records the position.
			if(held&&brushing&&Vector2.Distance(previousBrush,pointer)>1.5f)
			{
				// The radius 0.039 in UV covers ceil(0.039*256)=10 pixels; strength scales with
				// frame time so the rate does not depend on frame rate.
				LastRemoved=Erase(coatPixels,hit.textureCoord,.039f,false,Time.deltaTime*8);
				// Cleanliness runs from coatStart up to 100 as the red total falls. Example:
				// coatStart 60 with half the dirt gone gives 60+40*0.5=80. Max(1,...) avoids
				// dividing by zero when the coat started clean. Bond rises 0.2 per second of
				// actual cleaning, capped at 100.
				if(LastRemoved>0){coatDirt.SetPixels(coatPixels);coatDirt.Apply(false);float left=0;foreach(var p in coatPixels)left+=p.r;game.profile.cleanliness=Mathf.Clamp(coatStart+(100-coatStart)*(1-left/Mathf.Max(1,coatInitial)),0,100);game.profile.bond=Mathf.Min(100,game.profile.bond+Time.deltaTime*.2f);dust.transform.position=hit.point;dust.Emit(2);}
			}
			previousBrush=pointer;brushing=held;
		}
		/// <summary>
		/// Removes dirt in a round patch with falloff (1-d^2)*strength, never below zero per pixel,
		/// and returns the total removed. Coat masks lose red, green and blue; hoof masks (hoof
		/// true) lose alpha. Hoof strokes centred on the frog remove nothing, and frog pixels
		/// inside the patch are skipped.
		/// </summary>
		public float Erase(Color[] pixels,Vector2 uv,float radius,bool hoof,float strength)
		{
			if(hoof&&Frog(uv))return 0;
			// radius is in UV units and is turned into a pixel radius r; the patch is clamped to
			// the texture edges.
			int cx=Mathf.RoundToInt(uv.x*(Size-1)),cy=Mathf.RoundToInt(uv.y*(Size-1)),r=Mathf.CeilToInt(radius*Size);float removed=0;
			for(int y=Mathf.Max(0,cy-r);y<=Mathf.Min(Size-1,cy+r);y++)for(int x=Mathf.Max(0,cx-r);x<=Mathf.Min(Size-1,cx+r);x++)
			{
				float distance=Vector2.Distance(new Vector2(x,y),new Vector2(cx,cy))/r;if(distance>1)continue;
				if(hoof&&Frog(new Vector2(x/(float)Size,y/(float)Size)))continue;
				int i=y*Size+x;Color c=pixels[i];
				float amount=Mathf.Min(hoof?c.a:c.r,(1-distance*distance)*strength);
				removed+=amount;pixels[i]=hoof?new Color(c.r,c.g,c.b,c.a-amount):new Color(c.r-amount,c.g-amount,c.b-amount,1);
			}
			return removed;
		}
		
		public void Select(int index)
		{
			// Lower runs first so a previous hoof's overlay, texture, light and hidden occluders
			// are removed before the new hoof is set up. BindSole needs selectedAnchor, and
			// CreateHoof needs selected.
			EnsureBody();Lower();selected=index;game.horse.LiftHoof(index);selectedAnchor=game.horse.HoofAnchor(index);
			// Parts that could hide the lifted hoof are switched off and recorded, so Lower can
			// switch them back on.
			foreach(var renderer in game.horse.visual.GetComponentsInChildren<Renderer>())if(renderer.enabled&&(renderer.name=="WarTail"||renderer.name.StartsWith("BezierCurve.005"))){renderer.enabled=false;closeOccluders.Add(renderer);}
			BindSole();CreateHoof();if(brush)brush.SetActive(false);game.Toast("Noha je zvednutá. Háčkem tahej v drážkách vedle střelky.",5);
		}
		/// <summary>
		/// Finds the mesh vertices on the bottom of the selected hoof; LateUpdate places the
		/// overlay from their baked positions.
		/// </summary>
		private void BindSole()
		{
			// soleRest holds every vertex's bind-pose position in the visual's local space;
			// LateUpdate uses it to split the sole into toe and heel and to measure its footprint.
			var mesh=bodyRenderer.sharedMesh;var vertices=mesh.vertices;var normals=mesh.normals;soleRest=new Vector3[vertices.Length];var candidates=new List<int>();
			var rootRest=game.horse.HoofRestPosition(selectedAnchor);float lowest=float.MaxValue;
			// The exact sole of the mapped low-poly model: no parametric approximation.
			for(int i=0;i<vertices.Length;i++){var local=game.horse.visual.transform.InverseTransformPoint(bodyRenderer.transform.TransformPoint(vertices[i]));soleRest[i]=local;if(local.y<0.16f&&Mathf.Abs(local.x-rootRest.x)<0.19f&&Mathf.Abs(local.z-rootRest.z)<0.30f){candidates.Add(i);lowest=Mathf.Min(lowest,local.y);}}
			// The first choice is vertices within 0.035 of the lowest one whose normals point
			// down.
			var bound=new List<int>();foreach(var i in candidates){var normal=game.horse.visual.transform.InverseTransformDirection(bodyRenderer.transform.TransformDirection(normals[i]));if(soleRest[i].y<lowest+.035f&&normal.y<-.2f)bound.Add(i);}
			// If normals give fewer than 3, any candidate within 0.025 of the lowest is used
			// instead.
			if(bound.Count<3){bound.Clear();foreach(var i in candidates)if(soleRest[i].y<lowest+.025f)bound.Add(i);}
			// Three vertices are the least that give a centre, an orientation and a footprint, so
			// fewer throws and the selection is left unfinished.
			soleVertices=bound.ToArray();if(soleVertices.Length<3)throw new System.InvalidOperationException("Chybí spodní plocha kopyta "+selected);
			if(game.profile.transient)Debug.Log("SOLE_BOUND hoof="+selected+" vertices="+soleVertices.Length+" bottom="+lowest);
		}
		public void Lower()
		{
			// Can run when no hoof is selected; everything is null-checked. hoofPixels is kept so
			// the hoof's progress survives.
			selected=-1;selectedAnchor=null;
			foreach(var r in closeOccluders)if(r)r.enabled=true;closeOccluders.Clear();
			if(game&&game.horse)game.horse.LowerHoof();
			if(hoofDetail)Object.Destroy(hoofDetail);if(pick)Object.Destroy(pick);
			if(careLight)Object.Destroy(careLight.gameObject);
			if(hoofDirt)Object.Destroy(hoofDirt);picking=false;
			foreach(var asset in hoofAssets)Object.Destroy(asset);hoofAssets.Clear();
		}
		private void CreateHoof()
		{
			// Root scale 0.28 is only a start; LateUpdate resizes and places the root every frame.
			hoofDetail=new GameObject("Detail zvednutého kopyta");var root=hoofDetail.transform;root.localScale=Vector3.one*.28f;
			var authoredSole=Resources.Load<Texture2D>("Art/HoofSoleReal");
			var wall=Mat("Rohovina",Catalog.Hex("#76684e"),.18f);
			// Uses the authored sole texture if it loads, otherwise a fallback texture.
			var sole=Mat("Chodidlo kopyta",Color.white,.13f);sole.mainTexture=authoredSole?authoredSole:Resources.Load<Texture2D>("Art/HoofSole");var frog=Mat("Střelka",Catalog.Hex("#686253"),.2f);var line=Mat("Bílá čára",Catalog.Hex("#a99a7b"),.12f);
			// Scale -1 with offset 1 flips V on the sole material only; the dirt overlay's
			// material does not flip it.
			sole.mainTextureScale=new Vector2(1,-1);sole.mainTextureOffset=new Vector2(0,1);
			const int points=80;var v=new List<Vector3>();var u=new List<Vector2>();var tris=new List<int>();
			// 13 rings of 81 points; the last point repeats the first so UVs close the seam
			// without wrapping. Ring 0 collapses to the centre.
			for(int ring=0;ring<=12;ring++)for(int i=0;i<=points;i++)
			{
				float f=ring/12f;float angle=i*Mathf.PI*2/points;var uv=new Vector2(.5f+Mathf.Cos(angle)*.5f*f,.5f+Mathf.Sin(angle)*.5f*f);
				// An elliptical dome with semi-axes 0.44 and 0.57, 0.035 high at the centre and 0
				// at the rim. With the authored texture, frog UVs are sunk 0.014 to form the
				// groove.
				v.Add(new Vector3(Mathf.Cos(angle)*.44f*f,Mathf.Sin(angle)*.57f*f,.035f*(1-f*f)-(authoredSole&&Frog(uv)?.014f:0)));
				u.Add(uv);
				// Joins each point to the ring inside it with two triangles; ring 0 has no inner
				// ring.
				if(ring>0&&i<points){int a=ring*(points+1)+i;tris.AddRange(new[]{a-(points+1),a+1,a,a-(points+1),a-points,a+1});}
			}
			// The sole gets a MeshCollider so Pick's raycast returns hit.textureCoord in the same
			// UV space as the mud mask.
			var soleMesh=new Mesh();soleMesh.SetVertices(v);soleMesh.SetUVs(0,u);soleMesh.SetTriangles(tris,0);soleMesh.RecalculateNormals();var soleObject=new GameObject("Chodidlo");soleObject.transform.SetParent(root,false);soleObject.AddComponent<MeshFilter>().sharedMesh=soleMesh;soleObject.AddComponent<MeshRenderer>().sharedMaterial=sole;soleCollider=soleObject.AddComponent<MeshCollider>();soleCollider.sharedMesh=soleMesh;
			// A thin connected wall and lower border. The central frog groove is not cut.
			var outline=new List<Vector3>();for(int i=0;i<=points;i++){float angle=i*Mathf.PI*2/points;outline.Add(new Vector3(Mathf.Cos(angle)*.43f,Mathf.Sin(angle)*.56f,-.008f));}
			// Beams along an ellipse slightly inside the sole's rim, set 0.008 behind the surface.
			for(int i=1;i<outline.Count;i++)Countryside.Beam("Rohový okraj",outline[i-1],outline[i],.026f,wall,root);
			for(int i=0;i<points;i++)
			{
				float a=i*Mathf.PI*2/points,b=(i+1)*Mathf.PI*2/points;
				Countryside.Beam("Bílá čára",new Vector3(Mathf.Cos(a)*.395f,Mathf.Sin(a)*.52f,-.009f),new Vector3(Mathf.Cos(b)*.395f,Mathf.Sin(b)*.52f,-.009f),.009f,line,root);
			}
			
			// Only the synthetic fallback needs the parametric anatomical frog; the
			// authored hoof already contains a finished frog and groove.
			if(!authoredSole)
			{
			var frogVertices=new List<Vector3>();var frogTriangles=new List<int>();
			for(int y=0;y<21;y++)for(int x=0;x<9;x++)
			{
				// A 21 by 9 grid tapering from 0.105 wide at y=0.32 to 0.006 at y=-0.32, raised
				// toward -z in a sine arch along its length.
				float t=y/20f,s=x/4f-1,width=Mathf.Lerp(.105f,.006f,t);
				frogVertices.Add(new Vector3(s*width,Mathf.Lerp(.32f,-.32f,t),-.017f-.035f*(1-s*s)*Mathf.Sin((t*.8f+.1f)*Mathf.PI)));
				// Two triangles per grid cell; row stride is 9, so a-10 is the diagonal neighbour.
				if(y>0&&x>0){int a=y*9+x;frogTriangles.AddRange(new[]{a-10,a,a-1,a-10,a-9,a});}
			}
			var frogMesh=new Mesh();frogMesh.SetVertices(frogVertices);frogMesh.SetTriangles(frogTriangles,0);frogMesh.RecalculateNormals();var frogObject=new GameObject("Anatomická střelka");frogObject.transform.SetParent(root,false);frogObject.AddComponent<MeshFilter>().sharedMesh=frogMesh;frogObject.AddComponent<MeshRenderer>().sharedMaterial=frog;hoofAssets.Add(frogMesh);foreach(int side in new[]{-1,1})Shape("Patkový polštář",PrimitiveType.Sphere,new Vector3(side*.075f,.26f,-.025f),new Vector3(.13f,.17f,.075f),frog,root);
			}
			
			// Mud lies only inside the round a^2+b^2<0.76 and outside the frog. It scales with
			// 1-hooves/110, so even a profile at 100 starts with about 9% of full mud. The noise
			// offset by selected*7 gives each hoof a different pattern, and Max(1,...) keeps the
			// later division non-zero.
			if(hoofPixels[selected]==null){hoofPixels[selected]=new Color[Size*Size];float left=0;for(int y=0;y<Size;y++)for(int x=0;x<Size;x++){Vector2 uv=new Vector2(x/(Size-1f),y/(Size-1f));float a=(uv.x-.5f)*2,b=(uv.y-.5f)*2;float d=Mathf.PerlinNoise(x*.08f+selected*7,y*.08f+13);float mud=a*a+b*b<.76f&&!Frog(uv)?Mathf.Clamp01((d-.25f)*2.5f)*(1-game.profile.hooves/110):0;hoofPixels[selected][y*Size+x]=new Color(.19f+d*.07f,.13f+d*.045f,.065f+d*.025f,mud);left+=mud;}hoofInitial[selected]=Mathf.Max(1,left);}
			// Progress starts from the stored mask, so returning to a half-cleaned hoof shows its
			// earlier progress.
			float remaining=0;foreach(var p in hoofPixels[selected])remaining+=p.a;game.careProgress=Mathf.Lerp(hoofStart,1,1-remaining/hoofInitial[selected]);
			// The mud overlay reuses the sole mesh, pushed 0.014 along local -z, the side facing
			// the camera.
			hoofDirt=new Texture2D(Size,Size,TextureFormat.RGBA32,false);hoofDirt.SetPixels(hoofPixels[selected]);hoofDirt.Apply(false);var dirtMaterial=new Material(Resources.Load<Shader>("HoofMud"));dirtMaterial.name="Odstraňovaná špína";dirtMaterial.mainTexture=hoofDirt;var dirtObject=new GameObject("Hlína kolem střelky");dirtObject.transform.SetParent(root,false);dirtObject.transform.localPosition=Vector3.back*.014f;dirtObject.AddComponent<MeshFilter>().sharedMesh=soleMesh;dirtObject.AddComponent<MeshRenderer>().sharedMaterial=dirtMaterial;
			// Simple held hoof tool.
			pick=new GameObject("Kopytní háček v ruce");var wood=Mat("Rukojeť háčku",Catalog.Hex("#784f30"),.15f);Shape("Rukojeť",PrimitiveType.Capsule,new Vector3(.04f,.065f,0),new Vector3(.022f,.07f,.022f),wood,pick.transform);
			var steel=Mat("Ocel háčku",Catalog.Hex("#939c9a"),.7f);Countryside.Beam("Dřík háčku",new Vector3(.04f,.02f,0),new Vector3(.01f,-.045f,0),.003f,steel,pick.transform);Countryside.Beam("Zahnutá špička",new Vector3(.01f,-.045f,0),Vector3.zero,.003f,steel,pick.transform);pick.SetActive(false);
			hoofAssets.AddRange(new Object[]{wall,sole,frog,line,soleMesh,dirtMaterial,wood,steel});
			// Layer 9 matches the light's culling mask below, so the extra light affects only the
			// overlay and the pick.
			foreach(var tr in hoofDetail.GetComponentsInChildren<Transform>())tr.gameObject.layer=9;foreach(var tr in pick.GetComponentsInChildren<Transform>())tr.gameObject.layer=9;
			var lightObject=new GameObject("Světlo pro detail kopyta");careLight=lightObject.AddComponent<Light>();careLight.type=LightType.Point;careLight.range=2f;careLight.intensity=1.4f;careLight.renderMode=LightRenderMode.ForcePixel;careLight.color=new Color(1,.95f,.84f);careLight.cullingMask=1<<9;careLight.shadows=LightShadows.None;
		}
		public void Pick(Ray ray,bool held,Vector2 pointer)
		{
			// Does nothing until Select has built the overlay and its collider.
			if(!HoofView||!soleCollider)return;
			if(!soleCollider.Raycast(ray,out RaycastHit hit,5)){picking=false;pick.SetActive(false);return;}
			pick.SetActive(true);pick.transform.position=hit.point+hit.normal*.007f;pick.transform.rotation=Quaternion.LookRotation(-hit.normal);
			// Pressing on the frog shows a warning and breaks the stroke, so the next erase needs
			// a fresh movement.
			if(held&&Frog(hit.textureCoord)){game.Toast("Střelku vynech. Čisti opatrně drážky po jejích stranách.",1.3f);picking=false;return;}
			if(held&&picking&&Vector2.Distance(pointer,previousPick)>1.2f)
			{Color[] colors=hoofPixels[selected];LastRemoved=Erase(colors,hit.textureCoord,.043f,true,Time.deltaTime*14);hoofDirt.SetPixels(colors);hoofDirt.Apply(false);
				float remaining=0;foreach(var p in colors)remaining+=p.a;float cleaned=1-remaining/hoofInitial[selected];
				// A hoof counts as done above 94% cleaned, and this is re-checked on every stroke.
				// Profile hooves add 0..1 per hoof times 25: hooves never opened add hoofStart,
				// done ones add 1, others Lerp(hoofStart,1,cleaned). Example: hoofStart 0.4 with
				// one done hoof gives (1+3*0.4)*25=55.
				game.hoovesDone[selected]=cleaned>.94f;float all=0;for(int i=0;i<4;i++){if(hoofPixels[i]==null){all+=hoofStart;continue;}float r=0;foreach(var p in hoofPixels[i])r+=p.a;float c=1-r/hoofInitial[i];all+=c>.94f?1:Mathf.Lerp(hoofStart,1,c);}game.profile.hooves=Mathf.Clamp(all*25,0,100);game.careProgress=game.hoovesDone[selected]?1:Mathf.Lerp(hoofStart,1,cleaned);
				if(game.hoovesDone[selected])game.Toast("Kopyto je čisté. Můžeš nohu vrátit a vybrat další.",4);
			}
			picking=held;previousPick=pointer;
		}
		/// <summary>
		/// Runs after animation each frame, so the overlay follows the lifted hoof's current pose.
		/// </summary>
		private void LateUpdate()
		{
			if(!HoofView||!hoofDetail)return;
			if(soleVertices==null||soleVertices.Length<3)return;
			
			// Rebakes twice as often as while brushing, since the overlay is viewed up close.
			if(Time.time-lastBake>.07f)BakeBody();
			var v=bakedBody.vertices;var n=bakedBody.normals;Vector3 center=Vector3.zero,worldFront=Vector3.zero,worldBack=Vector3.zero,worldForward=Vector3.zero;int back=0,front=0;
			// Rest-pose footprint of the sole, used below to split toe from heel and to size the
			// overlay.
			float minZ=float.MaxValue,maxZ=float.MinValue,minX=float.MaxValue,maxX=float.MinValue;foreach(int i in soleVertices){minZ=Mathf.Min(minZ,soleRest[i].z);maxZ=Mathf.Max(maxZ,soleRest[i].z);minX=Mathf.Min(minX,soleRest[i].x);maxX=Mathf.Max(maxX,soleRest[i].x);}
			// Sums baked positions and normals; the back and front quarters by rest z give a
			// heel-to-toe direction that follows the pose.
			foreach(int i in soleVertices){var p=bodyCollider.transform.TransformPoint(v[i]);center+=p;worldForward+=bodyCollider.transform.TransformDirection(n[i]);if(soleRest[i].z<Mathf.Lerp(minZ,maxZ,.25f)){worldBack+=p;back++;}if(soleRest[i].z>Mathf.Lerp(minZ,maxZ,.75f)){worldFront+=p;front++;}}
			// If one quarter is empty, or the normals cancel and leave a near-zero vector after
			// Normalize, the hoof's pose rotation gives the direction instead.
			center/=soleVertices.Length;worldForward.Normalize();Vector3 heelward=back>0&&front>0?worldBack/back-worldFront/front:game.horse.HoofPoseRotation(selectedAnchor)*Vector3.back;if(worldForward.sqrMagnitude<.5f)worldForward=game.horse.HoofPoseRotation(selectedAnchor)*Vector3.down;
			// The largest offset of any sole vertex along the normal, so the overlay sits 0.018
			// beyond the most protruding point instead of sinking into the mesh.
			float inset=0;foreach(int i in soleVertices){var p=bodyCollider.transform.TransformPoint(v[i])-center;inset=Mathf.Max(inset,Vector3.Dot(p,worldForward));}
			// Local -z faces outward from the sole and local +y points toward the heel, where the
			// fallback frog is widest.
			hoofDetail.transform.position=center+worldForward*(inset+.018f);hoofDetail.transform.rotation=Quaternion.LookRotation(-worldForward,heelward);
			// The disc is 0.88 by 1.14 units (twice 0.44 and 0.57), so these ratios make it cover
			// the sole's footprint, clamped to 0.18..0.32.
			Vector3 bodyScale=game.horse.visual.transform.lossyScale;hoofDetail.transform.localScale=new Vector3(Mathf.Clamp((maxX-minX)*bodyScale.x/.88f,.18f,.32f),Mathf.Clamp((maxZ-minZ)*bodyScale.z/1.14f,.18f,.32f),.28f);
			// Keeps the light 0.4 from the hoof toward the camera and 0.15 above it.
			if(careLight)careLight.transform.position=hoofDetail.transform.position+(game.cameraRig.transform.position-hoofDetail.transform.position).normalized*.4f+Vector3.up*.15f;
		}
		public void HideBrush()
		{
			if(brush)brush.SetActive(false);brushing=false;
		}
		// Deterministic geometry test: a ray is fired along the normal of an actual visible coat vertex,
		// exercising Collider.Raycast, the exact low-poly triangle UV and the writable soil texture.
		
		public bool VerifyBrushStroke()
		{
			// Rebakes at once so the collider matches the pose right now, not the last timed bake.
			EnsureBody();BakeBody();var vertices=bakedBody.vertices;var normals=bakedBody.normals;var uvs=bodyRenderer.sharedMesh.uv;
			for(int i=0;i<vertices.Length;i++)
			{
				int u=Mathf.Clamp((int)(uvs[i].x*Size),0,Size-1),y=Mathf.Clamp((int)(uvs[i].y*Size),0,Size-1);
				// Skips vertices whose coat pixel has less than 0.2 dirt, since brushing them
				// could remove nothing.
				if(coatPixels[y*Size+u].r<.2f)continue;
				Vector3 point=bodyCollider.transform.TransformPoint(vertices[i]),normal=bodyCollider.transform.TransformDirection(normals[i]);
				Ray ray=new Ray(point+normal*.25f,-normal);
				// Uses only vertices whose normal faces the camera within about 63 degrees.
				if(Vector3.Dot(normal,(game.cameraRig.transform.position-point).normalized)<.45f)continue;
				// The first call starts the stroke and the second, 30 pixels further, erases. This
				// changes the real coat mask and profile, and returns true at the first vertex
				// where dirt was removed. LastRemoved is reset so a value left from brushing cannot
				// pass the test.
				LastRemoved=0;Brush(ray,true,new Vector2(900,420));Brush(ray,true,new Vector2(930,420));if(LastRemoved>0)return true;
			}
			return false;
		}
		public void VerifyHoofProtection()
		{
			// Works on a scratch mask, so the horse's real hoof masks are untouched.
			var pixels=new Color[Size*Size];for(int i=0;i<pixels.Length;i++)pixels[i]=new Color(.2f,.1f,.05f,1);
			// uv (0.5,0.5) lies on the frog (see Frog), so Erase must return 0 at once.
			if(Erase(pixels,new Vector2(.5f,.5f),.05f,true,1)!=0)throw new System.InvalidOperationException("The frog must be protected from the pick.");
			// uv (0.75,0.5) gives x=0.5, outside the frog, so some dirt must come off.
			if(Erase(pixels,new Vector2(.75f,.5f),.05f,true,1)<=0)throw new System.InvalidOperationException("The lateral groove could not be cleaned.");
		}
		public bool VerifyPickStroke()
		{
			// Returns false without a lifted hoof; the log line records the overlay's pose.
			if(!HoofView)return false;Debug.Log("SOLE_POSE hoof="+selected+" root="+hoofDetail.transform.position+" anchor="+selectedAnchor.position+" forward="+hoofDetail.transform.forward+" camera="+game.cameraRig.transform.position+" body="+bodyRenderer.transform.lossyScale+" bounds="+bakedBody.bounds);
			// Throws if the overlay drifted more than 0.55 from the hoof anchor.
			if(Vector3.Distance(hoofDetail.transform.position,selectedAnchor.position)>.55f)throw new System.InvalidOperationException("Chodidlo se oddělilo od kopyta.");
			
			Vector3 toCamera=hoofDetail.transform.position-game.cameraRig.transform.position;
			// Throws if the body mesh lies between the camera and the overlay's centre.
			if(bodyCollider.Raycast(new Ray(game.cameraRig.transform.position,toCamera.normalized),out var cameraHit,toCamera.magnitude-.025f))
				throw new System.InvalidOperationException("Noha zakrývá střed čištěného chodidla.");
			// This local point maps to about uv (0.77,0.51), outside the frog, so the test stroke
			// lands on cleanable sole.
			Vector3 point=hoofDetail.transform.TransformPoint(new Vector3(.2376f,.0114f,.024794f));
			// LastRemoved is reset so a value left from brushing cannot pass the test; the two
			// calls start a stroke and then erase, as in VerifyBrushStroke.
			Vector3 back=-hoofDetail.transform.forward;Ray ray=new Ray(point+back*.25f,-back);LastRemoved=0;Pick(ray,true,new Vector2(1170,520));Pick(ray,true,new Vector2(1194,520));
			return LastRemoved>0;
		}
	}
}
