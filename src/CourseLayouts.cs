/*
 * Supplies fixed course routes with their per-tier derived values, and runs a day clock and eased
 * weather that drive lighting, fog, sky, global shader values, rain particles and rain sound.
 * CourseLayouts selects a shared point template by discipline (0 dressage, 1 cross-country,
 * anything else jumping) and tier 0–3, and derives heights, radii, halt times and descriptions
 * from the same clamped tier. EnvironmentWeather stays idle until Initialize sets its owner. Each
 * Update it eases clouds, rain, fog and wetness toward the target weather, then pushes them into
 * RenderSettings, the sky material, global shader floats and the rain emitter.
 */
using System;
using UnityEngine;

namespace Podkova
{
    /// <summary>
    /// Per-gate data; the radius and haltSeconds defaults equal Radius(0) and HaltSeconds(0).
    /// </summary>
    public class CourseGate
    {
        public Vector3 position, forward;
        public string label, gait;
        public bool jump, halt, dressage;
        public float width = 5f, height = 0.7f, radius = 3.2f, haltSeconds = 1.5f;
        public GameObject root;
        public LineRenderer ring;
    }

    /// <summary>
    /// Copies the main camera's rotation after Update has run, so the object stays parallel to the
    /// view plane; it does nothing while no camera is tagged main.
    /// </summary>
    public class FaceCamera : MonoBehaviour
    {
        private void LateUpdate()
        {
            if (Camera.main) transform.rotation = Camera.main.transform.rotation;
        }
    }

    public static class CourseLayouts
    {
        /// <summary>
        /// Tiers hold 6, 8, 10 and 12 points, matching the gait list lengths below, so a dressage
        /// point index is also a valid Gait index.
        /// </summary>
        private static readonly Vector2[][] dressage = {
            Points(-60,-70, -60,-45, -60,-17, -47,-23, -47,-66, -60,-45),
            Points(-60,-69, -72,-55, -48,-35, -60,-17, -73,-30, -73,-61, -60,-69, -60,-45),
            Points(-60,-69, -48,-56, -60,-45, -72,-33, -60,-19, -48,-33, -60,-45, -72,-57, -60,-69, -60,-45),
            Points(-60,-69, -48,-57, -48,-33, -60,-21, -72,-33, -72,-57, -60,-69, -48,-45, -60,-21, -72,-45, -60,-69, -60,-45)
        };
        /// <summary>
        /// Tiers hold 6, 8, 9 and 11 points.
        /// </summary>
        private static readonly Vector2[][] jumping = {
            Points(48,-42, 48,-9, 78,-5, 80,-38, 70,-66, 48,-66), Points(48,-43, 74,-17, 90,-38, 72,-62, 44,-59, 42,-20, 65,-4, 85,-8),
            Points(48,-42, 65,-15, 87,-30, 78,-59, 48,-67, 42,-36, 65,-4, 90,-7, 91,-34),
            Points(48,-43, 70,-21, 90,-38, 71,-65, 43,-58, 42,-28, 62,-7, 88,-12, 76,-42, 56,-62, 38,-68)
        };
        /// <summary>
        /// Every tier ends at (0,48), near the (0,49) start that CrossDistance assumes, and holds
        /// 7, 9, 10 and 12 points.
        /// </summary>
        private static readonly Vector2[][] cross = {
            Points(0,76, 18,108, 60,132, 101,98, 89,60, 42,45, 0,48),
            Points(-8,75, 18,108, 42,140, 76,139, 105,114, 108,82, 79,54, 40,46, 0,48),
            Points(-12,78, 18,108, 38,144, 73,151, 112,128, 120,96, 100,67, 70,48, 36,42, 0,48),
            Points(-18,78, 0,98, 18,108, 36,143, 69,158, 105,142, 130,112, 119,81, 95,57, 62,43, 30,41, 0,48)
        };
        private static readonly string[][] gaits = {
            new[] { "Krok", "Klus", "Krok", "Klus", "Cval", "Stůj" }, new[] { "Klus", "Klus", "Krok", "Cval", "Cval", "Klus", "Krok", "Stůj" },
            new[] { "Klus", "Cval", "Cval", "Klus", "Krok", "Cval", "Cval", "Klus", "Krok", "Stůj" },
            new[] { "Klus", "Cval", "Cval", "Cval", "Klus", "Klus", "Cval", "Klus", "Cval", "Klus", "Krok", "Stůj" }
        };

