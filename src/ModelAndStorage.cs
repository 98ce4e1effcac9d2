/*
 * Keeps the player's rider-and-horse profile as a serializable record and clamps every field into
 * the ranges that the Catalog arrays and fixed limits allow. It saves the profile as JSON through
 * ProfileStorage and PlayerPrefs. Load tries ProfileStorage text first, then the PlayerPrefs
 * entry, and re-saves whichever parses so both stores hold the same normalized copy; if neither
 * parses, it starts a default profile. Because Normalize clamps to the Catalog array lengths,
 * resizing those arrays changes which saved indices survive. Alongside, small components hide
 * back-facing text, run a full-screen camera pass, and build a shared noisy rock mesh and surface
 * materials from Resources.
 */
using UnityEngine;
using System;

namespace Podkova
{
    public class HorseTouch : MonoBehaviour { public int hoof = -1; }
    public sealed class FrontTextOnly : MonoBehaviour
    {
        Renderer textRenderer;
        /// <summary>
        /// The renderer is fetched on the first frame that needs it, and with no main camera the
        /// last visibility is kept. The dot of -forward with the offset to the camera is positive
        /// when the camera is on the -forward side; with forward (0,0,1) and the camera 5 units
        /// behind, the dot is 5, so the renderer shows.
        /// </summary>
        void LateUpdate() { if(!textRenderer)textRenderer = GetComponent<Renderer>(); if(Camera.main)textRenderer.enabled=Vector3.Dot(-transform.forward,Camera.main.transform.position-transform.position)>0; }
    }
    public sealed class NaturalRendering : MonoBehaviour
    {
        Material finish;Camera view;
        /// <summary>
        /// The component owns this material and destroys it in OnDestroy, so other code must not
        /// keep a reference to it.
        /// </summary>
        void Awake(){view=GetComponent<Camera>();finish=new Material(Resources.Load<Shader>("Photographic"));finish.SetFloat("_Exposure",1.04F);}
        public void SetExposure(float exposure){finish.SetFloat("_Exposure",exposure);}
        /// <summary>
        /// HDR is switched on in both modes. Only the depth texture and _Contact follow the quality
        /// flag, so low quality still renders HDR but gives the shader no depth texture.
        /// </summary>
        public void SetQuality(bool high){view.allowHDR=true;view.depthTextureMode=high?DepthTextureMode.Depth:DepthTextureMode.None;finish.SetFloat("_Contact",high?1:0);}
        /// <summary>
        /// Every frame this camera renders goes through the material; Blit binds the source as the
        /// shader's _MainTex.
        /// </summary>
        void OnRenderImage(RenderTexture source,RenderTexture destination){Graphics.Blit(source,destination,finish);}
        void OnDestroy(){if(finish)Destroy(finish);}
    }
    public static class NaturalMaterials
    {
        /// <summary>
        /// A single cached mesh is returned to every caller, so editing it changes every rock that
        /// uses it.
        /// </summary>
        static Mesh rock;
        /// <summary>
        /// Instantiating the sphere's sharedMesh gives an editable copy, so the built-in primitive
        /// is left unchanged; the temporary object is then destroyed.
        /// </summary>
        public static Mesh Rock(){if(rock)return rock;var p=GameObject.CreatePrimitive(PrimitiveType.Sphere);rock=UnityEngine.Object.Instantiate(p.GetComponent<MeshFilter>().sharedMesh);UnityEngine.Object.Destroy(p);
            // Perlin noise in 0..1 scales each vertex from the centre by 0.78 to 1.26, and y is
            // floored at -0.25 to give a flat base. For example, n=0.5 gives a factor of 1.02, so
            // the bottom vertex (0,-0.5,0) moves to y -0.51 and is then raised to -0.25. Normals
            // and bounds are recomputed because the vertices moved.
            var v=rock.vertices;for(int i=0;i<v.Length;i++){var q=v[i];float n=Mathf.PerlinNoise(q.x*7.3f+q.y*3.1f+28,q.z*6.2f+q.y*1.7f+51);q*=.78F+n*.48F;q.y=Mathf.Max(q.y,-.25F);v[i]=q;}rock.name="Nepravidelný zvětralý kámen";rock.vertices=v;rock.RecalculateNormals();rock.RecalculateBounds();return rock;}
        /// <summary>
        /// Changes the given material in place, so every renderer sharing it changes too. An
        /// unknown kind keeps the current main texture and only gets the shader, the scale and the
        /// base relief of 0.25. Stone and bark also get a normal map with relief 0.65, and stone
        /// alone gets a roughness map.
        /// </summary>
        public static void Detail(Material m,string kind,float scale=.8f)
        {
            if(!m)return;
            m.shader=Resources.Load<Shader>("NaturalSurface");
            m.SetFloat("_Scale",scale);m.SetFloat("_Relief",.25F);
            string name=kind=="stone"?"RockAlbedo":kind=="wood"?"Wood":kind=="plaster"?"Plaster":kind=="sand"?"ArenaFooting":kind=="bark"?"TreeBark":null;
            if(name!=null)m.mainTexture=Resources.Load<Texture2D>("Art/"+name);
            if(kind=="stone"||kind=="bark"){m.SetTexture("_BumpMap",Resources.Load<Texture2D>("Art/"+(kind=="stone"?"RockNormal":"TreeBarkNormal")));m.SetFloat("_Relief",.65F);}
            if(kind=="stone"){m.SetTexture("_RoughMap",Resources.Load<Texture2D>("Art/RockRough"));m.SetFloat("_RoughWeight",1);}
        }
    }
    /// <summary>
    /// Read returns an empty string, which Parse rejects, so RiderProfile.Load takes its data from
    /// PlayerPrefs. Write only resets Failed and updates the status Message.
    /// </summary>
    public static class ProfileStorage
    {
        public static bool Failed { get; private set; }
        public static bool Browser => false;
        public static string Read() => "";
        public static string Message { get; private set; } = "Postup se ukládá automaticky";
        public static string RecoveryMessage { get; private set; } = "";
        public static void Write(string json) { Failed = false; Message = "Postup uložený na tomto počítači"; }
        public static bool Export() => false;
        public static void Import() { }
        public static void Recover() { }
    }

