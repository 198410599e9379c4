/*
 * Drives an orbiting, zooming strategy camera: Update turns mouse and keyboard input into target
 * values, and LateUpdate eases the live values toward them and places the camera. The focus point
 * `tc` follows one of three sources each frame: a fixed look-at position, a followed Transform, or
 * free movement. Focus and look-at calls, clicks and free movement each switch the source by
 * clearing the other one. Start must run before LateUpdate uses the zoom and speed ranges it
 * caches.
 */
using UnityEngine;

namespace Battlemass
{
	public class CameraController : MonoBehaviour
	{
		public static CameraController Instance { get; private set; }

		/// <summary>
		/// Registers the single static instance and caches the camera and transform that LateUpdate
		/// writes to every frame.
		/// </summary>
		protected void Awake()
		{
			Instance = this;
			_cam = gameObject.GetComponent<Camera>();
			_tr = gameObject.transform;
			GameGlobal.UpdateCameraAndLightEffects();
		}
	
		/// <summary>
		/// Caches the max-minus-min spans used to turn distance into a 0..1 fraction for field of
		/// view and move speed, and sets the targets to the inspector values so the camera does not
		/// ease away on the first frame.
		/// </summary>
		protected void Start()
		{
			angle = plyUtil.ClampAngle(angle,0,360);
			targetDistance = distance;
			targetAngle = angle;
			distDiff = maxZoomDistance - minZoomDistance;
			fovDiff = fovMax - fovMin;
			moveDiff = maxMoveSpeed - minMoveSpeed;
			AllowTilesAndUnits();
		}

