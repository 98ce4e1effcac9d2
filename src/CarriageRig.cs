/*
 * Builds a four-wheeled carriage from primitive shapes, procedural torus meshes and line
 * renderers. Every late frame it places the carriage a fixed tow distance behind the horse, fits
 * the body and both axles to the terrain, and redraws the shafts, brackets, tugs and traces.
 * Initialize must run first: it creates materials, builds the geometry, binds the shaft anchors on
 * the horse and snaps the carriage into place. Pose computes the heading and ground point for both
 * CanFollow, which only tests a candidate horse pose, and LateUpdate, which applies it. ShaftPoint
 * yields the same nine-sample shaft curve for the obstacle test and for drawing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Podkova
{
    /// <summary>Four-wheel horse carriage with persistent shafts, ground adaptation and driver seat.</summary>
    [DefaultExecutionOrder(-20)]
    public sealed class CarriageRig : MonoBehaviour
    {
        /// <summary>
        /// Node placed just above the bench cushion, whose top is at 1.57; it is null until Build
        /// runs.
        /// </summary>
        public Transform DriverSeat { get; private set; }
        /// <summary>
        /// Sum of the per-frame moves shorter than one metre; ResetBehindHorse sets it back to
        /// zero.
        /// </summary>
        public float DistanceTravelled { get; private set; }
        /// <summary>
        /// Horizontal distance from the horse's position back to the carriage origin, used by both
        /// Pose and ResetBehindHorse.
        /// </summary>
        public const float TowLength = 3.05f;
        /// <summary>
        /// Degrees from the carriage yaw to the horse yaw, clamped to ±55 in FollowGround.
        /// </summary>
        public float SteeringAngle { get; private set; }
        public float WheelRotation { get; private set; }
        /// <summary>
        /// Empty after a passing CanFollow or a reset; otherwise holds the message of the first
        /// failed check.
        /// </summary>
        public string BlockReason { get; private set; } = "";
        /// <summary>
        /// Parallel lists: radii[i] is the radius of wheels[i], in build order rear negative-x,
        /// rear positive-x, front negative-x, front positive-x.
        /// </summary>
        readonly List<Transform> wheels = new List<Transform>(); readonly List<float> radii = new List<float>();
        /// <summary>
        /// Slot 0 is the horse's negative-x side and slot 1 the positive side; slots stay null when
        /// BindHorse finds no matching anchor.
        /// </summary>
        readonly Transform[] shaftAnchors = new Transform[2], traceAnchors = new Transform[2];
        /// <summary>
        /// One renderer per side, with the same 0 and 1 slots; shafts hold 9 points, traces and
        /// tugs 3, brackets 2.
        /// </summary>
        readonly LineRenderer[] shafts = new LineRenderer[2], traces = new LineRenderer[2], shaftBrackets = new LineRenderer[2], shaftTugs = new LineRenderer[2];
        /// <summary>
        /// Result buffer for OverlapBoxNonAlloc; CanFollow only tests whether the count is above
        /// zero.
        /// </summary>
        readonly Collider[] overlaps = new Collider[16];
        readonly List<Light> lamps = new List<Light>(); HorseActor horse; Countryside world; Transform frontAxle, rearAxle; Material wood, paint, iron, tyre, cushion, brass, leather;
        /// <summary>
        /// wheelAngle is the distance in metres multiplied by Rad2Deg, so dividing it by a wheel
        /// radius gives that wheel's spin in degrees; previous is last frame's position.
        /// </summary>
        float wheelAngle; Vector3 previous;

        /// <summary>
        /// Until this runs, horse is null and LateUpdate returns early. Materials must exist before
        /// Build, and ResetBehindHorse needs the axles and wheels that Build creates.
        /// </summary>
        public void Initialize(HorseActor animal, Countryside terrain)
        {
            horse = animal; world = terrain;
            wood = world.Mat("Jasan kočáru", Catalog.Hex("#826044"), "Wood", .25f); wood.SetFloat("_ObjectSpace", 1);
            paint = world.Mat("Zelený lak kočáru", Catalog.Hex("#254d43"), null, .38f);
            iron = world.Mat("Kování kočáru", Catalog.Hex("#3c4544"), null, .5f); iron.SetFloat("_Metallic", .65f);
            brass = world.Mat("Mosaz kočáru", Catalog.Hex("#bca068"), null, .6f); brass.SetFloat("_Metallic", .7f);
            tyre = world.Mat("Pryžové obruče", Catalog.Hex("#202523"), null, .12f);
            cushion = world.Mat("Kožené čalounění", Catalog.Hex("#30271e"), null, .22f); leather = world.Mat("Tažné řemeny", Catalog.Hex("#33261b"), null, .15f);
            Build(); BindHorse(); ResetBehindHorse();
        }
        /// <summary>
        /// Helper that parents new shapes to the carriage root unless another parent is given.
        /// </summary>
        GameObject Part(string name, PrimitiveType shape, Vector3 p, Vector3 size, Material material, Transform parent = null) => Countryside.Shape(name, shape, p, size, material, parent ? parent : transform, false);
        void Beam(string name, Vector3 a, Vector3 b, float radius, Material material, Transform parent = null) => Countryside.Beam(name, a, b, radius, material, parent ? parent : transform);
        Transform Node(string name, Vector3 p, Transform parent = null) { var item = new GameObject(name).transform; item.SetParent(parent ? parent : transform, false); item.localPosition = p; return item; }

        void Build()
        {
            // A real box chassis: floor, two long rails, tailboard and narrow board floor.
            Part("Podlaha korby", PrimitiveType.Cube, new Vector3(0f, .89f, -.02f), new Vector3(1.46f, .12f, 2.12f), wood);
            // Nine boards spaced 0.16 apart from x = -0.64 to 0.64, each 0.15 wide, leaving 1 cm
            // gaps just above the floor top at 0.95.
            for (int i = 0; i < 9; i++) Part("Podlahové prkno", PrimitiveType.Cube, new Vector3(-.64f + i * .16f, .957f, -.03f), new Vector3(.15f, .025f, 2.02f), wood);
            // Each part is mirrored across the centre line by multiplying its x by -1 and 1.
            foreach (int side in new[] { -1, 1 })
            {
                Part("Podélný rám", PrimitiveType.Cube, new Vector3(side * .52f, .69f, 0f), new Vector3(.12f, .15f, 2.4f), paint);
                Part("Bočnice korby", PrimitiveType.Cube, new Vector3(side * .73f, 1.12f, -.22f), new Vector3(.065f, .45f, 1.7f), paint);
                Beam("Horní lem korby", new Vector3(side * .75f, 1.36f, -1.08f), new Vector3(side * .75f, 1.36f, .65f), .035f, brass);
                Part("Stupátko", PrimitiveType.Cube, new Vector3(side * .93f, .62f, .12f), new Vector3(.34f, .06f, .46f), iron);
                Beam("Madlo při nastupování", new Vector3(side * .74f, 1.10f, .62f), new Vector3(side * .74f, 1.69f, .62f), .025f, brass);
                Part("Kozlík · podpěra", PrimitiveType.Cube, new Vector3(side * .52f, 1.2f, .36f), new Vector3(.10f, .50f, .13f), wood);
            }
            Part("Zadní čelo korby", PrimitiveType.Cube, new Vector3(0f, 1.12f, -1.08f), new Vector3(1.50f, .45f, .065f), paint);
            Part("Kozlík · lavice", PrimitiveType.Cube, new Vector3(0f, 1.44f, .36f), new Vector3(1.34f, .12f, .49f), wood);
            Part("Kozlík · sedák", PrimitiveType.Cube, new Vector3(0f, 1.52f, .37f), new Vector3(1.28f, .10f, .45f), cushion);
            Part("Kozlík · opěradlo", PrimitiveType.Cube, new Vector3(0f, 1.76f, .10f), new Vector3(1.34f, .37f, .09f), paint);
            Part("Opěrka nohou vozatajky", PrimitiveType.Cube, new Vector3(0f, .99f, .99f), new Vector3(1.22f, .07f, .65f), iron);
            for (int i = 0; i < 6; i++) Part("Protiskluzová lišta", PrimitiveType.Cube, new Vector3(0f, 1.03f, .74f + i * .09f), new Vector3(1.14f, .015f, .025f), tyre);
            Part("Zadní lavice", PrimitiveType.Cube, new Vector3(0f, 1.15f, -.76f), new Vector3(1.25f, .16f, .45f), cushion);
            DriverSeat = Node("Sedící vozatajka", new Vector3(0f, 1.64f, .37f));
            // Initial axle heights equal the wheel radii, 0.48 at the front and 0.58 at the rear;
            // PlaceAxle resets both every frame.
            frontAxle = Node("Otočná přední náprava", new Vector3(0f, .48f, .86f)); rearAxle = Node("Zadní náprava", new Vector3(0f, .58f, -.86f));
            Part("Točnice", PrimitiveType.Cylinder, new Vector3(0f, .72f, .86f), new Vector3(.54f, .035f, .54f), iron);
            foreach (int end in new[] { -1, 1 })
            {
                // end -1 builds the rear axle with the larger 0.58 wheels, and end 1 the front
                // axle with 0.48 wheels; z, radius and axle are always chosen together.
                float z = end < 0 ? -.86f : .86f; float radius = end < 0 ? .58f : .48f; Transform axle = end > 0 ? frontAxle : rearAxle;
                Beam("Náprava", new Vector3(-1.02f, 0f, 0f), new Vector3(1.02f, 0f, 0f), .045f, iron, axle);
                foreach (int x in new[] { -1, 1 })
                {
                    // The new index equals wheels.Count, and adding the radius in the same step
                    // keeps both lists aligned.
                    var wheel = Node("Kočárové kolo " + wheels.Count, new Vector3(x * .93f, 0f, 0f), axle); wheels.Add(wheel); radii.Add(radius);
                    // The tyre tube is centred 0.035 inside the radius with a 0.035 thickness, so
                    // its outer edge lies exactly on the wheel radius.
                    Ring("Pryžová obruč", wheel, radius - .035f, .035f, tyre); Ring("Dřevěný ráfek", wheel, radius - .062f, .03f, paint);
                    for (int s = 0; s < 12; s++)
                    {
                        float a = s * Mathf.PI / 6f;
                        // Twelve spokes 30° apart in the local YZ plane, so each wheel spins about
                        // its local X axis, as FollowGround expects.
                        Vector3 dir = new Vector3(0f, Mathf.Cos(a), Mathf.Sin(a));
                        Beam("Paprsek kola", dir * .085f, dir * (radius - .065f), .018f, wood, wheel);
                    }
                    Beam("Náboj kola", new Vector3(-.11f, 0f, 0f), new Vector3(.11f, 0f, 0f), .09f, paint, wheel); Part("Kryt náboje", PrimitiveType.Sphere, new Vector3(x * .13f, 0f, 0f), new Vector3(.06f, .14f, .14f), brass, wheel);
                    // Three stacked leaf layers 1.4 cm apart are built for each wheel. Each is a
                    // nine-point parabola spanning 0.86 m around the axle z and parented to the
                    // body: height 0.7 at t = 0 and t = 1, and 0.6 at t = 0.5.
                    for (int layer = 0; layer < 3; layer++)
                    {
                        Vector3 previousPoint = Vector3.zero;
                        for (int step = 0; step < 9; step++)
                        {
                            float t = step / 8f;
                            var point = new Vector3(x * .52f, .6f + layer * .014f + .1f * Mathf.Pow(t * 2 - 1, 2), z - .43f + t * .86f);
                            if (step > 0) Beam("Listové pero", previousPoint, point, .012f, iron);
                            previousPoint = point;
                        }
                    }
                }
            }
            foreach (int side in new[] { -1, 1 })
            {
                Beam("Držák svítilny", new Vector3(side * .70f, 1.2f, .79f), new Vector3(side * .83f, 1.55f, .79f), .02f, iron);
                Part("Kočárová svítilna", PrimitiveType.Cube, new Vector3(side * .83f, 1.62f, .79f), new Vector3(.17f, .25f, .18f), brass);
                Part("Sklo svítilny", PrimitiveType.Cube, new Vector3(side * .83f, 1.62f, .885f), new Vector3(.12f, .16f, .02f), world.cream);
                // Each light sits ahead of its glass at z 1.02 and starts at zero intensity until
                // LateUpdate sets it from the sun.
                var lamp = Node("Světlo kočárové svítilny", new Vector3(side * .83f, 1.62f, 1.02f)).gameObject.AddComponent<Light>();
                lamp.type = LightType.Point; lamp.color = new Color(1f, .76f, .45f); lamp.range = 10f; lamp.intensity = 0f; lamps.Add(lamp);
            }
            for (int i = 0; i < 2; i++)
            {
                // The position counts match what LateUpdate writes: nine shaft samples, three
                // trace and tug points, two bracket points.
                shafts[i] = Line("Dřevěná oj " + i, 9, .045f, wood); traces[i] = Line("Pobočnice " + i, 3, .022f, leather);
                shaftBrackets[i] = Line("Držák oje " + i, 2, .035f, iron); shaftTugs[i] = Line("Nosný řemen oje " + i, 3, .025f, leather);
            }
        }

        /// <summary>
        /// Builds a torus around the local X axis: 64 segments around the wheel and 8 around the
        /// tube. The vertex index is a * sides + b, and the modulo wraps join the last segment back
        /// to the first.
        /// </summary>
        void Ring(string name, Transform parent, float radius, float tube, Material material)
        {
            const int rings = 64, sides = 8;
            var vertices = new Vector3[rings * sides]; var normals = new Vector3[vertices.Length]; var uvs = new Vector2[vertices.Length]; var triangles = new List<int>();
            for (int a = 0; a < rings; a++) for (int b = 0; b < sides; b++)
                {
                    float theta = a * Mathf.PI * 2 / rings, phi = b * Mathf.PI * 2 / sides; int index = a * sides + b;
                    // The normal equals circle because ring is a unit vector perpendicular to
                    // right, so circle is already unit length.
                    Vector3 ring = new Vector3(0, Mathf.Cos(theta), Mathf.Sin(theta)), circle = ring * Mathf.Cos(phi) + Vector3.right * Mathf.Sin(phi);
                    normals[index] = circle; vertices[index] = ring * radius + circle * tube; uvs[index] = new Vector2(a / (float)rings, b / (float)sides);
                    // Each grid cell gives two triangles; for example, a = 63 and b = 7 wrap to
                    // segment 0 and side 0.
                    int nextRing = (((a + 1) % rings) * sides) + b, nextSide = ((a + 1) % rings) * sides + (b + 1) % sides, currentSide = a * sides + (b + 1) % sides;
                    triangles.AddRange(new[] { index, nextRing, nextSide, index, nextSide, currentSide });
                }
            var mesh = new Mesh { name = name, vertices = vertices, normals = normals, uv = uvs, triangles = triangles.ToArray() };
            var item = new GameObject(name); item.transform.SetParent(parent, false); item.AddComponent<MeshFilter>().sharedMesh = mesh;
            item.AddComponent<MeshRenderer>().sharedMaterial = material;
        }
        LineRenderer Line(string name, int count, float width, Material material)
        {
            var item = new GameObject(name); item.transform.SetParent(transform, false); var line = item.AddComponent<LineRenderer>();
            // World-space positions, so LateUpdate writes world points directly every frame.
            line.positionCount = count; line.useWorldSpace = true; line.generateLightingData = true; line.widthMultiplier = width; line.sharedMaterial = material;
            line.numCornerVertices = 4; line.numCapVertices = 4; line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On; return line;
        }

        /// <summary>
        /// Scans every transform under horse.visual and assigns shaft and trace anchors to a side
        /// by the sign of their x in the horse's local space. When several names match on one side,
        /// the last one found wins.
        /// </summary>
        public void BindHorse()
        {
            foreach (var anchor in horse.visual.GetComponentsInChildren<Transform>())
            {
                int side = horse.transform.InverseTransformPoint(anchor.position).x < 0f ? 0 : 1;
                if (anchor.name.StartsWith("DrivingShaft")) shaftAnchors[side] = anchor;
                if (anchor.name.StartsWith("DrivingTrace")) traceAnchors[side] = anchor;
            }
        }

        /// <summary>
        /// Aligns the yaw with the horse and puts the origin TowLength behind it. FollowGround then
        /// re-levels the body. Resetting previous keeps the jump from counting as travel.
        /// </summary>
        public void ResetBehindHorse()
        {
            transform.rotation = Quaternion.Euler(0f, horse.yaw, 0f);
            Vector3 p = horse.transform.position - horse.transform.forward * TowLength; p.y = Countryside.Height(p.x, p.z);
            transform.position = p; previous = p; DistanceTravelled = 0f; BlockReason = ""; FollowGround();
        }
        /// <summary>
        /// The point 0.86 behind the origin is the rear axle, so the carriage turns about its rear
        /// axle toward the horse. When the horizontal gap is under 0.1 m, the horse yaw is used
        /// instead. The result always lies exactly TowLength behind the horse along that heading.
        /// </summary>
        void Pose(Vector3 animal, float yaw, out Vector3 point, out Quaternion rotation)
        {
            Vector3 coupling = transform.position - transform.forward * .86f, travel = animal - coupling; travel.y = 0f;
            float heading = travel.sqrMagnitude > .01f ? Quaternion.LookRotation(travel).eulerAngles.y : yaw;
            rotation = Quaternion.Euler(0f, heading, 0f); point = animal - rotation * Vector3.forward * TowLength; point.y = Countryside.Height(point.x, point.z);
        }
        /// <summary>
        /// Tests a candidate horse position and yaw without moving anything. The checks run in
        /// order: heading angle, body box, then both shafts.
        /// </summary>
        public bool CanFollow(Vector3 animal, float yaw)
        {
            Pose(animal, yaw, out Vector3 point, out Quaternion rotation);
            // For example, a carriage heading of 0° with a horse yaw of 90° gives a 90°
            // difference, which exceeds 78° and blocks.
            if (Mathf.Abs(Mathf.DeltaAngle(rotation.eulerAngles.y, yaw)) > 78f) { BlockReason = "Zápřah je zalomený · srovnej koně s kočárem"; return false; }
            // The box has half extents 1.08 × 0.72 × 1.3, is centred 1.05 m above the ground
            // point, turns with the carriage and tests only SolidLayer, ignoring triggers.
            int count = Physics.OverlapBoxNonAlloc(point + Vector3.up * 1.05f, new Vector3(1.08f, .72f, 1.3f), overlaps, rotation, 1 << Countryside.SolidLayer, QueryTriggerInteraction.Ignore);
            if (count > 0) { BlockReason = "Kočár potřebuje více místa"; return false; }
            // Consecutive samples of each shaft are joined by capsules of 6 cm radius, on the same
            // curve that is rendered.
            for (int side = 0; side < 2; side++)
            {
                Vector3 previousPoint = ShaftPoint(side, 0, animal, yaw, point, rotation);
                for (int i = 1; i < 9; i++)
                {
                    var current = ShaftPoint(side, i, animal, yaw, point, rotation);
                    if (Physics.CheckCapsule(previousPoint, current, .06f, 1 << Countryside.SolidLayer, QueryTriggerInteraction.Ignore)) { BlockReason = "Oj narazila na překážku"; return false; }
                    previousPoint = current;
                }
            }
            BlockReason = ""; return true;
        }
        static float Ground(Vector3 p) => Countryside.TrainingMeshHeight(p.x, p.z);
        /// <summary>
        /// Samples the ground 0.86 m ahead and behind and 0.93 m to each side. Height is the mean
        /// of the four samples, and pitch and roll come from the height differences over 1.72 and
        /// 1.86. Example: ground 0.1 higher ahead gives a pitch of -atan2(0.1, 1.72), about -3.3°,
        /// which lifts the nose.
        /// </summary>
        void FollowGround()
        {
            Vector3 p = transform.position; float yaw = transform.eulerAngles.y; var h = Quaternion.Euler(0f, yaw, 0f);
            Vector3 forward = h * Vector3.forward, right = h * Vector3.right;
            float aftLeft = Ground(p - forward * .86f), foreLeft = Ground(p + forward * .86f), aftRight = Ground(p - right * .93f), foreRight = Ground(p + right * .93f);
            p.y = (aftLeft + foreLeft + aftRight + foreRight) * .25f;
            transform.position = p;
            transform.rotation = h * Quaternion.Euler(-Mathf.Atan2(foreLeft - aftLeft, 1.72f) * Mathf.Rad2Deg, 0f, Mathf.Atan2(foreRight - aftRight, 1.86f) * Mathf.Rad2Deg);
            SteeringAngle = Mathf.Clamp(Mathf.DeltaAngle(yaw, horse.yaw), -55f, 55f); frontAxle.localRotation = Quaternion.Euler(0f, SteeringAngle, 0f);
            PlaceAxle(rearAxle, -.86f, .58f, yaw); PlaceAxle(frontAxle, .86f, .48f, yaw + SteeringAngle);
            // The spin angle equals distance over radius: 1 m of travel gives 57.3 / 0.58, about
            // 98.8° on a rear wheel.
            for (int i = 0; i < wheels.Count; i++) wheels[i].localRotation = Quaternion.Euler(wheelAngle / radii[i], 0f, 0f);
        }
        /// <summary>
        /// Starts at the body point radius above the axle z and repeats a cycle. Each pass samples
        /// the ground under both wheels along the current roll, sets the centre to their mean plus
        /// radius, and takes the roll from the height difference over the 1.86 track. Example: with
        /// left at 0 and right at 0.1, the roll is about 3.1°.
        /// </summary>
        void PlaceAxle(Transform axle, float z, float radius, float heading)
        {
            Vector3 center = transform.TransformPoint(new Vector3(0f, radius, z));
            var rotation = Quaternion.Euler(0f, heading, 0f);
            // Six iterations keep the complete axle plane on the terrain after suspension rolls the body.
            for (int i = 0; i < 6; i++)
            {
                Vector3 side = rotation * Vector3.right, down = rotation * Vector3.up, leftPoint = center - side * .93f - down * radius, rightPoint = center + side * .93f - down * radius;
                float left = Ground(leftPoint), right = Ground(rightPoint);
                center.y = (left + right) * .5f + down.y * radius;
                float roll = Mathf.Atan2(right - left, 1.86f * Mathf.Max(.4f, new Vector2(side.x, side.z).magnitude)) * Mathf.Rad2Deg;
                rotation = Quaternion.Euler(0f, heading, 0f) * Quaternion.Euler(0f, 0f, roll);
            }
            axle.SetPositionAndRotation(center, rotation);
        }

        /// <summary>
        /// Returns the world-space front tip of a shaft, using the bound anchor or a default point
        /// beside the horse when none was bound.
        /// </summary>
        Vector3 ShaftEnd(int index)
        {
            float side = index == 0 ? -1 : 1;
            Vector3 local = shaftAnchors[index] ? horse.transform.InverseTransformPoint(shaftAnchors[index].position) : new Vector3(side * .5f, 1.02f, .04f);
            // Each wrist uses the animal's own horizontal gap; never extend one rod across the body.
            local.x = side * Mathf.Max(.64f, Mathf.Abs(local.x) + .14f); local.y += .2f;
            return horse.transform.TransformPoint(local);
        }
        /// <summary>
        /// Samples 0–4 follow a cubic Bézier from the axle bracket point to a flank point 1.3 m
        /// behind the horse origin. Samples 4–8 run straight to the tip. Both pieces give the flank
        /// point at sample 4, so the curve is continuous.
        /// </summary>
        Vector3 ShaftPoint(int index, int sample, Vector3 animal, float yaw, Vector3 carriagePoint, Quaternion carriageRotation, bool rendered = false)
        {
            float side = index == 0 ? -1 : 1;
            var animalRotation = Quaternion.Euler(0f, yaw, 0f);
            // The tip is taken into the horse's current local space and then re-placed at the
            // candidate position and yaw, so CanFollow can test a pose the horse has not reached.
            var local = horse.transform.InverseTransformPoint(ShaftEnd(index));
            var horseEnd = animal + animalRotation * local;
            Vector3 coupling = carriagePoint + carriageRotation * Vector3.forward * .86f; coupling.y = Ground(coupling) + .48f;
            // Uses the same ±55° steering clamp as FollowGround, so the tested shaft matches the
            // drawn one.
            var axleHeading = Quaternion.Euler(0f, carriageRotation.eulerAngles.y + Mathf.Clamp(Mathf.DeltaAngle(carriageRotation.eulerAngles.y, yaw), -55f, 55f), 0f);
            // When drawing, the real front axle transform is used, so the shaft meets the rendered
            // bracket.
            var ringEnd = rendered ? frontAxle.TransformPoint(new Vector3(side * .72f, .61f, .15f)) : coupling + axleHeading * new Vector3(side * .72f, .61f, .15f);
            var torso = animal + animalRotation * new Vector3(side * .76f, local.y, -1.3f);
            if (sample >= 4) return Vector3.Lerp(torso, horseEnd, (sample - 4) / 4f);
            float t = sample / 4f, one = 1 - t;
            // The control points lie 0.35 ahead of the carriage end and 0.30 behind the flank
            // point, so the curve leaves the carriage and meets the horse along their headings.
            var a = ringEnd + carriageRotation * Vector3.forward * .35f; var b = torso - animalRotation * Vector3.forward * .30f;
            return one * one * one * ringEnd + 3 * one * one * t * a + 3 * one * t * t * b + t * t * t * torso;
        }
        void LateUpdate()
        {
            // Applies the pose every frame without any CanFollow check.
            if (!horse) return; Vector3 coupling; Quaternion carriage;
            Pose(horse.transform.position, horse.yaw, out coupling, out carriage); transform.SetPositionAndRotation(coupling, carriage); FollowGround();
            // The lamps are off at a sun intensity of 0.65 or more and full at 0.25 or less; at
            // 0.45 they give 0.5 × 1.5 = 0.75. Without a sun they stay off.
            foreach (var lamp in lamps) lamp.intensity = RenderSettings.sun ? Mathf.InverseLerp(.65f, .25f, RenderSettings.sun.intensity) * 1.5f : 0f;
            // Moves of one metre or more, such as a reset, are treated as jumps and not added to
            // distance or wheel spin.
            float step = Vector3.Distance(previous, transform.position); if (step < 1f) { DistanceTravelled += step; wheelAngle += step * Mathf.Rad2Deg; }
            previous = transform.position; WheelRotation = wheelAngle;
            for (int pole = 0; pole < 2; pole++)
            {
                Vector3 ringEnd = Vector3.zero;
                for (int sample = 0; sample < 9; sample++)
                {
                    var point = ShaftPoint(pole, sample, horse.transform.position, horse.yaw, transform.position, Quaternion.Euler(0f, transform.eulerAngles.y, 0f), true);
                    // Sample 0 is kept as ringEnd, which the bracket and trace need.
                    shafts[pole].SetPosition(sample, point); if (sample == 0) ringEnd = point;
                }
                shaftBrackets[pole].SetPosition(0, frontAxle.TransformPoint(new Vector3(pole == 0 ? -.72f : .72f, 0f, .15f))); shaftBrackets[pole].SetPosition(1, ringEnd);
                // The tug hangs from a neck point in horse.visual space to two points just below
                // and just above the shaft tip.
                var shaftEnd = shafts[pole].GetPosition(8); float side = pole == 0 ? -1 : 1; var neck = horse.visual.transform.TransformPoint(new Vector3(side * .34f, 1.58f, .2f));
                shaftTugs[pole].SetPosition(0, neck); shaftTugs[pole].SetPosition(1, shaftEnd - Vector3.up * .055f); shaftTugs[pole].SetPosition(2, shaftEnd + Vector3.up * .04f);
                // Without a trace anchor, the shoulder falls back to 1.2 m above the horse origin;
                // the middle trace point sags 5 cm below the midpoint.
                var shoulder = traceAnchors[pole] ? traceAnchors[pole].position : horse.transform.position + Vector3.up * 1.2f;
                traces[pole].SetPosition(0, shoulder); traces[pole].SetPosition(1, Vector3.Lerp(shoulder, ringEnd, .5f) - Vector3.up * .05f); traces[pole].SetPosition(2, ringEnd);
            }
        }

        /// <summary>
        /// Largest vertical gap between each wheel's lowest rim point, found along its axle's up,
        /// and the ground; 0 means all four wheels touch.
        /// </summary>
        public float WheelGroundError()
        {
            float maximum = 0f;
            for (int i = 0; i < wheels.Count; i++) { var rim = wheels[i].position - wheels[i].parent.up * radii[i]; maximum = Mathf.Max(maximum, Mathf.Abs(rim.y - Ground(rim))); }
            return maximum;
        }
        /// <summary>
        /// Largest distance between each wheel and the point 0.93 along its axle on the wheel's own
        /// side.
        /// </summary>
        public float AxleAlignmentError()
        {
            float error = 0f;
            foreach (var wheel in wheels) { int end = wheel.localPosition.x < 0 ? -1 : 1; error = Mathf.Max(error, Vector3.Distance(wheel.position, wheel.parent.TransformPoint(new Vector3(end * .93f, 0f, 0f)))); }
            return error;
        }
        /// <summary>
        /// Smallest absolute horse-local x among the drawn shaft points between 1.15 m behind and
        /// 0.5 m ahead of the horse origin. It reads positions from the last LateUpdate and returns
        /// 10 when no point falls in that band.
        /// </summary>
        public float ShaftSideClearance()
        {
            float minimum = 10f; foreach (var line in shafts) for (int i = 0; i < line.positionCount; i++)
                {
                    var local = horse.transform.InverseTransformPoint(line.GetPosition(i));
                    if (local.z > -1.15f && local.z < .5f) minimum = Mathf.Min(minimum, Mathf.Abs(local.x));
                }
            return minimum;
        }
    }
}