    [Serializable] public class RiderProfile
    {
        public string horseName = "Amálka", riderName = "Anna";
        public int breed, coat, mane, braid, saddle, bridle, pad, boots;
        public int skin, hair, jacket, breeches, helmet;
        public int dressage, cross, jumping, wins, starts, medals, tier;
        public float cleanliness = 72, hooves = 65, energy = 100, bond = 30;
        public bool created;
        public int weatherMode, dayMode;
        public float volume = .45F;
        public bool guide = true;
        public bool highQuality = true;
        public int model = 1;
        /// <summary>
        /// When set, Save returns before writing anything. The field is not serialized, so every
        /// parsed profile starts with it false.
        /// </summary>
        [NonSerialized] public bool transient;
        public int TotalXP { get { return dressage + cross + jumping; } }
        /// <summary>
        /// Integer division gives one level per 60 total XP; 50+40+35=125 gives level 3.
        /// </summary>
        public int Level { get { return 1 + TotalXP / 60; } }
        /// <summary>
        /// Starts at one set with no wins and adds one per win up to the four Equipment entries;
        /// two wins unlock indices 0 to 2.
        /// </summary>
        public int UnlockedEquipment { get { return Mathf.Min(4, 1 + wins); } }
        public int RequiredXP(int rank) { return 20 + rank * 25; }
        /// <summary>
        /// Rank 0 needs 20 in every discipline and rank 3 needs 95; a single weaker discipline
        /// blocks entry.
        /// </summary>
        public bool CanEnter(int rank) { return dressage >= RequiredXP(rank) && cross >= RequiredXP(rank) && jumping >= RequiredXP(rank); }
        /// <summary>
        /// Index 0 is dressage and 1 is cross; any other value, including out-of-range ones, maps
        /// to jumping.
        /// </summary>
        public int Skill(int d) { return d == 0 ? dressage : d == 1 ? cross : jumping; }
        /// <summary>
        /// AddSkill does not clamp, so a negative amount can push a skill below zero until the next
        /// Normalize.
        /// </summary>
        public void AddSkill(int d, int amount) { if (d == 0) dressage += amount; else if (d == 1) cross += amount; else jumping += amount; }
        public void Normalize()
        {
            breed = Mathf.Clamp(breed, 0, Catalog.Breeds.Length - 1);
            coat = Mathf.Clamp(coat, 0, Catalog.Coats.Length - 1);
            mane = Mathf.Clamp(mane, 0, Catalog.Manes.Length - 1);
            braid = Mathf.Clamp(braid, 0, Catalog.Braids.Length - 1);
            skin = Mathf.Clamp(skin, 0, Catalog.ClothColors.Length - 1);
            hair = Mathf.Clamp(hair, 0, Catalog.ClothColors.Length - 1);
            jacket = Mathf.Clamp(jacket, 0, Catalog.ClothColors.Length - 1);
            breeches = Mathf.Clamp(breeches, 0, Catalog.ClothColors.Length - 1);
            helmet = Mathf.Clamp(helmet, 0, Catalog.ClothColors.Length - 1);
            wins = Mathf.Max(0, wins);
            dressage = Mathf.Max(0, dressage);
            cross = Mathf.Max(0, cross);
            jumping = Mathf.Max(0, jumping);
            weatherMode = Mathf.Clamp(weatherMode, 0, 4);
            dayMode = Mathf.Clamp(dayMode, 0, 4);
            // Tack is clamped after wins on purpose. With negative wins, UnlockedEquipment would
            // be 0 and Clamp(x,0,-1) would return -1.
            saddle = Mathf.Clamp(saddle, 0, UnlockedEquipment - 1);
            bridle = Mathf.Clamp(bridle, 0, UnlockedEquipment - 1);
            pad = Mathf.Clamp(pad, 0, UnlockedEquipment - 1);
            boots = Mathf.Clamp(boots, 0, UnlockedEquipment - 1);
            cleanliness = Mathf.Clamp(cleanliness, 0, 100);
            hooves = Mathf.Clamp(hooves, 0, 100);
            energy = Mathf.Clamp(energy, 0, 100);
            bond = Mathf.Clamp(bond, 0, 100);
            // Empty or blank names fall back to the defaults, and longer names are cut to 24
            // characters.
            if (string.IsNullOrWhiteSpace(horseName)) horseName = "Amálka";
            if (string.IsNullOrWhiteSpace(riderName)) riderName = "Anna";
            if (horseName.Length > 24) horseName = horseName.Substring(0, 24);
            if (riderName.Length > 24) riderName = riderName.Substring(0, 24);
        }
        public static RiderProfile Load()
        {
            // The profile that is found is saved again, so both stores hold the same normalized
            // copy. A new profile is returned unsaved, with created false.
            RiderProfile item = Parse(ProfileStorage.Read());
            if (item != null) { item.Save(); return item; }
            RiderProfile prefs = Parse(PlayerPrefs.GetString("Podkova.Profile.v1", ""));
            if (prefs != null) { prefs.Save(); return prefs; }
            return new RiderProfile();
        }
        public static RiderProfile Parse(string json)
        {
            // Text that is empty, longer than 1048576 characters, or missing either key name is
            // rejected before any JSON parsing.
            if (string.IsNullOrWhiteSpace(json) || json.Length > 1048576 || !json.Contains("\"horseName\"") || !json.Contains("\"dressage\"")) return null;
            try
            {
                RiderProfile item = JsonUtility.FromJson<RiderProfile>(json);
                // NaN passes through Mathf.Clamp unchanged, so non-finite energy or cleanliness is
                // rejected here. Any parse exception also yields null.
                if (item == null || item.horseName == null || item.riderName == null || !float.IsFinite(item.energy) || !float.IsFinite(item.cleanliness)) return null;
                item.Normalize();
                return item;
            }
            catch { return null; }
        }
        public void Save()
        {
            if (transient) return;
            // Normalize changes this instance before it is serialized, so the caller's profile is
            // clamped as a side effect. The PlayerPrefs key must match the one Load reads, and
            // PlayerPrefs.Save writes it to disk.
            Normalize();
            string json = JsonUtility.ToJson(this);
            ProfileStorage.Write(json);
            PlayerPrefs.SetString("Podkova.Profile.v1", json);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Array lengths set the valid index ranges for RiderProfile.Normalize. Models and ModelLinks
    /// pair up by index, and the four ClothColors serve skin, hair, jacket, breeches and helmet
    /// alike.
    /// </summary>
    public static class Catalog
    {
        public static readonly string[] Breeds = { "Český teplokrevník", "Anglický plnokrevník", "Hannoverský kůň", "Irský sportovní kůň" };
        public static readonly string[] Coats = { "Ryzák", "Tmavý hnědák", "Vraník", "Bělouš", "Plavák" };
        public static readonly string[] Manes = { "Přirozená", "Černá", "Světlá", "Kaštanová" };
        public static readonly string[] Braids = { "Volná hříva", "Drezurní bobíky", "Krátká sportovní" };
        public static readonly string[] Disciplines = { "Drezura", "Cross country", "Parkur" };
        public static readonly string[] Ranks = { "Klubová všestrannost", "Oblastní pohár", "Národní šampionát", "Zlatá podkova" };
        public static readonly string[] Equipment = { "Základní", "Lesní kolekce", "Bordó kolekce", "Šampionská kolekce" };
        public static readonly string[] Models = { "Rancher", "Sport", "Low Poly Horse", "All Gaits", "Warhorse Lite", "Horse Game Ready" };
        public static readonly string[] ModelLinks = { "https://opengameart.org/node/10771", "https://opengameart.org/node/10771", "https://sketchfab.com/3d-models/free-to-use-low-poly-horse-527c570af430404ba8458d473db8cc20", "https://blendswap.com/blend/28627", "https://literock-studios.itch.io/warhorse-lite", "https://sketchfab.com/3d-models/horse-riggedgame-ready-bc64f4ff7966474ca9bacd42fa73a754" };
        public static readonly Color[] PadColors = { Hex("#e7ddc5"), Hex("#637b62"), Hex("#6f3041"), Hex("#18394d") };
        public static readonly Color[] ClothColors = { Hex("#223a47"), Hex("#51634c"), Hex("#78394c"), Hex("#d2c6ac") };
        public static Color Hex(string value) { ColorUtility.TryParseHtmlString(value, out Color color); return color; }
    }
}