        /// <summary>
        /// Reads the values as x,y pairs; integer division drops an odd trailing value.
        /// </summary>
        private static Vector2[] Points(params float[] xy)
        {
            var points = new Vector2[xy.Length / 2];
            for (var i = 0; i < points.Length; i++) points[i] = new Vector2(xy[i * 2], xy[i * 2 + 1]);
            return points;
        }

        /// <summary>
        /// The clone keeps callers from changing the shared static templates.
        /// </summary>
        public static Vector2[] Route(int discipline, int tier, bool competition = false)
        {
            tier = Mathf.Clamp(tier, 0, 3);
            var template = discipline == 1 ? cross : discipline == 0 ? dressage : jumping;
            var points = (Vector2[])template[tier].Clone();
            if (competition)
            {
                // Cross-country reverses every point except the last, so the finish at (0,48)
                // stays last. Other disciplines mirror x instead: dressage about -60 (x -48
                // becomes -72) and jumping about 65 (x 48 becomes 82).
                if (discipline == 1) Array.Reverse(points, 0, points.Length - 1);
                else for (var i = 0; i < points.Length; i++) points[i].x = (discipline == 0 ? -120 : 130) - points[i].x;
            }
            return points;
        }
        /// <summary>
        /// Only the tier is clamped, so an index outside that tier's list throws.
        /// </summary>
        public static string Gait(int tier, int index) { return gaits[Mathf.Clamp(tier, 0, 3)][index]; }
        /// <summary>
        /// For example, jumping tier 2 in competition gives .6 + 2×.2 + .05 = 1.05, and
        /// cross-country tier 3 gives .55 + 3×.18 = 1.09.
        /// </summary>
        public static float Height(int discipline, int tier, bool competition = false) { return (discipline == 1 ? .55f : .6f) + Mathf.Clamp(tier, 0, 3) * (discipline == 1 ? .18f : .2f) + (competition ? .05f : 0f); }
        /// <summary>
        /// Shrinks from 3.2 down to 2.3 at tier 3.
        /// </summary>
        public static float Radius(int tier) { return 3.2f - Mathf.Clamp(tier, 0, 3) * .3f; }
        /// <summary>
        /// Grows from 1.5 s up to 3.0 s at tier 3.
        /// </summary>
        public static float HaltSeconds(int tier) { return 1.5f + Mathf.Clamp(tier, 0, 3) * .5f; }
        /// <summary>
        /// The dressage branch indexes by tier without clamping, so it needs tier 0–3. Route is
        /// called without the competition flag because mirroring and reversing never change the
        /// point count. For example, jumping tier 1 in competition yields 8 points and "do 85 cm".
        /// </summary>
        public static string Description(int discipline, int tier, bool competition = false)
        {
            if (discipline == 0) return new[] { "Přechody a zastavení", "Diagonály a pracovní cval", "Vlnovka a změny chodu", "Kruh a přesné přechody" }[tier] + " · " + dressage[tier].Length + " úkolů";
            return (discipline == 1 ? "Terénní okruh" : "Parkur") + " · " + Route(discipline, tier).Length + " bodů · do " + Mathf.RoundToInt(Height(discipline, tier, competition) * 100) + " cm";
        }
        /// <summary>
        /// Returns the shortest distance from p to any segment of all four cross-country templates.
        /// Each template is walked from (0,49), and each point is projected onto a segment with t
        /// clamped to 0..1. The .01 floor prevents division by zero on a zero-length segment.
        /// </summary>
        public static float CrossDistance(Vector2 p)
        {
            var best = float.MaxValue;
            foreach (var template in cross)
            {
                var previous = new Vector2(0, 49);
                foreach (var point in template)
                {
                    var d = point - previous;
                    var t = Mathf.Clamp01(Vector2.Dot(p - previous, d) / Mathf.Max(.01f, d.sqrMagnitude));
                    best = Mathf.Min(best, Vector2.Distance(p, previous + d * t));
                    previous = point;
                }
            }
            return best;
        }
    }

