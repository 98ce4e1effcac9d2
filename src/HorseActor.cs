/*
 * Builds and drives a ridable horse. Initialize picks a model index; CreateModel instantiates the
 * art, registers its legacy gait clips and records every bone's rest pose; ApplyLook then
 * re-materials the model and rebuilds tack and rider from the profile. Each frame Update turns
 * keys, or SetPace and Steer calls, into a smoothed speed and yaw, moves the horse through
 * MoveWithCollisions onto the terrain height, advances any jump and picks the gait clip, which
 * also times the hoof sounds. LateUpdate runs after that to pin the rider to the saddle or driving
 * seat, sync the rider clip to the horse clip and redraw the reins. The rest poses in restBones
 * are shared by bone attachments, boot placement and the hoof queries, so they must be captured
 * before ApplyLook runs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Podkova {
  /// <summary>
  /// Animal and rider: Procedural model with controlled walk/trot/gallop/jump cycles.
  /// It has a collider, handles steering/acceleration, stirrups, and turn sideways.
  /// </summary>
  public class HorseActor : MonoBehaviour {
    /// <summary>
    /// Update does nothing while this is null. Its colour and shape choices are used directly as
    /// array indices, so each must stay within the length of the array it indexes.
    /// </summary>
    public RiderProfile profile;
    /// <summary>
    /// Index into the six-entry asset table. 0 and 1 load the same asset, and 1 is also narrowed in
    /// ApplyLook. 4 switches to other leg bone names, seat heights and the War materials.
    /// </summary>
    public int modelIndex = 1;
    /// <summary>
    /// visual is the instantiated model. tack and rider are children of it and are rebuilt on every
    /// ApplyLook.
    /// </summary>
    public GameObject visual, tack, rider;
    /// <summary>
    /// Legacy Animation that plays the horse clips registered in CreateModel.
    /// </summary>
    private Animation animationPlayer;
    /// <summary>
    /// These are set again on every ApplyLook. PrepareFittedMaterials sets leather, padMat and
    /// bootMat first; BuildTack then replaces them when the model has no fitted tack.
    /// </summary>
    private Material leather, padMat, maneMat, styledManeMat, skinMat, jacketMat, trouserMat, bootMat, helmetMat;
    private Material fittedBridle, fittedLining, fittedMetal;
    /// <summary>
    /// Kept so that ApplyLook can pass it again to the materials it recreates.
    /// </summary>
    private Texture2D dirtMask;
    private AudioSource hoofAudio;
    private AudioClip hoofClip;
    /// <summary>
    /// speed is the smoothed forward speed in units per second. jumpHeight is the visual lift of
    /// the current jump. turn is the last steering input, clamped to -1..1.
    /// </summary>
    public float speed, jumpHeight, turn;
    /// <summary>
    /// controls enables keyboard input, movement, terrain tilt and hoof sounds. Without it, speed
    /// eases to zero.
    /// </summary>
    public bool mounted, moving, controls;
    /// <summary>
    /// Heading in degrees about world up. Steer and Teleport write it straight into the rotation.
    /// </summary>
    public float yaw;
    private float gaitTime;
    /// <summary>
    /// jumpTime is -1 while grounded and otherwise counts seconds since takeoff. Jump overwrites
    /// the duration and peak from the gate height.
    /// </summary>
    private float jumpTime = -1, jumpDuration = 1.32f, jumpPeak = .55f;
    /// <summary>
    /// targetSpeed is the value that speed eases toward.
    /// </summary>
    private float targetSpeed, hoofTime;
    /// <summary>
    /// contactGait is the clip key whose hoof contacts are being tracked. currentClip is the clip
    /// name last started; clearing it forces a fresh crossfade.
    /// </summary>
    private string contactGait = "", currentClip = "";
    /// <summary>
    /// Key, not clip name, of the horse clip last requested through Play. LateUpdate reuses it to
    /// choose the rider clip.
    /// </summary>
    public string ActiveClipKey { get; private set; } = "Idle";
    /// <summary>
    /// Normalized clip phase from the previous frame. It is used to detect contact points crossed
    /// since then.
    /// </summary>
    private float lastContactPhase;
    private bool landingPlayed;
    /// <summary>
    /// Maps keys such as Walk or Hoof2 to the clip names registered on the Animation.
    /// </summary>
    private readonly Dictionary<string, string> clips = new Dictionary<string, string>();
    /// <summary>
    /// Recoloured coat materials, cached per coat index so repeated ApplyLook calls reuse the same
    /// texture.
    /// </summary>
    private readonly Dictionary<int, Material> coats = new Dictionary<int, Material>();
    /// <summary>
    /// Hoof held up for care, or -1 for none. While set, Update plays that hoof clip instead of a
    /// gait.
    /// </summary>
    public int careHoof = -1;
    /// <summary>
    /// Objects that AttachRest has reparented to bones. They sit outside tack, so ApplyLook
    /// destroys them separately.
    /// </summary>
    private readonly List<GameObject> boneAttachments = new List<GameObject>();
    /// <summary>
    /// Each bone's transform relative to the visual root, captured in the pose the model loads in.
    /// </summary>
    private readonly Dictionary<Transform, Matrix4x4> restBones = new Dictionary<Transform, Matrix4x4>();
    private Vector3 visualBase;
    private Countryside world;
    /// <summary>
    /// Position at the start of the current frame, before any movement.
    /// </summary>
    public Vector3 lastPosition;

    /// <summary>
    /// Fraction of the jump completed, from 0 at takeoff to 1 at landing, or -1 when grounded.
    /// </summary>
    public float JumpPhase => jumpTime < 0 ? -1 : jumpTime / jumpDuration;
    public bool Airborne => jumpTime >= 0;
    /// <summary>
    /// Display label for the current speed. The thresholds match the clip choice in Update; for
    /// example, speed 4 gives the third label and the Trot clip.
    /// </summary>
    public string Gait => speed < .3f ? "Stůj" : speed < 2.9f ? "Krok" : speed < 5.5f ? "Klus" : speed < 8.8f ? "Cval" : "Trysk";
    /// <summary>
    /// Height the horse clears: the lift plus up to .58 more. The extra ramps in from phase .10 to
    /// .32 and out from .61 to .79, so at phase .5 a peak of .55 gives 1.13.
    /// </summary>
    public float JumpClearance => jumpHeight + (Airborne ? .58f * Mathf.Clamp01((JumpPhase - .10f) / .22f) * Mathf.Clamp01((.79f - JumpPhase) / .18f) : 0);
    /// <summary>
    /// Half the distance covered during the jump, plus .2, and never less than 2. At speed 7 over a
    /// 1.0 gate the duration is about 1.11 s, giving 7 × 1.11 × .5 + .2 ≈ 4.09.
    /// </summary>
    public float RecommendedTakeoffDistance(float height) => Mathf.Max(2f, speed * JumpDurationFor(height) * .5f + .2f);

    /// <summary>
    /// Lift at the top of the arc for a given gate height, kept within .48–.88. A .75 gate gives
    /// .28 + .315 = .595.
    /// </summary>
    static float PeakFor(float height) => Mathf.Clamp(.28f + height * .42f, .48f, .88f);
    /// <summary>
    /// Ballistic flight time 2√(2h/g), divided by .68, which is the share of the jump during which
    /// Update lifts the horse (phase .16 to .84). A .75 gate gives about .697 / .68 ≈ 1.02 s; the
    /// result is clamped to .95–1.25.
    /// </summary>
    static float JumpDurationFor(float height) => Mathf.Clamp(2f * Mathf.Sqrt(2f * PeakFor(height) / 9.81f) / .68f, .95f, 1.25f);
    /// <summary>
    /// Materials for War-prefixed surfaces, cached by part name and colour choice.
    /// </summary>
    private readonly Dictionary<string, Material> warSurfaces = new Dictionary<string, Material>();
    /// <summary>
    /// Materials made by Material, by name.
    /// </summary>
    private readonly Dictionary<string, Material> looks = new Dictionary<string, Material>();

    /// <summary>
    /// True when the loaded model has any Fitted-prefixed child. BuildTack then builds no
    /// procedural saddle or bridle.
    /// </summary>
    public bool FittedTack { get; private set; }

    /// <summary>
    /// CreateModel must run before ApplyLook, which needs visual and the rest poses. MakeHoofSound
    /// must run before any gait or jump plays the hoof clip. The profile's model is clamped to 0–5
    /// and falls back to 1 when its asset is absent.
    /// </summary>
    public void Initialize(RiderProfile p, Countryside terrain) { profile = p; world = terrain; modelIndex = Mathf.Clamp(p.model, 0, 5); if (!HasModel(modelIndex))modelIndex = 1; CreateModel(); MakeHoofSound(); ApplyLook(); }
    /// <summary>
    /// Indices below 2 always count as present; higher ones need the matching asset under Art. The
    /// index is clamped, so out-of-range values test entry 0 or 5.
    /// </summary>
    public bool HasModel(int index) => index < 2 || Resources.Load<GameObject>("Art/" + new[] { "Horse", "Horse", "HorseChi", "HorseAllGaits", "Warhorse", "HorseGameReady" }[Mathf.Clamp(index, 0, 5)]);
    /// <summary>
    /// The old tack and rider are children of visual and go with it. ApplyLook builds new ones for
    /// the new model.
    /// </summary>
    public void SelectModel(int index) { if (!HasModel(index)) return; modelIndex = index; if (visual) Destroy(visual); CreateModel(); ApplyLook(); }

    void CreateModel() {
      // Indices 0 and 1 share one asset. The same name is also the folder searched for clips
      // below.
      string asset = modelIndex < 2 ? "Horse" : new[] { "Horse", "Horse", "HorseChi", "HorseAllGaits", "Warhorse", "HorseGameReady" }[modelIndex];
      GameObject art = Resources.Load<GameObject>("Art/" + asset);
      if (art == null) throw new System.InvalidOperationException("Chybí model koně: " + asset);
      visual = Instantiate(art, transform); visual.name = "Kůň · " + asset;
      visual.transform.localPosition = Vector3.zero; visual.transform.localRotation = Quaternion.identity;
      // The animation clips for the horse are attached to the character
      animationPlayer = visual.GetComponentInChildren<Animation>();
      // The clips are registered as legacy clips, so a legacy Animation is added when the model
      // brings none.
      if (!animationPlayer) animationPlayer = visual.AddComponent<Animation>();
      // AlwaysAnimate keeps the gait running while the horse is off screen, so hoof timing and
      // bone-attached parts stay current.
      animationPlayer.cullingType = AnimationCullingType.AlwaysAnimate;
      // Clearing both forces the next Play to crossfade into a clip of the new model.
      currentClip = ""; clips.Clear();
      foreach (var clip in Resources.LoadAll<AnimationClip>("Art/" + asset)) {
        if (clip.name.StartsWith("__preview__")) continue;
        string n = clip.name.ToLowerInvariant();
        if (n.Contains("rear")) continue;
        // Each clip is bucketed by the first keyword found, in this order. A name such as
        // horse_hoof2_lift becomes Hoof2, from the single character after hoof. Anything unmatched
        // becomes Idle. A later clip with the same key replaces an earlier one.
        string key = n.Contains("hoof") ? "Hoof" + n.Substring(n.IndexOf("hoof") + 4, 1) : n.Contains("gallop") ? "Gallop" : n.Contains("canter") ? "Canter" : n.Contains("trot") ? "Trot" : n.Contains("walk") ? "Walk" : n.Contains("jump") ? "Jump" : "Idle";
        // Jump and hoof clips hold their last frame instead of looping.
        bool oneShot = key == "Jump" || key.StartsWith("Hoof");
        clip.legacy = true; clip.wrapMode = oneShot ? WrapMode.ClampForever : WrapMode.Loop; animationPlayer.AddClip(clip, clip.name);
        animationPlayer[clip.name].wrapMode = oneShot ? WrapMode.ClampForever : WrapMode.Loop; clips[key] = clip.name;
      }
      // Animators are disabled so they do not drive the same bones as the legacy Animation.
      foreach (var animator in visual.GetComponentsInChildren<Animator>()) animator.enabled = false;
      foreach (var renderer in visual.GetComponentsInChildren<Renderer>()) renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
      // Keeps skinned meshes drawn when animation moves them past their original bounds.
      foreach (var skinned in visual.GetComponentsInChildren<SkinnedMeshRenderer>()) skinned.updateWhenOffscreen = true;
      restBones.Clear();
      // Rest matrices are relative to the visual root, so they stay valid after ApplyLook rescales
      // it. AttachRest, boot placement and the hoof queries read them later.
      foreach (var bone in visual.GetComponentsInChildren<Transform>()) restBones[bone] = visual.transform.worldToLocalMatrix * bone.localToWorldMatrix;
      FittedTack = false; foreach (var child in visual.GetComponentsInChildren<Transform>())
        if (child.name.StartsWith("Fitted")) { FittedTack = true; break; }
      // Body collider for touching the horse
      var body = new GameObject("Srst"); body.transform.SetParent(visual.transform, false);
      // The box covers the barrel. HorseTouch with hoof -1 marks a body touch rather than a hoof.
      body.transform.localPosition = new Vector3(0, 1.08f, -.12f);
      var bodyCollider = body.AddComponent<BoxCollider>(); bodyCollider.size = new Vector3(.85f, 1.05f, 1.8f);
      body.AddComponent<HorseTouch>().hoof = -1;
      // One touch sphere per hoof, placed on bone HoofAnchor0–3 when the model has it. Otherwise
      // it goes at a fixed spot: even indices on the left, odd on the right, 0 and 1 at the front.
      for (int i = 0; i < 4; i++) {
        var hoof = new GameObject("Kopyto " + i); Transform anchor = FindBone("HoofAnchor" + i);
        hoof.transform.SetParent(anchor ? anchor : visual.transform, false);
        hoof.transform.localPosition = anchor ? Vector3.zero : new Vector3(i % 2 == 0 ? -.24f : .24f, .19f, i < 2 ? .57f : -.75f);
        hoof.AddComponent<SphereCollider>().radius = .16f; hoof.AddComponent<HorseTouch>().hoof = i;
      }
    }

    /// <summary>
    /// Builds a material whose shader depends on its name: cloth and tack names use TackDetail,
    /// everything else uses Standard, and cloth also sets _Fabric to 1. ApplyLook later matches
    /// renderers by these names, so renaming a call changes which slots get replaced. One material
    /// is made per name and recoloured on every call, so repeated ApplyLook calls reuse it.
    /// </summary>
    Material Material(string name, Color color, float smooth = .3f) {
      bool cloth = name.Contains("Pad") || name.Contains("jacket") || name.Contains("breeches") || name.Contains("Lining");
      bool tackMaterial = cloth ||
        (name.StartsWith("Equip") && !name.Contains("Hair")) || name.Contains("boots") || name.Contains("helmet") || name.Contains("kůže") || name.Contains("Uzdečka");
      if (!looks.TryGetValue(name, out var m)) looks[name] = m = new Material(tackMaterial ? Resources.Load<Shader>("TackDetail") : Shader.Find("Standard")) {
        name = name,enableInstancing = true};
      m.color = color; m.SetFloat("_Glossiness", smooth);
      if (cloth) m.SetFloat("_Fabric", 1);
      return m;
    }
    /// <summary>
    /// Returns one coat material per coat index. Index 0 uses the source texture as is. Other
    /// indices rebuild it from each pixel's grey level, mapping 0–1 to a shade of .32–1.15 of the
    /// tint; a pixel of grey .5 gets .735 of the tint. GetPixels requires the source texture to be
    /// readable.
    /// </summary>
    Material Coat() {
      if (coats.TryGetValue(profile.coat, out var cached)) return cached;
      var m = new Material(Resources.Load<Shader>("HorseCoat")) {
        name = "Srst",color = Color.white};
      m.SetFloat("_Glossiness", .24f); var source = Resources.Load<Texture2D>("Art/HorseCoat");
      if (profile.coat == 0) m.mainTexture = source;
      else {
        // Apply(true, true) rebuilds the mipmaps and then frees the CPU copy, so the recoloured
        // texture cannot be read back.
        var recolored = new Texture2D(source.width, source.height, TextureFormat.RGB24, true);
        var pixels = source.GetPixels(); Color tint = new[]{Color.white,new Color(.30f,.21f,.15f),
          new Color(.12f,.13f,.14f),new Color(.89f,.88f,.83f),new Color(.77f,.65f,.40f)}[profile.coat];
        for (int i = 0; i < pixels.Length; i++) { float l = pixels[i].grayscale,shade = Mathf.Lerp(.32f,1.15f,l);
          pixels[i] = new Color(tint.r * shade, tint.g * shade, tint.b * shade, 1); }
        recolored.SetPixels(pixels); recolored.Apply(true, true); m.mainTexture = recolored;
      }
      var normal = Resources.Load<Texture2D>("Art/HorseNormal");
      // The normal map is optional; without it the keyword stays off.
      if (normal) { m.SetTexture("_BumpMap",normal); m.SetFloat("_BumpScale",.32f); m.EnableKeyword("_NORMALMAP"); }
      m.SetTexture("_OcclusionMap", Resources.Load<Texture2D>("Art/HorseAO"));
      coats[profile.coat] = m; return m;
    }

    /// <summary>
    /// Re-dresses the current model from the profile. It swaps materials, toggles braid and harness
    /// renderers, then rebuilds tack and rider from scratch. It returns early until CreateModel has
    /// run.
    /// </summary>
    public void ApplyLook() {
      if (!visual) return;
      // Scale per breed index 0–3. Model 1 is narrowed further; for example, breed 1 becomes .87 ×
      // .89 ≈ .77 wide.
      Vector3 blockiness = new[]{new Vector3(1f,1f,1f),new Vector3(.87f,1.07f,1.05f),new Vector3(.95f,1.09f,1.04f),new Vector3(.97f,1.04f,1.04f)}[profile.breed];
      if (modelIndex == 1) blockiness = Vector3.Scale(blockiness, new Vector3(.89f, 1.04f, 1.02f));
      visual.transform.localScale = blockiness;
      maneMat = Material("Hříva", new[]{Color.white, new Color(.13f, .12f, .11f), new Color(.98f, .88f, .62f), new Color(.41f, .24f, .15f)}[profile.mane], .3f); maneMat.mainTexture = Resources.Load<Texture2D>("Art/HorseHair");
      // Standard-shader cutout mode for the hair texture, drawn in alpha-test queue 2450.
      maneMat.SetFloat("_Mode", 1); maneMat.SetFloat("_Cutoff", .36f); maneMat.EnableKeyword("_ALPHATEST_ON"); maneMat.renderQueue = 2450;
      styledManeMat = Material("EquipHair", new[]{Catalog.Hex("#6f563b"), Catalog.Hex("#211e1b"), Catalog.Hex("#dcca90"), Catalog.Hex("#78462d")}[profile.mane], .12f);
      if (modelIndex == 4 && profile.mane == 0) styledManeMat.color = Catalog.Hex("#211e1b");
      // Must run before the loop, which assigns the Equip materials this call creates.
      PrepareFittedMaterials();
      foreach (var renderer in visual.GetComponentsInChildren<Renderer>()) {
        // Renderers of the old tack and rider are skipped; both are destroyed further down.
        if (tack && renderer.transform.IsChildOf(tack.transform)) continue;
        if (rider && renderer.transform.IsChildOf(rider.transform)) continue;
        var materials = renderer.sharedMaterials;
        for (int m = 0; m < materials.Length; m++) {
          // Matching is by material name. The replacements carry names that still match: Equip
          // prefixes, War keys such as WarBody 2, Srst and Hříva. So a second ApplyLook after a
          // profile change still finds every slot.
          string nm = materials[m] ? materials[m].name : "";
          if (nm.StartsWith("EquipHair")) materials[m] = styledManeMat;
          else if (nm.StartsWith("EquipSaddle")) materials[m] = leather;
          else if (nm.StartsWith("EquipPad")) materials[m] = padMat;
          else if (nm.StartsWith("EquipBridle")) materials[m] = fittedBridle;
          else if (nm.StartsWith("EquipBoot")) materials[m] = bootMat;
          else if (nm.StartsWith("EquipLining")) materials[m] = fittedLining;
          else if (nm.StartsWith("EquipMetal")) materials[m] = fittedMetal;
          else if (nm.StartsWith("War")) {
            // The part is the text before the first space, so a cached name such as WarBody 2 maps
            // back to WarBody. Body follows coat, mane and tail follow mane, and any unlisted part
            // follows bridle.
            string part = nm.Split(' ')[0];
            int colorChoice = part == "WarBody" ? profile.coat : part == "WarMane" || part == "WarTail" ? profile.mane : part == "WarSaddle" ? profile.saddle : part == "WarPad" ? profile.pad : profile.bridle;
            materials[m] = WarSurface(part, colorChoice);
          }
          else if (nm.Contains("Body") || nm == "Srst") materials[m] = Coat();
          else if (nm.Contains("Mane") || nm == "Hříva") materials[m] = maneMat;
        }
        renderer.sharedMaterials = materials;
        // BezierCurve strands other than 005, and WarMane, show only with braid 0. The braid and
        // sport variants show with braid 1 and 2. The harness stays hidden until SetDrivingSeat
        // turns it on.
        if (renderer.name.StartsWith("BezierCurve") && !renderer.name.EndsWith("005")) renderer.enabled = profile.braid == 0;
        if (renderer.name == "WarMane") renderer.enabled = profile.braid == 0;
        if (renderer.name.StartsWith("StyledManeBraid")) renderer.enabled = profile.braid == 1;
        if (renderer.name.StartsWith("StyledManeSport")) renderer.enabled = profile.braid == 2;
        if (renderer.name.StartsWith("DrivingHarness")) renderer.enabled = false;
      }
      // Bone attachments live under bones rather than under tack, so they are removed here before
      // BuildTack adds new ones.
      foreach (var attachment in boneAttachments) if (attachment) Destroy(attachment);
      // BuildTack must come before BuildRider: the rein lines made for an imported rider are
      // parented to tack.
      boneAttachments.Clear(); if (tack) Destroy(tack); if (rider) Destroy(rider); BuildTack(); BuildRider(); riderHome = rider.transform.localPosition;
      // The new rider and the blend shapes start from defaults, so the mount state is applied
      // again. The dirt mask is likewise reapplied to the new materials.
      SetMounted(mounted);
      if (dirtMask) SetDirtMask(dirtMask);
    }

    /// <summary>
    /// Returns one material per part and choice, but its textures and tints are rewritten on every
    /// call, so a cached material still follows the latest profile. _SurfaceRegion selects mask
    /// region 0–5. _Recolors flags which of coat, mane, saddle and bridle differ from choice 0.
    /// </summary>
    Material WarSurface(string part, int choice) {
      string key = part + " " + choice;
      if (!warSurfaces.TryGetValue(key, out var material)) material = new Material(Resources.Load<Shader>("HorseSurface")) {
          name = key,enableInstancing = true};
      material.mainTexture = Resources.Load<Texture2D>("Art/Warhorse_BaseColor");
      material.SetTexture("_BumpMap", Resources.Load<Texture2D>("Art/Warhorse_Normal"));
      material.SetTexture("_MetalMap", Resources.Load<Texture2D>("Art/Warhorse_MetalRough"));
      material.SetTexture("_EquipmentMask", Resources.Load<Texture2D>("Art/Warhorse_Regions"));
      material.SetFloat("_SurfaceRegion", part == "WarBody" ? 0 : part == "WarMane" || part == "WarTail" ? 1 : part == "WarSaddle" ? 2 : part == "WarPad" ? 3 : part == "WarBridle" ? 4 : 5);
      Color color = Color.white;
      // These arrays are indexed by the choice, so coat must be 0–4 and mane, saddle and bridle
      // 0–3.
      if (part == "WarBody") color = new[]{Color.white,Catalog.Hex("#503422"),Catalog.Hex("#24282c"),Catalog.Hex("#d8d5ca"),Catalog.Hex("#b99960")}[choice];
      else if (part == "WarMane" || part == "WarTail") color = new[]{Color.white,Catalog.Hex("#1d1b19"),Catalog.Hex("#dac184"),Catalog.Hex("#815032")}[choice];
      else if (part == "WarPad") color = Catalog.PadColors[choice];
      else color = new[]{Catalog.Hex("#503324"),Catalog.Hex("#181e1b"),Catalog.Hex("#542731"),Catalog.Hex("#202d39")}[choice];
      material.color = color;
      material.SetColor("_BodyTint", new[]{Color.white,Catalog.Hex("#503422"),Catalog.Hex("#24282c"),Catalog.Hex("#d8d5ca"),Catalog.Hex("#b99960")}[profile.coat]);
      material.SetColor("_HairTint", new[]{Color.white,Catalog.Hex("#1d1b19"),Catalog.Hex("#dac184"),Catalog.Hex("#815032")}[profile.mane]);
      Color[] leather = new[]{Catalog.Hex("#503324"), Catalog.Hex("#181e1b"), Catalog.Hex("#542731"), Catalog.Hex("#202d39")};
      material.SetColor("_SaddleTint", leather[profile.saddle]);
      material.SetColor("_PadTint", Catalog.PadColors[profile.pad]);
      material.SetColor("_BridleTint", leather[profile.bridle]);
      material.SetVector("_Recolors", new Vector4(profile.coat==0?0:1, profile.mane==0?0:1, profile.saddle==0?0:1, profile.bridle==0?0:1));
      material.SetFloat("_Glossiness", part == "WarPad" ? .10f : .28f);
      warSurfaces[key] = material; return material;
    }

    /// <summary>
    /// Shape helper. Without a parent the piece goes under tack, so tack must already exist.
    /// </summary>
    GameObject Part(string name, PrimitiveType type, Vector3 p, Vector3 size, Material m, Transform parent = null) {
      return Countryside.Shape(name, type, p, size, m, parent ? parent : tack.transform, false);
    }
    // A thin strap between two points (reins, straps).
    void Strap(string name, Vector3 a, Vector3 b, float r, Material m, Transform parent = null) {
      Countryside.Beam(name, a, b, r, m, parent ? parent : tack.transform);
    }

    /// <summary>
    /// Creates a fresh tack root under the model. Fitted models stop after that. Model 4 skips pad,
    /// saddle and bridle but, like the others, gets leg boots and braid bobbles.
    /// </summary>
    void BuildTack() {
      tack = new GameObject("Jezdecká výstroj");
      tack.transform.SetParent(visual.transform, false);
      // The fitted model already includes a rigged saddle, pad, bridle, breast girth and boot layers.
      if (FittedTack) return;
      // Replaces the leather and padMat set by PrepareFittedMaterials with versions for the
      // procedural tack.
      leather = Material("Sedlová kůže", new[]{Catalog.Hex("#3b251b"), Catalog.Hex("#171b1b"), Catalog.Hex("#532b32"), Catalog.Hex("#293843")}[profile.saddle], .35f);
      padMat = Material("Podsedlová dečka", Catalog.PadColors[profile.pad], .1f); padMat.mainTexture = Resources.Load<Texture2D>("Art/PadQuilt");
      // Even bridle choices get the brown strap colour; odd ones get the dark colour.
      var strapMat = Material("Uzdečka", profile.bridle % 2 == 0 ? Catalog.Hex("#30231a") : Catalog.Hex("#151b1b"), .3f);
      if (modelIndex != 4) {
      // The pad is draped over the back and has an edging line
      SaddlePad();
      // Saddle flaps, stirrup leathers and stirrups on both sides.
      for (int side = -1; side <= 1; side += 2) {
        // side runs -1 then 1, mirroring each piece across the spine.
        Part("Bočnice sedla", PrimitiveType.Sphere, new Vector3(side * .34f, 1.37f, -.11f), new Vector3(.12f, .4f, .54f), leather).transform.localRotation = Quaternion.Euler(15, 0, side * -10);
        Strap("Třmenový řemen", new Vector3(side*.39f,1.47f,-.07f),new Vector3(side*.43f,.9f,-.03f),.014f,leather);
        Strap("Třmen", new Vector3(side*.35f,.88f,-.03f),new Vector3(side*.54f,.88f,-.03f),.018f,world.metal);
      }
      // High cantle, rear and front arch, bridle placed according to the head
      Part("Posedlí", PrimitiveType.Sphere, new Vector3(0, 1.55f, -.14f), new Vector3(.53f, .17f, .66f), leather);
      Part("Zadní rozsocha", PrimitiveType.Sphere, new Vector3(0, 1.6f, -.41f), new Vector3(.57f, .23f, .15f), leather);
      Part("Přední rozsocha", PrimitiveType.Sphere, new Vector3(0, 1.6f, .12f), new Vector3(.46f, .16f, .14f), leather);
      // The bridle is built in the rest pose, then AttachRest moves it onto the head bone so it
      // follows head motion. The reins are parented to tack instead and do not follow the head.
      var headBone = FindBone("Bone.002");
      if (headBone) {
        var head = new GameObject("Uzdečka na hlavě");
        head.transform.SetParent(tack.transform, false);
        Strap("Nánosník", new Vector3(-.15f, 1.22f, 1.62f), new Vector3(.15f, 1.22f, 1.62f), .008f, strapMat, head.transform);
        for (int side = -1; side <= 1; side += 2) {
          Strap("Lícnice", new Vector3(side * .16f, 1.24f, 1.60f), new Vector3(side * .15f, 1.74f, 1.34f), .0065f, strapMat, head.transform);
          Strap("Otěž", new Vector3(side * .17f, 1.24f, 1.61f), new Vector3(side * .20f, 1.81f, .4f), .0045f, strapMat);
        }
        AttachRest(head, headBone); boneAttachments.Add(head);
      }
      }
      bootMat = Material("Chrániče", profile.boots == 0 ? Catalog.Hex("#2d2923") : Catalog.PadColors[profile.boots], .3f);
      for (int leg = 0; leg < 4; leg++) {
        // Model 4 uses its own leg bone names. The order is front left, front right, hind left,
        // hind right.
        string boneName = modelIndex == 4 ? new[]{"forearm_L","forearm_R","calf_L","calf_R"}[leg] : new[]{"Bone_L.002","Bone_R.002","Bone_L.005","Bone_R.005"}[leg];
        var bone = FindBone(boneName);
        // A missing bone skips that leg. The boot spans from the bone's rest origin to its first
        // child's origin, or .45 straight down when no child has a rest pose.
        if (!bone) continue; var bind = restBones[bone]; var start = bind.MultiplyPoint3x4(Vector3.zero); var end = start + Vector3.down * .45f;
        foreach (Transform child in bone) if (restBones.TryGetValue(child, out var childRest)) { end = childRest.MultiplyPoint3x4(Vector3.zero); break; }
        // The boot sits 62% of the way along the segment, whose length is clamped to .25–.65. The
        // cylinder primitive is 2 units tall, so a y scale of length × .28 makes the boot .56 of
        // the segment; a .5 segment gives a .28-tall boot.
        var position = Vector3.Lerp(start, end, .62f); float length = Mathf.Clamp(Vector3.Distance(start, end), .25f, .65f);
        // The boot is a cylinder placed at .62 of the lower leg bone and attached to it.
        var boot = Part("Chránič", PrimitiveType.Cylinder, position, new Vector3(.14f, length * .28f, .14f), bootMat);
        boot.transform.localRotation = Quaternion.FromToRotation(Vector3.up, end - start);
        AttachRest(boot, bone); boneAttachments.Add(boot);
      }
      // Nine bobbles step up and forward along the crest: .095 across for braid 1, .045 for braid
      // 2. Model 4 starts them higher and uses the War mane material.
      if (profile.braid > 0) for (int i = 0; i < 9; i++) Part("Bobík", PrimitiveType.Sphere, new Vector3(0, (modelIndex == 4 ? 1.67f : 1.57f) + i * .043f, .45f + i * .06f), Vector3.one * (profile.braid == 1 ? .095f : .045f), modelIndex == 4 ? WarSurface("WarMane", profile.mane) : maneMat);
    }

    /// <summary>
    /// Converts a pose built in visual space (tack sits at the visual origin) into the bone's local
    /// space, using the bone's rest matrix. The object therefore lands in the same place on the
    /// rest pose and then follows the bone as it animates.
    /// </summary>
    void AttachRest(GameObject obj, Transform bone) {
      Matrix4x4 local = restBones[bone].inverse * Matrix4x4.TRS(obj.transform.localPosition, obj.transform.localRotation, obj.transform.localScale);
      obj.transform.SetParent(bone, false); obj.transform.localPosition = local.GetColumn(3); obj.transform.localRotation = local.rotation; obj.transform.localScale = local.lossyScale;
    }

    Mesh padMesh;
    /// <summary>
    /// A pad mesh draped over the back as a half cylinder, with edging along its border. The mesh is
    /// the same on every call, so it is made once.
    /// </summary>
    void SaddlePad() {
      // An 11 × 21 vertex grid. Each column is an angle from -90° to +90° around the back; each
      // row is a position from the rear (-.55) to the front (.27).
      const int rows = 11, columns = 21; Vector3[] vertices = new Vector3[rows * columns]; Vector2[] uv = new Vector2[vertices.Length]; var triangles = new List<int>();
      for (int r = 0; r < rows; r++) for (int c = 0; c < columns; c++) {
          int i = r * columns + c; float t = c / (float)(columns - 1), v = r / (float)(rows - 1); float angle = -Mathf.PI / 2 + t * Mathf.PI;
          // falloff narrows only the two ends. At the first and last rows it is .86; at v = .25 it
          // is still about .998.
          float z = Mathf.Lerp(-.55f, .27f, v); float falloff = 1 - .14f * Mathf.Pow(Mathf.Abs(v * 2 - 1), 6);
          // x follows the sine and y the cosine of the angle around a centre at height 1.10. The
          // middle column therefore sits on top at 1.53, and the edge columns hang down to 1.10 at
          // x ≈ ±.43.
          vertices[i] = new Vector3(Mathf.Sin(angle) * .43f * falloff, 1.10f + Mathf.Cos(angle) * .43f, z); uv[i] = new Vector2(t, v);
          // Two triangles per grid cell, 10 × 20 × 2 = 400 in all.
          if (r < rows-1 && c < columns-1) triangles.AddRange(new[]{i,i+columns,i+1,i+1,i+columns,i+columns+1});
        }
      var mesh = padMesh ? padMesh : padMesh = new Mesh { vertices = vertices, uv = uv, triangles = triangles.ToArray() };
      mesh.RecalculateNormals();
      var pad = new GameObject("Tvarovaná podsedlová dečka"); pad.transform.SetParent(tack.transform, false);
      pad.AddComponent<MeshFilter>().sharedMesh = mesh; pad.AddComponent<MeshRenderer>().sharedMaterial = padMat;
      var lining = Material("Lem dečky", Catalog.PadColors[profile.pad] * .52f, .18f);
      for (int r = 0; r < rows; r++) for (int c = 0; c < columns; c++) {
          // Edging runs along the first and last rows and the first and last columns, one strap
          // per grid edge.
          int i = r * columns + c; if (r == 0 || r == rows-1) if (c < columns-1) Strap("Lem dečky", vertices[i], vertices[i+1], .012f, lining);
          if (c == 0 || c == columns-1) if (r < rows-1) Strap("Lem dečky", vertices[i], vertices[i+columns], .012f, lining);
        }
    }

    /// <summary>
    /// Linear search over the active hierarchy; the first match wins, and it returns null when the
    /// name is absent. The search repeats on every call, including in every LateUpdate while
    /// driving.
    /// </summary>
    Transform FindBone(string name) { foreach (var child in visual.GetComponentsInChildren<Transform>()) if (child.name == name) return child; return null; }

    void BuildRider() {
      // Imported riders are preferred. A rider is assembled from primitives only when neither
      // asset exists.
      var imported = Resources.Load<GameObject>("Art/RiderReal") ?? Resources.Load<GameObject>("Art/Rider");
      if (imported) { BuildImportedRider(imported); return; }
      rider = new GameObject("Jezdkyně"); rider.transform.SetParent(visual.transform, false);
      // The warhorse is taller, so the rider sits slightly higher
      if (modelIndex == 4) rider.transform.localPosition = Vector3.up * .14f;
      // Skin, hair and breeches choices index four-entry arrays, so they must be 0–3.
      skinMat = Material("Pleť", new[]{Catalog.Hex("#dbad89"),Catalog.Hex("#be8660"),Catalog.Hex("#8d5a3d"),Catalog.Hex("#5c3d2e")}[profile.skin],.2f);
      jacketMat = Material("Jezdecké sako", Catalog.ClothColors[profile.jacket],.1f);
      trouserMat = Material("Rajtky", new[]{Catalog.Hex("#d9d0b9"),Catalog.Hex("#a9a69d"),Catalog.Hex("#3c4448"),Catalog.Hex("#eee5d2")}[profile.breeches],.1f);
      var riderBoots = Material("Jezdecké boty", Catalog.Hex("#1a1d1c"),.4f);
      helmetMat = Material("Přilba", Catalog.ClothColors[profile.helmet],.25f);
      var parent = rider.transform;
      Part("Trup", PrimitiveType.Capsule, new Vector3(0, 2.01f, -.15f), new Vector3(.37f, .31f, .25f), jacketMat, parent);
      Part("Pánev", PrimitiveType.Sphere, new Vector3(0, 1.7f, -.19f), new Vector3(.41f, .25f, .32f), trouserMat, parent);
      Part("Krk", PrimitiveType.Cylinder, new Vector3(0, 2.31f, -.13f), new Vector3(.12f, .08f, .12f), skinMat, parent);
      Part("Hlava", PrimitiveType.Sphere, new Vector3(0, 2.47f, -.1f), new Vector3(.225f, .29f, .23f), skinMat, parent);
      Part("Přilba", PrimitiveType.Sphere, new Vector3(0, 2.56f, -.13f), new Vector3(.27f, .20f, .29f), helmetMat, parent);
      Part("Kšilt", PrimitiveType.Sphere, new Vector3(0, 2.54f, .01f), new Vector3(.27f, .035f, .18f), helmetMat, parent);
      var hairMat = Material("Vlasy", new[]{Catalog.Hex("#38241b"),Catalog.Hex("#d1b773"),Catalog.Hex("#231d1b"),Catalog.Hex("#9b5332")}[profile.hair],.3f);
      Part("Culík", PrimitiveType.Capsule, new Vector3(0,2.38f,-.27f), new Vector3(.1f,.16f,.1f), hairMat, parent);
      // Arms are upper arms and forearms, hands held in front of the pommel
      foreach (int side in new[]{-1, 1}) {
        Strap("Nadloktí", new Vector3(side*.16f,2.18f,-.13f),new Vector3(side*.27f,1.98f,0),.07f,jacketMat,parent);
        Strap("Předloktí", new Vector3(side*.27f,1.98f,0),new Vector3(side*.19f,1.88f,.38f),.055f,jacketMat,parent);
        // The hands reuse the boot material.
        Part("Ruka", PrimitiveType.Sphere, new Vector3(side*.19f,1.88f,.38f), new Vector3(.085f,.08f,.12f),riderBoots,parent);
        Strap("Stehno", new Vector3(side*.18f,1.7f,-.18f),new Vector3(side*.45f,1.36f,.18f),.12f,trouserMat,parent);
        Strap("Holeň", new Vector3(side*.45f,1.36f,.18f),new Vector3(side*.44f,.91f,-0),.085f,riderBoots,parent);
        Part("Bota", PrimitiveType.Sphere, new Vector3(side*.44f,.9f,.06f), new Vector3(.13f,.13f,.29f),riderBoots,parent);
      }
    }

    void BuildImportedRider(GameObject asset) {
      rider = Instantiate(asset, visual.transform);
      rider.name = asset.name == "RiderReal" ? "Jezdkyně · MakeHuman CC0" : "Jezdkyně · LushoGames CC0";
      // The imported rider is placed at saddle height
      rider.transform.localPosition = new Vector3(0, modelIndex == 4 ? 1.78f : 1.80f, -.19f); rider.transform.localRotation = Quaternion.identity;
      // Skin choice 0 tints with white, leaving the skin texture unchanged.
      var skin = Material("Rider skin", new[]{Color.white,new Color(.80f,.68f,.55f),new Color(.57f,.43f,.32f),new Color(.36f,.26f,.19f)}[profile.skin], .2f); skin.mainTexture = Resources.Load<Texture2D>(asset.name == "RiderReal" ? "Art/RiderRealSkin" : "Art/RiderBody");
      var jacket = Material("Rider jacket", Catalog.ClothColors[profile.jacket], .13f);
      var trousers = Material("Rider breeches", new[]{Catalog.Hex("#d9d0b9"),Catalog.Hex("#a9a69d"),Catalog.Hex("#3c4448"),Catalog.Hex("#eee5d2")}[profile.breeches],.1f);
      var boots = Material("Rider boots", Catalog.Hex("#191d1c"),.35f);
      var helmet = Material("Rider helmet", Catalog.ClothColors[profile.helmet],.28f);
      var hair = Material("Rider hair", new[]{new Color(.55f,.39f,.26f),new Color(.95f,.77f,.40f),new Color(.13f,.12f,.11f),new Color(.60f,.27f,.12f)}[profile.hair],.3f);
      // Cutout hair, like the mane, in the alpha-test queue.
      hair.mainTexture = Resources.Load<Texture2D>(asset.name == "RiderReal" ? "Art/RiderRealHair" : "Art/RiderHair"); hair.SetFloat("_Mode",1); hair.SetFloat("_Cutoff",.40f); hair.EnableKeyword("_ALPHATEST_ON"); hair.renderQueue = 2450;
      foreach (var renderer in rider.GetComponentsInChildren<Renderer>()) {
        var materials = renderer.sharedMaterials;
        for (int i = 0; i < materials.Length; i++) {
          string name = materials[i].name;
          // Slots are matched by substrings of the asset's own material names. Unmatched slots
          // keep their original material.
          if (name.Contains("RiderSkin")) materials[i] = skin; else if (name.Contains("RiderJacket")) materials[i] = jacket;
          else if (name.Contains("RiderBreeches")) materials[i] = trousers; else if (name.Contains("RiderBoots")) materials[i] = boots;
          else if (name.Contains("RiderHelmet")) materials[i] = helmet; else if (name.Contains("RiderHair")) materials[i] = hair;
        }
        renderer.sharedMaterials = materials;
      }
      // Needs tack to exist, because the reins it creates are parented to tack.
      InitializeRiderMotion(asset.name);
    }

    /// <summary>
    /// Shows or hides the rider. Blend shapes ending in RestingRein go to full weight (100) when
    /// dismounted and to 0 when mounted. Skinned FittedRein meshes are disabled in both states; the
    /// LineRenderers from MakeRein draw the reins instead.
    /// </summary>
    public void SetMounted(bool value) {
      mounted = value; if (rider) rider.SetActive(value);
      if (visual) foreach (var r in visual.GetComponentsInChildren<SkinnedMeshRenderer>()) {
        if (r.name.StartsWith("FittedRein")) r.enabled = false;
        for (int i = 0; i < r.sharedMesh.blendShapeCount; i++) if (r.sharedMesh.GetBlendShapeName(i).EndsWith("RestingRein")) r.SetBlendShapeWeight(i, value ? 0 : 100);
      }
    }
    /// <summary>
    /// Clears speed, target speed and any jump, so the horse arrives standing still. lastPosition
    /// is moved to the new spot too.
    /// </summary>
    public void Teleport(Vector3 pos, float heading = 0) {
      transform.position = pos; yaw = heading; transform.rotation = Quaternion.Euler(0, yaw, 0);
      speed = targetSpeed = 0; jumpTime = -1; jumpHeight = 0;
      lastPosition = pos;
    }

    /// <summary>
    /// Ignored while driving, airborne or at speed 2.5 or below. During a ride with gates left, the
    /// arc is sized for the current gate; otherwise for a .75 gate. The jump clip restarts from its
    /// first frame.
    /// </summary>
    public void Jump() {
      if (Driving) return;
      if (jumpTime < 0 && speed > 2.5f) {
        float gate = .75f; var session = HorseGame.Instance;
        if (session && session.Riding && session.gateIndex < session.world.gates.Count) gate = session.world.gates[session.gateIndex].height;
        jumpPeak = PeakFor(gate); jumpDuration = JumpDurationFor(gate); landingPlayed = false; jumpTime = 0; Play("Jump", true);
      }
    }

    /// <summary>
    /// The horse's speed and turning are smoothed
    /// </summary>
    public void SetPace(float pace) { targetSpeed = Driving ? Mathf.Clamp(pace,0,8) : pace; }
    /// <summary>
    /// Stops at once, skipping the usual easing.
    /// </summary>
    public void Brake() { targetSpeed = 0; speed = 0; }
    /// <summary>
    /// Input beyond ±1 is clamped, and the turn is scaled by dt.
    /// </summary>
    public void Steer(float input, float dt) {
      turn = Mathf.Clamp(input, -1, 1);
      // Turn rate in degrees per second falls with speed. Riding, it goes from 130 at a stand to
      // 70 at speed 10, so 100 at speed 5. Driving, it is 25 when nearly still, otherwise 65
      // falling to 40 over speed 0–8.
      float turnSpeed = Driving ? (speed<.1f ? 25f : Mathf.Lerp(65,40,speed/8f)) : Mathf.Lerp(130f, 70f, speed / 10f);
      float desiredYaw = yaw + turn * dt * turnSpeed;
      // While driving, a heading the carriage cannot follow is rejected and yaw stays as it was.
      if (!Driving || HorseGame.Instance.carriage.CanFollow(transform.position, desiredYaw)) yaw = desiredYaw;
      transform.rotation = Quaternion.Euler(0, yaw, 0);
    }

    /// <summary>
    /// Per-frame order: input, speed easing, collision move and terrain snap, jump advance, body
    /// tilt, clip choice, then hoof sounds, which read the clip phase that Play has just set up.
    /// </summary>
    void Update() {
      if (profile == null) return;
      // dt is capped at .05 s, so one slow frame moves and turns the horse no further than a 20
      // fps frame would.
      float dt = Mathf.Min(Time.deltaTime, .05f);
      lastPosition = transform.position;
      if (controls) {
        // Holding forward raises the target by 3.2 per second, up to 10.5; holding back lowers it
        // by 5.5 per second, down to 0. The number keys set the walk, trot, canter and gallop
        // speeds 1.8, 4, 7 and 10 directly.
        if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow)) targetSpeed = Mathf.Min(10.5f, targetSpeed + dt * 3.2f);
        if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow)) targetSpeed = Mathf.Max(0, targetSpeed - dt * 5.5f);
        if (Input.GetKeyDown(KeyCode.Alpha1)) targetSpeed = 1.8f;
        if (Input.GetKeyDown(KeyCode.Alpha2)) targetSpeed = 4;
        if (Input.GetKeyDown(KeyCode.Alpha3)) targetSpeed = 7;
        if (Input.GetKeyDown(KeyCode.Alpha4)) targetSpeed = 10;
        if (Input.GetKeyDown(KeyCode.X)) targetSpeed = 0;
        // Driving caps the target at 8, the same cap that SetPace applies.
        if (Driving) targetSpeed = Mathf.Min(8f, targetSpeed);
        if (Input.GetKeyDown(KeyCode.Space)) Jump();
        Steer(Input.GetAxisRaw("Horizontal"), dt);
      }
      // Speed eases toward the target at 2 per second when rising and 4 when falling, so going
      // from 0 to 7 takes 3.5 s. Without controls it eases to 0, at the rate chosen by comparing
      // targetSpeed with speed.
      speed = Mathf.MoveTowards(speed, controls ? targetSpeed : 0, dt * (targetSpeed > speed ? 2f : 4f));
      if (controls) {
        var motion = MoveWithCollisions(transform.forward * speed * dt);
        // Keep the horse within the map bounds and on the terrain.
        motion.x = Mathf.Clamp(motion.x, -210, 210); motion.z = Mathf.Clamp(motion.z, -145, 205);
        motion.y = Countryside.Height(motion.x, motion.z);
        // The pair of horses and the vehicle behind them is limited because of the turning radius
        if (Driving && !HorseGame.Instance.carriage.CanFollow(motion,yaw)) { Brake(); motion = transform.position; }
        transform.position = motion;
      }
      // The lift follows a parabola over the middle 68% of the jump. r runs from 0 to 1 between
      // phase .16 and .84, and 4·peak·r(1−r) is 0 at both ends and the full peak at phase .5.
      if (jumpTime >= 0) {
        jumpTime += dt;
        float r = Mathf.Clamp01((jumpTime / jumpDuration - .16f) / .68f);
        jumpHeight = 4 * jumpPeak* r * (1 - r);
        // Plays a lower-pitched landing thud once, after phase .84, when the lift has returned to
        // zero.
        if (JumpPhase > .84f && !landingPlayed) { landingPlayed = true; hoofAudio.pitch = .82f; hoofAudio.PlayOneShot(hoofClip, profile.volume * .55f); }
        if (jumpTime >= jumpDuration) { jumpTime = -1; jumpHeight = 0; }
      }
      // gaitTime advances at no less than the rate of speed .40.
      gaitTime += dt * Mathf.Max(.40f, speed) * 2.8f;
      if (visual) {
        float hill = 0, side = 0;
        if (controls) {
          Vector3 p = transform.position, f = transform.forward, rside = transform.right;
          // Slope under the horse: terrain heights one unit ahead and behind give the pitch,
          // negated so that uphill raises the nose; a .2 rise over those 2 units gives about
          // -5.7°. The roll uses points .4 to either side.
          hill = -Mathf.Atan2(Countryside.Height(p.x + f.x, p.z + f.z) - Countryside.Height(p.x - f.x, p.z - f.z), 2) * Mathf.Rad2Deg;
          side = Mathf.Atan2(Countryside.Height(p.x + rside.x * .4f, p.z + rside.z * .4f) - Countryside.Height(p.x - rside.x * .4f, p.z - rside.z * .4f), .8f) * Mathf.Rad2Deg;
        }
        // Adds the jump curve from JumpPitch. Below, the jump clip is scrubbed to the same phase
        // with its playback speed set to 0.
        float pitch = hill + (Airborne ? JumpPitch(JumpPhase) : 0);
        // Roll is clamped to ±12° and adds a lean into the turn of up to 4°, reached at full steer
        // from speed 8. The lift moves only the visual; the root stays on the ground.
        visual.transform.localPosition = new Vector3(0, jumpHeight, 0); visual.transform.localRotation = Quaternion.Euler(pitch, 0, Mathf.Clamp(side,-12,12) + (controls ? -turn * Mathf.Min(4, speed * .5f) : 0));
      }
      // A few controlled walk, trot, and canter, then shift to gallop only when faster.
      if (careHoof >= 0) Play("Hoof" + careHoof);
      else if (!Airborne) Play(speed < .3f ? "Idle" : speed < 2.9f ? "Walk" : speed < 5.5f ? "Trot" : speed < 8.8f ? "Canter" : "Gallop");
      else if (clips.TryGetValue("Jump", out string jumpClip)) { animationPlayer[jumpClip].time = JumpPhase * animationPlayer[jumpClip].length; animationPlayer[jumpClip].speed = 0; }
      UpdateHoofRhythm();
    }

    // The sounds follow the contact phase of a controlled walk, trot and canter, not a per-frame counter.
    void UpdateHoofRhythm() {
      // No sound while standing, airborne, without controls, or when the active key has no clip.
      // Clearing contactGait makes the next gait start fresh.
      if (!controls || speed < .3f || Airborne || !clips.TryGetValue(ActiveClipKey,out string clip)) { contactGait = ""; return; }
      float phase = Mathf.Repeat(animationPlayer[clip].normalizedTime, 1);
      // On a gait change the first frame only records the phase, so a fresh clip does not fire
      // every contact at once.
      if (contactGait != ActiveClipKey) { contactGait = ActiveClipKey; lastContactPhase = phase; return; }
      // Contact points are phases within the clip cycle: four for walk, two for trot, three for
      // canter, and four uneven ones for any other key, which covers gallop.
      float[] contacts = ActiveClipKey == "Walk" ? new[]{0,.25f,.5f,.75f} : ActiveClipKey == "Trot" ? new[]{0,.5f} : ActiveClipKey == "Canter" ? new[]{0,.28f,.56f} : new[]{0,.17f,.47f,.64f};
      foreach (float contact in contacts) {
        // A contact fires if it lies in (last, phase]. When the phase has wrapped, for example
        // from .9 to .1, the window becomes (.9, 1) plus [0, .1], so contact 0 fires.
        bool crossed = phase >= lastContactPhase ? contact > lastContactPhase && contact <= phase : contact > lastContactPhase || contact <= phase;
        // Each step gets a random pitch, and trot steps are louder than the others.
        if (crossed) { hoofAudio.pitch = Random.Range(.91f,1.06f); hoofAudio.PlayOneShot(hoofClip, profile.volume * (ActiveClipKey == "Trot" ? .48f : .33f)); }
      }
      lastContactPhase = phase;
    }

    /// <summary>
    /// Sweeps a capsule along the move and slides along whatever it hits, in up to three passes. It
    /// returns the new position without applying it.
    /// </summary>
    Vector3 MoveWithCollisions(Vector3 motion) {
      Vector3 position = transform.position;
      for (int pass = 0; pass < 3 && motion.sqrMagnitude > .0000001f; pass++) {
        float distance = motion.magnitude; Vector3 direction = motion / distance;
        // The capsule starts above the ground, so small objects are ignored; it rises with the jump.
        Vector3 bottom = position + Vector3.up * (jumpHeight + .44f), top = position + Vector3.up * (jumpHeight + 1.48f);
        // The mask tests only SolidLayer, and triggers are ignored. The cast reaches .025 past
        // the move, so the horse stops that far short of a surface.
        if (!Physics.CapsuleCast(bottom, top, .42f, direction, out RaycastHit hit, distance + .025f, 1 << Countryside.SolidLayer, QueryTriggerInteraction.Ignore)) { position += motion; break; }
        float allowed = Mathf.Max(0, hit.distance - .025f);
        position += direction * allowed;
        // The leftover distance is projected onto the hit surface and flattened, so the next pass
        // slides along the obstacle rather than climbing it.
        motion = Vector3.ProjectOnPlane(direction * Mathf.Max(0, distance - allowed), hit.normal); motion.y = 0;
        // A hit within about 69° of head-on (dot product above .35) stops the horse dead;
        // shallower scrapes keep their speed and slide.
        if (Vector3.Dot(direction, -hit.normal) > .35f) { targetSpeed = 0; speed = 0; }
      }
      return position;
    }

    /// <summary>
    /// Does nothing when the key has no clip. ActiveClipKey changes only when a clip exists.
    /// </summary>
    void Play(string key, bool restart = false) {
      if (!animationPlayer || !clips.TryGetValue(key, out string clipName)) return;
      ActiveClipKey = key;
      // restart stops everything and starts the clip from its first frame with no blend, which
      // Jump relies on.
      if (restart) { animationPlayer.Stop(); animationPlayer.Play(clipName); currentClip = clipName; return; }
      // Crossfades over .22 s only on a clip change or when the state has stopped, so calling this
      // every frame keeps a single clip running.
      if (currentClip != clipName || !animationPlayer[clipName].enabled) { animationPlayer.CrossFade(clipName, .22f); currentClip = clipName; }
      // Gait clips play at speed divided by a reference speed per clip (1.8, 4, 7 or 10), clamped
      // to .17–1.65; a trot at speed 3 plays at .75. Hoof clips play at 1, and Idle and Jump keep
      // their current speed.
      var gait = animationPlayer[clipName];
      // The gait playback speed follows the horse's speed
      if (gait != null && key.StartsWith("Hoof")) gait.speed = 1;
      else if (gait != null && key != "Idle" && key != "Jump") gait.speed = Mathf.Clamp(speed / (key == "Walk" ? 1.8f : key == "Trot" ? 4 : key == "Canter" ? 7 : 10), .17f, 1.65f);
    }

    /// <summary>
    /// Synthesises the hoof click once: 3300 samples at 22050 Hz, about .15 s, of a sine at 800
    /// radians per second mixed with noise under an e^(-45t) decay. The fixed seed 41 gives the
    /// same sound on every run, and spatialBlend 0 plays it as 2D.
    /// </summary>
    void MakeHoofSound() {
      var samples = new float[3300]; var random = new System.Random(41);
      for (int i = 0; i < samples.Length; i++) { float t = i / 22050f; samples[i] = (Mathf.Sin(t * 800) * .55f + (float)(random.NextDouble() * 2 - 1) * .4f) * Mathf.Exp(-t * 45) * .6f; }
      hoofClip = AudioClip.Create("Kopyta", samples.Length, 1, 22050, false); hoofClip.SetData(samples, 0);
      hoofAudio = gameObject.AddComponent<AudioSource>(); hoofAudio.spatialBlend = 0;
    }

    // --- Fitted rigged tack and girth/reins animation -------------------------
    public bool Driving => drivingSeat;
    /// <summary>
    /// Entering a seat moves the rider onto it and hides the enabled saddle parts, remembering
    /// which. Leaving restores exactly those and returns the rider to the model. Harness renderers
    /// follow the seat, and mounted is set from whether a seat was given.
    /// </summary>
    public void SetDrivingSeat(Transform seat) {
      drivingSeat = seat;
      if (!seat) {
        // Leaving the seat parents the rider back under the model where BuildRider placed it, at
        // unit scale; LateUpdate then moves it onto the saddle seat when the model has one.
        if (rider) { rider.transform.SetParent(visual.transform,false); rider.transform.localPosition = riderHome; rider.transform.localScale = Vector3.one; }
        foreach (var renderer in drivingHidden) if (renderer) renderer.enabled = true;
        drivingHidden.Clear();
      }
      if (seat) {
        rider.transform.SetParent(seat,false); rider.transform.localPosition = Vector3.zero;
        rider.transform.localRotation = Quaternion.identity; rider.transform.localScale = Vector3.one;
        foreach (var renderer in visual.GetComponentsInChildren<Renderer>()) if (
          (renderer.name.StartsWith("FittedSaddle") || renderer.name.StartsWith("FittedSeat") || renderer.name.StartsWith("FittedPad") ||
           renderer.name.StartsWith("FittedStirrup") || renderer.name.StartsWith("FittedKnee") || renderer.name.StartsWith("FittedGirth")) && renderer.enabled) {
          // Only renderers that were enabled are recorded, so leaving the seat does not switch on
          // parts that were already hidden.
          renderer.enabled = false; drivingHidden.Add(renderer);
        }
      }
      foreach (var renderer in visual.GetComponentsInChildren<Renderer>()) if (renderer.name.StartsWith("DrivingHarness")) renderer.enabled = seat;
      SetMounted(seat);
    }

    /// <summary>
    /// Creates the Equip-named materials that ApplyLook assigns to fitted tack slots; their names
    /// are the lookup keys.
    /// </summary>
    void PrepareFittedMaterials() {
      leather = Material("EquipSaddle", new[]{Catalog.Hex("#302219"),Catalog.Hex("#161b19"),Catalog.Hex("#432831"),Catalog.Hex("#202d38")}[profile.saddle], .24f);
      // The pad colour is darkened to 84%.
      padMat = Material("EquipPad", Catalog.PadColors[profile.pad] * .84f, .08f); padMat.mainTexture = Resources.Load<Texture2D>("Art/PadQuilt");
      fittedBridle = Material("EquipBridle", profile.bridle % 2 == 0 ? Catalog.Hex("#30251b") : Catalog.Hex("#181d1b"), .22f);
      bootMat = Material("EquipBoot", profile.boots == 0 ? Catalog.Hex("#292e2a") : Catalog.PadColors[profile.boots], .13f);
      fittedLining = Material("EquipLining", Catalog.Hex("#262c29"), .05f);
      fittedMetal = Material("EquipMetal", Catalog.Hex("#939c9b"), .65f); fittedMetal.SetFloat("_Metallic", .7f);
    }
    /// <summary>
    /// Stores the mask and sets it on every current material that has a _DirtMask property.
    /// ApplyLook calls this again after it recreates materials.
    /// </summary>
    public void SetDirtMask(Texture2D mask) {
      dirtMask = mask; if (!visual) return;
      foreach (var renderer in visual.GetComponentsInChildren<Renderer>()) foreach (var m in renderer.sharedMaterials) if (m && m.HasProperty("_DirtMask")) m.SetTexture("_DirtMask", mask);
    }
    public Transform HoofAnchor(int index) => FindBone("HoofAnchor" + index);
    /// <summary>
    /// Current rotation of a hoof anchor relative to its rest rotation. For a missing anchor, or
    /// one without a rest entry, it falls back to the model's rotation.
    /// </summary>
    public Quaternion HoofPoseRotation(Transform anchor) {
      if (!anchor || !restBones.TryGetValue(anchor, out var rest)) return visual.transform.rotation;
      return anchor.rotation * Quaternion.Inverse(rest.rotation);
    }
    /// <summary>
    /// Rest position of the anchor in the model's local space, or zero when the anchor is unknown.
    /// </summary>
    public Vector3 HoofRestPosition(Transform anchor) {
      if (!anchor || !restBones.TryGetValue(anchor, out var rest)) return Vector3.zero; return rest.MultiplyPoint3x4(Vector3.zero);
    }
    /// <summary>
    /// Takes the horse off the controls and stops it. Clearing currentClip makes Update crossfade
    /// into the hoof clip. Controls stay off after LowerHoof.
    /// </summary>
    public void LiftHoof(int index) { controls = false; speed = targetSpeed = 0; careHoof = index; currentClip = ""; }
    /// <summary>
    /// Blends back to Idle over .75 s.
    /// </summary>
    public void LowerHoof() { careHoof = -1; currentClip = ""; if (animationPlayer && clips.TryGetValue("Idle", out var idle)) { animationPlayer.CrossFade(idle, .75f); currentClip = idle; } }

    // A hunter-style curved jump rather than an up-and-down visual: collection, peak, and landing flexion.
    float JumpPitch(float phase) {
      // Pitch in degrees, where negative raises the nose. It goes from 0 to -13 by phase .30, to
      // +3 by .58, to +12 by .80, and back to 0 at 1, each segment eased by SmoothStep.
      if (phase < .30f) return Mathf.Lerp(0, -13, Mathf.SmoothStep(0,1,phase / .30f));
      if (phase < .58f) return Mathf.Lerp(-13, 3, Mathf.SmoothStep(0,1,(phase-.30f) / .28f));
      if (phase < .80f) return Mathf.Lerp(3, 12, Mathf.SmoothStep(0,1,(phase-.58f) / .22f));
      return Mathf.Lerp(12, 0, Mathf.SmoothStep(0,1,(phase-.80f) / .20f));
    }

    // --- Rider on saddle, arms on reins, legs in stirrups ---------------------
    Transform saddleSeat, drivingSeat; readonly Dictionary<string,string> riderClips = new Dictionary<string,string>(); Animation riderAnimation;
    /// <summary>
    /// drivingHidden lists the renderers hidden for driving. The rein arrays hold, per side (0
    /// left, 1 right), the line, the bit bone, the rider's hand and the resting point.
    /// </summary>
    readonly List<Renderer> drivingHidden = new List<Renderer>(); readonly LineRenderer[] reins = new LineRenderer[2];
    readonly Transform[] reinBits = new Transform[2], reinHands = new Transform[2], reinRests = new Transform[2]; LineRenderer reinLoop;
    /// <summary>
    /// The rider's local position as BuildRider placed it; leaving the driving seat restores it.
    /// </summary>
    Vector3 riderHome;
    /// <summary>
    /// Finds the seat and rein bones on the horse, assigns each rider hand to a side by its x
    /// position, creates the reins and registers the rider clips. Only the imported-rider path
    /// calls it.
    /// </summary>
    void InitializeRiderMotion(string asset) {
      saddleSeat = FindBone("SaddleSeat");
      riderClips.Clear(); riderAnimation = rider.GetComponentInChildren<Animation>();
      for (int side=0; side<2; side++) {
      reinBits[side] = FindBone(side==0?"ReinBitL":"ReinBitR");
      reinRests[side] = FindBone(side==0?"ReinRestL":"ReinRestR");
      // Either hand name may match. A hand on the model's negative-x side goes to side 0,
      // otherwise to side 1, and a later match overwrites an earlier one.
      reinHands[side] = null; foreach (var candidate in rider.GetComponentsInChildren<Transform>()) if (candidate.name=="hand_l" || candidate.name=="hand_r") {
          float localX = visual.transform.InverseTransformPoint(candidate.position).x; if (side==0 && localX<0 || side==1 && localX>=0) reinHands[side]=candidate;
        }
      // 33 points per rein, matching the point loop in UpdateReins.
      reins[side] = MakeRein("Otěž " + side, 33);
      }
      reinLoop = MakeRein("Spojení otěží", 17);
      if (!riderAnimation) riderAnimation = rider.AddComponent<Animation>();
      // The rider clips play on a legacy Animation that always animates; its Animators are disabled.
      riderAnimation.cullingType = AnimationCullingType.AlwaysAnimate;
      foreach (var animator in rider.GetComponentsInChildren<Animator>()) animator.enabled = false;
      // Each clip is registered under the first keyword its name contains, in the order listed.
      // Only Jump holds its last frame.
      foreach (var clip in Resources.LoadAll<AnimationClip>("Art/" + asset)) {
        if (clip.name.StartsWith("__preview__")) continue;
        foreach (string named in new[]{"Idle","Walk","Trot","Canter","Gallop","Jump","Drive"}) if (clip.name.ToLowerInvariant().Contains(named.ToLowerInvariant())) {
            clip.legacy = true; riderAnimation.AddClip(clip, clip.name);
            riderAnimation[clip.name].wrapMode = named == "Jump" ? WrapMode.ClampForever : WrapMode.Loop; riderClips[named] = clip.name; break;
          }
      }
    }
    /// <summary>
    /// World-space line under tack, drawn with the bridle material.
    /// </summary>
    LineRenderer MakeRein(string name, int count) {
      var obj = new GameObject(name); obj.transform.SetParent(tack.transform,false);
      var line = obj.AddComponent<LineRenderer>(); line.useWorldSpace = true; line.positionCount = count; line.widthMultiplier = .009f; line.numCornerVertices = 3; line.numCapVertices = 3;
      line.sharedMaterial = fittedBridle; line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On; return line;
    }
    /// <summary>
    /// Rebuilds both rein lines every frame from the bit bone to a hand target. The target is the
    /// rider's hand plus .04 forward when mounted, otherwise the ReinRest bone, otherwise a fixed
    /// point over the withers.
    /// </summary>
    void UpdateReins() {
      for (int side=0; side<2; side++) {
        if (!reins[side] || !reinBits[side]) continue;
      Vector3 bit = reinBits[side].position;
      float lateral = side==0 ? -1 : 1;
      Vector3 hand = mounted && reinHands[side] ? reinHands[side].position + visual.transform.forward*.04f: reinRests[side] ? reinRests[side].position : visual.transform.TransformPoint(new Vector3(lateral*.075f,(modelIndex==4?1.77f:1.75f)-.04f,.35f));
      for (int i = 0; i < 33; i++) {
        // Points run straight from bit to hand. When driving they bend instead through the guide
        // bone, or a point 1.8 above the root, at 40% of the length.
        float u=i/32f; Vector3 point=Vector3.Lerp(bit,hand,u);
        if (Driving) {
          Transform guide = FindBone(side==0 ? "DrivingGuideL" : "DrivingGuideR");
          Vector3 pole = guide ? guide.position : transform.position + Vector3.up * 1.8f;
          point = u < .4f ? Vector3.Lerp(bit,pole,u/.4f) : Vector3.Lerp(pole,hand,(u-.4f)/.6f);
        }
        // Each point bows outward up to .22 and sags up to .065 when mounted or .13 when
        // dismounted, both peaking mid-rein through sin(πu). At u = .5 a mounted rein sits .22 out
        // and .065 down from the straight line.
        point += visual.transform.right*(lateral*Mathf.Sin(u*Mathf.PI)*.22f);
        point -= visual.transform.up*Mathf.Sin(u*Mathf.PI)*(mounted ? .065f : .13f);
        reins[side].SetPosition(i,point);
      }
      }
      if (!reinLoop) return;
      // The loop joining the two rein ends shows only when dismounted and both bits exist. It
      // reads the last points set just above, so it must stay after the rein loop.
      reinLoop.enabled = !mounted && reinBits[0] && reinBits[1];
      if (reinLoop.enabled) for (int i=0;i<17;i++) {
          float u=i/16f; Vector3 p=Vector3.Lerp(reins[0].GetPosition(32),reins[1].GetPosition(32),u);
          // The loop bulges .10 forward and .025 up at its middle.
          p += visual.transform.forward*(Mathf.Sin(u*Mathf.PI)*.10f) + visual.transform.up*(Mathf.Sin(u*Mathf.PI)*.025f); reinLoop.SetPosition(i,p);
        }
    }
    /// <summary>
    /// Runs after the animation update. It pins the rider to the driving seat or saddle seat, picks
    /// a rider clip synced to the horse, then redraws the reins so they meet the posed hands.
    /// </summary>
    void LateUpdate() {
      if (!rider) return;
      // The driving seat supplies its own rotation. The saddle seat takes the model's rotation, so
      // body tilt and jump pitch carry the rider.
      if (drivingSeat) { rider.transform.position=drivingSeat.position; rider.transform.rotation=drivingSeat.rotation; }
      else if (saddleSeat) { rider.transform.position=saddleSeat.position; rider.transform.rotation=visual.transform.rotation; }
      // The reins are still drawn when the rider is dismounted or has no Animation.
      if (!mounted || !riderAnimation) { UpdateReins(); return; }
      // The rider clip follows the horse's gait, the jump or the driving pose.
      string key = Driving ? "Drive" : Airborne ? "Jump" : (ActiveClipKey.StartsWith("Hoof") ? "Idle" : ActiveClipKey);
      if (!riderClips.TryGetValue(key, out string clip)) { UpdateReins(); return; }
      if (!riderAnimation.IsPlaying(clip)) riderAnimation.CrossFade(clip,.18f);
      var state = riderAnimation[clip];
      // In the air, the rider clip is scrubbed to the jump phase, like the horse's jump clip.
      if (Airborne) { state.speed = 0; state.time = JumpPhase * state.length; riderAnimation.Sample(); }
      else {
        state.speed = 1;
        // Otherwise the rider copies the cycle position and playback speed of the horse clip with
        // the same key. Drive has no horse clip, so it plays at speed 1.
        if (clips.TryGetValue(key, out string horseClip) && animationPlayer[horseClip] != null) {
          state.normalizedTime = animationPlayer[horseClip].normalizedTime;
          state.speed = animationPlayer[horseClip].speed;
        }
      }
      // Sampling applies the pose now, within LateUpdate, so the hand positions read by
      // UpdateReins are this frame's.
      riderAnimation.Sample();
      UpdateReins();
    }
  }
}