		/// <summary>
		/// When the UI pauses camera control, all input is skipped. When the pointer is over a UI
		/// element, only mouse input is skipped, so keyboard movement still works.
		/// </summary>
		protected void Update()
		{
			if (BattlemassUI.Instance.PauseCameraControl())
			{
				return;
			}

			if(!UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
			{
				UpdateInput_MouseFocusing();
				UpdateInput_MouseZooming();
				UpdateInput_MouseRotation();
				UpdateInput_MouseMovement();
			}
			UpdateInput_Movement();
		}
	
		/// <summary>
		/// Runs after input so this frame's targets apply at once. Rotation eases at rotationSpeed,
		/// and zoom reaches its target over about half a second.
		/// </summary>
		protected void LateUpdate()
		{
			angle = Mathf.LerpAngle(angle, targetAngle, Time.deltaTime * rotationSpeed);
			distance = Mathf.SmoothDamp(distance,targetDistance,ref zoomVelocity, .5f);
			if(doLookAtPos)
			{
				targetPosition = lookAtPos;
				// A smooth time of 1s instead of 0.1s gives a slow glide when the new focus was
				// already on screen.
				tc = Vector3.SmoothDamp(tc,targetPosition,ref dampSpeed, moveSlower ? 1f : .1f);
				tc.y = Mathf.Lerp(tc.y,yPosAdjust, Time.deltaTime);
			}
			else if(targetTr != null)
			{
				targetPosition = targetTr.position;
				tc = Vector3.SmoothDamp(tc,targetPosition,ref dampSpeed, moveSlower ? 1f : .1f);
			}
			else
			{
				tc.y = Mathf.Lerp(tc.y,yPosAdjust,Time.deltaTime);
				targetPosition = tc;
			}
			targetCenter = tc + targetCenterOffset;
			
			// With angle 45, backDistance 0.85 and distance 8, the camera sits 6.8 units behind
			// the focus along the 45° heading and 8 units above it.
			pos = (Quaternion.Euler(0f, angle, 0f) * Vector3.back) * backDistance * distance + targetCenter;
			pos.y = tc.y + distance;
			_tr.position = pos;
			_tr.LookAt(targetCenter);

			// Zooming in raises the field of view: with the defaults, distance 1.5 gives fraction
			// 0 and a field of view of 60, and distance 10 gives fraction 1 and a field of view of
			// 45.
			fov =  (distance - minZoomDistance ) / distDiff;
			fov = fovDiff - fovDiff * fov + fovMin;
			_cam.fieldOfView = fov;

		}

		public Transform Targeted()
		{
			return targetTr;
		}
		
		/// <summary>
		/// A null Transform clears every target and returns the camera to free movement.
		/// </summary>
		public void SetTarget(Transform tr)
		{
			doLookAtPos = false;
			if(tr == null)
			{
				ClearTarget();
				return;
			}
			targetTr = tr;
			moveSlower = IsInView(tr.position);
		}
		
		public void LookAt(Vector3 pos)
		{
			ClearTarget();
			lookAtPos = pos;
			doLookAtPos = true;
			moveSlower = IsInView(pos);
		}

		public void ClearTarget()
		{
			targetTr = null;
			doLookAtPos = false;
			moveSlower = false;
		}

		public void NoAutoFocus()
		{
			// An empty mask makes UpdateInput_MouseFocusing return at once, so clicks never change
			// the focus.
			clickTargetMask = 0;
		}

		public void AllowTilesAndUnits()
		{
			clickTargetMask = (1 << GameSession.tilesLayer) | (1 << GameSession.unitsLayer);
		}

		/// <summary>
		/// Drops a tile that is already being followed, so the current target always matches the
		/// new mask.
		/// </summary>
		public void AllowOnlyUnits()
		{
			clickTargetMask = (1 << GameSession.unitsLayer);
			if(targetTr != null && targetTr.gameObject.layer == GameSession.tilesLayer)
			{
				ClearTarget();
			}
		}

		public void AllowOnlyTiles()
		{
			clickTargetMask = (1 << GameSession.tilesLayer);
			if(targetTr != null && targetTr.gameObject.layer == GameSession.unitsLayer)
			{
				ClearTarget();
			}
		}

		//delta from zero to one
		public void SetZoomDistance(float delta)
		{
			targetDistance = minZoomDistance + (maxZoomDistance - minZoomDistance) * delta;
			targetDistance = Mathf.Clamp(targetDistance, minZoomDistance, maxZoomDistance);
		}

		private void UpdateInput_MouseFocusing()
		{
			if(clickTargetMask == 0)
			{
				return;
			}
			if(Input.GetMouseButtonDown(0))
			{
				ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				// Casts up to 100 units and only hits objects on the layers in clickTargetMask.
				if (Physics.Raycast(ray, out hit, 100, clickTargetMask))
				{
					targetTr = hit.transform;
					doLookAtPos = false;
					moveSlower = false;
				}
			}
		}

		private void UpdateInput_MouseZooming()
		{
			scrollWheel = Input.GetAxis("Mouse ScrollWheel");
			if(scrollWheel > 0)
			{
				// With the defaults, one step of 20 is larger than the whole 8.5 range, so a
				// single wheel notch jumps to the nearest limit.
				targetDistance -= zoomStepping;
			}
			else if(scrollWheel < 0)
			{
				targetDistance += zoomStepping;
			}
			targetDistance = Mathf.Clamp(targetDistance,minZoomDistance, maxZoomDistance);
		}

		private void UpdateInput_MouseRotation()
		{
			if(Input.GetMouseButton(1) || Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.LeftControl))
			{
				targetAngle += Input.GetAxis("Mouse X") * rotationStepping;
				// LerpAngle in LateUpdate takes the shortest way round, so this ±360 clamp does
				// not cause a full spin.
				targetAngle = plyUtil.ClampAngle(targetAngle,-360,360);
			}
		}

		/// <summary>
		/// Middle-button drag moves against the mouse, which feels like grabbing the map. Holding
		/// left Shift moves with the mouse instead. Both ways run 1.5 times faster than keyboard
		/// movement.
		/// </summary>
		private void UpdateInput_MouseMovement()
		{
			if(Input.GetMouseButton(2))
			{
				vMoved = -Input.GetAxis("Mouse Y");
				hMoved = -Input.GetAxis("Mouse X");
				if(vMoved != 0 || hMoved != 0)
				{
					// With the defaults, speed runs from 4 when fully zoomed in to 8 at distance
					// 10.
					moveSpeed = (distance - minZoomDistance ) / distDiff;
					moveSpeed = moveDiff * moveSpeed + minMoveSpeed;
					moveSlower = false;
					targetTr = null;
					doLookAtPos = false;
					movement = vMoved * _tr.forward + hMoved * _tr.right;
					// Flattening before normalizing keeps the ground speed the same whatever the
					// camera pitch is.
					movement.y = 0;
					pos = targetPosition + movement.normalized * Time.deltaTime * moveSpeed * 1.5f;
					pos.x = Mathf.Clamp(pos.x, -xLimit, xLimit);
					pos.z = Mathf.Clamp(pos.z, -zLimit, zLimit);
					targetPosition = pos;
					// Sets the focus directly instead of smoothing it, but keeps its current
					// height, which LateUpdate eases toward yPosAdjust.
					tc = new Vector3(targetPosition.x,tc.y, targetPosition.z);
				}
			}
			else if(Input.GetKey(KeyCode.LeftShift))
			{
				vMoved = Input.GetAxis("Mouse Y");
				hMoved = Input.GetAxis("Mouse X");
				if(vMoved != 0 || hMoved != 0)
				{
					moveSpeed = (distance - minZoomDistance ) / distDiff;
					moveSpeed = moveDiff * moveSpeed + minMoveSpeed;
					moveSlower = false;
					targetTr = null;
					doLookAtPos = false;
					movement = vMoved * _tr.forward + hMoved * _tr.right;
					movement.y = 0;
					pos = targetPosition + movement.normalized * Time.deltaTime * moveSpeed * 1.5f;
					pos.x = Mathf.Clamp(pos.x, -xLimit, xLimit);
					pos.z = Mathf.Clamp(pos.z, -zLimit, zLimit);
					targetPosition = pos;
					tc = new Vector3(targetPosition.x,tc.y, targetPosition.z);
				}
			}
		}

