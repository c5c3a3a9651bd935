/*
 * Assembles the enemy's visible body from Unity's built-in primitive meshes, with no imported art.
 * The constructor takes the cylinder, sphere, cube and capsule meshes once and creates seven
 * HDRP/Lit materials, and Build reuses them for every part it places. Build lays out the log body
 * and face directly under a "Model" pivot. It then hangs each leg and arm from its own pivot at
 * the hip or shoulder, so rotating a pivot swings the whole limb, and attaches the bat under the
 * bat arm's pivot. The pivots go to a TungSahurRig added to the root, which animates them, and the
 * eye pivot is returned separately.
 */
using UnityEngine;

namespace TungTungTungSahur.Enemy;

// Builds the Tung Tung Tung Sahur out of Unity primitives: a log body, a face, legs, arms and
// a thick baseball bat.
internal sealed class TungSahurModelBuilder
{
    private const string HdrpLitShaderName = "HDRP/Lit";

    /// <summary>
    /// Half of the 0.75 log diameter; the nose and the ring of grooves are placed at this distance
    /// from the axis.
    /// </summary>
    private const float BodyRadius = 0.375f;
    /// <summary>
    /// The bark spans 0.55 to 2.15 above the model root, 1.6 tall, and the legs fill the 0.55 below
    /// it.
    /// </summary>
    private const float BodyBottomHeight = 0.55f;
    private const float BodyTopHeight = 2.15f;
    /// <summary>
    /// Shared by the eye whites and the returned eye pivot, so the eye transform sits level with
    /// the drawn eyes.
    /// </summary>
    private const float FaceEyeHeight = 1.86f;

    /// <summary>
    /// Applied to every pivot and part, since a new GameObject does not take its parent's layer.
    /// </summary>
    private readonly int modelLayer;
    private readonly Mesh cylinderMesh;
    private readonly Mesh sphereMesh;
    private readonly Mesh cubeMesh;
    private readonly Mesh capsuleMesh;
    /// <summary>
    /// One material per colour, assigned through sharedMaterial, so every part using a colour
    /// shares a single instance.
    /// </summary>
    private readonly Material barkMaterial;
    private readonly Material cutWoodMaterial;
    private readonly Material grainMaterial;
    private readonly Material limbMaterial;
    private readonly Material batMaterial;
    private readonly Material eyeWhiteMaterial;
    private readonly Material darkFeatureMaterial;

    public TungSahurModelBuilder(int modelLayer)
    {
        this.modelLayer = modelLayer;

        cylinderMesh = GetBuiltInPrimitiveMesh(PrimitiveType.Cylinder);
        sphereMesh = GetBuiltInPrimitiveMesh(PrimitiveType.Sphere);
        cubeMesh = GetBuiltInPrimitiveMesh(PrimitiveType.Cube);
        capsuleMesh = GetBuiltInPrimitiveMesh(PrimitiveType.Capsule);

        // The game scene runs on HDRP: a Standard material would find no matching shader pass
        // and render nothing at all.
        var shader = Shader.Find(HdrpLitShaderName)
            ?? throw new System.InvalidOperationException(
                $"Shader '{HdrpLitShaderName}' was not found, the Tung Tung Tung Sahur model cannot be built.");

        // The last argument is smoothness: the bat, eye whites and dark features (0.35 to 0.75)
        // are glossier than the matte wood (0.10 to 0.15).
        barkMaterial = CreateMaterial(shader, "TungSahur_Bark", new Color(0.78f, 0.58f, 0.38f), 0.15f);
        cutWoodMaterial = CreateMaterial(shader, "TungSahur_CutWood", new Color(0.90f, 0.75f, 0.52f), 0.10f);
        grainMaterial = CreateMaterial(shader, "TungSahur_Grain", new Color(0.52f, 0.36f, 0.21f), 0.10f);
        limbMaterial = CreateMaterial(shader, "TungSahur_Limb", new Color(0.64f, 0.45f, 0.27f), 0.15f);
        batMaterial = CreateMaterial(shader, "TungSahur_Bat", new Color(0.42f, 0.27f, 0.14f), 0.35f);
        eyeWhiteMaterial = CreateMaterial(shader, "TungSahur_EyeWhite", new Color(0.95f, 0.95f, 0.92f), 0.75f);
        darkFeatureMaterial = CreateMaterial(shader, "TungSahur_DarkFeature", new Color(0.06f, 0.03f, 0.02f), 0.6f);
    }