    /// <summary>
    /// Order 200 runs this Update after scripts with default order.
    /// </summary>
    [DefaultExecutionOrder(200)]
    public sealed class EnvironmentWeather : MonoBehaviour
    {
        private HorseGame owner;
        private System.Random random;
        private Material sky;
        /// <summary>
        /// hour stays in 0..24, and clouds, rainAmount, fog and wetness in 0..1. nextWeather is
        /// measured in scaled time and nextLighting in unscaled time.
        /// </summary>
        private float hour = 13f, clouds, rainAmount, fog, wetness, nextWeather, nextLighting, daylight = 1;
        /// <summary>
        /// Stays -1 until ApplyPreferences copies the profile modes; Update compares against these
        /// copies to spot changes.
        /// </summary>
        private int weatherPreference = -1, timePreference = -1;
        private WeatherKind target;
        private bool weatherChosen, automatic = true;
        private ParticleSystem rain;
        private AudioSource rainSound;
        private ReflectionProbe probe;
        /// <summary>
        /// Scaled time after which the environment lighting and reflection probe are re-rendered
        /// again.
        /// </summary>
        private float overrideUntil;

        public int WeatherChanges { get; private set; }
        public float Hour { get { return hour; } }
        public WeatherKind Kind { get { return target; } }
        public float Wetness { get { return wetness; } }
        public float RainAmount { get { return rainAmount; } }
        public int RainParticles { get { return rain ? rain.particleCount : 0; } }
        /// <summary>
        /// For example, full daylight under full rain gives 1 × (1 − .8) = .2.
        /// </summary>
        public float BirdVolume { get { return Mathf.Lerp(.2f, 1f, daylight) * (1f - rainAmount * .8f); } }
        public static readonly string[] WeatherNames = { "Náhodné počasí", "Slunečno", "Zataženo", "Déšť", "Mlha" };
        public static readonly string[] TimeNames = { "Plynoucí den", "Ráno", "Poledne", "Večer", "Noc" };
        /// <summary>
        /// Indexed by dayMode; entry 0 is never read because only modes above 0 fix the hour.
        /// </summary>
        private static readonly float[] FixedHours = { 0f, 8f, 13f, 17.5f, 23f };
        /// <summary>
        /// For example, hour 17.5 prints "17:30". The name index is shifted by one because entry 0
        /// pairs with weatherMode 0.
        /// </summary>
        public string Summary { get { return ((int)hour).ToString("00") + ":" + ((int)((hour % 1) * 60)).ToString("00") + " · " + WeatherNames[(int)target + 1]; } }

        /// <summary>
        /// Verification mode fixes the hour at 13:00 and disables the automatic clock and rerolls.
        /// Otherwise there is a 12% chance of 21–24h and else 7–19h. The sky material and rain must
        /// exist before ApplyLighting and UpdateRain use them. With weatherMode 0, ApplyPreferences
        /// rolls again, so WeatherChanges starts at 2.
        /// </summary>
        public void Initialize(HorseGame game, bool verification)
        {
            owner = game;
            automatic = !verification;
            random = new System.Random(Guid.NewGuid().GetHashCode());
            hour = verification ? 13f : random.NextDouble() < .12 ? 21f + (float)random.NextDouble() * 3 : 7f + (float)random.NextDouble() * 12;
            sky = new Material(Resources.Load<Shader>("WeatherSky"));
            sky.SetTexture("_MainTex", Resources.Load<Texture2D>("Art/CountrySky"));
            sky.SetFloat("_Exposure", .85f);
            RenderSettings.skybox = sky;
            probe = FindFirstObjectByType<ReflectionProbe>();
            BuildRain();
            ChooseWeather();
            ApplyPreferences();
            ApplyLighting(true);
        }

