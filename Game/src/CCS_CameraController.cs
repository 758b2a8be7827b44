/*
 * Drives an orthographic camera in one of three modes, chosen again each frame: finger control, a
 * damped move toward a tile, or a damped move plus zoom. MoveToTile, ZoomInTile and ZoomOutTile
 * store a target and switch the mode. Move and Zoom then ease toward that target and fall back to
 * finger control once close enough. Finger drags pan the view and pinches zoom it, with panning
 * held inside the map bounds reported by TilesMgr. Each frame also watches the device orientation
 * and switches the canvas scaler between matching width and matching height.
 */
using UnityEngine;
using UnityEngine.UI;

public class CCS_CameraController : MonoBehaviour
{

    /// <summary>
    /// Only cs_fingerTouch reads touch input; the other two states ignore fingers until their
    /// animation finishes.
    /// </summary>
    enum CameraStatus
    {
        cs_move,
        cs_zoom,
        cs_fingerTouch
    }



    /// <summary>
    /// Holds the pinch direction of the previous move frame (slot 0) and of the current one (slot
    /// 1), each +1 for spreading or -1 for closing.
    /// </summary>
    int[] inputDir;
    /// <summary>
    /// Orthographic size change applied on each pinch frame that passes the direction check.
    /// </summary>
    const float orthographicSizeSpeed = 0.3f;
    /// <summary>
    /// Gates only touch control; Move and Zoom animations still run when it is false.
    /// </summary>
    internal static bool bCameraIsON = true;
    private Camera m_camera;
    TilesMgr m_tilesMgr;
    CameraStatus m_eCameraStatus;


    float m_zoomSpeed;
    /// <summary>
    /// SmoothDamp's running velocity, reset to zero whenever a new target is set so motion toward
    /// an old target does not carry over.
    /// </summary>
    Vector3 m_moveVelocity = Vector3.zero;
    float m_moveDampTime;
    float m_zoomDampTime;

    Vector3 m_originPosition; //大瓦片放大时，记录目前的位置  
    Vector3 m_destPostion;  //大瓦片放大移动的目标位置
    float m_originSize;//大瓦片放大时，记录的目前的size
    float m_destSize;   //大瓦片放大时，size的目标大小
    /// <summary>
    /// Finger positions from the last two-finger frame that did not end early; they are compared
    /// with the current positions to find the pinch direction.
    /// </summary>
    Vector2 oposition1 = new Vector2();//上一次手指一
    Vector2 oposition2 = new Vector2();//上一次手指二

    CanvasScaler canvasScaler;

    DeviceOrientation deviceOrientation;

    [HideInInspector]
    public float speed = 5;

    void Awake()
    {
        // Expects objects named "TileRoot" and "Canvas" to exist when the camera wakes up.
        m_camera = GetComponent<Camera>();
        GameObject t = GameObject.Find("TileRoot");
        m_tilesMgr = t.GetComponent<TilesMgr>();
        m_eCameraStatus = CameraStatus.cs_fingerTouch;
        m_destPostion = new Vector3();
        m_originPosition = new Vector3();

        Input.multiTouchEnabled = true;

        inputDir = new int[2];

        canvasScaler = GameObject.Find("Canvas").GetComponent<CanvasScaler>();
        // The starting orientation is saved, so CheckScreenOrientation reacts only to later
        // changes.
        deviceOrientation = Input.deviceOrientation;
    }

    // Update is called once per frame
    void Update()
    {

        //相机其中一种状态，对向镜头某个瓦片，并将视野放大在此瓦片
        if (m_eCameraStatus == CameraStatus.cs_move)
        {
            Move();
        }
        else if (m_eCameraStatus == CameraStatus.cs_zoom)
        {
            Zoom();
        }
        else
        {
            if (bCameraIsON)
            {
                touchControl();
            }
        }

        //检测移动设备在手机屏幕与平板的切换
        CheckScreenOrientation();
    }