    public TungSahurRig Build(GameObject enemyRoot, out Transform eye)
    {
        // All body parts hang under this pivot rather than the root, so the rig can bob, lean and
        // topple the whole model by moving one transform while the root keeps its own position.
        var modelRoot = CreatePivot("Model", enemyRoot.transform, Vector3.zero);

        BuildLogBody(modelRoot);
        eye = BuildFace(modelRoot);

        // The rig goes on the root itself; its animation uses the pivot fields with the
        // null-forgiving operator, so all of them must be set before it ticks.
        var rig = enemyRoot.AddComponent<TungSahurRig>();
        rig.modelRoot = modelRoot;
        // Legs sit 0.17 either side of centre, inside the 0.375 radius; at 0.43 the arms clear the
        // bark by 0.43 − 0.375 − 0.045 = 0.01 before any spread rotation.
        rig.leftLegPivot = BuildLeg(modelRoot, "LeftLeg", -0.17f);
        rig.rightLegPivot = BuildLeg(modelRoot, "RightLeg", 0.17f);
        rig.leftArmPivot = BuildArm(modelRoot, "LeftArm", -0.43f);
        rig.batArmPivot = BuildArm(modelRoot, "BatArm", 0.43f);

        // Must follow BuildArm, since the bat is parented to the bat arm pivot and so follows its
        // swings.
        BuildBat(rig.batArmPivot);

        return rig;
    }

    // The trunk: a wide bark cylinder with freshly cut, lighter-colored end faces. Vertical
    // grooves of long bark give the rounded surface a readable log silhouette.
    private void BuildLogBody(Transform modelRoot)
    {
        // Unity's cylinder mesh is 2 tall with radius 0.5, so a Y scale of half the height and an
        // XZ scale of twice the radius give the exact size: 1.6 tall, centred at 1.35, 0.75
        // across.
        var barkHeight = BodyTopHeight - BodyBottomHeight;
        var barkCenterY = BodyBottomHeight + barkHeight * 0.5f;
        CreatePart("Log", modelRoot, cylinderMesh, barkMaterial, new Vector3(0f, barkCenterY, 0f),
            new Vector3(BodyRadius * 2f, barkHeight * 0.5f, BodyRadius * 2f));

        // The end discs are 0.68 across, just inside the 0.75 bark, and 0.024 thick; each is
        // centred on its end plane, so half its thickness stands out past the bark end.
        CreatePart("CutTop", modelRoot, cylinderMesh, cutWoodMaterial, new Vector3(0f, BodyTopHeight, 0f),
            new Vector3(0.68f, 0.012f, 0.68f));
        CreatePart("CutBottom", modelRoot, cylinderMesh, cutWoodMaterial, new Vector3(0f, BodyBottomHeight, 0f),
            new Vector3(0.68f, 0.012f, 0.68f));

        // Each smaller disc is raised 0.004 more than the last, so the top faces stack at 2.162,
        // 2.166 and 2.170 and each ring stays visible instead of fighting the one below for depth.
        CreatePart("TopRing", modelRoot, cylinderMesh, grainMaterial, new Vector3(0f, BodyTopHeight + 0.004f, 0f),
            new Vector3(0.36f, 0.012f, 0.36f));
        CreatePart("TopCore", modelRoot, cylinderMesh, cutWoodMaterial, new Vector3(0f, BodyTopHeight + 0.008f, 0f),
            new Vector3(BodyRadius * 0.8f, 0.012f, BodyRadius * 0.8f));

        // Seven bark grooves of uneven height running along the log.
        (float yawDegrees, float length, float heightOffset)[] grooves =
        [
            (50f, 1.25f, 0.05f),
            (95f, 1.45f, -0.02f),
            (140f, 1.0f, 0.15f),
            (180f, 1.4f, 0f),
            (220f, 1.15f, -0.1f),
            (265f, 1.45f, 0.03f),
            (310f, 1.05f, 0.12f)
        ];

        foreach (var groove in grooves)
        {
            // Yaw 0 points along +Z, the face side. The grooves run from 50° to 310°, which leaves
            // the 100° arc around the face bare. Each groove is centred on the bark surface and
            // turned by its own yaw, so its 0.03 depth points outward and stands 0.015 proud. Its
            // length is in units, at most 1.45 of the 1.6 bark.
            var yawRadians = groove.yawDegrees * Mathf.Deg2Rad;
            var position = new Vector3(
                Mathf.Sin(yawRadians) * BodyRadius,
                barkCenterY + groove.heightOffset,
                Mathf.Cos(yawRadians) * BodyRadius);
            // The cube mesh is one unit on a side, so the scale is the groove's size: 0.045 wide,
            // its length tall, 0.03 deep. Example: yaw 180° puts the groove at (0, 1.35, −0.375),
            // straight behind the face.
            CreatePart("BarkGroove", modelRoot, cubeMesh, grainMaterial, position,
                new Vector3(0.045f, groove.length, 0.03f), new Vector3(0f, groove.yawDegrees, 0f));
        }
    }