        /// <summary>
        /// Rolls 42% clear, 28% cloudy, 17% rain and 13% fog. A repeat of the current kind is
        /// shifted by 1–3 modulo 4, so every later roll changes the weather; for example, index 2
        /// plus 1+2 gives 5 % 4 = 1. The next roll comes 150–300 s later.
        /// </summary>
        private void ChooseWeather()
        {
            var roll = random.NextDouble();
            var next = roll < .42 ? WeatherKind.Clear : roll < .70 ? WeatherKind.Cloudy : roll < .87 ? WeatherKind.Rain : WeatherKind.Fog;
            if (weatherChosen && next == target) next = (WeatherKind)(((int)target + 1 + random.Next(3)) % 4);
            target = next;
            weatherChosen = true;
            WeatherChanges++;
            nextWeather = Time.time + 150f + (float)random.NextDouble() * 150f;
        }

        public void ResumeAutomatic()
        {
            automatic = true;
            ApplyPreferences();
        }

        /// <summary>
        /// weatherMode above 0 fixes the kind as mode − 1, mode 0 rolls while automatic, and
        /// otherwise the weather is clear. With dayMode 0 the current hour is kept.
        /// </summary>
        public void ApplyPreferences()
        {
            weatherPreference = owner.profile.weatherMode;
            timePreference = owner.profile.dayMode;
            if (weatherPreference > 0) target = (WeatherKind)(weatherPreference - 1);
            else if (automatic) ChooseWeather();
            else target = WeatherKind.Clear;
            if (timePreference > 0) hour = FixedHours[timePreference];
        }

        private void Update()
        {
            if (owner == null) return;
            if (weatherPreference != owner.profile.weatherMode || timePreference != owner.profile.dayMode) ApplyPreferences();
            // Adds 24/1800 hours per second, so a full day passes in 30 real minutes.
            if (automatic && timePreference == 0) hour = Mathf.Repeat(hour + Time.deltaTime * (24f / 1800f), 24f);
            if (automatic && weatherPreference == 0 && Time.time >= nextWeather) ChooseWeather();
            var cloudTarget = target == WeatherKind.Clear ? 0f : target == WeatherKind.Cloudy ? .8f : target == WeatherKind.Rain ? 1f : .65f;
            // A full 0-to-1 swing of clouds, rain or fog takes 24 s.
            var speed = Time.deltaTime / 24f;
            clouds = Mathf.MoveTowards(clouds, cloudTarget, speed);
            rainAmount = Mathf.MoveTowards(rainAmount, target == WeatherKind.Rain ? 1f : 0f, speed);
            fog = Mathf.MoveTowards(fog, target == WeatherKind.Fog ? 1f : 0f, speed);
            // Wetness fills in 65 s while rain exceeds .15 and dries over 180 s.
            wetness = Mathf.MoveTowards(wetness, rainAmount > .15f ? 1f : 0f, Time.deltaTime / (rainAmount > .15f ? 65f : 180f));
            // Unscaled time keeps lighting updating four times a second even when timeScale is
            // zero.
            if (Time.unscaledTime >= nextLighting) { nextLighting = Time.unscaledTime + .25f; ApplyLighting(false); }
            UpdateRain();
        }