		private void UpdateInput_Movement()
		{
			vMoved = Input.GetAxis("Vertical");
			hMoved = Input.GetAxis("Horizontal");
			if(vMoved != 0 || hMoved != 0)
			{
				moveSpeed = (distance - minZoomDistance ) / distDiff;
				moveSpeed = moveDiff * moveSpeed + minMoveSpeed;
				moveSlower = false;
				targetTr = null;
				doLookAtPos = false;
				movement = vMoved * _tr.forward + hMoved * _tr.right;
				movement.y = 0;
				pos = targetPosition + movement.normalized * Time.deltaTime * moveSpeed;
				pos.x = Mathf.Clamp(pos.x, -xLimit, xLimit);
				pos.z = Mathf.Clamp(pos.z, -zLimit, zLimit);
				targetPosition = pos;
				tc = new Vector3(targetPosition.x,tc.y, targetPosition.z);
			}
		}

		private bool IsInView(Vector3 point)
		{
			var pointInViewportSpace = _cam.WorldToViewportPoint(point);
			// A z below zero means the point is behind the camera. Otherwise the point is on
			// screen when both viewport coordinates are within 0..1.
			if (pointInViewportSpace.z >= 0 && pointInViewportSpace.x >= 0
			    && pointInViewportSpace.x <= 1 && pointInViewportSpace.y >= 0
			    && pointInViewportSpace.y <= 1)
			{
				return true;
			}
			return false;
		}

		private Transform targetTr;
		private bool doLookAtPos;
		private Camera _cam;
		private Transform _tr;
		private float scrollWheel;
		private float targetDistance;
		private float targetAngle;
		public float distance = 8.0f;
		public float backDistance = .85f;		//0 equals shortest, 1 equals longest
		public float angle = 45;				//doesn't need to be 0 to 360, but will be clamped
		public Vector3 targetCenterOffset = Vector3.zero;

		private float fov;
		private float distDiff;
		private float fovDiff;
		private float moveDiff;
		private float moveSpeed;
		
		private float vMoved, hMoved;
		private Vector3 movement;

		private Vector3 targetCenter;
		private Vector3 lookAtPos = Vector3.zero;
		private LayerMask clickTargetMask = -1;
		private Vector3 pos;
		private Ray ray;
		private RaycastHit hit;
		private float zoomVelocity = 1;
		private Vector3 dampSpeed = Vector3.zero;
		/// <summary>
		/// Smoothed focus point that the camera orbits. targetPosition is where it is heading.
		/// </summary>
		private Vector3 tc = Vector3.zero;
		private bool moveSlower;
		private Vector3 targetPosition = Vector3.zero;
		private float yPosAdjust = 2;

		public float rotationStepping = 5;	//turn speed in degrees
		public float rotationSpeed = 3;
		public float zoomStepping = 20;		//zoom in/out amount from scroll wheel
		public float minZoomDistance = 1.5f;	//zoomed in very close
		public float maxZoomDistance = 10;
		public float fovMin = 45;			//the smallest fov, when max zoomed in
		public float fovMax = 60;			//when zoomed out, the fov is at the max
		public float minMoveSpeed = 4;		//this is the slowest moveSpeed with freemove (zoomed in)
		public float maxMoveSpeed = 8;		//this is the fastest moveSpeed with freemove (zoomed out)
		public float xLimit = 20;			//both limits for left/right mouse camera movement
		public float zLimit = 20;
	}
}
