/*
 * Drives the orthographic game camera as a small state machine. In the idle touch state, Update
 * reads one-finger pans and two-finger pinches. MoveToTile, ZoomInTile and ZoomOutTile switch it
 * into move or zoom states that SmoothDamp toward a target each frame and fall back to idle on
 * arrival. Pans are clamped to the map range that TilesMgr reports; that TilesMgr is found once in
 * Awake from the TileRoot object, so TileRoot must exist when the camera wakes.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
	/// <summary>
	/// Holds the last two pinch directions, 1 for spreading and -1 for closing.
	/// </summary>
	private int[] inputDir;
	private const float orthographicSizeSpeed = 0.3f;
	private enum CameraStatus
	{
		cs_move,
		cs_zoom,
		cs_fingerTouch
	};
	
	private Camera m_camera;
	private TilesMgr m_tilesMgr;
	
	private CameraStatus m_eCameraStatus;
	private float m_zoomSpeed;
	
	private float m_moveDampTime;
	private float m_zoomDampTime;
	
	private Vector3 m_originPosition;
	private Vector3 m_destPostion;
	
	private float m_originSize;
	private float m_destSize;
	
	private Vector2 oposition1 = new Vector2();
	private Vector2 oposition2 = new Vector2();
	
	private Vector3 m_moveVelocity = Vector3.zero;
	
	[HideInInspector]
	public float speed = 5f;
	
	void Awake()
	{
		m_camera = transform.GetComponent<Camera>();
		
		GameObject obj0 = GameObject.Find("TileRoot");
		m_tilesMgr = obj0.GetComponent<TilesMgr>();
		
		m_eCameraStatus = CameraStatus.cs_fingerTouch;
		m_destPostion = new Vector3();
		m_originPosition = new Vector3();
		
		Input.multiTouchEnabled = true;
		inputDir = new int[2];
	}
	
	// Update is called once per frame
	void Update()
	{
		// Touches are read only while idle, so a running move or zoom is not interrupted by
		// fingers.
		if (m_eCameraStatus == CameraStatus.cs_move)
		{
			Move();
		}
		else if (m_eCameraStatus == CameraStatus.cs_zoom)
		{
			Zoom();
		}
		else if (Input.touchCount > 0)
		{
			touchControl();
		}
	}
	
	
	void touchControl()
	{
		if (Input.touchCount == 1)
		{
			if (Input.touches[0].phase == TouchPhase.Moved)
			{
				// p scales the pan with zoom: at size 13.34, p is 2, so a 100-pixel drag moves the
				// camera 1.2 units.
				float p = m_camera.orthographicSize/6.67f;
				
				// The camera moves with the finger's travel (0.006 units a pixel at size 6.67), so
				// pan distance does not depend on frame time.
				transform.Translate(new Vector3(-Input.touches[0].deltaPosition.x * 0.006f*p, -Input.touches[0].deltaPosition.y * 0.006f*p, 0));
				LimitToRectangle();
			}
		}
		else if (Input.touchCount > 1)
		{
			// A touch still in the Began phase leaves its position at zero. Any Ended touch aborts
			// the frame without updating the stored positions.
			Vector2 position1 = new Vector2();
			Vector2 position2 = new Vector2();
			
			for (int i = 0; i < 2; i++)
			{
				Touch touch = Input.touches[i];
				if (touch.phase == TouchPhase.Ended)
				{
					return;
				}
				
				if (touch.phase == TouchPhase.Stationary || touch.phase == TouchPhase.Moved)
				{
					if (i == 0)
					{
						position1 = touch.position;
					}
					else
					{
						position2 = touch.position;
					}
				}
			}
			
			if (Input.GetTouch(0).phase == TouchPhase.Moved || Input.GetTouch(1).phase == TouchPhase.Moved)
			{
				int dis0 = (int)(Vector2.Distance(oposition1, oposition2));
				int dis1 = (int)(Vector2.Distance(position1, position2));
				
				// Keeps the last two pinch directions; zoom only changes when both agree, which
				// filters out one-frame jitter in finger distance, and the distance changed.
				inputDir[0] = inputDir[1];
				if(dis1 > dis0)
					inputDir[1] = 1;
				else
					inputDir[1] = -1;
				
				// Spreading subtracts 0.3 from the size, which zooms in, and closing adds 0.3.
				// From size 10, a spreading frame that matches the previous direction gives 9.7,
				// and the result is kept within 6.67 to 20.01.
				float speed = orthographicSizeSpeed;
				if(inputDir[0] == inputDir[1] && dis1 != dis0)
				{
					if(dis1 < dis0)
						speed = -orthographicSizeSpeed;

					m_camera.orthographicSize -= speed;
					m_camera.orthographicSize = Mathf.Clamp(m_camera.orthographicSize, 6.67f, 20.01f);
				}
			}
			
			// Stored even when no zoom happened, so the next frame compares against this frame's
			// finger positions.
			oposition1 = position1;
			oposition2 = position2;
		}
	}
	
	#region 镜头控制
	
	public void MoveToTile(TileController tc)
	{
		// Targets closer than 0.34 units are ignored and the camera stays idle.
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
	
	public void ZoomInTile(TileController tc)
	{
		// Returns early when the size is already 3, so a second call cannot overwrite the saved
		// origin with the zoomed-in view.
		if (Mathf.Abs(m_camera.orthographicSize - 3f) < 0.1f)
		{
			return;
		}
		
		m_eCameraStatus = CameraStatus.cs_zoom;
		
		m_moveVelocity = Vector3.zero;
		m_originPosition = transform.position;
		m_originSize = m_camera.orthographicSize;
		
		m_destPostion = tc.transform.position;
		m_destPostion.z = transform.position.z;
		m_destSize = 3f;
		m_moveDampTime = 0.1f;
		m_zoomDampTime = 0.1f;

	}
	
	public void ZoomOutTile()
	{
		m_eCameraStatus = CameraStatus.cs_zoom;
		
		// Returns to the position and size saved by the last ZoomInTile; the current view is not
		// saved.
		m_moveVelocity = Vector3.zero;
		m_destPostion = m_originPosition;
		m_destSize = m_originSize;
		m_moveDampTime = 0.1f;
		m_zoomDampTime = 0.1f;


	}
	#endregion
	
	void Move()
	{
		transform.position = Vector3.SmoothDamp(transform.position, 
		                                                  m_destPostion, 
		                                                  ref m_moveVelocity, 
		                                                  m_moveDampTime);
		// Snaps to the target once within 0.1 units so the slow tail of SmoothDamp does not keep
		// the camera busy.
		if(Vector3.Distance(transform.position, m_destPostion) < 0.1f)
		{	
			m_eCameraStatus = CameraStatus.cs_fingerTouch; 
			transform.position = m_destPostion;		
		}
	}
	
	void Zoom()
	{
		transform.position = Vector3.SmoothDamp(transform.position, 
		                                                  m_destPostion, 
		                                                  ref m_moveVelocity, 
		                                                  m_moveDampTime);
		
		m_camera.orthographicSize = Mathf.SmoothDamp(m_camera.orthographicSize, m_destSize, 
		                                                   ref m_zoomSpeed, m_zoomDampTime);
		// Only the size decides when a zoom ends; the position is left wherever SmoothDamp has
		// brought it by then.
		if (Mathf.Abs(m_camera.orthographicSize - m_destSize) < 0.01f)
		{
			m_eCameraStatus = CameraStatus.cs_fingerTouch;
			m_camera.orthographicSize = m_destSize;
		}
	}
	
	//pc开发模式，方便pc调试。手机上禁用
	void UpdatePCMode()
	{
		if (Input.GetKeyDown(KeyCode.RightArrow))
		{
			transform.Translate(Vector3.right * 1f);
			LimitToRectangle();
		}
		
		if (Input.GetKeyDown(KeyCode.LeftArrow))
		{
			transform.Translate(Vector3.right * -1f);
			LimitToRectangle();
		}
		
		if (Input.GetKeyDown(KeyCode.UpArrow))
		{
			transform.Translate(Vector3.up * 1f);
			LimitToRectangle();
		}
		
		if (Input.GetKeyDown(KeyCode.DownArrow))
		{
			transform.Translate(Vector3.up * -1f);
			LimitToRectangle();
		}	
	}
	
	void Awake_pc()
	{
		
	}
	
	void LimitToRectangle()
	{
		Vector2 minPos = m_tilesMgr.GetMapRangeMin();
		Vector2 maxPos = m_tilesMgr.GetMapRangeMax();
		
		// The view half-extents grow with size, and are 3.75 by 5.67 at size 6.67.
		float p = m_camera.orthographicSize/6.67f;
		
		float halfWidth = 3.75f*p;
		float halfHeight = 5.67f*p;
		
		minPos.x = halfWidth + minPos.x;
		minPos.y = halfHeight + minPos.y;
		
		maxPos.x = maxPos.x - halfWidth;
		maxPos.y = maxPos.y - halfHeight;
		
		// The shrunk bounds are re-sorted with Min and Max, so a map smaller than the view still
		// gives a valid range, then widened by half a half-extent. At size 6.67 with an x range of
		// -10 to 10, x is clamped to -8.125 to 8.125.
		transform.position = new Vector3(
			Mathf.Clamp(transform.position.x, Mathf.Min(minPos.x, maxPos.x) - halfWidth*0.5f, Mathf.Max(minPos.x, maxPos.x) + halfWidth*0.5f), 
			Mathf.Clamp(transform.position.y, Mathf.Min(minPos.y, maxPos.y) - halfHeight*0.5f, Mathf.Max(minPos.y, maxPos.y) + halfHeight*0.5f), 
			transform.position.z);
	}
}