    // White eyes with dark pupils, thick angled brows and a dark mouth line.
    private Transform BuildFace(Transform modelRoot)
    {
        // Builds each mirrored feature twice, with side −1 on negative X and +1 on positive X.
        foreach (var side in new[] { -1f, 1f })
        {
            var sideOffset = 0.14f * side;

            // The sphere mesh has radius 0.5, so this eye white reaches 0.35 + 0.05 = 0.40 in Z,
            // just past the 0.375 bark surface.
            CreatePart("EyeWhite", modelRoot, sphereMesh, eyeWhiteMaterial,
                new Vector3(sideOffset, FaceEyeHeight, 0.35f), new Vector3(0.20f, 0.23f, 0.10f));

            // The pupil's front at 0.398 + 0.015 = 0.413 lies ahead of the eye white's 0.40, so it
            // shows on top of it.
            CreatePart("Pupil", modelRoot, sphereMesh, darkFeatureMaterial,
                new Vector3(sideOffset, 1.85f, 0.398f), new Vector3(0.075f, 0.085f, 0.03f));

            // The Z rotation flips sign with the side, so the two brows tilt as mirror images.
            CreatePart("Eyebrow", modelRoot, cubeMesh, darkFeatureMaterial,
                new Vector3(sideOffset, 2.0f, 0.36f), new Vector3(0.17f, 0.035f, 0.04f),
                new Vector3(0f, 0f, -12f * side));

            CreatePart("MouthCorner", modelRoot, cubeMesh, darkFeatureMaterial,
                new Vector3(0.11f * side, 1.635f, 0.358f), new Vector3(0.06f, 0.03f, 0.04f),
                new Vector3(0f, 0f, 30f * side));
        }

        CreatePart("Nose", modelRoot, sphereMesh, limbMaterial, new Vector3(0f, 1.74f, BodyRadius),
            new Vector3(0.07f, 0.09f, 0.07f));

        CreatePart("Mouth", modelRoot, cubeMesh, darkFeatureMaterial, new Vector3(0f, 1.62f, 0.365f),
            new Vector3(0.18f, 0.035f, 0.04f));

        // Placed 0.42 forward at eye height, in front of the face, and handed back through Build's
        // out parameter rather than stored on the rig.
        return CreatePivot("Eye", modelRoot, new Vector3(0f, FaceEyeHeight, 0.42f));
    }

    private Transform BuildLeg(Transform modelRoot, string legName, float sideOffset)
    {
        // The pivot is the hip at 0.58; the 0.56-tall thigh spans 0 to −0.56 below it, so rotating
        // the pivot swings the leg about its top. The 0.05-thick foot centred at −0.555 bottoms
        // out at −0.58, putting the sole at model height 0.
        var legPivot = CreatePivot(legName, modelRoot, new Vector3(sideOffset, 0.58f, 0f));
        CreatePart("Thigh", legPivot, cylinderMesh, limbMaterial, new Vector3(0f, -0.28f, 0f),
            new Vector3(0.11f, 0.28f, 0.11f));
        CreatePart("Foot", legPivot, cubeMesh, limbMaterial, new Vector3(0f, -0.555f, 0.05f),
            new Vector3(0.14f, 0.05f, 0.22f));
        return legPivot;
    }