        /// <summary>
        /// Snaps the eased values straight to their targets and leaves automatic off until
        /// ResumeAutomatic. While automatic is off, Update neither advances the hour nor rerolls
        /// the weather.
        /// </summary>
        public void Preview(float atHour, WeatherKind kind)
        {
            automatic = false;
            hour = Mathf.Repeat(atHour, 24f);
            target = kind;
            clouds = kind == WeatherKind.Rain ? 1f : kind == WeatherKind.Cloudy ? .8f : kind == WeatherKind.Clear ? 0f : .65f;
            rainAmount = kind == WeatherKind.Rain ? 1f : 0f;
            fog = kind == WeatherKind.Fog ? 1f : 0f;
            wetness = rainAmount;
            if (kind != WeatherKind.Rain && rain) rain.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            ApplyLighting(true);
            UpdateRain();
        }

        private void ApplyLighting(bool refresh)
        {
            // The sine is 0 at 6:00 and 18:00, 1 at noon and −1 at midnight.
            var sun = Mathf.Sin((hour - 6f) / 24f * Mathf.PI * 2f);
            // At 18:00 the sine is 0, InverseLerp gives .351, and SmoothStep gives about .28,
            // which twilight also equals because its own ramp is 0 there.
            daylight = Mathf.SmoothStep(0, 1, Mathf.InverseLerp(-.13f, .24f, sun));
            var twilight = (1f - Mathf.SmoothStep(0, 1, Mathf.InverseLerp(.05f, .48f, sun))) * daylight;
            var light = RenderSettings.sun;
            if (light)
            {
                // The .74 factor caps elevation at about 67°; below the horizon the light stays
                // tilted 28° downward.
                var elevation = sun >= 0 ? Mathf.Asin(sun) * Mathf.Rad2Deg * .74f : 28f;
                // Yaw is 35° at noon and turns 12° per hour.
                light.transform.rotation = Quaternion.Euler(elevation, 35f + (hour - 12f) * 12f, 0);
                light.color = Color.Lerp(new Color(.48f, .61f, .91f), Color.Lerp(new Color(1, .96f, .88f), new Color(1, .60f, .34f), twilight * .75f), daylight);
                light.intensity = Mathf.Lerp(.3f, 1.2f, daylight) * Mathf.Lerp(1f, .47f, clouds);
                light.shadowStrength = Mathf.Lerp(.75f, .3f, clouds);
                sky.SetVector("_SunDirection", -light.transform.forward);
            }
            RenderSettings.ambientSkyColor = Color.Lerp(new Color(.36f, .43f, .56f), new Color(.65f, .72f, .81f), daylight) * Mathf.Lerp(1, .8f, clouds);
            RenderSettings.ambientEquatorColor = Color.Lerp(new Color(.28f, .33f, .41f), new Color(.49f, .54f, .49f), daylight);
            RenderSettings.ambientGroundColor = Color.Lerp(new Color(.20f, .25f, .31f), new Color(.32f, .35f, .28f), daylight);
            var weatherFog = Color.Lerp(new Color(.67f, .76f, .80f), new Color(.52f, .57f, .61f), clouds);
            RenderSettings.fogColor = Color.Lerp(new Color(.075f, .10f, .16f), weatherFog, daylight);
            // For example, full rain with full clouds gives .0022 + .0015 + .002 = .0057.
            RenderSettings.fogDensity = .0022f + clouds * .0015f + rainAmount * .002f + fog * .014f;
            RenderSettings.fog = !owner.inHall;
            sky.SetFloat("_Daylight", daylight); sky.SetFloat("_Clouds", clouds); sky.SetFloat("_Twilight", twilight);
            sky.SetFloat("_Rotation", 65f + Mathf.Max(0, owner.world.ActiveVenue) * 12f);
            Shader.SetGlobalFloat("_PodkovaWetness", wetness);
            Shader.SetGlobalFloat("_PodkovaRain", rainAmount);
            Shader.SetGlobalFloat("_PodkovaWind", 1 + rainAmount * 1.2f);
            if (owner.cameraRig) owner.cameraRig.backgroundColor = RenderSettings.fogColor;
            if (owner.cameraRig) owner.cameraRig.GetComponent<NaturalRendering>().SetExposure(Mathf.Lerp(1.5f, 1.04f, daylight));
            // Without refresh, environment lighting and the probe update at most once every 12 s
            // of scaled time.
            if (refresh || Time.time > overrideUntil)
            {
                overrideUntil = Time.time + 12f;
                DynamicGI.UpdateEnvironment();
                if (probe) probe.RenderProbe();
            }
        }

