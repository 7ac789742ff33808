/*
 * Moves and turns a Rigidbody-driven camera rig every frame according to a CameraControlData
 * asset. Update decays the stored velocity, measures the distance to whatever lies straight ahead,
 * then calls HandlePosUpdate and HandleRotUpdate. The move and rotation types in the settings pick
 * which helper builds the acceleration or the new facing. Acceleration is rebuilt each frame while
 * velocity carries over, so motion coasts and fades under drag. While the component is enabled it
 * listens to the settings' collision event to change its layer and collider radius.
 */
using UnityEngine;
[RequireComponent(typeof(Rigidbody))]
public class FPSControls : MonoBehaviour
{
    public CameraControlData controlSettings;

    Transform xform;
    Rigidbody rb;

    Vector3 acc;
    Vector3 vel;
    bool obstacle;
    /// <summary>
    /// Holds the eased distance ahead divided by mouseDistanceScale, which feeds the settings'
    /// speed curves; it keeps its last value when the ray hits nothing.
    /// </summary>
    float dMod = 0;

    public Camera cam { get; private set; }
    public SphereCollider col { get; private set; }

    void OnValidate()
    {
        if (controlSettings == null)
        {
            Debug.LogWarning("Camera Control Data is not set - Setting with default", this.gameObject);
            // Runs in the editor, so an unassigned settings field is filled from Resources before
            // play.
            controlSettings = Resources.Load<CameraControlData>("Camera Control Settings-Default");
        }
        if (GetComponentInChildren<Camera>() == null && GetComponent<Camera>() == null)
        {
            Debug.LogError("There are no cameras in this object hierarchy", this.gameObject);
        }
    }
    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        cam = GetComponentInChildren<Camera>() ?? GetComponent<Camera>();
        xform = transform;
        col = GetComponent<SphereCollider>();