    private Transform BuildArm(Transform modelRoot, string armName, float sideOffset)
    {
        // Shoulder pivot at 1.70, near the top of the bark; the 0.68-long arm hangs from 0 to
        // −0.68 and the hand sphere is centred at −0.70.
        var armPivot = CreatePivot(armName, modelRoot, new Vector3(sideOffset, 1.70f, 0f));
        CreatePart("Arm", armPivot, cylinderMesh, limbMaterial, new Vector3(0f, -0.34f, 0f),
            new Vector3(0.09f, 0.34f, 0.09f));
        CreatePart("Hand", armPivot, sphereMesh, limbMaterial, new Vector3(0f, -0.70f, 0f),
            new Vector3(0.12f, 0.12f, 0.12f));
        return armPivot;
    }

    private void BuildBat(Transform batArmPivot)
    {
        // The grip sits at the hand's −0.70, and its 25° tilt about X angles the bat away from the
        // line of the arm.
        var batGrip = CreatePivot("Bat", batArmPivot, new Vector3(0f, -0.70f, 0f));
        batGrip.localRotation = Quaternion.Euler(-25f, 0f, 0f);

        CreatePart("Handle", batGrip, cylinderMesh, batMaterial, new Vector3(0f, -0.15f, 0f),
            new Vector3(0.045f, 0.15f, 0.045f));
        // The capsule mesh is 2 tall, so a Y scale of 0.38 gives a 0.76-long barrel spanning −0.24
        // to −1.00, overlapping the handle, which ends at −0.30.
        CreatePart("Barrel", batGrip, capsuleMesh, batMaterial, new Vector3(0f, -0.62f, 0f),
            new Vector3(0.12f, 0.38f, 0.12f));
    }

    private Transform CreatePivot(string pivotName, Transform parent, Vector3 localPosition)
    {
        var pivotObject = new GameObject(pivotName) { layer = modelLayer };
        // worldPositionStays is false, so the local position set next is measured from the parent.
        pivotObject.transform.SetParent(parent, false);
        pivotObject.transform.localPosition = localPosition;
        return pivotObject.transform;
    }

    private void CreatePart(
        string partName,
        Transform parent,
        Mesh mesh,
        Material material,
        Vector3 localPosition,
        Vector3 localScale,
        Vector3 localEulerAngles = default)
    {
        var partObject = new GameObject(partName) { layer = modelLayer };
        partObject.transform.SetParent(parent, false);
        partObject.transform.localPosition = localPosition;
        partObject.transform.localRotation = Quaternion.Euler(localEulerAngles);
        partObject.transform.localScale = localScale;

        // Parts get only a MeshFilter and a MeshRenderer and no collider, so the model is purely
        // visual.
        partObject.AddComponent<MeshFilter>().sharedMesh = mesh;
        partObject.AddComponent<MeshRenderer>().sharedMaterial = material;
    }

    private static Mesh GetBuiltInPrimitiveMesh(PrimitiveType primitiveType)
    {
        // The temporary primitive exists only to reach the built-in mesh; destroying it at once
        // removes its collider and renderer, while the shared mesh it referenced stays usable.
        var primitive = GameObject.CreatePrimitive(primitiveType);
        var primitiveMesh = primitive.GetComponent<MeshFilter>().sharedMesh;
        Object.DestroyImmediate(primitive);
        return primitiveMesh;
    }

    private static Material CreateMaterial(Shader shader, string materialName, Color baseColor, float smoothness)
    {
        var material = new Material(shader);
        material.name = materialName;
        // Keeps this runtime-created material from being freed by unused-asset unloading.
        material.hideFlags = HideFlags.DontUnloadUnusedAsset;
        material.SetColor("_BaseColor", baseColor);
        material.SetFloat("_Smoothness", smoothness);
        return material;
    }
}