    private void touchControl()
    {
        if (Input.touchCount <= 0)
        {
            return;
        }
        //单指触摸
        if (Input.touchCount == 1)
        {
            if (Input.touches[0].phase == TouchPhase.Moved)
            {
                // Pan speed grows with zoom. At size 13.34 the offset is 2, so a 10-pixel drag
                // moves 10 × 0.006 × 2 = 0.12 units, with the sign flipped so the scene follows
                // the finger.
                float speedOffset = m_camera.orthographicSize / 6.67f;
                // The camera moves with the finger's travel (0.006 units a pixel at size 6.67), so a
                // given drag pans as far at any frame rate.
                transform.Translate(new Vector3(-Input.touches[0].deltaPosition.x * 0.006f * speedOffset, -Input.touches[0].deltaPosition.y * 0.006f * speedOffset, 0));

                LimitToRectangle();
            }
        }
        //双指触摸
        else if (Input.touchCount > 1)
        {

            // A finger in the Began or Canceled phase leaves its slot at zero.
            Vector2 temppos1 = new Vector2();
            Vector2 temppos2 = new Vector2();

            for (int i = 0; i < 2; i++)
            {
                Touch touch = Input.touches[i];
                // Returning here skips the update of oposition, so the saved positions stay those
                // of the last full two-finger frame.
                if (touch.phase == TouchPhase.Ended)
                {
                    return;
                }

                if (touch.phase == TouchPhase.Stationary || touch.phase == TouchPhase.Moved)
                {
                    if (i == 0)
                    {
                        temppos1 = touch.position;
                    }
                    else
                    {
                        temppos2 = touch.position;
                    }
                }
            }
            if (Input.GetTouch(0).phase == TouchPhase.Moved || Input.GetTouch(1).phase == TouchPhase.Moved)
            {
                // Distances are truncated to whole pixels, so a change under one pixel counts as a
                // pinch (-1) but zooms nothing.
                int oldDis = (int)Vector2.Distance(oposition1, oposition2);
                int curDis = (int)Vector2.Distance(temppos1, temppos2);

                // Shifts the last direction into the previous slot before the new one is written.
                inputDir[0] = inputDir[1];

                if (curDis > oldDis)
                {
                    inputDir[1] = 1;
                }
                else
                {
                    inputDir[1] = -1;
                }
                // Zoom only moves when two move frames in a row agree. For example, fingers
                // spreading 100 → 110 → 120 pixels give +1 twice, so the size drops by 0.3 (zoom
                // in); closing gives -0.3, which grows the size. The result is clamped to
                // 6.67–20.01.
                if (inputDir[0] == inputDir[1] && curDis != oldDis)
                {
                    float speed = orthographicSizeSpeed;
                    if (curDis < oldDis)
                    {
                        speed = -orthographicSizeSpeed;
                    }
                    m_camera.orthographicSize -= speed;
                    m_camera.orthographicSize = Mathf.Clamp(m_camera.orthographicSize, 6.67f, 20.01f);
                }
            }
            // Runs on every two-finger frame that did not return early, stationary ones too, so
            // the next comparison starts from these positions.
            oposition1 = temppos1;
            oposition2 = temppos2;
        }
    }
    //对准一个瓦片，将此瓦片移动到镜头中心
    public void MoveToTile(TileController tc)
    {
        // Skips the move when the tile is already within 0.34 units. The target keeps the camera's
        // own z, so only x and y change.
        if (Vector3.Distance(transform.position, tc.transform.position) < 0.34f)
        {
            return;
        }
        
        m_eCameraStatus = CameraStatus.cs_move;
        m_moveVelocity = Vector3.zero;

        m_originPosition = transform.position;
        m_destPostion = tc.transform.position;
        m_destPostion.z = transform.position.z;

        m_moveDampTime = 0.15f;
    }

    //把一个瓦片移动到镜头中心，然后放大瓦片至最大
    public void ZoomInTile(TileController tc)
    {
        // Already zoomed in when the size is within 0.1 of 3, so the call does nothing.
        if (Mathf.Abs(m_camera.orthographicSize - 3) < 0.1f)
        {
            return;
        }
        m_eCameraStatus = CameraStatus.cs_zoom;
        m_moveVelocity = Vector3.zero;

        m_originPosition = transform.position;
        // Saves the current position and size, which ZoomOutTile later restores.
        m_originSize = m_camera.orthographicSize;

        m_destPostion = tc.transform.position;
        m_destPostion.z = transform.position.z;

        m_destSize = 3;

        m_moveDampTime = 0.1f;
        m_zoomDampTime = 0.1f;
    }

    //从视野放大恢复至之前的位置
    public void ZoomOutTile()
    {
        // Returns to m_originPosition and m_originSize. The size comes from the last ZoomInTile
        // only; the position from whichever of ZoomInTile or MoveToTile ran last.
        m_eCameraStatus = CameraStatus.cs_zoom;
        m_moveVelocity = Vector3.zero;

        m_destPostion = m_originPosition;

        m_destSize = m_originSize;

        m_moveDampTime = 0.1f;
        m_zoomDampTime = 0.1f;
    }

    //移动中
    void Move()
    {
        transform.position = Vector3.SmoothDamp(transform.position, m_destPostion, ref m_moveVelocity, m_moveDampTime);

        // Within 0.1 units the camera snaps exactly onto the target and hands control back to the
        // fingers.
        if (Vector3.Distance(transform.position, m_destPostion) < 0.1f)
        {
            m_eCameraStatus = CameraStatus.cs_fingerTouch;
            transform.position = m_destPostion;
        }
    }