        /// <summary>
        /// The emitter starts stopped with zero emission, and UpdateRain starts it.
        /// </summary>
        private void BuildRain()
        {
            var go = new GameObject("Déšť kolem hráčky"); go.transform.SetParent(transform, false);
            rain = go.AddComponent<ParticleSystem>(); rain.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = rain.main; main.loop = true; main.playOnAwake = false; main.cullingMode = ParticleSystemCullingMode.AlwaysSimulate;
            main.maxParticles = 1800; main.startLifetime = 1.5f; main.startSpeed = 0; main.startSize = .035f; main.startColor = new Color(.8f, .87f, 1f, .55f); main.simulationSpace = ParticleSystemSimulationSpace.World;
            var shape = rain.shape; shape.shapeType = ParticleSystemShapeType.Box; shape.scale = new Vector3(34, 2, 34);
            var velocity = rain.velocityOverLifetime; velocity.enabled = true; velocity.space = ParticleSystemSimulationSpace.World; velocity.x = -1.5f; velocity.y = -17f; velocity.z = .5f;
            var emission = rain.emission; emission.enabled = true; emission.rateOverTime = 0;
            var renderer = go.GetComponent<ParticleSystemRenderer>(); renderer.renderMode = ParticleSystemRenderMode.Stretch; renderer.lengthScale = 9; renderer.velocityScale = .025f;
            renderer.material = new Material(Resources.Load<Shader>("RainDrop")); renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            // The fixed seed makes the noise identical on every run.
            var data = new float[64000]; var smooth = 0f; var rng = new System.Random(662);
            // White noise is low-passed with a .13 lerp and mixed with some raw noise. The first
            // and last 800 samples fade, so the looped clip's seam falls silent.
            for (var i = 0; i < data.Length; i++) { var white = (float)rng.NextDouble() * 2f - 1f; smooth = Mathf.Lerp(smooth, white, .13f); data[i] = (smooth * .6f + white * .16f) * Mathf.Min(1, i / 800f) * Mathf.Min(1, (data.Length - i) / 800f); }
            // 64000 mono samples at 16000 Hz make a 4 s loop.
            var clip = AudioClip.Create("Šum deště", data.Length, 1, 16000, false); clip.SetData(data, 0);
            // The source plays from the start at volume 0, and UpdateRain only changes the volume.
            rainSound = go.AddComponent<AudioSource>(); rainSound.clip = clip; rainSound.loop = true; rainSound.volume = 0; rainSound.Play();
        }

        private void UpdateRain()
        {
            if (!rain || !owner.cameraRig) return;
            // Spawning 16 m up at 17 m/s for 1.5 s gives drops about 25 m of fall, reaching below
            // the camera.
            rain.transform.position = owner.cameraRig.transform.position + Vector3.up * 16f;
            var active = !owner.inHall && !owner.paused;
            var emission = rain.emission;
            // For example, rainAmount .5 on low quality emits 140 drops per second.
            emission.rateOverTime = active ? rainAmount * (owner.profile.highQuality ? 850 : 280) : 0;
            // StopEmitting lets drops already in the air finish falling.
            if (active && rainAmount > .01f) { if (!rain.isPlaying) rain.Play(); } else if (rain.isPlaying) rain.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            rainSound.volume = active ? owner.profile.volume * rainAmount * .38f : 0;
        }
    }
}