        col.radius = controlSettings.collisionRadius;
        col.enabled = controlSettings.worldCollisions;
        cam.transform.rotation = Quaternion.identity;
    }
    void OnEnable()
    {
        controlSettings.collisionChangeEvent += setColData;
    }
    void OnDisable()
    {
        controlSettings.collisionChangeEvent -= setColData;
    }
    /// <summary>
    /// Receives broadcastColChange: turning collisions on puts the object on layer 8, turning them
    /// off puts it on layer 9, and the radius is updated either way.
    /// </summary>
    void setColData(bool t, float r)
    {
        if (t)
        {
            gameObject.layer = 8;
        }
        else
        {
            gameObject.layer = 9;
        }
        col.radius = r;
    }
    void Start()
    {
        acc = Vector3.zero;
    }

    void Update()
    {
        acc = Vector3.zero;
        // Drag is applied per frame, not per second; a dragAmount of 0.1 leaves 90% of the
        // velocity each frame.
        vel *= (1 - controlSettings.dragAmount);

        // The assignment records whether the ray from the position along forward hit anything. A
        // hit at 50 with mouseDistanceScale 100 gives 0.5, and dMod moves 1% of the way toward it
        // each frame.
        if (obstacle = Physics.Raycast(xform.position, xform.forward, out var hit))
        {
            float v = hit.distance / controlSettings.mouseDistanceScale;
            dMod = Mathf.Lerp(dMod, v, .01f);
        }
        HandlePosUpdate();
        HandleRotUpdate();
        if (controlSettings.debugMovement) { Debug.Log(controlSettings.GetAccSpeed(dMod, obstacle)); }
    }
    void HandlePosUpdate()
    {
        acc = Vector3.zero;

        var h = Input.GetAxis("Horizontal");
        var v = Input.GetAxis("Vertical");

        if (controlSettings.debugMovement)
        {
            Debug.Log("Movement - Horizontal: " + h);
            Debug.Log("Movement - Vertical: " + v);
        }


        switch (controlSettings.moveType)
        {
            case CamMoveType.Transform:
                TransformMove(h, v);
                break;
            case CamMoveType.Orthogonal:
                OrthoMove(h, v);
                break;
            case CamMoveType.MouseOnly:
                MouseOnlyMove();
                break;
        }


        // One factor scales the whole vector, so the move helper sets the direction and the
        // settings set the magnitude.
        acc *= controlSettings.GetAccSpeed(dMod, obstacle);

        vel += acc;

        // Mouse-only movement is left unclamped, so fast mouse drags or scrolls are not capped by
        // maxMoveSpeed.
        if (controlSettings.moveType != CamMoveType.MouseOnly)
            vel = Vector3.ClampMagnitude(vel, controlSettings.maxMoveSpeed);

        // Velocity is added as a displacement each frame with no deltaTime factor.
        rb.MovePosition(rb.position + vel);
    }


    void OrthoMove(float h, float v)
    {
        Vector3 _acc = Vector3.zero;

        _acc += xform.forward * v;
        _acc += xform.right * h;

        // Flattening before normalizing keeps ground speed the same when the camera pitches up or
        // down.
        _acc.y = 0;

        acc += _acc.normalized;


        finishAccel();
    }
    void TransformMove(float h, float v)
    {

        acc += xform.forward * v;
        acc += xform.right * h;

        finishAccel();
    }

    void finishAccel()
    {
        var upDown = Input.GetAxis("3DUp");

        acc.y += upDown;

        if (controlSettings.debugMovement)
        {
            Debug.Log("Movement - Acc (Unscaled): " + acc);
            Debug.Log("Movement - Acc (Scaled): " + (acc * controlSettings.GetAccSpeed(dMod, obstacle)));
        }


        // Normalizing makes combined input no faster than a single axis, and a zero vector stays
        // zero.
        acc = acc.normalized;
    }
    void MouseOnlyMove()
    {
        var mX = 0f;
        var mY = 0f;
        if (Input.GetMouseButton(2))
        {
            mX = -Input.GetAxis("Mouse X");
            mY = -Input.GetAxis("Mouse Y");
        }

        var scroll = Input.mouseScrollDelta.y;

        float v = controlSettings.GetPanSpeed(dMod, obstacle);
        mX *= v;
        mY *= v;

        if (UnityEngine.EventSystems.EventSystem.current && UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
        {
            scroll = 0;
        }
        else
        {

            float w = controlSettings.GetScrollSpeed(dMod, obstacle);
            scroll *= w;
        }

        // Assigns rather than adds, replacing anything built earlier this frame. The vector is not
        // normalized, so its length follows mouse motion and scroll.
        acc = (xform.right * mX) + (xform.up * mY) + (scroll * (xform.forward));
    }

    void HandleRotUpdate()
    {
        if (controlSettings.debugRotation)
        {
            Debug.Log("Mouse X:" + Input.GetAxis("Mouse X"));
            Debug.Log("Mouse Y:" + Input.GetAxis("Mouse Y"));
        }
        switch (controlSettings.rotType)
        {
            case CamRotType.FirstPerson:
                FPRotation();
                break;
            case CamRotType.FreeRot:
                FreeRotation();
                break;
            case CamRotType.MouseOnly:
                if (Input.GetMouseButton(1))
                {
                    // In this mode the camera turns only while the right button is held, scaled by
                    // trackballMod.
                    FPRotation(controlSettings.trackballMod);
                }
                break;
            case CamRotType.Roll:
                RollRotation();
                break;
        }
    }
    Vector3 setFwd(float delX, float delY)
    {
        Vector2 inverts = controlSettings.GetInversion();

        // Nudges the facing sideways and vertically by the scaled mouse deltas, and LookRotation
        // then turns toward the new vector.
        return xform.forward
        + (delX * xform.right * inverts.x)
        + (delY * xform.up * inverts.y);
    }
    void FPRotation(float mod = 1)
    {
        var delX = Input.GetAxis("Mouse X") * controlSettings.sensitivity.x * mod;
        var delY = Input.GetAxis("Mouse Y") * controlSettings.sensitivity.y * mod;

        var fwd = setFwd(delX, delY);
        // Using world up as the up hint keeps the camera level, unlike FreeRotation, which uses
        // its own up and so can drift into roll.
        rb.MoveRotation(Quaternion.LookRotation(fwd, Vector3.up));
    }
    void FreeRotation(float mod = 1)
    {
        var delX = Input.GetAxis("Mouse X") * controlSettings.sensitivity.x * mod;
        var delY = Input.GetAxis("Mouse Y") * controlSettings.sensitivity.y * mod;

        var fwd = setFwd(delX, delY);

        rb.MoveRotation(Quaternion.LookRotation(fwd, xform.up));
    }
    void RollRotation(float mod = 1)
    {
        var delX = Input.GetAxis("Mouse X") * controlSettings.sensitivity.x * mod;
        var delY = Input.GetAxis("Mouse Y") * controlSettings.sensitivity.y * mod;

        var inverts = controlSettings.GetInversion();

        // Horizontal mouse motion tilts the up vector, rolling the camera, while vertical mouse
        // motion pitches the facing.
        var up = xform.up + (delX * xform.right * inverts.x);
        var fwd = xform.forward + (delY * xform.up * inverts.y);

        rb.MoveRotation(Quaternion.LookRotation(fwd, up));
    }
}
