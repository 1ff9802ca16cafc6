/*
 * Wraps an instantiated obstacle prefab whose first child is the shape carrying the physics body
 * and collider events. The collision and trigger handlers given to the constructor are kept. This
 * lets ChangeShape swap in a copy of another shape and wire its events to the same handlers.
 * Update applies a per-call rotation, and GetBounds gives the shape's horizontal half-width from
 * whichever collider it has.
 */
using UnityEngine;
using UnityEngine.Events;

public class Obstacle {
	public GameObject GameObj { get; private set; }
	public GameObject ShapeObj;
	private Rigidbody2D m_Rig;

	private ColliderEvents m_ColEvents;
	private UnityAction<Collision2D> m_ColAction = collision => { };
	private UnityAction<GameObject> m_TrigAction = other => { };

	public Vector3 Rotation;

	public bool IsSimulated { get { return m_Rig.simulated; } }

	/// <summary>
	/// Without handlers, the events get no-ops and the stored actions stay empty, so shapes made
	/// later by ChangeShape also get no-ops.
	/// </summary>
	public Obstacle(string prefabPath) {
		GameObj = Object.Instantiate(Resources.Load<GameObject>(prefabPath));
		ShapeObj = GameObj.transform.GetChild(0).gameObject;
		m_Rig = GameObj.GetComponentInChildren<Rigidbody2D>();
		m_ColEvents = GameObj.GetComponentInChildren<ColliderEvents>();
		m_ColEvents.OnCollisionEnterEvent = collision => { };
		m_ColEvents.OnTriggerEnterEvent = other => { };
	}

	public Obstacle(string prefabPath, UnityAction<Collision2D> onCollisionEnter, UnityAction<GameObject> onTriggerEnter) {
		GameObj = Object.Instantiate(Resources.Load<GameObject>(prefabPath));
		ShapeObj = GameObj.transform.GetChild(0).gameObject;
		m_Rig = GameObj.GetComponentInChildren<Rigidbody2D>();
		m_ColEvents = GameObj.GetComponentInChildren<ColliderEvents>();

		m_ColEvents.OnCollisionEnterEvent = onCollisionEnter;
		m_ColEvents.OnTriggerEnterEvent = onTriggerEnter;

		m_TrigAction = onTriggerEnter;
		m_ColAction = onCollisionEnter;
	}

	public void Update() {
		// Rotation is Euler degrees applied once per Update call, so the turning speed follows the
		// call rate.
		if (Rotation == Vector3.zero)
			return;
		GameObj.transform.Rotate(Rotation);
	}

	public void SetSimulated(bool enabled) {
		m_Rig.simulated = enabled;
	}

	/// <summary>
	/// Nothing happens only when shape is the current shape object itself. Any other object, such
	/// as a prefab, is copied in as the new shape.
	/// </summary>
	public void ChangeShape(GameObject shape) {
		if (ShapeObj == null) {
			CreateShape(shape);
		} else if (ShapeObj != shape) {
			// Destroy is deferred, so the old shape still exists until the end of the frame.
			Object.Destroy(ShapeObj);
			CreateShape(shape);
		}
	}

	private void CreateShape(GameObject shape) {
		ShapeObj = Object.Instantiate(shape);
		// The copy is reset to the parent's origin, rotation and unit scale. m_Rig and m_ColEvents
		// are then taken from the new shape, so IsSimulated and SetSimulated follow it.
		ShapeObj.transform.parent = GameObj.transform;
		ShapeObj.transform.localPosition = Vector3.zero;
		ShapeObj.transform.localRotation = Quaternion.identity;
		ShapeObj.transform.localScale = Vector3.one;
		m_Rig = ShapeObj.GetComponent<Rigidbody2D>();
		
		m_ColEvents = ShapeObj.GetComponent<ColliderEvents>();
		m_ColEvents.OnCollisionEnterEvent = m_ColAction;
		m_ColEvents.OnTriggerEnterEvent = m_TrigAction;
	}

	/// <summary>
	/// The edge collider is checked first, then the box; otherwise a CircleCollider2D is assumed.
	/// Edge and box use world-space bounds, but the circle returns its local radius, so a 0.5
	/// radius scaled by 2 still gives 0.5.
	/// </summary>
	public float GetBounds() {
		if (ShapeObj.GetComponent<EdgeCollider2D>() != null) {
			return Mathf.Abs(ShapeObj.GetComponent<EdgeCollider2D>().bounds.extents.x);
		} else if (ShapeObj.GetComponent<BoxCollider2D>() != null) {
			return Mathf.Abs(ShapeObj.GetComponent<BoxCollider2D>().bounds.extents.x);
		} else {
			return Mathf.Abs(ShapeObj.GetComponent<CircleCollider2D>().radius);
		}
	}
}