    //放大瓦片中
    void Zoom()
    {
        transform.position = Vector3.SmoothDamp(transform.position, m_destPostion, ref m_moveVelocity, m_moveDampTime);
        // m_zoomSpeed carries the size damp's velocity from frame to frame, the way m_moveVelocity
        // does for position.
        m_camera.orthographicSize = Mathf.SmoothDamp(m_camera.orthographicSize, m_destSize, ref m_zoomSpeed, m_zoomDampTime);

        // The finish test looks at size alone; position keeps whatever point the damp has reached
        // when the mode switches.
        if (Mathf.Abs(m_camera.orthographicSize - m_destSize) < 0.01f)
        {
            m_eCameraStatus = CameraStatus.cs_fingerTouch;
            m_camera.orthographicSize = m_destSize;
        }
    }

    /// <summary>
    /// Scroll zooms by the axis value, clamped to the same 6.67–20.01 range as pinching. Holding
    /// Fire1 pans against the mouse at 0.15 per axis unit at size 6.67, scaled by zoom. Space
    /// resets the local position to (0, 0, -10).
    /// </summary>
    void MouseControl()
    {
        float axis = Input.GetAxis("Mouse ScrollWheel");
        if (Mathf.Abs(axis) > 0.05f)
        {
            m_camera.orthographicSize -= axis * 1.0f;
            m_camera.orthographicSize = Mathf.Clamp(m_camera.orthographicSize, 6.67f, 20.01f);
        }

        if (Input.GetAxis("Fire1") > 0)
        {
            float speedOffset = -m_camera.orthographicSize / 6.67f * 0.15f;
            transform.Translate(Vector3.right * Input.GetAxis("Mouse X") * speedOffset);
            transform.Translate(Vector3.up * Input.GetAxis("Mouse Y") * speedOffset);

            LimitToRectangle();
        }

        if (Input.GetKeyUp(KeyCode.Space))
        {
            transform.localPosition = new Vector3(0, 0, -10);
        }
    }

    void LimitToRectangle()
    {
        Vector2 mapMin = m_tilesMgr.GetMapRangeMin();
        Vector2 mapMax = m_tilesMgr.GetMapRangeMax();
        float speedOffset = m_camera.orthographicSize / 6.67f;
        // Visible half-extents of 3.75 × 5.67 at size 6.67, scaled linearly with zoom.
        float cameraWidth = 3.75f * speedOffset;
        float cameraHeight = 5.67f * speedOffset;

        // The map rectangle is shrunk by the view extents, and the clamp below then widens it by
        // half a view again. For a map spanning x -10..10 at size 6.67, that gives -6.25..6.25 and
        // finally -8.125..8.125.
        mapMin.x = cameraWidth + mapMin.x;
        mapMin.y = cameraHeight + mapMin.y;
        mapMax.x = mapMax.x - cameraWidth;
        mapMax.y = mapMax.y - cameraHeight;

        // Min and Max keep the range valid when the map is narrower than the view and the shrunk
        // bounds cross.
        transform.position = new Vector3(
            Mathf.Clamp(transform.position.x, Mathf.Min(mapMin.x, mapMax.x) - cameraWidth * 0.5f, Mathf.Max(mapMin.x, mapMax.x) + cameraWidth * 0.5f),
            Mathf.Clamp(transform.position.y, Mathf.Min(mapMin.y, mapMax.y) - cameraHeight * 0.5f, Mathf.Max(mapMin.y, mapMax.y) + cameraHeight * 0.5f),
            transform.position.z);
    }

    void CheckScreenOrientation()
    {
        // The saved orientation follows the device, so each change of orientation sets the scaler
        // once, the way back to the starting orientation too.
        if (Input.deviceOrientation == deviceOrientation)
        {
            return;
        }
        deviceOrientation = Input.deviceOrientation;

        // Portrait matches width (0) and landscape matches height (1). Face up, face down and
        // unknown leave the scaler alone, although the new orientation is still saved.
        switch (Input.deviceOrientation)
        {
            case DeviceOrientation.Unknown:
            case DeviceOrientation.FaceDown:
            case DeviceOrientation.FaceUp:
                break;
            case DeviceOrientation.Portrait:
            case DeviceOrientation.PortraitUpsideDown:
                {
                    canvasScaler.matchWidthOrHeight = 0;
                    break;
                }
            case DeviceOrientation.LandscapeLeft:
            case DeviceOrientation.LandscapeRight:
                {
                    canvasScaler.matchWidthOrHeight = 1;
                    break;
                }
        }
    }
}
